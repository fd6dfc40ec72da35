/*
 * Records a file extension string on a field; it is repeatable, and the private setter fixes the
 * value at construction.
 */
using System;

[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
internal class FileExtensionAttribute : Attribute
{
    #region Properties
    string extension;
    public string Extension
    {
        get { return extension; }
        private set { extension = value; }
    }
    #endregion

    #region Constructor
    public FileExtensionAttribute(string extension)
    {
        Extension = extension;
    }
    #endregion
}
