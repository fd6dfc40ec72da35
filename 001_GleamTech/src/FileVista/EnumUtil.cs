/*
 * Builds a JSON object from every value of enum type T, optionally in descending order. Each entry
 * maps name to value or, with valueAsKey, numeric value to name. The callback receives each name
 * and value as it is written. A T that is not an enum throws from Enum.GetValues.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;

namespace GleamTech.FileVista
{
    public static class EnumUtil
    {
        public static string Serialize<T>(Action<string, T> callback, bool sortDescending = false, bool valueAsKey = false)
        {
            var values = (IEnumerable<T>)Enum.GetValues(typeof(T));
            if (sortDescending)
            {
                // Enums compare by their underlying number, so the highest value comes first.
                values = values.OrderByDescending(v => v);
            }
            using (var textWriter = new StringWriter())
            {
                using (var jsonWriter = new JsonTextWriter(textWriter))
                {
                    jsonWriter.WriteStartObject();
                    foreach (var value in values)
                    {
                        var key = value.ToString();
                        if (valueAsKey)
                        {
                            // The invariant culture keeps keys such as "-1" the same on every
                            // locale; a value outside the int range makes Convert.ToInt32 throw.
                            jsonWriter.WritePropertyName(Convert.ToInt32(value).ToString(CultureInfo.InvariantCulture));
                            jsonWriter.WriteValue(key);
                        }
                        else
                        {
                            jsonWriter.WritePropertyName(key);
                            jsonWriter.WriteValue(value);
                        }
                        callback?.Invoke(key, value);
                    }
                    jsonWriter.WriteEndObject();
                    // Flushing pushes any output still buffered in the JSON writer into the
                    // StringBuilder before it is read.
                    jsonWriter.Flush();
                    return textWriter.GetStringBuilder().ToString();                    
                }
            }
        }
    }
}
