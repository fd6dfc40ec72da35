using System;
using System.Globalization;
using Amazon.S3.Model;
using GleamTech.IO;

namespace GleamTech.FileSystems.AmazonS3
{
    /// <summary>
    /// A file (object) or folder (key prefix) in a bucket; RelativeName is its key under the key
    /// prefix of its file system, with backslashes. S3 keeps only a last-modified time, so dates
    /// that are set are kept in the object's metadata and read from there when the metadata was
    /// loaded (a single file is loaded with it, a listing is not). Between BeginUpdate and EndUpdate
    /// date changes are written once.
    /// </summary>
    public abstract class AmazonS3Entry : IEntry
    {
        private const string DateCreatedKey = "datecreated";
        private const string DateAccessedKey = "dateaccessed";
        private const string DateModifiedKey = "datemodified";

        private DateTime? _dateCreated;
        private DateTime? _dateAccessed;
        private DateTime _dateModified;
        private bool _updating;
        private bool _changed;

        protected AmazonS3Entry(string key, string basePrefix, DateTime lastModified, MetadataCollection metadata)
        {
            Key = key;
            RelativeName = key.Substring(basePrefix.Length).TrimEnd('/').Replace('/', '\\');
            Name = new BackSlashPath(RelativeName).FileName;
            _dateCreated = ReadDate(metadata, DateCreatedKey);
            _dateAccessed = ReadDate(metadata, DateAccessedKey);
            _dateModified = ReadDate(metadata, DateModifiedKey) ?? lastModified;
        }

        internal string Key { get; }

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
        /// Writes the dates that have a value into the metadata of the entry's object.
        /// </summary>
        protected abstract void SaveDates(MetadataCollection metadata);

        private void OnDateChanged()
        {
            _changed = true;
            if (_updating)
                return;

            var metadata = new MetadataCollection();
            WriteDate(metadata, DateCreatedKey, _dateCreated);
            WriteDate(metadata, DateAccessedKey, _dateAccessed);
            WriteDate(metadata, DateModifiedKey, _dateModified);
            SaveDates(metadata);
            _changed = false;
        }

        private static DateTime? ReadDate(MetadataCollection metadata, string key)
        {
            var value = metadata?[key];
            return value == null ? (DateTime?)null : DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToLocalTime();
        }

        private static void WriteDate(MetadataCollection metadata, string key, DateTime? value)
        {
            if (value != null)
                metadata[key] = value.Value.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture);
        }
    }
}
