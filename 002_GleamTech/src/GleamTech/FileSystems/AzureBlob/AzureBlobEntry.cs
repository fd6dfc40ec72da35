using System;
using System.Collections.Generic;
using System.Globalization;
using GleamTech.IO;
using Microsoft.Azure.Storage.Blob;

namespace GleamTech.FileSystems.AzureBlob
{
    /// <summary>
    /// A file (blob) or folder (name prefix) in a container; RelativeName is its name under the name
    /// prefix of its file system, with backslashes. Dates that are set are kept in the blob's
    /// metadata and read from there before the blob's own times. Between BeginUpdate and EndUpdate
    /// date changes are written once.
    /// </summary>
    public abstract class AzureBlobEntry : IEntry
    {
        private const string DateCreatedKey = "datecreated";
        private const string DateAccessedKey = "dateaccessed";
        private const string DateModifiedKey = "datemodified";

        private DateTime? _dateCreated;
        private DateTime? _dateAccessed;
        private DateTime _dateModified;
        private bool _updating;
        private bool _changed;

        protected AzureBlobEntry(IListBlobItem item, string basePrefix, DateTimeOffset? created, DateTimeOffset? lastModified, IDictionary<string, string> metadata)
        {
            RelativeName = item.GetRelativeName().Substring(basePrefix.Length).TrimEnd('/').Replace('/', '\\');
            Name = new BackSlashPath(RelativeName).FileName;
            _dateCreated = ReadDate(metadata, DateCreatedKey) ?? created?.LocalDateTime;
            _dateAccessed = ReadDate(metadata, DateAccessedKey);
            _dateModified = ReadDate(metadata, DateModifiedKey) ?? lastModified?.LocalDateTime ?? DateTime.MinValue;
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
        /// Writes the dates that have a value into the metadata of the entry's blob.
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

        private static DateTime? ReadDate(IDictionary<string, string> metadata, string key)
        {
            string value = null;
            return metadata != null && metadata.TryGetValue(key, out value)
                ? DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToLocalTime()
                : (DateTime?)null;
        }

        private static void WriteDate(IDictionary<string, string> metadata, string key, DateTime? value)
        {
            if (value != null)
                metadata[key] = value.Value.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture);
        }
    }
}
