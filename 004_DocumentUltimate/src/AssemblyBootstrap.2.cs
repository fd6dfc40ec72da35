/*
 * Loads an embedded helper assembly for this merged assembly and then registers this assembly with
 * it. Initialize does its setup only once per application domain, guarded by a domain data marker.
 * When this assembly comes from the global assembly cache, the helper is written to disk in the
 * probing folder. Otherwise an AssemblyResolve handler loads the helper from a manifest resource
 * on first request and caches it. Register then passes this assembly and two attribute values to
 * the helper. All settings come from the pipe-separated string in the ParametersAttribute on the
 * class.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Permissions;
using System.Security.Principal;
using System.Runtime.CompilerServices;

/// <summary>
/// Split on '|' into four entries: [0] is the manifest resource name, [1] and [2] are passed to
/// Register, and [3] is the display name that resolve requests and the extracted file name are
/// taken from.
/// </summary>
[AssemblyBootstrap.ParametersAttribute("70a8dc739f49ff10|346cadc53b26d4f3|1.0|GleamTech.AssemblyResolver, Version=4.0.0.0, Culture=neutral, PublicKeyToken=a05198837413a6d8")]
public static class AssemblyBootstrap
{
    // locked during execution of global event handler
    private static readonly object ResolverLock = new object();

    // bootstrap types
    private static readonly Type ThisType = typeof(AssemblyBootstrap);
    private static readonly Assembly ThisAssembly = ThisType.Assembly;

    /// <summary>
    /// Read in the type initializer; without a ParametersAttribute, GetCustomAttributes returns an
    /// empty array, indexing [0] throws, and every use of the class fails with a type
    /// initialization error.
    /// </summary>
    private static readonly ParametersAttribute Parameters =
        (ParametersAttribute) ThisType.GetCustomAttributes(typeof(ParametersAttribute), false)[0];

    /// <summary>
    /// Cached helper assembly, set only inside OnAssemblyResolve while ResolverLock is held.
    /// </summary>
    private static Assembly resolverAssembly;
    /// <summary>
    /// Set by PreExtractAssembly: the target folder, plus two flags that are true only when that
    /// folder is the domain's dynamic directory.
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
            var appDomain = AppDomain.CurrentDomain;
            // Locking the domain object and then checking the named data slot means repeated calls
            // from any thread do the setup only once per domain.
            lock (appDomain)
            {
                if (appDomain.GetData("AssemblyBootstrap") == null)
                {
                    if (ThisAssembly.GlobalAssemblyCache)
                    {
                        PreExtractAssembly();
                    }
                    else
                    {
                        appDomain.AssemblyResolve += OnAssemblyResolve;
                    }

                    // The marker is set even when PreExtractAssembly failed, because that method
                    // traces and swallows its own errors.
                    appDomain.SetData("AssemblyBootstrap", true);
                }
            }
        }
        catch (Exception exception)
        {
            System.Diagnostics.Trace.TraceError(string.Format("Could not initialize assembly resolver for merged assembly:\nAssembly Name: {0}\nException:\n{1}", ThisAssembly.FullName, exception), "Error");
            throw;
        }

        // Runs on every call, not only the first, after the handler or the extracted file is in
        // place.
        try
        {
            Register();
        }
        catch (Exception exception)
        {
            System.Diagnostics.Trace.TraceError(string.Format("Could not register merged assembly with assembly resolver:\nAssembly Name: {0}\nException:\n{1}", ThisAssembly.FullName, exception), "Error");
            throw;
        }
    }

    /// <summary>
    /// NoInlining keeps the reference to the helper type inside this method, so the runtime binds
    /// it only when Register is compiled, which is after Initialize has hooked AssemblyResolve.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void Register()
    {
        GleamTech.AssemblyResolver.AssemblyResolver.Register(ThisAssembly, Parameters[1], Parameters[2]);
    }

    private static Assembly OnAssemblyResolve(Object sender, ResolveEventArgs args)
    {
        try
        {
            lock (ResolverLock)
            {
                // Not the resolver assembly, nothing to resolve here
                if (!args.Name.Equals(Parameters[3], StringComparison.OrdinalIgnoreCase))
                {
                    // Returning null leaves the request to other handlers, or to an ordinary load
                    // failure.
                    return null;
                }

                // Requested assembly was previously loaded, return cached assembly
                if (resolverAssembly != null)
                {
                    return resolverAssembly;
                }

                // Reads the whole resource into memory and loads the assembly from the byte array,
                // so this path writes no file.
                using (var resourceStream = GetAssemblyResourceStream(ThisAssembly, Parameters[0]))
                {
                    if (resourceStream == null)
                    {
                        throw new ArgumentNullException("resourceStream");
                    }

                    var buffer = new byte[resourceStream.Length];
                    resourceStream.Read(buffer, 0, buffer.Length);
                    resolverAssembly = Assembly.Load(buffer);
                    return resolverAssembly;
                }
            }
        }
        catch (Exception exception)
        {
            // Failures are traced and turned into a null result, so the runtime reports a normal
            // load failure for the helper instead of this exception.
            System.Diagnostics.Trace.TraceError(string.Format("Could not load assembly resolver for merged assembly:\nAssembly Name: {0}\nException:\n{1}", ThisAssembly.FullName, exception), "Error");
            return null;
        }
    }

    /// <summary>
    /// Instead of returning null, throws with both the resource name and the assembly name when the
    /// resource is missing.
    /// </summary>
    private static Stream GetAssemblyResourceStream(Assembly assembly, string resourceName)
    {
        var resourceStream = assembly.GetManifestResourceStream(resourceName);
        if (resourceStream == null)
        {
            throw new Exception(string.Format("Resource \"{0}\" is not found in assembly \"{1}\"", resourceName, assembly.FullName));
        }

        return resourceStream;
    }

    private static void PreExtractAssembly()
    {
        try
        {
            // A non-empty dynamic directory turns on both the impersonation revert and the process
            // exit. Otherwise the target is the base directory, joined with the relative search
            // path when that path is set.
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

            // GetContext may return null, and a null using resource is skipped at disposal. A real
            // context restores the thread's impersonation when it is disposed.
            using (GetContext())
            {
                Directory.CreateDirectory(probingExtractPath);
                // The file name is the simple name from Parameters[3] plus .dll, e.g. a display
                // name "Helper, Culture=neutral" gives Helper.dll.
                var assemblyPath = Path.Combine(probingExtractPath, new AssemblyName(Parameters[3]).Name + ".dll");

                using (var resourceStream = GetAssemblyResourceStream(ThisAssembly, Parameters[0]))
                {
                    if (resourceStream == null)
                    {
                        throw new ArgumentNullException("resourceStream");
                    }

                    var fileInfo = new FileInfo(assemblyPath);
                    // An existing file whose length equals the resource length is kept, and the
                    // method returns without writing or exiting.
                    if (fileInfo.Exists && fileInfo.Length == resourceStream.Length)
                    {
                        return;
                    }

                    using (var fileStream = File.Create(assemblyPath))
                    {
                        resourceStream.CopyTo(fileStream);
                    }

                    // Only after writing a new file into the dynamic directory does the process
                    // end, with exit code 0.
                    if (mayNeedRestart)
                    {
                        Environment.Exit(0);
                    }
                }
            }
        }
        catch (Exception exception)
        {
            // Errors are traced and swallowed, so Initialize goes on to set its marker and call
            // Register.
            System.Diagnostics.Trace.TraceError(string.Format("Could not pre-extract assembly resolver for merged assembly:\nAssembly Name: {0}\nException:\n{1}", ThisAssembly.FullName, exception), "Error");
        }
    }

    /// <summary>
    /// Acts only when the thread token is at Impersonation or Delegation level. It then calls
    /// Impersonate with a zero token, which reverts the thread to the process identity; any
    /// exception yields null.
    /// </summary>
    private static WindowsImpersonationContext GetContext()
    {
        if (mayNeedRevertingImpersonation)
        {
            try
            {
                var windowsIdentity = WindowsIdentity.GetCurrent();
                if (windowsIdentity.ImpersonationLevel == TokenImpersonationLevel.Impersonation ||
                    windowsIdentity.ImpersonationLevel == TokenImpersonationLevel.Delegation)
                {
                    return WindowsIdentity.Impersonate(IntPtr.Zero);
                }
            }
            catch
            {
            }
        }
        return null;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    internal class ParametersAttribute : Attribute
    {
        private readonly string[] valueArray;

        public ParametersAttribute(string values)
        {
            // Empty segments are kept, so indexes stay aligned with pipe positions; an index past
            // the last segment throws.
            valueArray = values.Split(new[] { '|' });
        }

        public string this[int index] { get { return valueArray[index]; } }
    }
}
