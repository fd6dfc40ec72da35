/*
 * Constant exception texts for the FileManager control. The entries containing {0} or {1} are
 * composite format strings, and the rest are complete sentences.
 */
namespace GleamTech.Web.UI
{
    /// <summary>
    /// Texts of the exceptions the FileManager control throws while it is set up and rendered.
    /// </summary>
    internal static class Messages
    {
        internal const string FileManager_LicenseNotValid = "The license key of the file manager is not valid.";
        internal const string FileManager_LicenseProductNotApplicable = "The license key is not for {0}.";
        /// <summary>
        /// Two slots, in order: the version the key is for, then the running version.
        /// </summary>
        internal const string FileManager_LicenseVersionNotApplicable = "The license key is for version {0}, but this is version {1}.";
        internal const string FileManager_SessionDisabled = "{0} needs session state, which is not enabled for this request.";
        /// <summary>
        /// Describes the same accepted form as the Error_InvalidQuota text in Res, with the KB to
        /// TB names of QuotaUnit.
        /// </summary>
        internal const string FileManager_InvalidMaxZipFileSize = "MaxZipFileSize must be empty or a whole number followed by KB, MB, GB or TB, such as \"500 MB\".";
        internal const string FileManager_TemporaryFolderNotFound = "The temporary folder \"{0}\" does not exist.";
        internal const string FileManager_SessionReadOnly = "{0} needs to write to session state, but the session state of this page is read-only.";
        internal const string FileManager_PageHeaderNotAvailable = "{0} needs a page header: add runat=\"server\" to the <head> tag of the page.";
    }
}
