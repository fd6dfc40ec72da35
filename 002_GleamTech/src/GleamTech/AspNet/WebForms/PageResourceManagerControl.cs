using System;
using System.Collections.Generic;
using System.Web.UI;
using GleamTech.AspNet.UI;

namespace GleamTech.AspNet.WebForms
{
    /// <summary>
    /// Writes the tags of the page head: the CSS and script files added to it and those of the
    /// components on the page, each once, in order (TagCollector). Put one into the page head; a
    /// component control adds one to a server-side head when the page has none.
    /// </summary>
    public class PageResourceManagerControl : Control
    {
        private static readonly object ItemKey = typeof(PageResourceManagerControl);

        public List<JsFileTag> JsFileTags { get; } = new List<JsFileTag>();

        public List<CssFileTag> CssFileTags { get; } = new List<CssFileTag>();

        internal List<Tag> ComponentTags { get; } = new List<Tag>();

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Page.Items[ItemKey] = this;
        }

        /// <summary>
        /// The page's control, adding one to the page head if there is none and the head runs at
        /// the server; null otherwise.
        /// </summary>
        internal static PageResourceManagerControl Find(Page page)
        {
            if (page.Items[ItemKey] is PageResourceManagerControl control)
                return control;

            if (page.Header == null)
                return null;

            control = new PageResourceManagerControl();
            page.Header.Controls.Add(control);
            page.Items[ItemKey] = control;
            return control;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            var tagCollector = new TagCollector();
            foreach (var tag in CssFileTags)
                tagCollector.AddTag(tag);
            foreach (var tag in JsFileTags)
                tagCollector.AddTag(tag);
            foreach (var tag in ComponentTags)
                tagCollector.AddTag(tag);

            foreach (var tag in tagCollector.GetTags())
                writer.WriteLine(tag);
        }
    }
}
