/*
 * Holds nine generic values describing a file resource, set once by the constructor, and gives
 * them value semantics. Equals compares each field with the default comparer for its type,
 * GetHashCode folds the same nine fields into one number, and ToString lists them inside braces.
 * Because Equals and GetHashCode read the same fields through the same comparers, equal instances
 * always produce equal hashes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;

/// <summary>
/// The fields are readonly, but when a type argument is a mutable reference type, changes inside a
/// referenced object alter later Equals and GetHashCode results. This matters for an instance
/// already used as a dictionary key.
/// </summary>
internal sealed class FileResourceInfo<T0, T1, T2, T3, T4, T5, T6, T7, T8>
{
    private readonly T0 elementId;

    private readonly T1 language;

    private readonly T2 resourceBasePath;

    private readonly T3 fileUltimateResourceBasePath;

    private readonly T4 actionBasePath;

    private readonly T5 rootFolderId;

    private readonly T6 path;

    private readonly T7 fileName;

    private readonly T8 publicLinks;

    public T0 ElementId
    {
        get
        {
            return elementId;
        }
    }

    public T1 Language
    {
        get
        {
            return language;
        }
    }

    public T2 ResourceBasePath
    {
        get
        {
            return resourceBasePath;
        }
    }

    public T3 FileUltimateResourceBasePath
    {
        get
        {
            return fileUltimateResourceBasePath;
        }
    }

    public T4 ActionBasePath
    {
        get
        {
            return actionBasePath;
        }
    }

    public T5 RootFolderId
    {
        get
        {
            return rootFolderId;
        }
    }

    public T6 Path
    {
        get
        {
            return path;
        }
    }

    public T7 FileName
    {
        get
        {
            return fileName;
        }
    }

    public T8 PublicLinks
    {
        get
        {
            return publicLinks;
        }
    }

    public FileResourceInfo(T0 ElementId, T1 Language, T2 ResourceBasePath, T3 FileUltimateResourceBasePath, T4 ActionBasePath, T5 RootFolderId, T6 Path, T7 FileName, T8 PublicLinks)
    {
        this.elementId = ElementId;
        this.language = Language;
        this.resourceBasePath = ResourceBasePath;
        this.fileUltimateResourceBasePath = FileUltimateResourceBasePath;
        this.actionBasePath = ActionBasePath;
        this.rootFolderId = RootFolderId;
        this.path = Path;
        this.fileName = FileName;
        this.publicLinks = PublicLinks;
    }

    public override bool Equals(object value)
    {
        // The as-cast yields null for null and for any other type, including a FileResourceInfo
        // with different type arguments, so those compare unequal. The reference check
        // short-circuits comparing an instance with itself.
        FileResourceInfo<T0, T1, T2, T3, T4, T5, T6, T7, T8> other = value as FileResourceInfo<T0, T1, T2, T3, T4, T5, T6, T7, T8>;
        if (ReferenceEquals(this, other))
        {
            return true;
        }
        // EqualityComparer<T>.Default treats two null fields as equal and uses IEquatable<T> when
        // the type implements it.
        return other != null
            && EqualityComparer<T0>.Default.Equals(elementId, other.elementId)
            && EqualityComparer<T1>.Default.Equals(language, other.language)
            && EqualityComparer<T2>.Default.Equals(resourceBasePath, other.resourceBasePath)
            && EqualityComparer<T3>.Default.Equals(fileUltimateResourceBasePath, other.fileUltimateResourceBasePath)
            && EqualityComparer<T4>.Default.Equals(actionBasePath, other.actionBasePath)
            && EqualityComparer<T5>.Default.Equals(rootFolderId, other.rootFolderId)
            && EqualityComparer<T6>.Default.Equals(path, other.path)
            && EqualityComparer<T7>.Default.Equals(fileName, other.fileName)
            && EqualityComparer<T8>.Default.Equals(publicLinks, other.publicLinks);
    }

    public override int GetHashCode()
    {
        // unchecked lets the multiplications wrap on overflow instead of throwing, even in a
        // checked build. The seed is the product of 834564117 and the multiplier. Each field's
        // hash is then added, and the total is multiplied before the next field, so swapping two
        // field values usually changes the result.
        unchecked
        {
            const int multiplier = -1521134295;
            int hash = 834564117 * multiplier;
            // A null field contributes 0 through EqualityComparer<T>.Default.
            hash = hash + EqualityComparer<T0>.Default.GetHashCode(elementId);
            hash = hash * multiplier + EqualityComparer<T1>.Default.GetHashCode(language);
            hash = hash * multiplier + EqualityComparer<T2>.Default.GetHashCode(resourceBasePath);
            hash = hash * multiplier + EqualityComparer<T3>.Default.GetHashCode(fileUltimateResourceBasePath);
            hash = hash * multiplier + EqualityComparer<T4>.Default.GetHashCode(actionBasePath);
            hash = hash * multiplier + EqualityComparer<T5>.Default.GetHashCode(rootFolderId);
            hash = hash * multiplier + EqualityComparer<T6>.Default.GetHashCode(path);
            hash = hash * multiplier + EqualityComparer<T7>.Default.GetHashCode(fileName);
            hash = hash * multiplier + EqualityComparer<T8>.Default.GetHashCode(publicLinks);
            return hash;
        }
    }

    public override string ToString()
    {
        // Doubled braces emit literal braces. FormatValue turns null fields into null arguments,
        // which string.Format prints as empty text; for example, ElementId "grid" with every other
        // field null gives "{ ElementId = grid, Language = , ... }".
        return string.Format(
            (IFormatProvider)null,
            "{{ ElementId = {0}, Language = {1}, ResourceBasePath = {2}, FileUltimateResourceBasePath = {3}, ActionBasePath = {4}, RootFolderId = {5}, Path = {6}, FileName = {7}, PublicLinks = {8} }}",
            FormatValue(elementId),
            FormatValue(language),
            FormatValue(resourceBasePath),
            FormatValue(fileUltimateResourceBasePath),
            FormatValue(actionBasePath),
            FormatValue(rootFolderId),
            FormatValue(path),
            FormatValue(fileName),
            FormatValue(publicLinks));
    }

    /// <summary>
    /// The null check avoids a NullReferenceException for null references and empty nullable
    /// values; any other value is converted with its own ToString.
    /// </summary>
    private static string FormatValue<TValue>(TValue value)
    {
        return value != null ? value.ToString() : null;
    }
}
