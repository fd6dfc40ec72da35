/*
 * Builds argument exceptions whose messages come from the Strings resources, returning them for
 * the caller to throw.
 */
using System;
using GleamTech.Resources;

namespace GleamTech.Util
{
    public static class ExceptionUtil
    {
        /// <summary>
        /// ArgumentNullException takes the parameter name first and the message second, the reverse
        /// of ArgumentException below, so the argument order differs between these helpers.
        /// </summary>
        public static ArgumentNullException ParameterNull(string parameterName)
        {
            return new ArgumentNullException(parameterName, Strings.Arguments_ParameterNull);
        }

        public static ArgumentException ParameterEmptyString(string parameterName)
        {
            return new ArgumentException(Strings.Arguments_ParameterEmptyString, parameterName);
        }

        public static ArgumentException ParameterEmptyArray(string parameterName)
        {
            return new ArgumentException(Strings.Arguments_ParameterEmptyArray, parameterName);
        }

        public static ArgumentException ParameterInvalid(string parameterName, string message)
        {
            return new ArgumentException(message, parameterName);
        }

    }
}
