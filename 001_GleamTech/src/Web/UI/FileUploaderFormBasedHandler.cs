/*
 * ASP.NET handler that asks for read-only session access. IsReusable returns false, so instances
 * are not reused across requests.
 */
#region Imports

using System.Web;
using System.Web.SessionState;
using GleamTech.IO;
using GleamTech.Util;

#endregion

namespace GleamTech.Web.UI
{
    public class FileUploaderFormBasedHandler : IHttpHandler, IReadOnlySessionState, IRequiresSessionState
    {
        #region Properties

        public bool IsReusable
        {
            get { return false; }
        }

        #endregion

        #region Methods

        public void ProcessRequest(HttpContext context)
        {
        }

        #endregion
    }
}
