/*
 * Checks an input file name and settles its document format before conversion, holding the file,
 * options and optional handler together. When the options say Detect, the format comes from the
 * file extension through DocumentFormatInfo; otherwise the given format is used as is. All values
 * are fixed at construction.
 */
using System;
using GleamTech.IO;

namespace GleamTech.DocumentUltimate
{
    public class InputContext
    {
        #region Instantiation

        private readonly string _inputFile;
        private readonly InputOptions _inputOptions;
        private readonly IInputHandler _inputHandler;
        private readonly DocumentFormat _inputFormat;

        internal InputContext(string inputFile, InputOptions inputOptions = null, IInputHandler inputHandler = null)
        {
            // Null and blank names are rejected separately so the error names the case.
            if (inputFile == null)
                throw ExceptionUtil.ParameterNull("inputFile");

            if (string.IsNullOrWhiteSpace(inputFile))
                throw ExceptionUtil.ParameterEmptyString("inputFile");

            _inputFile = inputFile;
            // The default options let Options be read below without a null check.
            _inputOptions = inputOptions ?? new InputOptions();
            _inputHandler = inputHandler;

            if (Options.Format == DocumentFormat.Detect)
            {
                var path = new BackSlashPath(inputFile);
                var extension = path.ExtensionWithoutDot;

                // Checked before the lookup so a missing extension gets its own message. For
                // example, "report" fails here, while "report.xyz" passes and fails at the lookup.
                if (string.IsNullOrWhiteSpace(extension))
                    throw new Exception("Could not detect document format for the input file because there is no extension in file name and an input format is not specified.");

                var info = DocumentFormatInfo.Get(inputFile);

                if (info == null)
                    throw new Exception("Could not find a supported format for \"" + extension + "\" extension in input file name and an input format is not specified.");

                _inputFormat = info.Value;
            }
            else
            {
                _inputFormat = Options.Format;
            }
        }

        #endregion

        #region Public Properties

        public string File { get { return _inputFile; } }
        public InputOptions Options { get { return _inputOptions; } }
        public IInputHandler Handler { get { return _inputHandler; } }
        public DocumentFormat Format { get { return _inputFormat; } }

        #endregion
    }
}
