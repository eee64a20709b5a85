using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography;

using ELTATIX.Extensions;
using ELTATIX.Objects.Enums;

namespace ELTATIX.SqlFileTree;

/// <summary>
/// A record of the file tree databases: one file or folder of a bucket, found by its name
/// (orig_name) and the hex prefix of its parent folder.
/// </summary>
public class Item
{
    private static readonly ConcurrentDictionary<string, bool> s_fileWatcherLockers = new(StringComparer.OrdinalIgnoreCase);

    public Item()
    {
    }

    /// <summary>
    /// Copy of another record, all fields but the id.
    /// </summary>
    public Item(Item source)
    {
        prefix = source.prefix;
        key = source.key;
        orig_name = source.orig_name;
        is_dir = source.is_dir;
        is_locked = source.is_locked;
        bytes = source.bytes;
        guid = source.guid;
        version = source.version;
        last_modified_utc = source.last_modified_utc;
        author_id = source.author_id;
        author_name = source.author_name;
        author_tel = source.author_tel;
        lock_user_id = source.lock_user_id;
        lock_user_name = source.lock_user_name;
        lock_user_tel = source.lock_user_tel;
        lock_modified_utc = source.lock_modified_utc;
        md5 = source.md5;
    }

    /// <summary>
    /// Record of the folder at the path, under the given parent prefix; its id is the folder's id
    /// marker when it has one.
    /// </summary>
    public Item(string fullPath, string hexPrefix)
    {
        orig_name = Path.GetFileName(fullPath);
        prefix = hexPrefix;
        key = orig_name.ToHexString().ToLowerInvariant();
        is_dir = true;
        var guidMarker = fullPath.ReadInAds(AdsStreamType.FileGuid);
        guid = string.IsNullOrEmpty(guidMarker) ? null : guidMarker;
        if (Directory.Exists(fullPath))
        {
            last_modified_utc = Directory.GetLastWriteTimeUtc(fullPath).FromDateTimeToUnixTimeStamp();
        }
    }

    public static ItemComparer ItemComparer { get; } = new();

    [Key]
    public int id { get; set; }

    public string prefix { get; set; }

    public string key { get; set; }

    public string orig_name { get; set; }

    public bool is_dir { get; set; }

    public bool is_locked { get; set; }

    public long bytes { get; set; }

    public string guid { get; set; }

    public string version { get; set; }

    public long? last_modified_utc { get; set; }

    public string author_id { get; set; }

    public string author_name { get; set; }

    public string author_tel { get; set; }

    public string lock_user_id { get; set; }

    public string lock_user_name { get; set; }

    public string lock_user_tel { get; set; }

    public long? lock_modified_utc { get; set; }

    public string md5 { get; set; }

    /// <summary>
    /// Records are equal when the fields <see cref="ItemComparer"/> compares are equal.
    /// </summary>
    public override bool Equals(object obj) => ItemComparer.Equals(this, obj as Item);

    public override int GetHashCode() => ItemComparer.GetHashCode(this);

    /// <summary>
    /// Record of a local file written by the user: its id marker (a new one when it has none), its
    /// version marker or else a new version from the user and the file's write time, its size and MD5.
    /// </summary>
    public static async Task<Item> CreateItemAsync(FileInfo file, string userID)
    {
        ArgumentNullException.ThrowIfNull(file);

        var lastWrite = file.LastWriteTimeUtc.FromDateTimeToUnixTimeStamp();
        var version = file.FullName.ReadInAds(AdsStreamType.FileVersion);
        if (string.IsNullOrEmpty(version))
        {
            version = AdsExtensions.IncrementVersion(userID, lastWrite.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        string md5;
        using (var stream = file.OpenRead())
        {
            md5 = Convert.ToHexString(await MD5.HashDataAsync(stream).ConfigureAwait(false)).ToLowerInvariant();
        }

        return new Item
        {
            prefix = new ValuesForConnection(file.FullName).HexPrefix,
            orig_name = file.Name,
            key = file.Name.ToHexString().ToLowerInvariant(),
            is_dir = false,
            bytes = file.Length,
            guid = await file.FullName.CheckGuidAndMakeNewIfNullAsync().ConfigureAwait(false),
            version = version,
            last_modified_utc = lastWrite,
            author_id = userID,
            md5 = md5
        };
    }

    /// <summary>
    /// Marks a path the client itself is about to change, so the file watcher leaves its events
    /// alone; withSubItems covers everything below a folder too.
    /// </summary>
    public static void SetFileWatcherLocker(string path, bool withSubItems = false) => s_fileWatcherLockers[path] = withSubItems;

    public static void ReleaseFileWatcherLocker(string path) => s_fileWatcherLockers.TryRemove(path, out _);
}
