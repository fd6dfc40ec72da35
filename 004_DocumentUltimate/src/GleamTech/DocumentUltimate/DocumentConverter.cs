using System;
using System.Collections.Generic;
using System.IO;
using GleamTech.FileProviders;
using GleamTech.IO;
using GleamTech.Util;

namespace GleamTech.DocumentUltimate
{
    /// <summary>
    /// The document converter for converting input document files or streams to the desired output document file or stream format.
    /// </summary>
    public class DocumentConverter
    {
        private readonly bool _trialMode;
        private readonly InputContext inputContext;
        internal bool IntegratedMode { get; set; }

        /// <summary>
        /// Shared by all public constructors. It only reads the configuration; the public
        /// constructors set the input context.
        /// </summary>
        private DocumentConverter(DocumentUltimateConfiguration configuration)
        {
            // A null configuration falls back to the current global configuration.
            if (configuration == null)
                configuration = DocumentUltimateConfiguration.Current;

            _trialMode = configuration.IsLicensed();
            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentConverter"/> class.
        /// </summary>
        /// <param name="inputFile">The input file.</param>
        /// <param name="inputOptions">The input options.</param>
        /// <param name="configuration">The configuration.</param>
        public DocumentConverter(FileProvider inputFile, InputOptions inputOptions = null, DocumentUltimateConfiguration configuration = null)
            : this(configuration)
        {
            inputContext = new InputContext(inputFile, inputOptions);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentConverter"/> class.
        /// </summary>
        /// <param name="inputFile">The input file.</param>
        /// <param name="inputFormat">The input format.</param>
        public DocumentConverter(FileProvider inputFile, DocumentFormat inputFormat, DocumentUltimateConfiguration configuration = null)
            : this(inputFile, new InputOptions(inputFormat), configuration)
        { }


        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentConverter"/> class.
        /// </summary>
        /// <param name="inputStream">The input stream.</param>
        /// <param name="inputOptions">The input options.</param>
        /// <param name="configuration">The configuration.</param>
        public DocumentConverter(Stream inputStream, InputOptions inputOptions, DocumentUltimateConfiguration configuration = null)
            : this(configuration)
        {
            if (inputStream == null)
                throw ExceptionUtil.ParameterNull("inputStream");

            if (inputOptions == null)
                throw ExceptionUtil.ParameterNull("inputOptions");

            // A stream has no file name to detect the format from, so the format must be given
            // explicitly. The provider's name is built as "InputStream." plus that format's
            // default extension.
            var inputFormatInfo = DocumentFormatInfo.Get(inputOptions.Format);
            if (inputFormatInfo == null)
                throw new Exception("Document format should be specified for the input stream.");

            inputContext = new InputContext(new StreamFileProvider("InputStream." + inputFormatInfo.DefaultExtension,
                inputStream) { RewindAfterRead = false }, inputOptions);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentConverter"/> class.
        /// </summary>
        /// <param name="inputStream">The input stream.</param>
        /// <param name="inputFormat">The input format.</param>
        /// <param name="configuration">The configuration.</param>
        public DocumentConverter(Stream inputStream, DocumentFormat inputFormat, DocumentUltimateConfiguration configuration = null)
            : this(inputStream, new InputOptions(inputFormat), configuration)
        { }


        /// <summary>
        /// Determines whether can convert to output format using the specified output format.
        /// </summary>
        /// <param name="outputFormat">The output format.</param>
        /// <returns>
        ///   <c>true</c> if this instance is can convert to output format using the specified output format; otherwise, <c>false</c>.
        /// </returns>
        public bool CanConvertTo(DocumentFormat outputFormat, DocumentEngine? engine = null)
        {
            // An input format that does not resolve gives null info, which CanConvert turns into
            // false rather than an exception.
            var inputFormatInfo = DocumentFormatInfo.Get(inputContext.Format);
            var outputFormatInfo = DocumentFormatInfo.Get(outputFormat);
            return CanConvert(inputFormatInfo, outputFormatInfo, engine);
        }

        /// <summary>
        /// Determines whether can convert to output format using the specified output file.
        /// </summary>
        /// <param name="outputFile">The output file.</param>
        /// <returns>
        ///   <c>true</c> if this instance is can convert to output format using the specified output file; otherwise, <c>false</c>.
        /// </returns>
        public bool CanConvertTo(string outputFile, DocumentEngine? engine = null)
        {
            var inputFormatInfo = DocumentFormatInfo.Get(inputContext.Format);
            var outputFormatInfo = DocumentFormatInfo.Get(outputFile);
            return CanConvert(inputFormatInfo, outputFormatInfo, engine);
        }

        /// <summary>
        /// Enumerates the possible output formats.
        /// </summary>
        public IEnumerable<DocumentFormat> EnumeratePossibleOutputFormats(DocumentEngine? engine = null)
        {
            // Checks against the format recorded in this converter's input context.
            return EnumeratePossibleOutputFormats(inputContext.Format, engine);
        }

        /// <summary>
        /// Converts the document to the specified output format.
        /// </summary>
        /// <param name="outputOptions">The output options.</param>
        public DocumentConverterResult ConvertTo(OutputOptions outputOptions, DocumentEngine? engine = null)
        {
            if (outputOptions == null)
                throw ExceptionUtil.ParameterNull("outputOptions");

            // The format must resolve to a known one, since its default extension builds the
            // output file name.
            var outputFormatInfo = DocumentFormatInfo.Get(outputOptions.Format);
            if (outputFormatInfo == null)
                throw new Exception("The specified output format is invalid.");

            // The output goes next to the input through a clone of the input provider. Its file
            // name is the input file name with a dot and the output format's default extension
            // appended, in the input's folder.
            var outputFile = inputContext.File.Clone();
            var inputPath = new PhysicalPath(inputContext.File.File);
            var outputFileName = inputPath.FileName + "." + outputFormatInfo.DefaultExtension;
            outputFile.File = inputPath.Parent().ToString().Length == 0 ? outputFileName : (string)inputPath.Parent().Append(outputFileName);

            var outputContext = new OutputContext(outputFile, outputOptions);

            return ConvertCore(outputContext, engine);
        }

        /// <summary>
        /// Converts the document to the specified output format.
        /// </summary>
        /// <param name="outputFormat">The output format.</param>
        public DocumentConverterResult ConvertTo(DocumentFormat outputFormat, DocumentEngine? engine = null)
        {
            return ConvertTo(new OutputOptions(outputFormat), engine);
        }

        /// <summary>
        /// Converts the document to the specified output format.
        /// </summary>
        /// <param name="outputFile">The output file.</param>
        /// <param name="outputOptions">The output options.</param>
        public DocumentConverterResult ConvertTo(FileProvider outputFile, OutputOptions outputOptions = null, DocumentEngine? engine = null)
        {
            // Output options may be null here; no check is made before the context is built.
            var outputContext = new OutputContext(outputFile, outputOptions);

            return ConvertCore(outputContext, engine);
        }

        /// <summary>
        /// Converts the document to the specified output format.
        /// </summary>
        /// <param name="outputFile">The output file.</param>
        /// <param name="outputFormat">The output format.</param>
        public DocumentConverterResult ConvertTo(FileProvider outputFile, DocumentFormat outputFormat, DocumentEngine? engine = null)
        {
            return ConvertTo(outputFile, new OutputOptions(outputFormat), engine);
        }

        /// <summary>
        /// Converts the document to the specified output format.
        /// </summary>
        /// <param name="outputStream">The output stream.</param>
        /// <param name="outputOptions">The output options.</param>
        public DocumentConverterResult ConvertTo(Stream outputStream, OutputOptions outputOptions, DocumentEngine? engine = null)
        {
            if (outputStream == null)
                throw ExceptionUtil.ParameterNull("outputStream");

            if (outputOptions == null)
                throw ExceptionUtil.ParameterNull("outputOptions");

            // The format cannot be inferred from a stream, so it must resolve to a known one
            // before a name is derived for the output provider.
            var outputFormatInfo = DocumentFormatInfo.Get(outputOptions.Format);
            if (outputFormatInfo == null)
                throw new Exception("Document format should be specified for the output stream.");

            // The output name is derived from the input file name the same way as for file output.
            // Only the stream receives the converted data.
            var inputPath = new BackSlashPath(inputContext.File.File);

            var outputContext = new OutputContext(new StreamFileProvider((string)inputPath.Parent().Append(inputPath.FileName + "." + outputFormatInfo.DefaultExtension),
                outputStream) { RewindAfterWrite = false }, outputOptions);

            return ConvertCore(outputContext, engine);
        }

        /// <summary>
        /// Converts the document to the specified output format.
        /// </summary>
        /// <param name="outputStream">The output stream.</param>
        /// <param name="outputFormat">The output format.</param>
        public DocumentConverterResult ConvertTo(Stream outputStream, DocumentFormat outputFormat, DocumentEngine? engine = null)
        {
            return ConvertTo(outputStream, new OutputOptions(outputFormat), engine);
        }

        internal DocumentConverterResult ConvertCore(OutputContext outputContext, DocumentEngine? engine)
        {
            // Conversion is refused when _trialMode is set, unless the converter runs in
            // IntegratedMode. This check comes before any engine is created.
            if (_trialMode && !IntegratedMode)
                throw new Exception("Could not convert because trial has expired, please purchase a license.");

            DocumentEngine foundKnownEngine;

            // The result starts its stopwatch here, so the measured time includes engine
            // selection, loading and saving.
            var result = new DocumentConverterResult();
            // The engine is chosen first and disposed by the using block, even when Load or Save
            // throws. foundKnownEngine is used only for the Portable check below.
            using (var engineProvider = CreateEngineProvider(DocumentFormatInfo.Get(inputContext.Format), DocumentFormatInfo.Get(outputContext.Format), engine, out foundKnownEngine))
            {
                engineProvider.Load(inputContext);

                var pdfOutputOptions = outputContext.Options as PdfOutputOptions;
                // The PDF goes through a second pass with the Portable engine when the output is
                // PDF and either the PDF options use extended features or the input carries at
                // least one attachment. The pass is skipped when the chosen engine is already
                // Portable, because that engine writes the final file directly.
                if (foundKnownEngine != DocumentEngine.Portable && outputContext.Format == DocumentFormat.Pdf && 
                    ((pdfOutputOptions != null && pdfOutputOptions.HasExtendedFeatures()) || 
                     (inputContext.Attachments != null && inputContext.Attachments.Length > 0)))
                {
                    // The intermediate PDF is a temporary file that exists only inside this block.
                    // Both the temporary file and the second engine are disposed before the result
                    // is returned.
                    using (var intermediateFile = new TemporaryFileProvider("TemporaryFile.pdf"))
                    using (var intermediateProcess = EngineProviderBase.CreateEngine(DocumentEngine.Portable))
                    {
                        // The first engine writes to the temporary file with the caller's options.
                        // The Portable engine then reads that file back as PDF and writes the real
                        // output.
                        engineProvider.Save(new OutputContext(intermediateFile, outputContext.Options));

                        intermediateProcess.Load(new InputContext(intermediateFile, new InputOptions(DocumentFormat.Pdf)));

                        // Attachments are copied onto the output context only in this branch. In
                        // the single-pass branch, outputContext.Attachments keeps whatever it
                        // already held.
                        if (inputContext.Attachments != null && inputContext.Attachments.Length > 0)
                            outputContext.Attachments = inputContext.Attachments;

                        result.OutputFiles = intermediateProcess.Save(outputContext);
                    }
                }
                else
                    result.OutputFiles = engineProvider.Save(outputContext);

                // result.Attachments is never null: a null value on the context becomes an empty
                // array.
                result.Attachments = outputContext.Attachments ?? Array.Empty<AttachmentInfo>();
            }

            return result;
        }

        #region Static Methods

        /// <summary>
        /// Determines whether can convert to output format using the specified output format.
        /// </summary>
        /// <param name="inputFormat">The input format.</param>
        /// <param name="outputFormat">The output format.</param>
        /// <returns>
        ///   <c>true</c> if this instance is can convert to output format using the specified output format; otherwise, <c>false</c>.
        /// </returns>
        public static bool CanConvert(DocumentFormat inputFormat, DocumentFormat outputFormat, DocumentEngine? engine = null)
        {
            var inputFormatInfo = DocumentFormatInfo.Get(inputFormat);
            var outputFormatInfo = DocumentFormatInfo.Get(outputFormat);
            return CanConvert(inputFormatInfo, outputFormatInfo, engine);
        }

        /// <summary>
        /// Determines whether can convert to output format using the specified input format.
        /// </summary>
        /// <param name="inputFile">The input file.</param>
        /// <param name="outputFormat">The output format.</param>
        /// <returns>
        ///   <c>true</c> if this instance is can convert to output format using the specified input format; otherwise, <c>false</c>.
        /// </returns>
        public static bool CanConvert(string inputFile, DocumentFormat outputFormat, DocumentEngine? engine = null)
        {
            var inputFormatInfo = DocumentFormatInfo.Get(inputFile);
            var outputFormatInfo = DocumentFormatInfo.Get(outputFormat);
            return CanConvert(inputFormatInfo, outputFormatInfo, engine);
        }

        /// <summary>
        /// Determines whether can convert to output format using the specified input format.
        /// </summary>
        /// <param name="inputFile">The input file.</param>
        /// <param name="outputFile">The output file.</param>
        /// <returns>
        ///   <c>true</c> if this instance is can convert to output format using the specified input format; otherwise, <c>false</c>.
        /// </returns>
        public static bool CanConvert(string inputFile, string outputFile, DocumentEngine? engine = null)
        {
            var inputFormatInfo = DocumentFormatInfo.Get(inputFile);
            var outputFormatInfo = DocumentFormatInfo.Get(outputFile);
            return CanConvert(inputFormatInfo, outputFormatInfo, engine);
        }

        /// <summary>
        /// Converts the input to the specified output format.
        /// </summary>
        /// <param name="inputFile">The input file.</param>
        /// <param name="outputFormat">The output format.</param>
        /// <returns></returns>
        public static DocumentConverterResult Convert(FileProvider inputFile, DocumentFormat outputFormat, DocumentEngine? engine = null)
        {
            // Each static Convert builds a new converter with the default configuration and runs a
            // single conversion.
            var converter = new DocumentConverter(inputFile);
            return converter.ConvertTo(outputFormat, engine);
        }

        /// <summary>
        /// Converts the input to the specified output format.
        /// </summary>
        /// <param name="inputFile">The input file.</param>
        /// <param name="outputOptions">The output options.</param>
        /// <returns></returns>
        public static DocumentConverterResult Convert(FileProvider inputFile, OutputOptions outputOptions, DocumentEngine? engine = null)
        {
            var converter = new DocumentConverter(inputFile);
            return converter.ConvertTo(outputOptions, engine);
        }

        /// <summary>
        /// Converts the input to the specified output format.
        /// </summary>
        /// <param name="inputFile">The input file.</param>
        /// <param name="outputFile">The output file.</param>
        /// <returns></returns>
        public static DocumentConverterResult Convert(FileProvider inputFile, FileProvider outputFile, DocumentFormat outputFormat, DocumentEngine? engine = null)
        {
            var converter = new DocumentConverter(inputFile);
            return converter.ConvertTo(outputFile, outputFormat, engine);
        }

        /// <summary>
        /// Converts the input to the specified output format.
        /// </summary>
        /// <param name="inputFile">The input file.</param>
        /// <param name="outputFile">The output file.</param>
        /// <param name="outputOptions">The output options.</param>
        /// <returns></returns>
        public static DocumentConverterResult Convert(FileProvider inputFile, FileProvider outputFile, OutputOptions outputOptions = null, DocumentEngine? engine = null)
        {
            var converter = new DocumentConverter(inputFile);
            return converter.ConvertTo(outputFile, outputOptions, engine);
        }

        /// <summary>
        /// Converts the input to the specified output format.
        /// </summary>
        /// <param name="inputFile">The input file.</param>
        /// <param name="inputFormat">The input format.</param>
        /// <param name="outputFormat">The output format.</param>
        /// <returns></returns>
        public static DocumentConverterResult Convert(FileProvider inputFile, DocumentFormat inputFormat, DocumentFormat outputFormat, DocumentEngine? engine = null)
        {
            var converter = new DocumentConverter(inputFile, inputFormat);
            return converter.ConvertTo(outputFormat, engine);
        }

        /// <summary>
        /// Converts the input to the specified output format.
        /// </summary>
        /// <param name="inputFile">The input file.</param>
        /// <param name="inputOptions">The input options.</param>
        /// <param name="outputFormat">The output format.</param>
        /// <returns></returns>
        public static DocumentConverterResult Convert(FileProvider inputFile, InputOptions inputOptions, DocumentFormat outputFormat, DocumentEngine? engine = null)
        {
            var converter = new DocumentConverter(inputFile, inputOptions);
            return converter.ConvertTo(outputFormat, engine);
        }

        /// <summary>
        /// Converts the input to the specified output format.
        /// </summary>
        /// <param name="inputFile">The input file.</param>
        /// <param name="inputFormat">The input format.</param>
        /// <param name="outputOptions">The output options.</param>
        /// <returns></returns>
        public static DocumentConverterResult Convert(FileProvider inputFile, DocumentFormat inputFormat, OutputOptions outputOptions, DocumentEngine? engine = null)
        {
            var converter = new DocumentConverter(inputFile, inputFormat);
            return converter.ConvertTo(outputOptions, engine);
        }

        /// <summary>
        /// Converts the input to the specified output format.
        /// </summary>
        /// <param name="inputFile">The input file.</param>
        /// <param name="inputOptions">The input options.</param>
        /// <param name="outputOptions">The output options.</param>
        /// <returns></returns>
        public static DocumentConverterResult Convert(FileProvider inputFile, InputOptions inputOptions, OutputOptions outputOptions, DocumentEngine? engine = null)
        {
            var converter = new DocumentConverter(inputFile, inputOptions);
            return converter.ConvertTo(outputOptions, engine);
        }

        /// <summary>
        /// Converts the input to the specified output format.
        /// </summary>
        /// <param name="inputFile">The input file.</param>
        /// <param name="inputFormat">The input format.</param>
        /// <param name="outputFile">The output file.</param>
        /// <param name="outputFormat">The output format.</param>
        /// <returns></returns>
        public static DocumentConverterResult Convert(FileProvider inputFile, DocumentFormat inputFormat, FileProvider outputFile, DocumentFormat outputFormat, DocumentEngine? engine = null)
        {
            var converter = new DocumentConverter(inputFile, inputFormat);
            return converter.ConvertTo(outputFile, outputFormat, engine);
        }

        /// <summary>
        /// Converts the input to the specified output format.
        /// </summary>
        /// <param name="inputFile">The input file.</param>
        /// <param name="inputOptions">The input options.</param>
        /// <param name="outputFile">The output file.</param>
        /// <param name="outputFormat">The output format.</param>
        /// <returns></returns>
        public static DocumentConverterResult Convert(FileProvider inputFile, InputOptions inputOptions, FileProvider outputFile, DocumentFormat outputFormat, DocumentEngine? engine = null)
        {
            var converter = new DocumentConverter(inputFile, inputOptions);
            return converter.ConvertTo(outputFile, outputFormat, engine);
        }

        /// <summary>
        /// Converts the input to the specified output format.
        /// </summary>
        /// <param name="inputFile">The input file.</param>
        /// <param name="inputFormat">The input format.</param>
        /// <param name="outputFile">The output file.</param>
        /// <param name="outputOptions">The output options.</param>
        /// <returns></returns>
        public static DocumentConverterResult Convert(FileProvider inputFile, DocumentFormat inputFormat, FileProvider outputFile, OutputOptions outputOptions = null, DocumentEngine? engine = null)
        {
            var converter = new DocumentConverter(inputFile, inputFormat);
            return converter.ConvertTo(outputFile, outputOptions, engine);
        }

        /// <summary>
        /// Converts the input to the specified output format.
        /// </summary>
        /// <param name="inputFile">The input file.</param>
        /// <param name="inputOptions">The input options.</param>
        /// <param name="outputFile">The output file.</param>
        /// <param name="outputOptions">The output options.</param>
        /// <returns></returns>
        public static DocumentConverterResult Convert(FileProvider inputFile, InputOptions inputOptions, FileProvider outputFile, OutputOptions outputOptions = null, DocumentEngine? engine = null)
        {
            var converter = new DocumentConverter(inputFile, inputOptions);
            return converter.ConvertTo(outputFile, outputOptions, engine);
        }

        #endregion

        #region Enumerate Methods

        /// <summary>
        /// Enumerates the possible output formats.
        /// </summary>
        public static IEnumerable<DocumentFormat> EnumeratePossibleOutputFormats(DocumentFormat inputFormat, DocumentEngine? engine = null)
        {
            return _EnumeratePossibleOutputFormats(DocumentFormatInfo.Get(inputFormat), engine);
        }

        /// <summary>
        /// Enumerates the possible output formats.
        /// </summary>
        public static IEnumerable<DocumentFormat> EnumeratePossibleOutputFormats(string inputFile, DocumentEngine? engine = null)
        {
            return _EnumeratePossibleOutputFormats(DocumentFormatInfo.Get(inputFile), engine);
        }

        /// <summary>
        /// Enumerates the possible input formats.
        /// </summary>
        public static IEnumerable<DocumentFormat> EnumeratePossibleInputFormats(DocumentFormat outputFormat, DocumentEngine? engine = null)
        {
            return _EnumeratePossibleInputFormats(DocumentFormatInfo.Get(outputFormat), engine);
        }

        /// <summary>
        /// Enumerates the possible input formats.
        /// </summary>
        /// <param name="outputFile">The output file.</param>
        /// <returns></returns>
        public static IEnumerable<DocumentFormat> EnumeratePossibleInputFormats(string outputFile, DocumentEngine? engine = null)
        {
            return _EnumeratePossibleInputFormats(DocumentFormatInfo.Get(outputFile), engine);
        }

        /// <summary>
        /// Gets the engine that will be used to convert the specified input format to the output format in case both formats are supported.
        /// </summary>
        /// <param name="inputFormat">The input format.</param>
        /// <param name="outputFormat">The output format.</param>
        /// <returns>The engine to be used.</returns>
        public static DocumentEngine? GetEngine(DocumentFormat inputFormat, DocumentFormat outputFormat)
        {
            // Any exception during the lookup ends in a null return.
            try
            {
                if (!Enum<DocumentEngine>.TryParse(_GetEngineName(DocumentFormatInfo.Get(inputFormat), DocumentFormatInfo.Get(outputFormat), null), true, out var engine))
                    return null;

                return engine;
            }
            catch
            {
                return null;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Both format infos must be known here. Unlike _GetEngineName, a null info throws instead
        /// of meaning "unsupported".
        /// </summary>
        private static EngineProviderBase CreateEngineProvider(DocumentFormatInfo inputFormatInfo, DocumentFormatInfo outputFormatInfo, DocumentEngine? forcedEngine,
            out DocumentEngine foundKnownEngine)
        {
            if (inputFormatInfo == null)
                throw ExceptionUtil.ParameterNull("inputFormatInfo");

            if (outputFormatInfo == null)
                throw ExceptionUtil.ParameterNull("outputFormatInfo");

            // forcedEngine?.ToString() is null when no engine is forced, which lets _GetEngineName
            // search the whole group.
            var engineName = _GetEngineName(inputFormatInfo, outputFormatInfo, forcedEngine?.ToString());

            // The two messages tell apart a conversion the forced engine cannot do from one that
            // no engine can do.
            if (engineName == null)
            {
                if (forcedEngine != null)
                    throw new Exception($"Conversion from \"{inputFormatInfo}\" to \"{outputFormatInfo}\" is not supported via '{forcedEngine.Value} Engine'.");

                throw new Exception($"Conversion from \"{inputFormatInfo}\" to \"{outputFormatInfo}\" is not supported via any document engine.");
            }

            // An engine name that is not a DocumentEngine member leaves foundKnownEngine at its
            // default value. The engine is still created by its name.
            Enum<DocumentEngine>.TryParse(engineName, true, out foundKnownEngine);

            return EngineProviderBase.CreateEngine(engineName);
        }

        /// <summary>
        /// Returns the name of the engine to use, or null when none fits. Null format info also
        /// gives null rather than throwing, so callers can treat an unknown format as "cannot
        /// convert".
        /// </summary>
        private static string _GetEngineName(DocumentFormatInfo inputFormatInfo, DocumentFormatInfo outputFormatInfo, string forcedEngineName)
        {
            if (inputFormatInfo == null || outputFormatInfo == null)
                return null;

            // A forced engine is the only one tried. If it cannot do this conversion, the answer
            // is null and no other engine is considered.
            if (!String.IsNullOrEmpty(forcedEngineName))
            {
                if (EngineProviderBase.GetEngine(forcedEngineName).CanConvert(inputFormatInfo.Value, outputFormatInfo.Value))
                    return forcedEngineName;

                return null;
            }

            // Without a forced engine, candidates come from the input format's group. The first
            // one that can convert wins, so the order returned by GetEngineNamesByGroup sets the
            // precedence.
            foreach (var engine in EngineProviderBase.GetEngineNamesByGroup(inputFormatInfo.FormatGroup))
            {
                if (EngineProviderBase.GetEngine(engine).CanConvert(inputFormatInfo.Value, outputFormatInfo.Value))
                    return engine;
            }

            return null;
        }

        /// <summary>
        /// Any exception thrown during the engine lookup is reported as false, so these checks
        /// never throw for unknown or unusable engines.
        /// </summary>
        private static bool CanConvert(DocumentFormatInfo inputFormatInfo, DocumentFormatInfo outputFormatInfo, DocumentEngine? engine = null)
        {
            try
            {
                return _GetEngineName(inputFormatInfo, outputFormatInfo, engine?.ToString()) != null;
            }
            catch
            {
                return false;
            }
        }

        #region Enumerators

        /// <summary>
        /// This is a lazy iterator: nothing is checked until the sequence is enumerated. An unknown
        /// input format gives an empty sequence. Every format the library can save is tested
        /// against the input with the same rules as CanConvert.
        /// </summary>
        private static IEnumerable<DocumentFormat> _EnumeratePossibleOutputFormats(DocumentFormatInfo inputFormatInfo, DocumentEngine? engine = null)
        {
            if (inputFormatInfo == null)
                yield break;

            foreach (var outputFormatInfo in DocumentFormatInfo.Enumerate(DocumentFormatSupport.Save, DocumentEngineFilter.Any))
            {
                if (CanConvert(inputFormatInfo, outputFormatInfo, engine))
                    yield return outputFormatInfo.Value;
            }
        }

        /// <summary>
        /// This mirrors _EnumeratePossibleOutputFormats. Every format the library can load is
        /// tested against the given output format, and an unknown output format gives an empty
        /// sequence.
        /// </summary>
        private static IEnumerable<DocumentFormat> _EnumeratePossibleInputFormats(DocumentFormatInfo outputFormatInfo, DocumentEngine? engine = null)
        {
            if (outputFormatInfo == null)
                yield break;

            foreach (var inputFormatInfo in DocumentFormatInfo.Enumerate(DocumentFormatSupport.Load, DocumentEngineFilter.Any))
            {
                if (CanConvert(inputFormatInfo, outputFormatInfo, engine))
                    yield return inputFormatInfo.Value;
            }
        }

        #endregion

        #endregion

    }
}
