namespace GleamTech.Reflection
{
    /// <summary>
    /// An embedded resource of an assembly, by its manifest resource name.
    /// </summary>
    public class AssemblyResource
    {
        internal AssemblyResource(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
