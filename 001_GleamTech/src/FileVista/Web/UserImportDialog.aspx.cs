/*
 * Dialog page for user import that only administrators may open. Its static constructor bundles
 * the shared message box script with the import script, and UserImport reuses that bundle.
 */
using System;
using GleamTech.AspNet;

namespace GleamTech.FileVista.Web
{
	public class UserImportDialog : DialogPage
	{
		internal static ResourceBundle JsBundle;

		static UserImportDialog()
		{
			ResourceBundle jsBundle = new ResourceBundle(FileVistaConfiguration.ResManager("userimport-combined.js"));
			jsBundle.Add(FileVistaConfiguration.FileUltimateAssemblyResourceStore, "Js\\MessageBox.js", null);
			jsBundle.Add(FileVistaConfiguration.AssemblyResourceStore, "Js\\UserImport.js", null);
			JsBundle = jsBundle;
		}

		protected override void PageLoad(object sender, EventArgs e)
		{
			// Non-administrators get the message, and Response.End stops the request.
			if (!User.IsInRole("Administrator"))
			{
				Response.Write(Language.GetEntry("555"));
				Response.End();
			}
		}
	}
}
