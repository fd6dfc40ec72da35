using System;

namespace GleamTech.AspNet
{
    /// <summary>
    /// The method may also be called with GET (parameters in the query string); other methods need POST.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JsonMethodAllowGetAttribute : Attribute
    {
    }
}
