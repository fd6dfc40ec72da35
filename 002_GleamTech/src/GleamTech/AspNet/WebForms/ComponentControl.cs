using System;
using System.Linq;
using System.Web.UI;
using GleamTech.AspNet.UI;

namespace GleamTech.AspNet.WebForms
{
    /// <summary>
    /// The WebForms control of a component: the component's id is the control's client id, its
    /// head tags go to the page's PageResourceManagerControl (or before the body when the page has
    /// no server-side head), and its body is rendered in the control's place.
    /// </summary>
    [ParseChildren(true)]
    [PersistChildren(false)]
    public abstract class ComponentControl<T> : Control where T : Component
    {
        private PageResourceManagerControl _pageResourceManagerControl;

        protected ComponentControl(T component)
        {
            Component = component ?? throw new ArgumentNullException(nameof(component));
        }

        public T Component { get; }

        public string Width
        {
            get { return Component.Width; }
            set { Component.Width = value; }
        }

        public string Height
        {
            get { return Component.Height; }
            set { Component.Height = value; }
        }

        public DisplayMode DisplayMode
        {
            get { return Component.DisplayMode; }
            set { Component.DisplayMode = value; }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            Component.Id = ClientID;
            _pageResourceManagerControl = PageResourceManagerControl.Find(Page);
            _pageResourceManagerControl?.ComponentTags.AddRange(Component.GetHeadTags());
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (_pageResourceManagerControl == null)
                foreach (var tag in Component.GetHeadTags())
                    writer.WriteLine(tag);

            writer.Write(Component.RenderBody());
        }
    }
}
