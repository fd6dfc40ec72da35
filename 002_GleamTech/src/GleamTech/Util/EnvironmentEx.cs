/*
 * Gathers descriptive facts about the running process: operating system, runtime and web framework
 * with their versions, runtime identifier, memory use, user identity and application name. It can
 * also extend the process PATH. Each public property works out its answer again on every read,
 * trying several probes in a fixed order. Most private helpers catch their own failures and return
 * null, so the caller moves on to the next source. The version probes load assemblies by name or
 * reflect on runtime types, so they give a result only when that framework can be loaded into the
 * process.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Reflection;
using System.Diagnostics;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using GleamTech.IO;
using GleamTech.Security;
using System.Security.Principal;

namespace GleamTech.Util
{
    public static class EnvironmentEx
    {
        public static string OperatingSystem
        {
            // Takes the first non-null of three sources, most detailed first:
            // PlatformAbstractions, RuntimeInformation.OSDescription, then Environment.OSVersion.
            // It then adds the bitness of the operating system, which can differ from the process
            // bitness shown by ProcessMemory.
            get { return string.Format("{0} ({1})", GetPlatformAbstractionsOsDescription() ?? GetOsDescription() ?? GetOsVersion(), Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit"); }
        }
        
        public static string Framework
        {
            get
            {
                // The version is read from the shared-framework folder name. Versions below 5.0
                // keep the "Core" label, so 3.1.0 gives ".NET Core 3.1.0" and 6.0.0 gives ".NET
                // 6.0.0".
                Version dotNetVersion = GetNetCoreVersion();
                if (dotNetVersion != null)
                {
                    return (dotNetVersion < new Version(5, 0) ? ".NET Core " : ".NET ") + dotNetVersion;
                }

                // FrameworkDescription returns text on most runtimes, so the probes placed after
                // it are reached only when it throws or returns null.
                string fxDesc = GetFrameworkDescription();
                if (fxDesc != null)
                {
                    return fxDesc;
                }

                string monoVersion = GetMonoVersion();
                if (monoVersion != null)
                {
                    return "Mono " + monoVersion;
                }

                try
                {
                    // Last resort: the file version attribute of the assembly that defines object.
                    // A missing attribute or any other failure gives an empty string.
                    return ".NET Framework " + GetFileVersion(typeof(object).Assembly);
                }
                catch
                {
                    return string.Empty;
                }
            }
        }
        
        public static string WebFramework
        {
            get
            {
                // ASP.NET Core is tested before classic ASP.NET. Each helper returns null when its
                // assembly cannot be loaded, and when neither loads the result is empty.
                string aspNetCoreVersion = GetAspNetCoreVersion();
                if (aspNetCoreVersion != null)
                {
                    return "ASP.NET Core " + aspNetCoreVersion;
                }

                string aspNetVersion = GetAspNetVersion();
                if (aspNetVersion != null)
                {
                    return "ASP.NET " + aspNetVersion;
                }

                return string.Empty;
            }
        }
        
        public static string RuntimeIdentifier
        {
            // Joins platform and architecture, e.g. "win-x64" or "linux-arm64". On an unrecognized
            // OS the platform part is empty, giving "-x64".
            get { return RuntimePlatform + "-" + RuntimeProcessArchitecture; }
        }

        public static string RuntimePlatform
        {
            get
            {
                string runtimePlatform;

                // Only Windows, Linux and macOS map to short identifiers; any other OS takes the
                // empty-string branch.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    runtimePlatform = "win";
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    runtimePlatform = "linux";
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    runtimePlatform = "osx";
                }
                else
                {
                    return string.Empty; // Unknown platform
                }

                return runtimePlatform;
            }
        }

        public static string RuntimeProcessArchitecture
        {
            // The ProcessArchitecture enum name in lower case, so X64 becomes "x64" and Arm64
            // becomes "arm64".
            get { return RuntimeInformation.ProcessArchitecture.ToString().ToLowerInvariant(); }
        }

        public static string ProcessMemory
        {
            // Working set of the process in bytes, formatted by ByteSizeValue, followed by the
            // process bitness in parentheses.
            get { return string.Format("{0} ({1})", new ByteSizeValue(Environment.WorkingSet).ToFileSize(), Environment.Is64BitProcess ? "64-bit" : "32-bit"); }
        }

        public static string CurrentIdentity
        {
            get
            {
                try
                {
                    // On Windows the name comes from WindowsIdentity, which is disposed once its
                    // name is read. Elsewhere, and whenever any step throws, Environment.UserName
                    // is used.
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        using (var windowsIdentity = WindowsIdentity.GetCurrent())
                        {
                            return WindowsIdentityHelper.GetNameWithImpersonationLevel(windowsIdentity);
                        }
                    }
                    else
                    {
                        return Environment.UserName;
                    }
                }
                catch
                {
                    return Environment.UserName;
                }
            }
        }

        /// <summary>
        /// Matches only on the description prefix, ignoring case, so .NET Core, .NET 5+ and Mono
        /// descriptions all give false.
        /// </summary>
        public static bool IsNetFramework =>
            RuntimeInformation.FrameworkDescription.StartsWith(".NET Framework", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// True whenever the hosting abstractions assembly loads and carries an informational
        /// version. That depends on the assembly being loadable, not on a web host actually
        /// running.
        /// </summary>
        public static bool IsAspNetCore => GetAspNetCoreVersion() != null;

        public static string AppName
        {
            get 
            {
                try
                {
                    string appName = AppDomain.CurrentDomain.FriendlyName;
                    // "DefaultDomain" carries no useful name, so the main module file name is used
                    // instead, e.g. "MyApp.exe". A missing module, an empty file name or any
                    // exception gives "UnknownApp".
                    if (appName == "DefaultDomain")
                    {
                        var processModule = Process.GetCurrentProcess().MainModule;
                        return !string.IsNullOrEmpty(processModule?.FileName) ? Path.GetFileName(processModule.FileName) : "UnknownApp";
                    }
                    return appName;
                }
                catch
                {
                    return "UnknownApp";
                }
            }
        }
        
        public static string AppSafeName
        {
            get
            {
                // Whitespace and trailing separators are removed first, so that Path.GetFileName
                // below returns the last segment rather than an empty string.
                string appSafeName = AppName.Trim().TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

                // The prefix is checked before the text is rewritten, because the next step keeps
                // only the last segment and drops it.
                bool urlSafePath = appSafeName.StartsWith("/LM/W3SVC/", StringComparison.OrdinalIgnoreCase);
                // Invalid path characters are replaced by underscores, then only the last path
                // segment is kept.
                appSafeName = Path.GetFileName(string.Join("_", appSafeName.Split(Path.GetInvalidPathChars())));
                if (urlSafePath)
                    appSafeName = appSafeName.Split('-')[0];

                return appSafeName;
            }
        }

        /// <summary>
        /// Add environment paths to the same environment path variable(PATH)
        /// </summary>
        /// <param name="paths">paths</param>
        public static void AddEnvironmentPaths(params string[] paths)
        {
            // Null or empty input leaves PATH untouched.
            if (paths == null || paths.Length == 0)
            {
                return;
            }

            // To decide what PATH already contains, entries are compared ordinally on Linux and
            // ignoring case on every other OS, macOS included.
            var allPaths = new HashSet<string>(RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase);

            // get all exists paths
            var pathValue = Environment.GetEnvironmentVariable("PATH");
            if (!string.IsNullOrWhiteSpace(pathValue))
            {
                foreach (var path in pathValue.Split(Path.PathSeparator))
                {
                    if (!string.IsNullOrWhiteSpace(path))
                    {
                        allPaths.Add(path);
                    }
                }
            }
            
            var missingPaths = new List<string>();

            foreach (var path in paths)
            {
                // Blank arguments and entries already present in PATH are skipped.
                if (string.IsNullOrWhiteSpace(path) || allPaths.Contains(path))
                {
                    continue;
                }

                missingPaths.Add(path);
            }
            
            if (missingPaths.Count > 0)
            {
                // Prepend puts the existing PATH value first, so new entries go at the end. On
                // Linux, "/usr/bin:/bin" with arguments "/bin" and "/opt/tool" becomes
                // "/usr/bin:/bin:/opt/tool". Only the current process environment is changed.
                var newPathValue = string.Join(Path.PathSeparator.ToString(), missingPaths.Prepend(pathValue));
                Environment.SetEnvironmentVariable("PATH", newPathValue);
            }
        }
        
        private static string GetPlatformAbstractionsOsDescription()
        {
            try
            {
                // A missing assembly, type or property ends in null, so OperatingSystem falls back
                // to RuntimeInformation.
                Type runtimeEnvironmentType = Assembly.Load("Microsoft.DotNet.PlatformAbstractions").GetType("Microsoft.DotNet.PlatformAbstractions.RuntimeEnvironment");

                PropertyInfo operatingSystemProperty = runtimeEnvironmentType.GetProperty("OperatingSystem", BindingFlags.Static | BindingFlags.Public);
                if (operatingSystemProperty == null)
                {
                    return null;
                }

                PropertyInfo operatingSystemVersionProperty = runtimeEnvironmentType.GetProperty("OperatingSystemVersion", BindingFlags.Static | BindingFlags.Public);
                if (operatingSystemVersionProperty == null)
                {
                    return null;
                }

                return (string)operatingSystemProperty.GetValue(null, null) + " " + (string)operatingSystemVersionProperty.GetValue(null, null);
            }
            catch
            {
                return null;
            }
        }
        
        private static string GetOsDescription()
        {
            try
            {
                return RuntimeInformation.OSDescription?.TrimEnd(); // Removes any whitespace at the end
            }
            catch
            {
                return null;
            }
        }
        
        private static string GetOsVersion()
        {
            return Environment.OSVersion.ToString();
        }
        
        private static string GetFrameworkDescription()
        {
            try
            {
                return RuntimeInformation.FrameworkDescription;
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
                // Mono.Runtime is found only on Mono, so a null type is the normal answer
                // elsewhere. The display name comes from a non-public static method.
                Type monoRuntimeType = Type.GetType("Mono.Runtime");
                if (monoRuntimeType == null)
                {
                    return null;
                }

                MethodInfo monoRuntimeDisplayName = monoRuntimeType.GetMethod("GetDisplayName", BindingFlags.Static | BindingFlags.NonPublic);
                if (monoRuntimeDisplayName == null)
                {
                    return null;
                }

                return (string)monoRuntimeDisplayName.Invoke(null, null);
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
                // When CodeBase points into the shared framework, the version is the segment after
                // "Microsoft.NETCore.App";
                // ".../shared/Microsoft.NETCore.App/3.1.0/System.Runtime.dll" yields "3.1.0". The
                // bounds check requires that segment not to come first, and to be followed by both
                // a version and a file name. An unparsable segment or a thrown CodeBase yields
                // null.
                var arr = Assembly.Load("System.Runtime").CodeBase.Split(new char[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
                var i = Array.IndexOf(arr, "Microsoft.NETCore.App");
                if (i > 0 && i < arr.Length - 2)
                    return Version.Parse(arr[i + 1]);
                else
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
                string informationalVersion = GetInformationalVersion(Assembly.Load("Microsoft.AspNetCore.Hosting.Abstractions"));
                // Build metadata after '+' is dropped, so "6.0.5+abc123" gives "6.0.5".
                return informationalVersion.Split('+')[0];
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
                return GetFileVersion(Assembly.Load("System.Web, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"));
            }
            catch
            {
                return null;
            }
        }
        
        private static string GetFileVersion(Assembly assembly)
        {
            // Throws when the assembly lacks the attribute. This helper and
            // GetInformationalVersion are only called inside try blocks.
            return ((AssemblyFileVersionAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyFileVersionAttribute))).Version;
        }

        private static string GetInformationalVersion(Assembly assembly)
        {
            return ((AssemblyInformationalVersionAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyInformationalVersionAttribute))).InformationalVersion;
        }
    }
}
