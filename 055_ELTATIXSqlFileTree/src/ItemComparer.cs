/*
 * Defines value equality for Item by comparing its stored fields, so hashed collections and LINQ
 * set operations can treat two separately loaded rows holding the same data as one.
 */
using static ELTATIX.Extensions.AdsExtensions;
using static ELTATIX.Extensions.StringExtensions;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Security.Cryptography;
using ELTATIX.Objects.Enums;
using ELTATIX.Loggers;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace ELTATIX.SqlFileTree
{
    public class ItemComparer : IEqualityComparer<Item>
    {

        public bool Equals(Item x, Item y)
        {
            if (x is null && y is null)
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            return x.key == y.key &&
                   x.prefix == y.prefix &&
                   x.orig_name == y.orig_name &&
                   x.is_dir == y.is_dir &&
                   x.is_locked == y.is_locked &&
                   x.bytes == y.bytes &&
                   x.version == y.version;
        }

        /// <summary>
        /// The hash combines every field that Equals compares except key. Equal items therefore
        /// always hash alike, while items that differ only in key share a hash but still compare
        /// unequal. A null item hashes to 0.
        /// </summary>
        public int GetHashCode(Item obj)
        {
            if (obj is null)
            {
                return 0;
            }

            var hash = new System.HashCode();
            hash.Add(obj.prefix);
            hash.Add(obj.orig_name);
            hash.Add(obj.is_dir);
            hash.Add(obj.is_locked);
            hash.Add(obj.bytes);
            hash.Add(obj.version);

            return hash.ToHashCode();
        }
    }
}
