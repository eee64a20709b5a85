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
        Directory.Delete(root, true);
    }
}
