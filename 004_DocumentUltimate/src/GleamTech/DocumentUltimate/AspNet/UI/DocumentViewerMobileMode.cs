/*
 * When mobile mode applies. OnAny is 0, so it is the default.
 */
namespace GleamTech.DocumentUltimate.AspNet.UI
{
    public enum DocumentViewerMobileMode
    {
        OnAny,
        OnPhone,
        OnTablet,
        Never
    }
}
