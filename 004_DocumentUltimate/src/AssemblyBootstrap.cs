/*
 * Loads a resolver assembly that is embedded in this assembly as a manifest resource, then
 * registers this assembly with it. Initialize does one-time setup per AppDomain: if this assembly
 * was loaded from the global assembly cache, the resource is written to a probing directory on
 * disk; otherwise an AssemblyResolve handler serves the embedded bytes when asked. Initialize then
 * calls Register, whose use of the resolver type makes the runtime load that assembly. Settings
 * come from the pipe-separated attribute on the class, and static fields carry the chosen path and
 * flags from PreExtractAssembly to GetContext.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Security.Principal;

/// <summary>
/// The value is split on '|' into four fields. Index 0 names the embedded resource, and 1 and 2 are
/// passed to Register. Index 3 is the full display name that the resolve handler matches, and its
/// simple name becomes the extracted file name.
/// </summary>
[AssemblyBootstrap.Parameters("14c66f34df634024|4878354b4a37da52|1.0|GleamTech.AssemblyResolver, Version=4.1.0.0, Culture=neutral, PublicKeyToken=a05198837413a6d8")]
public static class AssemblyBootstrap
{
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

    private static readonly object ResolverLock = new object();
    private static readonly Type ThisType = typeof(AssemblyBootstrap);
    private static readonly Assembly ThisAssembly = ThisType.Assembly;
    /// <summary>
    /// This is read during type initialization. If the class lacks the attribute, indexing [0]
    /// throws, the type initializer fails and the whole class becomes unusable.
    /// </summary>
    private static readonly ParametersAttribute Parameters = (ParametersAttribute) ThisType.GetCustomAttributes(typeof(ParametersAttribute), false)[0];
    /// <summary>
    /// After the first load, later resolve requests get this same instance back instead of loading
    /// the bytes again. ResolverLock guards it.
    /// </summary>
    private static Assembly resolverAssembly;
    private static string probingExtractPath;
    private static bool mayNeedRevertingImpersonation;
    private static bool mayNeedRestart;

    [MethodImpl(MethodImplOptions.NoInlining)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public static void Initialize()
    {
        try
        {
            AppDomain appDomain = AppDomain.CurrentDomain;
            // Locking the AppDomain object and testing the "AssemblyBootstrap" data slot make the
            // setup below run once per AppDomain, even when Initialize is called again or from
            // several threads.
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
					
					// The flag is set even when PreExtractAssembly has only logged a failure,
					// because that method swallows its exceptions. Later calls will not retry.
					appDomain.SetData("AssemblyBootstrap", true);
                }
            }
        }
        catch (Exception ex)
        {
            Trace.TraceError(string.Format(
                "Could not initialize assembly resolver for merged assembly:\nAssembly Name: {0}\nException:\n{1}",
                ThisAssembly.FullName, ex), "Error");

            throw;
        }

        // This runs on every call, outside the once-per-domain guard. Failures are traced and then
        // rethrown.
        try
        {
            Register();
        }
        catch (Exception ex)
        {
            Trace.TraceError(string.Format("Could not register merged assembly with assembly resolver:\nAssembly Name: {0}\nException:\n{1}",
                ThisAssembly.FullName, ex), "Error");

            throw;
        }
    }

    /// <summary>
    /// Register is kept out of line so that its reference to the resolver type is bound only when
    /// this method is compiled. By then Initialize has already hooked the handler or extracted the
    /// file.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void Register()
    {
        GleamTech.AssemblyResolver.AssemblyResolver.Register(ThisAssembly, Parameters[1], Parameters[2]);
    }

    private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
    {
        try
        {
            lock (ResolverLock)
            {
                // The name is compared ordinally and without case on the full display name. A
                // request that differs only in Version or PublicKeyToken gets null, which leaves
                // it to other handlers.
                if (!args.Name.Equals(Parameters[3], StringComparison.OrdinalIgnoreCase)) return null;

                if (resolverAssembly != null) return resolverAssembly;

                using (Stream resourceStream = GetAssemblyResourceStream(ThisAssembly, Parameters[0]))
                {
                    if (resourceStream == null)
                        throw new ArgumentNullException("resourceStream");

                    byte[] buffer = new byte[resourceStream.Length];
                    resourceStream.Read(buffer, 0, buffer.Length);

                    // The assembly is loaded from the byte array, so it has no file location on
                    // disk.
                    resolverAssembly = Assembly.Load(buffer);

                    return resolverAssembly;
                }
            }
        }
        catch (Exception ex)
        {
			Trace.TraceError(string.Format(
                "Could not load assembly resolver for merged assembly:\nAssembly Name: {0}\nException:\n{1}",
                ThisAssembly.FullName, ex), "Error");
				
            // Unlike in Initialize, failures here are only traced. Returning null lets the runtime
            // report its usual load failure.
            return null;
        }
    }

    private static Stream GetAssemblyResourceStream(Assembly assembly, string resourceName)
    {
        // This throws rather than returning null, so the message names the missing resource.
        Stream resourceStream = assembly.GetManifestResourceStream(resourceName);
        if (resourceStream == null)
            throw new Exception(string.Format("Resource \"{0}\" is not found in assembly \"{1}\"",
                resourceName, assembly.FullName));

        return resourceStream;
    }

    private static void PreExtractAssembly()
    {
        try
        {
            // For Server Applications (ASP, ASP.NET, WCF)
            if (!string.IsNullOrEmpty(AppDomain.CurrentDomain.DynamicDirectory))
            {
                probingExtractPath = AppDomain.CurrentDomain.DynamicDirectory;
                
                // DynamicDirectory marks potential context change & requires restart
                mayNeedRevertingImpersonation = true;
                mayNeedRestart = true;
            }
            else // For Client Applications (Windows Native, GTK, WPF, Silverlight etc.)
            {
                // Search in same directory as app domain setup information
                if (string.IsNullOrEmpty(AppDomain.CurrentDomain.RelativeSearchPath))
                    
                    // As usual, application's base directory for the search
                    probingExtractPath = AppDomain.CurrentDomain.BaseDirectory;
                else
                    
                    // App domain's extra probing directory (rarerly used)
                    probingExtractPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                        AppDomain.CurrentDomain.RelativeSearchPath);
            }

            // Revert impersonation context temporarily to extract in process context
            using (GetContext())
            {
                Directory.CreateDirectory(probingExtractPath);

                // AssemblyName parsing keeps only the simple name, so "Name, Version=...,
                // PublicKeyToken=..." becomes "Name.dll" in the probing directory.
                string probingFilePath = Path.Combine(probingExtractPath,
                    new AssemblyName(Parameters[3]).Name + ".dll");

                using (Stream resourceStream = GetAssemblyResourceStream(ThisAssembly, Parameters[0]))
                {
                    if (resourceStream == null)
                        throw new ArgumentNullException("resourceStream");
                    
                    FileInfo probingFileInfo = new FileInfo(probingFilePath);

                    // Do not overwrite existing file unless different in size
                    if (probingFileInfo.Exists && probingFileInfo.Length == resourceStream.Length)
                        return; // Already extracted before, skip it.
                    
                    using (FileStream fileStream = File.Create(probingFilePath))
                        resourceStream.CopyTo(fileStream);
                    
                    // This is reached only when the file was just written. On a later start the
                    // file has the matching length, the method returns early and the exit is
                    // skipped.
                    if (mayNeedRestart)
                        Environment.Exit(0);
                }
            }
        }
        catch (Exception ex)
        {
            // Errors are traced but not rethrown, so Initialize still marks the domain and calls
            // Register.
            Trace.TraceError(string.Format("Could not pre-extract assembly resolver for merged assembly:\nAssembly Name: {0}\nException:\n{1}",
                ThisAssembly.FullName, ex), "Error");
        }
    }

    /// <summary>
    /// This reverts only when the flag is set and the thread is impersonating or delegating.
    /// Impersonate(IntPtr.Zero) switches to the process identity, and disposing the returned
    /// context restores the previous one. Otherwise it returns null, which the using statement
    /// accepts.
    /// </summary>
    private static WindowsImpersonationContext GetContext()
    {
        if (mayNeedRevertingImpersonation)
        {
            try
            {
                WindowsIdentity currentIdentity = WindowsIdentity.GetCurrent();
                
                // Delegations are more powerful than Impersonations, revert it anyway.
                if (currentIdentity.ImpersonationLevel == TokenImpersonationLevel.Impersonation ||
                    currentIdentity.ImpersonationLevel == TokenImpersonationLevel.Delegation)

                    return WindowsIdentity.Impersonate(IntPtr.Zero);
            }
            catch
            {
                // (AnonymousUser|InteractiveSystem)InvalidOperationException
            }
        }

        return null;
    }
}
