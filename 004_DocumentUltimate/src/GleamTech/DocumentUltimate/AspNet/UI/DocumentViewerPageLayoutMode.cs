/*
 * Six layouts numbered 0 to 5 in order. Continuous is the default.
 */
namespace GleamTech.DocumentUltimate.AspNet.UI
{
    public enum DocumentViewerPageLayoutMode
    {
        Continuous,
        Single,
        FacingContinuous,
        Facing,
        FacingCoverContinuous,
        FacingCover
    }
}
