/*
 * Loads localized string tables from XML and serves them by language name with fallback.
 * LanguageManager registers Language objects from embedded resources, a folder or explicit
 * sources, keyed case-insensitively, and loads each only when GetLanguage first asks for it.
 * GetLanguage tries the exact name, then its two-letter ISO form, then the default, and links in
 * the matching language from each linked manager so lookups fall through to them. Language parses
 * its Resources/StringTable file into a dictionary and resolves keys against itself first and its
 * links after. The composite methods merge a language and its links into one JavaScript stream and
 * report their newest modification time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace GleamTech.Util
{
    /// <summary>
    /// Owns the registered languages for one set of resources; managers attached through Link
    /// supply fallback strings for the same language name.
    /// </summary>
    public class LanguageManager
    {
        private readonly string _defaultLanguageName;
        private Dictionary<string, Language> _languages;
        private List<LanguageManager> _linkedLanguageManagers;
        
        public LanguageManager(string defaultLanguageName)
        {
            _defaultLanguageName = defaultLanguageName;
            _languages = new Dictionary<string, Language>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Duplicate links are ignored; the list is created on first use, so a manager with no
        /// links keeps it null, which GetLanguage checks.
        /// </summary>
        public void Link(LanguageManager linkedLanguageManager)
        {
            if (_linkedLanguageManagers == null) 
                _linkedLanguageManagers = new List<LanguageManager>();
            
            if (_linkedLanguageManagers.Contains(linkedLanguageManager))
                return;
            
            _linkedLanguageManagers.Add(linkedLanguageManager);
        }


        public void AddLanguages(
            System.Reflection.Assembly resourceAssembly,
            string resourceNamespace, 
            string resourceFolder,
            Func<string, Stream> getResourceStream, 
            Func<string, DateTime> getResourceLastModifiedTimeUtc)
        {
            string searchResourceName = GleamTech.IO.AssemblyResource.ConstructResourceName(resourceNamespace, resourceFolder);
            // Ensures the prefix ends with a dot, so it does not match resource names that merely
            // start with the same letters, such as "Ns.LangOld.en.xml" for the prefix "Ns.Lang".
            if (!searchResourceName.EndsWith("."))
                searchResourceName += ".";

            string[] allResourceNames = GleamTech.IO.AssemblyResource.GetResourceNames(resourceAssembly);
            foreach (string resourceName in allResourceNames)
            {
                if (!resourceName.StartsWith(searchResourceName, StringComparison.OrdinalIgnoreCase)) continue;
                if (!resourceName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)) continue;

                // With prefix "Ns.Languages." and resource "Ns.Languages.en-US.xml", fileName is
                // "en-US.xml", the language name is "en-US" and the path given to the callbacks is
                // the folder combined with "en-US.xml".
                string fileName = resourceName.Substring(searchResourceName.Length);
                
                string languageName = Path.GetFileNameWithoutExtension(fileName);

                string filePath = Path.Combine(resourceFolder, fileName);

                // The callbacks receive the folder-relative path rather than the resource name,
                // and each lambda captures its own filePath; nothing is read until the language is
                // loaded.
                AddLanguage(languageName, 
                    () => getResourceStream(filePath),
                    () => getResourceLastModifiedTimeUtc(filePath));
            }
        }
        
        public void AddLanguages(
            string folderPath, 
            Func<string, Stream> getResourceStream, 
            Func<string, DateTime> getResourceLastModifiedTimeUtc)
        {
            // A missing folder adds nothing and raises no error; only files directly in the folder
            // are scanned.
            if (!Directory.Exists(folderPath))
                return;
            
            foreach (string filePath in Directory.EnumerateFiles(folderPath))
            {
                if (!filePath.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                    continue;

                string languageName = Path.GetFileNameWithoutExtension(filePath);
                AddLanguage(languageName, () => getResourceStream(filePath), () => getResourceLastModifiedTimeUtc(filePath));
            }
        }

        /// <summary>
        /// A name already registered, compared case-insensitively, is ignored, so the first
        /// registration wins; every AddLanguage and AddLanguages path keeps this rule.
        /// </summary>
        public void AddLanguage(string languageName, string filePath)
        {
            if (_languages.ContainsKey(languageName))
                return;
            
            var language = new Language(languageName, filePath);
            _languages.Add(languageName, language);
        }

        public void AddLanguage(string languageName, Func<Stream> getLanguageStream, Func<DateTime> getLanguageLastModifiedTimeUtc)
        {
            if (_languages.ContainsKey(languageName))
                return;

            var language = new Language(languageName, getLanguageStream, getLanguageLastModifiedTimeUtc);
            _languages.Add(languageName, language);
        }

        /// <summary>
        /// Returns the dictionary's live key collection, so it reflects languages added later, and
        /// enumerating it while a language is being added throws.
        /// </summary>
        public IEnumerable<string> LanguageNames { get { return _languages.Keys; } }

        /// <summary>
        /// Loads the language on first request. Any exception from Load is swallowed and null
        /// returned, so a broken file sends GetLanguage on to its next fallback; the entry stays
        /// unloaded and Load runs again on the next request.
        /// </summary>
        private Language GetLanguageInternal(string name)
        {
            if (_languages.ContainsKey(name))
            {
                try
                {
                    Language requestedLanguage = _languages[name];
                    if (!requestedLanguage.IsLoaded)
                        requestedLanguage.Load();

                    return requestedLanguage;
                }
                catch
                {
                }
            }

            return null;
        }

        /// <summary>
        /// A null or empty name means the default language. "en-US" with no "en-US" entry is
        /// retried as "en", then as the default; a name that is not a known culture skips the
        /// middle step. Null is returned only when even the default cannot be found or loaded.
        /// </summary>
        public Language GetLanguage(string languageName)
        {
            if (String.IsNullOrEmpty(languageName))
                languageName = _defaultLanguageName;

            //First seach with the specified language name
            Language requestedLanguage = GetLanguageInternal(languageName);

            //If not found try with TwoLetterISOLanguageName. For example en-US will become "en"
            if (requestedLanguage == null)
            {
                try
                {
                    string twoLetterISOLanguageName = System.Globalization.CultureInfo.GetCultureInfo(languageName).TwoLetterISOLanguageName;
                    requestedLanguage = GetLanguageInternal(twoLetterISOLanguageName);
                }
                catch (System.Globalization.CultureNotFoundException)
                {
                }
            }

            //If not found get language with default resource name
            if (requestedLanguage == null)
                requestedLanguage = GetLanguageInternal(_defaultLanguageName);

            if (requestedLanguage == null)
                return null;

            // Each linked manager is asked for the originally requested name, not the one that
            // matched, and its result is linked into this language; Language.Link skips a language
            // already linked, so repeated calls do not grow the list.
            if (_linkedLanguageManagers != null)
            {
                foreach (LanguageManager linkedLanguageManager in _linkedLanguageManagers)
                    requestedLanguage.Link(linkedLanguageManager.GetLanguage(languageName));
            }

            return requestedLanguage;
        }
        
        /// <summary>
        /// The stream starts with a statement creating the jsVarName object, followed by one
        /// section per language converted from its XML by XmlToJson. Languages come from
        /// GetAllLinkedLanguages with the requested language appended last, and skinNumber counts
        /// 0, 1, 2 in that order; each section reads from GetStream when it is set and from the
        /// file at FilePath otherwise.
        /// </summary>
        public Stream GetCompositeLanguageJS(string languageName, string jsVarName)
        {
            Language language = GetLanguage(languageName);
            var languages = language.GetAllLinkedLanguages();
            languages.Add(language);

            var result = new GleamTech.IO.CompositeStream();

            var sectionNameMS = new MemoryStream();
            var sectionNameSW = new StreamWriter(sectionNameMS);
            sectionNameSW.Write("{0}={{features:{{}},activeFeature:'',languageName:'{1}'}};", jsVarName, languageName);
            sectionNameSW.Flush();

            result.AddStream(sectionNameMS);

            int skinNumber = 0;
            foreach (var linkedLanguage in languages)
            {
                Stream resourceStream = linkedLanguage.GetStream != null ? linkedLanguage.GetStream() : File.OpenRead(linkedLanguage.FilePath);
                string sectionBeginningJS = string.Format("{0}.features['{1}']={{skinNumber:{2},strings: ", jsVarName, languageName, skinNumber);
                resourceStream = XmlToJson.Convert(resourceStream, sectionBeginningJS);
                result.AddStream(resourceStream);
                skinNumber++;
            }

            return result;
        }

        /// <summary>
        /// Uses the same language order and source choice as GetCompositeLanguageJS and returns the
        /// newest timestamp, starting from DateTime.MinValue, so the result moves forward whenever
        /// any part changes.
        /// </summary>
        public DateTime GetCompositeLanguageJSLastModifiedTimeUtc(string languageName)
        {
            Language language = GetLanguage(languageName);
            var linkedLanguages = language.GetAllLinkedLanguages();
            linkedLanguages.Add(language);
            var maxResult = DateTime.MinValue;
            foreach (var linkedLanguage in linkedLanguages)
            {
                var currentResult = linkedLanguage.GetLastModifiedTimeUtc != null ? linkedLanguage.GetLastModifiedTimeUtc() : File.GetLastWriteTimeUtc(linkedLanguage.FilePath);
                if (currentResult > maxResult) maxResult = currentResult;
            }
            return maxResult;
        }
    }

    /// <summary>
    /// One named string table, read either from a file path or through stream and timestamp
    /// callbacks; each constructor sets only one of FilePath and GetStream.
    /// </summary>
    public class Language
    {
        private Dictionary<string, string> _strings;
        private List<Language> _linkedLanguages;

        public Language(string name, string filePath)
        {
            Name = name;
            FilePath = filePath;
            _strings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        public Language(string name, Func<Stream> getLanguageStream, Func<DateTime> getLanguageLastModifiedTimeUtc)
        {
            Name = name;
            GetStream = getLanguageStream;
            GetLastModifiedTimeUtc = getLanguageLastModifiedTimeUtc;
            _strings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        public void Link(Language linkedLanguage)
        {
            if (_linkedLanguages == null)
                _linkedLanguages = new List<Language>();

            if (_linkedLanguages.Contains(linkedLanguage))
                return;

            _linkedLanguages.Add(linkedLanguage);
        }


        public string Name { get; private set; }

        public string FilePath { get; private set; }
        
        public bool IsLoaded { get; private set; }

        public Func<Stream> GetStream { get; private set; }

        public Func<DateTime> GetLastModifiedTimeUtc { get; private set; }

        /// <summary>
        /// Searches this table, then each linked language in link order, recursing into their
        /// links, and returns the first match. Linked languages are searched whether or not they
        /// are loaded, and an unloaded one has an empty table.
        /// </summary>
        internal bool GetText(string key, out string text)
        {
            if (_strings.TryGetValue(key, out text))
                return true;

            if (_linkedLanguages != null)
            {
                foreach (Language language in _linkedLanguages)
                {
                    if (language.GetText(key, out text))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Throws if Load has not finished or the key is found nowhere in the link chain. The text
        /// goes through String.Format only when replacements are given, so a stored "{0} files"
        /// with 3 yields "3 files", while braces in text requested without arguments come back
        /// unchanged.
        /// </summary>
        public string GetString(string key, params object[] replacements)
        {
            if (!IsLoaded)
                throw new ApplicationException("Language file has not been loaded yet.");

            string text;
            if (!GetText(key, out text))
                throw new ApplicationException("No value found for the specified resource key.");
            
            if (replacements.Length > 0)
                return String.Format(text, replacements);
            else
                return text; 
        }

        /// <summary>
        /// Adds each linked language after its own links, depth first: if A links B and B links C,
        /// A's list is [C, B]. A language reached along two paths is added twice.
        /// </summary>
        internal void GetLinkedLanguagesInternal(List<Language> linkedLanguages)
        {
            if (_linkedLanguages != null)
            {
                foreach (Language linkedLanguage in _linkedLanguages)
                {
                    linkedLanguage.GetLinkedLanguagesInternal(linkedLanguages);
                    linkedLanguages.Add(linkedLanguage);
                }                
            }
        }

        /// <summary>
        /// The list excludes this language; GetCompositeLanguageJS and its timestamp counterpart
        /// append it themselves.
        /// </summary>
        public List<Language> GetAllLinkedLanguages()
        {
            var linkedLanguages = new List<Language>();
            GetLinkedLanguagesInternal(linkedLanguages);

            return linkedLanguages;
        }

        /// <summary>
        /// Prefers GetStream when it is set and otherwise opens FilePath; the second using accepts
        /// a null stream and then disposes nothing. Expects a Resources root holding a StringTable
        /// of String elements, each with an ID attribute.
        /// </summary>
        public void Load()
        {
            _strings.Clear();
            Stream resourceStream = GetStream == null ? null : GetStream();
            using (XmlTextReader xmlTextReader = resourceStream == null ? new XmlTextReader(FilePath) : new XmlTextReader(resourceStream))
            using (resourceStream)
            {
                // Stops the reader from resolving external DTDs or entities referenced by the
                // file.
                xmlTextReader.XmlResolver = null;

                // Moves onto the first node; ReadStartElement then skips any declaration or
                // whitespace before checking for Resources.
                xmlTextReader.Read();

                xmlTextReader.ReadStartElement("Resources");

                _strings.Clear();

                xmlTextReader.ReadStartElement("StringTable");

                xmlTextReader.MoveToContent();
                // Reads String elements until the StringTable end tag; MoveToContent after each
                // one skips whitespace and comments, so the check sees either the next element or
                // the end tag.
                while (xmlTextReader.NodeType != XmlNodeType.EndElement)
                {
                    string keyValue = xmlTextReader.GetAttribute("ID");
                    string textValue = xmlTextReader.ReadElementString("String");
                    xmlTextReader.MoveToContent();

                    // A repeated ID, compared case-insensitively, makes Add throw, so the load
                    // fails and IsLoaded stays false.
                    _strings.Add(keyValue, textValue);
                }
                
                // Closes StringTable, then Resources.
                xmlTextReader.ReadEndElement();
                xmlTextReader.ReadEndElement();
                xmlTextReader.Close();
            }

            // Set only after the whole table has been parsed, so a failed Load leaves the language
            // marked unloaded.
            IsLoaded = true;
        }
    }
}
