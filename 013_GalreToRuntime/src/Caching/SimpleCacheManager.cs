using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace GalreTo.Runtime.Caching
{
    /// <summary>
    /// Defines a cache of values grouped by domain (for example an entity type name) and key.
    /// </summary>
    public interface ICacheManager
    {
        /// <summary>Gets a cached value, or null.</summary>
        object Get(string domain, string key);

        /// <summary>Adds or replaces a cached value; properties may give options such as "timeout" in milliseconds.</summary>
        void Add(string domain, string key, object value, IDictionary properties);

        /// <summary>Removes a cached value.</summary>
        void Remove(string domain, string key);

        /// <summary>Removes all the values of a domain.</summary>
        void Clear(string domain);
    }

    /// <summary>
    /// Represents an in-memory cache. A value added with a "timeout" property (milliseconds) expires after that time.
    /// </summary>
    public class SimpleCacheManager : ICacheManager
    {
        private static readonly SimpleCacheManager _current = new SimpleCacheManager();
        private readonly Dictionary<string, Dictionary<string, Entry>> _domains = new Dictionary<string, Dictionary<string, Entry>>(StringComparer.Ordinal);
        private readonly object _lock = new object();

        private sealed class Entry
        {
            public object Value;
            public DateTime Expires;
        }

        /// <summary>Gets the shared cache.</summary>
        public static SimpleCacheManager Current
        {
            get { return _current; }
        }

        /// <summary>Builds a cache key from values: their invariant texts joined by a separator that cannot be typed.</summary>
        public static string BuildCacheKey(params object[] values)
        {
            if (values == null)
                return null;

            string[] texts = new string[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                texts[i] = string.Format(CultureInfo.InvariantCulture, "{0}", values[i]);
            }
            return string.Join("\u0001", texts);
        }

        /// <summary>Gets the key a value is stored under; derived caches may add a scope to it.</summary>
        protected virtual string GetKey(string key)
        {
            return key;
        }

        /// <inheritdoc/>
        public virtual object Get(string domain, string key)
        {
            if (domain == null)
                throw new ArgumentNullException("domain");

            if (key == null)
                return null;

            lock (_lock)
            {
                Dictionary<string, Entry> entries;
                Entry entry;
                if (!_domains.TryGetValue(domain, out entries) || !entries.TryGetValue(GetKey(key), out entry))
                    return null;

                if (entry.Expires < DateTime.UtcNow)
                {
                    entries.Remove(GetKey(key));
                    return null;
                }
                return entry.Value;
            }
        }

        /// <inheritdoc/>
        public virtual void Add(string domain, string key, object value, IDictionary properties)
        {
            if (domain == null)
                throw new ArgumentNullException("domain");

            if (key == null)
                throw new ArgumentNullException("key");

            int timeout = properties != null ? GalreTo.Runtime.Utilities.ConvertUtilities.ChangeType(properties["timeout"], -1) : -1;
            Entry entry = new Entry { Value = value, Expires = timeout > 0 ? DateTime.UtcNow.AddMilliseconds(timeout) : DateTime.MaxValue };
            lock (_lock)
            {
                Dictionary<string, Entry> entries;
                if (!_domains.TryGetValue(domain, out entries))
                {
                    entries = new Dictionary<string, Entry>(StringComparer.Ordinal);
                    _domains.Add(domain, entries);
                }
                entries[GetKey(key)] = entry;
            }
        }

        /// <inheritdoc/>
        public virtual void Remove(string domain, string key)
        {
            if (domain == null)
                throw new ArgumentNullException("domain");

            lock (_lock)
            {
                Dictionary<string, Entry> entries;
                if (key != null && _domains.TryGetValue(domain, out entries))
                {
                    entries.Remove(GetKey(key));
                }
            }
        }

        /// <inheritdoc/>
        public virtual void Clear(string domain)
        {
            if (domain == null)
                throw new ArgumentNullException("domain");

            lock (_lock)
            {
                _domains.Remove(domain);
            }
        }
    }

    /// <summary>
    /// Represents an in-memory cache whose values are kept per current UI culture.
    /// </summary>
    public class LocaleCacheManager : SimpleCacheManager
    {
        /// <inheritdoc/>
        protected override string GetKey(string key)
        {
            return CultureInfo.CurrentUICulture.Name + "\0" + key;
        }
    }
}
