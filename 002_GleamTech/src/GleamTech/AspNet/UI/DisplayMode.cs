namespace GleamTech.AspNet.UI
{
    public enum DisplayMode
    {
        /// <summary>
        /// InPlace is zero and is therefore the default mode.
        /// </summary>
        InPlace,
        Panel,
        Window,
        Viewport,
        /// <summary>
        /// Fills its container (the component's own width and height are not used).
        /// </summary>
        Full
    }
}
