/*
 * A dialog page base class whose configuration-required, update-required and user-not-found hooks
 * all redirect to the same expired page.
 */
namespace GleamTech.FileVista
{
	public class DialogPage : ApplicationPage
	{
		protected override void OnConfigurationRequired()
		{
			Response.Redirect(FileVistaConfiguration.GetUrl(@"expired.aspx"));
		}

		protected override void OnUpdateRequired()
		{
			Response.Redirect(FileVistaConfiguration.GetUrl(@"expired.aspx"));
		}

		protected override void OnUserNotFound()
		{
			Response.Redirect(FileVistaConfiguration.GetUrl(@"expired.aspx"));
		}
	}
}
