using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GleamTech.IO;

namespace GleamTech.DocumentUltimate
{
    /// <summary>
    /// Class that can be used to convert documents. Easiest way to convert a document is to use the static <see cref="DocumentConverter.Convert(string,DocumentFormat,DocumentEngine?)"/> method.
    /// </summary>
    public class DocumentConverter
    {
        private readonly bool _trial;
        private readonly InputContext _inputContext;
        private bool _integratedMode;

        /// <summary>
        /// A null configuration falls back to DocumentUltimateConfiguration.Current, so every
        /// public constructor can pass its optional argument straight through.
        /// </summary>
        private DocumentConverter(DocumentUltimateConfiguration configuration)
        {
            if (configuration == null)
                configuration = DocumentUltimateConfiguration.Current;

            _trial = configuration.HasValidLicense();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentConverter"/> class.
        /// </summary>
        /// <param name="inputFile">The input file.</param>
        /// <param name="inputOptions">The options object for the input. Format of this object
        /// should match the format of the <paramref name="inputFile"/>.</param>
        /// <param name="inputHandler">Object used to provide input. If <c>Null</c> or not set,
        /// in long running conversions source file may be locked.</param>
        /// <param name="configuration">The configuration options object that overrides web.config/app.config settings.</param>
        public DocumentConverter(string inputFile,
            InputOptions inputOptions = null,
            IInputHandler inputHandler = null,
            DocumentUltimateConfiguration configuration = null)
            : this(configuration)
        {
            // The file-based constructors do not check for null here. The input format is resolved
            // later from this context, when an engine is looked up.
            _inputContext = new InputContext(
                inputFile,
                inputOptions,
                inputHandler);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentConverter"/> class.
        /// </summary>
        /// <param name="inputFile">The input file.</param>
        /// <param name="inputFormat">Format of the input.</param>
        /// <param name="inputHandler">Object used to provide input. If <c>Null</c> or not set,
        /// in long running conversions source file may be locked.</param>
        /// <param name="configuration">The configuration options object that overrides web.config/app.config settings.</param>
        public DocumentConverter(string inputFile, DocumentFormat inputFormat, IInputHandler inputHandler = null, DocumentUltimateConfiguration configuration = null)
                    : this(inputFile, new InputOptions(inputFormat), inputHandler, configuration)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentConverter"/> class.
        /// </summary>
        /// <param name="inputStream">The input stream.</param>
        /// <param name="inputOptions">The options object for the input.</param>
        /// <param name="configuration">The configuration options object that overrides web.config/app.config settings.</param>
        public DocumentConverter(Stream inputStream, InputOptions inputOptions, DocumentUltimateConfiguration configuration = null)
            : this(configuration)
        {
            // Stream input has no file name to infer the format from, so the stream and the
            // options are both required.
            if (inputStream == null)
                throw ExceptionUtil.ParameterNull("inputStream");

            if (inputOptions == null)
                throw ExceptionUtil.ParameterNull("inputOptions");

            // The format must resolve to a known DocumentFormatInfo, because its default extension
            // is used to build the synthetic input name below.
            var inputFormatInfo = DocumentFormatInfo.Get(inputOptions.Format);
            if (inputFormatInfo == null)
                throw new Exception(
                    "Document format should be specified for the input stream.");

            // The synthetic name "InputStream." plus the default extension gives the input context
            // a file name whose extension matches the format. The stream-based ConvertTo overloads
            // also derive their output names from this name.
            _inputContext = new InputContext(
                "InputStream." + inputFormatInfo.DefaultExtension,
                inputOptions,
                new StreamInputHandler(inputStream));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentConverter"/> class.
        /// </summary>
        /// <param name="inputStream">The input stream.</param>
        /// <param name="inputFormat">Format of the input.</param>
        /// <param name="configuration">The configuration options object that overrides web.config/app.config settings.</param>
        public DocumentConverter(Stream inputStream, DocumentFormat inputFormat, DocumentUltimateConfiguration configuration = null)
            : this(inputStream, new InputOptions(inputFormat), configuration)
        {
        }

        /// <summary>
        /// Checks whether document converter supports direct conversion from input format to a specified output format.
        /// </summary>
        /// <param name="outputFormat">The output format.</param>
        /// <param name="engine">Forced document engine to be used. If <c>Null</c>, first document engine that supports the conversion will be used.</param>
        /// <returns><c>True</c> if there's support for conversion, otherwise <c>False</c>.</returns>
        public bool CanConvertTo(DocumentFormat outputFormat, DocumentEngine? engine = null)
        {
            // If either format does not resolve, CanConvert returns false rather than throwing.
            return CanConvert(
                DocumentFormatInfo.Get(_inputContext.Format),
                DocumentFormatInfo.Get(outputFormat),
                engine);
        }

        /// <summary>
        /// Checks whether document converter supports direct conversion from input format to a specified output format.
        /// </summary>
        /// <param name="outputFile">The output file. Format will be determined from extension.</param>
        /// <param name="engine">Forced document engine to be used. If <c>Null</c>, first document engine that supports the conversion will be used.</param>
        /// <returns><c>True</c> if there's support for conversion, otherwise <c>False</c>.</returns>
        public bool CanConvertTo(string outputFile, DocumentEngine? engine = null)
        {
            return CanConvert(
                DocumentFormatInfo.Get(_inputContext.Format),
                DocumentFormatInfo.Get(outputFile),
                engine);
        }

        /// <summary>
        /// Returns an enumeration of formats for output files that document converter supports converting from input format.
        /// </summary>
        /// <param name="engine">Forced document engine to be used. If <c>Null</c>, first document engine that supports the conversion will be used.</param>
        public IEnumerable<DocumentFormat> EnumeratePossibleOutputFormats(DocumentEngine? engine = null)
        {
            return EnumeratePossibleOutputFormats(_inputContext.Format, engine);
        }

        /// <summary>
        /// Converts input file to specified output format and saves it.
        /// </summary>
        /// <param name="outputFormat">Format of the output file.</param>
        /// <param name="outputHandler">Handler that provides the output.</param>
        /// <param name="engine">Forced document engine to be used. If <c>Null</c>, first document engine that supports the conversion will be used.</param>
        public DocumentConverterResult ConvertTo(
            DocumentFormat outputFormat,
            IOutputHandler outputHandler = null,
            DocumentEngine? engine = null)
        {
            // Wraps the format in default OutputOptions. The output path is then derived from the
            // input path.
            return ConvertTo(new OutputOptions(outputFormat), outputHandler, engine);
        }

        /// <summary>
        /// Converts input file to specified output format and saves it.
        /// </summary>
        /// <param name="outputOptions">The options object for the output.</param>
        /// <param name="outputHandler">Handler that provides the output.</param>
        /// <param name="engine">Forced document engine to be used. If <c>Null</c>, first document engine that supports the conversion will be used.</param>
        public DocumentConverterResult ConvertTo(
            OutputOptions outputOptions,
            IOutputHandler outputHandler = null,
            DocumentEngine? engine = null)
        {
            // This overload takes no output file, so it needs the options to supply the format.
            if (outputOptions == null)
                throw ExceptionUtil.ParameterNull("outputOptions");

            var outputFormatInfo = DocumentFormatInfo.Get(outputOptions.Format);
            if (outputFormatInfo == null)
                throw new Exception("The specified output format is invalid.");

            // The output file goes in the input's parent folder. Its name is the input file name
            // plus "." and the default extension of the output format.
            var inputPath = new BackSlashPath(_inputContext.File);
            var outputFile = inputPath.Parent().Append(inputPath.FileName + "." + outputFormatInfo.DefaultExtension);

            // The output handler may be null here. The OutputContext then writes to the derived
            // file path.
            return RunConversion(
                new OutputContext(outputFile, outputOptions, outputHandler),
                engine);
        }

        /// <summary>
        /// Converts input file to specified output format and saves it.
        /// </summary>
        /// <param name="outputFile">The output file.</param>
        /// <param name="outputFormat">Format of the output file.</param>
        /// <param name="outputHandler">Handler that provides the output.</param>
        /// <param name="engine">Forced document engine to be used. If <c>Null</c>, first document engine that supports the conversion will be used.</param>
        public DocumentConverterResult ConvertTo(
            string outputFile,
            DocumentFormat outputFormat,
            IOutputHandler outputHandler = null,
            DocumentEngine? engine = null)
        {
            // The explicit format is used instead of the one implied by the extension of
            // outputFile.
            return RunConversion(
                new OutputContext(outputFile, new OutputOptions(outputFormat), outputHandler),
                engine);
        }

        /// <summary>
        /// Converts input file to specified output format and saves it.
        /// </summary>
        /// <param name="outputFile">The output file.</param>
        /// <param name="outputOptions">The options object for the output. Format will be determined from extension of <paramref name="outputFile"/>.</param>
        /// <param name="outputHandler">Handler that provides the output.</param>
        /// <param name="engine">Forced document engine to be used. If <c>Null</c>, first document engine that supports the conversion will be used.</param>
        public DocumentConverterResult ConvertTo(
            string outputFile,
            OutputOptions outputOptions = null,
            IOutputHandler outputHandler = null,
            DocumentEngine? engine = null)
        {
            // The options may be null here. The comments on this overload say the format is then
            // taken from the extension of outputFile.
            return RunConversion(
                new OutputContext(outputFile, outputOptions, outputHandler),
                engine);
        }

        /// <summary>
        /// Converts input file to specified output format and writes it to a stream.
        /// </summary>
        /// <param name="outputStream">Stream that will contain the output.</param>
        /// <param name="outputFormat">Format of the output file.</param>
        /// <param name="engine">Forced document engine to be used. If <c>Null</c>, first document engine that supports the conversion will be used.</param>
        public DocumentConverterResult ConvertTo(
            Stream outputStream,
            DocumentFormat outputFormat,
            DocumentEngine? engine = null)
        {
            return ConvertTo(outputStream, new OutputOptions(outputFormat), engine);
        }

        /// <summary>
        /// Converts input file to specified output format and writes it to a stream.
        /// </summary>
        /// <param name="outputStream">Stream that will contain the output.</param>
        /// <param name="outputOptions">The options object for the output.</param>
        /// <param name="engine">Forced document engine to be used. If <c>Null</c>, first document engine that supports the conversion will be used.</param>
        public DocumentConverterResult ConvertTo(
            Stream outputStream,
            OutputOptions outputOptions,
            DocumentEngine? engine = null)
        {
            // The stream and the options are both required, because a stream has no extension to
            // infer the format from.
            if (outputStream == null)
                throw ExceptionUtil.ParameterNull("outputStream");

            if (outputOptions == null)
                throw ExceptionUtil.ParameterNull("outputOptions");

            var outputFormatInfo = DocumentFormatInfo.Get(outputOptions.Format);
            if (outputFormatInfo == null)
                throw new Exception(
                    "Document format should be specified for the output stream.");

            // A file name is still derived, even though the bytes go to the stream, so the engine
            // has a name for its output.
            var inputPath = new BackSlashPath(_inputContext.File);
            var outputFile = (BackSlashPath)inputPath.Parent().Append(inputPath.FileName + "." + outputFormatInfo.DefaultExtension);

            return RunConversion(
                new OutputContext(outputFile, outputOptions, new StreamOutputHandler(outputStream)),
                engine);
        }

        /// <summary>
        /// Converts input file to specified output format and writes it to the streams supplied by a callback.
        /// </summary>
        /// <param name="outputStreamCallback">A callback to supply the output streams for each output</param>
        /// <param name="outputFormat">Format of the output file.</param>
        /// <param name="engine">Forced document engine to be used. If <c>Null</c>, first document engine that supports the conversion will be used.</param>
        public DocumentConverterResult ConvertTo(
            Func<string, StreamResult> outputStreamCallback,
            DocumentFormat outputFormat,
            DocumentEngine? engine = null)
        {
            return ConvertTo(outputStreamCallback, new OutputOptions(outputFormat), engine);
        }

        /// <summary>
        /// Converts input file to specified output format and writes it to the streams supplied by a callback.
        /// </summary>
        /// <param name="outputStreamCallback">A callback to supply the output streams for each output</param>
        /// <param name="outputOptions">The options object for the output.</param>
        /// <param name="engine">Forced document engine to be used. If <c>Null</c>, first document engine that supports the conversion will be used.</param>
        public DocumentConverterResult ConvertTo(
            Func<string, StreamResult> outputStreamCallback,
            OutputOptions outputOptions,
            DocumentEngine? engine = null)
        {
            // The callback receives each output file name and returns the stream to write to.
            // Multi-file outputs call it once per file.
            if (outputStreamCallback == null)
                throw ExceptionUtil.ParameterNull("outputStreamCallback");

            if (outputOptions == null)
                throw ExceptionUtil.ParameterNull("outputOptions");

            var outputFormatInfo = DocumentFormatInfo.Get(outputOptions.Format);
            if (outputFormatInfo == null)
                throw new Exception(
                    "Document format should be specified for the output stream.");

            // The derived name here is the base name passed to the callback.
            var inputPath = new BackSlashPath(_inputContext.File);
            var outputFile = (BackSlashPath)inputPath.Parent().Append(inputPath.FileName + "." + outputFormatInfo.DefaultExtension);

            return RunConversion(
                new OutputContext(outputFile, outputOptions, new CallbackOutputHandler(outputStreamCallback)),
                engine);
        }

        /// <summary>
        /// Converts input file to specified output format and returns in as a <see cref="MemoryStream"/>.
        /// </summary>
        /// <param name="outputMemoryStreams">Dictionary of output file names to memory streams that will contain the output, every time this method is called the dictionary will be cleared.</param>
        /// <param name="outputFormat">Format of the output file.</param>
        /// <param name="engine">Forced document engine to be used. If <c>Null</c>, first document engine that supports the conversion will be used.</param>
        public DocumentConverterResult ConvertTo(
            out Dictionary<string, MemoryStream> outputMemoryStreams,
            DocumentFormat outputFormat,
            DocumentEngine? engine = null)
        {
            return ConvertTo(out outputMemoryStreams, new OutputOptions(outputFormat), engine);
        }

        /// <summary>
        /// Converts input file to specified output format and returns in as a <see cref="MemoryStream"/>.
        /// </summary>
        /// <param name="outputMemoryStreams">Dictionary of output file names to memory streams that will contain the output, every time this method is called the dictionary will be cleared.</param>
        /// <param name="outputOptions">The options object for the output.</param>
        /// <param name="engine">Forced document engine to be used. If <c>Null</c>, first document engine that supports the conversion will be used.</param>
        public DocumentConverterResult ConvertTo(
            out Dictionary<string, MemoryStream> outputMemoryStreams,
            OutputOptions outputOptions,
            DocumentEngine? engine = null)
        {
            // A new dictionary is created on every call, so results from an earlier call never
            // carry over.
            var collector = new OutputStreamCollector();
            // The out parameter is set before validation. The dictionary is therefore empty rather
            // than partly filled when the options are invalid.
            outputMemoryStreams = new Dictionary<string, MemoryStream>();

            if (outputOptions == null)
                throw ExceptionUtil.ParameterNull("outputOptions");

            var outputFormatInfo = DocumentFormatInfo.Get(outputOptions.Format);
            if (outputFormatInfo == null)
                throw new Exception(
                    "Document format should be specified for the output stream.");

            var inputPath = new BackSlashPath(_inputContext.File);
            var outputFile = (BackSlashPath)inputPath.Parent().Append(inputPath.FileName + "." + outputFormatInfo.DefaultExtension);

            // The collector shares this dictionary instance with the caller, so each stream the
            // engine requests shows up in the returned dictionary.
            collector.streams = outputMemoryStreams;
            var callback = new CallbackOutputHandler(collector.CreateStream);

            return RunConversion(
                new OutputContext(outputFile, outputOptions, callback),
                engine);
        }

        /// <summary>
        /// All public conversions end up here. It checks the licensing state, chooses an engine,
        /// loads the input and saves the output.
        /// </summary>
        internal DocumentConverterResult RunConversion(OutputContext outputContext, DocumentEngine? engine)
        {
            // Conversion is refused when _trial is set, unless IntegratedMode has been enabled
            // internally.
            if (_trial && !IntegratedMode)
                throw new Exception("Could not convert because trial has expired, please purchase a license.");

            DocumentEngine foundKnownEngine;
            // The result is created before engine lookup and loading, so its stopwatch covers the
            // whole conversion. It stops when OutputFiles is assigned.
            var result = new DocumentConverterResult();
            // This throws when no engine supports the pair of formats, or when a forced engine
            // cannot convert it.
            var engineImpl = GetEngineImplementation(
                DocumentFormatInfo.Get(_inputContext.Format),
                DocumentFormatInfo.Get(outputContext.Format),
                engine,
                out foundKnownEngine);

            // The engine is disposed on every path, including the early return in the PDF
            // post-processing branch.
            using (engineImpl)
            {
                engineImpl.Load(_inputContext);

                var pdfOutputOptions = outputContext.Options as PdfOutputOptions;

                // Some PDF options need a second pass by the Portable engine. This is skipped when
                // Portable is already the chosen engine, because it applies those options itself.
                if (foundKnownEngine != DocumentEngine.Portable && 
                    outputContext.Format == DocumentFormat.Pdf &&
                    pdfOutputOptions != null && pdfOutputOptions.NeedsPostProcessing())
                {
                    // One in-memory handler serves first as the output of the first engine and
                    // then as the input of the Portable engine.
                    using (var memoryInputOutputHandler = new MemoryInputOutputHandler())
                    {
                        using (var pdfaConverter = ConversionEngine.CreateEngine(DocumentEngine.Portable))
                        {
                            // The first engine must save into memory before the Portable engine
                            // loads. Reversing these two steps would load an empty buffer.
                            engineImpl.Save2(new OutputContext("MemoryStream.pdf",
                                                               outputContext.Options,
                                                               memoryInputOutputHandler)
                                );

                            // The name "MemoryStream.pdf" only carries the PDF extension. The data
                            // comes from the memory handler.
                            pdfaConverter.Load(new InputContext("MemoryStream.pdf",
                                                                new InputOptions(DocumentFormat.Pdf),
                                                                memoryInputOutputHandler)
                                );

                            // Only the Portable engine writes to the caller's real output context,
                            // so OutputFiles lists its files.
                            result.OutputFiles = pdfaConverter.Save2(outputContext);
                            // Returning inside the using blocks disposes the Portable engine, the
                            // memory handler and then the first engine, in that order.
                            return result;
                        }
                    }
                }
                // Assigning OutputFiles stops the result's stopwatch.
                result.OutputFiles = engineImpl.Save2(outputContext);
            }
            return result;
        }

        /// <summary>
        /// When true, the _trial check in RunConversion is bypassed.
        /// </summary>
        internal bool IntegratedMode
        {
            get { return _integratedMode; }
            set { _integratedMode = value; }
        }

        /// <summary>
        /// Checks whether document converter supports direct conversion from one format to another.
        /// </summary>
        /// <param name="inputFile">The input file. Format will be determined from extension.</param>
        /// <param name="outputFormat">The output format.</param>
        /// <param name="engine">Forced document engine to be used. If <c>Null</c>, first document engine that supports the conversion will be used.</param>
        /// <returns><c>True</c> if there's support for conversion, otherwise <c>False</c>.</returns>
        public static bool CanConvert(string inputFile, DocumentFormat outputFormat, DocumentEngine? engine = null)
        {
            // An unknown extension or format makes CanConvert return false.
            return CanConvert(DocumentFormatInfo.Get(inputFile), DocumentFormatInfo.Get(outputFormat), engine);
        }

        /// <summary>
        /// Checks whether document converter supports direct conversion from one format to another.
        /// </summary>
        /// <param name="inputFile">The input file. Format will be determined from extension.</param>
        /// <param name="outputFile">The output file. Format will be determined from extension.</param>
        /// <param name="engine">Forced document engine to be used. If <c>Null</c>, first document engine that supports the conversion will be used.</param>
        /// <returns><c>True</c> if there's support for conversion, otherwise <c>False</c>.</returns>
        public static bool CanConvert(string inputFile, string outputFile, DocumentEngine? engine = null)
        {
            return CanConvert(DocumentFormatInfo.Get(inputFile), DocumentFormatInfo.Get(outputFile), engine);
        }

        /// <summary>
        /// Checks whether document converter supports direct conversion from one format to another.
        /// </summary>
        /// <param name="inputFormat">The input format.</param>
        /// <param name="outputFormat">The output format.</param>
        /// <param name="engine">Forced document engine to be used. If <c>Null</c>, first document engine that supports the conversion will be used.</param>
        /// <returns><c>True</c> if there's support for conversion, otherwise <c>False</c>.</returns>
        public static bool CanConvert(DocumentFormat inputFormat, DocumentFormat outputFormat, DocumentEngine? engine = null)
        {
            return CanConvert(DocumentFormatInfo.Get(inputFormat), DocumentFormatInfo.Get(outputFormat), engine);
        }

        /// <summary>
        /// Converts an input file to specified output format.
        /// </summary>
        /// <param name="inputFile">The input file.</param>
        /// <param name="outputFormat">Format of the output file.</param>
        /// <param name="engine">Forced document engine to be used. If <c>Null</c>, first document engine that supports the conversion will be used.</param>
        public static DocumentConverterResult Convert(
            string inputFile,
            DocumentFormat outputFormat,
            DocumentEngine? engine = null)
        {
            // Each static helper builds a one-off converter with the default configuration.
            var converter = new DocumentConverter(inputFile);
            return converter.ConvertTo(outputFormat, engine: engine);
        }

        /// <summary>
        /// Converts an input file to specified output format.
        /// </summary>
        /// <param name="inputFile">The input file.</param>
        /// <param name="outputOptions">The options object for the output.</param>
        /// <param name="engine">Forced document engine to be used. If <c>Null</c>, first document engine that supports the conversion will be used.</param>
        public static DocumentConverterResult Convert(
            string inputFile,
            OutputOptions outputOptions,
            DocumentEngine? engine = null)
        {
            var converter = new DocumentConverter(inputFile);
            return converter.ConvertTo(outputOptions, engine: engine);
        }

        /// <summary>
        /// Converts an input file to specified output format.
        /// </summary>
        /// <param name="inputFile">The input file.</param>
        /// <param name="outputFormat">Format of the output file.</param>
        /// <param name="outputFile">The output file.</param>
        /// <param name="engine">Forced document engine to be used. If <c>Null</c>, first document engine that supports the conversion will be used.</param>
        public static DocumentConverterResult Convert(
            string inputFile,
            string outputFile,
            DocumentFormat outputFormat,
            DocumentEngine? engine = null)
        {
            var converter = new DocumentConverter(inputFile);
            return converter.ConvertTo(outputFile, outputFormat, engine: engine);
        }

        /// <summary>
        /// Converts an input file to specified output format.
        /// </summary>
        /// <param name="inputFile">The input file.</param>
        /// <param name="outputFile">The output file.</param>
        /// <param name="outputOptions">The options object for the output. Format will be determined from extension of <paramref name="outputFile"/>.</param>
        /// <param name="engine">Forced document engine to be used. If <c>Null</c>, first document engine that supports the conversion will be used.</param>
        public static DocumentConverterResult Convert(
            string inputFile,
            string outputFile,
            OutputOptions outputOptions = null,
            DocumentEngine? engine = null)
        {
            var converter = new DocumentConverter(inputFile);
            return converter.ConvertTo(outputFile, outputOptions, engine: engine);
        }

        /// <summary>
        /// Converts an input file to specified output format.
        /// </summary>
        /// <param name="inputFile">The input file.</param>
        /// <param name="inputFormat">Format of the input.</param>
        /// <param name="outputFormat">Format of the output file.</param>
        /// <param name="engine">Forced document engine to be used. If <c>Null</c>, first document engine that supports the conversion will be used.</param>
        public static DocumentConverterResult Convert(
            string inputFile,
            DocumentFormat inputFormat,
            DocumentFormat outputFormat,
            DocumentEngine? engine = null)
        {
            // The explicit input format is used instead of the file extension.
            var converter = new DocumentConverter(inputFile, inputFormat);
            return converter.ConvertTo(outputFormat, engine: engine);
        }

        /// <summary>
        /// Converts an input file to specified output format.
        /// </summary>
        /// <param name="inputFile">The input file.</param>
        /// <param name="inputOptions">The options object for the input. Format of this object should match the format of the <paramref name="inputFile"/>.</param>
        /// <param name="outputFormat">Format of the output file.</param>
        /// <param name="engine">Forced document engine to be used. If <c>Null</c>, first document engine that supports the conversion will be used.</param>
        public static DocumentConverterResult Convert(string inputFile, InputOptions inputOptions, DocumentFormat outputFormat, DocumentEngine? engine = null)
        {
            // The input options should match the actual format of the file.
            var converter = new DocumentConverter(inputFile, inputOptions);
            return converter.ConvertTo(outputFormat, engine: engine);
        }

        /// <summary>
        /// Converts an input file to specified output format.
        /// </summary>
        /// <param name="inputFile">The input file.</param>
        /// <param name="inputFormat">Format of the input.</param>
        /// <param name="outputOptions">The options object for the output.</param>
        /// <param name="engine">Forced document engine to be used. If <c>Null</c>, first document engine that supports the conversion will be used.</param>
        public static DocumentConverterResult Convert(
            string inputFile,
            DocumentFormat inputFormat,
            OutputOptions outputOptions,
            DocumentEngine? engine = null)
        {
            var converter = new DocumentConverter(inputFile, inputFormat);
            return converter.ConvertTo(outputOptions, engine: engine);
        }

        /// <summary>
        /// Converts an input file to specified output format.
        /// </summary>
        /// <param name="inputFile">The input file.</param>
        /// <param name="inputOptions">The options object for the input. Format of this object should match the format of the <paramref name="inputFile"/>.</param>
        /// <param name="outputOptions">The options object for the output.</param>
        /// <param name="engine">Forced document engine to be used. If <c>Null</c>, first document engine that supports the conversion will be used.</param>
        public static DocumentConverterResult Convert(string inputFile, InputOptions inputOptions, OutputOptions outputOptions, DocumentEngine? engine = null)
        {
            var converter = new DocumentConverter(inputFile, inputOptions);
            return converter.ConvertTo(outputOptions, engine: engine);
        }

        /// <summary>
        /// Converts an input file to specified output format.
        /// </summary>
        /// <param name="inputFile">The input file.</param>
        /// <param name="inputFormat">Format of the input.</param>
        /// <param name="outputFile">The output file.</param>
        /// <param name="outputFormat">Format of the output file.</param>
        /// <param name="engine">Forced document engine to be used. If <c>Null</c>, first document engine that supports the conversion will be used.</param>
        public static DocumentConverterResult Convert(
            string inputFile,
            DocumentFormat inputFormat,
            string outputFile,
            DocumentFormat outputFormat,
            DocumentEngine? engine = null)
        {
            var converter = new DocumentConverter(inputFile, inputFormat);
            return converter.ConvertTo(outputFile, outputFormat, engine: engine);
        }

        /// <summary>
        /// Converts an input file to specified output format.
        /// </summary>
        /// <param name="inputFile">The input file.</param>
        /// <param name="inputOptions">The options object for the input. Format of this object should match the format of the <paramref name="inputFile"/>.</param>
        /// <param name="outputFile">The output file.</param>
        /// <param name="outputFormat">Format of the output file.</param>
        /// <param name="engine">Forced document engine to be used. If <c>Null</c>, first document engine that supports the conversion will be used.</param>
        public static DocumentConverterResult Convert(
            string inputFile, 
            InputOptions inputOptions, 
            string outputFile,
            DocumentFormat outputFormat, 
            DocumentEngine? engine = null)
        {
            var converter = new DocumentConverter(inputFile, inputOptions);
            return converter.ConvertTo(outputFile, outputFormat, engine: engine);
        }

        /// <summary>
        /// Converts an input file to specified output format.
        /// </summary>
        /// <param name="inputFile">The input file.</param>
        /// <param name="inputFormat">Format of the input.</param>
        /// <param name="outputFile">The output file.</param>
        /// <param name="outputOptions">The options object for the output. Format will be determined from extension of <paramref name="outputFile" />.</param>
        /// <param name="engine">Forced document engine to be used. If <c>Null</c>, first document engine that supports the conversion will be used.</param>
        public static DocumentConverterResult Convert(
            string inputFile, 
            DocumentFormat inputFormat,
            string outputFile, 
            OutputOptions outputOptions = null, 
            DocumentEngine? engine = null)
        {
            var converter = new DocumentConverter(inputFile, inputFormat);
            return converter.ConvertTo(outputFile, outputOptions, engine: engine);
        }

        /// <summary>
        /// Converts an input file to specified output format.
        /// </summary>
        /// <param name="inputFile">The input file.</param>
        /// <param name="inputOptions">The options object for the input. Format of this object should match the format of the <paramref name="inputFile"/>.</param>
        /// <param name="outputFile">The output file.</param>
        /// <param name="outputOptions">The options object for the output. Format will be determined from extension of <paramref name="outputFile" />.</param>
        /// <param name="engine">Forced document engine to be used. If <c>Null</c>, first document engine that supports the conversion will be used.</param>
        public static DocumentConverterResult Convert(
            string inputFile, 
            InputOptions inputOptions,
            string outputFile, 
            OutputOptions outputOptions = null,
            DocumentEngine? engine = null)
        {
            var converter = new DocumentConverter(inputFile, inputOptions);
            return converter.ConvertTo(outputFile, outputOptions, engine: engine);
        }

        /// <summary>
        /// Enumerates formats for output files that document converter supports conversion from input format.
        /// </summary>
        /// <param name="inputFile">The input file. Format will be determined from extension.</param>
        /// <param name="engine">Forced document engine to be used. If <c>Null</c>, first document engine that supports the conversion will be used.</param>
        public static IEnumerable<DocumentFormat> EnumeratePossibleOutputFormats(string inputFile, DocumentEngine? engine = null)
        {
            // An unknown extension gives an empty sequence instead of an exception.
            return EnumeratePossibleOutputFormats(
                DocumentFormatInfo.Get(inputFile),
                engine);
        }

        /// <summary>
        /// Enumerates formats for output files that document converter supports conversion from input format.
        /// </summary>
        /// <param name="inputFormat">The input format.</param>
        /// <param name="engine">Forced document engine to be used. If <c>Null</c>, first document engine that supports the conversion will be used.</param>
        public static IEnumerable<DocumentFormat> EnumeratePossibleOutputFormats(DocumentFormat inputFormat, DocumentEngine? engine = null)
        {
            return EnumeratePossibleOutputFormats(
                DocumentFormatInfo.Get(inputFormat),
                engine);
        }

        /// <summary>
        /// Enumerates formats for input files that document converter supports conversion to output format.
        /// </summary>
        /// <param name="outputFile">The output file. Format will be determined from extension.</param>
        /// <param name="engine">Forced document engine to be used. If <c>Null</c>, first document engine that supports the conversion will be used.</param>
        public static IEnumerable<DocumentFormat> EnumeratePossibleInputFormats(string outputFile, DocumentEngine? engine = null)
        {
            return EnumeratePossibleInputFormats(
                DocumentFormatInfo.Get(outputFile),
                engine);
        }

        /// <summary>
        /// Enumerates formats for input files that document converter supports conversion to output format.
        /// </summary>
        /// <param name="outputFormat">The output format.</param>
        /// <param name="engine">Forced document engine to be used. If <c>Null</c>, first document engine that supports the conversion will be used.</param>
        public static IEnumerable<DocumentFormat> EnumeratePossibleInputFormats(DocumentFormat outputFormat, DocumentEngine? engine = null)
        {
            return EnumeratePossibleInputFormats(
                DocumentFormatInfo.Get(outputFormat),
                engine);
        }

        /// <summary>
        /// Retrieves the engine that would be used in the conversion.
        /// </summary>
        /// <param name="inputFormat">The input format.</param>
        /// <param name="outputFormat">The output format.</param>
        public static DocumentEngine? GetEngine(DocumentFormat inputFormat, DocumentFormat outputFormat)
        {
            // Any exception during lookup is turned into a null return.
            try
            {
                DocumentEngine result;
                // The result comes from TryParse's out value only when parsing succeeds. A name
                // that is not a DocumentEngine member, or no name at all, yields null.
                if (!Enum<DocumentEngine>.TryParse(
                    FindConverterEngineName(
                        DocumentFormatInfo.Get(inputFormat),
                        DocumentFormatInfo.Get(outputFormat),
                        null),
                    true,
                    out result))
                    return null;

                return result;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// This resolves an engine name for the pair of formats and instantiates that engine. It
        /// also reports the matching DocumentEngine value, which is used for the Portable
        /// comparison in RunConversion.
        /// </summary>
        private static ConversionEngine GetEngineImplementation(
            DocumentFormatInfo inputFormatInfo,
            DocumentFormatInfo outputFormatInfo,
            DocumentEngine? forcedEngine,
            out DocumentEngine foundKnownEngine)
        {
            if (inputFormatInfo == null)
                throw ExceptionUtil.ParameterNull("inputFormatInfo");

            if (outputFormatInfo == null)
                throw ExceptionUtil.ParameterNull("outputFormatInfo");

            // A forced engine is passed by its enum name so it can be looked up the same way as
            // automatic choices.
            var engineName = FindConverterEngineName(inputFormatInfo,
                                                     outputFormatInfo,
                                                     forcedEngine.HasValue
                                                         ? forcedEngine.Value.ToString()
                                                         : null);

            if (engineName == null)
            {
                // A separate message makes it clear that only the forced engine was tried.
                if (forcedEngine.HasValue)
                    throw new Exception(string.Format(
                        "Conversion from \"{0}\" to \"{1}\" is not supported via '{2} Engine'.",
                        inputFormatInfo, outputFormatInfo, forcedEngine.Value));

                throw new Exception(string.Format(
                    "Conversion from \"{0}\" to \"{1}\" is not supported via any document engine.",
                    inputFormatInfo, outputFormatInfo));
            }

            // If the engine name is not a DocumentEngine member, TryParse fails and
            // foundKnownEngine keeps the out value TryParse produces on failure.
            Enum<DocumentEngine>.TryParse(engineName, true, out foundKnownEngine);
            return ConversionEngine.CreateEngineByName(engineName);
        }

        /// <summary>
        /// This returns null when either format is unknown or no engine fits. It never falls back
        /// from a forced engine to automatic selection.
        /// </summary>
        private static string FindConverterEngineName(
            DocumentFormatInfo inputFormatInfo,
            DocumentFormatInfo outputFormatInfo,
            string forcedEngineName)
        {
            if (inputFormatInfo == null || outputFormatInfo == null)
                return null;

            // With a forced engine, only that engine is asked. A refusal returns null rather than
            // trying others.
            if (!string.IsNullOrEmpty(forcedEngineName))
            {
                //Forced engine
                return (ConversionEngine.GetEngineByName(forcedEngineName).CanConvert(
                    inputFormatInfo.Value, outputFormatInfo.Value))
                           ? forcedEngineName
                           : null;
            }

            //Automatic engine select
            foreach (var engineName in ConversionEngine.GetEngineNamesForGroup(
                inputFormatInfo.formatGroup))
            {
                if (ConversionEngine.GetEngineByName(engineName).CanConvert(
                    inputFormatInfo.Value, outputFormatInfo.Value))
                    return engineName;
            }

            return null;
        }

        private static bool CanConvert(DocumentFormatInfo inputFormatInfo, DocumentFormatInfo outputFormatInfo, DocumentEngine? engine = null)
        {
            try
            {
                // Calling ToString on a nullable enum gives the member name. Any exception, such
                // as an unknown engine name, is reported as false.
                return FindConverterEngineName(inputFormatInfo, outputFormatInfo, engine.HasValue ? engine.ToString() : null) != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// This is lazy: each saveable format is checked only when the sequence is enumerated, one
        /// engine search per format.
        /// </summary>
        private static IEnumerable<DocumentFormat> EnumeratePossibleOutputFormats(DocumentFormatInfo inputFormatInfo, DocumentEngine? engine = null)
        {
            if (inputFormatInfo == null)
                yield break;

            foreach (var outputFormatInfo in DocumentFormatInfo.Enumerate(DocumentFormatSupport.Save, DocumentEngineFilter.Any))
            {
                if (!CanConvert(inputFormatInfo, outputFormatInfo, engine))
                    continue;

                yield return outputFormatInfo.Value;
            }
        }

        /// <summary>
        /// The same pattern as for output formats, but it runs over loadable formats, with the
        /// given format as the fixed output.
        /// </summary>
        private static IEnumerable<DocumentFormat> EnumeratePossibleInputFormats(DocumentFormatInfo outputFormatInfo, DocumentEngine? engine = null)
        {
            if (outputFormatInfo == null)
                yield break;

            foreach (var inputFormatInfo in DocumentFormatInfo.Enumerate(DocumentFormatSupport.Load, DocumentEngineFilter.Any))
            {
                if (!CanConvert(inputFormatInfo, outputFormatInfo, engine))
                    continue;

                yield return inputFormatInfo.Value;
            }
        }

        /// <summary>
        /// This creates one MemoryStream per output file requested by the engine and records it
        /// under that file name.
        /// </summary>
        private sealed class OutputStreamCollector
        {
            public Dictionary<string, MemoryStream> streams;

            internal StreamResult CreateStream(string currentOutputFile)
            {
                var outputStream = new MemoryStream();
                // Dictionary.Add throws if the engine requests the same file name twice.
                streams.Add(currentOutputFile, outputStream);

                return new StreamResult(outputStream, true, true);
            }
        }
    }
}
