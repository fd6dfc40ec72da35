/*
 * SameSite cookie modes; None is 0, so it is the default value.
 */
namespace GleamTech.AspNet
{
    public enum SameSiteMode
    {
        None,
        Lax,
        Strict
    }
}
