/*
 * Marks a field with one file extension string; because the attribute can repeat, a field may
 * carry several extensions.
 */
using System;

[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
internal class FileExtensionAttribute : Attribute
{
	private string extension;

	public string Extension
	{
		get
		{
			return extension;
		}
		private set
		{
			extension = value;
		}
	}

	public FileExtensionAttribute(string extension)
	{
		Extension = extension;
	}
}
