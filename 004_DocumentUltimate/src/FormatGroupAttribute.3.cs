/*
 * Assigns a single DocumentFormatGroup to a field; unlike the engine and extension tags, it cannot
 * be repeated.
 */
using System;
using GleamTech.DocumentUltimate;

[AttributeUsage(AttributeTargets.Field)]
internal class FormatGroupAttribute : Attribute
{
    #region Properties
    DocumentFormatGroup group;
    public DocumentFormatGroup Group
    {
        get { return group; }
    }
    #endregion

    #region Constructor
    public FormatGroupAttribute(DocumentFormatGroup group)
    {
        this.group = group;
    }
    #endregion
}
