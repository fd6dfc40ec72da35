using System;
using System.IO;
using GleamTech.FileProviders;
using GleamTech.Util;
using Newtonsoft.Json;

namespace GleamTech.DocumentUltimate
{
	/// <summary>
	/// Represents an image watermark.
	/// </summary>
	public class ImageWatermark : Watermark
	{
		FileProvider _file;
		FileProviderInfo _fileInfo;
		
		/// <summary>
		/// Creates a new instance of <see cref="ImageWatermark"/>.
		/// </summary>
		public ImageWatermark()
		{
		}
		
		/// <summary>
		/// Gets or sets the image for this watermark.
		/// </summary>
		public FileProvider Image
		{
			get { return _file; }
			set
			{
				// A null value throws and leaves the previous image in place.
				if (value == null)
					throw ExceptionUtil.ParameterNull("File");
				
				_file = value;
				
				try
				{
					// Size and date are read once here. Later changes to the file are not seen
					// until Image is set again.
					_fileInfo = _file.GetInfo();
				}
				catch (Exception exception)
				{
					throw new Exception("Could not open the image file for watermark.", exception);
				}
			}
		}
		
		/// <summary>
		/// JsonProperty puts these internal members in the serialized form, so watermarks whose
		/// images differ in date or size serialize differently.
		/// </summary>
		[JsonProperty]
		internal DateTime? DateModified
		{
			// Null until Image has been set.
			get { return _fileInfo?.DateModified; }
		}

		[JsonProperty]
		internal long? Size
		{
			get { return _fileInfo?.Size; }
		}

		/// <summary>
		/// Each call opens a new stream; the caller must dispose it.
		/// </summary>
		internal Stream OpenImageStream()
		{
			try
			{
				return _file.OpenRead();
			}
			catch (Exception exception)
			{
				throw new Exception("Could not open the image file for watermark.", exception);
			}
		}
	}
}
