using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GleamTech.DocumentUltimate.AspNet
{
    /// <summary>
    /// Contains parameters that will be served to <see cref="GleamTech.DocumentUltimate.AspNet.IDocumentHandler">IDocumentHandler</see> components while processing a document.
    /// All parameters are supplied by deserializing an internal <see cref="GleamTech.DocumentUltimate.AspNet.DocumentHandlerParameters">JSON object</see>
    /// through recognized keys. Values assigned for most keys should be JSON supported (since <c>Newtonsoft.Json</c> is used internally) in order to comply with the example
    /// <see cref="GleamTech.DocumentUltimate.AspNet.DocumentHandlerParameters.Set">call structure</see>.
    /// </summary>
    [JsonConverter(typeof(DocumentHandlerParameters.DocumentHandlerParametersConverter))]
    public class DocumentHandlerParameters
    {
        /// <summary>
        /// All parameters live in this one JSON object, so values are stored as tokens and
        /// converted back on each Get.
        /// </summary>
        internal readonly JObject values;

        /// <summary>
        /// Creates an instance of the <see cref="GleamTech.DocumentUltimate.AspNet.DocumentHandlerParameters">DocumentHandlerParameters</see> class.
        /// </summary>
        public DocumentHandlerParameters()
        {
            values = new JObject();
        }

        /// <summary>
        /// Wraps the loaded object as is, without copying, so the instance shares it with the
        /// caller.
        /// </summary>
        internal DocumentHandlerParameters(JObject jsonObject)
        {
            values = jsonObject;
        }

        /// <summary>
        /// Sets a parameter value with the specified name.
        /// </summary>
        public void Set(string parameterName, object parameterValue)
        {
            // FromObject throws on a null value; overwriting an existing name replaces its value.
            values[parameterName] = JToken.FromObject(parameterValue);
        }

        /// <summary>
        /// Gets a parameter value with the specified name. Returns <c>default(T)</c> if the name is invalid.
        /// </summary>
        public T Get<T>(string parameterName)
        {
            var property = values.Property(parameterName);

            if (property == null)
                return default(T);

            // Conversion happens on every call, so a type that does not match the stored token
            // throws here rather than at Set time.
            return property.Value.ToObject<T>();
        }

        /// <summary>
        /// Removes a parameter with the specified name. Returns <c>false</c> if the name is invalid.
        /// </summary>
        public bool Remove(string parameterName)
        {
            return values.Remove(parameterName);
        }

        /// <summary>
        /// Removes all parameters.
        /// </summary>
        public void Clear()
        {
            values.RemoveAll();
        }

        /// <summary>
        /// Writes the parameters as their bare JSON object instead of as an object with a values
        /// field, and reads them back the same way.
        /// </summary>
        private class DocumentHandlerParametersConverter : JsonConverter
        {
            private readonly Type _type = typeof(DocumentHandlerParameters);

            public override bool CanConvert(Type objectType)
            {
                return _type.IsAssignableFrom(objectType);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                // A JSON null yields a null instance rather than an empty parameter set.
                if (reader.TokenType == JsonToken.Null)
                    return null;

                return new DocumentHandlerParameters(JObject.Load(reader));
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                if (value == null)
                {
                    writer.WriteNull();
                    return;
                }

                ((DocumentHandlerParameters) value).values.WriteTo(writer);
            }
        }
    }
}
