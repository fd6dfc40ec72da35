/*
 * Declares an empty internal class with no fields or methods.
 */
namespace GleamTech.FileVista.Resources
{
    internal class AssemblyResourceLocator
    {
    }
}
