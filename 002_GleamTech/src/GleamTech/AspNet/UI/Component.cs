using System.Collections.Generic;
using System.Linq;

namespace GleamTech.AspNet.UI
{
    /// <summary>
    /// A server-side component with a client object. The body of its page is a script that
    /// creates the client object with the properties written by WriteProperties: an Ext class
    /// (ExtClass) when UsesExt is set, otherwise the script class named like the component's
    /// type. The files it needs (meta, CSS and script tags) go into the page head.
    /// </summary>
    public abstract class Component
    {
        public string Id { get; set; } = "component";

        public string Width { get; set; } = "800px";

        public string Height { get; set; } = "600px";

        public DisplayMode DisplayMode { get; set; }

        public bool UsesExt { get; set; }

        public string ExtClass { get; set; }

        protected virtual void WriteProperties(PropertyWriter propertyWriter)
        {
            propertyWriter.Write("id", Id);
            propertyWriter.Write("displayMode", DisplayMode.ToString());
            propertyWriter.Write("width", Width);
            propertyWriter.Write("height", Height);
        }

        protected virtual Tag[] GetBodyTags()
        {
            var propertyWriter = new PropertyWriter();
            WriteProperties(propertyWriter);

            var script = new Tag("script");
            script.Attributes.Add("type", "text/javascript");
            script.InnerHtml = UsesExt
                ? "Ext.onReady(function () { Ext.create(\"" + ExtClass + "\", " + propertyWriter + "); });"
                : "(function () { var create = function () { new " + GetType().FullName + "(" + propertyWriter + "); };"
                  + " if (document.readyState === \"loading\") document.addEventListener(\"DOMContentLoaded\", create); else create(); })();";

            return new[] { script };
        }

        protected abstract MetaTag[] GetMetaTags();

        protected abstract CssFileTag[] GetCssFileTags();

        protected abstract JsFileTag[] GetJsFileTags();

        /// <summary>
        /// The tags for the page head: meta tags, then style sheets, then scripts.
        /// </summary>
        internal IEnumerable<Tag> GetHeadTags()
        {
            return GetMetaTags().Cast<Tag>().Concat(GetCssFileTags()).Concat(GetJsFileTags());
        }

        /// <summary>
        /// The HTML of the component's place in the page body.
        /// </summary>
        public string RenderBody()
        {
            return string.Concat(GetBodyTags().Select(t => t.ToString()));
        }
    }
}
