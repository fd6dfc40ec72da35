using System;
using Newtonsoft.Json;

namespace GleamTech.AspNet
{
    /// <summary>
    /// An error as JSON for a client: its message, and in debug mode also its type and details
    /// (the exception's full text with inner exceptions and stack traces).
    /// </summary>
    public class JsonMethodExceptionResult
    {
        private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            StringEscapeHandling = StringEscapeHandling.EscapeHtml
        };

        public JsonMethodExceptionResult(Exception exception, bool debugMode)
        {
            Message = exception.Message;
            if (debugMode)
            {
                Type = exception.GetType().FullName;
                Details = exception.ToString();
            }
        }

        [JsonProperty("message")]
        public string Message { get; }

        [JsonProperty("type")]
        public string Type { get; }

        [JsonProperty("details")]
        public string Details { get; }

        /// <summary>
        /// HTML-safe JSON ("&lt;", "&gt;", "&amp;" and quotes are escaped), so it can be put into a
        /// page or a script block as it is.
        /// </summary>
        public string ToJsonString()
        {
            return JsonConvert.SerializeObject(this, SerializerSettings);
        }
    }
}
