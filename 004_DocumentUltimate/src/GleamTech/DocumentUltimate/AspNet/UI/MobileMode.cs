/*
 * Plain enum, not flags; OnAny is 0, so it is the default value.
 */
namespace GleamTech.DocumentUltimate.AspNet.UI
{
	public enum MobileMode
	{
		OnAny = 0,
		OnPhone = 1,
		OnTablet = 2,
		Never = 3,
	}
}
