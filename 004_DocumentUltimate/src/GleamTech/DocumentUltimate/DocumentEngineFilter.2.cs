/*
 * Three filter modes numbered 0 to 2: None, All and Any.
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
