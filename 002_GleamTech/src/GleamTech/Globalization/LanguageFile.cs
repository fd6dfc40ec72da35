using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using GleamTech.Reflection;

namespace GleamTech.Globalization
{
    /// <summary>
    /// A language file: entries by key, in XML
    /// <c>&lt;Resources culture="en"&gt;&lt;StringTable&gt;&lt;String ID="key"&gt;text&lt;/String&gt;...</c>
    /// (the culture attribute is optional). The entries are always read; the Throw flags of the
    /// options decide whether a missing file, or a file naming another culture, is an error.
    /// </summary>
    public class LanguageFile : CultureFile
    {
        public LanguageFile(CultureInfo culture, AssemblyResourceStoreItem assemblyResourceStoreItem, LanguageFileLoadOptions loadOptions)
            : base(culture, assemblyResourceStoreItem)
        {
            Load(loadOptions);
        }

        public LanguageFile(CultureInfo culture, string physicalFilePath, LanguageFileLoadOptions loadOptions)
            : base(culture, physicalFilePath)
        {
            Load(loadOptions);
        }

        public IDictionary<string, string> Entries { get; } = new Dictionary<string, string>();

        private void Load(LanguageFileLoadOptions loadOptions)
        {
            if (!Exists)
            {
                if ((loadOptions & LanguageFileLoadOptions.ThrowIfFileNotFound) != 0)
                    throw new LanguageFileException("Language file for culture \"" + Culture.Name + "\" is not found.");
                return;
            }

            var document = new XmlDocument { XmlResolver = null };
            using (var stream = GetStream())
                document.Load(stream);

            var fileCulture = document.DocumentElement?.GetAttribute("culture");
            if (!string.IsNullOrEmpty(fileCulture) && (loadOptions & LanguageFileLoadOptions.ThrowIfFileNameCultureMismatch) != 0
                                                   && !string.Equals(fileCulture, Culture.Name, System.StringComparison.OrdinalIgnoreCase))
                throw new LanguageFileException("Language file for culture \"" + Culture.Name + "\" is of culture \"" + fileCulture + "\".");

            foreach (XmlElement element in document.SelectNodes("/Resources/StringTable/String"))
                Entries[element.GetAttribute("ID")] = element.InnerText;
        }
    }
}
