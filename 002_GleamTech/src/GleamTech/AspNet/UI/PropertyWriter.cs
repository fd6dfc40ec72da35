using GleamTech.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GleamTech.AspNet.UI
{
    /// <summary>
    /// Collects the properties a component passes to its client object, written as one JSON object.
    /// </summary>
    public sealed class PropertyWriter
    {
        private static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

        private readonly JObject _properties = new JObject();

        /// <summary>
        /// Writes a value: a string, number, boolean or enum (as its number); a path as its string.
        /// </summary>
        public void Write(string name, object value)
        {
            if (value is ForwardSlashPath path)
                value = path.ToString();

            _properties[name] = value == null ? JValue.CreateNull() : JToken.FromObject(value, Serializer);
        }

        /// <summary>
        /// Writes an object with its public properties.
        /// </summary>
        public void WriteObject(string name, object value)
        {
            _properties[name] = value == null ? JValue.CreateNull() : JToken.FromObject(value, Serializer);
        }

        /// <summary>
        /// The properties as JSON that is safe inside a script block.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(_properties, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeHtml });
        }
    }
}
