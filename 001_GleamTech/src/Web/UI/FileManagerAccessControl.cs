namespace GleamTech.Web.UI
{
    /// <summary>
    /// How access control paths are written: from the root folder's own path "/", with "/" between
    /// the subfolder names (e.g. "/Docs/2024"), as FileVista's [AccessControlList].[Path] holds them.
    /// </summary>
    public static class FileManagerAccessControl
    {
        public const string Root = "/";

        public const char Separator = '/';
    }
}
