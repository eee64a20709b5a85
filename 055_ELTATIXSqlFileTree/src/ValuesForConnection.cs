/*
 * Maps a local file path to the database it belongs to and the row prefix it is stored under. The
 * constructor first finds the registered base folder that contains the path. It then derives the
 * hex prefix of the path's parent relative to that base. Finally it builds a SQLite connection
 * string from the database folder and a name taken from the base. The three lookups run under one
 * shared static lock, which C# allows to be re-entered by the same thread.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;

using ELTATIX.Loggers;

using static ELTATIX.Extensions.StringExtensions;

namespace ELTATIX.SqlFileTree
{
    internal class ValuesForConnection
    {
        public ValuesForConnection() { }
        private static readonly object lockObject = new();
        static LoggingService LoggingService { get; set; } = new LoggingService();
        public ValuesForConnection(string pathToFile)
        {
            BucketDir = GetBucketDir(pathToFile);
            HexPrefix = GetPrefix(pathToFile, BucketDir);
            ConnectionString = SqlFileTreeMethods.SQL_START + Path.Combine(SqlFileTreeMethods.DataBaseFolder, GetDatabaseName(pathToFile, BucketDir));
        }
        public string BucketDir;
        public string HexPrefix;
        public string ConnectionString;

        /// <summary>
        /// When no registered base matches, this falls back to the tenant sync folder, compared
        /// case-insensitively. It throws ArgumentException if the path lies outside that folder
        /// too.
        /// </summary>
        internal static string GetBucketDir(string fullLocalFilePath)
        {
            lock (lockObject)
            {
                if (SqlFileTreeMethods.SqlBasesPaths == null)
                {
                    LoggingService.LogError("SqlBasesPaths is null");
                    throw new NotImplementedException();
                }
                // The first registered base that the path lies under as a folder wins, so
                // nested or overlapping bases depend on list order.
                var dir = SqlFileTreeMethods.SqlBasesPaths!.FirstOrDefault(x => fullLocalFilePath.StartsWith(
                    x.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal));
                if (string.IsNullOrEmpty(dir))
                {
                    if (!fullLocalFilePath.StartsWith(SqlFileTreeMethods.s_syncFolder, StringComparison.OrdinalIgnoreCase)) throw new ArgumentException($"{fullLocalFilePath} is not a part of current tenant");
                    dir = SqlFileTreeMethods.s_syncFolder;
                }
                return dir;
            }
        }

        internal static string GetDatabaseName(string fullPath, string bucketDir = null)
        {
            lock (lockObject)
            {
                bucketDir ??= GetBucketDir(fullPath);
                // The sync folder maps to the tenant ID plus TENANTLABEL. Any other base uses its
                // last folder name without extension, so base C:\Bases\proj names the database
                // proj.
                return bucketDir == SqlFileTreeMethods.s_syncFolder ? SqlFileTreeMethods.s_tenantID + SqlFileTreeMethods.TENANTLABEL : Path.GetFileNameWithoutExtension(bucketDir);
            }
        }

        internal static string GetPrefix(string fullPath, string bucketDir = null)
        {
            lock (lockObject)
            {
                bucketDir ??= GetBucketDir(fullPath);
                // The base path is stripped from the parent folder: for base C:\B and file
                // C:\B\x\y\f.txt this leaves \x\y, which becomes x/y before hex encoding. A file
                // directly inside the base yields an empty prefix.
                var localPrefix = Path.GetDirectoryName(fullPath).Replace(bucketDir, "", StringComparison.OrdinalIgnoreCase);
                if (localPrefix.StartsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    localPrefix = localPrefix.Remove(0, 1).Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).ToHexPrefix();
                }
                return localPrefix.ToLower(CultureInfo.InvariantCulture);
            }
        }
    }
}
