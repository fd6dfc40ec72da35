/*
 * Exception type for resolver failures, with optional inner exception carrying the underlying
 * cause.
 */
using System;

namespace GleamTech.AssemblyResolver
{
    public class AssemblyResolverException : Exception
    {
        public AssemblyResolverException(string message)
            : base(message)
        {
        }

        public AssemblyResolverException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
