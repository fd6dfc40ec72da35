/*
 * Serves as the base of every format converter and as a registry from each DocumentEngine to the
 * concrete converter class marked with it. The static constructor scans this assembly once, and
 * CreateForEngine builds a new converter from the stored constructor. Subclasses call the
 * protected helpers from Load and Save; these helpers choose between a disk path and a handler
 * stream and dispose the returned stream after the callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GleamTech;
using GleamTech.DocumentUltimate;
using GleamTech.Reflection;

internal abstract class DocumentConverter : IDisposable
{
    #region Methods-Instance

    public abstract bool CanConvert(DocumentFormat loadableFormat, DocumentFormat savableFormat);

    public abstract void Load(string inputFile, InputOptions inputOptions, IInputHandler inputHandler);

    public abstract string[] Save(string outputFile, OutputOptions outputOptions, IOutputHandler outputHandler);

    public abstract void Dispose();

    #endregion

    #region Methods-Static

    private static readonly Dictionary<DocumentEngine, IConstructorInvoker>
        engineConstructors = new Dictionary<DocumentEngine, IConstructorInvoker>();

    static DocumentConverter()
    {
        RegisterEngines(typeof(DocumentConverter).Assembly);
    }

    internal static void RegisterEngines(Assembly assembly)
    {
        // Only concrete subclasses are considered, and their parameterless constructor is what
        // gets registered.
        foreach (var type in assembly.GetTypes().Where(type => type.IsClass && !type.IsAbstract && type.IsSubclassOf(typeof(DocumentConverter))))
        {
            EngineAttribute attribute = type.GetCustomAttribute<EngineAttribute>(false);
            // Classes without the attribute are skipped; Dictionary.Add throws if two classes
            // claim the same engine.
            if (attribute != null)
                engineConstructors.Add(attribute.Engine, FastReflectionFactories.ConstructorInvokerFactory.Create(type.GetConstructor(Type.EmptyTypes)));
        }
    }

    internal static DocumentConverter CreateForEngine(DocumentEngine engine)
    {
        IConstructorInvoker producer;
        // An engine that was never registered raises an invalid-parameter error; otherwise each
        // call returns a fresh instance.
        if (!engineConstructors.TryGetValue(engine, out producer))
            throw ExceptionUtil.ParameterInvalid("engine", "The specified engine is not found.");

        return (DocumentConverter)producer.Invoke();
    }

    #endregion

    #region Protected Methods-Static

    protected static void ReadInput(ConversionContext conversionContext, Action<string> diskLoadCallback, Action<Stream> streamLoadCallback)
    {
        // With no input handler, InputFile is treated as a disk path.
        if (conversionContext.InputHandler == null)
            diskLoadCallback(conversionContext.InputFile);
        else
        {
            var streamResult = conversionContext.InputHandler.OpenRead(conversionContext.InputFile, conversionContext.InputOptions);
            if (streamResult == null)
                throw ExceptionUtil.ParameterNull("streamResult");

            // The handler's stream is disposed after the callback, even when loading throws.
            using (streamResult.Stream)
            {
                streamLoadCallback(streamResult.Stream);
            }
        }
    }

    protected static string[] WriteOutput(ConversionContext conversionContext, Action<string> diskSaveCallback, Action<Stream> streamSaveCallback)
    {
        if (conversionContext.OutputHandler == null)
            diskSaveCallback(conversionContext.OutputFile);
        else
        {
            var streamResult = conversionContext.OutputHandler.OpenWrite(conversionContext.OutputFile, conversionContext);
            if (streamResult == null)
                throw ExceptionUtil.ParameterNull("streamResult");

            using (streamResult.Stream)
            {
                streamSaveCallback(streamResult.Stream);
            }
        }

        // The result is the single OutputFile name, whether the output went to disk or to a
        // stream.
        return new[] { conversionContext.OutputFile };
    }

    protected static string[] SaveOutputPages(ConversionContext conversionContext, NumberRange range, int finalPageNumber,
        Action<int, string> diskSaveCallback, Action<int, Stream> streamSaveCallback)
    {
        List<string> resultFiles = new List<string>();

        // When the output path has no parent, the page files are built against an empty path,
        // leaving the bare file names.
        GleamTech.IO.BackSlashPath resultPath = new GleamTech.IO.BackSlashPath(conversionContext.OutputFile).Parent() ?? (GleamTech.IO.BackSlashPath)string.Empty;

        var pageDigits = CountDigits(finalPageNumber);

        conversionContext.FinalPageNumber = finalPageNumber;

        // A single-output handler writes to one stream, so only the first page of the range is
        // produced.
        foreach (var pageNumber in (conversionContext.OutputHandler is ISingleOutputHandler
            ? range.Enumerate(finalPageNumber).Take(1)
            : range.Enumerate(finalPageNumber)))
        {
            conversionContext.CurrentPageNumber = pageNumber;

            // For OutputFile "out.png" with final page 12, pageDigits is 2 and page 3 becomes
            // "out-03.png" in the same folder.
            string resultFile = (string)resultPath.Append(BuildPageFileName(conversionContext.OutputFile, pageNumber, pageDigits));

            if (conversionContext.OutputHandler == null)
                diskSaveCallback(pageNumber, resultFile);
            else
            {
                var streamResult = conversionContext.OutputHandler.OpenWrite(resultFile, conversionContext);
                if (streamResult == null)
                    throw ExceptionUtil.ParameterNull("streamResult");

                using (streamResult.Stream)
                {
                    streamSaveCallback(pageNumber, streamResult.Stream);
                }
            }

            resultFiles.Add(resultFile);
        }

        // The page counters are reset so the context does not keep reporting the last page after
        // the loop.
        conversionContext.CurrentPageNumber = 0;
        conversionContext.FinalPageNumber = 0;

        return resultFiles.ToArray();
    }

    protected static int CountDigits(int finalPageNumber)
    {
        // Counts decimal digits as floor(log10(n)) + 1, so 12 gives 1 + 1 = 2 and 100 gives 3; it
        // expects n of at least 1.
        return (int)(Math.Floor(Math.Log10(finalPageNumber)) + 1);
    }

    protected static string BuildPageFileName(string outputFile, int pageNumber, int pageDigits)
    {
        var output = new GleamTech.IO.BackSlashPath(outputFile);
        return string.Format("{0}-{1}{2}", output.FileNameWithoutExtension, pageNumber.ToString("D" + pageDigits), output.Extension);
    }

    #endregion
}
