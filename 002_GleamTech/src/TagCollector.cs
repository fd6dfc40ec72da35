/*
 * Collects tags, drops any whose rendered text was already seen, and returns the rest grouped by
 * kind. AddTag sorts each tag into one of eight lists by its type and its IsLast flag. GetTags
 * then emits meta, CSS file, JS file and other tags in that order, with each group's ordinary tags
 * before its last ones, keeping insertion order within each list.
 */
using System.Collections.Generic;
using GleamTech.AspNet.UI;

internal class TagCollector
{
    /// <summary>
    /// Keys on the rendered text, so two tags with equal ToString output count as one, whatever
    /// their type or IsLast value.
    /// </summary>
    private readonly HashSet<string> addedTags = new HashSet<string>();

    private readonly List<string> metaTags = new List<string>();
    private readonly List<string> cssFileTags = new List<string>();
    private readonly List<string> jsFileTags = new List<string>();
    private readonly List<string> otherTags = new List<string>();
    private readonly List<string> lastMetaTags = new List<string>();
    private readonly List<string> lastCssFileTags = new List<string>();
    private readonly List<string> lastJsFileTags = new List<string>();
    private readonly List<string> lastOtherTags = new List<string>();

    public void AddTag(Tag tag)
    {
        string text = tag.ToString();
        bool isLast = tag.IsLast;
        // A repeat is dropped before sorting, so a tag first added without IsLast stays in the
        // ordinary list even if it comes again marked last.
        if (addedTags.Contains(text))
        {
            return;
        }
        addedTags.Add(text);
        // A tag matching none of the three checked types falls to the other lists.
        if (tag is MetaTag)
        {
            if (isLast)
            {
                lastMetaTags.Add(text);
            }
            else
            {
                metaTags.Add(text);
            }
        }
        else if (tag is CssFileTag)
        {
            if (isLast)
            {
                lastCssFileTags.Add(text);
            }
            else
            {
                cssFileTags.Add(text);
            }
        }
        else if (tag is JsFileTag)
        {
            if (isLast)
            {
                lastJsFileTags.Add(text);
            }
            else
            {
                jsFileTags.Add(text);
            }
        }
        else if (isLast)
        {
            lastOtherTags.Add(text);
        }
        else
        {
            otherTags.Add(text);
        }
    }

    /// <summary>
    /// This is a lazy iterator that reads the lists as enumeration proceeds, so calling AddTag in
    /// the middle of an enumeration makes the List enumerator throw.
    /// </summary>
    public IEnumerable<string> GetTags()
    {
        foreach (string tag in metaTags)
        {
            yield return tag;
        }
        foreach (string tag in lastMetaTags)
        {
            yield return tag;
        }
        foreach (string tag in cssFileTags)
        {
            yield return tag;
        }
        foreach (string tag in lastCssFileTags)
        {
            yield return tag;
        }
        foreach (string tag in jsFileTags)
        {
            yield return tag;
        }
        foreach (string tag in lastJsFileTags)
        {
            yield return tag;
        }
        foreach (string tag in otherTags)
        {
            yield return tag;
        }
        foreach (string tag in lastOtherTags)
        {
            yield return tag;
        }
    }
}
