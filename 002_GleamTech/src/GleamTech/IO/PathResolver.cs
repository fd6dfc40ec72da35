using System;
using System.Runtime.InteropServices;

namespace GleamTech.IO
{
    public class PathResolver
    {
        /// <summary>
        /// Resolves an application-relative path against a base physical path.
        /// </summary>
        /// <param name="basePath">Base physical path for application-relative paths.</param>
        /// <param name="appRelativePath">Application-relative path to be resolved against the base path.</param>
        /// <param name="overrideBaseForNonRooted">If application-relative path is non-rooted (e.g. Temp/File.txt), use this base path instead of the given base path.</param>
        /// <returns>Resolved physical path.</returns>
        public static PhysicalPath ResolvePath(PhysicalPath basePath, ForwardSlashPath appRelativePath, PhysicalPath overrideBaseForNonRooted = null)
        {
            if (basePath == null)
                throw new ArgumentNullException(nameof(basePath));

            if (appRelativePath == null)
                throw new ArgumentNullException(nameof(appRelativePath));

            var usableAppRelativePath = GetUsableAppRelativePath(appRelativePath);
            if (usableAppRelativePath != null)
            {
                // An empty relative path (e.g. "~" or "~/") must not be appended; the base is
                // returned as is, keeping a trailing slash only if the input had one.
                if (usableAppRelativePath.RelativePath.Length > 0)
                    return basePath.Append((string)usableAppRelativePath);

                return usableAppRelativePath.HasTrailingSlash ? basePath.AppendTrailingSlash() : basePath;
            }

            // Only paths with no root at all go under the override base; any other rooted path was
            // already handled or is returned as given.
            if (appRelativePath.Root.Length == 0)
                return (overrideBaseForNonRooted ?? basePath).Append((string)appRelativePath);

            return new PhysicalPath((string)appRelativePath);
        }

        /// <summary>
        /// Resolves an application-relative path against a base path.
        /// </summary>
        /// <param name="basePath">Base path for application-relative paths.</param>
        /// <param name="appRelativePath">Application-relative path to be resolved against the base path.</param>
        /// <param name="overrideBaseForNonRooted">If application-relative path is non-rooted (e.g. Temp/File.txt), use this base path instead of the given base path.</param>
        /// <returns>Resolved path.</returns>
        public static ForwardSlashPath ResolvePath(ForwardSlashPath basePath, ForwardSlashPath appRelativePath, ForwardSlashPath overrideBaseForNonRooted = null)
        {
            if (basePath == null)
                throw new ArgumentNullException(nameof(basePath));

            if (appRelativePath == null)
                throw new ArgumentNullException(nameof(appRelativePath));

            var usableAppRelativePath = GetUsableAppRelativePath(appRelativePath);
            if (usableAppRelativePath != null)
            {
                if (usableAppRelativePath.RelativePath.Length > 0)
                    return basePath.Append(usableAppRelativePath);

                return usableAppRelativePath.HasTrailingSlash ? basePath.AppendTrailingSlash() : basePath;
            }

            if (appRelativePath.Root.Length == 0)
                return (overrideBaseForNonRooted ?? basePath).Append(appRelativePath);

            return new ForwardSlashPath((string)appRelativePath);
        }

        /// <summary>
        /// Returns the part to append under the base path, or null when the path is not
        /// application-relative.
        /// </summary>
        private static ForwardSlashPath GetUsableAppRelativePath(ForwardSlashPath appRelativePath)
        {
            // A leading "~" part is stripped, so "~/Temp/File.txt" becomes the subpath after "~";
            // a lone "~" yields an empty relative path.
            if (appRelativePath.PartsCount > 0 && appRelativePath[0] == "~")
                return appRelativePath.Subpath(1);

            // On Windows a path starting with a single "/" has no drive letter, so it is taken as
            // application-relative rather than as a full path; on other platforms it is a real
            // absolute path and falls through to be returned unchanged.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && appRelativePath.Root == "/")
                return appRelativePath;

            return null;
        }
    }
}
