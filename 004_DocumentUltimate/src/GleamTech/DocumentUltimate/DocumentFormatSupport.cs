/*
 * Load and Save combine to Both (3 = 1|2). Either, 4, is a separate value.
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
