/*
 * Writes a text element whose closing tag is always a separate end tag, even when the value is
 * empty.
 */
using System.Xml;

namespace GleamTech.Globalization;

public static class XmlWriterExtensions
{
    public static void WriteFullElementString(this XmlWriter writer, string localName,
        string value)
    {
        writer.WriteStartElement(localName);
        writer.WriteString(value);
        writer.WriteFullEndElement();
    }
}
