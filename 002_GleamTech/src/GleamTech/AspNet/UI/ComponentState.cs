using System;
using System.Globalization;

namespace GleamTech.AspNet.UI
{
    /// <summary>
    /// What the handler of a component needs to know of it between requests. It is kept in the
    /// session under its Id when the component is rendered (see ComponentStateManager).
    /// </summary>
    public class ComponentState
    {
        public string Id { get; } = Guid.NewGuid().ToString("N");

        public string DisplayCulture { get; set; } = CultureInfo.CurrentUICulture.Name;

        public string FormatCulture { get; set; } = CultureInfo.CurrentCulture.Name;

        public bool DebugMode { get; set; }
    }
}
