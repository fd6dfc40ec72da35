/*
 * Horizontal placement, with implicit values Left 0, Right 1 and Center 2.
 */
namespace GleamTech.DocumentUltimate
{
    public enum HorizontalAlignment
    {
        Left,
        Right,
        Center
    }
}
