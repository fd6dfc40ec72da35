using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace GleamTech.Globalization
{
    /// <summary>
    /// The texts of a culture: the entries of its language files, the most specific file first
    /// (e.g. "de-AT", "de", then the default culture's), then those of the linked languages.
    /// </summary>
    public class Language
    {
        private readonly List<LanguageFile> _languageFiles;
        private readonly List<Language> _linkedLanguages = new List<Language>();

        public Language(CultureInfo culture, List<LanguageFile> languageFiles)
        {
            Culture = culture;
            _languageFiles = languageFiles;
        }

        /// <summary>
        /// The culture asked for.
        /// </summary>
        public CultureInfo Culture { get; }

        /// <summary>
        /// The culture of the most specific file found for it.
        /// </summary>
        public CultureInfo ClosestCulture => _languageFiles[0].Culture;

        public void LinkLanguageInstance(Language language)
        {
            _linkedLanguages.Add(language);
        }

        /// <summary>
        /// The text of a key, formatted with the arguments when there are any; a key that no file
        /// has gives the key itself.
        /// </summary>
        public string GetEntry(string key, params object[] args)
        {
            var text = FindEntry(key) ?? key;
            return args != null && args.Length > 0 ? string.Format(Culture, text, args) : text;
        }

        private string FindEntry(string key)
        {
            foreach (var languageFile in _languageFiles)
                if (languageFile.Entries.TryGetValue(key, out var text))
                    return text;

            return _linkedLanguages.Select(l => l.FindEntry(key)).FirstOrDefault(t => t != null);
        }

        public DateTime GetLastModifiedTimeUtc()
        {
            return _languageFiles.Select(f => f.GetLastModifiedTimeUtc())
                .Concat(_linkedLanguages.Select(l => l.GetLastModifiedTimeUtc()))
                .DefaultIfEmpty(DateTime.MinValue).Max();
        }

        /// <summary>
        /// Writes all entries as one JSON object of key and text.
        /// </summary>
        public void WriteAsJsonTo(TextWriter writer)
        {
            var entries = new Dictionary<string, string>();
            CollectEntries(entries);
            new JsonSerializer().Serialize(writer, entries);
        }

        private void CollectEntries(Dictionary<string, string> entries)
        {
            foreach (var languageFile in _languageFiles)
                foreach (var entry in languageFile.Entries)
                    if (!entries.ContainsKey(entry.Key))
                        entries[entry.Key] = entry.Value;

            foreach (var linkedLanguage in _linkedLanguages)
                linkedLanguage.CollectEntries(entries);
        }
    }
}
