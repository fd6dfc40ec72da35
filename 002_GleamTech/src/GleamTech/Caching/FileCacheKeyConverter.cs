using System;
using Newtonsoft.Json;

namespace GleamTech.Caching
{
    /// <summary>
    /// Writes a cache key as its string form and reads it back as the key type asked for.
    /// </summary>
    public class FileCacheKeyConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(FileCacheKey).IsAssignableFrom(objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var text = (string)reader.Value;
            return text == null ? null : FileCacheKey.Parse(text, objectType == typeof(FileCacheSourceKey) ? new FileCacheSourceKey() : new FileCacheKey());
        }
    }
}
