/*
 * Vertical placement. Top is 0 and the default; Center comes last at 2.
 */
namespace GleamTech.DocumentUltimate
{
    public enum VerticalAlignment
    {
        Top,
        Bottom,
        Center
    }
}
