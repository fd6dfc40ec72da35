/*
 * Describes a file to attach. Setting File reads the provider's info once and caches it. Name,
 * DateModified and Size fall back to that cached info when no explicit value is set, and return
 * null before File is assigned. OpenFileStream opens the provider for reading and wraps any
 * failure with the same message the setter uses.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using GleamTech.FileProviders;
using GleamTech.Util;

namespace GleamTech.DocumentUltimate
{
	public class Attachment
	{
		private FileProvider _fileField;
		private FileProviderInfo _fileInfoField;
		private string _nameField;
		private string _descriptionField;
		private DateTime? _dateModifiedField;
		
		public Attachment()
		{
		}
		
		public FileProvider File
		{
			get
			{
				return this._fileField;
			}
			set
			{
				if (value == null)
				{
					throw ExceptionUtil.ParameterNull("File");
				}
				this._fileField = value;
				try
				{
					// Reading the info here makes an unreadable provider fail at assignment.
					// Because the field is assigned first, a failure leaves File set but the
					// cached info unchanged.
					this._fileInfoField = this._fileField.GetInfo();
				}
				catch (Exception exception)
				{
					throw new Exception("Could not open the file for attachment.", exception);
				}
			}
		}
		
		public string Name
		{
			get
			{
				// A null, empty or whitespace-only name counts as unset, so a name of " " yields
				// the file's own name.
				if (string.IsNullOrWhiteSpace(_nameField))
				{
					FileProviderInfo fileProviderInfo = this._fileInfoField;
					return fileProviderInfo != null ? fileProviderInfo.Name : null;
				}
				return this._nameField;
			}
			set
			{
				this._nameField = value;
			}
		}
		
		public string Description
		{
			get
			{
				return this._descriptionField;
			}
			set
			{
				this._descriptionField = value;
			}
		}
		
		public DateTime? DateModified
		{
			get
			{
				return this._dateModifiedField ?? this._fileInfoField?.DateModified;
			}
			set
			{
				this._dateModifiedField = value;
			}
		}
		
		/// <summary>
		/// Read-only and taken only from the cached file info, so it stays null until File is set.
		/// </summary>
		[JsonProperty]
		internal long? Size
		{
			get
			{
				return this._fileInfoField?.Size;
			}
		}
		
		internal Stream OpenFileStream()
		{
			try
			{
				return this._fileField.OpenRead();
			}
			catch (Exception exception)
			{
				throw new Exception("Could not open the file for attachment.", exception);
			}
		}
	}
}
