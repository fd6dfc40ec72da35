/*
 * Marks a field with a single DocumentFormatGroup value, which is read back through Group; only
 * one is allowed per field.
 */
using GleamTech.DocumentUltimate;
using System;

[AttributeUsage(AttributeTargets.Field)]
internal class FormatGroupAttribute : Attribute
{
	private readonly DocumentFormatGroup group;

	public DocumentFormatGroup Group => group;

	public FormatGroupAttribute(DocumentFormatGroup group)
	{
		this.group = group;
	}
}
