/*
 * Describes a client-side user importer: the constructor ties it to the Ext class
 * GleamTech.FileVista.UserImporter, WriteProperties passes the action handler URL and the server
 * machine name, and the only asset it loads is the script bundle of UserImportDialog.
 */
using System;
using GleamTech.AspNet;
using GleamTech.AspNet.UI;

namespace GleamTech.FileVista.Web
{
	public class UserImport : Component
	{
		public UserImport()
		{
			UsesExt = true;
			ExtClass = "GleamTech.FileVista.UserImporter";
		}

		protected override void WriteProperties(PropertyWriter propertyWriter)
		{
			base.WriteProperties(propertyWriter);
			propertyWriter.Write("handlerUrl", FileVistaConfiguration.ActionHandlerPath(null).AppendTrailingSlash());
			propertyWriter.Write("machineName", Environment.MachineName);
		}

		protected override MetaTag[] GetMetaTags()
		{
			return new MetaTag[0];
		}

		protected override CssFileTag[] GetCssFileTags()
		{
			return new CssFileTag[0];
		}

		protected override JsFileTag[] GetJsFileTags()
		{
			// Reuses the bundle built by UserImportDialog's static constructor instead of defining
			// its own.
			ResourceBundle resourceBundle = UserImportDialog.JsBundle;
			JsFileTag[] array = new JsFileTag[1];
			JsFileTag jsFileTag = new JsFileTag(ResourceManager.GetUrl(resourceBundle));
			array[0] = jsFileTag;
			return array;
		}
	}
}
