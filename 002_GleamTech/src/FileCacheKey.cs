/*
 * Builds a cache key from a file's last-modified time and path, and parses such a key back out of
 * a request path. Both public constructors pass into the private one, which stores the time as UTC
 * and splits the path. ToCacheKey writes the UTC ticks as the first segment, followed by the
 * lowercased full path. FromPathInfo reads those two parts back, and returns null when they are
 * missing or invalid.
 */
using System;
using System.Globalization;
using GleamTech.IO;

internal sealed class FileCacheKey
{
    public FileCacheKey(DateTime lastModifiedTime, string firstFolderName, string relativeFilePath)
        : this(lastModifiedTime, new ForwardSlashPath(firstFolderName).Append(relativeFilePath))
    {
    }

    public FileCacheKey(DateTime lastModifiedTime, string fullFilePath)
        : this(lastModifiedTime, new ForwardSlashPath(fullFilePath))
    {
    }
    private FileCacheKey(DateTime lastModifiedTime, ForwardSlashPath fullFilePath)
    {
        ForwardSlashPath fullFilePath2 = fullFilePath.RemoveLeadingSlash().RemoveTrailingSlash();

        LastModifiedUtc = lastModifiedTime.ToUniversalTime();
        FullPath = fullFilePath2;

        // An empty path leaves FirstFolder, RelativePath and FileName as empty strings instead of
        // indexing into no parts.
        if (fullFilePath2.PartsCount > 0)
        {
            FirstFolder = fullFilePath2[0];
            RelativePath = fullFilePath2.Subpath(1);
            FileName = fullFilePath2[fullFilePath2.PartsCount - 1];
        }
        else
        {
            FirstFolder = string.Empty;
            RelativePath = string.Empty;
            FileName = string.Empty;
        }
    }

    public DateTime LastModifiedUtc { get; private set; }
    public string FullPath { get; private set; }
    public string FirstFolder { get; private set; }
    public string RelativePath { get; private set; }
    public string FileName { get; private set; }

    public string ToCacheKey()
    {
        // Lowercasing makes paths that differ only in letter case share one key.
        return new ForwardSlashPath(LastModifiedUtc.Ticks.ToString(CultureInfo.InvariantCulture))
            .Append(FullPath.ToLowerInvariant());
    }

    public static FileCacheKey FromPathInfo(string pathInfo)
    {
        ForwardSlashPath forwardSlashPath = new ForwardSlashPath(pathInfo);
        if (forwardSlashPath.PartsCount < 2)
            return null;

        long modifiedTicks;
        if (!long.TryParse(forwardSlashPath[0], out modifiedTicks))
            return null;

        DateTime lastModifiedTime;
        try
        {
            // The DateTime constructor throws for tick counts outside its range, such as negative
            // values, and that case returns null.
            lastModifiedTime = new DateTime(modifiedTicks, DateTimeKind.Utc);
        }
        catch
        {
            return null;
        }

        // The rest of the path keeps its case as given, because the lowercasing done in ToCacheKey
        // cannot be undone here.
        return new FileCacheKey(lastModifiedTime, forwardSlashPath.Subpath(1));
    }
}
