/*
 * Hooks the ASP.NET application lifecycle: startup registers deferred FileVista initialization,
 * and each request that has session state is cookie-path normalized for GET pages, then
 * initialized and authenticated unless configuration or an update is pending. Unhandled errors go
 * to ApplicationContext.HandleError, and ending sessions drop their FileManager instances.
 */
using System;
using GleamTech.AspNet;
using System.Security.Permissions;
using System.Web;
using GleamTech.AspNet.NetFramework;
using System.Web.SessionState;

namespace GleamTech.FileVista.Web
{
    public class Global : HttpApplication
    {
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        protected void Application_Start()
        {
            // WebInit runs only when GleamTech's configuration raises ApplicationStarted, not
            // directly here.
            GleamTechWebConfiguration.ApplicationStarted += delegate
            {
                FileVistaConfiguration.WebInit(typeof(Global).Assembly);
            };
        }

        protected void Application_AcquireRequestState(object sender, EventArgs e)
        {
            // Authentication needs session state, so requests whose handler lacks it are skipped.
            if (!HasSessionState()) return;

            if (Context.CurrentHandler is ApplicationPage && Request.HttpMethod == "GET")
            {
                ApplicationContext.NormalizeToCookiePath(Context);
            }

            // While setup or an update is required, initialization and authentication are both
            // skipped.
            if (!ApplicationContext.IsConfigurationRequired && !ApplicationContext.IsUpdateRequired)
            {
                ApplicationContext.Initialize();
                ApplicationContext.AuthenticationManager.Authenticate(Context);
            }
        }

        protected void Application_PreSendRequestHeaders(object sender, EventArgs e)
        {
            if (Response.ContentType == "text/html")
            {
                Response.AppendHeader("X-UA-Compatible", "IE=edge");
            }
        }

        protected void Application_Error(object sender, EventArgs e)
        {
            Exception exception = Server.GetLastError();
            ApplicationContext.HandleError(Context, exception);
        }

        protected void Session_End()
        {
            GleamTech.Web.UI.FileManager.RemoveInstances(Session);
        }

        /// <summary>
        /// Besides handlers marked IRequiresSessionState, a routed handler counts if its behavior
        /// is Required or ReadOnly.
        /// </summary>
        private bool HasSessionState()
        {
            if (Context.CurrentHandler is IRequiresSessionState) return true;

            RoutedHttpHandler routedHandler = Context.CurrentHandler as RoutedHttpHandler;
            if (routedHandler == null) return false;

            SessionStateBehavior behavior = routedHandler.GetSessionStateBehavior();
            if ((behavior == SessionStateBehavior.Required) || (behavior == SessionStateBehavior.ReadOnly))
                return true;

            return false;
        }
    }
}
