using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GleamTech.IO;
using GleamTech.Reflection;

namespace GleamTech.Globalization
{
    /// <summary>
    /// Files per culture (e.g. translations) found by a file path template with "{culture}"
    /// (e.g. <c>i18n\translation-{culture}.json</c>), among the resources of a store or on disk.
    /// In the file names a culture's parts are joined by the separator ("pt-BR" with '_' is
    /// "pt_BR"). The default culture is the one to fall back on.
    /// </summary>
    public class CultureManager
    {
        private const string CulturePlaceholder = "{culture}";

        private readonly AssemblyResourceStore _assemblyResourceStore;
        private readonly string _filePathTemplate;
        private readonly char _separator;
        private readonly Func<CultureInfo, bool> _cultureFilter;
        private readonly ConcurrentDictionary<CultureInfo, Lazy<CultureFile>> _cultureFiles = new ConcurrentDictionary<CultureInfo, Lazy<CultureFile>>();
        private readonly Lazy<CultureInfo[]> _cultures;

        /// <summary>
        /// cultureFilter, when given, tells which of the cultures found are offered.
        /// </summary>
        public CultureManager(AssemblyResourceStore assemblyResourceStore, BackSlashPath relativeFilePathTemplate, string defaultCultureName,
            char separator = '-', Func<CultureInfo, bool> cultureFilter = null)
            : this((string)relativeFilePathTemplate, defaultCultureName, separator, cultureFilter)
        {
            _assemblyResourceStore = assemblyResourceStore ?? throw new ArgumentNullException(nameof(assemblyResourceStore));
        }

        public CultureManager(PhysicalPath physicalFilePathTemplate, string defaultCultureName, char separator = '-', Func<CultureInfo, bool> cultureFilter = null)
            : this((string)physicalFilePathTemplate, defaultCultureName, separator, cultureFilter)
        {
        }

        private CultureManager(string filePathTemplate, string defaultCultureName, char separator, Func<CultureInfo, bool> cultureFilter)
        {
            if (filePathTemplate == null || !filePathTemplate.Contains(CulturePlaceholder))
                throw new ArgumentException("The file path template must contain " + CulturePlaceholder + ".");

            _filePathTemplate = filePathTemplate;
            _separator = separator;
            _cultureFilter = cultureFilter;
            DefaultCulture = CultureInfo.GetCultureInfo(defaultCultureName);
            _cultures = new Lazy<CultureInfo[]>(FindCultures);
        }

        public CultureInfo DefaultCulture { get; }

        /// <summary>
        /// The cultures that have a file, by name.
        /// </summary>
        public IEnumerable<CultureInfo> Cultures => _cultures.Value;

        /// <summary>
        /// The specific cultures of the system, for choosing a format culture, by display name.
        /// </summary>
        public static IEnumerable<CultureInfo> SystemFormatCultures =>
            CultureInfo.GetCultures(CultureTypes.SpecificCultures).OrderBy(c => c.DisplayName, StringComparer.CurrentCultureIgnoreCase);

        /// <summary>
        /// The culture itself or its nearest parent that has a file ("de-AT" gives "de" when only
        /// "de" has one). When none has, null if nullIfNotFound, else the default culture.
        /// </summary>
        public CultureInfo FindClosestCulture(CultureInfo culture, bool nullIfNotFound)
        {
            for (var c = culture ?? CultureInfo.InvariantCulture; !c.Equals(CultureInfo.InvariantCulture); c = c.Parent)
            {
                if (Cultures.Contains(c))
                    return c;
            }

            return nullIfNotFound ? null : DefaultCulture;
        }

        /// <summary>
        /// An unknown or empty culture name counts as a culture without file.
        /// </summary>
        public CultureInfo FindClosestCulture(string cultureName, bool nullIfNotFound)
        {
            CultureInfo culture = null;
            try
            {
                if (!string.IsNullOrEmpty(cultureName))
                    culture = CultureInfo.GetCultureInfo(cultureName);
            }
            catch (CultureNotFoundException)
            {
            }

            return FindClosestCulture(culture, nullIfNotFound);
        }

        /// <summary>
        /// The file of a culture, loaded once; null when the culture has no file.
        /// </summary>
        public CultureFile GetCultureFile(CultureInfo culture)
        {
            if (!Cultures.Contains(culture))
                return null;

            var path = _filePathTemplate.Replace(CulturePlaceholder, culture.Name.Replace('-', _separator));
            return _cultureFiles.GetOrAdd(culture, c => new Lazy<CultureFile>(_assemblyResourceStore != null
                ? GetLoader(c, _assemblyResourceStore.Get(path))
                : GetLoader(c, path))).Value;
        }

        public CultureFile GetCultureFile(string cultureName)
        {
            return GetCultureFile(CultureInfo.GetCultureInfo(cultureName));
        }

        protected virtual Func<CultureFile> GetLoader(CultureInfo culture, AssemblyResourceStoreItem assemblyResourceStoreItem)
        {
            return () => new CultureFile(culture, assemblyResourceStoreItem);
        }

        protected virtual Func<CultureFile> GetLoader(CultureInfo culture, string physicalFilePath)
        {
            return () => new CultureFile(culture, physicalFilePath);
        }

        private CultureInfo[] FindCultures()
        {
            var fileNameTemplate = new BackSlashPath(_filePathTemplate).FileName;
            var folder = _filePathTemplate.Substring(0, _filePathTemplate.Length - fileNameTemplate.Length);
            var pattern = new Regex("^" + Regex.Escape(fileNameTemplate).Replace(Regex.Escape(CulturePlaceholder), "(.+)") + "$", RegexOptions.IgnoreCase);

            var fileNames = _assemblyResourceStore != null
                ? AssemblyResourceHelper.EnumerateResourceFileNames(_assemblyResourceStore.Assembly, _assemblyResourceStore.Namespace, folder, string.Empty)
                : Directory.Exists(folder) ? Directory.EnumerateFiles(folder).Select(Path.GetFileName) : Enumerable.Empty<string>();

            var cultures = new List<CultureInfo>();
            foreach (var fileName in fileNames)
            {
                var match = pattern.Match(fileName);
                if (!match.Success)
                    continue;

                try
                {
                    var culture = CultureInfo.GetCultureInfo(match.Groups[1].Value.Replace(_separator, '-'));
                    if (_cultureFilter == null || _cultureFilter(culture))
                        cultures.Add(culture);
                }
                catch (CultureNotFoundException)
                {
                }
            }

            return cultures.Distinct().OrderBy(c => c.Name, StringComparer.OrdinalIgnoreCase).ToArray();
        }
    }
}
