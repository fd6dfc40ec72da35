/*
 * Sealed exception that carries a message and, optionally, the inner exception that caused it.
 */
using System;

namespace GleamTech.Globalization;

public sealed class LanguageFileException : Exception
{
    public LanguageFileException(string message) : base(message)
    {
    }

    public LanguageFileException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
