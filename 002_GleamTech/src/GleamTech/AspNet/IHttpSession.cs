/*
 * Abstracts a per-user session holding string values by string key, with read-only and distributed
 * flags, a timeout and an explicit Commit.
 */
using System;

namespace GleamTech.AspNet
{
    public interface IHttpSession
    {
        Object OriginalSession { get; }

        String Id { get; }

        String CookieId { get; }

        Boolean IsReadOnly { get; }

        Boolean IsDistributed { get; }

        TimeSpan Timeout { get; }

        void Set(String key, String value);

        String Get(String key);

        void Remove(String key);

        void Commit();
    }
}
