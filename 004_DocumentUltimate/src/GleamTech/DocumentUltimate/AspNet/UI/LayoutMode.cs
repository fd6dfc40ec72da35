/*
 * Two plain enums. Continuous and FitWidth are 0, so default() yields them.
 */
namespace GleamTech.DocumentUltimate.AspNet.UI
{
	public enum LayoutMode
	{
		Continuous = 0,
		Single = 1,
		FacingContinuous = 2,
		Facing = 3,
		FacingCoverContinuous = 4,
		FacingCover = 5
	}

	public enum FitMode
	{
		FitWidth = 0,
		FitPage = 1,
		Zoom = 2
	}
}
