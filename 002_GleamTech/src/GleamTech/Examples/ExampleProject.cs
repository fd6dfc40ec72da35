namespace GleamTech.Examples
{
    /// <summary>
    /// An example project (e.g. another site with the same examples) offered in the explorer's
    /// project selection.
    /// </summary>
    public class ExampleProject
    {
        public string Name { get; set; }

        public string Url { get; set; }
    }
}
