using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Xml;
using VistaDB.DDA;
using VistaDB.Provider;
using System.Xml.Serialization;
using System.Net.Mail;
using System.Net;
using System.Text.RegularExpressions;

using GleamTech.Util;
using GleamTech.Web.UI;
using GleamTech.Web;
using System.Linq;
using FolderInformation = GleamTech.IO.FolderInformation;
using FileInformation = GleamTech.IO.FileInformation;

namespace GleamTech.FileVista
{
	/// <summary>
	/// Every member is static, so configuration, license data, log counters and the mail queues are
	/// shared by all requests in the application domain. LoadConfiguration can be called again
	/// later to reread settings.
	/// </summary>
	public class ApplicationManager
	{

		const string ACTION_PARAMETER = "action";
		const string ACTION_HANDLER = "action.ashx";
		const string RESOURCE_STORE_KEY = "FileVistaResourceStore";

		/// <summary>
		/// Cached count of rows in the event log, so LogEvent can trim the log without querying the
		/// count on every insert. It is refreshed by LoadLogSize and after each trim.
		/// </summary>
		static int rowNumber;
		/// <summary>
		/// Maps root folder ID, then subfolder path, then user ID to the member subscribed there.
		/// SendNotification walks these three levels to find recipients. It stays null while
		/// notifications are disabled.
		/// </summary>
		static Dictionary<int, Dictionary<string, Dictionary<int, NotificationMember>>> notificationBindings;
		/// <summary>
		/// Maps each pending message to the recipients not yet sent it. A count of zero means no
		/// worker is running, so the next notification starts one. Lock this object to read or
		/// change it or mailHeap.
		/// </summary>
		static Dictionary<MailData, Queue<NotificationMember>> mailQueue;
		/// <summary>
		/// FIFO of messages that arrived while a worker was busy. The worker takes the next one
		/// when it finishes its current message.
		/// </summary>
		static Queue<MailData> mailHeap;
		/// <summary>
		/// Bit flags chosen in configuration. Each event handler tests its own flag before calling
		/// LogEvent.
		/// </summary>
		static EventTypes eventType;
		static SmtpClient smtpClient;
		static bool notificationsEnabled;
		static int maxNumberOfEvents;
		static int deletedNumberOfEvents;
		internal static ResourceStore resourceStore;
		internal static string languagePackJSFormat;

		#region Properties

		public static Version Version { get; private set; }
		public static string Name { get; private set; }
		public static string Copyright { get; private set; }
		public static string CompanyUrl { get; private set; }

		public static LanguageManager LanguageManager { get; private set; }
		public static Language DefaultLanguage { get; private set; }
		public static AuthenticationManager AuthenticationManager { get; private set; }
		public static DataManager DataManager { get; private set; }
		public static Dictionary<string, string> Configuration { get; private set; }

		public static System.Globalization.CultureInfo DefaultCulture
		{
			get { return defaultCulture; }
			// Changing the culture also swaps DefaultLanguage, which supplies mail subjects, mail
			// bodies and the guest user name.
			set { defaultCulture = value; DefaultLanguage = LanguageManager.GetLanguage(defaultCulture.Name); }
		}

		public static int MaximumUsers { get; private set; }
		public static License License { get; private set; }
		public static LicenseMode LicenseMode { get; private set; }
		public static string LicenseTypeName { get; private set; }
		static System.Globalization.CultureInfo defaultCulture;

		static SortedDictionary<string, string> availableCultures;
		/// <summary>
		/// Built once on first read. For each loaded language it holds every specific culture with
		/// that two-letter language code, keyed by native name with the LCID as a string. A second
		/// culture with the same native name gets its culture name appended in parentheses to keep
		/// the key unique.
		/// </summary>
		public static SortedDictionary<string, string> AvailableCultures
		{
			get
			{
				if (availableCultures == null)
				{
					availableCultures = new SortedDictionary<string, string>();
					System.Globalization.CultureInfo[] allCultures =
						System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.SpecificCultures);
					foreach (string name in LanguageManager.LanguageNames)
					{
						foreach (System.Globalization.CultureInfo culture in allCultures)
						{
							if (culture.TwoLetterISOLanguageName != name)
								continue;

							string nativeName = culture.NativeName;
							if (availableCultures.ContainsKey(nativeName))
								nativeName += " (" + culture.Name + ")";

							availableCultures.Add(nativeName, culture.LCID.ToString());
						}
					}
				}
				return availableCultures;
			}
		}

		static SortedDictionary<string, string> availableLanguages;
		/// <summary>
		/// Built once on first read. It maps the native name of each loaded language to the
		/// language name itself. Names that GetCultureInfo cannot resolve are dropped by the empty
		/// catch.
		/// </summary>
		public static SortedDictionary<string, string> AvailableLanguages
		{
			get
			{
				if (availableLanguages == null)
				{
					availableLanguages = new SortedDictionary<string, string>();
					foreach (string name in LanguageManager.LanguageNames)
					{
						try
						{
							var culture = System.Globalization.CultureInfo.GetCultureInfo(name);
							string nativeName = culture.NativeName;
							if (availableLanguages.ContainsKey(nativeName))
								nativeName += " (" + culture.Name + ")";

							availableLanguages.Add(nativeName, name);
						}
						catch
						{
							//Culture Info not found
						}
					}
				}
				return availableLanguages;
			}
		}

		public static string ResourceUrl { get; private set; }
		public static string ActionUrl { get; private set; }
		public static string FileUltimateResourceUrl { get; private set; }

		#endregion

		#region Methods

		/// <summary>
		/// Runs on first use of the class and needs HttpContext.Current, because
		/// ApplyAppPathModifier reads the current response. The order matters. The resource store
		/// must exist before InitializeLanguageManager reads its assembly and namespace.
		/// LanguageManager and DataManager must exist before LoadConfiguration, which LoadLicense
		/// needs. RegisterResources comes last because it walks the language names.
		/// </summary>
		static ApplicationManager()
		{
			var assembly = Assembly.GetExecutingAssembly();
			Version = assembly.GetName().Version;
			foreach (object info in assembly.GetCustomAttributes(false))
			{
				var assemblyProduct = info as AssemblyProductAttribute;
				if (assemblyProduct != null)
					Name = ((AssemblyProductAttribute) info).Product;
				else
				{
					var assemblyCopyright = info as AssemblyCopyrightAttribute;
					if (assemblyCopyright != null)
						Copyright = ((AssemblyCopyrightAttribute) info).Copyright;
					else
					{
						var assemblyCompanyUrl = info as AssemblyCompanyUrlAttribute;
						if (assemblyCompanyUrl != null)
							CompanyUrl = ((AssemblyCompanyUrlAttribute) info).CompanyUrl;
					}
				}
			}

			var thisType = typeof(ApplicationManager);
			var bin = VirtualPathUtility.AppendTrailingSlash(HttpRuntime.AppDomainAppVirtualPath.ToLowerInvariant());
			// The integrated pipeline is served through the .axd handler and classic mode through
			// .ashx. ApplyAppPathModifier can insert a cookieless session segment, and the
			// trailing slash lets action names be appended directly.
			string actionHandler = HttpRuntime.UsingIntegratedPipeline ? "action.axd" : "action.ashx";
			ActionUrl = VirtualPathUtility.Combine(bin, actionHandler);
			ActionUrl = HttpContext.Current.Response.ApplyAppPathModifier(ActionUrl);
			ActionUrl = VirtualPathUtility.AppendTrailingSlash(ActionUrl);

			//Provides access of embedded resources on ResourceHandler via ResourceStore.
			GleamTech.Web.UI.FileManager.securelySealed = true;
			resourceStore = new ResourceStore(RESOURCE_STORE_KEY,
				thisType.Assembly, thisType.Namespace, "Product.Private.key");

			InitializeLanguageManager();

			AuthenticationManager = new AuthenticationManager();

			DataManager = new DataManager(
				System.Web.Configuration.WebConfigurationManager.AppSettings["FileVistaPath"],
				System.Web.Configuration.WebConfigurationManager.AppSettings["FileVistaMasterPassword"]);
			LoadConfiguration();
			LoadLicense();

			ApplicationManager.RegisterResources();
		}

		/// <summary>
		/// Replaces the cached Configuration and every value derived from it: default culture and
		/// language, event flags, log limits, the notification flag, the bindings and the SMTP
		/// client. Each int.Parse throws if its key is missing a number.
		/// </summary>
		public static void LoadConfiguration()
		{
			Configuration = DataManager.GetConfiguration();
			defaultCulture = new System.Globalization.CultureInfo(int.Parse(Configuration["defaultCulture"]));
			DefaultLanguage = LanguageManager.GetLanguage(defaultCulture.Name);
			eventType = (EventTypes)int.Parse(Configuration["eventType"]);
			maxNumberOfEvents = int.Parse(Configuration["maxNumberOfEvents"]);
			deletedNumberOfEvents = int.Parse(Configuration["deletedNumberOfEvents"]);
			// The flag is true unless the key named "notificationsDisabled" holds "1". Every
			// notification path tests this field.
			notificationsEnabled = Configuration["notificationsDisabled"] != "1";

			// A stored version of exactly 4.5 is overwritten with the running assembly version.
			// Other stored versions are left as they are.
			var version = new Version(Configuration["version"]);
			if (version.Major == 4 && version.Minor == 5)
			{
				var configuration = new Dictionary<string, string>();
				configuration.Add("version", Version.ToString());
				DataManager.UpdateConfiguration(configuration);
			}

			// These three run after notificationsEnabled and the event flags are set, because
			// LoadLogSize and LoadNotificationBindings read them.
			LoadLogSize();
			LoadNotificationBindings();
			LoadSmtpSettings();
		}

		public static void LoadLogSize()
		{
			// No count is taken when logging is disabled, so rowNumber keeps its previous value.
			if (eventType > EventTypes.Disabled)
				rowNumber = DataManager.GetNumberOfEvents();
		}

		public static void LoadNotificationBindings()
		{
			if (!notificationsEnabled)
				return;

			// The mail queues are created once and kept across reloads, so messages already
			// pending still go out after settings change.
			notificationBindings = DataManager.GetNotificationBindings();

			if (mailQueue == null)
			{
				mailQueue = new Dictionary<MailData, Queue<NotificationMember>>();
				mailHeap = new Queue<MailData>();
			}
		}

		public static void LoadSmtpSettings()
		{
			// A new SmtpClient takes its delivery method from application configuration. Host,
			// port and credentials from the database apply only when it uses network delivery.
			smtpClient = new SmtpClient();
			if (smtpClient.DeliveryMethod == SmtpDeliveryMethod.Network)
			{
				try
				{
					smtpClient.Host = Configuration["smtpHost"];
					smtpClient.Port = int.Parse(Configuration["smtpPort"]);
					// Mode "0" sends no credentials, "1" uses the process's Windows credentials
					// and "2" uses the stored user name and password. Any other value leaves the
					// client's credentials unchanged.
					switch (Configuration["smtpAuthenticationMode"])
					{
						case "0": //Anonymous
							smtpClient.UseDefaultCredentials = false;
							smtpClient.Credentials = null;
							break;
						case "1": //Windows
							smtpClient.UseDefaultCredentials = true;
							break;
						case "2": //Basic
							smtpClient.UseDefaultCredentials = false;
							smtpClient.Credentials = new NetworkCredential(Configuration["smtpUserName"], Configuration["smtpPassword"]);
							break;
					}
					smtpClient.EnableSsl = Configuration["smtpEnableSSL"] == "1";
				}
				catch (Exception ex)
				{
					// A bad port number or similar error is logged rather than thrown, so the
					// application still starts with a partly configured client.
					LogException(HttpContext.Current, new ApplicationException("Invalid mail server settings.", ex));
				}
			}
		}

		/// <summary>
		/// Sets LicenseMode, LicenseTypeName and MaximumUsers from the serialKey and licenseHash
		/// settings, then throws if more users are registered than the license allows. For a
		/// purchased license, Level indexes both arrays. Level 2, for example, gives "Premium
		/// Business License" with 25 users.
		/// </summary>
		public static void LoadLicense()
		{
			int[] maxCount = { 5, 15, 25, 50, 100, int.MaxValue, int.MaxValue };
			string[] licenseText = 
				{ 
					"Small Business License", "Standard Business License", "Premium Business License",
					"Advanced Business License", "Enterprise / Vertical License", "Enterprise Unlimited License",
					"Site License (Unlimited Domains)"
				};
			string serialKey = Configuration["serialKey"];
			string licenseHash = Configuration["licenseHash"];

			if (String.Compare(serialKey, "purchased", StringComparison.OrdinalIgnoreCase) == 0)
				LicenseMode = LicenseMode.Purchased;
			else if (String.Compare(serialKey, "trial", StringComparison.OrdinalIgnoreCase) == 0)
				LicenseMode = LicenseMode.Trial;
			else if (String.Compare(serialKey, "free", StringComparison.OrdinalIgnoreCase) == 0)
				LicenseMode = LicenseMode.Free;
			else
			{
				// An unrecognised key stops here, leaving the user limit and type name as they
				// were and skipping the user-count check.
				LicenseMode = LicenseMode.NotSet;
				return;
			}

			switch (LicenseMode)
			{
				case LicenseMode.Purchased:
					try
					{
						License = new License(licenseHash, "4.0.0.0");

					}
					catch
					{
						// Any failure while parsing the hash becomes one generic error, and the
						// inner exception is not kept.
						throw new ApplicationException("Invalid license key.");
					}

					if(License.ProductID != 1)
						throw new ApplicationException(String.Format("Product license does not match {0}", Name));

					// A license issued for an older major version is rejected. Newer or equal
					// versions pass.
					if(License.ProductVersion < Version.Major)
						throw new ApplicationException(
							String.Format("Product license version {0} does not support current version {1}",
							License.ProductVersion, Version.Major));

					LicenseTypeName = licenseText[License.Level];
					MaximumUsers = maxCount[License.Level];
				break;

				case LicenseMode.Trial:
					License = null;
					LicenseTypeName = "Trial License";
					MaximumUsers = 5;
				break;

				case LicenseMode.Free:
					License = null;

					LicenseTypeName = "Free Lite License";
					MaximumUsers = 1;
				break;
			}

			//Check number of users
			int numberOfUsers = ApplicationManager.DataManager.GetNumberOfUsers();
			// The check is strictly greater. A trial with exactly 5 users passes, and a sixth user
			// makes startup throw.
			if (numberOfUsers > MaximumUsers)
				throw new ApplicationException(
					String.Format("Registered number of users ({0}) exceeded the {2} maximum {1} users", numberOfUsers, MaximumUsers,
					LicenseTypeName));
		}

		private static void InitializeLanguageManager()
		{
			// Links to the file manager component's language manager. It then adds two sources:
			// packs embedded in this assembly under the "Language.Data." resource prefix, and
			// packs read from disk under the resource override folder for this store's key.
			LanguageManager = new LanguageManager("FileVistaLanguagePackInvariant");
			LanguageManager.Link(GleamTech.Web.UI.FileManager.languageManager);
			LanguageManager.AddLanguages(
				resourceStore.SourceAssembly,
				resourceStore.SourceNamespace,
				"Language.Data.",
				name => GleamTech.Web.ResourceHandler.GetAssemblyResourceStream(resourceStore, name),
				name => GleamTech.Web.ResourceHandler.GetAssemblyResourceLastModifiedTimeUtc(resourceStore, name)
			);
			LanguageManager.AddLanguages(Path.Combine(
					GleamTech.Web.ResourceHandler.ResourceOverrideBasePath,
					resourceStore.Key + @"\Language\Data"
				),
				GleamTech.Web.ResourceHandler.GetDiskResourceStream,
				GleamTech.Web.ResourceHandler.GetDiskResourceLastModifiedTimeUtc
			);
		}

		/// <summary>
		/// Registers the resource store, then records the base URLs for this store and the file
		/// manager's store. For each language it registers a JavaScript resource whose content and
		/// modification time are produced on request by the language manager.
		/// </summary>
		private static void RegisterResources()
		{
			GleamTech.Web.ResourceHandler.RegisterResourceStore(resourceStore);
			ResourceUrl = GleamTech.Web.ResourceHandler.GetResourceUrl(ApplicationManager.resourceStore.Key, string.Empty);
			FileUltimateResourceUrl = GleamTech.Web.ResourceHandler.GetResourceUrl(GleamTech.Web.UI.FileManager.resourceStore.Key, string.Empty);

			languagePackJSFormat = ApplicationManager.ConvertResourcePath("Language/Language.{0}.js");
			foreach (string language in LanguageManager.LanguageNames)
			{
				// A separate local per iteration gives each pair of lambdas its own language name
				// instead of one shared loop variable.
				string languageCopy = language; //make delegate 
				var compositeResource = new CompositeResource(
					string.Format(languagePackJSFormat, languageCopy), null);
				compositeResource.AddResource(
					() => LanguageManager.GetCompositeLanguageJS(languageCopy, Web.ResourceStore.FormatNewLineStringJS),
					() => LanguageManager.GetCompositeLanguageJSLastModifiedTimeUtc(languageCopy)
				);
				GleamTech.Web.ResourceHandler.RegisterCompositeResource(compositeResource);

			}
		}

		/// <summary>
		/// Prefixes a path with the store key and a slash. "Language/Language.{0}.js" becomes
		/// "FileVistaResourceStore/Language/Language.{0}.js".
		/// </summary>
		internal static string ConvertResourcePath(string path)
		{
			return VirtualPathUtility.AppendTrailingSlash(resourceStore.Key) + path;
		}

		/// <summary>
		/// Inserts one event. Before that, if the cached count has passed maxNumberOfEvents, it
		/// asks the data layer to delete the number of old events given by deletedNumberOfEvents
		/// and recounts. With a limit of 1000, the trim happens on the insert made when the count
		/// reads 1001.
		/// </summary>
		public static void LogEvent(EventTypes eventType, string user, string description)
		{
			if (rowNumber > maxNumberOfEvents)
			{
				DataManager.DeleteOldEvents(deletedNumberOfEvents);
				rowNumber = DataManager.GetNumberOfEvents();
			}

			DataManager.InsertEvent(eventType, user, description);
			rowNumber++;
		}

		/// <summary>
		/// Completion callback for the asynchronous mail worker. EndInvoke finishes the delegate
		/// call that BeginInvoke started.
		/// </summary>
		static void EndWorker(IAsyncResult asyncResult)
		{
			var worker = (MailSenderMethod)asyncResult.AsyncState;
			worker.EndInvoke(asyncResult);
		}

		/// <summary>
		/// Finds the members subscribed to the folder, keeps those who want this notification type
		/// and are not the acting user, builds one message with a shared body template, and hands
		/// it to the mail worker. Nothing is sent when the root folder has no bindings or when no
		/// recipient remains.
		/// </summary>
		public static void SendNotification(Notifications notificationType, int currentUserID, string currentUserName,
			string description, int rootFolderID, string subfolder)
		{
			Dictionary<string, Dictionary<int, NotificationMember>> folderBindings;
			if (notificationBindings.TryGetValue(rootFolderID, out folderBindings))
			{
				Dictionary<int, NotificationMember> members;
				// Without an exact binding for the subfolder, any bound folder that is an ancestor
				// applies. A later match in enumeration order overwrites an earlier one. The entry
				// for the empty path, the root itself, is used when no ancestor matches.
				if (!folderBindings.TryGetValue(subfolder, out members))
				{
					//Check Recursively
					foreach (string key in folderBindings.Keys)
					{
						if (subfolder.StartsWith(key + "/", StringComparison.CurrentCultureIgnoreCase))
							members = folderBindings[key];
					}
					if (members == null)
						members = folderBindings[string.Empty];
				}

				//Find Recipients
				if(members.Count > 0)
				{
					var recipients = new Queue<NotificationMember>();
					foreach (var memberPair in members)
					{
						int userID = memberPair.Key;
						var member = memberPair.Value;
						// A member is kept only if every bit of notificationType is set in their
						// subscription. Users never receive mail about their own actions.
						if (userID == currentUserID ||
							((member.Notifications & notificationType) != notificationType))
							continue;

						recipients.Enqueue(member);
					}

					if (recipients.Count > 0)
					{
						var mailData = new MailData();
						mailData.message = new MailMessage();

						//Set Subject
						int messageType = 622 + (int)Math.Log((int)notificationType, 2);
						string messageText = messageType.ToString();
						DateTime now = DateTime.Now;
						string senderAddress = Configuration["smtpSenderAddress"];
						mailData.message.From = new MailAddress(senderAddress);
						mailData.message.Subject = DefaultLanguage.GetString("mail_subject",
							Name, DefaultLanguage.GetString(messageText));

						//Set Body
						mailData.body = DefaultLanguage.GetString("mail_body");
						mailData.body = mailData.body + "\r\n\r\n" + DefaultLanguage.GetString("mail_details") + "\r\n";
						mailData.body = mailData.body + DefaultLanguage.GetString("message") + ":\t" + DefaultLanguage.GetString(messageText) + "\r\n";
						// Braces in the user name and description are doubled because
						// ProcessMailQueue passes the whole body through string.Format. Literal
						// braces survive, and only placeholders in the language strings receive
						// the recipient name.
						mailData.body = mailData.body + DefaultLanguage.GetString("user") + ":\t" + (currentUserName == null ? null : currentUserName.Replace("{", "{{").Replace("}", "}}"));
						// User ID 0 is the guest from OnDirectLink. Only other users get the
						// request's host address added after their name.
						if (currentUserID == 0)
							mailData.body += "\r\n";
						else
							mailData.body = mailData.body + " (" + HttpContext.Current.Request.UserHostAddress + ")\r\n";
						mailData.body = mailData.body + DefaultLanguage.GetString("date") + ":\t" + now.ToString("yyyy-MM-dd") + "\r\n";
						mailData.body = mailData.body + DefaultLanguage.GetString("time") + ":\t" + now.ToString("HH:mm:ss") + "\r\n";
						mailData.body = mailData.body + "\r\n" + DefaultLanguage.GetString("description") + "\r\n";
						mailData.body += description == null ? null : description.Replace("{", "{{").Replace("}", "}}");

						//Mail Queue
						lock (mailQueue)
						{
							// The check and the insert happen under the same lock the worker uses
							// when it finishes. Exactly one worker runs at a time, and a message
							// is never parked after the worker has decided to stop.
							if (mailQueue.Count == 0)
							{
								mailQueue.Add(mailData, recipients);
								var worker = new MailSenderMethod(ProcessMailQueue);
								worker.BeginInvoke(mailData, recipients,
									new AsyncCallback(EndWorker), worker);
								return;
							}

							// A worker is already running, so this message waits in FIFO order.
							// Its recipients are stored under the message as key for the worker to
							// find.
							mailHeap.Enqueue(mailData);
							mailQueue.Add(mailData, recipients);
						}
					}
				}
			}
		}

		#region Cross-thread operations

		/// <summary>
		/// One outgoing notification. The MailMessage is reused for each recipient, and body is a
		/// format template filled with each recipient's name.
		/// </summary>
		private class MailData
		{
			public MailMessage message;
			public string body;
		}

		private delegate void MailSenderMethod(MailData mailData, Queue<NotificationMember> recipientsQueue);

		/// <summary>
		/// Runs on the background worker. Each call sends the message to one recipient, then either
		/// continues with the same message or moves to the next parked one. It calls itself until
		/// no recipients are left anywhere.
		/// </summary>
		private static void ProcessMailQueue(MailData mailData, Queue<NotificationMember> recipientsQueue)
		{
			var recipient = recipientsQueue.Dequeue();
			string name = recipient.Email;
			// The full name is used as display name when present, otherwise the account name.
			string displayName = string.IsNullOrEmpty(recipient.FullName) ? recipient.Name : recipient.FullName;
			// A bad address or failed send is swallowed so the remaining recipients and parked
			// messages still get processed.
			try
			{
				var address = new MailAddress(name, displayName);

				// The recipient list is cleared before each send, so every recipient gets an
				// individual mail addressed only to them.
				mailData.message.To.Clear();
				mailData.message.To.Add(address);
				mailData.message.Body = string.Format(mailData.body, recipient.Name);

				smtpClient.Send(mailData.message);
			}
			catch
			{
				
			}

			// With the last recipient done, the message is removed from mailQueue and disposed
			// under the lock. If nothing is parked, mailQueue is now empty and the next
			// SendNotification starts a new worker.
			if (recipientsQueue.Count == 0)
			{
				lock (mailQueue)
				{
					mailQueue.Remove(mailData);
					mailData.message.Dispose();

					//Next
					if (mailHeap.Count > 0)
					{
						mailData = mailHeap.Dequeue();
						// When mailHeap is empty, recipientsQueue is still the drained queue and
						// the recursion check below ends the worker.
						mailQueue.TryGetValue(mailData, out recipientsQueue);
					}
				}
			}

			//Recursive
			if (recipientsQueue != null && recipientsQueue.Count > 0)
				ProcessMailQueue(mailData, recipientsQueue);
		}

		#endregion

		#endregion

		#region Events

		internal static void OnBrowse(object sender, FileManagerTraversedEventArgs e)
		{
		}

		internal static void OnList(object sender, FileManagerListedEventArgs e)
		{
			// Refreshes of an already listed folder are neither logged nor notified.
			if (e.IsRefresh) return;

			// Casts the request principal to the application's User type for name and ID, so these
			// handlers expect an authenticated request.
			var authManager = (User)HttpContext.Current.User;
			string actionPath = "path: " + FolderInformation.CombinePath(e.RootFolder.Name, e.Path) + "\r\n";

			if ((eventType & EventTypes.Browse) == EventTypes.Browse)
				ApplicationManager.LogEvent(EventTypes.Browse, authManager.Name, actionPath);

			if (notificationsEnabled)
				ApplicationManager.SendNotification(Notifications.Browse, authManager.ID,
					authManager.Name, actionPath, e.RootFolder.ID, e.Path);
		}

		internal static void OnFailed(object sender, FileManagerFailedEventArgs e)
		{
			var authManager = (User)HttpContext.Current.User;
			string actionPath = "failedAction: " + e.FailedAction + "\r\n";
			actionPath += "path: ";

			bool hasPath = false;
			try
			{
				// The failed action's parameters are read dynamically. If RootFolder or Path is
				// missing, the binder throws, the path line is left blank, and hasPath stays
				// false, which suppresses the notification below.
				dynamic actionParameters = e.FailedActionParameters;
				hasPath = actionParameters.RootFolder != null && actionParameters.Path != null;
				actionPath += FolderInformation.CombinePath(actionParameters.RootFolder.Name, actionParameters.Path);
			}
			catch
			{
				actionPath += "\r\n";
			}
			actionPath += "\r\n";

			//Basic failedActionParameters information
			actionPath += "failedActionParameters:\r\n";
			// The same parameters are listed as a dictionary, one tab-indented "key: value" line
			// each. Null is written as "null" in quotes, and string arrays are joined with commas.
			foreach (var actionParameter in (IDictionary<string, object>)e.FailedActionParameters)
			{
				actionPath += "\t" + actionParameter.Key + ": ";
				if (actionParameter.Value == null)
					actionPath += "\"null\"";
				else if (actionParameter.Value is string[] valueStringArray)

					actionPath += string.Join(",", valueStringArray);
				else
					actionPath += actionParameter.Value;

				actionPath += "\r\n";
			}

			string actionErrorMessage = actionPath + "failedActionException: " + e.Exception + "\r\n";

			if ((eventType & EventTypes.Failure) == EventTypes.Failure)
				ApplicationManager.LogEvent(EventTypes.Failure, authManager.Name, actionErrorMessage);

			// Failures without a folder path are logged but never notified, because recipients are
			// found by folder.
			if (notificationsEnabled && hasPath)
				ApplicationManager.SendNotification(Notifications.Failure, authManager.ID,
					authManager.Name, actionErrorMessage, e.FailedActionParameters.RootFolder.ID, e.FailedActionParameters.Path);
		}

		internal static void OnCreate(object sender, FileManagerCreatedEventArgs e)
		{
			var authManager = (User)HttpContext.Current.User;
			string actionPath = "path: " + FolderInformation.CombinePath(e.RootFolder.Name, e.Path) + "\r\n";
			actionPath += "itemName: " + e.ItemName + "\r\n";

			if ((eventType & EventTypes.Create) == EventTypes.Create)
				ApplicationManager.LogEvent(EventTypes.Create, authManager.Name, actionPath);

			if (notificationsEnabled)
				ApplicationManager.SendNotification(Notifications.Create, authManager.ID,
					authManager.Name, actionPath, e.RootFolder.ID, e.Path);
		}

		internal static void OnDelete(object sender, FileManagerDeletedEventArgs e)
		{
			var authManager = (User)HttpContext.Current.User;
			string actionPath = "path: " + FolderInformation.CombinePath(e.RootFolder.Name, e.Path) + "\r\n";
			actionPath += "deletedItems\r\n";
			foreach (var item in e.ItemNames)
				actionPath += "\t" + item + "\r\n";

			if ((eventType & EventTypes.Delete) == EventTypes.Delete)
				ApplicationManager.LogEvent(EventTypes.Delete, authManager.Name, actionPath);

			if (notificationsEnabled)
				ApplicationManager.SendNotification(Notifications.Delete, authManager.ID,
					authManager.Name, actionPath, e.RootFolder.ID, e.Path);
		}

		internal static void OnRename(object sender, FileManagerRenamedEventArgs e)
		{
			var authManager = (User)HttpContext.Current.User;
			string actionPath = "path: " + FolderInformation.CombinePath(e.RootFolder.Name, e.Path) + "\r\n";
			actionPath += "oldItemName: " + e.ItemName + "\r\n";
			actionPath += "newItemName: " + e.ItemNewName + "\r\n";

			if ((eventType & EventTypes.Rename) == EventTypes.Rename)
				ApplicationManager.LogEvent(EventTypes.Rename, authManager.Name, actionPath);

			if (notificationsEnabled)
				ApplicationManager.SendNotification(Notifications.Rename, authManager.ID,
					authManager.Name, actionPath, e.RootFolder.ID, e.Path);
		}

		internal static void OnCopy(object sender, FileManagerCopiedEventArgs e)
		{
			var authManager = (User)HttpContext.Current.User;
			// The path line shows the target folder and the ">>" line shows the source. The
			// notification goes to members of the source folder.
			string actionPath = "path: " + FolderInformation.CombinePath(e.TargetRootFolder.Name, e.TargetPath) + "\r\n";
			actionPath += ">>" + FolderInformation.CombinePath(e.RootFolder.Name, e.Path) + "\r\n";
			actionPath += "itemNames\r\n";
			foreach (var item in e.ItemNames)
				actionPath += "\t" + item + "\r\n";

			actionPath += "targetItemNames\r\n";
			foreach (var item in e.TargetItemNames)
				actionPath += "\t" + item + "\r\n";

			if ((eventType & EventTypes.Copy) == EventTypes.Copy)
				ApplicationManager.LogEvent(EventTypes.Copy, authManager.Name, actionPath);

			if (notificationsEnabled)
				ApplicationManager.SendNotification(Notifications.Copy, authManager.ID,
					authManager.Name, actionPath, e.RootFolder.ID, e.Path);
		}

		internal static void OnMove(object sender, FileManagerMovedEventArgs e)
		{
			var authManager = (User)HttpContext.Current.User;
			// Same layout as OnCopy, minus the target item names. Notifications are routed by the
			// source folder.
			string actionPath = "path: " + FolderInformation.CombinePath(e.TargetRootFolder.Name, e.TargetPath) + "\r\n";
			actionPath += ">>" + FolderInformation.CombinePath(e.RootFolder.Name, e.Path) + "\r\n";
			actionPath += "itemNames\r\n";
			foreach (var item in e.ItemNames)
				actionPath += "\t" + item + "\r\n";

			if ((eventType & EventTypes.Move) == EventTypes.Move)
				ApplicationManager.LogEvent(EventTypes.Move, authManager.Name, actionPath);

			if (notificationsEnabled)
				ApplicationManager.SendNotification(Notifications.Move, authManager.ID,
					authManager.Name, actionPath, e.RootFolder.ID, e.Path);
		}

		internal static void OnCompress(object sender, FileManagerCompressedEventArgs e)
		{
			var authManager = (User)HttpContext.Current.User;
			string actionPath = "path: " + FolderInformation.CombinePath(e.RootFolder.Name, e.Path) + "\r\n";
			actionPath += "zipFileName: " + e.ZipFileName + "\r\n";
			actionPath += "itemNames\r\n";
			foreach (var item in e.ItemNames)
				actionPath += "\t" + item + "\r\n";

			if ((eventType & EventTypes.Compress) == EventTypes.Compress)
				ApplicationManager.LogEvent(EventTypes.Compress, authManager.Name, actionPath);

			if (notificationsEnabled)
				ApplicationManager.SendNotification(Notifications.Compress, authManager.ID,
					authManager.Name, actionPath, e.RootFolder.ID, e.Path);
		}

		internal static void OnExtract(object sender, FileManagerExtractedEventArgs e)
		{
			var authManager = (User)HttpContext.Current.User;
			string actionPath = "path: " + FolderInformation.CombinePath(e.RootFolder.Name, e.Path) + "\r\n";
			actionPath += "zipFileName: " + e.ZipFileName + "\r\n";
			actionPath += "toSubfolder: " + e.ToSubfolder + "\r\n";

			if ((eventType & EventTypes.Extract) == EventTypes.Extract)
				ApplicationManager.LogEvent(EventTypes.Extract, authManager.Name, actionPath);

			if (notificationsEnabled)
				ApplicationManager.SendNotification(Notifications.Extract, authManager.ID,
					authManager.Name, actionPath, e.RootFolder.ID, e.Path);
		}

		internal static void OnUpload(object sender, FileManagerUploadedEventArgs e)
		{
			// An upload queue fires this handler per file. Only the event for the completed queue
			// is logged, listing every file with its size and the total.
			if (!e.UploadQueue.IsCompleted) return;

			var authManager = (User)HttpContext.Current.User;
			string actionPath = "path: " + FolderInformation.CombinePath(e.RootFolder.Name, e.Path) + "\r\n";
			actionPath += "uploadMethod = " + e.UploadInfo.UploadMethod + "\r\n";
			actionPath += "Uploaded Files\r\n";
			long totalFileSize = 0;
			foreach (var item in e.UploadQueue.UploadInfos)
			{
				actionPath += "\t" + item.FileName;
				actionPath += "   (" + FileInformation.FormatSize(item.FileSize) + ")\r\n";
				totalFileSize += item.FileSize;
			}
			actionPath += "Total File Size: " + FileInformation.FormatSize(totalFileSize) + "\r\n";

			if ((eventType & EventTypes.Upload) == EventTypes.Upload)
				ApplicationManager.LogEvent(EventTypes.Upload, authManager.Name, actionPath);

			if (notificationsEnabled)
				ApplicationManager.SendNotification(Notifications.Upload, authManager.ID,
					authManager.Name, actionPath, e.RootFolder.ID, e.Path);
		}

		internal static void OnDownload(object sender, FileManagerDownloadedEventArgs e)
		{
			var authManager = (User)HttpContext.Current.User;
			string actionPath = "path: " + FolderInformation.CombinePath(e.RootFolder.Name, e.Path) + "\r\n";
			actionPath += "downloadFileName: " + e.DownloadFileName + "\r\n";
			actionPath += "openInBrowser = " + e.OpenInBrowser + "\r\n";
			actionPath += "itemNames:\r\n";
			foreach (var item in e.ItemNames)
				actionPath += "\t" + item + "\r\n";
			if ((eventType & EventTypes.Download) == EventTypes.Download)
				ApplicationManager.LogEvent(EventTypes.Download, authManager.Name, actionPath);

			if (notificationsEnabled)
				ApplicationManager.SendNotification(Notifications.Download, authManager.ID,
					authManager.Name, actionPath, e.RootFolder.ID, e.Path);
		}

		/// <summary>
		/// Also handles unauthenticated visitors. The guest gets a localized name and user ID 0,
		/// which SendNotification treats as having no host address to report.
		/// </summary>
		internal static void OnDirectLink(HttpContext context, DirectLink directLink)
		{
			//Viewed as guest if not authenticated
			var authManager = HttpContext.Current.User as User;
			string name = authManager != null ? authManager.Name : DefaultLanguage.GetString("direct_link_guest_user_name");
			int userID = authManager != null ? authManager.ID : 0;
			string actionPath = "path: " + FolderInformation.CombinePath(directLink.RootFolderName, directLink.Subfolder) + "\r\n";
			actionPath += (directLink.IsFolder ? "Folder: " : "File: ") + directLink.Name + "\r\n";
			actionPath += "URL: " + context.Request.Url.AbsoluteUri + "\r\n";
			actionPath += "User Host Address: " + context.Request.UserHostAddress + "\r\n";
			string actionDetail = actionPath;
			actionDetail += "User Agent: " + context.Request.Browser.Browser + ' ' + context.Request.Browser.Version + "\r\n";

			if ((eventType & EventTypes.DirectLink) == EventTypes.DirectLink)
				ApplicationManager.LogEvent(EventTypes.DirectLink, name, actionDetail);

			// Only files opened through a direct link produce a notification, sent as a Download
			// type. Folder links are logged only.
			if (directLink.IsFolder == false)
				if (notificationsEnabled)
					ApplicationManager.SendNotification(Notifications.Download, userID,
						name, actionDetail, directLink.RootFolderID, directLink.Subfolder);
		}

		/// <summary>
		/// Logs the client's address and browser when login events are enabled. No notification is
		/// sent.
		/// </summary>
		internal static void OnLoginSucceeded(HttpContext context)
		{
			var authManager = (User)HttpContext.Current.User;
			if ((eventType & EventTypes.Login) == EventTypes.Login)
			{
				string actionDetail = "User Host Address: " + context.Request.UserHostAddress + "\r\n";
				actionDetail += "User Agent: " + context.Request.Browser.Browser + ' ' + context.Request.Browser.Version + "\r\n";
				ApplicationManager.LogEvent(EventTypes.Login, authManager.Name, actionDetail);
			}
		}

		internal static void OnLoginOut(HttpContext context)
		{
			var authManager = (User)HttpContext.Current.User;
			if ((eventType & EventTypes.Logout) == EventTypes.Logout)
			{
				// The duration uses only the Hours, Minutes and Seconds components, without
				// padding. One hour, five minutes and three seconds is written "1:5:3", and whole
				// days are dropped.
				var loginDuration = DateTime.Now - authManager.LoginTime;
				string actionDetail = "Login Duration: " + string.Format("{0}:{1}:{2}",
					loginDuration.Hours, loginDuration.Minutes, loginDuration.Seconds) + "\r\n";
				ApplicationManager.LogEvent(EventTypes.Logout, authManager.Name, actionDetail);
			}
		}

		/// <summary>
		/// Logs an unhandled exception with the request URL, client address and browser. It writes
		/// as a Failure event whatever the configured event flags, and uses the guest name when no
		/// User is attached to the request.
		/// </summary>
		internal static void LogException(HttpContext context, Exception e)
		{
			//Viewed as guest if not authenticated
			var authManager = HttpContext.Current.User as User;
			string name = authManager ==null ? DefaultLanguage.GetString("direct_link_guest_user_name") : authManager.Name;

			string actionDetail = "unhandledException\r\n";
			actionDetail += "\t" + e + "\r\n\r\n";
			actionDetail += "requestInformation\r\n";
			actionDetail += "URL: " + context.Request.Url.AbsoluteUri + "\r\n";
			actionDetail += "User Host Address: " + context.Request.UserHostAddress + "\r\n";
			actionDetail += "User Agent: " + context.Request.Browser.Browser + ' ' + context.Request.Browser.Version + "\r\n";
			ApplicationManager.LogEvent(EventTypes.Failure, name, actionDetail);
			//Notifications are not bounded to exceptions... Since, our system is based on file actions.
		}

		#endregion

		#region Manager Methods

		#region Resource Methods

		/// <summary>
		/// Builds an absolute URL for a path under the application root. The lower-cased
		/// application path is combined with relativePath, and the configured hostName supplies
		/// scheme and host in place of the current request URL when it is set. With application
		/// path "/FileVista" and relativePath "dl/x", the path part is "/filevista/dl/x".
		/// </summary>
		public static string GetExternalUrl(string relativePath)
		{
			var bin = VirtualPathUtility.AppendTrailingSlash(HttpRuntime.AppDomainAppVirtualPath.ToLowerInvariant());
			string fileVistaPath = VirtualPathUtility.Combine(bin, relativePath);

			Uri host = string.IsNullOrEmpty(Configuration["hostName"]) ?
				HttpContext.Current.Request.Url : new Uri(Configuration["hostName"]);

			return new Uri(host, fileVistaPath).ToString();
		}

		/// <summary>
		/// Produces a single empty "content" element whose attributes carry the result. error is
		/// always written as "1" or "0", and null message, command or parameter values are left
		/// out. It is written to memory, flushed and rewound, then parsed into an XmlDocument.
		/// </summary>
		public static XmlDocument CreateResultXml(bool error, string message, string command, string parameter)
		{
			var stream = new MemoryStream();
			var writer = new XmlTextWriter(stream, Encoding.UTF8);
			writer.Formatting = Formatting.Indented;

			writer.WriteStartDocument();
			writer.WriteStartElement("content");
			writer.WriteAttributeString("error", error ? "1" : "0");
			if (message != null) writer.WriteAttributeString("message", message);
			if (command != null) writer.WriteAttributeString("command", command);
			if (parameter != null) writer.WriteAttributeString("parameter", parameter);
			writer.WriteEndElement();
			writer.WriteEndDocument();
			writer.Flush();

			stream.Position = 0;
			var result = new XmlDocument();
			result.Load(stream);
			// The writer is closed only after Load has read the stream.
			writer.Close();

			return result;
		}

		/// <summary>
		/// Clears only the form's direct children. The match is by exact type, so subclasses of
		/// TextBox or CheckBox and controls nested in containers keep their values.
		/// </summary>
		public static void EmptyForm(HtmlForm form)
		{
			IEnumerator controlEnum = form.Controls.GetEnumerator();
			try
			{
				while (controlEnum.MoveNext())
				{
					Type type = ((System.Web.UI.Control)controlEnum.Current).GetType();
					if (type == typeof(System.Web.UI.WebControls.TextBox))
						((System.Web.UI.WebControls.TextBox)controlEnum.Current).Text = "";
					else if (type == typeof(System.Web.UI.WebControls.CheckBox))
						((System.Web.UI.WebControls.CheckBox)controlEnum.Current).Checked = false;
				}
			}
			finally
			{
				IDisposable disposable = controlEnum as IDisposable;
				if (disposable != null)
					disposable.Dispose();
			}
		}

		/// <summary>
		/// Turns text into a slug of lower-case letters, digits and single dashes. "Café &amp; Bar"
		/// loses its accent, keeps "&amp;" because no semicolon follows it, becomes "cafe---bar"
		/// after replacement, and ends as "cafe-bar".
		/// </summary>
		public static string CleanUpForUrl(string originalString)
		{
			string cleanString = ApplicationManager.RemoveAccents(originalString);
			// HTML entities such as "&amp;" are stripped before other characters are turned into
			// dashes.
			cleanString = Regex.Replace(cleanString, @"&.+?;", "");
			// Letters are lower-cased first, so only characters outside the allowed set become
			// dashes here. "AbC" becomes "abc".
			cleanString = Regex.Replace(cleanString.ToLowerInvariant(), @"[^0-9a-z-]", "-");
			// Runs of dashes, including any already in the input, collapse to one. Leading and
			// trailing dashes are then trimmed.
			cleanString = Regex.Replace(cleanString, @"(-)+", "-");
			cleanString = cleanString.Trim(new char[] { '-' });
			return cleanString.ToLowerInvariant();
		}

		/// <summary>
		/// Compatibility decomposition splits accented letters into a base letter and combining
		/// marks. The ASCII encoding with an empty replacement then drops every non-ASCII
		/// character, so "é" becomes "e". Characters without an ASCII base, such as most non-Latin
		/// scripts, disappear entirely.
		/// </summary>
		public static string RemoveAccents(string originalString)
		{
			string normalized = originalString.Normalize(NormalizationForm.FormKD);

			//ı => i
			normalized = normalized.Replace('\u0131', '\u0069');

			var encoding = Encoding.GetEncoding(Encoding.ASCII.CodePage,
				new EncoderReplacementFallback(string.Empty), new DecoderReplacementFallback(string.Empty));
			byte[] bytes = encoding.GetBytes(normalized);
			return Encoding.ASCII.GetString(bytes);
		}

		#endregion

		#endregion

	}
}
