/*
 * Gives the example explorer control its list of two examples, the document viewer and the
 * document converter, each with a title, the app-relative URL of its page and the paths of the
 * source files shown for it.
 */
using System;
using System.Web.UI;
using GleamTech.Examples;

namespace DocumentUltimate.Examples
{
    /// <summary>
    /// The example explorer with the two examples and their source files.
    /// </summary>
    public class DefaultPage : Page
    {
        protected ExampleExplorerControl exampleExplorer;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Assigned on every request, postbacks included, since there is no IsPostBack check.
            exampleExplorer.Examples = new[]
            {
                new ExampleBase
                {
                    Title = "Document viewer",
                    Url = "~/Examples/Viewer/Default.aspx",
                    SourceFiles = new[] { "Examples/Viewer/Default.aspx", "Examples/Viewer/Default.aspx.cs" }
                },
                new ExampleBase
                {
                    Title = "Document converter",
                    Url = "~/Examples/Converter/Default.aspx",
                    SourceFiles = new[] { "Examples/Converter/Default.aspx", "Examples/Converter/Default.aspx.cs" }
                }
            };
        }
    }
}
