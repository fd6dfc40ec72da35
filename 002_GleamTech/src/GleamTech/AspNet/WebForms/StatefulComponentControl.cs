using GleamTech.AspNet.UI;

namespace GleamTech.AspNet.WebForms
{
    /// <summary>
    /// The WebForms control of a stateful component (its state is kept when it is rendered).
    /// </summary>
    public abstract class StatefulComponentControl<T> : ComponentControl<T> where T : Component
    {
        protected StatefulComponentControl(T component)
            : base(component)
        {
        }
    }
}
