/*
 * Rotation scope. AllPages is 0 and the default; CurrentPage is 1.
 */
namespace GleamTech.DocumentUltimate.AspNet.UI
{
    public enum DocumentViewerPageRotationMode
    {
        AllPages,
        CurrentPage
    }
}
