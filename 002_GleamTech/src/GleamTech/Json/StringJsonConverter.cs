using System;
using System.ComponentModel;
using System.Globalization;
using Newtonsoft.Json;

namespace GleamTech.Json
{
    /// <summary>
    /// Writes a value as its string form and reads it back through the type's TypeConverter,
    /// or else through a constructor taking a string.
    /// </summary>
    public class StringJsonConverter : JsonConverter
    {
        private readonly Type objectType;

        public StringJsonConverter(Type objectType)
        {
            this.objectType = objectType;
        }

        public override bool CanConvert(Type type)
        {
            return objectType.IsAssignableFrom(type);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
                writer.WriteNull();
            else
                writer.WriteValue(Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        public override object ReadJson(JsonReader reader, Type type, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            var text = Convert.ToString(reader.Value, CultureInfo.InvariantCulture);
            var converter = TypeDescriptor.GetConverter(type);
            if (converter.CanConvertFrom(typeof(string)))
                return converter.ConvertFromInvariantString(text);

            return Activator.CreateInstance(type, text);
        }
    }
}
