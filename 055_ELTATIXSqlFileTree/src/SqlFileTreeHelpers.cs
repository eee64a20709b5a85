/*
 * Reads and updates file records (Item) kept in per-bucket SQLite databases. Each bucket has a
 * local database and a synced database, reached by appending LOCALBASE or SYNCEDBASE to a
 * connection string that ValuesForConnection derives from a file path. A record is found by its
 * orig_name plus its prefix, the parent directory's encoded path. A directory's descendants all
 * have prefixes that begin with the directory's prefix followed by the ToHexPrefix of its name,
 * which is how renames, moves and subtree filtering find them. Each public method opens its own
 * SqliteConnection and FileSqlContext and disposes them before returning. ItemsComparer classifies
 * two records for CompareItems and CompareFilesWithAddingToSyncList, and the latter queues events
 * into s_syncList.
 */
namespace ELTATIX.SqlFileTree;

#region using directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using ELTATIX.Extensions;
using ELTATIX.Objects.Classes;
using ELTATIX.Objects.Classes.OutputContracts;
using ELTATIX.Objects.Enums;

using Microsoft.Data.Sqlite;

using Microsoft.EntityFrameworkCore;

using static ELTATIX.SqlFileTree.SqlFileTreeMethods;

#endregion using directives

/// <summary>
/// All members are static. The only state they touch outside their own databases is the statically
/// imported folder paths, database list and s_syncList.
/// </summary>
public static class SqlFileTreeHelpers
{
    /// <summary>
    /// Get new item for file from the local actual state of file system
    /// or remove an item if object is not exists in the file system
    /// </summary>
    /// <param name="syncedItem"> Item from synced database</param>
    /// <param name="bucketDir"> Bucket directory to find an item</param>
    /// <returns>Task</returns>
    /// <exception cref="ArgumentNullException">Thrown when syncedItem parameter is null</exception>
    public static async Task AddLocalItemAsync(Item syncedItem, string bucketDir)
    {
        // Checking here makes a null argument fail with ArgumentNullException before AddItemAsync
        // dereferences it to build the local path.
        if (syncedItem is null)
        {
            throw new ArgumentNullException(nameof(syncedItem));
        }

        // AddItemAsync throws FileNotFoundException when neither a file nor a directory exists at
        // the computed path. It wraps any database or marker-writing failure in
        // InvalidOperationException.
        await AddItemAsync(syncedItem, bucketDir, LOCALBASE).ConfigureAwait(true);
    }

    /// <summary>
    /// Get new item for file from the server database and create it in local database
    /// or remove an item if object is not exists in the file system
    /// </summary>
    /// <param name="syncedItem"> Item from synced database</param>
    /// <param name="bucketDir"> Bucket directory to find an item</param>
    /// <returns>Task</returns>
    /// <exception cref="ArgumentNullException">Thrown when syncedItem parameter is null</exception>
    public static async Task AddSyncedItemAsync(Item syncedItem, string bucketDir)
    {
        if (syncedItem is null)
        {
            throw new ArgumentNullException(nameof(syncedItem));
        }

        // Same route as AddLocalItemAsync, but the record is replaced in the bucket's synced
        // database instead of its local one.
        await AddItemAsync(syncedItem, bucketDir, SYNCEDBASE).ConfigureAwait(true);
    }

    /// <summary>
    /// Change prefix field to all items contains old prefix in the local database
    /// </summary>
    /// <param name="oldFullPath"> The old parentDir name</param>
    /// <param name="newFullPath"> The new parentDir name</param>
    /// <returns>Task</returns>
    public static async Task ChangePrefixesOnItemsInDirAsync(string oldFullPath, string newFullPath)
    {
        // The new path decides which bucket database is written and the new parent prefix. The old
        // path supplies the old parent prefix and, if it differs, the old bucket's connection
        // string.
        var newValuesForConnection = new ValuesForConnection(newFullPath);
        var oldValues = new ValuesForConnection(oldFullPath);
        var localBasePath = newValuesForConnection.ConnectionString + LOCALBASE;
        // The name comes from the old path and is then searched under the new parent prefix. Only
        // the parent changes between the two lookups, not the name.
        var itemName = Path.GetFileName(oldFullPath);
        Item item;
        try
        {
            using (SqliteConnection connection = new(localBasePath))
            {
                await connection.OpenAsync().ConfigureAwait(false);

                using (var context = new FileSqlContext(localBasePath))
                {
                    var items = context.items;
                    // Different connection strings mean the move crosses buckets. Matching records
                    // are first copied into this context from the old bucket's local database.
                    // They are saved at once so the lookup below can find them in the new
                    // database.
                    if (oldValues.ConnectionString != newValuesForConnection.ConnectionString)
                    {
                        await MoveItemsFromAnotherBucket(oldValues, oldFullPath, items).ConfigureAwait(false);
                        await context.SaveChangesAsync().ConfigureAwait(false);
                    }

                    var listItems = items.ToList();
                    // The lookup key is the old name under the new parent prefix. For a move
                    // within one bucket, the caller is expected to have updated the record's
                    // prefix already.
                    item = items.FirstOrDefault(x => x.orig_name == itemName && x.prefix == newValuesForConnection.HexPrefix);

                    // When no record matches, a fresh one is built from the new path and tracked
                    // as Added. It is persisted by one of the SaveChangesAsync calls further down.
                    if (item is null)
                    {
                        LoggingService.LogError("Item " + oldFullPath + " not found, created a new item for " + newFullPath);
                        item = new Item(newFullPath, newValuesForConnection.HexPrefix);
                        await items.AddAsync(item).ConfigureAwait(false);
                    }

                    // Assigning the new parent prefix again means a record found or created above
                    // always ends up under the new parent.
                    item.prefix = newValuesForConnection.HexPrefix;
                    // Descendants of a directory carry the parent prefix followed by the lowercase
                    // hex of the directory's name. Example: with old parent prefix P1 and a name
                    // encoding to N, every descendant prefix starts with P1N. With new parent
                    // prefix P2, the replacement start becomes P2N.
                    var oldPrefix = oldValues.HexPrefix + item.orig_name.ToHexPrefix().ToLowerInvariant();
                    var newParentPrefix = item.prefix + item.orig_name.ToHexPrefix().ToLowerInvariant();

                    //change parent prefix to all dependent items
                    var itemsWithOldPrefix = items.Where(x => x.prefix.StartsWith(oldPrefix));
                    // A plain file or an empty directory has no dependents. The pending change to
                    // the item itself is still saved before the early return.
                    if (!itemsWithOldPrefix.Any())
                    {
                        LoggingService.LogInfo("Not found any item from folder " + oldFullPath);
                        await context.SaveChangesAsync().ConfigureAwait(false);
                        return;
                    }

                    // The query is evaluated here against the database. The records it yields are
                    // tracked by this context, so the edits below are saved with it.
                    foreach (var dependingItem in itemsWithOldPrefix)
                    {
                        // Only the leading oldPrefix is substituted.
                        dependingItem.prefix = newParentPrefix + dependingItem.prefix.Substring(oldPrefix.Length);
                    }

                    // One SaveChangesAsync persists the item's new prefix and every rewritten
                    // descendant together.
                    await context.SaveChangesAsync().ConfigureAwait(false);
                    await connection.CloseAsync().ConfigureAwait(false);
                }
            }
        }
        catch (Exception ex)
        {
            // The error is logged and rethrown unchanged, so callers still see the failure.
            LoggingService.LogError(ex, ex.ToString());
            throw;
        }
    }

    /// <summary>
    /// Compare two items from local and remote files
    /// </summary>
    /// <param name="fullPath">Full local path</param>
    /// <param name="firstDB">The first data base, such as local</param>
    /// <param name="secondDB">The second data base. such as synced</param>
    /// <returns>Compare result of two files</returns>
    public static ComparationItemResults CompareItems(string fullPath, string firstDB, string secondDB)
    {
        // The null check runs before the file is touched. A null path fails with
        // ArgumentNullException rather than inside ReadInAds.
        if (fullPath is null)
        {
            throw new ArgumentNullException(nameof(fullPath));
        }

        // Only the presence of the FileGuid marker matters here. A file without one returns Error
        // before any database is opened.
        var guid = fullPath.ReadInAds(AdsStreamType.FileGuid);
        ComparationItemResults result;

        if (string.IsNullOrEmpty(guid))
        {
            return ComparationItemResults.Error;
        }

        // The bucket's connection string and the file's parent prefix come from the path. Both
        // databases are searched with the same name and prefix.
        ValuesForConnection values = new(fullPath);
        var firstBasePath = values.ConnectionString + firstDB;
        var secondBasePath = values.ConnectionString + secondDB;
        Item firstItem, secondItem;
        try
        {
            using (SqliteConnection connection = new(firstBasePath))
            {
                connection.Open();

                using (var context = new FileSqlContext(firstBasePath))
                {
                    // The first database's records are all loaded into memory and searched with
                    // LINQ to Objects. The second database is queried directly below.
                    var list = context.items.ToList();
                    firstItem = list.FirstOrDefault(x => x.orig_name == Path.GetFileName(fullPath) && x.prefix == values.HexPrefix);
                    // A record missing from the first database gives Error. A record present there
                    // but missing from the second database gives New.
                    if (firstItem == null)
                    {
                        return ComparationItemResults.Error;
                    }

                    using (SqliteConnection secondConnection = new(secondBasePath))
                    {
                        secondConnection.Open();
                        using (var secondContext = new FileSqlContext(secondBasePath))
                        {
                            secondItem = secondContext.items.FirstOrDefault(x => x.orig_name == Path.GetFileName(fullPath) && x.prefix == values.HexPrefix);
                            if (secondItem == null)
                            {
                                return ComparationItemResults.New;
                            }

                            result = ItemsComparer(firstItem, secondItem, out var changeType);

                            // Both items are non-null here, so ItemsComparer yields All only when
                            // the versions are equal and nothing differs. Equal and Conflict
                            // are otherwise reported as Changed.
                            if ((result == ComparationItemResults.Equal || result == ComparationItemResults.Conflict)
                                && changeType != WatcherChangeTypes.All)
                            {
                                result = ComparationItemResults.Changed;
                            }

                            secondConnection.Close();
                        }
                    }

                    connection.Close();
                    // Equal is returned only when the names, prefixes, sizes and versions all
                    // match. Otherwise the result is whatever ItemsComparer produced, with Equal
                    // or Conflict turned into Changed as above.
                    return result;
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception is logged and reported as Equal. Callers therefore see a failed
            // comparison as no difference.
            LoggingService.LogError(ex, ex.Message);
            return ComparationItemResults.Equal;
        }
    }

    /// <summary>
    /// Enumerate items from the DB in the specified bucket
    /// </summary>
    /// <param name="fullPath"> Full local file path</param>
    /// <param name="bucket"> Bucket short name</param>
    /// <returns> Enumerable list of items in the specified bucket</returns>
    public static IEnumerable<Item> EnumerateItems(string fullPath, string bucket)
    {
        // By default the full path itself is encoded into the parent prefix to search for.
        var itemHexPrefix = fullPath;

        // The sync folder stands for the tenant's bucket, named s_tenantID plus TENANTLABEL. When
        // fullPath is the sync folder itself, itemHexPrefix is set equal to the bucket, which
        // selects the empty root prefix below.
        if (bucket == s_syncFolder)
        {
            bucket = s_tenantID + TENANTLABEL;
            if (fullPath == s_syncFolder)
            {
                itemHexPrefix = bucket;
            }
        }

        // The database file is the bucket name without its extension, plus SYNCEDBASE, inside
        // DataBaseFolder. If it is missing, ArgumentException is thrown before any connection is
        // opened.
        var pureName = Path.GetFileNameWithoutExtension(bucket);
        var normalizedBucket = Path.Combine(DataBaseFolder, pureName + SYNCEDBASE);
        if (!File.Exists(normalizedBucket))
        {
            throw new ArgumentException(bucket + " is a not valid bucketname", bucket);
        }

        // SQL_START is put in front of the file path to turn it into a connection string, matching
        // how the other methods build theirs.
        normalizedBucket = SQL_START + normalizedBucket;
        IEnumerable<Item> list;

        try
        {
            using (SqliteConnection connection = new(normalizedBucket))
            {
                connection.Open();
                using (var context = new FileSqlContext(normalizedBucket))
                {
                    // The root gets an empty prefix. Any other path gets its ToHexPrefix. Prefixes
                    // are compared for equality, so only direct children are returned, not deeper
                    // descendants.
                    string prefix = itemHexPrefix == bucket ? string.Empty : itemHexPrefix.ToHexPrefix();
                    // ToList materializes the results before the context is disposed. The returned
                    // sequence therefore does not depend on an open connection.
                    list = context.items.Where(x => x.prefix == prefix).ToList();
                }
            }
        }
        catch (Exception ex)
        {
            LoggingService.LogError(ex, ex.ToString());
            throw;
        }

        return list;
    }

    /// <summary>
    /// Get exists item in the sync folder and return
    /// </summary>
    /// <param name="fullLocalFilePath">Full path</param>
    /// <returns> Item object or null</returns>
    public static Item GetLocalItem(string fullLocalFilePath)
    {
        if (fullLocalFilePath is null)
        {
            throw new ArgumentNullException(nameof(fullLocalFilePath));
        }

        Item result;

        // Paths outside the sync folder are rejected with ArgumentException. Inside it, GetItem
        // returns null both for a missing record and for a database error.
        if (fullLocalFilePath.StartsWith(s_syncFolder))
        {
            result = GetItem(fullLocalFilePath, LOCALBASE);
        }
        else
        {
            throw new ArgumentException("This path " + fullLocalFilePath + " is not a path from sync folder", nameof(fullLocalFilePath));
        }

        return result;
    }

    /// <summary>
    /// Get exists item in the synced database and return
    /// </summary>
    /// <param name="fullLocalFilePath">Full local path</param>
    /// <returns>item from the database or null</returns>
    public static Item GetServerItem(string fullLocalFilePath)
    {
        if (fullLocalFilePath is null)
        {
            throw new ArgumentNullException(nameof(fullLocalFilePath));
        }

        Item result;

        // Same rules as GetLocalItem, but the lookup goes to the synced database of the path's
        // bucket.
        if (fullLocalFilePath.StartsWith(s_syncFolder))
        {
            result = GetItem(fullLocalFilePath, SYNCEDBASE);
        }
        else
        {
            throw new ArgumentException("This path " + fullLocalFilePath + " is not a path from sync folder", nameof(fullLocalFilePath));
        }

        return result;
    }

    /// <summary>
    /// Get exists items from connected DB
    /// </summary>
    /// <param name="fullPathes">Full path</param>
    /// <returns> Found items or an empty list</returns>
    public static IEnumerable<Item> GetServerItems(IEnumerable<string> fullPathes)
    {
        if (fullPathes == null)
        {
            throw new ArgumentNullException(nameof(fullPathes));
        }

        // First runs before the try block. An empty sequence therefore throws
        // InvalidOperationException to the caller instead of returning an empty result.
        List<string> fullPathesList = fullPathes.ToList();
        // The bucket directory and database come from the first path only. Every other path is
        // looked up in that same synced database.
        ValuesForConnection values = new(fullPathesList.First());
        var currentBucketDir = values.BucketDir;
        var bucketName = Path.GetFileName(currentBucketDir);
        List<Item> resulsList = new();
        var basePath = values.ConnectionString + SYNCEDBASE;
        try
        {
            using (SqliteConnection connection = new(basePath))
            {
                connection.Open();

                using (var context = new FileSqlContext(basePath))
                {
                    var items = context.items;
                    foreach (var file in fullPathesList)
                    {
                        // Each file's parent prefix is computed relative to the shared bucket
                        // directory. Each file then gets its own query by prefix and name.
                        var parentPrefix = ValuesForConnection.GetPrefix(file, currentBucketDir);
                        var fileName = Path.GetFileName(file);
                        var item = items.FirstOrDefault(x => x.prefix == parentPrefix && x.orig_name == fileName);
                        if (item != null)
                        {
                            resulsList.Add(item);
                        }
                        else
                        {
                            // Missing records are logged and skipped. The result can be shorter
                            // than the input, and it keeps the input order of the files that were
                            // found.
                            LoggingService.LogError($"Item {fileName} not found in the server database on {bucketName}");
                        }
                    }

                    connection.Close();
                }
            }
        }
        catch (Exception ex)
        {
            LoggingService.LogError(ex.Message);
            LoggingService.LogError(ex, $"Exception while getting items from server DB");
            // Any exception discards the records found so far and returns an empty sequence.
            return Enumerable.Empty<Item>();
        }

        return resulsList;
    }

    /// <summary>
    /// Set IsLocked flag to item in local database
    /// </summary>
    /// <param name="fullPath"> local file path</param>
    /// <param name="flag"> lock flag</param>
    public static void SetLockFlag(string fullPath, bool flag)
    {
        if (fullPath is null)
        {
            throw new ArgumentNullException(nameof(fullPath));
        }

        var values = new ValuesForConnection(fullPath);
        var sqlBase = values.ConnectionString + LOCALBASE;
        var itemName = Path.GetFileName(fullPath);

        try
        {
            using (SqliteConnection connection = new(sqlBase))
            {
                connection.Open();
                using (var context = new FileSqlContext(sqlBase))
                {
                    var items = context.items;
                    // The record is located by name and parent prefix in the local database only.
                    // The synced database is not changed.
                    var item = items.FirstOrDefault(x => x.orig_name == itemName && x.prefix == values.HexPrefix);
                    if (item is null)
                    {
                        // A missing record ends the method here, so the success message at the end
                        // is not logged.
                        LoggingService.LogError("Can't lock/unlock. File " + fullPath + " is not exists in the database");
                        return;
                    }

                    item.is_locked = flag;
                    context.SaveChanges();
                    connection.Close();
                }
            }
        }
        catch (Exception ex)
        {
            // Exceptions are logged and swallowed. Execution then falls through to the info log
            // below.
            LoggingService.LogError(ex, ex.Message);
        }

        // This runs after a successful save and also after a logged exception. It is skipped only
        // when the record was not found.
        LoggingService.LogInfo($"Lock flag on item {fullPath} set as {flag} on the local database");
    }

    /// <summary>
    /// Converts DownloadingFileInfo object to Item object
    /// </summary>
    /// <param name="downloadingFileInfo"> DownloadingFileInfo object</param>
    /// <returns>Item object</returns>
    /// <exception cref="ArgumentNullException">Thrown when downloadingFileInfo parameter is null</exception>
    public static Item ToItem(this DownloadingFileInfo downloadingFileInfo)
    {
        if (downloadingFileInfo is null)
        {
            throw new ArgumentNullException(nameof(downloadingFileInfo));
        }

        // Only the listed fields are mapped. is_dir, lock, author and md5 fields keep the defaults
        // of a new Item. The name is the file-name part of LocalFilePath, and the UTC time is
        // converted to a Unix timestamp.
        var item = new Item
        {
            version = downloadingFileInfo.Version,
            prefix = downloadingFileInfo.FileHexPrefix,
            last_modified_utc = downloadingFileInfo.LastModifiedDateTimeUtc.FromDateTimeToUnixTimeStamp(),
            orig_name = Path.GetFileName(downloadingFileInfo.LocalFilePath),
            bytes = downloadingFileInfo.ByteCount,
            guid = downloadingFileInfo.ObjectGuid,
            key = downloadingFileInfo.ObjectKey
        };

        return item;
    }

    /// <summary>
    /// Update local item from output contract and write ads markers to the file
    /// </summary>
    /// <param name="fullPath"> Local file path</param>
    /// <param name="response"> Output response contract</param>
    /// <returns> Task</returns>
    public static async Task<bool> UpdateItemAndAdsAsync(this string fullPath, MoveOrCopyResponse response)
    {
        // A missing or unsuccessful response returns false before the database or the file is
        // touched.
        if (response == null || !response.IsSuccess)
        {
            LoggingService.LogError("MoveOrCopyResponse for " + fullPath + " is not valid");
            return false;
        }

        var values = new ValuesForConnection(fullPath);
        var localBasePath = values.ConnectionString + LOCALBASE;
        var itemName = Path.GetFileName(fullPath);
        Item item;

        try
        {
            using (SqliteConnection connection = new(localBasePath))
            {
                await connection.OpenAsync().ConfigureAwait(false);

                using (var context = new FileSqlContext(localBasePath))
                {
                    var items = context.items;
                    // The record must already exist under the path's name and parent prefix. This
                    // method only updates it and never creates one.
                    item = items.FirstOrDefault(x => x.orig_name == itemName && x.prefix == values.HexPrefix);

                    if (item is null)
                    {
                        LoggingService.LogError("Item " + fullPath + " not found");
                        return false;
                    }

                    // SetFileWatcherLocker is called before the file is written. The finally block
                    // releases the locker even when writing the markers or saving throws.
                    Item.SetFileWatcherLocker(fullPath, false);
                    try
                    {
                        // The markers are written before the record changes. If the write throws,
                        // the guid and key stay unsaved, and the outer catch returns false.
                        await fullPath.WriteGuidAndLocalPathMarkersIfNotTheSameAsync(response.ObjectGuid).ConfigureAwait(false);
                        item.guid = response.ObjectGuid;
                        item.key = response.NewKey;
                        await context.SaveChangesAsync().ConfigureAwait(false);
                        await connection.CloseAsync().ConfigureAwait(false);
                    }
                    finally
                    {
                        Item.ReleaseFileWatcherLocker(fullPath);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            LoggingService.LogError("Can't update " + fullPath);
            LoggingService.LogError(ex, ex.Message);
            return false;
        }

        LoggingService.LogInfo("Added item for " + fullPath + " to the local database");
        return true;
    }

    /// <summary>
    /// Update item from file upload response and write new file version to ads marker on window system
    /// </summary>
    /// <param name="fullPath"> Full local path</param>
    /// <param name="newItem"> New item to update from</param>
    /// <returns>Task</returns>
    public static async Task<bool> UpdateItemAndAdsAsync(this string fullPath, Item newItem)
    {
        // A null source item returns false before the database is opened.
        if (newItem is null)
        {
            LoggingService.LogError("FileUploadResponse for " + fullPath + " is not valid");
            return false;
        }

        var values = new ValuesForConnection(fullPath);
        var localBasePath = values.ConnectionString + LOCALBASE;
        var itemName = Path.GetFileName(fullPath);
        Item item;

        try
        {
            using (SqliteConnection connection = new(localBasePath))
            {
                await connection.OpenAsync().ConfigureAwait(false);

                using (var context = new FileSqlContext(localBasePath))
                {
                    var items = context.items;
                    item = items.FirstOrDefault(x => x.orig_name == itemName && x.prefix == values.HexPrefix);

                    if (item is null)
                    {
                        LoggingService.LogError("Item " + fullPath + " not found");
                        return false;
                    }

                    Item.SetFileWatcherLocker(fullPath, false);
                    try
                    {
                        // The new version and guid are written to the file first.
                        // UpdateItemPropertiesFrom then copies every listed field, including
                        // prefix and name, so the record can also change its location.
                        await new FileInfo(fullPath).WriteInfoAboutNewFileVersionAsync(newItem.version, newItem.guid).ConfigureAwait(true);
                        item.UpdateItemPropertiesFrom(newItem);
                        await context.SaveChangesAsync().ConfigureAwait(false);
                        await connection.CloseAsync().ConfigureAwait(false);
                    }
                    finally
                    {
                        Item.ReleaseFileWatcherLocker(fullPath);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            LoggingService.LogError(ex, ex.Message);
            return false;
        }

        LoggingService.LogInfo("Updated item for " + fullPath + " on the local database");
        return true;
    }

    /// <summary>
    /// Update properties except Id
    /// </summary>
    /// <param name="existingItem"> Item to changed</param>
    /// <param name="sourceItem"> Source item</param>
    public static void UpdateItemPropertiesFrom(this Item existingItem, Item sourceItem)
    {
        // A null argument on either side is logged and leaves the existing item unchanged. No
        // exception is thrown.
        if (existingItem is null)
        {
            LoggingService.LogError("Existing item is null");
            return;
        }

        if (sourceItem is null)
        {
            LoggingService.LogError("Source item is null");
            return;
        }

        // The fields are copied one by one onto the tracked instance. The change is persisted only
        // when the caller saves its context.
        existingItem.prefix = sourceItem.prefix;
        existingItem.key = sourceItem.key;
        existingItem.orig_name = sourceItem.orig_name;
        existingItem.is_dir = sourceItem.is_dir;
        existingItem.is_locked = sourceItem.is_locked;
        existingItem.bytes = sourceItem.bytes;
        existingItem.guid = sourceItem.guid;
        existingItem.version = sourceItem.version;
        existingItem.last_modified_utc = sourceItem.last_modified_utc;
        existingItem.author_id = sourceItem.author_id;
        // The author name and phone are not copied verbatim. They are stored as the lowercased
        // ToHexString of the source value, while the lock user fields are copied as they are.
        existingItem.author_name = sourceItem.author_name.ToHexString().ToLower(CultureInfo.CurrentCulture);
        existingItem.author_tel = sourceItem.author_tel.ToHexString().ToLower(CultureInfo.CurrentCulture);
        existingItem.lock_user_id = sourceItem.lock_user_id;
        existingItem.lock_user_name = sourceItem.lock_user_name;
        existingItem.lock_user_tel = sourceItem.lock_user_tel;
        existingItem.lock_modified_utc = sourceItem.lock_modified_utc;
        existingItem.md5 = sourceItem.md5;
    }

    /// <summary>
    /// Returns true only when an event was added to s_syncList. Every other outcome, including
    /// nothing to do, returns false.
    /// </summary>
    internal static bool CompareFilesWithAddingToSyncList(Item sourceFile, Item targetFile, string bucketDirectory)
    {
        if (sourceFile is null)
        {
            throw new ArgumentNullException(nameof(sourceFile));
        }

        if (targetFile is null)
        {
            throw new ArgumentNullException(nameof(targetFile));
        }

        // Equal, Error and Taken mean there is nothing to queue, so the change type is not
        // examined.
        var compareResult = ItemsComparer(sourceFile, targetFile, out var changeType);
        if (compareResult == ComparationItemResults.Equal
            || compareResult == ComparationItemResults.Error
            || compareResult == ComparationItemResults.Taken)
        {
            return false;
        }

        // The record's prefix is decoded into a relative directory with the system's separators and
        // joined to the bucket directory.
        var fullLocalPath = Path.Combine(bucketDirectory, sourceFile.prefix.FromHexPrefix('\\'));

        // The change type comes from the first field that differs in ItemsComparer: prefix, then
        // name, then size.
        switch (changeType)
        {
            case WatcherChangeTypes.Renamed:
                // RenamedEventArgs takes directory, new name, old name. The source record's name
                // is reported as the new name and the target record's name as the old one, with a
                // size weight of 0.
                s_syncList.Add(new RenamedEventArgs(changeType, fullLocalPath, sourceFile.orig_name, targetFile.orig_name), 0);
                return true;

            case WatcherChangeTypes.Created:
            // A prefix difference means the item moved between directories. No event is queued for
            // that here.
            case WatcherChangeTypes.Deleted:
                {
                    return false;
                }

            case WatcherChangeTypes.Changed:
                // checked makes an overflow throw OverflowException instead of wrapping around.
                // Example: source 100 bytes, target 250 bytes gives 150, and swapping them gives
                // -150.
                var deltaSize = checked(targetFile.bytes - sourceFile.bytes);
                s_syncList.Add(new FileSystemEventArgs(changeType, fullLocalPath, sourceFile.orig_name), deltaSize);
                return true;

            // All arises only when neither record differs in any compared field or one of them was
            // null. Nothing is queued.
            case WatcherChangeTypes.All:
                LoggingService.LogInfo("Unable to compare items");
                return false;

            default:
                throw new InvalidOperationException("Unexpected value " + nameof(changeType) + " = " + changeType.ToString());
        }
    }

    internal static IEnumerable<Item> GetSubItemsWithParentItem(Item localDirectory, FileSqlContext localContext)
    {
        // The directory's own prefix plus its encoded name is the prefix every descendant starts
        // with. StartsWith therefore matches descendants at any depth.
        string prefix = localDirectory.prefix + localDirectory.orig_name.ToHexPrefix();
        var itemsList = localContext.items.Where(x => x.prefix.StartsWith(prefix)).ToList();
        // The directory itself is appended after its descendants. The caller's context must stay
        // open while the query runs.
        itemsList.Add(localDirectory);

        return itemsList;
    }

    internal static List<Item> RemoveRedundantItems(IEnumerable<Item> listToOptimize, Item parentItem = null)
    {
        List<Item> optimizedItems = listToOptimize.ToList();
        // With a parent given, every descendant of the parent and the parent itself are removed.
        // What remains is the part of the list outside that subtree.
        if (parentItem != null)
        {
            var parentPrefix = parentItem.prefix + parentItem.orig_name.ToHexPrefix();
            optimizedItems.RemoveAll(x => x.prefix.StartsWith(parentPrefix));

            //sometimes the parent object not exists
            optimizedItems.Remove(parentItem);
            return optimizedItems;
        }

        // The loop iterates over a copy so that removing from optimizedItems is allowed. An item
        // is dropped when its prefix starts with another item's prefix followed by the hex of
        // that item's name, that is when it lies below that item.
        foreach (Item item in optimizedItems.ToList())
        {
            // Example: directory D at the root, and file f with prefix equal to D's encoded name.
            // f starts with D's prefix plus that encoding, so f is dropped and only D remains.
            // Candidates sharing item's own prefix are never treated as its ancestor.
            if (optimizedItems.Any(x => item.prefix.StartsWith(x.prefix + x.orig_name.ToHexPrefix(), StringComparison.Ordinal) && x.prefix != item.prefix))
            {
                optimizedItems.Remove(item);
            }
        }

        return optimizedItems;
    }

    /// <summary>
    /// Add item to database if a local object is exists
    /// </summary>
    /// <param name="syncedItem"> Item for add from synced database</param>
    /// <param name="bucketDir"> Bucket directory to find an item</param>
    /// <param name="dbId"> Type of database</param>
    private static async Task AddItemAsync(Item syncedItem, string bucketDir, string dbId)
    {
        // The bucket directory is matched by final path component with an ordinal comparison. When
        // no known database path matches, the object is looked for under the sync folder instead.
        var localBucket = SqlBasesPaths.FirstOrDefault(x => Path.GetFileName(x).Equals(bucketDir, StringComparison.Ordinal));
        // The prefix is decoded with FromHexString into a relative directory. The item's name is
        // appended to give the object's full local path.
        var localPath = localBucket == null
            ? Path.Combine(s_syncFolder, syncedItem.prefix.FromHexString(), syncedItem.orig_name)
            : Path.Combine(localBucket, syncedItem.prefix.FromHexString(), syncedItem.orig_name);

        // This check is outside the try, so a missing object surfaces as FileNotFoundException and
        // not as InvalidOperationException.
        if (!File.Exists(localPath) && !Directory.Exists(localPath))
        {
            throw new FileNotFoundException("Object " + localPath + " isn't exists, can't add item to database");
        }

        var values = new ValuesForConnection(localPath);
        var basePath = values.ConnectionString + dbId;
        try
        {
            using (SqliteConnection connection = new(basePath))
            {
                await connection.OpenAsync().ConfigureAwait(false);

                using (var context = new FileSqlContext(basePath))
                {
                    var items = context.items;
                    // An existing record with the same name and prefix is removed and a fresh copy
                    // is added. Both steps are saved in one SaveChangesAsync, so duplicates do not
                    // build up.
                    var oldItem = items.FirstOrDefault(x => x.orig_name == syncedItem.orig_name && x.prefix == syncedItem.prefix);
                    if (oldItem != null)
                    {
                        items.Remove(oldItem);
                    }

                    Item newItem = new(syncedItem);
                    items.Add(newItem);
                    await context.SaveChangesAsync().ConfigureAwait(false);

                    // Directories get no markers. For files, the version and guid are written
                    // under the file-watcher locker, which is released in finally.
                    if (!newItem.is_dir)
                    {
                        Item.SetFileWatcherLocker(localPath, false);
                        try
                        {
                            FileInfo realFileInfo = new(localPath);
                            await realFileInfo.WriteInfoAboutNewFileVersionAsync(syncedItem.version, syncedItem.guid).ConfigureAwait(false);
                        }
                        finally
                        {
                            Item.ReleaseFileWatcherLocker(localPath);
                        }
                    }

                    await connection.CloseAsync().ConfigureAwait(false);
                }
            }
        }
        catch (Exception ex)
        {
            // Database and marker-writing failures are rethrown as InvalidOperationException,
            // keeping the original as the inner exception.
            throw new InvalidOperationException(ex.Message, ex);
        }
    }

    /// <summary>
    ///  Find exists item in the local database and return
    /// </summary>
    /// <param name="fullLocalFilePath"> Full local file path</param>
    /// <param name="dbId"> Type of database</param>
    /// <returns> Item object or null</returns>
    private static Item GetItem(string fullLocalFilePath, string dbId)
    {
        // Only the exact LOCALBASE or SYNCEDBASE suffixes are accepted, compared ordinally.
        // Anything else, including null or empty, throws ArgumentException.
        if (string.IsNullOrEmpty(dbId)
            || (!dbId.Equals(LOCALBASE, StringComparison.Ordinal)
            && !dbId.Equals(SYNCEDBASE, StringComparison.Ordinal)))
        {
            throw new ArgumentException("Incorrect", nameof(dbId));
        }

        ValuesForConnection values = new(fullLocalFilePath);
        var sqlBase = values.ConnectionString + dbId;
        var itemName = Path.GetFileName(fullLocalFilePath);

        try
        {
            using (SqliteConnection connection = new(sqlBase))
            {
                connection.Open();
                using (var context = new FileSqlContext(sqlBase))
                {
                    // At most one record is read, by name and parent prefix. null means no match.
                    var item = context.items.FirstOrDefault(x => x.orig_name == itemName && x.prefix == values.HexPrefix);
                    connection.Close();
                    return item;
                }
            }
        }
        catch (Exception ex)
        {
            LoggingService.LogError(ex, ex.Message);
            // A database error also yields null, so callers cannot tell it apart from a missing
            // record.
            return null;
        }
    }

    private static ComparationItemResults ItemsComparer(Item sourceFile, Item targetFile, out WatcherChangeTypes changeType)
    {
        // A null record gives Equal together with All. The callers' All branches then treat the
        // pair as not comparable.
        if (sourceFile is null || targetFile is null)
        {
            LoggingService.LogError("Unable to compare items, one of item is null value");
            changeType = WatcherChangeTypes.All;
            return ComparationItemResults.Equal;
        }

        // The version comparison alone decides the returned result. The checks below only choose
        // which change type goes with it.
        var result = sourceFile.version.IsNewer(targetFile.version);
        if (!sourceFile.prefix.Equals(targetFile.prefix, StringComparison.Ordinal))
        {
            // Differing prefixes mean a move. Taken maps to Deleted and every other result maps to
            // Created.
            changeType = result == ComparationItemResults.Taken ? WatcherChangeTypes.Deleted : WatcherChangeTypes.Created;
            return result;
        }

        if (!sourceFile.orig_name.Equals(targetFile.orig_name, StringComparison.Ordinal))
        {
            changeType = WatcherChangeTypes.Renamed;
            return result;
        }

        // Names and prefixes match but sizes differ, so the change is reported as Changed whatever
        // the versions say.
        if (!sourceFile.bytes.Equals(targetFile.bytes))
        {
            changeType = WatcherChangeTypes.Changed;
            return result;
        }

        // Equal sizes give Changed when the versions differ, and All when nothing differs.
        changeType = result == ComparationItemResults.Equal ? WatcherChangeTypes.All : WatcherChangeTypes.Changed;
        return result;
    }

    private static async Task MoveItemsFromAnotherBucket(ValuesForConnection oldValues, string oldFullPath, DbSet<Item> items)
    {
        // The records are read from the old bucket's local database, not from the caller's
        // context.
        var localBasePath = oldValues.ConnectionString + LOCALBASE;
        var itemName = Path.GetFileName(oldFullPath);

        using var connection = new SqliteConnection(localBasePath);
        List<Item> itemList;
        await connection.OpenAsync().ConfigureAwait(false);
        using (var context = new FileSqlContext(localBasePath))
        {
            var olditems = context.items;
            // Only records named like the moved item whose prefix starts with the old parent
            // prefix are selected.
            itemList = olditems.Where(x => x.orig_name == itemName && x.prefix.StartsWith(oldValues.HexPrefix)).ToList();
            // The records are added to the caller's set, which the caller saves. Their removal
            // from the old database is committed here, before the caller's SaveChangesAsync
            // commits the additions.
            await items.AddRangeAsync(itemList).ConfigureAwait(false);
            olditems.RemoveRange(itemList);
            await context.SaveChangesAsync().ConfigureAwait(false);
        }
    }

    private static void RemoveItems(string dbId, params string[] fullPathes)
    {
        // The database is taken from the first path. Each path's own parent prefix is still used
        // to find its record.
        ValuesForConnection values = new(fullPathes.First());
        var basePath = values.ConnectionString + dbId;
        try
        {
            using (SqliteConnection connection = new(basePath))
            {
                connection.Open();
                using (var context = new FileSqlContext(basePath))
                {
                    var items = context.items;
                    foreach (var fullpath in fullPathes)
                    {
                        ValuesForConnection currentValues = new(fullpath);
                        var itemName = Path.GetFileName(fullpath);
                        // Missing records are logged and skipped. The others are removed together
                        // in the single SaveChanges below.
                        var item = items.FirstOrDefault(x => x.orig_name == itemName && x.prefix == currentValues.HexPrefix);
                        if (item is null)
                        {
                            LoggingService.LogError($"Item {fullpath} not found for remove it from {dbId} database");
                            continue;
                        }

                        items.Remove(item);
                    }

                    context.SaveChanges();
                    connection.Close();
                }
            }
        }
        catch (Exception ex)
        {
            // Exceptions are logged and not rethrown, so callers get no signal that removal
            // failed.
            LoggingService.LogError(ex, "Exception while removing items from local DB");
        }
    }
}
