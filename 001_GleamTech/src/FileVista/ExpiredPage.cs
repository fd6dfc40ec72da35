/*
 * An empty page type that adds nothing to the base Page.
 */
using System.Data.Odbc;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace GleamTech.FileVista
{
    public class ExpiredPage : Page
    {
    }
}
