/*
 * Bootstraps the resolver for the assembly that contains this class, then registers that assembly
 * with it. Initialize runs its setup only once per AppDomain. From the GAC it copies the resolver
 * DLL into the probing folder; otherwise it hooks AssemblyResolve so the resolver is loaded from
 * an embedded resource when first requested. It then calls Register on every call, which passes
 * this assembly and its configuration names to AssemblyResolver.Register.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Diagnostics;
using System.Security.Permissions;

namespace GleamTech.AssemblyResolver.Template
{
    /// <summary>
    /// Values are read by position: 0 resolver resource name, 1 configuration resource name, 2
    /// configuration version, 3 resolver assembly name.
    /// </summary>
    [AssemblyBootstrap.ParametersAttribute(
        "ResolverResourceName|ConfigurationResourceName|ConfigurationVersion|ResolverAssemblyName")]
    public static class AssemblyBootstrap
    {
        private static readonly object ResolverLock = new object();
        private static readonly Type ThisType = typeof(AssemblyBootstrap);
        private static readonly Assembly ThisAssembly = ThisType.Assembly;
        /// <summary>
        /// The first ParametersAttribute is used; if none is present, indexing the empty array
        /// throws and the type initializer fails.
        /// </summary>
        private static readonly ParametersAttribute Parameters = (ParametersAttribute)ThisType.GetCustomAttributes(typeof(ParametersAttribute), false)[0];

        /// <summary>
        /// Set by the first successful load, so the resource bytes are loaded as an assembly at
        /// most once.
        /// </summary>
        private static Assembly resolverAssembly;
        /// <summary>
        /// Set only by PreExtractAssembly; the two flags below become true only when the AppDomain
        /// has a dynamic directory.
        /// </summary>
        private static string probingExtractPath;
        private static bool mayNeedRevertingImpersonation;
        private static bool mayNeedRestart;

        [MethodImpl(MethodImplOptions.NoInlining)]
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public static void Initialize()
        {
            try
            {
                var currentDomain = AppDomain.CurrentDomain;

                // Locking the AppDomain object and checking the "AssemblyBootstrap" data slot
                // keeps this setup to one run per AppDomain, even if Initialize is called many
                // times.
                lock (currentDomain)
                {
                    if (currentDomain.GetData("AssemblyBootstrap") == null)
                    {
                        // A GAC-loaded assembly takes the pre-extract route and writes the
                        // resolver DLL into the probing path; otherwise the handler supplies the
                        // resolver from the resource on demand.
                        if (ThisAssembly.GlobalAssemblyCache)
                        {
                            PreExtractAssembly();
                        }
                        else
                        {
                            // Delegate resolving AssemblyResolver to our resolver
                            currentDomain.AssemblyResolve += OnAssemblyResolve;
                        }

                        // Make sure we only do these operations once per AppDomain
                        currentDomain.SetData("AssemblyBootstrap", true); 
                    }
                }
            }
            catch (Exception e)
            {
                // Setup failures are traced and rethrown, so Register is not attempted.
                Trace.TraceError(
                    "Could not initialize assembly resolver for merged assembly:" +
                    $"\nAssembly Name: {ThisAssembly.FullName}" +
                    $"\nException:\n{e}", "Error");

                throw;
            }

            try
            {
                // Runs on every call, outside the once-per-AppDomain guard.
                Register();
            }
            catch (Exception e)
            {
                Trace.TraceError(
                    "Could not register merged assembly with assembly resolver:" +
                    $"\nAssembly Name: {ThisAssembly.FullName}" +
                    $"\nException:\n{e}", "Error");

                throw;
            }
        }

        /// <summary>
        /// Kept out of line so that the reference to AssemblyResolver is bound only when Register
        /// is compiled, which happens after Initialize has hooked the resolve handler.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Register()
        {
            // Parameters[1] and [2] are the configuration resource name and version strings.
            AssemblyResolver.Register(ThisAssembly, Parameters[1], Parameters[2]);
        }

        private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            try
            {
                lock (ResolverLock)
                {
                    // Only the resolver assembly's name is answered; any other request returns
                    // null so other handlers can try.
                    if (!args.Name.Equals(Parameters[3], StringComparison.OrdinalIgnoreCase))
                        return null;

                    if (resolverAssembly != null)
                        return resolverAssembly;

                    using (var resourceStream = GetAssemblyResourceStream(ThisAssembly, Parameters[0]))
                    {
                        if (resourceStream == null)
                            throw new ArgumentNullException(nameof(resourceStream));

                        // The buffer is sized from the resource stream's Length and then filled
                        // from the stream.
                        var buffer = new byte[resourceStream.Length];
                        resourceStream.Read(buffer, 0, buffer.Length);

                        resolverAssembly = Assembly.Load(buffer);
                        return resolverAssembly;
                    }
                }
            }
            catch (Exception e)
            {
                Trace.TraceError(
                    "Could not load assembly resolver for merged assembly:" +
                    $"\nAssembly Name: {ThisAssembly.FullName}" +
                    $"\nException:\n{e}", "Error");

                // Failures are traced and yield null, so the runtime reports its normal load
                // failure for the resolver name.
                return null;
            }
        }

        private static Stream GetAssemblyResourceStream(Assembly assembly, string resourceName)
        {
            var resourceStream = assembly.GetManifestResourceStream(resourceName);

            if (resourceStream == null)
            {
                throw new Exception(string.Format(("Resource \"{0}\" is not found in assembly \"{1}\""), resourceName, assembly.FullName));
            }

            return resourceStream;
        }

        /// <summary>
        /// Copies the resolver DLL from the resource into the folder the runtime probes. Errors are
        /// traced and not rethrown, so Initialize still goes on to Register.
        /// </summary>
        private static void PreExtractAssembly()
        {
            try
            {
                #region Determine probing extract path and whether to maybe restart

                // With a dynamic directory, the DLL goes there and both impersonation revert and
                // process exit are enabled. Otherwise it goes to the base directory, combined with
                // the relative search path when one is set.
                if (!string.IsNullOrEmpty(AppDomain.CurrentDomain.DynamicDirectory))
                {
                    probingExtractPath = AppDomain.CurrentDomain.DynamicDirectory;
                    mayNeedRevertingImpersonation = true;
                    mayNeedRestart = true;
                }
                else
                {
                    probingExtractPath = string.IsNullOrEmpty(AppDomain.CurrentDomain.RelativeSearchPath)
                        ? AppDomain.CurrentDomain.BaseDirectory
                        : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppDomain.CurrentDomain.RelativeSearchPath);
                }

                #endregion

                // GetContext may return null, which using accepts; a non-null context restores
                // impersonation when disposed.
                using (GetContext())
                {
                    Directory.CreateDirectory(probingExtractPath);
                    // The file name is the simple name from Parameters[3] plus ".dll"; a full name
                    // that starts with Foo.Resolver gives Foo.Resolver.dll.
                    var filePath = Path.Combine(probingExtractPath, new AssemblyName(Parameters[3]).Name + ".dll");

                    using (var resourceStream = GetAssemblyResourceStream(ThisAssembly, Parameters[0]))
                    {
                        if (resourceStream == null)
                            throw new ArgumentNullException(nameof(resourceStream));

                        var fileInfo = new FileInfo(filePath);

                        // An existing file with the same length as the resource is treated as
                        // current and left in place.
                        if (fileInfo.Exists && fileInfo.Length == resourceStream.Length)
                            return;

                        using (var fileStream = File.Create(filePath))
                            resourceStream.CopyTo(fileStream);

                        // After a new copy is written into the dynamic directory, the process ends
                        // with exit code 0, so nothing after this runs, including Register.
                        if (mayNeedRestart)
                            Environment.Exit(0);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.TraceError(
                    "Could not pre-extract assembly resolver for merged assembly:" +
                    $"\nAssembly Name: {ThisAssembly.FullName}" +
                    $"\nException:\n{e}", "Error");
            }
        }

        /// <summary>
        /// Returns a context that reverts the thread to the process identity when the thread is
        /// impersonating at Impersonation or Delegation level; in every other case it returns null.
        /// Errors while checking are ignored.
        /// </summary>
        private static WindowsImpersonationContext GetContext()
        {
            if (mayNeedRevertingImpersonation)
            {
                // ReSharper disable once EmptyGeneralCatchClause
                try
                {
                    var current = WindowsIdentity.GetCurrent();

                    if (current.ImpersonationLevel == TokenImpersonationLevel.Impersonation ||
                        current.ImpersonationLevel == TokenImpersonationLevel.Delegation)
                    {
                        // Revert thread impersonation in case the process is running impersonated
                        return WindowsIdentity.Impersonate(IntPtr.Zero);
                    }
                }
                catch
                {
                }
            }

            return null;
        }

        /// <summary>
        /// Splits one string on '|' into indexed values. "a|b|c|d" gives this[1] == "b", and an
        /// index past the last value throws.
        /// </summary>
        [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
        internal class ParametersAttribute : Attribute
        {
            private readonly string[] valueArray;

            public ParametersAttribute(string values)
            {
                valueArray = values.Split('|');
            }

            public string this[int index]
            {
                get { return valueArray[index]; }
            }
        }
    }
}
