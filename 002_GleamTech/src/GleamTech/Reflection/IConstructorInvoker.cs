using System;

namespace GleamTech.Reflection
{
    /// <summary>
    /// FastReflection constructor invoker interface.
    /// </summary>
    public interface IConstructorInvoker
    {
        /// <summary>
        /// Performs the invocation over specified parameters.
        /// </summary>
        /// <param name="parameters">Invocation parameters.</param>
        /// <returns>Invocation reult.</returns>
        Object Invoke(params Object[] parameters);
    }
}
