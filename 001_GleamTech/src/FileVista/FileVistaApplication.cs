using System;
using System.Web;
using System.Web.Configuration;
using System.Web.SessionState;

namespace GleamTech.FileVista
{
	public partial class FileVistaApplication : HttpApplication
	{
		public FileVistaApplication() : base()
		{
		}

		protected void Application_Start(object sender, EventArgs e)
		{
		}

		protected void Application_End(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Handlers without session state, such as resource requests, skip both the case redirect
		/// and authentication.
		/// </summary>
		protected void Application_AcquireRequestState(object sender, System.EventArgs e)
		{
			// Ignore unless it requires/supports session state.
			if (!(Context.CurrentHandler is IReadOnlySessionState ||
				Context.CurrentHandler is IRequiresSessionState))
				return;

			// Response.Redirect ends the response, so a redirected request never reaches
			// authentication.
			RedirectWithDifferentServerName();

			if (WebConfigurationManager.AppSettings[Parameters.FORMSAUTHENTICATIONBYBASEURL] == BooleanToStr(true))
            {
				ApplicationManager.AuthenticationManager.Authenticate(Context);
            }
		}

		protected void Application_Error(object sender, EventArgs e)
		{
			var exception = this.Server.GetLastError();

			ApplicationManager.ShowErrorPageOrRedirectToDefaultPath(Context, exception);
		}

		/// <summary>
		/// Redirects GET requests whose path differs from the application path only by case
		/// </summary>
		private void RedirectWithDifferentServerName()
		{
			if (this.Request.HttpMethod != "GET")
				return;

			// Overwrite virtual path case to lower and check if request was issued with proper path
			string virtualPath = System.Web.HttpRuntime.AppDomainAppVirtualPath.ToLowerInvariant();

			// Example: with application path /FileVista, a request for /FileVista/a.aspx is
			// redirected to /filevista/a.aspx, while /filevista/a.aspx and paths outside the
			// application pass through.
			if (!this.Request.RawUrl.StartsWith(virtualPath, StringComparison.OrdinalIgnoreCase) ||
				this.Request.RawUrl.StartsWith(virtualPath, StringComparison.Ordinal))
				return;

			// If there is difference sensetive only by case, redirect with proper path
            string redirectUrl = virtualPath + this.Request.RawUrl.Substring(virtualPath.Length);
            this.Response.Redirect(redirectUrl);
		}
    }
}
