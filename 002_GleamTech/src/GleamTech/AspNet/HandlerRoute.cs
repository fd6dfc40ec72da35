using System;

namespace GleamTech.AspNet
{
    /// <summary>
    /// One registration of HandlerRouter: a path under the application that a handler type serves.
    /// </summary>
    internal sealed class HandlerRoute
    {
        public HandlerRoute(string path, string name, Type handlerType, Func<Handler> createHandler)
        {
            Path = path.Trim('/');
            Name = name;
            HandlerType = handlerType;
            CreateHandler = createHandler;
        }

        public string Path { get; }

        public string Name { get; }

        public Type HandlerType { get; }

        public Func<Handler> CreateHandler { get; }

        /// <summary>
        /// Matches an application-relative path ("action.ashx/Login") and gives the rest after the
        /// route path ("Login"); the comparison ignores case.
        /// </summary>
        public bool TryMatch(string relativePath, out string routePathInfo)
        {
            routePathInfo = null;
            if (!relativePath.StartsWith(Path, StringComparison.OrdinalIgnoreCase))
                return false;
            if (relativePath.Length > Path.Length && relativePath[Path.Length] != '/')
                return false;

            routePathInfo = relativePath.Substring(Path.Length).TrimStart('/');
            return true;
        }
    }
}
