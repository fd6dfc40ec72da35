/*
 * Walks a folder tree with a pending list, yielding each folder's matching entries before going on
 * to the next folder. Subfolders come from a separate unfiltered listing, so the walk also
 * descends into folders whose names do not match. Entries are built from the raw listings through
 * CreateEntry, and each folder is marked as visited when it is taken.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GleamTech.FileSystems
{
    /// <summary>
    /// Walks a folder and, for FolderSearchOption.All, its subfolders, yielding the entries that
    /// match a search pattern. An error while listing a folder goes to the error handler, which
    /// decides whether to throw or to skip that folder.
    /// </summary>
    public class Traversal<TEntry, TFile, TFolder>
        where TEntry : class, IEntry
        where TFile : class, TEntry, IFile
        where TFolder : class, TEntry, IFolder, ITraversable
    {
        private readonly TFolder _root;
        private readonly string _basePath;
        private readonly FolderSearchOption _searchOption;
        private readonly string _searchPattern;
        /// <summary>
        /// By default any listing error is rethrown; OnError replaces this handler and returns the
        /// same instance for chaining.
        /// </summary>
        private Func<TFolder, Exception, TraversalErrorAction> _errorHandler = (folder, exception) => TraversalErrorAction.Throw;

        public Traversal(TFolder root, string basePath, FolderSearchOption searchOption, string searchPattern)
        {
            _root = root;
            _basePath = basePath;
            _searchOption = searchOption;
            // A null or empty pattern means all names.
            _searchPattern = string.IsNullOrEmpty(searchPattern) ? "*" : searchPattern;
        }

        public Traversal<TEntry, TFile, TFolder> OnError(Func<TFolder, Exception, TraversalErrorAction> errorHandler)
        {
            _errorHandler = errorHandler;
            return this;
        }

        public IEnumerable<IEntry> EnumerateEntries(TraversalAlgorithm algorithm)
        {
            return Walk(algorithm, folder => folder.EnumerateEntries(_searchPattern));
        }

        public IEnumerable<IFile> EnumerateFiles(TraversalAlgorithm algorithm)
        {
            return Walk(algorithm, folder => folder.EnumerateFiles(_searchPattern)).Cast<IFile>();
        }

        public IEnumerable<IFolder> EnumerateFolders(TraversalAlgorithm algorithm)
        {
            return Walk(algorithm, folder => folder.EnumerateFolders(_searchPattern)).Cast<IFolder>();
        }

        private IEnumerable<IEntry> Walk(TraversalAlgorithm algorithm, Func<ITraversable, IEnumerable<object>> list)
        {
            // Walk is an iterator, so this exception comes on the first MoveNext, not when
            // EnumerateEntries is called.
            if (algorithm == TraversalAlgorithm.DepthFirstPostOrder)
                throw new NotSupportedException("Post-order traversal is not supported.");

            // Breadth-first takes folders from the front of the pending list, pre-order depth-first
            // from the back.
            var pending = new LinkedList<TFolder>();
            pending.AddLast(_root);

            while (pending.Count > 0)
            {
                // Take root R with subfolders A and B, and A1 under A. Breadth-first visits R, A,
                // B, A1; depth-first visits R, A, A1, B.
                var node = algorithm == TraversalAlgorithm.BreadthFirst ? pending.First : pending.Last;
                pending.Remove(node);
                var folder = node.Value;
                ((ITraversable)folder).IsVisited = true;

                List<IEntry> entries;
                List<TFolder> subfolders;
                try
                {
                    // Both listings are materialized inside the try because C# forbids yield
                    // return in a try block that has a catch. A failure therefore drops the whole
                    // folder: none of its entries are yielded and none of its subfolders are
                    // queued.
                    entries = list(folder).Select(source => folder.CreateEntry(source, _basePath)).ToList();
                    subfolders = _searchOption == FolderSearchOption.All
                        ? folder.EnumerateFolders("*").Select(source => (TFolder)folder.CreateEntry(source, _basePath)).ToList()
                        : new List<TFolder>();
                }
                catch (Exception ex)
                {
                    // Any action other than Throw skips this folder and everything below it; the
                    // bare throw keeps the original stack trace.
                    if (_errorHandler(folder, ex) == TraversalErrorAction.Throw)
                        throw;
                    continue;
                }

                foreach (var entry in entries)
                    yield return entry;

                // Subfolders are pushed in reverse for depth-first, so they come out in listing order.
                if (algorithm == TraversalAlgorithm.BreadthFirst)
                    subfolders.ForEach(subfolder => pending.AddLast(subfolder));
                else
                    Enumerable.Reverse(subfolders).ToList().ForEach(subfolder => pending.AddLast(subfolder));
            }
        }
    }
}
