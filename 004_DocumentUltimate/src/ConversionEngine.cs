/*
 * Keeps a registry of conversion engines and the shared load and save steps they use. The static
 * constructor registers each concrete subclass in this assembly under a case-insensitive name with
 * a priority and a constructor invoker. Create builds a fresh engine by name, and GetCached hands
 * out one shared instance per name. Subclasses call Load, Save3 or SavePages with disk and stream
 * callbacks, and these helpers pick the callback by whether the input or output context carries a
 * handler.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GleamTech;
using GleamTech.DocumentUltimate;
using GleamTech.IO;
using GleamTech.Reflection;

abstract class ConversionEngine : IDisposable
{
    /// <summary>
    /// Maps each name to its priority and factory; Register fills it, and Create and the name
    /// listings read it.
    /// </summary>
    private static readonly ConcurrentDictionary<string, EngineInfo> _engineMapCache;
    private static readonly ConcurrentDictionary<string, ConversionEngine> _engineInstanceCache;

    public abstract bool CanLoad(DocumentFormat format);

    public abstract bool CanSave(DocumentFormat format);

    public abstract void Load(InputContext inputContext);

    public abstract string[] Save2(OutputContext outputContext);

    public abstract void Dispose();

    public virtual bool CanConvert(DocumentFormat loadFormat, DocumentFormat saveFormat)
    {
        return CanLoad(loadFormat) && CanSave(saveFormat);
    }

    static ConversionEngine()
    {
        _engineMapCache = new ConcurrentDictionary<string, EngineInfo>(StringComparer.OrdinalIgnoreCase);
        _engineInstanceCache = new ConcurrentDictionary<string, ConversionEngine>(StringComparer.OrdinalIgnoreCase);

        Register(typeof(ConversionEngine).Assembly);
    }

    internal static void Register(Assembly assembly)
    {
        foreach (var type in
            from type in assembly.GetTypes()
            where type.IsClass && !type.IsAbstract && type.IsSubclassOf(typeof(ConversionEngine))
            select type)
        {
            Register(type);
        }
    }

    internal static void Register(Type engineType)
    {
        string engineName;
        int? engineMaxPriority = null;

        var engineAttribute = engineType.GetCustomAttribute<EngineAttribute>(false);
        if (engineAttribute != null)
        {
            engineName = engineAttribute.EngineName;
            engineMaxPriority = engineAttribute.Priority;
        }
        else
        {
            // Without the attribute, a trailing "EngineProvider" (14 characters) is cut, so
            // "PdfEngineProvider" registers as "Pdf"; other type names are used whole.
            var name = engineType.Name;
            engineName = name.EndsWith("EngineProvider")
                ? name.Substring(0, name.Length - 14)
                : name;
        }

        // TryAdd keeps the first registration for a name, compared case-insensitively, and ignores
        // later ones. An engine with no priority gets int.MaxValue and sorts last. The factory
        // wraps the public parameterless constructor.
        _engineMapCache.TryAdd(
            engineName,
            new EngineInfo
            {
                Priority = engineMaxPriority ?? int.MaxValue,
                Factory = FastReflectionFactories.ConstructorInvokerFactory.Create(engineType.GetConstructor(Type.EmptyTypes))
            }
        );
    }

    internal static ConversionEngine Create(DocumentEngine engine)
    {
        return Create(engine.ToString());
    }

    internal static ConversionEngine Create(string engineName)
    {
        EngineInfo engineMap;
        // An unregistered name throws instead of returning null.
        if (!_engineMapCache.TryGetValue(engineName, out engineMap))
            throw ExceptionUtil.ParameterInvalid("engineName", "The specified engine is not found.");

        return (ConversionEngine)engineMap.Factory.Invoke(new object[0]);
    }

    internal static ConversionEngine GetCached(DocumentEngine engine)
    {
        return GetCached(engine.ToString());
    }

    internal static ConversionEngine GetCached(string engineName)
    {
        // Under concurrent first calls Create may run more than once for a name, but only one
        // instance is stored and returned to every caller.
        return _engineInstanceCache.GetOrAdd(engineName, Create);
    }

    internal static IEnumerable<string> GetEngineNames()
    {
        return _engineMapCache.Keys;
    }

    internal static IEnumerable<string> GetEnginesByPriority()
    {
        // Ascending priority, so lower numbers come first and engines registered without one come
        // last.
        return
            from kvp in _engineMapCache.OrderBy(kvp => kvp.Value.Priority)
            select kvp.Key;
    }

    protected static void Load(
        ConversionContext conversionContext,
        Action<string> diskLoadCallback, Action<Stream> streamLoadCallback)
    {
        // Without a handler, the input File is a disk path passed straight to the disk callback.
        if (conversionContext.InputContext.Handler == null)
        {
            diskLoadCallback(conversionContext.InputContext.File);
            return;
        }

        var streamResult = conversionContext.InputContext.Handler.OpenRead(
            conversionContext.InputContext.File,
            conversionContext.InputContext.Options
        );

        // A handler that returns null is treated as an error rather than skipping the load.
        if (streamResult == null)
            throw ExceptionUtil.ParameterNull("streamResult");

        // The stream is disposed as soon as the callback returns, so all reading must finish
        // inside the callback.
        using (streamResult.Stream)
        {
            streamLoadCallback(streamResult.Stream);
        }
    }

    protected static string[] Save3(
        ConversionContext conversionContext,
        Action<string> diskSaveCallback, Action<Stream> streamSaveCallback)
    {
        if (conversionContext.OutputContext.Handler == null)
        {
            diskSaveCallback(conversionContext.OutputContext.File);
        }
        else
        {
            var streamResult = conversionContext.OutputContext.Handler.OpenWrite(
                conversionContext.OutputContext.File,
                conversionContext
            );

            if (streamResult == null)
                throw ExceptionUtil.ParameterNull("streamResult");

            using (streamResult.Stream)
            {
                streamSaveCallback(streamResult.Stream);
            }
        }

        // Returns the output File name whether it went to disk or to a handler.
        return new[] { conversionContext.OutputContext.File };
    }

    protected static string[] SavePages(
        ConversionContext conversionContext, NumberRange range, int finalPageNumber,
        Action<int, string> diskSaveCallback, Action<int, Stream> streamSaveCallback)
    {
        var outputFiles = new List<string>();
        // Page files go in the same directory as the output File; a bare file name yields an empty
        // root.
        var outputRootDir = new BackSlashPath(conversionContext.OutputContext.File).Parent() ?? string.Empty;
        // Page numbers are zero-padded to the width of the last page. With finalPageNumber 120,
        // CountDigits gives floor(log10 120) + 1 = 3, so page 7 of "out.png" becomes
        // "out-007.png".
        var pageDigits = CountDigits(finalPageNumber);
        conversionContext.FinalPageNumber = finalPageNumber;

        // A single-output handler, such as a stream target, receives only the first page of the
        // range.
        var pageNumbers = conversionContext.OutputContext.Handler is ISingleOutputHandler
            ? range.Enumerate(finalPageNumber).Take(1)
            : range.Enumerate(finalPageNumber);

        foreach (int pageNumber in pageNumbers)
        {
            // The context's page fields let handlers see which page is being written; both are
            // reset to 0 after the loop completes.
            conversionContext.CurrentPageNumber = pageNumber;

            var outputFile = outputRootDir.Append(BuildPageFileName(
                conversionContext.OutputContext.File, pageNumber, pageDigits));

            if (conversionContext.OutputContext.Handler == null)
            {
                diskSaveCallback(pageNumber, outputFile);
            }
            else
            {
                var streamResult = conversionContext.OutputContext.Handler.OpenWrite(
                    outputFile,
                    conversionContext
                );

                if (streamResult == null)
                    throw ExceptionUtil.ParameterNull("streamResult");

                using (streamResult.Stream)
                {
                    streamSaveCallback(pageNumber, streamResult.Stream);
                }
            }

            outputFiles.Add(outputFile);
        }

        conversionContext.CurrentPageNumber = 0;
        conversionContext.FinalPageNumber = 0;

        return outputFiles.ToArray();
    }

    protected static int CountDigits(int finalPageNumber)
    {
        return (int)(Math.Floor(Math.Log10(finalPageNumber)) + 1);
    }

    /// <summary>
    /// Builds only a file name from the stem, a hyphen, the padded number and the original
    /// extension; SavePages prepends the directory.
    /// </summary>
    protected static string BuildPageFileName(string outputFile, int pageNumber, int pageDigits)
    {
        var backSlashPath = new BackSlashPath(outputFile);
        return string.Format(
            "{0}-{1}{2}",
            backSlashPath.FileNameWithoutExtension,
            pageNumber.ToString("D" + pageDigits),
            backSlashPath.Extension
        );
    }

    private class EngineInfo
    {
        public int Priority;
        public IConstructorInvoker Factory;
    }
}
