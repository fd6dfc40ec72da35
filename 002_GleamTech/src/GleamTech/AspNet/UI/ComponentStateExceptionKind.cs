
/*
 * General is 0, so it is the default when no kind is set.
 */
namespace GleamTech.AspNet.UI
{
    public enum ComponentStateExceptionKind
    {
        General,
        SessionExpired,
        StateNotFound
    }
}
