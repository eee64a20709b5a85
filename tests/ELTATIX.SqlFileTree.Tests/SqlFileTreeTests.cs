using ELTATIX.Objects.Enums;
using ELTATIX.SqlFileTree;
using Microsoft.Data.Sqlite;
using Xunit;

namespace ELTATIX.SqlFileTree.Tests;

public class SqlFileTreeTests : IDisposable
{
    // The tree keeps its sync folder for the whole process, so every test works in the same one,
    // and the buckets are set anew for each test.
    private static readonly string root = Path.Combine(Path.GetTempPath(), "eltatix-tree-" + Environment.ProcessId);
    private static readonly string databases = Path.Combine(root, "data", "ELTATIX");

    public SqlFileTreeTests()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "data"));
        Directory.CreateDirectory(databases);
    }

    public void Dispose()
    {
        SqlFileTreeMethods.ClearLocalDB();
        SqliteConnection.ClearAllPools();
        Directory.Delete(root, true);
    }

    [Fact]
    public async Task ChangeListReportsAddedRenamedAndDeletedObjects()
    {
        var bucket = Path.Combine(root, "sync", "bucket1");
        Directory.CreateDirectory(Path.Combine(bucket, "gone"));
        File.WriteAllText(Path.Combine(bucket, "a.txt"), "a");
        File.WriteAllText(Path.Combine(bucket, "b.txt"), "b");
        File.WriteAllText(Path.Combine(bucket, "d.txt"), "d");

        await SqlFileTreeMethods.MakeFileTreeAsync(new[] { bucket }, "user1", "tenant1");
        // A folder made while the client runs reaches the local database through the watcher,
        // which also marks it with its path.
        Directory.CreateDirectory(Path.Combine(bucket, "old"));
        await SyncDatabaseWithFSChanges.HandleLocalItemsAsync(new[] { new FileSystemEventArgs(WatcherChangeTypes.Created, bucket, "old") });
        // The server has what the client has.
        foreach (var name in new[] { "bucket1", "tenant1_tenant" })
        {
            File.Copy(Path.Combine(databases, name + SqlFileTreeMethods.LOCALBASE), Path.Combine(databases, name + SqlFileTreeMethods.SYNCEDBASE));
        }

        // Byte-identical trees are equal record by record.
        Assert.True(SqlFileTreeMethods.LocalAndServerTreesAreEqual());

        File.WriteAllText(Path.Combine(bucket, "c.txt"), "c");
        Directory.Move(Path.Combine(bucket, "old"), Path.Combine(bucket, "ren"));
        Directory.Delete(Path.Combine(bucket, "gone"));
        File.Move(Path.Combine(bucket, "b.txt"), Path.Combine(bucket, "b2.txt"));
        File.Delete(Path.Combine(bucket, "d.txt"));
        File.WriteAllText(Path.Combine(bucket, "a.txt"), "a changed");
        // A file's version comes from its write time in seconds: the change is a minute later.
        File.SetLastWriteTimeUtc(Path.Combine(bucket, "a.txt"), DateTime.UtcNow.AddMinutes(1));
        Directory.CreateDirectory(Path.Combine(bucket, "n1", "n2", "n3"));
        // The tree is built again as at the client's next start.
        SqliteConnection.ClearAllPools();
        await SqlFileTreeMethods.MakeFileTreeAsync(new[] { bucket });

        var changes = SqlFileTreeMethods.GetChangeList(SqlFileTreeMethods.LOCALBASE, SqlFileTreeMethods.SYNCEDBASE)
            .Select(x => $"{x.Value.ChangeType} {Path.GetRelativePath(bucket, x.Value.FullPath)} {(x.Value as RenamedEventArgs)?.OldName}".TrimEnd()).Order(StringComparer.Ordinal);
        // The server's record under the old folder name is reported deleted as well; a renamed file
        // reads as its old name deleted and its new name created, a changed one as changed only; nested
        // folders are joined by the system's separator.
        Assert.Equal(new[] { "Changed a.txt", "Created b2.txt", "Created c.txt", "Created n1", "Created n1/n2", "Created n1/n2/n3",
            "Deleted b.txt", "Deleted d.txt", "Deleted gone", "Deleted old", "Renamed ren old" }.Select(x => x.Replace('/', Path.DirectorySeparatorChar)), changes);
    }

    [Fact]
    public async Task ServerSyncDeletesAFolderGoneFromTheServerBesideANewOne()
    {
        var bucket = Path.Combine(root, "sync", "bucket1");
        Directory.CreateDirectory(Path.Combine(bucket, "gone"));
        File.WriteAllText(Path.Combine(bucket, "gone", "g.txt"), "g");
        await SqlFileTreeMethods.MakeFileTreeAsync(new[] { bucket }, "user1", "tenant1");
        foreach (var name in new[] { "bucket1", "tenant1_tenant" })
        {
            File.Copy(Path.Combine(databases, name + SqlFileTreeMethods.LOCALBASE), Path.Combine(databases, name + SqlFileTreeMethods.SYNCEDBASE));
        }
        // The server dropped the folder and its file, and holds a new folder beside it and a new
        // file at the bucket's root, whose record has no prefix.
        using (var server = new FileSqlContext("Data Source=" + Path.Combine(databases, "bucket1" + SqlFileTreeMethods.SYNCEDBASE)))
        {
            server.items.RemoveRange(server.items.Where(x => x.orig_name == "gone" || x.orig_name == "g.txt"));
            server.items.Add(new Item { prefix = "", orig_name = "fresh", key = "6672657368", is_dir = true });
            server.items.Add(new Item { prefix = null, orig_name = "n.txt", key = "6e2e747874", bytes = 1, version = "1" });
            server.SaveChanges();
        }

        var changes = await SqlFileTreeMethods.FindChangesFromServerWithCreateDirsAsync("user1", new List<string>());

        Assert.False(Directory.Exists(Path.Combine(bucket, "gone")));
        Assert.True(Directory.Exists(Path.Combine(bucket, "fresh")));
        Assert.Contains(changes.Changes.Values, x => x.ChangeType == WatcherChangeTypes.Created && x.FullPath == Path.Combine(bucket, "n.txt"));
    }

    [Fact]
    public async Task LocalItemGoesToTheBucketItLiesUnder()
    {
        var bucket = Path.Combine(root, "sync", "bucket2");
        Directory.CreateDirectory(bucket);
        await SqlFileTreeMethods.MakeFileTreeAsync(new[] { bucket }, "user1", "tenant1");
        // A folder whose name starts with the bucket's is no part of it, and a path under the sync
        // folder written in other letter case still loses the sync folder from its prefix.
        var sibling = Path.Combine(root, "sync", "bucket2x", "f.txt");
        var otherCase = Path.Combine(root, "SYNC", "other", "o.txt");
        foreach (var path in new[] { sibling, otherCase })
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "f");
        }

        await SyncDatabaseWithFSChanges.HandleLocalItemsAsync(new[] { sibling, otherCase }.Select(x => new FileSystemEventArgs(WatcherChangeTypes.Created, Path.GetDirectoryName(x), Path.GetFileName(x))));

        using var tenant = new FileSqlContext("Data Source=" + Path.Combine(databases, "tenant1_tenant" + SqlFileTreeMethods.LOCALBASE));
        Assert.Equal("6275636b65743278/", tenant.items.Single(x => x.orig_name == "f.txt").prefix);
        Assert.Equal("6f74686572/", tenant.items.Single(x => x.orig_name == "o.txt").prefix);
    }

    [Fact]
    public async Task IdenticalRecordsWithOneVersionCompareEqual()
    {
        var bucket = Path.Combine(root, "sync", "bucket4");
        var file = Path.Combine(bucket, "a.txt");
        Directory.CreateDirectory(bucket);
        File.WriteAllText(file, "a");
        await SqlFileTreeMethods.MakeFileTreeAsync(new[] { bucket }, "user1", "tenant1");
        File.Copy(Path.Combine(databases, "bucket4" + SqlFileTreeMethods.LOCALBASE), Path.Combine(databases, "bucket4" + SqlFileTreeMethods.SYNCEDBASE));

        Assert.Equal(ComparationItemResults.Equal, SqlFileTreeHelpers.CompareItems(file, SqlFileTreeMethods.LOCALBASE, SqlFileTreeMethods.SYNCEDBASE));
    }

    [Fact]
    public async Task RenamingANestedFolderMovesItsContents()
    {
        var bucket = Path.Combine(root, "sync", "bucket3");
        Directory.CreateDirectory(Path.Combine(bucket, "a", "b", "c"));
        File.WriteAllText(Path.Combine(bucket, "a", "b", "f.txt"), "f");
        await SqlFileTreeMethods.MakeFileTreeAsync(new[] { bucket }, "user1", "tenant1");

        Directory.Move(Path.Combine(bucket, "a", "b"), Path.Combine(bucket, "a", "r"));
        await SyncDatabaseWithFSChanges.RenameItemAsync(Path.Combine(bucket, "a", "b"), "r");

        // a/r/ as hex, for the file and the subfolder alike.
        using var local = new FileSqlContext("Data Source=" + Path.Combine(databases, "bucket3" + SqlFileTreeMethods.LOCALBASE));
        Assert.Equal(new[] { "61/72/", "61/72/" }, local.items.Where(x => x.orig_name == "f.txt" || x.orig_name == "c").Select(x => x.prefix));
    }
}
