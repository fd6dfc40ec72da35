namespace GleamTech.Examples
{
    /// <summary>
    /// An example in the explorer's menu: its page, and the source files the explorer may show.
    /// Paths are application-relative ("~/Examples/Viewer/Default.aspx").
    /// </summary>
    public class ExampleBase
    {
        public string Title { get; set; }

        public string Url { get; set; }

        public string[] SourceFiles { get; set; } = new string[0];
    }
}
