using System.Collections.Generic;
using System.Text;
using System.Web;

namespace GleamTech.AspNet.UI
{
    /// <summary>
    /// An HTML element written into a page. Tags marked IsLast go after the other tags of their
    /// kind in the page head.
    /// </summary>
    public class Tag
    {
        private static readonly HashSet<string> VoidElements = new HashSet<string> { "meta", "link", "base", "br", "img", "input" };

        public Tag(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public Dictionary<string, string> Attributes { get; } = new Dictionary<string, string>();

        public string InnerHtml { get; set; }

        public bool IsLast { get; set; }

        public override string ToString()
        {
            var html = new StringBuilder("<").Append(Name);
            foreach (var attribute in Attributes)
                html.Append(' ').Append(attribute.Key).Append("=\"").Append(HttpUtility.HtmlAttributeEncode(attribute.Value)).Append('"');

            if (VoidElements.Contains(Name))
                return html.Append(" />").ToString();

            return html.Append('>').Append(InnerHtml).Append("</").Append(Name).Append('>').ToString();
        }
    }
}
