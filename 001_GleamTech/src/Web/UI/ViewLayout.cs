namespace GleamTech.Web.UI
{
    /// <summary>
    /// How the file list shows its items; stored by name in FileVista's ViewLayout setting.
    /// </summary>
    public enum ViewLayout
    {
        LargeIcons,
        MediumIcons,
        SmallIcons,
        List,
        Details
    }
}
