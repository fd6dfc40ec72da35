/*
 * Three plain enums share one numbering: 0 means Left or Top, 1 Right or Bottom, and 2 Center.
 */
namespace GleamTech.DocumentUltimate
{
	public enum TextAlignment
	{
		Left = 0,
		Right = 1,
		Center = 2,
	}

	public enum VerticalAlignment
	{
		Top = 0,
		Bottom = 1,
		Center = 2,
	}

	public enum HorizontalAlignment
	{
		Left = 0,
		Right = 1,
		Center = 2,
	}
}
