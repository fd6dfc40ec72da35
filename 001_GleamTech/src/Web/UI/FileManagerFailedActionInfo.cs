using System.Collections;
using System.Collections.Generic;

namespace GleamTech.Web.UI
{
    /// <summary>
    /// A failed action: its name and its parameters by name (read from the parameter object's
    /// properties, or from a dictionary).
    /// </summary>
    public class FileManagerFailedActionInfo
    {
        public FileManagerFailedActionInfo(string name, object parameters)
        {
            Name = name;

            var dictionary = new Dictionary<string, object>();
            // The handlers' bags are ExpandoObjects: a dictionary of string keys, not an IDictionary.
            if (parameters is IDictionary<string, object>)
            {
                foreach (var pair in (IDictionary<string, object>)parameters)
                    dictionary[pair.Key] = pair.Value;
            }
            else if (parameters is IDictionary)
            {
                foreach (DictionaryEntry entry in (IDictionary)parameters)
                    dictionary[entry.Key.ToString()] = entry.Value;
            }
            else if (parameters != null)
            {
                foreach (var property in parameters.GetType().GetProperties())
                    if (property.GetIndexParameters().Length == 0)
                        dictionary[property.Name] = property.GetValue(parameters);
            }
            Parameters = dictionary;
        }

        public string Name { get; private set; }

        public object Parameters { get; private set; }
    }
}
