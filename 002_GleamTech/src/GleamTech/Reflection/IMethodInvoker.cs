using System;

namespace GleamTech.Reflection
{
    /// <summary>
    /// FastReflection method invoker interface.
    /// </summary>
    public interface IMethodInvoker
    {
        /// <summary>
        /// Performs the invocation by using the instance specified over specified parameters.
        /// </summary>
        /// <param name="instance">Instance invocation should be performed on.</param>
        /// <param name="parameters">Invocation parameters.</param>
        /// <returns>Invocation reult.</returns>
        Object Invoke(Object instance, params Object[] parameters);
    }
}
