using System;

namespace GleamTech.AspNet
{
    /// <summary>
    /// A ComponentHandler does not restore the component state before the call; the method does it itself.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JsonMethodCustomStateAttribute : Attribute
    {
    }
}
