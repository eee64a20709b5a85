/*
 * Process-wide store of derived Npgsql parameter lists, keyed by "schema.name", with a missing
 * schema treated as "public". All access to the dictionary happens under one lock. Lists are
 * cloned on the way in and on the way out, so callers do not share parameter objects with the
 * cache or with each other.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Npgsql;

namespace GalreTo.Runtime.PostgreSQL
{
    public class PostgreSQLParameterCache
    {
        /// <summary>
        /// Created on first use; CompareExchange installs only the first object, so threads racing
        /// here all lock on the same instance.
        /// </summary>
        internal static object SyncObject
        {
            get
            {
                if (_syncObject == null)
                {
                    Interlocked.CompareExchange(ref _syncObject, new object(), null);
                }
                return _syncObject;
            }
        }

        private static string GetKey(string schema, string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            // A null or empty schema maps to "public", so (null, "f") and ("public", "f") share
            // the key "public.f".
            if (string.IsNullOrEmpty(schema))
            {
                schema = "public";
            }

            return string.Format("{0}.{1}", schema, name);
        }

        public static IList<NpgsqlParameter> GetCachedParameterList(string schema, string name)
        {
            string key = GetKey(schema, name);
            IList<NpgsqlParameter> parameters;
            lock (SyncObject)
            {
                if (!_cache.TryGetValue(key, out parameters))
                {
                    return null;
                }

                var list = new List<NpgsqlParameter>();
                foreach (NpgsqlParameter npgsqlParameter in parameters)
                {
                    list.Add(npgsqlParameter.Clone());
                }
                return list;
            }
        }

        /// <summary>
        /// First writer wins: an existing entry is left as it is, so a later call cannot replace a
        /// cached list.
        /// </summary>
        public static void CacheParameters(string schema, string name, IList<NpgsqlParameter> parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            string key = GetKey(schema, name);
            lock (SyncObject)
            {
                if (_cache.ContainsKey(key))
                {
                    return;
                }

                var list = new List<NpgsqlParameter>();
                foreach (NpgsqlParameter npgsqlParameter in parameters)
                {
                    list.Add(npgsqlParameter.Clone());
                }

                _cache.Add(key, list);
            }
        }

        private static readonly Dictionary<string, IList<NpgsqlParameter>> _cache = new Dictionary<string, IList<NpgsqlParameter>>();
        private static object _syncObject;
    }
}
