/*
 * Builds and caches a Language per culture from culture files that the CultureManager base
 * locates, either in assembly resources or on disk. GetLanguage caches per instance; the builder
 * walks the culture chain up to the invariant culture and keeps the files it finds, most specific
 * first, then appends the default culture's file as the final fallback. A static registry keeps
 * managers in registration order and also by name. GetLinkedLanguage links the same culture's
 * Language from every registered manager and caches the result process-wide, so managers
 * registered later are not reflected in linked languages already built.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using GleamTech.IO;
using GleamTech.Reflection;

namespace GleamTech.Globalization;

public sealed class LanguageManager : CultureManager
{
    /// <summary>
    /// Filled lazily by GetLanguage, one entry per requested culture.
    /// </summary>
    private readonly ConcurrentDictionary<CultureInfo, Language> _languages;
    
    /// <summary>
    /// Registration order matters: the last manager registered supplies the base language in
    /// GetLinkedLanguageInternal.
    /// </summary>
    private static readonly List<LanguageManager> LinkedManagers =
	    new List<LanguageManager>();
	
    /// <summary>
    /// Names are compared ignoring case, so "Main" and "main" collide and the second Add throws
    /// ArgumentException.
    /// </summary>
    private static readonly Dictionary<string, LanguageManager> NamedManagers =
	    new Dictionary<string, LanguageManager>(StringComparer.OrdinalIgnoreCase);

    public LanguageManager(AssemblyResourceStore assemblyResourceStore,
	    string relativeLanguageFilePathTemplate, string defaultLanguageName)
		    : base(assemblyResourceStore, (BackSlashPath)relativeLanguageFilePathTemplate, defaultLanguageName, '-', null)
    {
        _languages = new ConcurrentDictionary<CultureInfo, Language>();
    }

    public LanguageManager(string physicalLanguageFilePathTemplate,
	    string defaultLanguageName)
    		: base((PhysicalPath)physicalLanguageFilePathTemplate, defaultLanguageName, '-', null)
    {
        _languages = new ConcurrentDictionary<CultureInfo, Language>();
    }

    protected override Func<CultureFile> GetLoader(CultureInfo culture,
	    AssemblyResourceStoreItem assemblyResourceStoreItem)
    {
        // Only the default culture's file gets ThrowIfFileNotFound; other cultures are loaded with
        // just the mismatch flag.
        var loadOptions = culture.Equals(DefaultCulture)
	        ? LanguageFileLoadOptions.ThrowIfFileNotFound |
	          LanguageFileLoadOptions.ThrowIfFileNameCultureMismatch
	        : LanguageFileLoadOptions.ThrowIfFileNameCultureMismatch;

        // Nothing is loaded here; the file is constructed only when the base class invokes this
        // delegate.
        return () => new LanguageFile(culture, assemblyResourceStoreItem, loadOptions);
    }

    protected override Func<CultureFile> GetLoader(CultureInfo culture, string physicalFilePath)
    {
        var loadOptions = culture.Equals(DefaultCulture)
            ? LanguageFileLoadOptions.ThrowIfFileNotFound |
              LanguageFileLoadOptions.ThrowIfFileNameCultureMismatch
            : LanguageFileLoadOptions.ThrowIfFileNameCultureMismatch;

        return () => new LanguageFile(culture, physicalFilePath, loadOptions);
    }

    public Language GetLanguage(string languageName)
    {
        return GetLanguage(CultureInfo.GetCultureInfo(languageName));
    }

    public Language GetLanguage(CultureInfo culture)
    {
        // Under concurrent first requests for one culture the builder may run more than once, but
        // only one result is stored and returned.
        return _languages.GetOrAdd(culture, GetLanguageInternal);
    }

    private Language GetLanguageInternal(CultureInfo culture)
    {
        //Get available files for the culture and its ancestor cultures.
        var languageFiles = new List<LanguageFile>();

        // For "de-AT" this visits "de-AT", then "de", and stops at the invariant culture, so the
        // invariant file is never requested.
        for (var c = culture; !c.Equals(CultureInfo.InvariantCulture); c = c.Parent)
        {
            var languageFile = (LanguageFile) GetCultureFile(c);
            // A null result means no file exists for that culture, which is allowed for
            // non-default cultures.
            if (languageFile != null)
                languageFiles.Add(languageFile);
        }

        //If no file is loaded or the last file is not default culture's file, load and use the default culture's file.
        //Default culture's file is expected to be the reference for the language, all other cultures' files are optional.
        if (languageFiles.Count == 0 ||
            !languageFiles[languageFiles.Count - 1].Culture.Equals(DefaultCulture))
        {
            var defaultCultureFile = (LanguageFile) GetCultureFile(DefaultCulture);
            if (defaultCultureFile == null)
                throw new Exception(string.Format(
                    "Language file for default culture \"{0}\" is not found!", DefaultCulture));

            languageFiles.Add(defaultCultureFile);
        }

        return new Language(culture, languageFiles);
    }
    
    public static void Register(string name, LanguageManager languageManager)
    {
	    LinkedManagers.Add(languageManager);
	    NamedManagers.Add(name, languageManager);
    }
    
    /// <summary>
    /// GetCultureInfo throws CultureNotFoundException for unrecognized names.
    /// </summary>
    public static Language GetLinkedLanguage(string languageName)
    {
	    return GetLinkedLanguage(CultureInfo.GetCultureInfo(languageName));
    }
    
    private static readonly ConcurrentDictionary<CultureInfo, Language> LinkedLanguages =
	    new ConcurrentDictionary<CultureInfo, Language>();

    public static Language GetLinkedLanguage(CultureInfo culture)
    {
	    return LinkedLanguages.GetOrAdd(culture, GetLinkedLanguageInternal);
    }
    
    private static Language GetLinkedLanguageInternal(CultureInfo culture)
    {
	    Language finalLanguage = null;
	    // With no managers registered the index is -1, the loop is skipped, and null is returned
	    // and cached.
	    var lastManagerIndex = LinkedManagers.Count - 1;

	    for (var index = lastManagerIndex; index >= 0; index--)
	    {
		    // With managers A, B and C registered in that order, C's language is the base and B's,
		    // then A's, are linked into it.
		    if (index == lastManagerIndex)
			    finalLanguage = LinkedManagers[index].GetLanguage(culture);
		    else
		    {
			    if (finalLanguage != null)
				    finalLanguage.LinkLanguageInstance(LinkedManagers[index].GetLanguage(culture));
		    }
	    }

	    return finalLanguage;
    }
    
    public static LanguageManager Get(string name)
    {
	    // The lookup ignores case and throws KeyNotFoundException for a name that was never
	    // registered.
	    return NamedManagers[name];
    }
}
