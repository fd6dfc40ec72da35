namespace GleamTech.IO
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    /// <summary>
    /// Represents a base class for physical and web paths.
    /// </summary>
    [DataContract(Namespace = Constants.XmlNamespace)]
    #pragma warning disable 615, 616
    [Serializable]
    #pragma warning restore 615, 616
    public abstract class PathBase<T> where T : PathBase<T>
    {
        private const char RootSeparatorChar = ':';
        /// <summary>
        /// Returned by the slash helpers when nothing changes. Instances are never modified after
        /// construction.
        /// </summary>
        private readonly T instance;
        private readonly char pathSeparator;
        /// <summary>
        /// Parsed paths never contain empty segments. GetParts may add a single empty one.
        /// </summary>
        private readonly List<string> parts;

        /// <summary>
        /// The fields below are caches filled on first read. They stay valid only because RootName,
        /// Root, parts and HasTrailingSlash never change.
        /// </summary>
        private string relativePath;
        private string fileName;
        private string extension;
        private string extensionWithoutDot;
        private string fileNameWithoutExtension;
        private string fullPath;

        /// <summary>
        /// Initializes a new instance of the <see cref="PathBase{T}"/> class containing the specified path.
        /// </summary>
        /// <param name="path">The path to initialize the instance with.</param>
        /// <param name="pathSeparator">Separator character to use for this path.</param>
        protected PathBase(string path, char pathSeparator)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            instance = (T)this;
            this.pathSeparator = pathSeparator;

            RootName = string.Empty;
            Root = string.Empty;

            // Both separators are accepted on input. Output is always rendered with pathSeparator.
            var possiblePathSeparators = new[] { '\\', '/' };

            string pathWithoutRoot = path;

            if (path.Length >= 1 && Array.IndexOf(possiblePathSeparators, path[0]) > -1)
            {
                if (path.Length >= 2 && Array.IndexOf(possiblePathSeparators, path[1]) > -1)
                {
                    // The root is rebuilt with pathSeparator, so "//server" and "\\server" give
                    // the same Root.
                    Root = new string(pathSeparator, 2); //UNC path (eg. \\server\path or //server/path)
                    pathWithoutRoot = path.Substring(2);
                }
                else
                {
                    Root = new string(pathSeparator, 1);
                    pathWithoutRoot = path.Substring(1);
                }
            }
            else if (path.Length >= 2)
            {
                bool rootDetected = false;
                int rootSeparator;
                if (path[0] == '[')
                {
                    //Check for named web path root format (eg. [RootName]:)
                    rootSeparator = path.IndexOf("]:", StringComparison.OrdinalIgnoreCase);
                    if (rootSeparator > -1)
                    {
                        RootName = path.Substring(1, rootSeparator - 1);
                        Root = "[" + RootName + "]:" + pathSeparator.ToString();
                        pathWithoutRoot = path.Substring(rootSeparator + 2);
                        rootDetected = true;
                    }
                }

                if (!rootDetected)
                {
                    //Check for drive path root format (eg. C:)
                    rootSeparator = path.IndexOf(RootSeparatorChar);
                    int pathSeparatorIndex = path.IndexOfAny(possiblePathSeparators);
                    if (rootSeparator > 0 && //not index 0 (meaningless or will be confused with drive paths)
                        (pathSeparatorIndex == -1 || rootSeparator < pathSeparatorIndex)) //if a separator exists, it should be after colon
                    {
                        // Root always gains a separator, so "C:file" renders as "C:" + separator +
                        // "file".
                        RootName = path.Substring(0, rootSeparator);
                        Root = RootName + RootSeparatorChar.ToString() + pathSeparator.ToString();
                        pathWithoutRoot = path.Substring(rootSeparator + 1);
                    }
                }
            }

            // Empty segments are dropped, so "a//b" becomes ["a","b"].
            parts = new List<string>(pathWithoutRoot.Split(possiblePathSeparators, StringSplitOptions.RemoveEmptyEntries));
            // The split loses the trailing separator, so it is remembered separately.
            HasTrailingSlash = pathWithoutRoot.Length >= 1 && Array.IndexOf(possiblePathSeparators, pathWithoutRoot[pathWithoutRoot.Length - 1]) > -1;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PathBase{T}"/> class.
        /// </summary>
        protected PathBase(string rootName, string root, List<string> parts, char pathSeparator, bool hasTrailingSlash)
        {
            this.instance = (T)this;
            this.pathSeparator = pathSeparator;

            this.RootName = rootName;
            this.Root = root;
            this.parts = parts;
            this.HasTrailingSlash = hasTrailingSlash;
        }


        /// <summary>
        /// Gets the root name.
        /// </summary>
        /// <value>The root name.</value>
        [DataMember]
        public string RootName { get; private set; }

        /// <summary>
        /// Gets the root.
        /// </summary>
        /// <value>The root.</value>
        [DataMember]
        public string Root { get; private set; }

        /// <summary>
        /// Returns true if path has a trailing slash.
        /// </summary>
        [DataMember]
        public bool HasTrailingSlash { get; private set; }


        /// <summary>
        /// Gets the part of the path without the root.
        /// </summary>
        /// <value>The part of the path without the root.</value>
        [XmlIgnore]
        public string RelativePath
        {
            get
            {
                if (relativePath == null)
                {
                    // A trailing separator is added only when there is a relative part, so a
                    // root-only path does not end in two separators.
                    relativePath = string.Join(pathSeparator.ToString(), parts);

                    if (HasTrailingSlash && relativePath.Length > 0)
                        relativePath += pathSeparator;
                }

                return relativePath;
            }
        }

        /// <summary>
        /// Gets a portion of this path indexed by given index (eg. @"parts[1]").
        /// </summary>
        /// <param name="index">The index to retrieve.</param>
        /// <value>Subpath of this path.</value>
        [XmlIgnore]
        public string this[int index] { get { return parts[index]; } }

        /// <summary>
        /// Gets count of portions of this path.
        /// </summary>
        /// <value>Count of portions of this path.</value>
        [XmlIgnore]
        public int PartsCount { get { return parts.Count; } }


        private List<string> GetParts(int startIndex, int length)
        {
            // GetRange throws if the start index or length falls outside parts.
            var parts = this.parts.GetRange(startIndex, length);

            //If there are no parts, we need to add an empty part or Root will be appended twice
            if (parts.Count == 0)
                parts.Add(string.Empty);

            return parts;
        }

        /// <summary>
        /// Returns a subpath starting at the given starting index.
        /// </summary>
        public T Subpath(int startIndex) { return CreateInstance(RootName, Root, GetParts(startIndex, parts.Count - startIndex), pathSeparator, HasTrailingSlash); }

        /// <summary>
        /// Returns a subpath starting at the given starting index and with the given length.
        /// </summary>
        public T Subpath(int startIndex, int length) { return CreateInstance(RootName, Root, GetParts(startIndex, length), pathSeparator, HasTrailingSlash); }

        /// <summary>
        /// Returns the parent of path.
        /// </summary>
        public T Parent()
        {
            // Returns null at the top level: no parts, or the single empty part added by GetParts.
            // The parent keeps this path's trailing-slash flag.
            if (parts.Count > 1 || (parts.Count == 1 && parts[0].Length > 0))
                return CreateInstance(RootName, Root, GetParts(0, parts.Count - 1), pathSeparator, HasTrailingSlash);

            return null;
        }

        /// <summary>
        /// Prepends the current path root with a leading slash if not already present.
        /// </summary>
        public T PrependLeadingSlash() { return (Root.Length > 0 ? instance : CreateInstance(RootName, new string(pathSeparator, 1), parts, pathSeparator, HasTrailingSlash)); }

        /// <summary>
        /// Removes the leading slash of the current path root if present.
        /// </summary>
        public T RemoveLeadingSlash() { return (Root == new string(pathSeparator, 1) ? CreateInstance(RootName, string.Empty, parts, pathSeparator, HasTrailingSlash) : instance); }

        /// <summary>
        /// Appends a trailing slash to the path if not already present.
        /// </summary>
        public T AppendTrailingSlash() { return (!HasTrailingSlash ? CreateInstance(RootName, Root, parts, pathSeparator, true) : instance); }

        /// <summary>
        /// Removes the trailing slash of the path if present.
        /// </summary>
        public T RemoveTrailingSlash() { return (HasTrailingSlash ? CreateInstance(RootName, Root, parts, pathSeparator, false) : instance); }


        /// <summary>
        /// Appends the given path.
        /// </summary>
        /// <param name="path">The path to append.</param>
        public T Append(T path)
        {
            // Works on a copy, so this instance is unchanged. The appended path's root is ignored,
            // and its trailing-slash flag wins.
            var parts = new List<string>(this.parts);
            parts.AddRange(path.parts);
            return CreateInstance(RootName, Root, parts, pathSeparator, path.HasTrailingSlash);
        }

        /// <summary>
        /// Appends the given path.
        /// </summary>
        /// <param name="path">The path to append.</param>
        public T Append(string path) { return Append(CreateInstance(path)); }


        /// <summary>
        /// Gets the file name of the path.
        /// </summary>
        /// <value>The file name of the path.</value>
        [XmlIgnore]
        public string FileName { get { return fileName ?? (fileName = (HasTrailingSlash || parts.Count == 0 ? string.Empty : parts[parts.Count - 1])); } }

        /// <summary>
        /// Gets the extension of the path (includes the leading period).
        /// </summary>
        /// <value>The extension of the path (includes the leading period).</value>
        [XmlIgnore]
        public string Extension { get { if (extension == null) GetExtensions(); return extension; } }

        /// <summary>
        /// Gets the extension of the path (doesn't include the leading period).
        /// </summary>
        /// <value>The extension of the path (doesn't include the leading period).</value>
        [XmlIgnore]
        public string ExtensionWithoutDot { get { if (extensionWithoutDot == null) GetExtensions(); return extensionWithoutDot; } }

        /// <summary>
        /// Gets the file name of the path without the extension.
        /// </summary>
        /// <value>The file name of the path without the extension.</value>
        [XmlIgnore]
        public string FileNameWithoutExtension { get { return fileNameWithoutExtension ?? (fileNameWithoutExtension = FileName.Substring(0, FileName.Length - Extension.Length)); } }

        /// <summary>
        /// Returns the entire path as a string.
        /// </summary>
        public override string ToString() { return fullPath ?? (fullPath = Root + RelativePath); }

        /// <summary>
        /// Returns the path portions as an array of strings.
        /// </summary>
        public string[] ToArray() { return parts.ToArray(); }


        /// <summary>
        /// Implemented by derived types so the fluent methods can return T.
        /// </summary>
        protected abstract T CreateInstance(string path);
        protected abstract T CreateInstance(string rootName, string root, List<string> parts, char pathSeparator, bool hasTrailingSlash);


        /// <summary>
        /// Scans backward but stops at index 1, so ".config" has no extension. A trailing dot
        /// ("a.") gives an empty extension, and "a.tar.gz" gives ".gz".
        /// </summary>
        private void GetExtensions()
        {
            extension = string.Empty;
            extensionWithoutDot = string.Empty;

            int index = FileName.Length;
            while ((index -= 1) >= 1)
            {
                if (FileName[index] == '.')
                {
                    int length = FileName.Length - index;
                    extension = (index != FileName.Length - 1 ? FileName.Substring(index, length) : string.Empty);
                    extensionWithoutDot = (extension.Length > 0 ? extension.Substring(1) : string.Empty);
                    break;
                }
            }
        }
    }
}
