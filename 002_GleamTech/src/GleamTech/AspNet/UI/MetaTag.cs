namespace GleamTech.AspNet.UI
{
    /// <summary>
    /// A meta element of the page head.
    /// </summary>
    public class MetaTag : Tag
    {
        public MetaTag()
            : base("meta")
        {
        }
    }
}
