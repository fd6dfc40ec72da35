/*
 * Holds application-wide configuration as plain properties backed by private fields, and converts
 * it to and from flat name/value SettingModel records. The constructor that takes records copies
 * them into a NameValueCollection and hands it to the base class's Load. ToSettingModels goes the
 * other way, having the base class's Save fill a collection and yielding one record per key. Every
 * property getter and setter only reads or assigns its field, with no validation or side effects.
 */
using GleamTech.Configuration;
using GleamTech.Web;
using GleamTech.Web.UI;
using GleamTech.FileVista.Models;
using GleamTech.IO;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace GleamTech.FileVista
{
	public class Settings : ConfigurationBase<Settings>
	{
		private Version _dbSchemaVersion;
		private LicenseMode _licenseMode;
		private string _licenseKey;
		private string _trialCode;
		private int _administratorsGroupId;
		private string _applicationTitle;
		private string _displayCulture;
		private string _formatCulture;
		private int _maximumPasswordAge;
		private int _maximumInvalidLoginAttempts;
		private string _baseUrl;
		private UploadMethodList _uploadMethods;
		private bool _showFileExtensions;
		private bool _showSystemTypeDescriptions;
		private bool _showHiddenFilesAndFolders;
		private bool _showSystemFilesAndFolders;
		private bool _downloadOnDoubleClick;
		private bool _checkboxSelectionEnabled;
		private ByteSizeValue _maxSizeToCompress;
		private ByteSizeValue _downloadWithChunkedTransferThreshold;
		private string _temporaryFilesLocation;
		private EventTypes _logEvents;
		private int _logSize;
		private int _logClearDays;
		private bool _sendEmailNotifications;
		private string _fromEmailAddress;
		private string _emailDeliveryMethod;
		private string _smtpHost;
		private int _smtpPort;
		private string _smtpAuthentication;
		private string _smtpUserName;
		private string _smtpPassword;
		private bool _smtpUseSsl;
		private string _emailPickupLocation;
		private ViewLayout _viewLayout;
		private string _excludedExtensionsForPreview;
		private int _maximumPublicLinkAge;
		private int _maximumPublicLinkHits;

		/// <summary>
		/// Like every property in this class, this one is a bare field pass-through. Any range or
		/// format checks for a value must happen in the code that sets it.
		/// </summary>
		public Version DbSchemaVersion
		{
			get
			{
				return this._dbSchemaVersion;
			}
			set
			{
				this._dbSchemaVersion = value;
			}
		}

		public LicenseMode LicenseMode
		{
			get
			{
				return this._licenseMode;
			}
			set
			{
				this._licenseMode = value;
			}
		}

		public string LicenseKey
		{
			get
			{
				return this._licenseKey;
			}
			set
			{
				this._licenseKey = value;
			}
		}

		public string TrialCode
		{
			get
			{
				return this._trialCode;
			}
			set
			{
				this._trialCode = value;
			}
		}

		public int AdministratorsGroupId
		{
			get
			{
				return this._administratorsGroupId;
			}
			set
			{
				this._administratorsGroupId = value;
			}
		}

		public string ApplicationTitle
		{
			get
			{
				return this._applicationTitle;
			}
			set
			{
				this._applicationTitle = value;
			}
		}

		public string DisplayCulture
		{
			get
			{
				return this._displayCulture;
			}
			set
			{
				this._displayCulture = value;
			}
		}

		public string FormatCulture
		{
			get
			{
				return this._formatCulture;
			}
			set
			{
				this._formatCulture = value;
			}
		}

		public int MaximumPasswordAge
		{
			get
			{
				return this._maximumPasswordAge;
			}
			set
			{
				this._maximumPasswordAge = value;
			}
		}

		public int MaximumInvalidLoginAttempts
		{
			get
			{
				return this._maximumInvalidLoginAttempts;
			}
			set
			{
				this._maximumInvalidLoginAttempts = value;
			}
		}

		public string BaseUrl
		{
			get
			{
				return this._baseUrl;
			}
			set
			{
				this._baseUrl = value;
			}
		}

		public UploadMethodList UploadMethods
		{
			get
			{
				return this._uploadMethods;
			}
			set
			{
				this._uploadMethods = value;
			}
		}

		public bool ShowFileExtensions
		{
			get
			{
				return this._showFileExtensions;
			}
			set
			{
				this._showFileExtensions = value;
			}
		}

		public bool ShowSystemTypeDescriptions
		{
			get
			{
				return this._showSystemTypeDescriptions;
			}
			set
			{
				this._showSystemTypeDescriptions = value;
			}
		}

		public bool ShowHiddenFilesAndFolders
		{
			get
			{
				return this._showHiddenFilesAndFolders;
			}
			set
			{
				this._showHiddenFilesAndFolders = value;
			}
		}

		public bool ShowSystemFilesAndFolders
		{
			get
			{
				return this._showSystemFilesAndFolders;
			}
			set
			{
				this._showSystemFilesAndFolders = value;
			}
		}

		public bool DownloadOnDoubleClick
		{
			get
			{
				return this._downloadOnDoubleClick;
			}
			set
			{
				this._downloadOnDoubleClick = value;
			}
		}

		public bool CheckboxSelectionEnabled
		{
			get
			{
				return this._checkboxSelectionEnabled;
			}
			set
			{
				this._checkboxSelectionEnabled = value;
			}
		}

		public ByteSizeValue MaxSizeToCompress
		{
			get
			{
				return this._maxSizeToCompress;
			}
			set
			{
				this._maxSizeToCompress = value;
			}
		}

		public ByteSizeValue DownloadWithChunkedTransferThreshold
		{
			get
			{
				return this._downloadWithChunkedTransferThreshold;
			}
			set
			{
				this._downloadWithChunkedTransferThreshold = value;
			}
		}

		public string TemporaryFilesLocation
		{
			get
			{
				return this._temporaryFilesLocation;
			}
			set
			{
				this._temporaryFilesLocation = value;
			}
		}

		public EventTypes LogEvents
		{
			get
			{
				return this._logEvents;
			}
			set
			{
				this._logEvents = value;
			}
		}

		public int LogSize
		{
			get
			{
				return this._logSize;
			}
			set
			{
				this._logSize = value;
			}
		}

		public int LogClearDays
		{
			get
			{
				return this._logClearDays;
			}
			set
			{
				this._logClearDays = value;
			}
		}

		public bool SendEmailNotifications
		{
			get
			{
				return this._sendEmailNotifications;
			}
			set
			{
				this._sendEmailNotifications = value;
			}
		}

		public string FromEmailAddress
		{
			get
			{
				return this._fromEmailAddress;
			}
			set
			{
				this._fromEmailAddress = value;
			}
		}

		public string EmailDeliveryMethod
		{
			get
			{
				return this._emailDeliveryMethod;
			}
			set
			{
				this._emailDeliveryMethod = value;
			}
		}

		public string SmtpHost
		{
			get
			{
				return this._smtpHost;
			}
			set
			{
				this._smtpHost = value;
			}
		}

		public int SmtpPort
		{
			get
			{
				return this._smtpPort;
			}
			set
			{
				this._smtpPort = value;
			}
		}

		public string SmtpAuthentication
		{
			get
			{
				return this._smtpAuthentication;
			}
			set
			{
				this._smtpAuthentication = value;
			}
		}

		public string SmtpUserName
		{
			get
			{
				return this._smtpUserName;
			}
			set
			{
				this._smtpUserName = value;
			}
		}

		public string SmtpPassword
		{
			get
			{
				return this._smtpPassword;
			}
			set
			{
				this._smtpPassword = value;
			}
		}

		public bool SmtpUseSsl
		{
			get
			{
				return this._smtpUseSsl;
			}
			set
			{
				this._smtpUseSsl = value;
			}
		}

		public string EmailPickupLocation
		{
			get
			{
				return this._emailPickupLocation;
			}
			set
			{
				this._emailPickupLocation = value;
			}
		}

		public ViewLayout ViewLayout
		{
			get
			{
				return this._viewLayout;
			}
			set
			{
				this._viewLayout = value;
			}
		}

		public string ExcludedExtensionsForPreview
		{
			get
			{
				return this._excludedExtensionsForPreview;
			}
			set
			{
				this._excludedExtensionsForPreview = value;
			}
		}

		public int MaximumPublicLinkAge
		{
			get
			{
				return this._maximumPublicLinkAge;
			}
			set
			{
				this._maximumPublicLinkAge = value;
			}
		}

		public int MaximumPublicLinkHits
		{
			get
			{
				return this._maximumPublicLinkHits;
			}
			set
			{
				this._maximumPublicLinkHits = value;
			}
		}

		/// <summary>
		/// Leaves every field at its type's default: null for references and zero or false for
		/// value types.
		/// </summary>
		public Settings()
		{
		}

		public Settings(IEnumerable<SettingModel> items)
		{
			// NameValueCollection.Add appends to an existing key rather than replacing it.
			// Duplicate names in the input are therefore read back as one comma-joined value.
			NameValueCollection values = new NameValueCollection();

			foreach (SettingModel item in items)
				values.Add(item.Name, item.Value);

			// Loading runs during construction, so the properties hold the record values as soon
			// as the constructor returns.
			this.Load(values, null, true);
		}

		/// <summary>
		/// The body is an iterator, so Save runs only when enumeration starts and again on each new
		/// enumeration. The records reflect property values at that moment, not at the time of the
		/// call.
		/// </summary>
		public IEnumerable<SettingModel> ToSettingModels(params System.Linq.Expressions.Expression<Func<Settings, object>>[] propertyExpressions)
		{
			var values = new NameValueCollection();
			// The property expressions are passed straight through to Save. An empty array is
			// allowed by the params signature.
			Save(values, null, true, propertyExpressions);

			foreach (var key in values.Keys)
			{
				yield return new SettingModel
				{
					Name = (string)key,
					Value = values[(string)key] ?? string.Empty
				};
			}
		}

		/// <summary>
		/// Overridden with an empty body, so this class adds no work of its own to the base class's
		/// initialization.
		/// </summary>
		protected override void InitCurrent()
		{
		}
	}
}
