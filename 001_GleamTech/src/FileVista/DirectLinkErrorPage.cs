/*
 * Renders the error page for direct links. When the query string carries a token, the page asks
 * for a password, and its OK button posts back to the same page with that token kept. Without a
 * token, the "error" query value picks a localized title, description and contact line, and sets
 * the HTTP status code. All of this setup runs only on the first load, not on postbacks.
 * PagePreRender adds the shared stylesheet on every request.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using GleamTech.Web;
using GleamTech.Web.UI;

namespace GleamTech.FileVista
{
    public class DirectLinkErrorPage : ApplicationPage
    {
        /// <summary>
        /// Starts false and is set to true only on a first load whose query string has a non-empty
        /// token.
        /// </summary>
        protected bool promptForPassword;
        protected HtmlGenericControl bodyTag;
        protected HtmlForm form1;
        protected ValidationSummary ValidationSummary1;
        protected Label LabelTitle;
        protected Label LabelDescription;
        protected Label LabelPassword;
        protected TextBox Password;
        protected RequiredFieldValidator RequiredFieldValidator2;
        protected Button ButtonOK;
        protected Label LabelContact;

        /// <summary>
        /// Overrides the base hook with an empty body, so a request with no matching user gets no
        /// special handling from this page.
        /// </summary>
        protected override void OnUserNotFound() { }

        protected override void PageLoad(object sender, EventArgs e)
        {
            // The app-relative path already starts with "~", so it resolves from the
            // application root when used as PostBackUrl.
            string formaction = Request.AppRelativeCurrentExecutionFilePath;

            // A postback from ButtonOK skips all of this, so labels, button text and status code
            // are not reassigned then.
            if (!Page.IsPostBack)
            {
                string tokenValue = Request.QueryString["token"];

                // With a token the page always shows the password prompt, and the "error" value is
                // used only to decide whether to show the invalid-password alert.
                if (!string.IsNullOrEmpty(tokenValue))
                {
                    promptForPassword = true;

                    // Initializing the strings of the page...
                    Page.Title = Language.GetString(ApplicationStrings.V_ErrorTitle);
                    LabelTitle.Text = Language.GetString(ApplicationStrings.V_ErrorTitle);
                    LabelDescription.Text = Language.GetString(ApplicationStrings.V_ConnectionNotUsable);
                    LabelDescription.Text += "\n" + Language.GetString(ApplicationStrings.V_PleaseProvidePassword);
                    ButtonOK.Text = Language.GetString(ApplicationStrings.U_OK);
                    RequiredFieldValidator2.ErrorMessage = Language.GetString(ApplicationStrings.U_PasswordMissing);

                    // Keeps the token on the postback target, e.g. token "abc" gives the current
                    // app-relative path followed by "?token=abc".
                    ButtonOK.PostBackUrl = formaction + "?token=" + tokenValue;

                    // JavaScriptStringEncode escapes quotes and line breaks, so the localized text
                    // stays inside the single-quoted literal of the alert call.
                    if (Request.QueryString["error"] == ApplicationStrings.V_InvalidPassword)
                        bodyTag.Attributes["onLoad"] = string.Format("alert('{0}');", HttpUtility.JavaScriptStringEncode(Language.GetString(ApplicationStrings.V_InvalidPassword)));
                }
                else
                {
                    // Each case compares against a string constant; a missing or unmatched value
                    // leaves the labels as declared in markup and the status at its default.
                    switch (Request.QueryString["error"])
                    {
                        case ApplicationStrings.V_UnknownError:
                            Page.Title = Language.GetString(ApplicationStrings.V_ErrorTitle);
                            LabelTitle.Text = Language.GetString(ApplicationStrings.V_ErrorTitle);
                            LabelDescription.Text = Language.GetString(ApplicationStrings.V_UnknownError);
                            LabelContact.Text = Language.GetString(ApplicationStrings.V_PleaseContactSiteAdministrator);

                            // TrySkipIisCustomErrors asks IIS to send this page's own body with
                            // the 4xx status instead of replacing it with a server error page.
                            Response.StatusCode = 404;
                            Response.TrySkipIisCustomErrors = true;
                            break;
                        case ApplicationStrings.V_Timeout:
                            Page.Title = Language.GetString(ApplicationStrings.V_ConnectionTimeoutTitle);
                            LabelTitle.Text = Language.GetString(ApplicationStrings.V_ConnectionTimeoutTitle);
                            LabelDescription.Text = Language.GetString(ApplicationStrings.V_ConnectionTimeoutDescription);
                            LabelContact.Text = Language.GetString(ApplicationStrings.V_PleaseContactSiteAdministrator);

                            // Timeout, expired token and no permission answer 403, while unknown
                            // error and invalid URL answer 404.
                            Response.StatusCode = 403;
                            Response.TrySkipIisCustomErrors = true;
                            break;
                        case ApplicationStrings.V_InvalidUrl:
                            Page.Title = Language.GetString(ApplicationStrings.V_InvalidUrlTitle);
                            LabelTitle.Text = Language.GetString(ApplicationStrings.V_InvalidUrlTitle);
                            LabelDescription.Text = Language.GetString(ApplicationStrings.V_InvalidUrlDescription);
                            LabelContact.Text = Language.GetString(ApplicationStrings.V_PleaseContactSiteAdministrator);

                            Response.StatusCode = 404;
                            Response.TrySkipIisCustomErrors = true;
                            break;
                        case ApplicationStrings.V_TokenExpired:
                            Page.Title = Language.GetString(ApplicationStrings.V_TokenExpiredTitle);
                            LabelTitle.Text = Language.GetString(ApplicationStrings.V_TokenExpiredTitle);
                            LabelDescription.Text = Language.GetString(ApplicationStrings.V_TokenExpiredDescription);
                            LabelContact.Text = Language.GetString(ApplicationStrings.V_PleaseContactSiteAdministrator);

                            Response.StatusCode = 403;
                            Response.TrySkipIisCustomErrors = true;
                            break;
                        case ApplicationStrings.V_NoPermission:
                            Page.Title = Language.GetString(ApplicationStrings.V_NoPermissionDeniedTitle);
                            LabelTitle.Text = Language.GetString(ApplicationStrings.V_NoPermissionDeniedTitle);
                            LabelDescription.Text = Language.GetString(ApplicationStrings.V_NoPermissionDeniedDescription);
                            LabelContact.Text = Language.GetString(ApplicationStrings.V_PleaseContactSiteAdministrator);

                            Response.StatusCode = 403;
                            Response.TrySkipIisCustomErrors = true;
                            break;
                    }
                }
            }
        }

        protected override void PagePreRender(object sender, EventArgs e)
        {
            // Runs on every request, postbacks included, unlike the text setup in PageLoad.
            IncludeCssFile(ResourceHandler.GetResourceUrl(ApplicationManager.CommonAssembly, ApplicationStrings.V_DefaultCSS));
        }
    }
}
