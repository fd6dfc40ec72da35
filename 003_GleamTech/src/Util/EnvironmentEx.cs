/*
 * Builds human-readable descriptions of the operating system, runtime, web framework and current
 * Windows identity, mainly by probing types and assemblies through reflection. Each probe catches
 * its own failures and returns null, so the public properties can try the probes in a fixed order
 * and use the first one that answers. Framework and WebFramework fall back to an empty string when
 * nothing answers. Nothing is cached, so every property read repeats the probing.
 */
using System;
using System.Reflection;
using System.Security.Principal;

namespace GleamTech.Util
{
    public static class EnvironmentEx
    {
        public static string OperatingSystem
        {
            get
            {
                // The first two probes return null on any failure, so the chain falls through to
                // Environment.OSVersion. That last step has no try block and is the final
                // fallback, for example giving "... (64-bit)".
                var osString = GetOsFromRuntimeEnvironment() ??
                               GetOsFromRuntimeInformation() ??
                               GetOsFromEnvironment();

                return string.Format("{0} ({1})", osString,
                    Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit");
            }
        }

        public static string Framework
        {
            get
            {
                // The version comes from the install path of System.Runtime. A runtime at 3.1.0
                // reads ".NET Core 3.1.0", and one at 6.0.0 reads ".NET 6.0.0".
                var netCoreVersion = GetNetCoreVersion();
                if (netCoreVersion != null)
                {
                    var netCoreName = netCoreVersion < new Version(5, 0) ? ".NET Core " : ".NET ";
                    return netCoreName + netCoreVersion;
                }

                // This is reached only when no Microsoft.NETCore.App folder was found in the path.
                // The runtime's own FrameworkDescription text is returned unchanged, without a
                // prefix.
                var fwkString = GetFrameworkFromRuntimeInformation();
                if (fwkString != null)
                    return fwkString;

                var monoString = GetMonoVersion();
                if (monoString != null)
                    return "Mono " + monoString;

                try
                {
                    // As a last resort, the file version of the assembly that defines object is
                    // used. If that attribute is missing the cast result is null and the access
                    // throws, so the catch falls through to the empty string.
                    return ".NET Framework " + GetAssemblyFileVersion(typeof(object).Assembly);
                }
                catch
                {
                }

                return string.Empty;
            }
        }

        public static string WebFramework
        {
            get
            {
                // ASP.NET Core is checked first, and classic System.Web is used only when the
                // Hosting.Abstractions assembly cannot be loaded or has no version.
                var netCoreWebString = GetAspNetCoreVersion();
                if (netCoreWebString != null)
                    return "ASP.NET Core " + netCoreWebString;

                var webString = GetAspNetVersion();
                if (webString != null)
                    return "ASP.NET " + webString;

                return string.Empty;
            }
        }

        public static string CurrentIdentity
        {
            get
            {
                try
                {
                    // Any exception, for example where Windows identities are not available,
                    // yields an empty string rather than propagating.
                    return Security.WindowsIdentityHelper.GetNameWithImpersonationLevel(WindowsIdentity.GetCurrent());
                }
                catch
                {
                }

                return string.Empty;
            }
        }

        private static string GetOsFromRuntimeEnvironment()
        {
            try
            {
                // If the assembly is missing, Load throws. If the type is missing, GetType returns
                // null and the following GetProperty throws. Both cases end in the catch and
                // return null.
                var runtimeEnvironmentType = Assembly.Load("Microsoft.DotNet.PlatformAbstractions")
                    .GetType("Microsoft.DotNet.PlatformAbstractions.RuntimeEnvironment");

                var osDescriptionProperty = runtimeEnvironmentType.GetProperty("OperatingSystem",
                    BindingFlags.Public | BindingFlags.Static);

                if (osDescriptionProperty == null)
                    return null;

                var osVersionProperty = runtimeEnvironmentType.GetProperty("OperatingSystemVersion",
                    BindingFlags.Public | BindingFlags.Static);

                if (osVersionProperty == null)
                    return null;

                // The result is the description and the version joined by one space.
                return (string)osDescriptionProperty.GetValue(null, null) + " " + (string)osVersionProperty.GetValue(null, null);
            }
            catch
            {
                return null;
            }
        }

        private static string GetOsFromRuntimeInformation()
        {
            try
            {
                var runtimeInformationType = Type.GetType("System.Runtime.InteropServices.RuntimeInformation");
                if (runtimeInformationType == null)
                    return null;

                var osDescriptionProperty = runtimeInformationType.GetProperty("OSDescription");
                if (osDescriptionProperty == null)
                    return null;

                return ((string)osDescriptionProperty.GetValue(null, null)).TrimEnd(); // Strip trailing white space.
            }
            catch
            {
                return null;
            }
        }

        private static string GetOsFromEnvironment()
        {
            return Environment.OSVersion.ToString();
        }

        private static string GetFrameworkFromRuntimeInformation()
        {
            try
            {
                var runtimeInformationType = Type.GetType("System.Runtime.InteropServices.RuntimeInformation");
                if (runtimeInformationType == null)
                    return null;

                var frameworkDescriptionProperty = runtimeInformationType.GetProperty("FrameworkDescription");
                if (frameworkDescriptionProperty == null)
                    return null;

                return (string)frameworkDescriptionProperty.GetValue(null, null);
            }
            catch
            {
                return null;
            }
        }

        private static string GetMonoVersion()
        {
            try
            {
                var runtimeType = Type.GetType("Mono.Runtime");
                if (runtimeType == null)
                    return null;

                // GetDisplayName is looked up as a non-public static method, so the NonPublic and
                // Static flags are both required to find it.
                var getDisplayNameMethod = runtimeType.GetMethod("GetDisplayName", BindingFlags.NonPublic |
                                                                                   BindingFlags.Static);
                if (getDisplayNameMethod == null)
                    return null;

                return (string)getDisplayNameMethod.Invoke(null, null);
            }
            catch
            {
                return null;
            }
        }

        private static Version GetNetCoreVersion()
        {
            try
            {
                var assemblyPath = Assembly.Load("System.Runtime").CodeBase.Split(new[] { '/', '\\' },
                    StringSplitOptions.RemoveEmptyEntries);

                int netCoreAppIndex = Array.IndexOf(assemblyPath, "Microsoft.NETCore.App");
                // The folder name needs at least two segments after it, the version and the file
                // name. In the example the version is "3.1.0". A segment that Version.Parse
                // rejects throws and ends in null through the catch.
                if (netCoreAppIndex > 0 && netCoreAppIndex < assemblyPath.Length - 2)
                    return Version.Parse(assemblyPath[netCoreAppIndex + 1]);

                return null;
            }
            catch
            {
                return null;
            }
        }

        private static string GetAspNetCoreVersion()
        {
            try
            {
                var versionString =
                    GetAssemblyProductVersion(Assembly.Load("Microsoft.AspNetCore.Hosting.Abstractions"));

                // This drops any build metadata after '+', so "3.1.5+abc123" becomes "3.1.5". A
                // missing attribute throws here and returns null.
                return versionString.Split('+')[0];
            }
            catch
            {
                return null;
            }
        }

        private static string GetAspNetVersion()
        {
            try
            {
                return GetAssemblyFileVersion(Assembly.Load("System.Web, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"));
            }
            catch
            {
                return null;
            }
        }

        private static string GetAssemblyFileVersion(Assembly assembly)
        {
            // This throws a NullReferenceException when the assembly has no
            // AssemblyFileVersionAttribute, so callers rely on their own catch blocks.
            return ((AssemblyFileVersionAttribute)Attribute.GetCustomAttribute(assembly,
                typeof(AssemblyFileVersionAttribute))).Version;
        }

        private static string GetAssemblyProductVersion(Assembly assembly)
        {
            return ((AssemblyInformationalVersionAttribute)Attribute.GetCustomAttribute(assembly,
                typeof(AssemblyInformationalVersionAttribute))).InformationalVersion;
        }
    }
}
