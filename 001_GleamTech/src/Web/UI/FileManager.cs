/*
 * Hosts a server-side file manager control: the static constructor builds process-wide state once
 * (icon map, language scripts, bundled CSS/JS resources, upload hooks), and each instance gets a
 * random InstanceID. During PreRender an instance copies its settings into the session under that
 * ID and adds the bundled style and script tags to the page header, then Render writes a container
 * whose data attributes the client script reads. Later requests go through handlers outside the
 * page that call GetState with that ID. Those requests reach the page's event handlers through the
 * static instanceEventTable, keyed by the same ID, and RemoveInstances clears its entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using GleamTech.IO;
using GleamTech.Util;

namespace GleamTech.Web.UI
{
	[ParseChildren(true), PersistChildren(false)]
	[ToolboxData("<{0}:FileManager runat=\"server\"></{0}:FileManager>")]
	public sealed class FileManager : Control
	{
		/// <summary>
		/// Key of the embedded resource store; CreateCompositeResourceName puts it in front of
		/// every bundled resource name, e.g. "FileUltimateResourceStore/FileManager.css".
		/// </summary>
		private const string ResourceStoreKey = "FileUltimateResourceStore";
		private const string LogErrorMessageSource = "FileManager.";
		/// <summary>
		/// Exception message GetState throws when the session has no state for an ID, kept as a
		/// fixed key so callers can match it exactly.
		/// </summary>
		internal const string SessionExpiredOrInstanceNotFound = "SessionExpiredOrInstanceNotFound";

		/// <summary>
		/// Set once to this class; used as the script registration key type and in error messages,
		/// so every instance on a page shares one registration namespace.
		/// </summary>
		private static readonly Type CallingType;
		
		/// <summary>
		/// Action handler URL with a trailing slash, written into data-actionHandlerUrl for the
		/// client.
		/// </summary>
		private static readonly string CompositeResourceInstanceKeyBaseUrl;
		private static string CoreResourceKeyBaseUrl;
		internal static string CoreStyleResourceKey;
		internal static string CoreScriptResourceKey;
		internal static string LanguageScriptResourceKeyFormat;
		internal static bool IsDesignMode;

		/// <summary>
		/// Maps each InstanceID to its event handlers, shared across requests so handlers attached
		/// while building a page can be raised later by request handlers that only know the ID;
		/// every access takes a lock on this dictionary.
		/// </summary>
		private static readonly Dictionary<string, Dictionary<FileManagerEvent, object>> instanceEventTable;

		private string _licenseKey;
		private string _language;
		private string _maxZipFileSizeRaw;
		private bool _maxZipFileSizeIsUnlimited;
		private long _maxZipFileSizeInBytes;
		private string _temporaryFolder;
		/// <summary>
		/// The same dictionary object stored in instanceEventTable under this InstanceID.
		/// </summary>
		private readonly Dictionary<FileManagerEvent, object> instanceEvents;
		/// <summary>
		/// When true, OnPreRender skips the header style and script includes.
		/// </summary>
		private bool _hasChildControlsViewState;

		#region Static Resource Store

		internal static ResourceStore ResourceStore;

		#endregion

		#region Static Constructor

		/// <summary>
		/// Runs once per application domain, and its steps must stay in this order: ResourceStore
		/// must exist before the language, icon and composite resource setup, and LanguageManager
		/// must be filled before InitializeCompositeResources reads its LanguageNames.
		/// </summary>
		static FileManager()
		{
			IsDesignMode = false;

			//Assembly Info
			var assembly = System.Reflection.Assembly.GetExecutingAssembly();
			AssemblyVersion = assembly.GetName().Version;
			object[] attrs = assembly.GetCustomAttributes(false);
			foreach (object att in attrs)
			{
				if (att is System.Reflection.AssemblyProductAttribute)
					AssemblyProduct = ((System.Reflection.AssemblyProductAttribute)att).Product;
				else if (att is System.Reflection.AssemblyCopyrightAttribute)
					AssemblyCopyright = ((System.Reflection.AssemblyCopyrightAttribute)att).Copyright;
				else if (att is AssemblyCompanyUrlAttribute)
					AssemblyCompanyUrl = ((AssemblyCompanyUrlAttribute)att).CompanyUrl;
			}

			CallingType = typeof(FileManager);

			// Computed once from configuration, so a configuration change takes effect only in a
			// new application domain.
			CompositeResourceInstanceKeyBaseUrl = VirtualPathUtility.AppendTrailingSlash(ConfigurationSettings.FileManagerActionHandlerUrl);
			instanceEventTable = new Dictionary<string, Dictionary<FileManagerEvent, object>>();
			
			// Upload module events are attached once here, not per instance; the action handler
			// then serves uploads for every FileManager.
			UploadModule.UploadInitializing += FileManagerActionHandler.UploadHandler_Initializing;
			UploadModule.UploadSaving += FileManagerActionHandler.OnUploadSaving;
			UploadModule.UploadSaved += FileManagerActionHandler.OnUploadSaved;
			UploadModule.UploadFailed += FileManagerActionHandler.OnUploadFailed;

			ResourceStore = new ResourceStore(ResourceStoreKey, CallingType.Assembly, CallingType.Namespace);

			//Initialize LanguageManager
			InitializeLanguageManager();

			//Initialize FileExtensionIcons
			InitializeFileExtensionIcons();

			//Composite Resources
			InitializeCompositeResources();
		}

		private static void InitializeLanguageManager()
		{
			LanguageManager = new LanguageManager("GleamTech.FileUltimate.Language");
			// Languages are loaded first from embedded resources, then from the override folder on
			// disk under the store key.
			LanguageManager.AddLanguages(ResourceStore.SourceAssembly, ResourceStore.SourceNamespace, "Language/", GetAssemblyResourceStream, GetAssemblyResourceLastModifiedTimeUtc);
			LanguageManager.AddLanguages(Path.Combine(ResourceHandler.ResourceOverrideBasePath, ResourceStore.Key + @"/Language/"), ResourceHandler.GetDiskResourceStream, ResourceHandler.GetDiskResourceLastModifiedTimeUtc);
		}

		private static void InitializeFileExtensionIcons()
		{
			// The comparer ignores case, so keys stored in upper case still match lookups such as
			// "jpg".
			FileExtensionIcons = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

			using (var resourceStream = ResourceHandler.GetAssemblyResourceStream(ResourceStore, "ExtensionTypes.txt"))
			using (var reader = new StreamReader(resourceStream))
			{
				// Each line has the form icon=ext1,ext2. Lines without exactly one '=' are
				// skipped, and the first icon listed for an extension wins. Example: "Image=jpg,
				// png" maps JPG and PNG to "Image".
				for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
				{
					var split = line.Split('=');
					if (split.Length != 2)
						continue;

					var iconName = split[0].Trim();
					var extensions = split[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

					foreach (var extension in extensions)
					{
						var extensionTrimmed = extension.Trim();
						if (!FileExtensionIcons.ContainsKey(extensionTrimmed))
							FileExtensionIcons.Add(extensionTrimmed.ToUpperInvariant(), iconName);
					}
				}
			}

			// Embedded PNGs under Icons/FileTypes/ add entries keyed by file name without
			// extension and valued with the path after that prefix, e.g. pdf.png gives PDF ->
			// "pdf.png". They add nothing where the text file already mapped that name.
			var specialIconResourcePath = AssemblyResource.ConstructResourceName(ResourceStore.SourceNamespace, "Icons/FileTypes/");
			var resourceNames = AssemblyResource.GetResourceNames(ResourceStore.SourceAssembly);
			foreach (var resourceName in resourceNames)
				if (resourceName.StartsWith(specialIconResourcePath, StringComparison.OrdinalIgnoreCase) && resourceName.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
				{
					var resourcePathToAdd = resourceName.Substring(specialIconResourcePath.Length);
					var nameToAdd = Path.GetFileNameWithoutExtension(resourcePathToAdd).Trim();
					if (!FileExtensionIcons.ContainsKey(nameToAdd))
						FileExtensionIcons.Add(nameToAdd.ToUpperInvariant(), resourcePathToAdd);
				}
		}

		private static void InitializeCompositeResources()
		{
			// The store must be registered before GetResourceUrl is asked for its base URL.
			ResourceHandler.RegisterResourceStore(ResourceStore);
			CoreResourceKeyBaseUrl = ResourceHandler.GetResourceUrl(ResourceStore, "");

			CoreStyleResourceKey = CreateCompositeResourceName("FileManager.css");
			CoreScriptResourceKey = CreateCompositeResourceName("FileManager.js");
			LanguageScriptResourceKeyFormat = CreateCompositeResourceName("FileManager.Language.{0}.js");

			//Core Style
			var cssCompositeResource = new CompositeResource(CoreStyleResourceKey);
			cssCompositeResource.AddResource(ResourceStore, "Resources/FileManager.css");
			cssCompositeResource.AddResource(ResourceStore, "Resources/FileManager.Default.css");
			cssCompositeResource.AddResource(ResourceStore, "Resources/FileManager.Gray.css");
			cssCompositeResource.AddResource(ResourceStore, "Resources/FileManager.Green.css");
			cssCompositeResource.AddResource(ResourceStore, "Resources/FileManager.Hotmail.css");
			cssCompositeResource.AddResource(ResourceStore, "Resources/FileManager.ie6.css");
			cssCompositeResource.AddResource(ResourceStore, "Resources/FileManager.ios5.css");
			cssCompositeResource.AddResource(ResourceStore, "Resources/FileManager.outlook2007.css");
			cssCompositeResource.AddResource(ResourceStore, "Resources/FileManager.Explorer2007.css");
			cssCompositeResource.AddResource(ResourceStore, "Resources/FileManager.Windows7.css");
			ResourceHandler.RegisterCompositeResource(cssCompositeResource);

			//Core Script
			var scriptCompositeResource = new CompositeResource(CoreScriptResourceKey);
			scriptCompositeResource.AddResource(ResourceStore, "Resources/FileManager.XmlToJson.js");
			scriptCompositeResource.AddResource(ResourceStore, "Resources/FileManager.js");
			scriptCompositeResource.AddResource(ResourceStore, "Resources/jquery-1.7.2.js");
			scriptCompositeResource.AddResource(ResourceStore, "Resources/ifieldready.js");
			scriptCompositeResource.AddResource(ResourceStore, "Resources/jquery.mousehold.js");
			scriptCompositeResource.AddResource(ResourceStore, "Resources/jquery.throttle.js");
			scriptCompositeResource.AddResource(ResourceStore, "Resources/jquery.commondropdown.js");
			scriptCompositeResource.AddResource(ResourceStore, "Resources/jquery.commondragdrop.js");
			scriptCompositeResource.AddResource(ResourceStore, "Resources/jquery.commonslider.js");
			scriptCompositeResource.AddResource(ResourceStore, "Resources/jquery.columnsui.js");
			scriptCompositeResource.AddResource(ResourceStore, "Resources/jquery.folderbrowser.js");
			scriptCompositeResource.AddResource(ResourceStore, "Resources/jquery.contextmenu.js");
			scriptCompositeResource.AddResource(ResourceStore, "Resources/jquery.folderitemsview.js");
			scriptCompositeResource.AddResource(ResourceStore, "Resources/jquery.uploader.js");
			scriptCompositeResource.AddResource(ResourceStore, "Resources/jquery.ecmascript.js");
			// The three XML resources go through converters that hand XmlToJson different root
			// names (Application, FileExtensions, Modals).
			scriptCompositeResource.AddResource(ResourceStore, "Resources/FileManager.Main.js.xml", XmlToJavaScript);
			scriptCompositeResource.AddResource(ResourceStore, "Resources/FileManager.FileExtensions.js.xml", XmlToJSON);
			// Adds a generated script from delegates instead of a stored file; its timestamp comes
			// from GetFileExtensionsJSONScriptLastModifiedTimeUtc.
			scriptCompositeResource.AddResource(GetFileExtensionsJSONScript, GetFileExtensionsJSONScriptLastModifiedTimeUtc);
			scriptCompositeResource.AddResource(ResourceStore, "Resources/FileManager.Modals.js.xml", ModalsXmlToJSON);
			ResourceHandler.RegisterCompositeResource(scriptCompositeResource);

			//Language Scripts
			foreach (var languageName in LanguageManager.LanguageNames)
			{
				var compositeResourceKey = string.Format(LanguageScriptResourceKeyFormat, languageName);
				var compositeResource = new CompositeResource(compositeResourceKey);
				compositeResource.AddResource(() => LanguageManager.GetCompositeLanguageJS(languageName, "FileManager."), () => LanguageManager.GetCompositeLanguageJSLastModifiedTimeUtc(languageName));
				ResourceHandler.RegisterCompositeResource(compositeResource);
			}
		}

		/// <summary>
		/// Example: "FileManager.js" becomes "FileUltimateResourceStore/FileManager.js".
		/// AppendTrailingSlash adds no second slash if the key already ends with one.
		/// </summary>
		internal static string CreateCompositeResourceName(string fileName)
		{
			return VirtualPathUtility.AppendTrailingSlash(ResourceStore.Key) + fileName;
		}

		#endregion

		#region Constructor

		/// <summary>
		/// Every instance gets its own random InstanceID and its own event table entry, added under
		/// the lock; Add would throw on a repeated ID. Setting LicenseKey to empty here runs
		/// SetLicense, so the shared Status returns to InvalidOrMissingLicense (outside design
		/// mode) until a key is assigned.
		/// </summary>
		public FileManager()
		{
			InstanceID = CryptoManager.CreateKey(20);
			RootFolders = new List<FileManagerRootFolder>();
			UploadMethod = UploadMethod.Flash;
			LicenseKey = string.Empty;
			Language = string.Empty;
			TemporaryFolder = string.Empty;
			MaxZipFileSize = string.Empty;
			ShowFileExtensions = false;
			ShowHiddenFilesAndFolders = false;
			ShowSystemFilesAndFolders = false;
			ShowSystemTypeDescriptions = false;
			ShowFoldersPane = true;
			ShowOnLoad = true;

			FileListColumns = new List<FileManagerGridColumn>
			{
				new FileManagerGridColumn("Name", "ColumnName", "left", false, 47),
				new FileManagerGridColumn("Size", "ColumnSize", "right", true, 0),
				new FileManagerGridColumn("Type", "ColumnType", "left", false, 0),
				new FileManagerGridColumn("DateModified", "ColumnDateModified", "center", false, 0)
			};

			instanceEvents = new Dictionary<FileManagerEvent, object>();
			lock (instanceEventTable)
				instanceEventTable.Add(InstanceID, instanceEvents);

			// Stores the request cookies under this InstanceID; RemoveInstances discards them
			// later through RemoveCookieCollection.
			UploadModule.BackupCookieCollection(InstanceID, Context.Request.Cookies);
		}

		#endregion

		#region License Handling

		/// <summary>
		/// Writes the static License and Status, so the result applies to every instance in the
		/// application domain. Design mode and an empty key only set Status. A key that fails to
		/// parse, has a product ID other than 2, or has a ProductVersion below the assembly major
		/// version throws an ApplicationException.
		/// </summary>
		private static void SetLicense(string licenseKey)
		{
			if (IsDesignMode)
			{
				Status = LicenseStatus.DesignMode;
				return;
			}

			if (string.IsNullOrEmpty(licenseKey))
			{
				Status = LicenseStatus.InvalidOrMissingLicense;
				return;
			}

			try
			{
				// Any exception from parsing the key is replaced with the generic license message,
				// so the original cause is not passed on.
				License = new License(licenseKey, "FileManager");
			}
			catch
			{
				throw new ApplicationException(Messages.FileManager_LicenseNotValid);
			}

			if (License.ProductID != 2)
				throw new ApplicationException(string.Format(Messages.FileManager_LicenseProductNotApplicable, AssemblyProduct));
			if (License.ProductVersion < AssemblyVersion.Major)
				throw new ApplicationException(string.Format(Messages.FileManager_LicenseVersionNotApplicable, License.ProductVersion, AssemblyVersion.Major));

			Status = LicenseStatus.Valid;
		}

		internal static Version AssemblyVersion { get; private set; }

		internal static License License { get; private set; }

		internal static LicenseStatus Status { get; private set; }

		internal static string AssemblyProduct { get; private set; }
		internal static string AssemblyCopyright { get; private set; }
		internal static string AssemblyCompanyUrl { get; private set; }

		#endregion

		#region Static Methods/Events

		internal static LanguageManager LanguageManager { get; private set; }

		public static Dictionary<string, string> FileExtensionIcons { get; private set; }

		/// <summary>
		/// A null extension throws. Leading dots are removed, so ".pdf" and "pdf" look up the same
		/// key. Unknown extensions return "Generic".
		/// </summary>
		internal static string GetFileExtensionIcon(string extension)
		{
			extension = extension.TrimStart('.');

			string iconName;
			if (!FileExtensionIcons.TryGetValue(extension, out iconName))
				iconName = "Generic";

			return iconName;
		}

		/// <summary>
		/// Used by handlers outside the page to get the settings that SetState saved. An instance
		/// that has expired or never rendered throws with the SessionExpiredOrInstanceNotFound key,
		/// so callers can recognise that case.
		/// </summary>
		/// <summary>
		/// Like <see cref="GetState"/>, but false when the session or the state is not there.
		/// </summary>
		public static bool TryGetState(string instanceID, out FileManagerState state)
		{
			// Returns false without throwing when the ID is null or empty, there is no current
			// context or session, or the entry is missing or not a FileManagerState.
			var session = HttpContext.Current?.Session;
			state = string.IsNullOrEmpty(instanceID) || session == null ? null : session["FileManagerState_" + instanceID] as FileManagerState;
			return state != null;
		}

		/// <summary>
		/// Forgets the event handlers and the saved cookies of the instances whose states the
		/// session holds, when it ends or its user logs out; nothing else releases them.
		/// </summary>
		public static void RemoveInstances(System.Web.SessionState.HttpSessionState session)
		{
			// Takes a snapshot of the matching keys with ToList first. Only the event table
			// entries and the saved cookies are removed; the session entries stay.
			foreach (string key in session.Keys.Cast<string>().Where(key => key.StartsWith("FileManagerState_")).ToList())
			{
				string instanceID = key.Substring("FileManagerState_".Length);
				lock (instanceEventTable)
					instanceEventTable.Remove(instanceID);
				UploadModule.RemoveCookieCollection(instanceID);
			}
		}

		public static FileManagerState GetState(string instanceID)
		{
			var context = HttpContext.Current;

			// Throws when session state is off, with a different message from the missing-state
			// case.
			if (context.Session == null)
				throw new ApplicationException(string.Format(Messages.FileManager_SessionDisabled, CallingType.Name));

			var state = context.Session["FileManagerState_" + instanceID] as FileManagerState;
			
			if (state == null)
				throw new ApplicationException(SessionExpiredOrInstanceNotFound);

			return state;
		}

		public static IEnumerable<string> AvailableLanguages
		{
			get { return LanguageManager.LanguageNames; }
		}

		#endregion

		#region Public Properties

		public string InstanceID { get; private set; }
		
		public Unit Width { get; set; }
		public Unit Height { get; set; }

		public bool FullViewport { get; set; }

		public bool ShowOnLoad { get; set; }

		public bool ModalDialog { get; set; }
		public string ModalDialogTitle { get; set; }

		public UploadMethod UploadMethod { get; set; }

		public bool ShowFileExtensions { get; set; }
		public bool ShowHiddenFilesAndFolders { get; set; }
		public bool ShowSystemFilesAndFolders { get; set; }
		public bool ShowSystemTypeDescriptions { get; set; }

		public bool ShowFoldersPane { get; set; }

		public bool SortRootFolders { get; set; }

		public string LicenseKey
		{
			get { return _licenseKey; }
			// The setter runs the license checks at once, so an invalid key throws at assignment.
			set { _licenseKey = value; SetLicense(_licenseKey); }
		}

		public string Language
		{
			// Returns the name of whatever language LanguageManager resolves for the stored value,
			// so it can differ from the value that was set.
			get { return LanguageManager.GetLanguage(_language).Name; }
			// An empty or null value falls back to the current thread's culture name.
			set { _language = !string.IsNullOrEmpty(value) ? value : Thread.CurrentThread.CurrentCulture.Name; }
		}

		public string MaxZipFileSize
		{
			get { return _maxZipFileSizeRaw; }
			// Value must not be null because Trim runs before the try. Empty means unlimited.
			// Otherwise the last two characters must name a QuotaUnit member (case ignored) and
			// the rest must be an integer. Example: "10 MB" splits into "10" and "MB".
			set
			{
				_maxZipFileSizeRaw = value.Trim();
				if (_maxZipFileSizeRaw == string.Empty)
				{
					_maxZipFileSizeIsUnlimited = true;
					return;
				}

				try
				{
					// A value shorter than two characters, such as "5", makes Substring throw; the
					// catch turns that and every other parse failure into
					// FileManager_InvalidMaxZipFileSize.
					var size = int.Parse(_maxZipFileSizeRaw.Substring(0, _maxZipFileSizeRaw.Length - 2).Trim());
					var unit = (QuotaUnit)Enum.Parse(typeof(QuotaUnit), _maxZipFileSizeRaw.Substring(_maxZipFileSizeRaw.Length - 2, 2), true);
					_maxZipFileSizeIsUnlimited = false;
					// The multiplier is 1024 raised to the unit's numeric value plus one: a unit
					// with value 0 gives size × 1024, a unit with value 1 gives size × 1048576.
					_maxZipFileSizeInBytes = (long)(size * Math.Pow(1024, (int)unit + 1));
				}
				catch
				{
					throw new ApplicationException(Messages.FileManager_InvalidMaxZipFileSize);
				}
			}
		}

		public string ClientLoaded { get; set; }

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public List<FileManagerRootFolder> RootFolders { get; private set; }

		internal List<FileManagerGridColumn> FileListColumns { get; private set; }

		internal string TemporaryFolder
		{
			get { return _temporaryFolder; }
			// Empty or null is ignored and leaves the previous value. Any other value is mapped to
			// a physical path and must already exist, or the setter throws.
			set
			{
				if (string.IsNullOrEmpty(value))
					return;

				_temporaryFolder = FileManagerFolder.GetPhysicalPath(value);
				if (!Directory.Exists(_temporaryFolder))
					throw new ApplicationException(string.Format(Messages.FileManager_TemporaryFolderNotFound, _temporaryFolder));
			}
		}

		internal bool HasChildControlsViewState
		{ 
			get { return _hasChildControlsViewState; } 
			set { _hasChildControlsViewState = value; }
		}

		#endregion

		#region Register Client Script Methods

		/// <summary>
		/// An empty client script block registered under the URL acts as a once-per-page marker.
		/// With two FileManagers on one page, the tag is added to Page.Header only once.
		/// Page.Header must be non-null.
		/// </summary>
		private void RegisterClientScriptInclude(string compositeResourceKey, bool lang = false)
		{
			if (!Page.ClientScript.IsClientScriptBlockRegistered(CallingType, compositeResourceKey))
			{
				// Language scripts get charset="utf-8" so the browser decodes their text
				// correctly.
				var format = lang
					? "<script type=\"text/javascript\" src=\"{0}\" charset=\"utf-8\"></script>"
					: "<script type=\"text/javascript\" src=\"{0}\"></script>";

				Page.ClientScript.RegisterClientScriptBlock(CallingType, compositeResourceKey, string.Empty);

				Page.Header.Controls.Add(new LiteralControl(string.Format(format, compositeResourceKey)));
			}
		}

		private void RegisterClientStyleInclude(string compositeResourceKey)
		{
			if (!Page.ClientScript.IsClientScriptBlockRegistered(CallingType, compositeResourceKey))
			{
				Page.ClientScript.RegisterClientScriptBlock(CallingType, compositeResourceKey, string.Empty);

				Page.Header.Controls.Add(new LiteralControl(string.Format("<link href=\"{0}\" rel=\"stylesheet\" type=\"text/css\" />", compositeResourceKey)));
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Stores a snapshot of the instance settings in the session under "FileManagerState_" +
		/// InstanceID, which GetState and TryGetState read on later requests. ToArray copies the
		/// lists, but the folder and column objects are shared with the instance. Throws if the
		/// session is missing or read-only.
		/// </summary>
		private void SetState()
		{
			var session = Context.Session;

			if (session == null)
				throw new ApplicationException(string.Format(Messages.FileManager_SessionDisabled, CallingType.Name));
			if (Context.Session.IsReadOnly)
				throw new ApplicationException(string.Format(Messages.FileManager_SessionReadOnly, CallingType.Name));

			session["FileManagerState_" + InstanceID] = new FileManagerState
			{
				LanguageName = Language,
				RootFolders = RootFolders.ToArray(),
				FileListColumns = FileListColumns.ToArray(),
				TemporaryFolder = TemporaryFolder,
				MaxZipFileSizeUnlimited = _maxZipFileSizeIsUnlimited,
				MaxZipFileSizeInBytes = _maxZipFileSizeInBytes,
				ShowFileExtensions = ShowFileExtensions,
				ShowHiddenFilesAndFolders = ShowHiddenFilesAndFolders,
				ShowSystemFilesAndFolders = ShowSystemFilesAndFolders,
				ShowSystemTypeDescriptions = ShowSystemTypeDescriptions,
			};
		}

		#region Resource Handlers

		private static Stream GetAssemblyResourceStream(string path)
		{
			return ResourceHandler.GetAssemblyResourceStream(ResourceStore, path);
		}

		private static DateTime GetAssemblyResourceLastModifiedTimeUtc(string path)
		{
			return ResourceHandler.GetAssemblyResourceLastModifiedTimeUtc(ResourceStore, path);
		}

		/// <summary>
		/// Converters for the composite script: each passes the resource stream to XmlToJson with a
		/// fixed root name.
		/// </summary>
		private static Stream XmlToJavaScript(Stream input)
		{
			return XmlToJson.Convert(input, "Application");
		}

		private static Stream XmlToJSON(Stream input)
		{
			return XmlToJson.Convert(input, "FileExtensions");
		}

		/// <summary>
		/// Produces "GleamTech.FileManager.FileExtensions.Data=&lt;json&gt;;". The writer is
		/// flushed before the serializer writes straight to the stream, and again after ";", so the
		/// parts come out in order. DataContractJsonSerializer writes the dictionary as an array of
		/// Key/Value objects. The writer is not disposed, which would also close the returned
		/// stream.
		/// </summary>
		private static Stream GetFileExtensionsJSONScript()
		{
			var stream = new MemoryStream();
			var writer = new StreamWriter(stream);

			writer.Write("GleamTech.FileManager.FileExtensions.Data=");
			writer.Flush();

			var serializer = new DataContractJsonSerializer(FileExtensionIcons.GetType());
			serializer.WriteObject(stream, FileExtensionIcons);

			writer.Write(";");
			writer.Flush();
			
			return stream;
		}

		private static DateTime GetFileExtensionsJSONScriptLastModifiedTimeUtc()
		{
			// The generated script's timestamp follows ExtensionTypes.txt, the text file it is
			// built from.
			return ResourceHandler.GetAssemblyResourceLastModifiedTimeUtc(ResourceStore, "ExtensionTypes.txt");
		}

		private static Stream ModalsXmlToJSON(Stream input)
		{
			return XmlToJson.Convert(input, "Modals");
		}

		#endregion

		#endregion

		#region Life Cycle Events

		protected override void OnPreRender(EventArgs e)
		{
			// Saves the state on every PreRender, so the session always holds the latest settings
			// before the page is sent.
			SetState();

			if (!HasChildControlsViewState)
			{
				var header = Page.Header;
				// The includes go into the page head, so a page without a runat="server" head
				// fails here with a specific message.
				if (header == null)
					throw new ApplicationException(string.Format(Messages.FileManager_PageHeaderNotAvailable, CallingType.Name));

				RegisterClientStyleInclude(ResourceHandler.GetResourceUrl(CoreStyleResourceKey));
				RegisterClientScriptInclude(ResourceHandler.GetResourceUrl(CoreScriptResourceKey));
				RegisterClientScriptInclude(ResourceHandler.GetResourceUrl(string.Format(LanguageScriptResourceKeyFormat, Language)), true);
			}
			
			// Page.Items counts FileManagers on the current page: the first gets 1, the second 2,
			// and so on. An instance without an ID gets "FileUltimateUploader", then
			// "FileUltimateUploader2", and so on, which Render needs before it writes id and the
			// license hash.
			int instanceNo = 1;
			if(Page.Items["FileManagerBaseInstanceNo"] != null)
			{
				instanceNo = (int) Page.Items["FileManagerBaseInstanceNo"];
				instanceNo++;
			}
				
			Page.Items["FileManagerBaseInstanceNo"] = instanceNo;
			
			if(string.IsNullOrEmpty(ID))
			{
				ID = "FileUltimateUploader";
				if(instanceNo > 1)
					ID += instanceNo;
			}

			base.OnPreRender(e);
		}

		protected override void Render(HtmlTextWriter output)
		{
			output.Write("\n<!-- {1} - {2} - {3} -->\n", ID, AssemblyProduct, AssemblyCopyright, AssemblyCompanyUrl);

			var browser = HttpContext.Current.Request.Browser;
			// Old Internet Explorer (IE 8 and below) gets an extra CSS class so the stylesheet can
			// target it.
			output.Write("<div class=\"GleamTech FileManager{0}\"", browser.Browser == "IE" && browser.MajorVersion <= 8 ? " g-fileUltimate-ie8" : "", ID);
			output.Write(" id=\"{0}\"", ID);
			output.Write(" data-instanceID=\"{0}\"", InstanceID);
			output.Write(" data-language=\"{0}\"", Language);
			output.Write(" data-coreResourceUrl=\"{0}\"", CoreResourceKeyBaseUrl);
			output.Write(" data-actionHandlerUrl=\"{0}\"", CompositeResourceInstanceKeyBaseUrl);
			output.Write(" data-uploadMethod=\"{0}\"", UploadMethod);
			output.Write(" data-animate=\"{0}\"", ShowFoldersPane ? "true" : "false");
			output.Write(" data-showOnLoad=\"{0}\"", ShowOnLoad ? "true" : "false");

			// Any status other than a missing or invalid license, including design mode, adds a
			// hash of ID plus InstanceID for the client.
			if (Status != LicenseStatus.InvalidOrMissingLicense)
			{
				output.Write(" data-commercialLicense=\"{0}\"", CryptoManager.Hash(ID + InstanceID));
			}

			if (FullViewport)
			{
				output.Write(" data-fullViewport=\"true\"");
			}

			if (ModalDialog)
			{
				output.Write(" data-modalDialog=\"true\"");
			}

			if (!string.IsNullOrWhiteSpace(ModalDialogTitle))
			{
				output.Write(" data-modalDialogTitle=\"{0}\"", ModalDialogTitle);
			}
			
			if (!Width.IsEmpty)
			{
				output.Write(" data-width=\"{0}\"", Width);
			}

			if (!Height.IsEmpty)
			{
				output.Write(" data-height=\"{0}\"", Height);
			}

			if (ShowFileExtensions)
			{
				output.Write(" data-showFileExtensions=\"true\"");
			}

			if (SortRootFolders)
			{
				output.Write(" data-sortRootFolders=\"true\"");
			}

			if (!string.IsNullOrWhiteSpace(ClientLoaded))
			{
				output.Write(" data-clientLoaded=\"{0}\"", ClientLoaded.Trim());
			}

			output.Write(">");

			output.Write("<div class=\"g-fileUltimate-rootFolders\">");
			
			// Each root folder's div is closed inside the loop; the two tags after the loop close
			// the root folder list and the container.
			for (var i = 0; i < RootFolders.Count; i++)
			{
				// Folder navigation is turned off only when the root has no subfolders or lacks
				// Traverse permission. Permissions are written as a number ("D" format) and the
				// name and file types are JavaScript-encoded.
				var rootFolderHasFolders = FolderInformation.ContainsSubfolders(RootFolders[i].PhysicalPath);
				var foldersNavigation = rootFolderHasFolders && RootFolders[i].CheckPermissions(FileManagerPermissions.Traverse);

				output.Write(@"<div data-name=""{0}"" data-permissions=""{1}"" data-allowedFileTypes=""{2}""{3}>", HttpUtility.JavaScriptStringEncode(RootFolders[i].Name), RootFolders[i].Permissions.ToString("D"), HttpUtility.JavaScriptStringEncode(RootFolders[i].AllowedFileTypes), foldersNavigation ? "" : " data-foldersNavigation=\"false\"");
				output.Write("</div>");
			}

			output.Write("</div></div>");

			// A second container tells the client about the form-based upload handler; its class
			// and data-totalimages depend on whether the upload module is active and whether Ajax
			// upload is available.
			output.Write("<div data-actionhandlerurl=\"{0}\"", ConfigurationSettings.FileUploaderFormBasedHandlerUrl);
			if (!UploadModule.IsActive)
				output.Write(" class=\"g-fileulitmate-hidden\"");
			if (!UploadModule.IsAjaxUploadAvailable)
				output.Write(" data-totalimages=\"1\"");
			output.Write("></div>");
		}

		#endregion

		#region Event Management

		/// <summary>
		/// Stores the combined delegate in the shared table instead of a field, so it is still
		/// there after this page object is gone. Delegate.Combine with a null existing value
		/// returns the new handler. The InstanceID entry must still exist; after RemoveInstances
		/// the indexer throws.
		/// </summary>
		private void AddInstanceEvent<TEventArgs>(FileManagerEvent eventType, EventHandler<TEventArgs> eventHandler)
			where TEventArgs : EventArgs
		{
			object eventDelegate;
			lock (instanceEventTable)
			{
				instanceEventTable[InstanceID].TryGetValue(eventType, out eventDelegate);
				instanceEventTable[InstanceID][eventType] = Delegate.Combine((EventHandler <TEventArgs>)eventDelegate, eventHandler);
			}
		}

		private void RemoveInstanceEvent<TEventArgs>(FileManagerEvent eventType, EventHandler<TEventArgs> eventHandler)
			where TEventArgs : EventArgs
		{
			object eventDelegate;
			lock (instanceEventTable)
			{
				// Delegate.Remove can leave null, which is stored, and RaiseEvent treats null as
				// no handlers.
				instanceEventTable[InstanceID].TryGetValue(eventType, out eventDelegate);
				instanceEventTable[InstanceID][eventType] = Delegate.Remove((EventHandler<TEventArgs>)eventDelegate, eventHandler);
			}
		}

		/// <summary>
		/// Reads the delegate under the lock and invokes it outside the lock, so a handler can add
		/// or remove handlers without waiting on the lock. An unknown instanceID throws
		/// KeyNotFoundException. Handlers receive a null sender.
		/// </summary>
		internal static void RaiseEvent<TEventArgs>(string instanceID, FileManagerEvent eventType, TEventArgs eventArgs)
			where TEventArgs : EventArgs
		{
			object eventObject;
			lock (instanceEventTable)
				instanceEventTable[instanceID].TryGetValue(eventType, out eventObject);

			var eventDelegate = (EventHandler<TEventArgs>)eventObject;
			if (eventDelegate != null)
			{
				eventDelegate(null, eventArgs);

				// A handler cancels by setting IsCanceled on a CancelEventArgs; this becomes an
				// ApplicationException carrying its Message, which stops the caller's operation.
				var cancelEventArgs = eventArgs as CancelEventArgs;
				if (cancelEventArgs != null && cancelEventArgs.IsCanceled)
					throw new ApplicationException(cancelEventArgs.Message);
			}
		}

		#region Failed

		/// <summary>
		/// The public events only route through AddInstanceEvent and RemoveInstanceEvent under
		/// their FileManagerEvent value, and request handlers raise them by ID through RaiseEvent,
		/// so a handler attached during page setup also runs on later requests for this instance.
		/// </summary>
		public event EventHandler<FileManagerFailedEventArgs> Failed
		{
			add { AddInstanceEvent(FileManagerEvent.Failed, value); }
			remove { RemoveInstanceEvent(FileManagerEvent.Failed, value); }
		}

		#endregion

		#region Traversing

		public event EventHandler<FileManagerTraversingEventArgs> Traversing
		{
			add { AddInstanceEvent(FileManagerEvent.Traversing, value); }
			remove { RemoveInstanceEvent(FileManagerEvent.Traversing, value); }
		}

		#endregion

		#region Traversed

		public event EventHandler<FileManagerTraversedEventArgs> Traversed
		{
			add { AddInstanceEvent(FileManagerEvent.Traversed, value); }
			remove { RemoveInstanceEvent(FileManagerEvent.Traversed, value); }
		}

		#endregion

		#region Listing

		public event EventHandler<FileManagerListingEventArgs> Listing
		{
			add { AddInstanceEvent(FileManagerEvent.Listing, value); }
			remove { RemoveInstanceEvent(FileManagerEvent.Listing, value); }
		}

		#endregion

		#region Listed

		public event EventHandler<FileManagerListedEventArgs> Listed
		{
			add { AddInstanceEvent(FileManagerEvent.Listed, value); }
			remove { RemoveInstanceEvent(FileManagerEvent.Listed, value); }
		}

		#endregion

		#region Creating

		public event EventHandler<FileManagerCreatingEventArgs> Creating
		{
			add { AddInstanceEvent(FileManagerEvent.Creating, value); }
			remove { RemoveInstanceEvent(FileManagerEvent.Creating, value); }
		}

		#endregion

		#region Created

		public event EventHandler<FileManagerCreatedEventArgs> Created
		{
			add { AddInstanceEvent(FileManagerEvent.Created, value); }
			remove { RemoveInstanceEvent(FileManagerEvent.Created, value); }
		}

		#endregion

		#region Deleting

		public event EventHandler<FileManagerDeletingEventArgs> Deleting
		{
			add { AddInstanceEvent(FileManagerEvent.Deleting, value); }
			remove { RemoveInstanceEvent(FileManagerEvent.Deleting, value); }
		}

		#endregion

		#region Deleted

		public event EventHandler<FileManagerDeletedEventArgs> Deleted
		{
			add { AddInstanceEvent(FileManagerEvent.Deleted, value); }
			remove { RemoveInstanceEvent(FileManagerEvent.Deleted, value); }
		}

		#endregion

		#region Renaming

		public event EventHandler<FileManagerRenamingEventArgs> Renaming
		{
			add { AddInstanceEvent(FileManagerEvent.Renaming, value); }
			remove { RemoveInstanceEvent(FileManagerEvent.Renaming, value); }
		}

		#endregion

		#region Renamed

		public event EventHandler<FileManagerRenamedEventArgs> Renamed
		{
			add { AddInstanceEvent(FileManagerEvent.Renamed, value); }
			remove { RemoveInstanceEvent(FileManagerEvent.Renamed, value); }
		}

		#endregion

		#region Copying

		public event EventHandler<FileManagerCopyingEventArgs> Copying
		{
			add { AddInstanceEvent(FileManagerEvent.Copying, value); }
			remove { RemoveInstanceEvent(FileManagerEvent.Copying, value); }
		}

		#endregion

		#region Copied

		public event EventHandler<FileManagerCopiedEventArgs> Copied
		{
			add { AddInstanceEvent(FileManagerEvent.Copied, value); }
			remove { RemoveInstanceEvent(FileManagerEvent.Copied, value); }
		}

		#endregion

		#region Moving

		public event EventHandler<FileManagerMovingEventArgs> Moving
		{
			add { AddInstanceEvent(FileManagerEvent.Moving, value); }
			remove { RemoveInstanceEvent(FileManagerEvent.Moving, value); }
		}

		#endregion

		#region Moved

		public event EventHandler<FileManagerMovedEventArgs> Moved
		{
			add { AddInstanceEvent(FileManagerEvent.Moved, value); }
			remove { RemoveInstanceEvent(FileManagerEvent.Moved, value); }
		}

		#endregion

		#region Compressing

		public event EventHandler<FileManagerCompressingEventArgs> Compressing
		{
			add { AddInstanceEvent(FileManagerEvent.Compressing, value); }
			remove { RemoveInstanceEvent(FileManagerEvent.Compressing, value); }
		}

		#endregion

		#region Compressed

		public event EventHandler<FileManagerCompressedEventArgs> Compressed
		{
			add { AddInstanceEvent(FileManagerEvent.Compressed, value); }
			remove { RemoveInstanceEvent(FileManagerEvent.Compressed, value); }
		}

		#endregion

		#region Extracting

		public event EventHandler<FileManagerExtractingEventArgs> Extracting
		{
			add { AddInstanceEvent(FileManagerEvent.Extracting, value); }
			remove { RemoveInstanceEvent(FileManagerEvent.Extracting, value); }
		}

		#endregion

		#region Extracted

		public event EventHandler<FileManagerExtractedEventArgs> Extracted
		{
			add { AddInstanceEvent(FileManagerEvent.Extracted, value); }
			remove { RemoveInstanceEvent(FileManagerEvent.Extracted, value); }
		}

		#endregion

		#region Uploading

		public event EventHandler<FileManagerUploadingEventArgs> Uploading
		{
			add { AddInstanceEvent(FileManagerEvent.Uploading, value); }
			remove { RemoveInstanceEvent(FileManagerEvent.Uploading, value); }
		}

		#endregion

		#region Uploaded

		public event EventHandler<FileManagerUploadedEventArgs> Uploaded
		{
			add { AddInstanceEvent(FileManagerEvent.Uploaded, value); }
			remove { RemoveInstanceEvent(FileManagerEvent.Uploaded, value); }
		}

		#endregion

		#region Downloading

		public event EventHandler<FileManagerDownloadingEventArgs> Downloading
		{
			add { AddInstanceEvent(FileManagerEvent.Downloading, value); }
			remove { RemoveInstanceEvent(FileManagerEvent.Downloading, value); }
		}

		#endregion

		#region Downloaded

		public event EventHandler<FileManagerDownloadedEventArgs> Downloaded
		{
			add { AddInstanceEvent(FileManagerEvent.Downloaded, value); }
			remove { RemoveInstanceEvent(FileManagerEvent.Downloaded, value); }
		}

		#endregion

		#endregion

	}
}
