namespace GleamTech.AspNet.UI
{
    /// <summary>
    /// A style sheet link of the page head.
    /// </summary>
    public class CssFileTag : Tag
    {
        public CssFileTag(string url)
            : base("link")
        {
            Attributes.Add("rel", "stylesheet");
            Attributes.Add("type", "text/css");
            Attributes.Add("href", url);
        }
    }
}
