/*
 * Runs when the module loads and blocks this build from running on any runtime other than .NET
 * Framework or Mono by throwing PlatformNotSupportedException.
 */
using System;
using System.Runtime.InteropServices;
using GleamTech.Reflection;

using SR = System.Reflection;
using System.Runtime.CompilerServices;

internal static class ModuleInitializersCommon
{
  [ModuleInitializer]
  public static void EnsureNetStandardRuntime()
  {
    // The prefix comparison ignores case. Mono implements .NET Framework and reports "Mono";
    // any other runtime (.NET Core, .NET 5+) fails here.
    var canRun = RuntimeInformation.FrameworkDescription.StartsWith(".NET Framework", 
      StringComparison.OrdinalIgnoreCase) || RuntimeInformation.FrameworkDescription.StartsWith("Mono", StringComparison.OrdinalIgnoreCase);
    if (!canRun)
    {
      // The message names the assembly and the detected runtime, and points to the netstandard2.0
      // build to reference instead.
      throw new PlatformNotSupportedException("You currently referenced net472 version of " +
        typeof(ModuleInitializersCommon).Assembly.GetName().Name + ".dll which is not targeted for " +
        "current runtime: " + RuntimeInformation.FrameworkDescription + ".\n" +
        "Please reference netstandard2.0 versions of GleamTech DLLs (found in folder Bin\\netstandard2.0) " +
        "for .NET 5.0+ or .NET Core 2.0+ projects.");
    }
  }
}
