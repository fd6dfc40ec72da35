using System;
using GleamTech.FileProviders;
using GleamTech.IO;
using GleamTech.Util;

namespace GleamTech.DocumentUltimate
{
 	/// <summary>
	/// Represents the input for document processing. 
	/// </summary>
	public class InputContext
	{
		readonly FileProvider _file;
		readonly InputOptions _options;
		readonly DocumentFormat _format;
		AttachmentInfo[] _attachments;

		/// <summary>
		/// A null inputOptions becomes default options, and the format is then taken from the file
		/// name.
		/// </summary>
		internal InputContext(FileProvider inputFile, InputOptions inputOptions = null)
		{
			if (inputFile == null)
				throw ExceptionUtil.ParameterNull("inputFile");
			
			_file = inputFile;
			_options = inputOptions ?? new InputOptions();
			
			// GetInfo runs even when a format is given, so a provider that cannot be read fails
			// here.
			var fileInfo = inputFile.GetInfo();
			
			if (Options.Format == DocumentFormat.Unknown)
			{
				var detectedExtension = new BackSlashPath(fileInfo.Name).ExtensionWithoutDot;

				// The extension is checked first to tell "no extension" apart from "unrecognized
				// extension" in the error.
				if (string.IsNullOrWhiteSpace(detectedExtension))
					throw new Exception("Could not detect document format for the input file because there is no extension in file name and an input format is not specified.");

				var detectedFormat = DocumentFormatInfo.Get(fileInfo.Name);

				if (detectedFormat == null)
					throw new Exception(string.Format("Could not find a supported format for \"{0}\" extension in input file name and an input format is not specified.", detectedExtension));

				_format = detectedFormat.Value;
			}
			else
				_format = Options.Format;
		}

		/// <summary>
		/// Gets the primary document file.
		/// </summary>
		public FileProvider File
		{
			get { return _file; }
		}

		/// <summary>
		/// Gets the options for this input.
		/// </summary>
		public InputOptions Options
		{
			get { return _options; }
		}
		
		/// <summary>
		/// Gets the format of this input.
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
