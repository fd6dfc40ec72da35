using System.Text;

namespace GleamTech.AspNet.UI
{
    /// <summary>
    /// A script file of the page head; an encoding, when given, is written as its charset.
    /// </summary>
    public class JsFileTag : Tag
    {
        public JsFileTag(string url, Encoding encoding = null)
            : base("script")
        {
            Attributes.Add("type", "text/javascript");
            Attributes.Add("src", url);
            if (encoding != null)
                Attributes.Add("charset", encoding.WebName);
        }
    }
}
