/*
 * Plain enum, not flags: Both (3) equals Load | Save numerically, and Either is 4.
 */
namespace GleamTech.DocumentUltimate
{
	public enum DocumentFormatSupport
	{
		None = 0,
		Load = 1,
		Save = 2,
		Both = 3,
		Either = 4
	}
}
