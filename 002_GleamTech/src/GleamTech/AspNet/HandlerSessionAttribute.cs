using System;

namespace GleamTech.AspNet
{
    /// <summary>
    /// Gives a handler class, or one method of a JsonMethodHandler, session state. A method's
    /// attribute wins over its class's; without either the request has no session.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true)]
    public sealed class HandlerSessionAttribute : Attribute
    {
        public HandlerSessionAttribute(HandlerSessionMode mode)
        {
            Mode = mode;
        }

        public HandlerSessionMode Mode { get; }
    }
}
