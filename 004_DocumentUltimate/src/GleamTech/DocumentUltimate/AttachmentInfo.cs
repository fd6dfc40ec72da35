/*
 * Plain data holder for an attachment's name, description, optional size and modification date. It
 * also holds a delegate that opens the attachment's content.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace GleamTech.DocumentUltimate
{
	public class AttachmentInfo
	{
		private string _nameField;
		private string _descriptionField;
		private long? _sizeField;
		private DateTime? _dateModifiedField;
		private Func<Stream> _openReadField;

		public string Name
		{
			get
			{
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

		public long? Size
		{
			get
			{
				return this._sizeField;
			}
			set
			{
				this._sizeField = value;
			}
		}

		public DateTime? DateModified
		{
			get
			{
				return this._dateModifiedField;
			}
			set
			{
				this._dateModifiedField = value;
			}
		}

		/// <summary>
		/// Excluded from JSON, so only the descriptive properties are serialized. The value stays
		/// null until assigned.
		/// </summary>
		[JsonIgnore]
		public Func<Stream> OpenRead
		{
			get
			{
				return this._openReadField;
			}
			set
			{
				this._openReadField = value;
			}
		}
	}
}
