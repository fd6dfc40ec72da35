/*
 * Assigns one DocumentFormatGroup to a field; the attribute allows only one per field.
 */
using System;
using GleamTech.DocumentUltimate;

[AttributeUsage(AttributeTargets.Field)]
class FormatGroupAttribute : Attribute
{
    private readonly DocumentFormatGroup _group;

    public FormatGroupAttribute(DocumentFormatGroup group)
    {
        _group = group;
    }

    public DocumentFormatGroup Group
    {
        get { return _group; }
    }
}
