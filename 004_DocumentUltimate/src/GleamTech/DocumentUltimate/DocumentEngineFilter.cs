/*
 * Three filter modes. None is 0, so it is the default.
 */
namespace GleamTech.DocumentUltimate
{
    public enum DocumentEngineFilter
    {
        None = 0,
        All = 1,
        Any = 2
    }
}
