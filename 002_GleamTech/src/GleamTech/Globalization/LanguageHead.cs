/*
 * Plain mutable holder pairing two translator records with two dates; it has no behavior of its
 * own.
 */
using System;

namespace GleamTech.Globalization;

public sealed class LanguageHead
{
    public LanguageTranslator FirstAuthor { get; set; }
    public LanguageTranslator LastTranslator { get; set; }
    public DateTime CreationDate { get; set; }
    public DateTime RevisionDate { get; set; }

    public LanguageHead()
    {
    }
}
