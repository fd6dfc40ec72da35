/*
 * Shows either a password prompt or an error message for a public link, chosen from the query
 * string when the page is first requested. When "passwordfor" has a value, the prompt text is
 * localized, the OK button posts to the public link handler path for that value, and an
 * "invalidpassword" error adds a browser alert. Otherwise the "error" value picks the title,
 * description and contact text, and sets a 404 or 403 status. The stylesheet is added in
 * pre-render, after the load step has set the labels.
 */
using GleamTech.AspNet;
using GleamTech.AspNet.UI;
using System;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace GleamTech.FileVista.Web
{
    public class PublicLinkErrorPage : ApplicationPage
    {
        /// <summary>
        /// Set to true only when "passwordfor" has a value on a first request; it stays false for
        /// error messages and postbacks.
        /// </summary>
        protected bool PromptForPassword;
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
        /// Empty override, so this page takes no action of its own when no user is found.
        /// </summary>
        protected override void OnUserNotFound()
        {
        }

        protected override void PageLoad(object sender, EventArgs e)
        {
            // Nothing is set on postbacks, so the texts and the status code are chosen only on the
            // first request.
            if (!Page.IsPostBack)
            {
                var passwordFor = Request.QueryString["passwordfor"];
                // Password mode takes priority over any error value:
                // "?passwordfor=x&error=linknotfound" shows the prompt, not the not-found message,
                // and leaves the status code at its default.
                if (!string.IsNullOrEmpty(passwordFor))
                {
                    PromptForPassword = true;

                    //General
                    Page.Title = Language.GetEntry("Entry.FileIsPasswordProtected");
                    LabelTitle.Text = Language.GetEntry("Entry.FileIsPasswordProtected");
                    LabelDescription.Text = Language.GetEntry("Message.FileIsPasswordProtected");
                    // The two messages are joined with a raw "<br/>", which a Label writes out
                    // unencoded, so it renders as a line break.
                    LabelDescription.Text += "<br/>" + Language.GetEntry("Message.EnterPasswordToAccess");
                    ButtonOK.Text = Language.GetEntry("Dialog.Button.OK");

                    RequiredFieldValidator2.ErrorMessage = Language.GetEntry("ValidationMessage.FieldIsRequired");

                    // OK posts the form, including Password, to the handler path for this link
                    // instead of back to this page, so the password is checked there.
                    ButtonOK.PostBackUrl = (string)ApplicationContext.GetPublicLinkHandlerPath(passwordFor);

                    // Here "error" only matters as "invalidpassword"; for example,
                    // "passwordfor=abc&error=invalidpassword" shows the prompt together with the
                    // alert.
                    if (Request.QueryString["error"] == "invalidpassword")
                    {
                        // Passing true makes JavaScriptStringEncode add the surrounding quotes and
                        // escape the text, so the message becomes a valid script string literal
                        // inside the attribute.
                        bodyTag.Attributes["onload"] = string.Format("alert({0});", HttpUtility.JavaScriptStringEncode(Language.GetEntry("Message.PasswordIsIncorrect"), true));
                    }

                    // Leaving here skips the error switch, so no status code is set in password
                    // mode.
                    return;
                }

                // A missing or unknown error value matches no case, so the labels keep their
                // markup defaults and the status code is unchanged.
                switch (Request.QueryString["error"])
                {
                    case "linknotfound":
                        Page.Title = Language.GetEntry("Entry.LinkNotFound");
                        LabelTitle.Text = Language.GetEntry("Entry.LinkNotFound");
                        LabelDescription.Text = Language.GetEntry("Message.LinkNotFound");
                        LabelContact.Text = Language.GetEntry("Message.IfYouIsBelieveProblemICareAndContact");

                        // Missing links and items get 404, while disabled, expired and
                        // limit-reached links get 403. TrySkipIisCustomErrors keeps IIS from
                        // replacing this page with its own error page.
                        Response.StatusCode = 404;
                        Response.TrySkipIisCustomErrors = true;
                        break;

                    case "linkisdisabled":
                        Page.Title = Language.GetEntry("Entry.LinkIsDisabled");
                        LabelTitle.Text = Language.GetEntry("Entry.LinkIsDisabled");
                        LabelDescription.Text = Language.GetEntry("Message.LinkIsDisabled");
                        LabelContact.Text = Language.GetEntry("Message.IfYouIsBelieveProblemICareAndContact");

                        Response.StatusCode = 403;
                        Response.TrySkipIisCustomErrors = true;
                        break;

                    case "resourcenotfound":
                        Page.Title = Language.GetEntry("Entry.ItemNotFound");
                        LabelTitle.Text = Language.GetEntry("Entry.ItemNotFound");
                        LabelDescription.Text = Language.GetEntry("Message.ItemNotFound");
                        LabelContact.Text = Language.GetEntry("Message.IfYouIsBelieveProblemICareAndContact");

                        Response.StatusCode = 404;
                        Response.TrySkipIisCustomErrors = true;
                        break;

                    case "linkhasexpired":
                        Page.Title = Language.GetEntry("Entry.LinkExpired");
                        LabelTitle.Text = Language.GetEntry("Entry.LinkExpired");
                        LabelDescription.Text = Language.GetEntry("Message.LinkExpired");
                        LabelContact.Text = Language.GetEntry("Message.IfYouIsBelieveProblemICareAndContact");

                        Response.StatusCode = 403;
                        Response.TrySkipIisCustomErrors = true;
                        break;

                    // Each policy case reuses the title of its plain case but shows a
                    // policy-specific description and sends the visitor to the administrator.
                    case "linkhasexpiredpolicy":
                        Page.Title = Language.GetEntry("Entry.LinkExpired");
                        LabelTitle.Text = Language.GetEntry("Entry.LinkExpired");
                        LabelDescription.Text = Language.GetEntry("Message.LinkHasExpiredPolicy");
                        LabelContact.Text = Language.GetEntry("Message.ContactAdministrator");

                        Response.StatusCode = 403;
                        Response.TrySkipIisCustomErrors = true;
                        break;

                    case "linklimitreached":
                        Page.Title = Language.GetEntry("Entry.LinkLimitReached");
                        LabelTitle.Text = Language.GetEntry("Entry.LinkLimitReached");
                        LabelDescription.Text = Language.GetEntry("Message.LinkLimitReached");
                        LabelContact.Text = Language.GetEntry("Message.IfYouIsBelieveProblemICareAndContact");

                        Response.StatusCode = 403;
                        Response.TrySkipIisCustomErrors = true;
                        break;

                    case "linklimitreachedpolicy":
                        Page.Title = Language.GetEntry("Entry.LinkLimitReached");
                        LabelTitle.Text = Language.GetEntry("Entry.LinkLimitReached");
                        LabelDescription.Text = Language.GetEntry("Message.LinkLimitReachedPolicy");
                        LabelContact.Text = Language.GetEntry("Message.ContactAdministrator");

                        Response.StatusCode = 403;
                        Response.TrySkipIisCustomErrors = true;
                        break;
                }
            }
        }

        protected override void PagePreRender(object sender, EventArgs e)
        {
            // Runs on every request, postbacks included, with no condition attached.
            IncludeCssFile(ResourceManager.GetUrl(FileVistaConfiguration.AssemblyResourceStore, @"Css\Page.css"), false);
        }
    }
}
