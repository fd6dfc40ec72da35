/*
 * Renders the example explorer page and decides which source files its handler may serve. During
 * WriteProperties, each example's SourceFiles are merged into the component state's AllowedFiles.
 * The handler URL, the titles, the examples and the projects are then written as client
 * properties, with their "~/" URLs resolved first. The page body starts with a div whose id is the
 * component Id, followed by the base tags. The stylesheet and script come from the embedded
 * "examples" resource store.
 */
using System.Linq;
using GleamTech.AspNet;
using GleamTech.AspNet.UI;
using GleamTech.Reflection;

namespace GleamTech.Examples
{
    /// <summary>
    /// A page of examples: a menu of the examples, the page of the chosen one, and its source files
    /// (read through ExampleExplorerHandler.GetFileContents, which allows only the files listed
    /// here).
    /// </summary>
    public class ExampleExplorer : StatefulComponent<ExampleExplorerState>
    {
        internal static readonly AssemblyResourceStore AssemblyResourceStore = new AssemblyResourceStore("examples", typeof(ExampleExplorer));

        private readonly ExamplesConfiguration _configuration;

        public ExampleExplorer()
            : this(new ExamplesConfiguration())
        {
        }

        public ExampleExplorer(ExamplesConfiguration configuration)
        {
            _configuration = configuration;
            // The parameterless constructor chains here, so both constructors set the viewport
            // display mode.
            DisplayMode = DisplayMode.Viewport;
        }

        public string NavigationTitle { get; set; }

        public string VersionTitle { get; set; }

        public ExampleBase[] Examples { get; set; } = new ExampleBase[0];

        public string ExampleProjectName { get; set; }

        public ExampleProject[] ExampleProjects { get; set; } = new ExampleProject[0];

        protected override void WriteProperties(PropertyWriter propertyWriter)
        {
            base.WriteProperties(propertyWriter);

            // AllowedFiles only grows on each render, and it is a set: a file listed by two
            // examples is stored once, and names that differ only in case count as one under the
            // set's comparer.
            foreach (var example in Examples)
                State.AllowedFiles.UnionWith(example.SourceFiles);

            propertyWriter.Write("handlerUrl", (string)HandlerRouter.GetUrl<ExampleExplorerHandler>());
            propertyWriter.Write("navigationTitle", NavigationTitle);
            propertyWriter.Write("versionTitle", VersionTitle);
            // Only the page URL is resolved; files are sent exactly as listed, the same strings
            // just added to AllowedFiles.
            propertyWriter.WriteObject("examples", Examples.Select(e => new
            {
                title = e.Title,
                url = (string)Hosting.ResolveVirtualPath(e.Url),
                files = e.SourceFiles
            }));
            propertyWriter.Write("projectName", ExampleProjectName);
            propertyWriter.WriteObject("projects", ExampleProjects.Select(p => new { name = p.Name, url = (string)Hosting.ResolveVirtualPath(p.Url) }));
        }

        protected override Tag[] GetBodyTags()
        {
            var container = new Tag("div");
            container.Attributes.Add("id", Id);
            // The div carrying the component Id goes first, ahead of whatever body tags the base
            // adds.
            return new[] { container }.Concat(base.GetBodyTags()).ToArray();
        }

        protected override MetaTag[] GetMetaTags()
        {
            return new MetaTag[0];
        }

        protected override CssFileTag[] GetCssFileTags()
        {
            return new[] { new CssFileTag(ResourceManager.GetUrl(AssemblyResourceStore, "ExampleExplorer.css")) };
        }

        protected override JsFileTag[] GetJsFileTags()
        {
            return new[] { new JsFileTag(ResourceManager.GetUrl(AssemblyResourceStore, "ExampleExplorer.js")) };
        }
    }
}
