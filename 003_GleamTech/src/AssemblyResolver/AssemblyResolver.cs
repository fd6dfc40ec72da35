/*
 * Loads assemblies that are stored as encrypted, compressed resources inside a container assembly.
 * The static constructor prepares a temporary extract folder and a log file, then hooks
 * AppDomain.AssemblyResolve. Register reads a container's configuration resource and keeps the
 * entries that match the process platform and bitness. It records managed and mixed-mode entries
 * in a shared, name-keyed table, removes stale extract folders, adds the current extract folder to
 * PATH and writes native files there. OnAssemblyResolve later looks requested names up in that
 * table, loads managed entries from memory and mixed-mode entries from extracted files, and caches
 * each result under ResolverLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using System.IO;
using System.Threading;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Runtime.Remoting.Messaging;
using GleamTech.Cryptography;
using Assembly = System.Reflection.Assembly;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using GleamTech.IO;
using GleamTech.Util;

namespace GleamTech.AssemblyResolver
{
    /// <summary>
    /// Provides resolution for merged assemblies embedded in container assemblies.
    /// </summary>
    public static class AssemblyResolver
    {
        /// <summary>
        /// Fixed to Windows in the static constructor and compared with each mixed-mode or native
        /// entry's Platform, so entries for any other platform are never selected.
        /// </summary>
        private static readonly AssemblyPlatform Platform;
        /// <summary>
        /// Always x64 or x86 from the process bitness, never AnyCPU; only managed entries also
        /// accept AnyCPU.
        /// </summary>
        private static readonly AssemblyArchitecture ProcessArchitecture;
        /// <summary>
        /// Shared temporary root that holds the log file and one extract subfolder per container
        /// and architecture; each use of its Path is wrapped in an Access() scope.
        /// </summary>
        private static readonly TemporaryFolder BaseExtractFolder;
        /// <summary>
        /// Keyed by each entry's configured AssemblyName and compared with ResolveEventArgs.Name
        /// ignoring case, so the configured name must have the same form as the requested name to
        /// match.
        /// </summary>
        private static readonly Dictionary<string, MergedAssembly> AvailableMergedAssemblies;
        /// <summary>
        /// Holds the assemblies already handed back, so each requested name is loaded at most once
        /// even if the event is raised again for it.
        /// </summary>
        private static readonly Dictionary<string, Assembly> LoadedAssemblies;
        private static readonly TraceSource TraceSource;
        
        /// <summary>
        /// Serializes Register's additions to AvailableMergedAssemblies with OnAssemblyResolve's
        /// lookups and its load-then-cache step.
        /// </summary>
        private static readonly object ResolverLock = new object();

        /// <summary>
        /// Initializes static fields of the <see cref="AssemblyResolver"/> class.
        /// </summary>
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        static AssemblyResolver()
        {
            var thisType = typeof(AssemblyResolver);

            // Any failure is logged and rethrown, so the type initializer fails and every later
            // use of the class throws a TypeInitializationException.
            try
            {
                #region Set fields

                Platform = AssemblyPlatform.Windows;
                ProcessArchitecture = Environment.Is64BitProcess ? AssemblyArchitecture.x64 : AssemblyArchitecture.x86;

                AvailableMergedAssemblies = new Dictionary<string, MergedAssembly>(
                    StringComparer.OrdinalIgnoreCase);

                LoadedAssemblies = new Dictionary<string, Assembly>(
                    StringComparer.OrdinalIgnoreCase);

                var systemTemporaryFolder = TemporaryFolder.GetSystemTemporaryFolder();

                // Runs before BaseExtractFolder and the trace source exist; its errors are
                // swallowed so a leftover folder cannot stop initialization.
                MigrateLegacyFolders(systemTemporaryFolder);

                BaseExtractFolder = systemTemporaryFolder.GetSubfolder("AssemblyResolver");

                #endregion

                #region Set up trace source

                TraceSource = new TraceSource(thisType.Name ?? "", SourceLevels.All);

                // ToArray takes a snapshot so listeners can be removed without modifying the
                // collection being enumerated; afterwards the log file added below is the only
                // output.
                foreach (var traceListener in TraceSource.Listeners.OfType<DefaultTraceListener>().ToArray())
                    TraceSource.Listeners.Remove(traceListener);

                using (BaseExtractFolder.Access())
                {
                    // The log lands directly in the extract root as AssemblyResolver.log, next to
                    // the per-container subfolders.
                    var filePath = BaseExtractFolder.Path.Append(thisType.Name + ".log");
                    TraceSource.Listeners.Add(new TextFileTraceListener(filePath));
                }

                #endregion

                // Logging only starts to work from here, because LogEvent ignores messages while
                // TraceSource is null.
                LogEvent(TraceEventType.Information,
                    "Initialized assembly resolver:" +
                    "\nAssembly Name: " + thisType.Assembly.FullName +
                    string.Format("\nProcess Architecture: {0}", ProcessArchitecture) +
                    "\nOperating System: " + EnvironmentEx.OperatingSystem +
                    "\nFramework: " + EnvironmentEx.Framework +
                    "\nWeb Framework: " + EnvironmentEx.WebFramework);

                // The handler is hooked last, after every field is assigned, so it never runs
                // against a partly initialized class.
                AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
                LogEvent(TraceEventType.Information, "Registered AssemblyResolve event");
            }
            catch (Exception e)
            {
                var message =
                    string.Format(
                        "Failed initializing assembly resolver:" +
                        "\nAssembly Name: {0}:" +
                        "\nError:\n{1}",
                        
                        thisType.Assembly.FullName,
                        e);

                // If the failure happened before TraceSource was created, this message is silently
                // dropped.
                LogEvent(TraceEventType.Error, message);

                throw;
            }
        }

        /// <summary>
        /// Registers the merged assemblies described by the configuration resource of the primary assembly.
        /// </summary>
        /// <param name="primaryAssembly">The primary assembly.</param>
        /// <param name="configurationResourceName">Name of the configuration resource.</param>
        /// <param name="configurationVersion">Version of the configuration.</param>
        public static void Register(Assembly primaryAssembly, String configurationResourceName, String configurationVersion)
        {
            // Declared outside the try block so the catch can still report the file name; it stays
            // null if the constructor throws.
            ContainerAssembly containerAssembly = null;

            try
            {
                containerAssembly = new ContainerAssembly(primaryAssembly);

                LogEvent(TraceEventType.Information, 
                    "Registering container assembly:\nFile Name: " + containerAssembly.FileName + "\nAssembly Name: " + primaryAssembly.FullName);

                #region Deserializing configuration

                MergedConfiguration mergedConfiguration;

                // GetAssemblyResourceStream throws when the resource is missing, which fails the
                // whole registration through the catch below.
                using (var mergedConfigurationStream = 
                    GetAssemblyResourceStream(primaryAssembly, configurationResourceName))
                {
                    mergedConfiguration = 
                        MergedConfiguration.Deserialize(mergedConfigurationStream);
                }

                #endregion

                var managedAssemblies = new List<MergedAssembly>();
                var nativeAssemblies = new List<MergedAssembly>();
                // Newest DateModified among the selected mixed-mode and native entries; managed
                // entries never change it. It becomes a suffix of the extract folder name.
                var latestDateModified = DateTime.MinValue;

                foreach (var mergedAssembly in mergedConfiguration.MergedAssemblies)
                {
                    switch (mergedAssembly.Type)
                    {
                        case AssemblyType.Managed:
                            // Managed entries ignore Platform and need only AnyCPU or the exact
                            // process architecture.
                            if ((mergedAssembly.Architecture == AssemblyArchitecture.AnyCPU) ||
                                (mergedAssembly.Architecture == ProcessArchitecture))
                            {
                                mergedAssembly.ContainerAssembly = containerAssembly;
                                managedAssemblies.Add(mergedAssembly);
                            }
                            break;

                        case AssemblyType.MixedMode:
                            // Mixed-mode entries need both the platform and the exact
                            // architecture. They go into the resolve table but are loaded from
                            // disk, so their date takes part in naming the folder.
                            if (mergedAssembly.Platform == Platform &&
                                mergedAssembly.Architecture == ProcessArchitecture)
                            {
                                mergedAssembly.ContainerAssembly = containerAssembly;
                                managedAssemblies.Add(mergedAssembly);

                                if (mergedAssembly.DateModified > latestDateModified)
                                    latestDateModified = mergedAssembly.DateModified;
                            }
                            break;

                        case AssemblyType.Native:
                            // Native entries are kept in a separate list. They never enter the
                            // resolve table and are only pre-extracted so that native loading can
                            // find them through PATH.
                            if (mergedAssembly.Platform == Platform &&
                                mergedAssembly.Architecture == ProcessArchitecture)
                            {
                                mergedAssembly.ContainerAssembly = containerAssembly;
                                nativeAssemblies.Add(mergedAssembly);

                                if (mergedAssembly.DateModified > latestDateModified)
                                    latestDateModified = mergedAssembly.DateModified;
                            }
                            break;
                    }
                }

                #region Add available mixed-mode assemblies

                lock (ResolverLock)
                {
                    // Despite the variable name, this loop walks managed and mixed-mode entries
                    // alike. An existing key is kept, so when several containers list the same
                    // AssemblyName, the first one registered serves it.
                    foreach (var mixedModeAssembly in managedAssemblies)
                    {
                        if (!AvailableMergedAssemblies.ContainsKey(mixedModeAssembly.AssemblyName))
                            AvailableMergedAssemblies.Add(mixedModeAssembly.AssemblyName, mixedModeAssembly);
                    }
                }

                #endregion

                #region Set extract subfolder

                // For a container named Foo.dll in a 64-bit process this gives Foo.dll-x64. With a
                // nonzero latest date it becomes Foo.dll-x64-<base-36 ticks>, so changed native or
                // mixed-mode dates produce a new folder name.
                containerAssembly.ExtractSubfolder = string.Format("{0}{1}", containerAssembly.ExtractSubfolderPrefix, ProcessArchitecture);

                // Ticks stays 0 only when no mixed-mode or native entry was selected
                // (DateTime.MinValue), and then no suffix is added.
                if (latestDateModified.Ticks > 0)
                    containerAssembly.ExtractSubfolder += "-" + CryptoManager.Base36Encode(latestDateModified.Ticks);

                #endregion

                #region Log info

                // Managed and mixed-mode entries are logged by AssemblyName, while native entries
                // below are logged by FileName because they have no assembly identity to resolve.
                var loggedList = 
                    string.Join(
                        "\n",
                        managedAssemblies.Select(mergedAssembly => 
                            string.Format(
                                "{0} ({1}, {2})", 
                                mergedAssembly.AssemblyName, 
                                mergedAssembly.Type, 
                                mergedAssembly.Architecture)));

                LogEvent(TraceEventType.Information, 
                    string.Format(
                        "{0} -> Found {1} merged managed/mixed-mode assemblies for {2} {3}:\n{4}",
                        containerAssembly.FileName,
                        managedAssemblies.Count,
                        Platform,
                        ProcessArchitecture,
                        loggedList));

                loggedList =
                    string.Join(
                        "\n",
                        nativeAssemblies.Select(mergedAssembly =>
                            string.Format(
                                "{0} ({1}, {2})",
                                mergedAssembly.FileName,
                                mergedAssembly.Type,
                                mergedAssembly.Architecture)));

                LogEvent(TraceEventType.Information,
                    string.Format(
                        "{0} -> Found {1} merged native assemblies for {2} {3}:\n{4}",
                        containerAssembly.FileName,
                        nativeAssemblies.Count,
                        Platform,
                        ProcessArchitecture,
                        loggedList));

                #endregion

                // Order matters: stale sibling folders are removed first, then the current folder
                // is put on PATH, then native files are written into it.
                using (BaseExtractFolder.Access())
                {
                    DeleteOldExtractPaths(containerAssembly, BaseExtractFolder.Path);
                    
                    #region Configure path used for resolving native assemblies

                    var extractPath = BaseExtractFolder.Path.Append(containerAssembly.ExtractSubfolder);
                    AddEnvironmentPath(containerAssembly, extractPath);

                    #endregion

                    // Failures while pre-extracting are logged inside PreExtractAssemblies and do
                    // not abort registration.
                    PreExtractAssemblies(
                        containerAssembly, BaseExtractFolder.Path.Append(containerAssembly.ExtractSubfolder), nativeAssemblies, "native");
                }
            }
            catch (Exception e)
            {
                LogEvent(TraceEventType.Error, 
                    string.Format(
                        "Failed registering container assembly:" +
                        "\nFile Name: {0}\nAssembly Name: {1}:" +
                        "\nError:\n{2}",

                        containerAssembly?.FileName,
                        primaryAssembly.FullName,
                        e));

                throw;
            }
        }

        private static void LogEvent(TraceEventType eventType, string message)
        {
            // TraceSource is null early in the static constructor or when its setup failed;
            // messages are then discarded instead of throwing.
            if (TraceSource == null)
                return;

            TraceSource.TraceEvent(eventType, (int)eventType, message);
            // Flushing after every event keeps the log file complete even if the process ends
            // abruptly.
            TraceSource.Flush();
        }

        /// <summary>
        /// Deletes every folder in the extract root whose name starts with the container's prefix,
        /// except the current ExtractSubfolder. With current folder Foo.dll-x64-&lt;new date&gt;,
        /// both Foo.dll-x86 and Foo.dll-x64-&lt;old date&gt; are removed. Each failed deletion,
        /// such as a folder whose files are in use, is logged and skipped.
        /// </summary>
        private static void DeleteOldExtractPaths(ContainerAssembly containerAssembly, PhysicalPath baseExtractPath)
        {
            if (!Directory.Exists(baseExtractPath))
                return;

            // Without a current subfolder name there would be nothing to protect, so nothing is
            // deleted.
            if (string.IsNullOrEmpty(containerAssembly.ExtractSubfolder))
                return;

            try
            {
                var baseExtractDirectoryInfo = new DirectoryInfo(baseExtractPath);

                // The prefix ends with "-", so for Foo.dll only names beginning with Foo.dll- are
                // matched.
                foreach (var extractSubfolder in baseExtractDirectoryInfo.EnumerateDirectories(containerAssembly.ExtractSubfolderPrefix + "*"))
                {
                    if (extractSubfolder.Name.Equals(containerAssembly.ExtractSubfolder, StringComparison.OrdinalIgnoreCase))
                        continue;

                    try
                    {
                        extractSubfolder.Delete(true);
                        LogEvent(TraceEventType.Information, containerAssembly.FileName + " -> Deleted old extract folder:\n" + extractSubfolder.Name);
                    }
                    catch (Exception e)
                    {
                        LogEvent(TraceEventType.Error,
                            string.Format(
                                "{0} -> Failed deleting old extract folder:\n{1}\nError:\n{2}",
                                containerAssembly.FileName,
                                extractSubfolder.Name,
                                e));
                    }
                }
            }
            catch (Exception e)
            {
                LogEvent(TraceEventType.Error, string.Format("{0} -> Failed deleting old extract folders:\nError:\n{1}", containerAssembly.FileName, e));
            }
        }

        /// <summary>
        /// Extracts a group of entries ahead of any resolve request; an empty list does nothing and
        /// logs nothing. Errors are logged here, and only a TemporaryPathException can reach this
        /// catch because ExtractAssembly handles the others.
        /// </summary>
        private static void PreExtractAssemblies(ContainerAssembly containerAssembly, PhysicalPath extractPath, List<MergedAssembly> assemblies, string assemblyGroup)
        {
            if (assemblies.Count == 0)
                return;

            try
            {
                LogEvent(TraceEventType.Information, containerAssembly.FileName + " -> Pre-extracting " + assemblyGroup + " assemblies...");

                foreach (var mergedAssembly in assemblies)
                    ExtractAssembly(mergedAssembly, extractPath);
            }
            catch (Exception e)
            {
                LogEvent(TraceEventType.Error,
                    string.Format("{0} -> Failed pre-extracting {1} assemblies:\nError:\n{2}", containerAssembly.FileName, assemblyGroup, e));
            }
        }

        /// <summary>
        /// Writes the decrypted, decompressed resource to extractPath under the entry's FileName
        /// and returns the full path. On failure it logs and returns null, except for
        /// TemporaryPathException, which is rethrown to the caller.
        /// </summary>
        private static string ExtractAssembly(MergedAssembly mergedAssembly, PhysicalPath extractPath)
        {
            try
            {
                Directory.CreateDirectory(extractPath);

                var filePath = extractPath.Append(mergedAssembly.FileName);
                var fileInfo = new FileInfo(filePath);

                // An existing file is reused only when both its UTC write time and its length
                // equal the configured values; otherwise it is overwritten.
                if (fileInfo.Exists && 
                    fileInfo.LastWriteTimeUtc == mergedAssembly.DateModified &&
                    fileInfo.Length == mergedAssembly.Size)
                {
                    LogEvent(TraceEventType.Information, mergedAssembly.ContainerAssembly.FileName + " -> Assembly already extracted:\n" + mergedAssembly.FileName);
                    return filePath;
                }

                using (var inputStream = GetAssemblyResourceStream(mergedAssembly.ContainerAssembly.Assembly, mergedAssembly.ResourceName))
                {
                    using (var outputStream = fileInfo.Create())
                        MergedAssembly.Deserialize(inputStream, outputStream);
                }

                // Stamping the configured date makes the check above succeed on later calls and in
                // later processes, so the file is not rewritten each time.
                fileInfo.LastWriteTimeUtc = mergedAssembly.DateModified;

                LogEvent(TraceEventType.Information, mergedAssembly.ContainerAssembly.FileName + " -> Extracted assembly:\n" + mergedAssembly.FileName);
                return filePath;
            }
            catch (Exception e)
            {
                LogEvent(TraceEventType.Error, 
                    string.Format(
                        "{0} -> Failed extracting assembly:\n{1}" + 
                        "\nError:\n{2}", mergedAssembly.ContainerAssembly.FileName, mergedAssembly.FileName, e));

                if (e is TemporaryPathException)
                    throw;

                return null;
            }
        }

        /// <summary>
        /// Handler for AppDomain.AssemblyResolve. It returns a cached assembly, loads a registered
        /// one, or returns null.
        /// </summary>
        private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            try
            {
                lock (ResolverLock)
                {
                    Assembly loadedAssembly;

                    // The cache is checked first, so a name that was already loaded is never
                    // extracted or loaded again.
                    if (LoadedAssemblies.TryGetValue(args.Name, out loadedAssembly))
                    {
                        LogEvent(TraceEventType.Information, "Received AssemblyResolve event -> Returned already loaded assembly:\n" + GetArgsInfo(args));
                        return loadedAssembly;
                    }

                    MergedAssembly mergedAssembly;

                    if (AvailableMergedAssemblies.TryGetValue(args.Name, out mergedAssembly))
                    {
                        loadedAssembly = LoadAssembly(mergedAssembly);
                        // Add cannot collide with an existing key, because the cache was checked
                        // under the same lock.
                        LoadedAssemblies.Add(args.Name, loadedAssembly);

                        LogEvent(TraceEventType.Information, 
                            "Received AssemblyResolve event -> Successfully loaded and returned assembly:\n" + GetArgsInfo(args) +
                            "\nFile Name:\n" + mergedAssembly.FileName + "\nContainer File Name:\n" + mergedAssembly.ContainerAssembly.FileName);

                        return loadedAssembly;
                    }
                }

                // Returning null lets other handlers, or the runtime's normal load failure, deal
                // with the request.
                LogEvent(TraceEventType.Information, "Received AssemblyResolve event -> No match for assembly:\n" + GetArgsInfo(args));
            }
            catch (Exception e)
            {
                LogEvent(TraceEventType.Error, 
                    string.Format(
                        "Received AssemblyResolve event -> Failed resolving assembly:\n{0}" +
                        "\nError:\n{1}", GetArgsInfo(args), e));
                
                // Other errors are treated like an unmatched name and return null; a
                // TemporaryPathException propagates out of the event.
                if (e is TemporaryPathException)
                    throw;
            }

            return null;
        }

        /// <summary>
        /// Managed entries are loaded from in-memory bytes; every other type reaching here, which
        /// can only be mixed-mode, is loaded from a file on disk and has its module initializer
        /// run.
        /// </summary>
        private static Assembly LoadAssembly(MergedAssembly mergedAssembly)
        {
            if (mergedAssembly.Type == AssemblyType.Managed)
                return Assembly.Load(GetAssemblyBytes(mergedAssembly));

            using (BaseExtractFolder.Access())
            {
                var extractPath = BaseExtractFolder.Path.Append(mergedAssembly.ContainerAssembly.ExtractSubfolder);
                // The file is extracted into the container's current subfolder, or reused if its
                // date and size already match, and then loaded by path.
                var loadedAssembly = Assembly.LoadFrom(ExtractAssembly(mergedAssembly, extractPath));

                RunModuleInitializer(loadedAssembly);
                return loadedAssembly;
            }
        }

        /// <summary>
        /// The buffer is sized from the configured Size and wrapped in a fixed-size MemoryStream,
        /// so the decompressed data must not be longer than Size or the write throws.
        /// </summary>
        private static byte[] GetAssemblyBytes(MergedAssembly mergedAssembly)
        {
            var assemblyBytes = new byte[mergedAssembly.Size];

            using (var inputStream = GetAssemblyResourceStream(mergedAssembly.ContainerAssembly.Assembly, mergedAssembly.ResourceName))
            {
                using (var outputStream = new MemoryStream(assemblyBytes))
                    MergedAssembly.Deserialize(inputStream, outputStream);
            }

            return assemblyBytes;
        }

        /// <summary>
        /// Runs the module constructor with Thread.CurrentPrincipal set to null and the
        /// call-context slot below removed, then puts both back.
        /// </summary>
        private static void RunModuleInitializer(Assembly assembly)
        {
            var currentPrincipal = Thread.CurrentPrincipal;
            Thread.CurrentPrincipal = null;

            // Glimpse clears HttpContext upon scripts that doesn't started with "/" and if we do not do this it will break.
            // See Glimpse.Core.Extensibility.HttpContextExtensions.FetchInternal method for more information.
            var httpContext = CallContext.LogicalGetData(@"Glimpse.HttpContext"); 

            if (httpContext != null)
                CallContext.FreeNamedDataSlot(@"Glimpse.HttpContext"); 

            // A module constructor runs at most once per module; forcing it here runs it right
            // after LoadFrom, under the cleared principal and slot.
            RuntimeHelpers.RunModuleConstructor(assembly.ManifestModule.ModuleHandle);

            Thread.CurrentPrincipal = currentPrincipal;

            if (httpContext != null)
                CallContext.LogicalSetData(@"Glimpse.HttpContext", httpContext);
        }

        private static string GetArgsInfo(ResolveEventArgs args)
        {
            // RequestingAssembly can be null, in which case the log shows <unknown>.
            return
                "Assembly Name:\n" + args.Name +
                "\nRequesting Assembly:\n" + (args.RequestingAssembly?.FullName ?? "<unknown>");
        }

        /// <summary>
        /// Appends path to this process's PATH unless an identical entry is already present; errors
        /// are logged and not rethrown. For PATH "C:\a;C:\b" the result is "C:\a;C:\b;" followed by
        /// path.
        /// </summary>
        private static void AddEnvironmentPath(ContainerAssembly containerAssembly, string path)
        {
            try
            {
                var pathSource = Environment.GetEnvironmentVariable("PATH");
                string pathTarget;

                if (string.IsNullOrWhiteSpace(pathSource))
                {
                    // An empty or whitespace PATH is replaced by the single path, with no leading
                    // separator.
                    pathTarget = path;
                }
                else
                {
                    // An entry matches only if it is exactly equal to path, ignoring case.
                    if (pathSource.Split(Path.PathSeparator).LastOrDefault(p => p.Equals(path, StringComparison.OrdinalIgnoreCase)) != null)
                    {
                        LogEvent(TraceEventType.Information,
                            containerAssembly.FileName + " -> Path already exists in process environment variable PATH for resolving native assemblies:\n" + path);

                        return;
                    }

                    pathTarget = pathSource + Path.PathSeparator + path;
                }

                // This changes only the current process's environment, which Windows searches when
                // loading native DLLs.
                Environment.SetEnvironmentVariable("PATH", pathTarget);
                LogEvent(TraceEventType.Information,
                    containerAssembly.FileName + " -> Added path to process environment variable PATH for resolving native assemblies:\n" + path);
            }
            catch (Exception e)
            {
                LogEvent(TraceEventType.Error,
                    string.Format("{0} -> Failed adding path to process environment variable PATH for resolving native assemblies:" +
                     "\n{1}\nError:\n{2}",
                        containerAssembly.FileName, path, e));
            }
        }

        /// <summary>
        /// Throws instead of returning null, so callers always get a usable stream.
        /// </summary>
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
        /// Deletes a folder left by an earlier layout under the system temporary folder; every
        /// error is ignored.
        /// </summary>
        private static void MigrateLegacyFolders(TemporaryFolder temporaryFolder)
        {
            try
            {
                using (temporaryFolder.Access())
                    DeleteLegacyPath(temporaryFolder.Path.Append("AssemblyUltimate"));
            }
            catch { }
        }

        /// <summary>
        /// Returns true only if the folder existed and was deleted; a missing folder or any error
        /// gives false.
        /// </summary>
        private static bool DeleteLegacyPath(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                    return true;
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Returns true when the folder was moved or did not exist, and false only when the move
        /// threw.
        /// </summary>
        private static bool MoveLegacyPath(string path, string newPath)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Move(path, newPath);
                    return true;
                }
                else
                   return true;
            }
            catch { }

            return false;
        }
    }
}
