/*
 * Serves a shared link by its ID, read from the path info or from the first element of the query
 * string. The stored link is checked in turn for being missing, disabled, gone, expired, at its
 * hit limit or behind a password, and each failure transfers to a message or password page. A
 * request that passes has its hit recorded under a static lock. A file link is then streamed, and
 * the access is logged.
 */
using System;
using GleamTech.Web;
using GleamTech.Web.UI;
using GleamTech.VistaDB;
using System.Web;
using VistaDB.DDA;

namespace GleamTech.FileVista
{
    public class DirectLinkHandler : IHttpHandler, System.Web.SessionState.IRequiresSessionState
    {
        /// <summary>
        /// Shared by all requests to this handler, so the re-read and increment of a link's hit
        /// count below run one at a time.
        /// </summary>
        private static readonly object hitCountLock = new object();
        public void ProcessRequest(HttpContext context)
        {            
            string id;
            
            // With no path info, the ID is the query text before the first '&': for "?abc&x=1" it
            // is "abc". With path info "/abc" it is also "abc".
            if (string.IsNullOrEmpty(context.Request.PathInfo))
            {
                string querString = context.Request.Url.Query.TrimStart(new[] { '?' });
                string[] queryElements = querString.Split('&');
                id = queryElements[0];
            }
            else
            {
                id = context.Request.PathInfo.TrimStart('/');
            }
            
            // An empty ID, as from a bare URL with no query, is answered before any lookup.
            if (id == string.Empty)
            {
                context.Server.Transfer("~/Message.aspx?title=Content not available&messageText=The requested content is not available");
                return;
            }

            DirectLink directLink = ApplicationManager.DataManager.GetDirectLink(id);
            if (directLink == null)
            {
                context.Server.Transfer("~/Message.aspx?title=Content not available&messageText=The requested content is not available");
                return;
            }

            if (directLink.IsDisabled)
            {
                context.Server.Transfer(
                    "~/Message.aspx?title=Content disabled&messageText=The requested content is not available because it is disabled");
                return;
            }

            if (!directLink.Exists)
            {
                context.Server.Transfer(
                    "~/Message.aspx?title=Content no longer available&messageText=The requested content is no longer available");
                return;
            }

            if (directLink.IsExpired)
            {
                context.Server.Transfer(
                    "~/Message.aspx?title=Content not available&messageText=The requested content is not available because it has expired");
                return;
            }

            // This first hit-limit check only avoids prompting for a password on a used-up link;
            // the binding check is repeated under the lock below.
            if (directLink.IsHitLimitReached)
            {
                context.Server.Transfer(
                    "~/Message.aspx?title=Content not available&messageText=The requested content is not available because the maximum number of allowed hits has reached their limit");
                return;
            }

            if (directLink.IsPasswordProtected)
            {
                // The request indexer looks in the query string, form, cookies and server
                // variables, so the password may arrive by GET or POST.
                string password = context.Request["password"];

                // A missing password and a wrong one both go to the password page with the link
                // ID; the wrong one also carries an extra query element after the ID.
                if (string.IsNullOrEmpty(password))
                {
                    context.Server.Transfer("~/passwordpage.aspx?ID=" + id);
                    return;
                }

                if (!directLink.CheckPassword(password))
                {
                    context.Server.Transfer("~/passwordpage.aspx?ID=" + id + "&2134rdkj3");
                    return;
                }                
            }

            // The count is re-read, checked and written as that value plus one under a lock, before the file is sent.
            bool hitLimitReached;
            lock (hitCountLock)
            {
                DirectLink currentLink = ApplicationManager.DataManager.GetDirectLink(id);
                // The link is read again because another request may have counted a hit since the
                // first read; a link that is gone by now is treated as having reached its limit.
                hitLimitReached = currentLink == null || currentLink.IsHitLimitReached;
                if (!hitLimitReached)
                    ApplicationManager.DataManager.UpdateDirectLinkHitCount(currentLink.ID, currentLink.HitCount + 1);
            }

            if (hitLimitReached)
            {
                context.Server.Transfer(
                    "~/Message.aspx?title=Content not available&messageText=The requested content is not available because the maximum number of allowed hits has reached their limit");
                return;
            }

            // Folder links are not transmitted here, but they are still counted above and logged below.
            if (!directLink.IsFolder)
            {
                FileResponse FileResponse = new FileResponse(context);
                FileResponse.Transmit(directLink.FullPath, !directLink.IsInline);
            }

            ApplicationManager.LogActivity(context, directLink);
        }

        /// <summary>
        /// The handler holds no instance fields, only the static lock, so one instance can serve
        /// many requests.
        /// </summary>
        public bool IsReusable
        {
            get { return true; }
        }
    }
}
