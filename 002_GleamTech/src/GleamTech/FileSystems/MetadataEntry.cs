using System;
using System.Collections.Generic;
using System.Globalization;
using GleamTech.IO;

namespace GleamTech.FileSystems
{
    /// <summary>
    /// A file or folder of a storage that keeps few dates of its own (Amazon S3, Azure Blob);
    /// RelativeName is its name under the name prefix of its file system, with backslashes. Dates
    /// that are set are kept in the entry's metadata and read from there before the storage's own
    /// times. Between BeginUpdate and EndUpdate date changes are written once.
    /// </summary>
    public abstract class MetadataEntry : IEntry
    {
        private const string DateCreatedKey = "datecreated";
        private const string DateAccessedKey = "dateaccessed";
        private const string DateModifiedKey = "datemodified";

        private DateTime? _dateCreated;
        private DateTime? _dateAccessed;
        private DateTime _dateModified;
        private bool _updating;
        private bool _changed;

        /// <param name="readMetadata">Gives the metadata value of a key, or null when it has none.</param>
        protected MetadataEntry(string name, string basePrefix, Func<string, string> readMetadata, DateTime? created, DateTime modified)
        {
            RelativeName = name.Substring(basePrefix.Length).TrimEnd('/').Replace('/', '\\');
            Name = new BackSlashPath(RelativeName).FileName;
            _dateCreated = ReadDate(readMetadata, DateCreatedKey) ?? created;
            _dateAccessed = ReadDate(readMetadata, DateAccessedKey);
            _dateModified = ReadDate(readMetadata, DateModifiedKey) ?? modified;
        }

        public string Name { get; }

        public string RelativeName { get; }

        public string Parent => new BackSlashPath(RelativeName).Parent()?.ToString() ?? string.Empty;

        public bool IsFolder => this is IFolder;

        public DateTime? DateCreated
        {
            get => _dateCreated;
            set { _dateCreated = value; OnDateChanged(); }
        }

        public DateTime? DateAccessed
        {
            get => _dateAccessed;
            set { _dateAccessed = value; OnDateChanged(); }
        }

        public DateTime DateModified
        {
            get => _dateModified;
            set { _dateModified = value; OnDateChanged(); }
        }

        public bool? IsHidden => null;

        public bool? IsReadOnly => null;

        public bool? IsSystem => null;

        public void BeginUpdate()
        {
            _updating = true;
        }

        public void EndUpdate()
        {
            _updating = false;
            if (_changed)
                OnDateChanged();
        }

        /// <summary>
        /// Writes the dates that have a value into the metadata of the entry's object or blob.
        /// </summary>
        protected abstract void SaveDates(IDictionary<string, string> metadata);

        private void OnDateChanged()
        {
            _changed = true;
            if (_updating)
                return;

            var metadata = new Dictionary<string, string>();
            WriteDate(metadata, DateCreatedKey, _dateCreated);
            WriteDate(metadata, DateAccessedKey, _dateAccessed);
            WriteDate(metadata, DateModifiedKey, _dateModified);
            SaveDates(metadata);
            _changed = false;
        }

        private static DateTime? ReadDate(Func<string, string> readMetadata, string key)
        {
            var value = readMetadata(key);
            return value == null ? (DateTime?)null : DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToLocalTime();
        }

        private static void WriteDate(IDictionary<string, string> metadata, string key, DateTime? value)
        {
            if (value != null)
                metadata[key] = value.Value.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture);
        }
    }
}
