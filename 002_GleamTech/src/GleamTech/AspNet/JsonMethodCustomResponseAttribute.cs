using System;

namespace GleamTech.AspNet
{
    /// <summary>
    /// The method writes the response itself; its return value is not sent as JSON and its errors go to the host.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JsonMethodCustomResponseAttribute : Attribute
    {
    }
}
