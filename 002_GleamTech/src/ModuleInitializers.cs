/*
 * At module load, unless the assembly defines a type named AssemblyBootstrap, registers folders
 * beside the assembly's original file where native libraries are looked up, built from the current
 * runtime identifier and runtime platform.
 */
using System.Collections.Generic;

internal static class ModuleInitializers
{
    [ModuleInitializer]
    public static void InitializeNativeSearchPaths()
    {
        var ai = GleamTech.Reflection.AssemblyInfo.GetCurrent();

        if (ai.Assembly.GetType("AssemblyBootstrap", false) == null)
        {
            var packageDirectory = ai.OriginalFilePath.Parent();
            string runtimeIdentifier = GleamTech.Util.EnvironmentEx.RuntimeIdentifier;
            var searchPaths = new List<string>();

            // Each non-empty value adds runtimes/<value>/native and then <value> under the package
            // folder; an empty value adds nothing.
            if (!string.IsNullOrEmpty(runtimeIdentifier))
            {
                searchPaths.Add(packageDirectory.Append("runtimes").Append(runtimeIdentifier).Append("native"));
                searchPaths.Add(packageDirectory.Append(runtimeIdentifier));
            }

            string runtimePlatform = GleamTech.Util.EnvironmentEx.RuntimePlatform;
            if (!string.IsNullOrEmpty(runtimePlatform))
            {
                searchPaths.Add(packageDirectory.Append("runtimes").Append(runtimePlatform).Append("native"));
                searchPaths.Add(packageDirectory.Append(runtimePlatform));
            }

            GleamTech.Reflection.AssemblyResolver.AddSearchPaths(searchPaths.ToArray());
        }
    }
}
