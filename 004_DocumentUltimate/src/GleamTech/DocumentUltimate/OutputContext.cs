using System;
using GleamTech.FileProviders;
using GleamTech.Util;

namespace GleamTech.DocumentUltimate
{
	/// <summary>
	/// Represents the output for document processing. 
	/// </summary>
	public class OutputContext
	{
		readonly FileProvider _file;
		readonly OutputOptions _options;
		readonly DocumentFormat _format;
		AttachmentInfo[] _attachments;

		/// <summary>
		/// Options may be null; the format is then taken from the file name.
		/// </summary>
		internal OutputContext(FileProvider outputFile, OutputOptions outputOptions)
		{
			if (outputFile == null)
				throw ExceptionUtil.ParameterNull("outputFile");

			_file = outputFile;
			_options = outputOptions;

			if (outputOptions != null && outputOptions.Format != DocumentFormat.Unknown)
				_format = outputOptions.Format;
			else
			{
				var detectedFormat = DocumentFormatInfo.Get(outputFile.File);

				if (detectedFormat == null)
					throw new Exception(string.Format("Could not find a supported format for the output file \"{0}\" and an output format is not specified.", outputFile.File));

				_format = detectedFormat.Value;
			}
		}

		/// <summary>
		/// Gets the primary document file.
		/// </summary>
		public FileProvider File
		{
			get { return _file; }
		}

		/// <summary>
		/// Gets the options for this output.
		/// </summary>
		public OutputOptions Options
		{
			get { return _options; }
		}

		/// <summary>
		/// Gets the format of this output.
		/// </summary>
		public DocumentFormat Format
		{
			get { return _format; }
		}

		/// <summary>
		/// Gets or sets the attachments.
		/// </summary>
		public AttachmentInfo[] Attachments
		{
			get { return _attachments; }
			set { _attachments = value; }
		}
	}
}
