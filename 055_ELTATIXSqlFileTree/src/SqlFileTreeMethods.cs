/*
 * Keeps SQLite snapshots of the bucket directories under a sync folder, plus a tenant tree for the
 * rest of that folder, and works out what changed between the disk, the last local snapshot and
 * the database downloaded from the server. MakeFileTreeAsync scans each bucket into a fresh temp
 * database and seeds the local database from it on first use.
 * FindChangesFromServerWithCreateDirsAsync applies server directory changes and local file
 * deletions to disk and queues the remaining file work as events. GetChangeList compares the fresh
 * scan with the local and synced databases to find edits made while offline. All of these share
 * the static bucket list, sync folder, tenant and user IDs and the s_syncList collection, so
 * MakeFileTreeAsync has to run first to set them. Version markers are read and written through the
 * ReadInAds and WriteInAdsAsync extensions on each database file path.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

using System.Collections.Concurrent;
using System.Diagnostics;

using ELTATIX.DVVSet;
using ELTATIX.Extensions;
using ELTATIX.Objects.Constants;
using ELTATIX.Objects.Enums;
using ELTATIX.Loggers;

namespace ELTATIX.SqlFileTree;
public static class SqlFileTreeMethods
{
  #region public constants
  /// <summary>
  /// Suffixes of the three databases kept per bucket: local holds the last recorded tree, synced
  /// holds the copy from the server, and temp is rebuilt from disk on every scan. A bucket named
  /// Docs gets Docslocal.eltatix, Docssynced.eltatix and Docstemp.eltatix.
  /// </summary>
  public static readonly string LOCALBASE = "local.eltatix";
  public static readonly string SYNCEDBASE = "synced.eltatix";
  public static readonly string TEMPBASE = "temp.eltatix";
  /// <summary>
  /// Appended to the tenant ID to name the tenant tree's databases; tenant ID T gives
  /// T_tenantlocal.eltatix and the pseudo bucket name T_tenant.
  /// </summary>
  public static readonly string TENANTLABEL = "_tenant";
  #endregion
  #region internal constants
  /// <summary>
  /// Prefix that turns a file path into a SQLite connection string; SqliteConnection and
  /// FileSqlContext get the prefixed string, while File.Exists, File.Delete and File.Copy get the
  /// bare path.
  /// </summary>
  internal const string SQL_START = "Data Source=";
  #endregion
  #region private fields
  /// <summary>
  /// Shared accumulator of change events; FindChangesFromServerWithCreateDirsAsync and
  /// TreesAreEqual clear it before refilling it, so its contents must be read before the next
  /// comparison starts.
  /// </summary>
  internal static readonly ServerChanges s_syncList = new();
  /// <summary>
  /// Parent directory of the buckets, set once from the first directory given to MakeFileTreeAsync
  /// and not reset anywhere in this class; the tenant tree is built from it.
  /// </summary>
  internal static string s_syncFolder;
  /// <summary>
  /// Set by MakeFileTreeAsync when a tenant ID is given; it names the tenant databases and is
  /// matched as a path prefix to map tenant paths back to s_syncFolder.
  /// </summary>
  internal static string s_tenantID;
  /// <summary>
  /// Passed to Item.CreateItemAsync for scanned files and to IncrementVersion when SaveAdsAsync
  /// generates a version.
  /// </summary>
  internal static string s_userID;
  #endregion
  #region internal properties
  /// <summary>
  /// Folder holding every database file, under the user's local application data.
  /// </summary>
  internal static string DataBaseFolder => Path.Combine(
    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), GeneralConstants.WORK_DIRECTORY);
  internal static LoggingService LoggingService { get; set; } = new();
  
  /// <summary>
  /// Bucket directory paths, kept longest first; MakeFileTreeAsync sets it only while it is null or
  /// empty, AddBucket and RemoveBucket change it, and ClearLocalDB empties it. Most methods loop
  /// over it without a null check.
  /// </summary>
  internal static List<string> SqlBasesPaths { get; set; }
  #endregion

  #region Public methods
  /// <summary>
  /// Clears all local databases
  /// </summary>
  public static void ClearLocalDB()
  {
    // Deletes only the temp and local databases of each listed bucket; synced databases and every
    // tenant database stay on disk.
    foreach (var path in SqlBasesPaths)
    {
      var dirName = Path.GetFileNameWithoutExtension(path);
      var tempPath = Path.Combine(DataBaseFolder, dirName + TEMPBASE);
      
      if (File.Exists(tempPath))
      {
        File.Delete(tempPath);
      }
      var localPath = Path.Combine(DataBaseFolder, dirName + LOCALBASE);
      
      if (File.Exists(localPath))
      {
        File.Delete(localPath);
      }
    }

    // An empty list makes the next MakeFileTreeAsync call adopt the bucket list it is given.
    SqlBasesPaths = new();
  }

  /// <summary>
  /// Process to find changes from server with creating directories
  /// </summary>
  /// <param name="userID">GUID of user, who calls method</param>
  /// <param name="objectsToIgnore">Relative paths to ignore in sync.
  /// Using directory path separator (\ or /) at the end override using subfolders</param>
  /// <returns>
  /// A task.
  /// </returns>
  public static async Task<ServerChanges> FindChangesFromServerWithCreateDirsAsync(string userID, IList<string> objectsToIgnore)
  {
    // Starts from an empty change list so events left from an earlier comparison are not reported
    // again.
    s_syncList.Clear();
    
    foreach (var subDirectory in SqlBasesPaths)
    {
      // Buckets are handled one at a time because all of them add to s_syncList; a missing synced
      // database throws FileNotFoundException out of this method and the remaining buckets and the
      // tenant are not processed.
      await PrepareToSyncFromServerDB(subDirectory, userID, objectsToIgnore).ConfigureAwait(false);
    }

    var tenant_dir = s_tenantID + TENANTLABEL;
    // The tenant is handled last under the name T_tenant rather than the sync folder path;
    // SyncDirsFromServerAsync and SyncFilesFromServer map that name back to s_syncFolder when
    // building disk paths.
    await PrepareToSyncFromServerDB(tenant_dir, userID, objectsToIgnore).ConfigureAwait(false);
    
    return s_syncList;
  }

  /// <summary>
  /// Searches the differences from local and fresh synced databases
  /// </summary>
  /// <returns>
  /// A concurrent dictionary which key is EventArgs datetime and values are EventArgs.
  /// </returns>
  public static ConcurrentDictionary<long, FileSystemEventArgs>
    GetChangeList(string LOCALBASE, string SYNCEDBASE)
  {
    // The parameters shadow the static fields of the same names, so the suffixes the caller passes
    // are the ones compared. CompareBD always uses the temp database as the third side, and
    // TreesAreEqual clears s_syncList before CompareBD refills it for every bucket and the tenant.
    TreesAreEqual(LOCALBASE, SYNCEDBASE, CompareBD);
    return s_syncList.Changes;
  }
  
  /// <summary>
  /// Uses Path.GetFileName of the directory, so C:\Sync\Docs maps to Docslocal.eltatix inside
  /// DataBaseFolder.
  /// </summary>
  public static string GetLocalDBpath(string bucketDir) => Path.Combine(DataBaseFolder,
      Path.GetFileName(bucketDir) + LOCALBASE);

  /// <summary>
  /// Reads the marker stored with the local database; UpdateLocalVersionsAsync copies the server's
  /// marker there.
  /// </summary>
  public static string GetLocalVersion(string bucketDirectory) =>
      GetLocalDBpath(bucketDirectory).ReadInAds(AdsStreamType.SyncedBaseVersion);
  
  /// <summary>
  /// Same naming as GetLocalDBpath with the synced suffix: C:\Sync\Docs maps to Docssynced.eltatix.
  /// </summary>
  public static string GetServerDBpath(string bucketDir) => Path.Combine(DataBaseFolder,
      Path.GetFileName(bucketDir) + SYNCEDBASE);
  
  public static string GetServerVersion(string bucketDirectoryName) =>
      GetServerDBpath(bucketDirectoryName).ReadInAds(AdsStreamType.SyncedBaseVersion);

  /// <summary>
  /// Checks if working tree from server is equal to local working tree
  /// </summary>
  /// <returns>
  /// A value indicating if trees are equal.
  /// </returns>
  public static bool LocalAndServerTreesAreEqual() => TreesAreEqual(LOCALBASE, SYNCEDBASE, CheckIsEqual);

  /// <summary>
  /// Makes virtual working tree directory
  /// </summary>
  /// <param name="subDirs">A list of directories of buckets to sync.</param>
  /// <param name="userID">GUID of user to fill modified by user field in tree item.</param>
  /// <param name="tenantID">GUID of tenant to create tree for its syncFolder.</param>
  /// <returns>
  /// A task.
  /// </returns>
  public static async Task MakeFileTreeAsync(IEnumerable<string> subDirs, string userID = null, string tenantID = null)
  {
    // A null list is ignored; an empty list throws at First below while s_syncFolder is still
    // unset.
    if (subDirs == null) return;

    if (!string.IsNullOrEmpty(tenantID))
    {
      // A tenant ID is kept across calls, so later calls may leave it out.
      s_tenantID = tenantID;
    }

    var subDirectories = subDirs.ToList();

    // Stores the user ID only when one is given and it differs from the stored one, so passing
    // null or empty keeps the stored ID.
    if ((!string.IsNullOrEmpty(userID) && string.IsNullOrEmpty(s_userID)) || (userID != s_userID && !string.IsNullOrEmpty(userID)))
    {
      InitializeUserID(userID);
    }

    if (SqlBasesPaths is null || !SqlBasesPaths.Any())
    {
      // Only a first call, or one after ClearLocalDB, sets the bucket list; later calls keep it
      // even when subDirs differ. Sorting by length descending puts C:\Sync\Docs\Old before
      // C:\Sync\Docs.
      SqlBasesPaths = subDirectories.OrderByDescending(x => x.Length).ToList();
    }

    // With buckets C:\Sync\A and C:\Sync\B this becomes C:\Sync; it is only taken when no sync
    // folder is stored yet.
    s_syncFolder ??= Path.GetDirectoryName(subDirectories.First());

    foreach (var subDirectory in subDirectories)
    {
      // for ELTATIX tenant dir, it`s syncFolder
      if (subDirectory == s_syncFolder) continue;
      
      // Each bucket gets its own fresh temp database; errors inside the walk are logged there, so
      // one failing bucket does not stop the others.
      await PrepareToMakeTreeAsync(subDirectory).ConfigureAwait(false);
    }
    
    // The tenant tree is built last from the sync folder itself, with bucket directories skipped
    // by MakeTreeAsync; without a stored tenant ID this throws ArgumentNullException out of this
    // method.
    await PrepareToMakeTreeAsync(s_syncFolder, s_tenantID).ConfigureAwait(false);
  }

  private static async Task SaveLocalVersionAsync(string bucketDirLocalPath, string version)
  {
    var dbPath = GetLocalDBpath(bucketDirLocalPath);

    // An empty version is skipped, and a missing local database gets no marker, so markers are
    // only written next to an existing file.
    if (string.IsNullOrEmpty(version)) return;

    if (File.Exists(dbPath))
    {
      await SaveAdsAsync(dbPath, version).ConfigureAwait(false);
    }
  }

  /// <summary>
  /// Saves separated to another database as version marker
  /// </summary>
  public static async Task SaveServerVersionAsync(string bucketDir, string version)
  {
    var dbPath = GetServerDBpath(bucketDir);

    // Same rules as the local variant, applied to the synced database: nothing is written for an
    // empty version or a missing file.
    if (string.IsNullOrEmpty(version)) return;

    if (File.Exists(dbPath))
    {
      await SaveAdsAsync(dbPath, version).ConfigureAwait(false);
    }
  }

  /// <summary>
  /// Saves newer versions
  /// </summary>
  public static async Task UpdateLocalVersionsAsync()
  {
    // Copies each bucket's server marker onto its local database, so afterwards GetLocalVersion
    // matches GetServerVersion for every bucket whose local file exists and whose server version
    // is not empty.
    foreach (var subDirectory in SqlBasesPaths) // for all buckets
    {
      await SaveLocalVersionAsync(subDirectory, GetServerVersion(subDirectory)).ConfigureAwait(false);
    }
    
    // The tenant databases are addressed by the T_tenant name, as everywhere else in this class.
    var tenantBucketPath = s_tenantID + TENANTLABEL;
    var serverVersion = GetServerVersion(tenantBucketPath);
    
    await SaveLocalVersionAsync(tenantBucketPath, serverVersion).ConfigureAwait(false);
  }
  #endregion

  #region static methods
  /// <summary>
  /// Opens both databases from their connection strings and passes their contexts to CompareItems;
  /// any exception, such as an unopenable file, is logged with its stack trace and counts as not
  /// equal.
  /// </summary>
  private static bool CheckIsEqual(string firstPath, string lastPath, string bucketDirectory)
  {
    try
    {
      bool equal;

      // Each connection is opened before its context is created and stays open while that context
      // is used.
      using (var firstConnection = new SqliteConnection(firstPath))
      {
        firstConnection.Open();

        using (var firstContext = new FileSqlContext(firstPath))
        {
          using (var lastConnection = new SqliteConnection(lastPath))
          {
            lastConnection.Open();

            using (var lastContext = new FileSqlContext(lastPath))
            {
              equal = CompareItems(firstContext, lastContext);

              lastConnection.Close();
            }
          }
          
          firstContext.SaveChanges();
          firstConnection.Close();
        }
      }
      
      return equal;
    }
    catch (Exception e)
    {
      LoggingService.LogError(e, e.Message);
      LoggingService.LogInfo(e.StackTrace);
      
      return false;
    }
  }

  /// <summary>
  /// Three-way comparison for one bucket: the temp database (fresh scan of disk), firstPath (last
  /// local tree) and secondPath (server copy). Directories are compared first and only queue
  /// events; files follow, and the rows CompareFiles returns replace their counterparts in the
  /// local database. Exceptions are logged and the method still returns.
  /// </summary>
  private static bool CompareBD(string firstPath, string secondPath, string bucketDirectory)
  {
    try
    {
      var bucketName = Path.GetFileNameWithoutExtension(bucketDirectory);
      // The temp database name comes from the bucket directory's name without extension; for the
      // tenant, T_tenant gives T_tenanttemp.eltatix.
      var tempPath = SQL_START + Path.Combine(DataBaseFolder, bucketName + TEMPBASE);

      using (var tempConnection = new SqliteConnection(tempPath))
      {
        tempConnection.Open();

	      using (var tempContext = new FileSqlContext(tempPath))
	      {
		      var tempDirs = tempContext.items.Where(x => x.is_dir).ToList();
		      
		      using (var firstConnection = new SqliteConnection(firstPath))
		      {
			      firstConnection.Open();

			      using (var firstContext = new FileSqlContext(firstPath))
			      {
				      var firstDirs = firstContext.items.Where(x => x.is_dir).ToList();
				      
				      using (var lastConnection = new SqliteConnection(secondPath))
				      {
					      lastConnection.Open();

					      using (var lastContext = new FileSqlContext(secondPath))
					      {
						      var lastDirs = lastContext.items.Where(x => x.is_dir).ToList();
						      
						      // Directory differences become events only; the three lists are then
						      // reloaded with the non-directory rows after the saves.
						      var newDirectories = CompareDirs(firstDirs, lastDirs, tempDirs, bucketDirectory);

						      firstContext.SaveChanges();
						      lastContext.SaveChanges();
						      tempContext.SaveChanges();
						      
						      firstDirs = firstContext.items.Where(x => x.is_dir == false).ToList();
						      lastDirs = lastContext.items.Where(x => x.is_dir == false).ToList();
						      tempDirs = tempContext.items.Where(x => x.is_dir == false).ToList();
						      
						      // CompareFiles returns disk rows that are new locally or that
						      // CompareFilesWithAddingToSyncList reports as different.
						      var newFiles = CompareFiles(firstDirs, lastDirs, tempDirs, bucketDirectory);

						      foreach (var item in newFiles)
						      {
							      // A local row with the same name and prefix is removed and a new
							      // Item built from the temp row is added in its place, so the
							      // local tree takes the scanned values.
							      var itemToRemove = firstContext.items.FirstOrDefault(x => x.orig_name == item.orig_name && x.prefix == item.prefix);

							      if (itemToRemove != null)
							      {
								      firstContext.items.Remove(itemToRemove);
							      }
                    
							      firstContext.items.Add(new(item));
						      }

						      lastConnection.Close();
					      }
				      }

				      // The replacements are saved once all files of the bucket are handled.
				      firstContext.SaveChanges();
				      
				      firstConnection.Close();
			      }
		      }

		      tempConnection.Close();
	      }
      }
    }
    catch (Exception e)
    {
      LoggingService.LogError(e, e.Message);
    }

    // True only while no event has been queued, by this bucket or any earlier one in the same
    // TreesAreEqual run, so once one bucket queues an event every later bucket also returns false.
    return s_syncList.IsEmpty;
  }

  /// <summary>
  /// Compares directory rows through Item.ItemComparer. deletedList holds directories in the fresh
  /// scan that the server lacks; createdList holds server directories no longer on disk. The first
  /// group is checked against the local tree to tell new, renamed and moved directories apart, and
  /// the second only yields Deleted events. Every event is added with 0 as its second argument.
  /// </summary>
  private static List<Item> CompareDirs(List<Item> localList, List<Item> serverList, List<Item> tempList, string bucketDirectory)
  {
    // For the tenant, event paths are built under s_syncFolder, and local rows whose combined path
    // equals a bucket path are dropped from the in-memory list and logged.
    if (bucketDirectory.EndsWith(TENANTLABEL))
    {
      bucketDirectory = s_syncFolder;
      foreach (var bucketPath in SqlBasesPaths)
      {
        var removedCount = localList.RemoveAll(x =>
        Path.Combine(bucketPath, x.prefix, x.orig_name) == bucketPath);

        if (removedCount > 0)
        {
          LoggingService.LogInfo(
            $"Folder {bucketPath} removed from tenant bucket, because it became a bucket when app was offline");
        }
      }
    }

    var deletedList = tempList.Except(serverList, Item.ItemComparer).ToList();
    var createdList = serverList.Except(tempList, Item.ItemComparer).ToList();

    var newItems = new List<Item>();
    
    foreach (var newDirectory in deletedList)
    {
      // A matching local row means the directory was already known before this scan, so nothing is
      // queued; prefixes match when equal or when both are null or empty.
      var item = localList.FirstOrDefault(a => a.orig_name == newDirectory.orig_name 
           && ((string.IsNullOrEmpty(a.prefix) && string.IsNullOrEmpty(newDirectory.prefix))
           || a.prefix == newDirectory.prefix));
      // The parent directory of the event comes from bucketDirectory joined with the prefix
      // converted by FromHexPrefix.
      var dirPath = Path.Combine(bucketDirectory, newDirectory.prefix.FromHexPrefix('\\'));

      if (item == null)
      {
        var serverNewdir = Path.Combine(dirPath, newDirectory.orig_name);
        
        // The path marker stored on the directory picks the event: no marker, or one equal to the
        // current path, means Created; a marker in the same parent means Renamed from the marked
        // name; a marker elsewhere means a move, queued as Deleted at the old place plus Created
        // here. Example: C:\Sync\A\new with marker C:\Sync\A\old gives Renamed from old to new.
        var tempPath = serverNewdir.ReadInAds(AdsStreamType.LocalPathMarker);
        if (string.IsNullOrEmpty(tempPath) || tempPath == serverNewdir)
        {
          var newDirEvent = new FileSystemEventArgs(WatcherChangeTypes.Created, dirPath, newDirectory.orig_name);
          s_syncList.Add(newDirEvent, 0L);
        }
        else
        {
          if (dirPath == Path.GetDirectoryName(tempPath))
          {
            var newDirEvent = new RenamedEventArgs(WatcherChangeTypes.Renamed, dirPath, newDirectory.orig_name, Path.GetFileName(tempPath));
            s_syncList.Add(newDirEvent, 0L);
          }
          else
          {
            var deletedDirEvent = new FileSystemEventArgs(WatcherChangeTypes.Deleted,
              Path.GetDirectoryName(tempPath), Path.GetFileName(tempPath));
            s_syncList.Add(deletedDirEvent, 0L);
            
            var newDirEvent = new FileSystemEventArgs(WatcherChangeTypes.Created, dirPath, newDirectory.orig_name);
            s_syncList.Add(newDirEvent, 0L);
          }
        }
      }
      else
      {
        // dir item are only in sql base, so we need to do nothing with it
      }
    }

    // Every directory the server has but the disk no longer does is queued as Deleted.
    foreach (var deletedDir in createdList)
    {
      var dirPath = Path.Combine(bucketDirectory, deletedDir.prefix.FromHexPrefix('\\'));
      var fileEvent = new FileSystemEventArgs(WatcherChangeTypes.Deleted, dirPath, deletedDir.orig_name);
      s_syncList.Add(fileEvent, 0L);
    }
    
    return newItems;
  }

  /// <summary>
  /// Splits file rows like CompareDirs, with firstList as the local tree and lastList as the
  /// server. Server rows absent from the scan become Deleted events unless the scan has a row with
  /// the same name and prefix. Scanned rows the server lacks are new (Created) when the local tree
  /// lacks them too; when the local tree has them they were removed on the server, and the file is
  /// deleted from disk. Other scanned rows go to CompareFilesWithAddingToSyncList.
  /// </summary>
  private static List<Item> CompareFiles(List<Item> firstList, List<Item> lastList, List<Item> tempList, string bucketDirectory)
  {
    var newItems = new List<Item>();
    
    var deletedList = tempList.Except(lastList, Item.ItemComparer).ToList();
    var createdList = lastList.Except(tempList, Item.ItemComparer).ToList();

    foreach (var deletedFile in createdList)
    {
      // a file still found under its name and prefix was changed, not deleted: it is compared below
      if (deletedList.Any(a => a.orig_name == deletedFile.orig_name && (a.prefix ?? string.Empty) == (deletedFile.prefix ?? string.Empty)))
      {
        continue;
      }

      var filePath = Path.Combine(bucketDirectory, deletedFile.prefix.FromHexPrefix('\\'));
      var fileEvent = new FileSystemEventArgs(WatcherChangeTypes.Deleted, filePath, deletedFile.orig_name);
      s_syncList.Add(fileEvent, 0L);
    }
    
    // With no unmatched scanned rows there is nothing left to compare.
    if (!deletedList.Any()) return newItems;
    var resetItems = new List<Item>();
    
    foreach (var tempFile in deletedList)
    {
      var itemFromServer = lastList.FirstOrDefault(
        a => a.orig_name == tempFile.orig_name && ((string.IsNullOrEmpty(a.prefix) && string.IsNullOrEmpty(tempFile.prefix))
                                                    || a.prefix == tempFile.prefix));
      var firstServerFile = firstList.FirstOrDefault(
        a => a.orig_name == tempFile.orig_name && ((string.IsNullOrEmpty(a.prefix) && string.IsNullOrEmpty(tempFile.prefix))
                                                    || a.prefix == tempFile.prefix));
      
      if (itemFromServer is null)
      {
        // Here the prefix goes through FromHexString, and '/' in the result is then replaced by
        // the platform separator.
        var filePath = Path.Combine(bucketDirectory, tempFile.prefix.FromHexString()
          .Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar));

        if (firstServerFile is null)
        {
          var fileEvent = new FileSystemEventArgs(WatcherChangeTypes.Created, filePath, tempFile.orig_name);
          s_syncList.Add(fileEvent, 0L);
          
          newItems.Add(tempFile);
        }
        else
        {
          var fullFilePath = Path.Combine(filePath, tempFile.orig_name);
          // The file is deleted only when it still exists and resolves inside the bucket; the
          // watcher lock is set before the deletion and released after the log entry.
          if (File.Exists(fullFilePath) && IsInsideFolder(fullFilePath, bucketDirectory))
          {
            Item.SetFileWatcherLocker(fullFilePath, false);
            File.Delete(fullFilePath);
            LoggingService.LogInfo($"File {fullFilePath} was deleted, because it was deleted on server when app was offline");
            Item.ReleaseFileWatcherLocker(fullFilePath);
          }
          
          resetItems.Add(firstServerFile);
        }
        
        continue;
      }
      
      // When several scanned rows share the server row's guid, every one except tempFile gets a
      // new random guid, leaving that guid only on tempFile.
      var sameFilesInTempList = tempList.Where(x => x.guid == itemFromServer.guid).ToList();
      if (sameFilesInTempList.Count > 1)
      {
        foreach (var sameFileInTempList in sameFilesInTempList)
        {
          if (sameFileInTempList != tempFile)
          {
            sameFileInTempList.guid = Guid.NewGuid().ToString();
          }
        }
      }

      // The helper decides whether the scanned row differs and queues any event; a true result
      // marks the row for the local tree.
      if (SqlFileTreeHelpers.CompareFilesWithAddingToSyncList(tempFile, itemFromServer, bucketDirectory))
      {
        newItems.Add(tempFile);
      }
      
      // The server's key and author fields are copied onto the scanned row, so rows that CompareBD
      // writes into the local tree carry the server's values.
      tempFile.key = itemFromServer.key;
      tempFile.author_id = itemFromServer.author_id;
      tempFile.author_name = itemFromServer.author_name;
      tempFile.author_tel = itemFromServer.author_tel;
    }

    return newItems;
  }

  /// <summary>
  /// Equal when both tables are empty, or when the counts match and the rows, sorted by name plus
  /// prefix, are equal pair by pair under Item.Equals; the first differing pair returns false.
  /// </summary>
  private static bool CompareItems(FileSqlContext firstContext, FileSqlContext lastContext)
  {
    if (!firstContext.items.Any() && !lastContext.items.Any())
    {
      return true;
    }
    
    if (firstContext.items.Count() != lastContext.items.Count())
    {
      return false;
    }

    var firstItems = firstContext.items.OrderBy(i => i.orig_name + i.prefix).ToList();
    var lastItems = lastContext.items.OrderBy(i => i.orig_name + i.prefix).ToList();

    for (var i = 0; i < firstItems.Count; i++)
    {
      var compareResult = ItemComparisonResult.Compare(firstItems[i], lastItems[i]);
      
      if (!firstItems[i].Equals(lastItems[i]))
      {
        return false;
      }
    }

    return true;
  }

  /// <summary>
  /// Creates an Item for each file path and adds it to the context. A file whose guid already
  /// belongs to another stored row gets fresh guids until the guid is free, and the new guid is
  /// then written to the file with the watcher lock held and released in finally. An exception for
  /// one file is logged and that file is skipped; all additions are saved once at the end.
  /// </summary>
  private static async Task FillTreeWithFilesAsync(FileSqlContext sqlContext, List<string> files, string userID)
  {
    foreach (var fileName in files)
    {
      var item = await Item.CreateItemAsync(new FileInfo(fileName), userID).ConfigureAwait(false);
      var file = item;
      
      try
      {
        var count = 0;
        // AsEnumerable makes the guid check below run on the client over the rows read from the
        // table.
        var itemsList = sqlContext.items.AsEnumerable();
        while(itemsList.Any(x => x.guid == file.guid))
        {
          var dBfile = sqlContext.items.First(x => x.guid == file.guid);
          if (dBfile != file) // если нашли в БД другую запись с тем же guid, то мы устанавливаем новый guid для файла
          {
            count++;
            file.guid = Guid.NewGuid().ToString();
            }
        }

        if (count > 0)
        {
          Item.SetFileWatcherLocker(fileName, false);
          try
          {
            await fileName.WriteInAdsAsync(file.guid, AdsStreamType.FileGuid).ConfigureAwait(false);
          }
          finally
          {
            Item.ReleaseFileWatcherLocker(fileName);
          }
        }
        
        sqlContext.items.Add(file);
      }
      catch (Exception ex)
      {
        LoggingService.LogError(ex, ex.Message);
      }
    }

    sqlContext.SaveChanges();

  }

  private static void InitializeUserID(string userID)
  {
    s_userID = userID;
  }

  /// <summary>
  /// Records the files of directory and then, recursively, its subdirectories into sqlContext, with
  /// prefixes relative to pathToBucket. Errors while listing files are logged and the
  /// subdirectories are still walked; an exception from GetDirectories is not caught here and
  /// reaches the catch in PrepareToMakeTreeAsync.
  /// </summary>
  private static async Task MakeTreeAsync(string directory, FileSqlContext sqlContext, string pathToBucket)
  {
    var di = new DirectoryInfo(directory);

    try
    {
      var files = directory.EnumerateFilesWithFilter().ToList();

      if (files.Count > 0)
      {
        await FillTreeWithFilesAsync(sqlContext, files, s_userID).ConfigureAwait(true);
      }
    }
    catch (UnauthorizedAccessException e)
    {
      LoggingService.LogError(e, e.Message);
    }
    catch (DirectoryNotFoundException e)
    {
      LoggingService.LogError(e, e.Message);
    }

    var subDirs = di.GetDirectories();
    // The filter only applies at the top of the tenant tree; directories below that level are not
    // checked against the bucket list.
    if (directory == s_syncFolder)
    {
      // исключаем директории бакетов и папку временных файлов
      subDirs = subDirs.Where(dir => !SqlBasesPaths.Contains(dir.FullName) && !dir.FullName.EndsWith("ELTATIX temp files", StringComparison.OrdinalIgnoreCase)).ToArray();
	  }
	  
    if (!subDirs.Any())
    {
      return;
    }
    
    var dirs = sqlContext.items.Where(x => x.is_dir).ToList();
    // Prefix of this directory relative to the bucket root with '/' separators: for bucket
    // C:\Sync\Docs and directory C:\Sync\Docs\a\b it becomes a/b, and at the bucket root it stays
    // empty; ToHexPrefix encodes it for the child rows.
    var dirPrefix = di.FullName.Replace(pathToBucket, "");
    
    if (dirPrefix.StartsWith(Path.DirectorySeparatorChar.ToString()))
    {
      dirPrefix = dirPrefix.Remove(0, 1).Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
    }

    foreach (var dirName in subDirs.Select(x => x.FullName))
    {
      var dir = new Item(dirName, dirPrefix.ToHexPrefix());

      // A subdirectory not yet recorded is added and saved before it is walked; one already
      // recorded and equal to the new Item is walked without being added again.
      if (!dirs.Any(x => x.prefix == dir.prefix && x.orig_name == dir.orig_name))
      {
        sqlContext.items.Add(dir);
        dirs.Add(dir);
        
        await sqlContext.SaveChangesAsync().ConfigureAwait(false);
      }
      else
      {
        var dBdir = dirs.First(x => x.prefix == dir.prefix && x.orig_name == dir.orig_name);
        if (dBdir == dir)
        {
          await MakeTreeAsync(dirName, sqlContext, pathToBucket).ConfigureAwait(true);
          continue;
        }
        else
        {
          dir = new Item(dirName, (s_syncFolder.Except(dirName)).ToString().ToHexPrefix());
          
          sqlContext.items.Add(dir);
        }
      }
      
      await sqlContext.SaveChangesAsync().ConfigureAwait(false);
      
      // The walk is depth first and awaits each child, so rows are added and saved in walk order.
      await MakeTreeAsync(dirName, sqlContext, pathToBucket).ConfigureAwait(true);
    }
  }

  /// <summary>
  /// Rebuilds the temp database of one bucket, or of the tenant when subDirectory is the sync
  /// folder, by deleting the old file and walking the directory into a new one. The local database
  /// is created here only when it is missing, as a copy of the temp one; an existing local tree is
  /// kept for later comparison. Errors after the argument check are logged, not thrown.
  /// </summary>
  private static async Task PrepareToMakeTreeAsync(string subDirectory, string tenantID = null)
  {
    if (subDirectory == s_syncFolder && string.IsNullOrEmpty(tenantID))
    {
      throw new ArgumentNullException(nameof(tenantID));
    }

    var dirName = subDirectory == s_syncFolder ? tenantID + TENANTLABEL : Path.GetFileNameWithoutExtension(subDirectory);
    var tempPath = Path.Combine(DataBaseFolder, dirName + TEMPBASE);
    
    if (File.Exists(tempPath))
    {
      File.Delete(tempPath);
    }

    var connectionString = SQL_START + tempPath;

    // Создание дерева в файле служебной ДБ
    try
    {
      using (var connection = new SqliteConnection(connectionString))
      {
        await connection.OpenAsync().ConfigureAwait(true);

        using (var context = new FileSqlContext(connectionString))
        {
          await MakeTreeAsync(subDirectory, context, subDirectory).ConfigureAwait(true);

          // The copy is made after the walk and the connection close, so a new local file starts
          // with exactly the rows just scanned.
          await connection.CloseAsync().ConfigureAwait(true);
          
          var localPath = Path.Combine(DataBaseFolder, dirName + LOCALBASE);
          
          if (!File.Exists(localPath))
          {
            File.Copy(tempPath, localPath);
          }
        }
      }
    }
    catch (Exception ex)
    {
      LoggingService.LogError(ex, ex.Message);
      LoggingService.LogError(ex.StackTrace);
    }
  }

  /// <summary>
  /// Resolves the local and synced database files for a bucket or T_tenant. A missing local
  /// database triggers MakeFileTreeAsync over all buckets, while a missing synced database throws
  /// FileNotFoundException to the caller. Both paths are then turned into connection strings.
  /// </summary>
  private static async Task PrepareToSyncFromServerDB(string syncDirectory, string userID, IList<string> objectsToIgnore)
  {
    var dirName = Path.GetFileNameWithoutExtension(syncDirectory);
    var localBasePath = Path.Combine(DataBaseFolder, dirName + LOCALBASE);
    var serverBasePath = Path.Combine(DataBaseFolder, dirName + SYNCEDBASE);

    if (!File.Exists(localBasePath))
    {
      // No tenant ID is passed, so the stored s_tenantID is used for the tenant tree; userID may
      // replace the stored user.
      await MakeFileTreeAsync(SqlBasesPaths, userID).ConfigureAwait(false);
    }

    if (!File.Exists(serverBasePath))
    {
      throw new FileNotFoundException($"The database file from server for {syncDirectory} does not exist!", serverBasePath);
    }

    localBasePath = SQL_START + localBasePath;
    serverBasePath = SQL_START + serverBasePath;

    await SyncFromServerDBAsync(localBasePath, serverBasePath, syncDirectory, objectsToIgnore).ConfigureAwait(true);
  }

  /// <summary>
  /// Replaces the version marker of a database file: an existing marker is removed first, then
  /// dbVersion is written, or, when it is empty, a version from AdsExtensions.IncrementVersion
  /// built from s_userID and the file's last write time. The callers in this class return early on
  /// an empty version, so they always pass one.
  /// </summary>
  private static async Task SaveAdsAsync(string dbPath, string dbVersion = "")
  {
    var version = dbPath.ReadInAds(AdsStreamType.SyncedBaseVersion);
    if (!string.IsNullOrEmpty(version))
    {
      dbPath.Remove(AdsStreamType.SyncedBaseVersion);
    }

    if (string.IsNullOrEmpty(dbVersion))
    {
      var fileTime = File.GetLastWriteTimeUtc(dbPath);
      // Seconds since the Unix epoch, truncated by the int cast: a last write 90.7 seconds after
      // the epoch gives "90".
      var timeStamp = ((int)(fileTime - DateTime.UnixEpoch).TotalSeconds).ToString();

      version = AdsExtensions.IncrementVersion(s_userID, timeStamp);
    }
    else
    {
      version = dbVersion;
    }

    await dbPath.WriteInAdsAsync(version, AdsStreamType.SyncedBaseVersion).ConfigureAwait(false);
  }

  /// <summary>
  /// Both paths are normalised with Path.GetFullPath, and the base gets exactly one trailing
  /// separator before a case-insensitive prefix test, so C:\Sync\Docs\a.txt is inside C:\Sync\Docs,
  /// C:\Sync\Docs2\a.txt is not, and the base folder is not inside itself.
  /// </summary>
  private static bool IsInsideFolder(string path, string baseFolder)
  {
    var fullBase = Path.GetFullPath(baseFolder)
      .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;

    return Path.GetFullPath(path).StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
  }

  /// <summary>
  /// Brings local directories in line with the server's directory rows and applies the result on
  /// disk directly instead of queuing events. Local rows the server lacks are either matched to a
  /// new server row as a rename or deleted with their sub-items; server rows the local side lacks
  /// are created on disk and copied into the local database.
  /// </summary>
  private static async Task SyncDirsFromServerAsync(FileSqlContext localContext, FileSqlContext serverContext, string bucketDirectory, IList<string> objectsToIgnore)
  {
    var localList = localContext.items.Where(x => x.is_dir == true).ToList();
    var serverList = serverContext.items.Where(x => x.is_dir == true).ToList();

    
    var deletedList = localList.Except(serverList, Item.ItemComparer).ToList();
    var createdList = serverList.Except(localList, Item.ItemComparer).ToList();
    
    if (deletedList.Any())
    {
      var optimizedList = SqlFileTreeHelpers.RemoveRedundantItems(deletedList);

      foreach (var localDirectory in optimizedList)
      {
        // A null prefix means the directory sits at the bucket root.
        var pathToLocalDir = localDirectory.prefix == null ? Path.Combine(bucketDirectory, localDirectory.orig_name) :
          Path.Combine(bucketDirectory, localDirectory.prefix.FromHexPrefix('\\'), localDirectory.orig_name);
        
        if (createdList.Any())
        {
          // A new server directory counts as a candidate when it shares either the prefix or the
          // name; only the first such candidate is tried.
          var possiblyRenamedOrMovedDir = createdList.FirstOrDefault(x => x.prefix == localDirectory.prefix || x.orig_name == localDirectory.orig_name);

          if (possiblyRenamedOrMovedDir != null)
          {
            var oldItemsInDir = localContext.items.Where(x => x.prefix.StartsWith(localDirectory.prefix) && !x.is_dir).ToList();
            var newItemsInDir = serverContext.items.Where(x => x.prefix.StartsWith(possiblyRenamedOrMovedDir.prefix) && !x.is_dir).ToList();
            
            // The candidate is accepted only if some file under the old prefix has a file under
            // the new prefix with the same name and guid, and both the old path and the renamed
            // path stay inside the bucket.
            var hasMatchingItems = oldItemsInDir.Any(oldItem => newItemsInDir.Any(newItem => oldItem.orig_name == newItem.orig_name && oldItem.guid == newItem.guid));

            if (hasMatchingItems && IsInsideFolder(pathToLocalDir, bucketDirectory)
                && IsInsideFolder(Path.Combine(Path.GetDirectoryName(pathToLocalDir), possiblyRenamedOrMovedDir.orig_name), bucketDirectory))
            {
              // The row is renamed in place and rows under it get new prefixes through
              // RenamePrefixesOnDependingItems; newPath keeps the old prefix, so only the last
              // segment of the path changes on disk.
              localDirectory.orig_name = possiblyRenamedOrMovedDir.orig_name;
              SyncDatabaseWithFSChanges.RenamePrefixesOnDependingItems(localDirectory, localContext.items);

              localDirectory.key = possiblyRenamedOrMovedDir.key;

              var newPath = localDirectory.prefix == null ? Path.Combine(bucketDirectory, localDirectory.orig_name) :
                Path.Combine(bucketDirectory, localDirectory.prefix.FromHexPrefix('\\'), localDirectory.orig_name);

              // Both paths are locked before Directory.Move and released in finally even when the
              // move or the marker write fails.
              Item.SetFileWatcherLocker(pathToLocalDir, true);
              Item.SetFileWatcherLocker(newPath, true);
              
              try
              {
                Directory.Move(pathToLocalDir, newPath);

                await newPath.WriteGuidAndLocalPathMarkersIfNotTheSameAsync(null).ConfigureAwait(false);
              }
              finally
              {
                Item.ReleaseFileWatcherLocker(newPath);
                Item.ReleaseFileWatcherLocker(pathToLocalDir);
              }

              LoggingService.LogInfo($"Directory {pathToLocalDir} was renamed to {possiblyRenamedOrMovedDir.orig_name} from server");
              // The matched server row leaves createdList through RemoveRedundantItems, so it is
              // not created again below.
              createdList = SqlFileTreeHelpers.RemoveRedundantItems(createdList, possiblyRenamedOrMovedDir);
              continue;
            }
          }
        }
        {
          // Reached when no rename applies. Ignore entries have '/' replaced by '\' and are tested
          // as a prefix of the full local path.
          if (objectsToIgnore.Any(relativePath => pathToLocalDir.StartsWith(relativePath.Replace("/", "\\"))))
          {
            LoggingService.LogInfo($"Directory to delete {localDirectory.orig_name} is on the ignorelist, skipped");
            continue;
          }

          if (!IsInsideFolder(pathToLocalDir, bucketDirectory))
          {
            LoggingService.LogError($"Directory to delete {localDirectory.orig_name} is outside of bucket folder, skipped");
            continue;
          }

          // The directory is removed with its contents while the watcher lock is set; its rows and
          // sub-rows leave the local database even when the directory was already gone from disk.
          if (Directory.Exists(pathToLocalDir))
          {
            Item.SetFileWatcherLocker(pathToLocalDir, false);
            Directory.Delete(pathToLocalDir, true);
            LoggingService.LogInfo($"Deleted directory {pathToLocalDir}, because it doesn't exists on server");
            Item.ReleaseFileWatcherLocker(pathToLocalDir);
          }
          LoggingService.LogInfo($"Removed item {localDirectory.orig_name}, because directory with this name was deleted on server");

          var subItems = SqlFileTreeHelpers.GetSubItemsWithParentItem(localDirectory, localContext);
          foreach (var subItem in subItems)
          {
            localContext.items.Remove(subItem);
          }
        }
      }

      // One save covers every rename and deletion made in the loop.
      await localContext.SaveChangesAsync().ConfigureAwait(false);
    }

    if (!createdList.Any())
    {
      LoggingService.LogInfo("No new directories on bucket " + Path.GetFileName(bucketDirectory));
      return;
    }

    // For the tenant, bucketDirectory is T_tenant and the containment check uses s_syncFolder
    // instead; s_tenantID must be set before this runs, as StartsWith rejects null.
    var bucketFolder = bucketDirectory.StartsWith(s_tenantID)
      ? bucketDirectory.Replace(s_tenantID + TENANTLABEL, s_syncFolder)
      : bucketDirectory;

    foreach (var serverDirectory in createdList)
    {
      // A path starting with the tenant name is remapped: T_tenant\a becomes C:\Sync\a when
      // s_syncFolder is C:\Sync.
      var pathToLocalDir = 
        serverDirectory.prefix == null ? Path.Combine(bucketDirectory, serverDirectory.orig_name) :
        Path.Combine(bucketDirectory, serverDirectory.prefix.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar).FromHexString(), serverDirectory.orig_name);
      if (pathToLocalDir.StartsWith(s_tenantID))
      {
        pathToLocalDir = pathToLocalDir.Replace(s_tenantID + TENANTLABEL, s_syncFolder);
      }

      if (!IsInsideFolder(pathToLocalDir, bucketFolder))
      {
        LoggingService.LogError($"Directory {serverDirectory.orig_name} is outside of bucket folder, skipped");
        continue;
      }

      // An existing directory is kept as it is, but its row is still added to the local database,
      // with one save per directory.
      if (!Directory.Exists(pathToLocalDir))
      {
        Item.SetFileWatcherLocker(pathToLocalDir, false);
        
        Directory.CreateDirectory(pathToLocalDir);
        LoggingService.LogInfo($"Created directory {pathToLocalDir}, because it presence on the server");

        Item.ReleaseFileWatcherLocker(pathToLocalDir);
      }

      
      localContext.items.Add(new(serverDirectory));
      await localContext.SaveChangesAsync().ConfigureAwait(false);
    }
  }

  /// <summary>
  /// Applies file differences between local and server rows. Local files the server lacks are
  /// deleted from disk and from the local database; server files the local side lacks are either
  /// compared with a local row of the same name and prefix or queued in s_syncList as Created with
  /// the server's byte count. Ignored paths and paths outside the bucket folder are skipped with a
  /// log entry.
  /// </summary>
  private static void SyncFilesFromServer(FileSqlContext localContext, FileSqlContext serverContext, string bucketDirectory, IList<string> objectsToIgnore)
  {
    var localList = localContext.items.Where(x => x.is_dir == false).ToList();
    var serverList = serverContext.items.Where(x => x.is_dir == false).ToList();

    var deletedList = localList.Except(serverList, Item.ItemComparer).ToList();

    var bucketFolder = bucketDirectory.StartsWith(s_tenantID)
      ? bucketDirectory.Replace(s_tenantID + TENANTLABEL, s_syncFolder)
      : bucketDirectory;

    if (deletedList.Any())
    {
      foreach (var localFile in deletedList)
      {
        // The server row is looked up by name alone here, regardless of prefix.
        var itemFromServer = serverList.FirstOrDefault(x => x.orig_name == localFile.orig_name);
        var lastVersion = Clock.StringToClock(localFile.version);
        Clock serverVersion = null;
        if (itemFromServer != null)
        {
          serverVersion = Clock.StringToClock(itemFromServer.version);
        }
        
        var pathToLocalFile = localFile.prefix == null ? Path.Combine(bucketDirectory, localFile.orig_name) : 
        Path.Combine(bucketDirectory, localFile.prefix.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar).FromHexString(), localFile.orig_name);
        if (pathToLocalFile.StartsWith(s_tenantID))
        {
          pathToLocalFile = pathToLocalFile.Replace(s_tenantID + TENANTLABEL, s_syncFolder);
        }

        if (objectsToIgnore.Any(relativePath => pathToLocalFile.StartsWith(relativePath.Replace("/", "\\"))))
        {
          LoggingService.LogInfo($"File to delete {localFile.orig_name} is on the ignorelist, skipped");
          continue;
        }

        if (!IsInsideFolder(pathToLocalFile, bucketFolder))
        {
          LoggingService.LogError($"File to delete {localFile.orig_name} is outside of bucket folder, skipped");
          continue;
        }

        if (File.Exists(pathToLocalFile))
        {
          Item.SetFileWatcherLocker(pathToLocalFile, false);
          File.Delete(pathToLocalFile);
          LoggingService.LogInfo($"Delete file {pathToLocalFile}, because it don`t exists on server");
          Item.ReleaseFileWatcherLocker(pathToLocalFile);
        }

        LoggingService.LogInfo($"Remove item {pathToLocalFile}, because it don`t exists on server database");
        // Removing the row from localList too means the name-and-prefix lookup below no longer
        // finds it.
        localContext.items.Remove(localFile);
        localList.Remove(localFile);
      }

      localContext.SaveChanges();
    }

    var createdList = serverList.Except(localList, Item.ItemComparer).ToList();

    if (!createdList.Any())
    {
      LoggingService.LogInfo("No new files to sync from bucket " + Path.GetFileName(bucketDirectory));
    }
    else
    {
      foreach (var serverFile in createdList)
      {
        var itemFromLocalDb = localList.FirstOrDefault(a => a.orig_name == serverFile.orig_name && a.prefix == serverFile.prefix);
        var pathToLocalFile = serverFile.prefix == null ? Path.Combine(bucketDirectory, serverFile.orig_name) :
        Path.Combine(bucketDirectory, serverFile.prefix.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar).FromHexString(), serverFile.orig_name);

        if (pathToLocalFile.StartsWith(s_tenantID))
        {
          pathToLocalFile = pathToLocalFile.Replace(s_tenantID + TENANTLABEL, s_syncFolder);
        }

        if (objectsToIgnore.Any(relativePath => pathToLocalFile.StartsWith(relativePath.Replace("/", "\\"))))
        {
          LoggingService.LogInfo($"File to sync {serverFile.orig_name} is on the ignorelist, skipped");
          continue;
        }

        if (!IsInsideFolder(pathToLocalFile, bucketFolder))
        {
          LoggingService.LogError($"File to sync {serverFile.orig_name} is outside of bucket folder, skipped");
          continue;
        }

        if (itemFromLocalDb is not null) // в  локальной БД есть запись с таким именем
        {
          // The helper compares the two rows and queues any event it finds.
          SqlFileTreeHelpers.CompareFilesWithAddingToSyncList(serverFile, itemFromLocalDb, bucketDirectory);
        }
        else
        {
          // With a null prefix the event's directory is bucketDirectory itself.
          var prefix = Path.Combine(bucketDirectory,
            serverFile.prefix?.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar).FromHexString() ?? string.Empty);
          var newFile = new FileSystemEventArgs(WatcherChangeTypes.Created, prefix, serverFile.orig_name);
          // The second argument is the server row's byte count, where directory events in this
          // class pass 0.
          s_syncList.Add(newFile, serverFile.bytes);
        }
      }

      localContext.SaveChanges();
    }
  }

  /// <summary>
  /// Opens the local and server databases and applies directory changes before file changes, so
  /// renamed and new directories exist, and rows of deleted directories are gone from the local
  /// database, by the time files are compared. Any exception is logged and swallowed, so the caller
  /// goes on with the next bucket.
  /// </summary>
  private static async Task SyncFromServerDBAsync(string firstPath, string lastPath, string bucketDirectory, IList<string> objectsToIgnore)
  {
    try
    {
      using (var firstConnection = new SqliteConnection(firstPath))
      {
        await firstConnection.OpenAsync().ConfigureAwait(false);
        using (var localContext = new FileSqlContext(firstPath))
        {
          using (var lastConnection = new SqliteConnection(lastPath))
          {
            await lastConnection.OpenAsync().ConfigureAwait(false);

            using (var serverContext = new FileSqlContext(lastPath))
            {
              await SyncDirsFromServerAsync(localContext, serverContext, bucketDirectory, objectsToIgnore).ConfigureAwait(true);
              SyncFilesFromServer(localContext, serverContext, bucketDirectory, objectsToIgnore);

              await lastConnection.CloseAsync().ConfigureAwait(false);
            }
          }

          await firstConnection.CloseAsync().ConfigureAwait(false);
        }
      }
    }
    catch (Exception ex)
    {
      LoggingService.LogError(ex, ex.Message);
    }
  }
  
  /// <summary>
  /// Runs compareMethod for every bucket and then the tenant, passing connection strings for the
  /// newDB and oldDB databases and the bucket path or T_tenant. Results are combined with &amp;=,
  /// which does not short-circuit, so every bucket is compared even after one returns false.
  /// </summary>
  private static bool TreesAreEqual(string newDB, string oldDB, Func<string, string, string, bool> compareMethod)
  {
    if (string.IsNullOrEmpty(newDB))
    {
      throw new ArgumentNullException(nameof(newDB));
    }

    if (string.IsNullOrEmpty(oldDB))
    {
      throw new ArgumentNullException(nameof(oldDB));
    }

    // The call is rejected only when neither name is one of the three suffixes.
    if (newDB != LOCALBASE && newDB != SYNCEDBASE && newDB != TEMPBASE && oldDB != LOCALBASE && oldDB != SYNCEDBASE && oldDB != TEMPBASE)
    {
      throw new ArgumentException("Wrong database name");
    }

    // Cleared first so events from an earlier run do not count toward this one.
    if (!s_syncList.Changes.IsEmpty)
    {
      s_syncList.Clear();
    }
    
    var result = true;
    foreach (var subdir in SqlBasesPaths)
    {
      var dirName = Path.GetFileNameWithoutExtension(subdir);
      var firstPath = SQL_START + Path.Combine(DataBaseFolder, dirName + newDB);
      var oldPath = SQL_START + Path.Combine(DataBaseFolder, dirName + oldDB);
      
      result &= compareMethod.Invoke(firstPath, oldPath, subdir);
    }

    var dir = s_tenantID + TENANTLABEL;
    var first = SQL_START + Path.Combine(DataBaseFolder, dir + newDB);
    var old = SQL_START + Path.Combine(DataBaseFolder, dir + oldDB);
    
    result &= compareMethod.Invoke(first, old, dir);
    return result;
  }
  #endregion

  #region inner public methods
  /// <summary>
  /// Moves deleted bucket to tenant
  /// </summary>
  /// <param name="bucket">A deleted bucket name.</param>
  public static async Task MoveDeletedBucketToTenant(string bucket)
  {
    // The name must equal the last segment of a known bucket path; otherwise the mismatch is
    // logged and nothing changes.
    if (SqlBasesPaths.All(x => Path.GetFileName(x) != bucket))
    {
      LoggingService.LogError("Wrong name of deleted bucket - " + bucket);
      return;
    }

    // The bucket's directory is recorded as an item at the top of the sync folder before its rows
    // are copied into the tenant tree.
    var localPath = Path.Combine(s_syncFolder, bucket);
    
    Item bucketDir = new(localPath, string.Empty);
    
    await SqlFileTreeHelpers.AddLocalItemAsync(bucketDir, s_syncFolder).ConfigureAwait(false);
    
    // Rows are read from the bucket's synced database, not its local one.
    var basePath = SQL_START + Path.Combine(DataBaseFolder, bucket + SYNCEDBASE);
    
    // tenantID + "_tenant"
    var tenant_dir = s_tenantID + TENANTLABEL;
    var tenantBasePath = SQL_START + Path.Combine(DataBaseFolder, tenant_dir + LOCALBASE);

    using (SqliteConnection tenantConnection = new(tenantBasePath))
    {
      await tenantConnection.OpenAsync().ConfigureAwait(false);
      using (FileSqlContext tenantContext = new(tenantBasePath))
      {
        using (var bucketConnection = new SqliteConnection(basePath))
        {
          await bucketConnection.OpenAsync().ConfigureAwait(false);
          using (var bucketContext = new FileSqlContext(basePath))
          {
            var bucketItems = bucketContext.items;
            var prefix = bucketDir.orig_name.ToHexPrefix();

            foreach (var item in bucketItems)
            {
              var tenantItem = new Item(item);
              // Each copied row gets the hex prefix of the bucket directory's orig_name in front
              // of its own prefix, placing it under that directory in the tenant tree.
              tenantItem.prefix = prefix + item.prefix;
              
              tenantContext.items.Add(tenantItem);
            }

            await tenantContext.SaveChangesAsync().ConfigureAwait(false);
            await bucketConnection.CloseAsync().ConfigureAwait(false);
            await tenantConnection.CloseAsync().ConfigureAwait(false);
          }
        }
      }
    }
  }
  
  /// <summary>
  /// Adds new bucket path to base.
  /// </summary>
  public static void AddBucket(string addedBucket)
  {
    // Re-sorts by length descending so the list keeps the order MakeFileTreeAsync gives it; a path
    // already present is added a second time.
    SqlBasesPaths.Add(addedBucket);
    SqlBasesPaths.Sort((x, y) => y.Length.CompareTo(x.Length));
  }
  
  /// <summary>
  /// Removes bucket path from base with given path.
  /// </summary>
  public static void RemoveBucket(string addedBucket)
  {
    // Removes only the first equal entry; the remaining order is unchanged and no database file is
    // deleted.
    SqlBasesPaths.Remove(addedBucket);
  }
  #endregion
}
