/*
 * Declares an internal class whose only member is an empty public constructor.
 */
namespace GleamTech.DocumentUltimate.Resources
{
	internal class AssemblyResourceLocator
	{
		public AssemblyResourceLocator()
		{
		}
	}
}
