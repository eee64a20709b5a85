using ELTATIX.SqlFileTree;
using Microsoft.Data.Sqlite;
using Xunit;

namespace ELTATIX.SqlFileTree.Tests;

public class SqlFileTreeTests
{
    [Fact]
    public async Task ChangeListReportsAddedRenamedAndDeletedObjects()
    {
        var root = Directory.CreateTempSubdirectory("eltatix-tree-").FullName;
        var databases = Path.Combine(root, "data", "ELTATIX");
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "data"));
        Directory.CreateDirectory(databases);
        var bucket = Path.Combine(root, "sync", "bucket1");
        Directory.CreateDirectory(Path.Combine(bucket, "gone"));
        File.WriteAllText(Path.Combine(bucket, "a.txt"), "a");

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

        File.WriteAllText(Path.Combine(bucket, "c.txt"), "c");
        Directory.Move(Path.Combine(bucket, "old"), Path.Combine(bucket, "ren"));
        Directory.Delete(Path.Combine(bucket, "gone"));
        // The tree is built again as at the client's next start.
        SqliteConnection.ClearAllPools();
        await SqlFileTreeMethods.MakeFileTreeAsync(new[] { bucket });

        var changes = SqlFileTreeMethods.GetChangeList(SqlFileTreeMethods.LOCALBASE, SqlFileTreeMethods.SYNCEDBASE)
            .OrderBy(x => x.Key).Select(x => $"{x.Value.ChangeType} {Path.GetRelativePath(bucket, x.Value.FullPath)} {(x.Value as RenamedEventArgs)?.OldName}".TrimEnd());
        // The server's record under the old folder name is reported deleted as well.
        Assert.Equal(new[] { "Renamed ren old", "Deleted gone", "Deleted old", "Created c.txt" }, changes);
        Directory.Delete(root, true);
    }
}
