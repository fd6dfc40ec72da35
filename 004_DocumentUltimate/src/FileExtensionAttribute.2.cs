/*
 * Attaches file extensions to an enum field; one field may carry several.
 */
using System;

[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
class FileExtensionAttribute : Attribute
{
    public FileExtensionAttribute(string extension)
    {
        Extension = extension;
    }

    public string Extension { get; private set; }
}
