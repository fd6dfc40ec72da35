using GleamTech.AspNet.WebForms;
using System.ComponentModel;
using System.Web.UI;

namespace GleamTech.Examples
{
    /// <summary>
    /// Example Explorer control.
    /// </summary>
    [ToolboxData("<{0}:ExampleExplorerControl runat=\"server\"></{0}:ExampleExplorerControl>")]
    public sealed class ExampleExplorerControl : StatefulComponentControl<ExampleExplorer>
    {
        #region Constructors

        /// <summary>
        /// Constructs a new instance of 
        /// <see cref="ExampleExplorerControl" />.
        /// </summary>
        public ExampleExplorerControl(ExampleExplorer exampleExplorer) : base(exampleExplorer)
        {
        }

        /// <summary>
        /// Constructs a new instance of 
        /// <see cref="ExampleExplorerControl" />.
        /// </summary>
        public ExampleExplorerControl() : this(new ExampleExplorer())
        {
        }

        /// <summary>
        /// Constructs a new instance of 
        /// <see cref="ExampleExplorerControl" />.
        /// </summary>
        /// <param name="configuration">
        /// An <see cref="ExamplesConfiguration" /> object that includes 
        /// predefined configuration instructions to initialize this instance.
        /// </param>
        public ExampleExplorerControl(ExamplesConfiguration configuration) : this(new ExampleExplorer(configuration))
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the navigation title which is located in navigation 
        /// header.
        /// </summary>
        public string NavigationTitle
        {
            // Each property forwards to the wrapped ExampleExplorer, so values set here and values
            // set on the component directly are the same state.
            get { return Component.NavigationTitle; }
            set { Component.NavigationTitle = value; }
        }

        /// <summary>
        /// Gets or sets the version title which is located in navigation header.
        /// </summary>
        public string VersionTitle
        {
            // The version title is shown in the navigation header next to the navigation title.
            get { return Component.VersionTitle; }
            set { Component.VersionTitle = value; }
        }

        /// <summary>
        /// Gets or sets an array of <see cref="ExampleBase" /> which will be 
        /// displayed in navigation menu.
        /// </summary>
        public ExampleBase[] Examples
        {
            // The array is passed through as is, without a copy, so changing its items later
            // affects the component's menu too.
            get { return Component.Examples; }
            set { Component.Examples = value; }
        }

        /// <summary>
        /// Gets or sets active example project name.
        /// </summary>
        public string ExampleProjectName
        {
            // This name selects the active project, so it should match one of the entries in
            // ExampleProjects.
            get { return Component.ExampleProjectName; }
            set { Component.ExampleProjectName = value; }
        }

        /// <summary>
        /// Gets or sets an array of <see cref="ExampleProject" /> which will 
        /// be displayed in example project's selection dropdown.
        /// </summary>
        public ExampleProject[] ExampleProjects
        {
            // These entries fill the project selection dropdown; the array reference is stored on
            // the component directly.
            get { return Component.ExampleProjects; }
            set { Component.ExampleProjects = value; }
        }


        #endregion
    }
}
