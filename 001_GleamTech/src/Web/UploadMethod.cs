namespace GleamTech.Web
{
    /// <summary>
    /// How the browser sends a file: a plain form post, an Ajax post whose progress can be polled, or
    /// the Flash uploader.
    /// </summary>
    public enum UploadMethod
    {
        Browser,
        Ajax,
        Flash
    }
}
