/*
 * Plain mutable record of a translator's name and email.
 */
namespace GleamTech.Globalization;

public sealed class LanguageTranslator
{
    public string Name { get; set; }
    public string Email { get; set; }

    public LanguageTranslator()
    {
    }
}
