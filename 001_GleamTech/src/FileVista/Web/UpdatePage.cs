/*
 * Drives a multi-step web wizard that upgrades an existing installation's database schema and
 * configuration. The step number survives postbacks in the FieldUpdateStep hidden field. PageLoad
 * reads it into UpdateStep on each request, and ButtonNext_Click advances it and writes it back.
 * Step 1 detects the schema version and tests write access to the configuration folder. Step 2
 * checks the stored license and may ask for a new key, step 3 backs up data and runs pending
 * updates, and step 4 finalizes the configuration. FieldFromVersion and UpdateLicenseKey carry the
 * detected version and the need for a new key between requests.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using GleamTech.AspNet;
using GleamTech.Data;
using GleamTech.IO;
using GleamTech.Util;

namespace GleamTech.FileVista.Web
{
	public class UpdatePage : BasePage
	{
		/// <summary>
		/// Holds the current wizard step. It stays 0 when the wizard can't run, because the early
		/// return in PageLoad skips parsing the field.
		/// </summary>
		protected int UpdateStep;
		protected string ConfigurationImageUrl;
		/// <summary>
		/// Becomes true only on a first request where the detected version is older than the
		/// target.
		/// </summary>
		protected bool ShowPermissionInstructions = false;

		protected HtmlGenericControl BodyTag;
		protected HtmlForm form1;
		protected HiddenField ClientMessage;
		protected HiddenField FieldUpdateStep;
		protected HiddenField FieldFromVersion;
		protected HiddenField UpdateLicenseKey;
		protected Label LabelSetupTitle;
		protected Label LabelOldVersion;
		protected Label LabelNewVersion;
		protected Label LabelAppDataPath;
		protected Label LabelIdentity;
		protected Label LabelRevertedIdentity;
		protected Label LabelPermission;
		protected Literal LiteralLicenceInfo;
		protected TextBox TextBoxLicenceKey;
		protected TextBox TextBoxUpdateError;
		protected Button ButtonNext;
		protected Button ButtonFinish;

		/// <summary>
		/// Loaded in PageLoad on every request that gets past the early checks. FinishUpdate
		/// reloads it before saving.
		/// </summary>
		private FileVistaConfiguration _configuration;

		protected override void PageLoad(object sender, EventArgs e)
		{
			if (!IsPostBack)
			{
				// Response.Redirect ends the response here. When no update is pending, the wizard
				// is shown disabled at step 0 and the rest of loading is skipped.
				if (ApplicationContext.IsConfigurationRequired)
				{
					Response.Redirect(FileVistaConfiguration.GetUrl("configuration.aspx"));
				}
				else if (!ApplicationContext.IsUpdateRequired)
				{
					LabelSetupTitle.Text = "Can not run FileVista Update Wizard";
					ButtonNext.Enabled = false;
					ButtonNext.Visible = false;
					FieldUpdateStep.Value = "0";
					return;
				}
			}

			_configuration = UpdateHelper.LoadConfigurationSafe(FileVistaConfiguration.DefaultConfigFilePath);

			if (!IsPostBack)
			{
				LabelSetupTitle.Text = "Welcome to the FileVista Update Wizard";
				ButtonFinish.Visible = false;
				LabelNewVersion.Text = FileVistaConfiguration.AssemblyInfo.DbSchemaVersion.ToString();
				FieldUpdateStep.Value = "1";
				// The checks run in order: null means the version could not be detected, 0.0 means
				// an empty database, and a newer or equal version means there is nothing to do.
				// Only an older version reaches the last branch; for example, a detected 5.2
				// against a target of 6.0.
				var currentDbSchemaVersion = UpdateHelper.DetectDbSchemaVersion(_configuration.DbProvider, _configuration.DbConnectionString);
				if (currentDbSchemaVersion == null)
				{
					LabelOldVersion.Text = "Can not detect version";
					ButtonNext.Enabled = false;
				}
				else if (currentDbSchemaVersion == new Version())
				{
					LabelOldVersion.Text = "Not configured (empty database)";
					ButtonNext.Enabled = false;
				}
				else if (currentDbSchemaVersion > FileVistaConfiguration.AssemblyInfo.DbSchemaVersion)
				{
					LabelOldVersion.Text = string.Format("Already newer version ({0})", currentDbSchemaVersion);
					ButtonNext.Enabled = false;
				}
				else if (currentDbSchemaVersion == FileVistaConfiguration.AssemblyInfo.DbSchemaVersion)
				{
					LabelOldVersion.Text = "No update required";
					ButtonNext.Enabled = false;
				}
				else
				{
					// The detected version is kept in a hidden field because ButtonNext_Click
					// needs it on later postbacks to choose which updates run.
					LabelOldVersion.Text = FieldFromVersion.Value = currentDbSchemaVersion.ToString();
					ShowPermissionInstructions = true;
					LabelIdentity.Text = EnvironmentEx.CurrentIdentity;
					LabelAppDataPath.Text = Server.MapPath("~/App_Data");
					try
					{
						// Acts as the write-access test. Any exception from entering the access
						// scope marks permission as denied and keeps Next disabled. The identity
						// read inside the scope is shown beside the normal one.
						using (new TemporaryFolder(FileVistaConfiguration.DefaultConfigFilePath.Parent()).Access(changeAccess: true))
						{
							LabelRevertedIdentity.Text = EnvironmentEx.CurrentIdentity;
						}

						LabelPermission.Text = "Granted";
						LabelPermission.Style["color"] = "green";
						ButtonNext.Enabled = true;
					}
					catch
					{
						LabelPermission.Text = "Denied";
						LabelPermission.Style["color"] = "red";
						ButtonNext.Enabled = false;
					}
				}
			}

			// Clears any popup trigger on each request. Click handlers set it again when they need
			// one.
			BodyTag.Attributes["onload"] = "";
			UpdateStep = int.Parse(FieldUpdateStep.Value);
		}

		/// <summary>
		/// Runs after PageLoad, so UpdateStep already holds the posted step before it is
		/// incremented here. Steps can cascade within one click: a matching license jumps from 2 to
		/// 3, and a successful step 3 reaches 4 and finishes in the same request.
		/// </summary>
		protected void ButtonNext_Click(object sender, EventArgs e)
		{
			UpdateStep++;

			// FieldFromVersion is filled only when an update is possible. An empty value makes the
			// Version constructor throw.
			var fromVersion = new Version(FieldFromVersion.Value);

			if (UpdateStep == 2)
			{
				LabelSetupTitle.Text = "Some information required to complete the update";
				var existingLicenseKey = UpdateHelper.GetExistingLicenseKey(fromVersion, _configuration.DbProvider, _configuration.DbConnectionString);
				var existingLicense = false;
				Version existingLicenseVersion = null, requiredLicenseVersion = null;
				DateTime existingLicensePurchaseDate = DateTime.MinValue;

				// Tries the current license format first. If that throws, it falls back to the
				// 2010 format, which compares versions by major number only and parses the
				// purchase date with German culture (day.month.year). A version-3 key in the old
				// format is converted so that later text uses the converted key.
				try
				{
					var license = new License(existingLicenseKey, FileVistaConfiguration.AssemblyInfo, true);
					existingLicense = true;
					existingLicenseVersion = license.Version;
					requiredLicenseVersion = FileVistaConfiguration.AssemblyInfo.LicenseVersion;
					existingLicensePurchaseDate = license.PurchaseDate;
				}
				catch
				{
					var license2010 = UpdateHelper.TryLoadLicense2010(existingLicenseKey);
					if (license2010 != null)
					{
						existingLicense = true;
						existingLicenseVersion = new Version(license2010.ProductVersion, 0);
						requiredLicenseVersion = new Version(FileVistaConfiguration.AssemblyInfo.FileVersion.Major, 0);
						existingLicensePurchaseDate = DateTime.Parse(license2010.PurchaseDate, CultureInfo.GetCultureInfo("de-DE"));

						if (license2010.ProductVersion == 3)
						{
							existingLicenseKey = License2010.ConvertToNewLicenseKey(existingLicenseKey);
						}
					}
				}

				// Without a valid license, the user is asked for a key. An exact version match
				// needs no key and skips ahead to step 3. An older license asks for a new key and
				// adds upgrade text. UpdateLicenseKey set to "1" records that a key must be
				// entered.
				if (!existingLicense)
				{
					UpdateLicenseKey.Value = "1";
					LiteralLicenceInfo.Text = "You do not have an existing license (trial mode) or a valid license.";
					LiteralLicenceInfo.Text += "<h3><a href=\"https://licensing.example/buy\" target=\"_blank\">Purchase a new license key now!</a></h3>";
					LiteralLicenceInfo.Text += string.Format("Please enter the new license key for version {0}:<br />", FileVistaConfiguration.AssemblyInfo.InformationalVersion);
				}
				else if (existingLicenseVersion == requiredLicenseVersion)
				{
					UpdateStep++;
				}
				else if (existingLicenseVersion < requiredLicenseVersion)
				{
					UpdateLicenseKey.Value = "1";
					LiteralLicenceInfo.Text = string.Format("You have a license for version <b>{0}</b> which was purchased on <b>{1}.</b>", existingLicenseVersion, existingLicensePurchaseDate.ToShortDateString());
					LiteralLicenceInfo.Text += string.Format(" You need to get a new license key for version {0} to continue the update.", FileVistaConfiguration.AssemblyInfo.InformationalVersion);
					LiteralLicenceInfo.Text += string.Format(" According to your purchase date, you may be elligible for a free license key for version {0}.", FileVistaConfiguration.AssemblyInfo.InformationalVersion);
					LiteralLicenceInfo.Text += " Note that even if you are not elligible for a free key, there is a special pricing for existing customers, ie. you will need to pay only <b>50%</b> of the original price.";
					LiteralLicenceInfo.Text += string.Format("<h3><a href=\"https://licensing.example/upgrade/{0}\" target=\"_blank\">Get a new (free or paid) license key now!</a></h3>", existingLicenseKey);
					LiteralLicenceInfo.Text += string.Format("Please enter the new license key for version {0}:<br />", FileVistaConfiguration.AssemblyInfo.InformationalVersion);
				}
			}

			// Validates the typed key before any update work. On failure, the step falls back to
			// 2, so the block below does nothing and the key form is shown again with a popup.
			if (UpdateStep == 3 && UpdateLicenseKey.Value == "1")
			{
				try
				{
					TextBoxLicenceKey.Text = TextBoxLicenceKey.Text.Trim();
					new License(TextBoxLicenceKey.Text, FileVistaConfiguration.AssemblyInfo, false);
				}
				catch (Exception ex)
				{
					ClientMessage.Value = "License error:\n\n" + ex.Message + "\n\n";
					BodyTag.Attributes["onload"] = "showClientMessage()";
					UpdateStep--;
				}
			}
			
			// Backup, updates and finishing run inside the same access scope that was tested at
			// step 1, since the configuration file is saved within that folder.
			using (new TemporaryFolder(FileVistaConfiguration.DefaultConfigFilePath.Parent()).Access(changeAccess: true))
			{
				if (UpdateStep == 3)
				{
					try
					{
						// Raised to one hour so that long schema updates are not cut off by the
						// request timeout.
						Server.ScriptTimeout = 60 * 60; //60 mins
						CreateBackup();

						// Runs each update newer than the starting version, in the order
						// EnumerateUpdates yields them. Starting from 5.0, for example, updates
						// 5.1 and 6.0 run and 5.0 does not.
						foreach (var updateInfo in UpdateHelper.EnumerateUpdates())
						{
							if (fromVersion < updateInfo.Version)
							{
								updateInfo.Execute.Invoke(null, new object[0]);
							}
						}

						UpdateStep++;
					}
					catch (Exception ex)
					{
						// Failure leaves the step at 3, hides Next and shows the full exception
						// text.
						LabelSetupTitle.Text = "Update failed";
						ClientMessage.Value = "Update failed:\n\n" + ex.Message + "\n\n";
						BodyTag.Attributes["onload"] = "showClientMessage()";
						TextBoxUpdateError.Text = ex.ToString();
						ButtonNext.Enabled = false;
						ButtonNext.Visible = false;
					}
				}

				if (UpdateStep == 4)
				{
					FinishUpdate();
				}
			}

			// Saved so that the next postback resumes from the step reached here.
			FieldUpdateStep.Value = UpdateStep.ToString();
		}

		/// <summary>
		/// Backs up the config file, the vdb6 and vdb5 files and the database folder, tagged with
		/// the starting version, before any update runs. A VistaDB file that is not yet in vdb6
		/// format is then packed.
		/// </summary>
		private void CreateBackup()
		{
			UpdateHelper.CreateBackup(FieldFromVersion.Value,
				Hosting.ResolvePhysicalPath("~/App_Data/FileVista.config", null).ToString(),
				Hosting.ResolvePhysicalPath("~/App_Data/FileVista.vdb6", null).ToString(),
				Hosting.ResolvePhysicalPath("~/App_Data/FileVista.vdb5", null).ToString(),
				Hosting.ResolvePhysicalPath("~/App_Data/Database", null).ToString()
			);

			//Pack VistaDB database if it is not in VDB6 format
			if (VistaDbHelper.IsVistaDbProvider(_configuration.DbProvider))
			{
				var dbFilePath = VistaDbHelper.GetDbFilePath(_configuration.DbConnectionString);
				if (!dbFilePath.ExtensionWithoutDot.Equals("vdb6", StringComparison.OrdinalIgnoreCase))
				{
					VistaDbHelper.PackDatabase(dbFilePath);
				}
			}
		}

		/// <summary>
		/// Reloads the configuration from disk and stores a newly entered key as a purchased
		/// license. For VistaDB, it packs the database, and if the file isn't vdb6 it renames it
		/// and rewrites the connection string. Only after that does it stamp the target schema
		/// version, save the configuration and reinitialize the application.
		/// </summary>
		private void FinishUpdate()
		{
			_configuration = UpdateHelper.LoadConfigurationSafe(FileVistaConfiguration.DefaultConfigFilePath);

			var dataContext = new DataContext(
				_configuration.DbProvider,
				_configuration.DbConnectionString,
				_configuration.AuthenticationKey);

			if (UpdateLicenseKey.Value == "1")
			{
				dataContext.UpdateSettings(new Settings
				{
					LicenseMode = LicenseMode.Purchased,
					LicenseKey = TextBoxLicenceKey.Text
				}.ToSettingModels(s => s.LicenseMode, s => s.LicenseKey));
			}

			if (dataContext.ProviderType == DbProviderType.VistaDB)
			{
				var dbFilePath = VistaDbHelper.GetDbFilePath(_configuration.DbConnectionString);
				VistaDbHelper.PackDatabase(dbFilePath);

				//Rename and modify connection string if it was converted from an older format
				if (!dbFilePath.ExtensionWithoutDot.Equals("vdb6", StringComparison.OrdinalIgnoreCase))
				{
					var newDbFilePath = Path.ChangeExtension(dbFilePath, "vdb6");
					// An existing .vdb6 file is first moved aside to .old, because File.Move
					// throws when the destination exists.
					if (File.Exists(newDbFilePath)) File.Move(newDbFilePath, newDbFilePath + ".old");
					File.Move(dbFilePath, newDbFilePath);

					// The old extension is escaped because its dot is a regex wildcard. The match
					// is case-insensitive and replaces every occurrence, so "Data.vdb5" becomes
					// "Data.vdb6".
					_configuration.DbConnectionString = Regex.Replace(
						_configuration.DbConnectionString,
						Regex.Escape(dbFilePath.Extension),
						".vdb6",
						RegexOptions.IgnoreCase);
					
					_configuration.DbConnectionString = Regex.Replace(
						_configuration.DbConnectionString,
						"NonExclusiveReadWrite",
						"SingleProcessReadWrite",
						RegexOptions.IgnoreCase);
				}
			}

			_configuration.DbSchemaVersion = FileVistaConfiguration.AssemblyInfo.DbSchemaVersion;
			_configuration.Save(FileVistaConfiguration.DefaultConfigFilePath);

			ApplicationContext.Reinitialize();

			LabelSetupTitle.Text = "The update was successully completed";
			ButtonNext.Visible = false;
			ButtonFinish.Visible = true;
		}

		protected override void PagePreRender(Object sender, EventArgs e)
		{
			// Registers the page stylesheet and script and sets the image URL exposed to the page.
			IncludeCssFile(ResourceManager.GetUrl(FileVistaConfiguration.AssemblyResourceStore, @"Css\Page.css"));
			IncludeJsFile(ResourceManager.GetUrl(FileVistaConfiguration.AssemblyResourceStore, @"Js\Common.js"));

			ConfigurationImageUrl = ResourceManager.GetUrl(FileVistaConfiguration.AssemblyResourceStore, @"Images\filevista48.png");
		}
	}
}
