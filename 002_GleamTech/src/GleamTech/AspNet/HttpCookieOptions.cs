using System;

namespace GleamTech.AspNet
{
    /// <summary>
    /// Options of a cookie added to a response; null values keep the host's defaults.
    /// </summary>
    public class HttpCookieOptions
    {
        public string Path { get; set; }

        public DateTime? Expires { get; set; }

        public bool Secure { get; set; }

        public bool HttpOnly { get; set; }
    }
}
