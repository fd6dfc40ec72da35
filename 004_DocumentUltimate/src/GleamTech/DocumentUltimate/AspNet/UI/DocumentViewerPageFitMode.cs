/*
 * Page sizing choices. FitWidth is implicitly 0, so it is the default.
 */
namespace GleamTech.DocumentUltimate.AspNet.UI
{
    public enum DocumentViewerPageFitMode
    {
        FitWidth,
        FitPage,
        Zoom
    }
}
