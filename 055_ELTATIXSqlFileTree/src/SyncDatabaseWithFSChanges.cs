/*
 * Applies batches of file-system watcher events to per-base SQLite databases of Item rows. Events
 * are grouped by the database their path maps to, and one context is opened per group. Each event
 * is then routed by change type to add, remove or rename logic, which finds rows by file name plus
 * hex prefix. Renaming a folder also rewrites the prefixes and keys of the rows beneath it. Writes
 * to a path's alternate data streams are wrapped in Item.SetFileWatcherLocker, with
 * ReleaseFileWatcherLocker in a finally block.
 */
using static ELTATIX.Extensions.AdsExtensions;
using static ELTATIX.Extensions.StringExtensions;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using ELTATIX.Objects.Enums;
using ELTATIX.Loggers;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace ELTATIX.SqlFileTree
{
    public static class SyncDatabaseWithFSChanges
    {
        public static async Task HandleLocalItemsAsync(IEnumerable<FileSystemEventArgs> values)
        {
            // Group all objects by local base
            var groupedByConnectionString = values
                .GroupBy(v => (new ValuesForConnection(v.FullPath)).ConnectionString + SqlFileTreeMethods.LOCALBASE);
            // Events in a group are applied one at a time on a shared context, in the order the
            // enumerable yields them.
            foreach (var group in groupedByConnectionString)
            {
                using var connection = new SqliteConnection(group.Key);
                await connection.OpenAsync().ConfigureAwait(false);
                using var context = new FileSqlContext(group.Key);
                foreach (var value in group)
                {
                    await HandleLocalItemAsync(value, context).ConfigureAwait(false);
                }
            }
        }

        private static async Task HandleLocalItemAsync(FileSystemEventArgs args, FileSqlContext context)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            // Created and Changed share the add path. Renamed passes the old full path and only
            // the new file name, from which the rename logic rebuilds the new path. All is ignored
            // and any other value throws.
            switch (args.ChangeType)
            {
                case WatcherChangeTypes.Created:
                case WatcherChangeTypes.Changed:
                    await AddLocalItemAsync(args.FullPath, context).ConfigureAwait(false);
                    break;
                case WatcherChangeTypes.Deleted:
                    await RemoveLocalItemAsync(args.FullPath, context).ConfigureAwait(false);
                    break;
                case WatcherChangeTypes.Renamed:
                    var rargs = args as RenamedEventArgs;
                    var fileName = Path.GetFileName(args.FullPath);
                    await RenameLocalItemAsync(rargs.OldFullPath, fileName, context).ConfigureAwait(false);
                    break;
                case WatcherChangeTypes.All:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(args));
            }
        }

        private static async Task AddLocalItemAsync(string fullPath, FileSqlContext context)
        {
            if (!File.Exists(fullPath) && !Directory.Exists(fullPath))
            {
                SqlFileTreeMethods.LoggingService.LogError($"Can't add item {fullPath} to database, because this object is not exists");
                return;
            }
            var valuesForConnection = new ValuesForConnection(fullPath);
            var itemName = Path.GetFileName(fullPath);

            try
            {
                Item dbFile;
                var items = context.items;
                var attr = File.GetAttributes(fullPath);
                // Folders get a row built from the path and hex prefix, and their GUID stream is
                // checked or written under the watcher lock. Files get a row from
                // Item.CreateItemAsync with the current user ID.
                if ((attr & FileAttributes.Directory) == FileAttributes.Directory)// Adding a FOLDER
                {
                    dbFile = new Item(fullPath, valuesForConnection.HexPrefix);
                    Item.SetFileWatcherLocker(fullPath);
                    try
                    {
                        var id = await fullPath.CheckGuidAndMakeNewIfNullAsync().ConfigureAwait(false);
                    }
                    finally
                    {
                        Item.ReleaseFileWatcherLocker(fullPath);
                    }
                }
                else // Adding a FILE
                {
                    dbFile = await Item.CreateItemAsync(new FileInfo(fullPath), SqlFileTreeMethods.s_userID).ConfigureAwait(false);
                }
                // Existing rows are matched on name and prefix, the same pair the remove and
                // rename paths use, so a Changed event on a known item adds no second row.
                var localFile = items.FirstOrDefault(x => x.orig_name == dbFile.orig_name && x.prefix == dbFile.prefix);
                if (localFile == null)
                {
                    items.Add(dbFile);
                }
                else
                {
                    var compResult = ItemComparisonResult.Compare(localFile, dbFile);
                }

                await context.SaveChangesAsync().ConfigureAwait(true);
                // After saving, the local path marker stream is read, and the GUID and path
                // markers are written only when it is empty or missing.
                var localPathMarker = fullPath.ReadInAds(AdsStreamType.LocalPathMarker);
                // If File or Directory moved to another folder from folder being watched
                // New Item will created, but .Ads does not 
                if (string.IsNullOrEmpty(localPathMarker))
                {
                    Item.SetFileWatcherLocker(fullPath);
                    try
                    {
                        await fullPath.WriteGuidAndLocalPathMarkersIfNotTheSameAsync().ConfigureAwait(false);
                    }
                    finally
                    {
                        Item.ReleaseFileWatcherLocker(fullPath);
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike remove and rename, add failures are rethrown after logging, which ends
                // HandleLocalItemsAsync for the remaining events of the batch.
                SqlFileTreeMethods.LoggingService.LogError(ex, ex.Message);
                throw;
            }
        }

        private static async Task RemoveLocalItemAsync(string fullPath, FileSqlContext context)
        {
            var valuesForConnection = new ValuesForConnection(fullPath);
            var itemName = Path.GetFileName(fullPath);
            try
            {
                var items = context.items;
                // A missing row is logged and nothing changes. Any exception is logged and
                // swallowed, so the rest of the batch goes on.
                var item = items.FirstOrDefault(x => x.orig_name == itemName && x.prefix == valuesForConnection.HexPrefix);
                if (item == null)
                {
                    SqlFileTreeMethods.LoggingService.LogError($"Item {fullPath} not found");
                    return;
                }
                items.Remove(item);
                await context.SaveChangesAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                SqlFileTreeMethods.LoggingService.LogError(ex, "Exception while removing item from local DB");
            }
        }

        /// <summary>
        /// Handles a single rename outside a watcher batch. It derives the database from the old
        /// path, opens its own context and delegates. Errors are logged with their stack trace and
        /// not rethrown.
        /// </summary>
        public static async Task RenameItemAsync(string oldFullPath, string newFileName)
        {
            var oldValues = new ValuesForConnection(oldFullPath);
            var connectionString = oldValues.ConnectionString + SqlFileTreeMethods.LOCALBASE;
            try
            {
                using var connection = new SqliteConnection(connectionString);
                await connection.OpenAsync().ConfigureAwait(false);
                using var context = new FileSqlContext(connectionString);
                await RenameLocalItemAsync(oldFullPath, newFileName, context).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                SqlFileTreeMethods.LoggingService.LogError(ex, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private static async Task RenameLocalItemAsync(string oldFullPath, string newFileName, FileSqlContext context)
        {
            var valuesForConnection = new ValuesForConnection(oldFullPath);
            var itemName = Path.GetFileName(oldFullPath);
            var directoryPath = Path.GetDirectoryName(oldFullPath);
            // The new path keeps the old folder and swaps in the new name, for example
            // C:\B\x\a.txt renamed to b.txt gives C:\B\x\b.txt, so the row's prefix is left
            // unchanged.
            var newFullPath = Path.Combine(directoryPath, newFileName);
            try
            {
                var items = context.items;
                var item = items.FirstOrDefault(x => x.orig_name == itemName && x.prefix == valuesForConnection.HexPrefix);
                if (item == null)
                {
                    SqlFileTreeMethods.LoggingService.LogError($"Item {oldFullPath} not found, created a new item for {newFileName}");
                    // With no known row, a file row is created from the new path if a file exists
                    // there; otherwise a row is built from the path and prefix as for folders.
                    item = File.Exists(newFullPath) ? 
                        await Item.CreateItemAsync(new FileInfo(newFullPath), SqlFileTreeMethods.s_userID).ConfigureAwait(false) : 
                        new Item(newFullPath, valuesForConnection.HexPrefix);
                    items.Add(item);
                }
                else
                {
                    item.orig_name = newFileName;
                    if (Directory.Exists(newFullPath))
                    {
                        // orig_name is set before this call because the rewrite builds the new
                        // prefix from it, and the call still needs the old key to find the
                        // children. The key is recomputed only afterwards.
                        RenamePrefixesOnDependingItems(item, items);
                        item.key = item.orig_name.ToHexString().ToLowerInvariant();
                    }
                }
                await context.SaveChangesAsync().ConfigureAwait(false);
                // The marker stream is rewritten only after SaveChangesAsync has stored the row
                // change; a failure in either step is logged and swallowed.
                Item.SetFileWatcherLocker(newFullPath);
                try
                {
                    await newFullPath.WriteInAdsAsync(newFullPath, AdsStreamType.LocalPathMarker).ConfigureAwait(false);
                }
                finally
                {
                    Item.ReleaseFileWatcherLocker(newFullPath);
                }
            }
            catch (Exception ex)
            {
                SqlFileTreeMethods.LoggingService.LogError(ex, "Exception while renaming item in local DB");
            }
        }

        /// <summary>
        /// oldParentPrefix joins the folder's prefix with its old key, normalizes slashes to '/'
        /// and ensures a trailing '/': prefix ab/ with key cd gives ab/cd/. Every row whose prefix
        /// starts with that string has it replaced by the prefix joined with the hex prefix of the
        /// new name, and child folders get their key recomputed from orig_name. Nothing is saved
        /// here; the caller's SaveChangesAsync persists the changes.
        /// </summary>
        public static void RenamePrefixesOnDependingItems(Item item, DbSet<Item> items)
        {
            var oldParentPrefix = Path.Combine(item.prefix, item.key).Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (oldParentPrefix[^1] != Path.AltDirectorySeparatorChar)
            {
                oldParentPrefix += Path.AltDirectorySeparatorChar;
            }
            var newPrefixStart = Path.Combine(item.prefix, (item.orig_name).ToHexPrefix().ToLowerInvariant());
            // The trailing '/' makes the match cover only rows inside the folder, not a sibling
            // such as ab/cde/ whose name begins with the same characters.
            var itemsOnSamePrefixDir = items.Where(x => x.prefix.StartsWith(oldParentPrefix));
            foreach (var itemOnSamePrefixDir in itemsOnSamePrefixDir)
            {
                itemOnSamePrefixDir.prefix = itemOnSamePrefixDir.prefix.Replace(oldParentPrefix, newPrefixStart);
                if (itemOnSamePrefixDir.is_dir)
                {
                    itemOnSamePrefixDir.key = itemOnSamePrefixDir.orig_name.ToHexString().ToLowerInvariant();
                }
            }
        }
    }
}
