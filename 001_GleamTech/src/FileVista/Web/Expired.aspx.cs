/*
 * Code-behind class for the expired page; it adds nothing to Page.
 */
using System.Web;

namespace GleamTech.FileVista.Web
{
    public class ExpiredPage : System.Web.UI.Page
    {
    }
}
