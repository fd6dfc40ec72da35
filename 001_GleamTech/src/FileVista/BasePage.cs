/*
 * Routes ASP.NET page events to methods that derived pages can override, and adds a resource
 * manager control to the page head through which they register script and style file tags.
 */
using System;
using System.Text;
using GleamTech.AspNet.UI;
using GleamTech.AspNet.WebForms;

namespace GleamTech.FileVista
{
	public class BasePage : System.Web.UI.Page
	{
		private PageResourceManagerControl _pageResourceManagerControl;

		protected override void OnPreInit(EventArgs e)
		{
			// Handlers are attached in PreInit so they run in the Init that follows. OnInit is
			// added before PageInit so the control exists before any derived PageInit calls
			// IncludeJsFile or IncludeCssFile.
			Init += OnInit;
			Init += PageInit;

			PreLoad += PagePreLoad;
			Load += PageLoad;
			PreRender += PagePreRender;
		}

		private void OnInit(object sender, EventArgs e)
		{
			_pageResourceManagerControl = new PageResourceManagerControl();
			Header.Controls.Add(_pageResourceManagerControl);
		}

		protected virtual void PageInit(object sender, EventArgs e)
		{ }

		protected virtual void PagePreLoad(object sender, EventArgs e)
		{ }

		protected virtual void PageLoad(object sender, EventArgs e)
		{ }

		protected virtual void PagePreRender(object sender, EventArgs e)
		{ }

		protected void IncludeJsFile(string url, bool forceUtf8 = false, bool isLast = false)
		{
			_pageResourceManagerControl.JsFileTags.Add(new JsFileTag(url, forceUtf8 ? Encoding.UTF8 : null) { IsLast = isLast });
		}

		protected void IncludeCssFile(string url, bool isLast = false)
		{
			_pageResourceManagerControl.CssFileTags.Add(new CssFileTag(url) { IsLast = isLast });
		}
	}
}
