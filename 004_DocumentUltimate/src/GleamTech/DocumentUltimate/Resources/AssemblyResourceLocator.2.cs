using GleamTech.AssemblyResolver;

namespace GleamTech.DocumentUltimate.Resources
{
    // ReSharper disable once InconsistentNaming
    internal class AssemblyResourceLocator
    {
    }
}
