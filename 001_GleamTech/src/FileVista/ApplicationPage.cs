/*
 * Sets up each application page. During Init it redirects to the configuration, update or login
 * page when one is needed. During PreLoad it picks the language, format culture, title and a
 * product-info HTML comment, using application defaults when there is no user.
 */
using System;
using System.Web;
using GleamTech.Globalization;
using Newtonsoft.Json;

namespace GleamTech.FileVista
{
	public class ApplicationPage : BasePage
	{
		protected string ApplicationInfo;
		protected User User;
		protected Language Language;
		protected System.Globalization.CultureInfo FormatCulture;

		protected override void PageInit(object sender, EventArgs e)
		{
			// Configuration is checked before update, so a site that needs both goes to the
			// configuration page first.
			if (ApplicationContext.IsConfigurationRequired)
				OnConfigurationRequired();
			else if (ApplicationContext.IsUpdateRequired)
				OnUpdateRequired();

			// A principal of any other type gives null here.
			User = Context.User as User;
			if (User == null) 
				OnUserNotFound();
		}

		protected override void PagePreLoad(object sender, EventArgs e)
		{
			if (User != null)
			{
				Language = User.Language;
				FormatCulture = User.FormatCulture;
			}
			else
			{
				Language = ApplicationContext.DefaultLanguage;
				FormatCulture = ApplicationContext.DefaultFormatCulture;
			}

			ApplicationInfo = string.Format("\n<!--\n{0}\n{1}\n{2}\n-->\n",
				FileVistaConfiguration.AssemblyInfo.Product,
				FileVistaConfiguration.AssemblyInfo.Copyright,
				FileVistaConfiguration.AssemblyInfo.ProductUrl);

			Title = ApplicationContext.Settings.ApplicationTitle;
		}

		protected virtual void OnConfigurationRequired()
		{
			Response.Redirect(FileVistaConfiguration.GetUrl("configuration.aspx"));
		}

		protected virtual void OnUpdateRequired()
		{
			Response.Redirect(FileVistaConfiguration.GetUrl("update.aspx"));
		}

		protected virtual void OnUserNotFound()
		{
			Response.Redirect(FileVistaConfiguration.GetUrl("login.aspx"));
		}

		protected string SerializeToJson(object value)
		{
			return JsonConvert.SerializeObject(value);
		}
	}
}
