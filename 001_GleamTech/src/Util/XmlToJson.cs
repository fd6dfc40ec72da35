/*
 * Turns an XML document into JSON text. The result is either a string or, when read from a stream,
 * a new memory stream that can be wrapped in a script assignment. WriteElement writes one element
 * as an object: AddItem gathers its attributes, text and child elements into a sorted table where
 * each name holds a list of values. WriteJsonItem then writes each value as null, a trimmed string
 * or a nested object, calling back into WriteElement, so the recursion follows the element tree.
 * Every value is followed by ", ", and the last separator of each object or array is cut off
 * afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Text;

namespace GleamTech.Util
{
  public class XmlToJson
  {
        public XmlToJson() {
        }

        /// <summary>
        /// The outer braces wrap the root, so its name becomes the only key of the result; for
        /// example, &lt;a x="1"&gt;&lt;b&gt;t&lt;/b&gt;&lt;b/&gt;&lt;/a&gt; gives {"a":{"b":["t",
        /// null], "x":"1"}}.
        /// </summary>
        public static String Convert(XmlDocument xmlDoc)
        {
            StringBuilder json = new StringBuilder();
            json.Append("{");
            WriteElement(json, xmlDoc.DocumentElement, true);
            json.Append("}");
            return json.ToString();
        }

        public static System.IO.Stream Convert(System.IO.Stream stream, string jsVarName = null)
        {
            // The input stream is disposed once conversion ends, so callers must not use it
            // afterwards.
            using (stream)
            {
                System.Xml.XmlDocument xmldoc = new System.Xml.XmlDocument();
                xmldoc.Load(stream);
                string jsonStr = GleamTech.Util.XmlToJson.Convert(xmldoc);
                System.IO.MemoryStream jsonStream = new System.IO.MemoryStream();
                System.IO.StreamWriter jsonWriter = new System.IO.StreamWriter(jsonStream);
                if (!string.IsNullOrEmpty(jsVarName))
                {
                    // With a variable name the result becomes a script statement such as var cfg =
                    // {...}; a dotted name (ns.cfg) is assigned as a property, since "var ns.cfg" is no statement.
                    jsonWriter.Write((jsVarName.Contains(".") ? "" : "var ") + jsVarName + " = ");
                }
                jsonWriter.Write(jsonStr);
                if (!string.IsNullOrEmpty(jsVarName))
                {
                    jsonWriter.Write(";");
                }
                // Flush moves the buffered text into the memory stream before it is returned;
                // disposing the writer here would also close the returned stream.
                jsonWriter.Flush();
                return jsonStream;
            }
        }

        private static void WriteElement(StringBuilder jsonString, XmlElement xe, bool isRoot)
        {
            // isRoot here means "write the name prefix": WriteJsonItem passes true for a lone
            // value and false for array members, which carry no key of their own.
            if (isRoot)
            {
                jsonString.Append("\"" + GleamTech.Util.XmlToJson.ApplySpecialChars(xe.Name) + "\":");
            }
            jsonString.Append("{");
            // Keys are kept sorted, so attributes and children come out in key order, not document
            // order, and same-named children share one list.
            System.Collections.SortedList eleDic = new System.Collections.SortedList();
            if (xe.Attributes != null)
            {
                foreach (System.Xml.XmlAttribute att in xe.Attributes)
                {
                    GleamTech.Util.XmlToJson.AddItem(eleDic, att.Name, att.InnerText);
                }
            }
            foreach (System.Xml.XmlNode node in xe.ChildNodes)
            {
                // Text and CDATA both go under "#text", so several text runs, such as text split
                // by child elements, become an array.
                if ((node is System.Xml.XmlText) || (node is System.Xml.XmlCDataSection))
                {
                    GleamTech.Util.XmlToJson.AddItem(eleDic, "#text", node.InnerText);
                }
                else
                {
                    if (node is System.Xml.XmlElement)
                    {
                        GleamTech.Util.XmlToJson.AddItem(eleDic, node.Name, node);
                    }
                }
            }
            foreach (string key in eleDic.Keys)
            {
                System.Collections.ArrayList item = (System.Collections.ArrayList)eleDic[key];
                // A key with one value is written as "key":value; several values become "key":[v1,
                // v2] with no key inside.
                if (item.Count == 1)
                {
                    GleamTech.Util.XmlToJson.WriteJsonItem(key, item[0], jsonString, true);
                }
                else
                {
                    jsonString.Append("\"" + GleamTech.Util.XmlToJson.ApplySpecialChars(key) + "\":[");
                    foreach (object dic in item)
                    {
                        GleamTech.Util.XmlToJson.WriteJsonItem(key, dic, jsonString, false);
                    }
                    // Drops the ", " left by the last array member.
                    jsonString.Remove(jsonString.Length - 2, 2);
                    jsonString.Append("], ");
                }
            }
            // An element with no attributes or children skips this step and ends as {}.
            if (eleDic.Count > 0)
            {
                jsonString.Remove(jsonString.Length - 2, 2);
            }
            jsonString.Append("}");
        }

        private static void AddItem(System.Collections.SortedList dic, string itemKey, object itemValue)
        {

            // An element without attributes collapses to null when it is empty, or to its text
            // when that is its only child; any other element stays an XmlElement and is later
            // written as a nested object.
            if (itemValue is System.Xml.XmlElement)
            {
                System.Xml.XmlNode itemNode = (System.Xml.XmlNode)itemValue;
                if (itemNode.Attributes.Count == 0)
                {
                    if (itemNode.ChildNodes.Count == 0)
                    {
                        itemValue = null;
                    }
                    else
                    {
                        if ((itemNode.ChildNodes.Count == 1) && ((itemNode.ChildNodes[0] is System.Xml.XmlText) || (itemNode.ChildNodes[0] is System.Xml.XmlCDataSection)))
                        {
                            itemValue = itemNode.ChildNodes[0].InnerText;
                        }
                    }
                }
            }
            object dicItem = dic[itemKey];
            System.Collections.ArrayList list;
            if (dicItem == null)
            {
                list = new System.Collections.ArrayList();
                dic[itemKey] = list;
            }
            else
            {
                list = (System.Collections.ArrayList)dicItem;
            }
            list.Add(itemValue);
        }

        private static void WriteJsonItem(string key, object item, StringBuilder sb, bool isSingle)
        {
            if (item == null)
            {
                if (isSingle)
                {
                    sb.Append("\"" + GleamTech.Util.XmlToJson.ApplySpecialChars(key) + "\":");
                }
                sb.Append("null");
            }
            else
            {
                if (item is string)
                {
                    if (isSingle)
                    {
                        sb.Append("\"" + GleamTech.Util.XmlToJson.ApplySpecialChars(key) + "\":");
                    }
                    string xmlString = (string)item;
                    // Surrounding whitespace is trimmed from text and attribute values.
                    xmlString = xmlString.Trim();
                    sb.Append("\"" + GleamTech.Util.XmlToJson.ApplySpecialChars(xmlString) + "\"");
                }
                else
                {
                    GleamTech.Util.XmlToJson.WriteElement(sb, (System.Xml.XmlElement)item, isSingle);
                }
            }
            sb.Append(", ");
        }

        private static string ApplySpecialChars(string xmlString)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(xmlString.Length);
            for (int i = 0; i < xmlString.Length; i++)
            {
                char c = xmlString[i];
                if (char.IsControl(c) || (c == '\''))
                {
                    int intAsChar = c;
                    sb.Append("\\u" + intAsChar.ToString("x4"));
                }
                else
                {
                    if ((c == '\"') || (c == '\\') || (c == '/'))
                    {
                        sb.Append('\\');
                    }
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }
}
