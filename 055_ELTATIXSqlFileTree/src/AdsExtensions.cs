using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

using ELTATIX.DVVSet;
using ELTATIX.Objects.Enums;

namespace ELTATIX.Extensions;

/// <summary>
/// Markers kept beside a file's or folder's content: NTFS alternate data streams ("path:name") on
/// Windows, extended attributes ("user.eltatix.name") elsewhere. A missing marker reads as an empty string.
/// </summary>
public static class AdsExtensions
{
    private const string AttributePrefix = "user.eltatix.";
    private const int ENODATA = 61;

    public static string ReadInAds(this string path, AdsStreamType streamType)
    {
        if (OperatingSystem.IsWindows())
        {
            var stream = path + ":" + streamType;
            return File.Exists(stream) ? File.ReadAllText(stream) : string.Empty;
        }

        var name = AttributePrefix + streamType;
        var size = getxattr(path, name, null, 0);
        if (size <= 0)
        {
            return string.Empty;
        }

        var value = new byte[size];
        size = getxattr(path, name, value, value.Length);
        return size <= 0 ? string.Empty : Encoding.UTF8.GetString(value, 0, (int)size);
    }

    public static async Task WriteInAdsAsync(this string path, string value, AdsStreamType streamType)
    {
        if (OperatingSystem.IsWindows())
        {
            await File.WriteAllTextAsync(path + ":" + streamType, value ?? string.Empty).ConfigureAwait(false);
            return;
        }

        var bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
        if (setxattr(path, AttributePrefix + streamType, bytes, bytes.Length, 0) != 0)
        {
            throw new IOException($"Can't write marker {streamType} of {path}", new Win32Exception(Marshal.GetLastPInvokeError()));
        }
    }

    public static void Remove(this string path, AdsStreamType streamType)
    {
        if (OperatingSystem.IsWindows())
        {
            File.Delete(path + ":" + streamType);
            return;
        }

        if (removexattr(path, AttributePrefix + streamType) != 0 && Marshal.GetLastPInvokeError() != ENODATA)
        {
            throw new IOException($"Can't remove marker {streamType} of {path}", new Win32Exception(Marshal.GetLastPInvokeError()));
        }
    }

    /// <summary>
    /// Returns the object's id marker, writing a new id first when it has none.
    /// </summary>
    public static async Task<string> CheckGuidAndMakeNewIfNullAsync(this string path)
    {
        var guid = path.ReadInAds(AdsStreamType.FileGuid);
        if (string.IsNullOrEmpty(guid))
        {
            guid = Guid.NewGuid().ToString();
            await path.WriteInAdsAsync(guid, AdsStreamType.FileGuid).ConfigureAwait(false);
        }

        return guid;
    }

    /// <summary>
    /// Writes the id marker (the given id, or a new one when the object has none) and the local
    /// path marker, each only where it differs from what is stored.
    /// </summary>
    public static async Task WriteGuidAndLocalPathMarkersIfNotTheSameAsync(this string path, string guid = null)
    {
        if (guid is null)
        {
            await path.CheckGuidAndMakeNewIfNullAsync().ConfigureAwait(false);
        }
        else if (path.ReadInAds(AdsStreamType.FileGuid) != guid)
        {
            await path.WriteInAdsAsync(guid, AdsStreamType.FileGuid).ConfigureAwait(false);
        }

        if (path.ReadInAds(AdsStreamType.LocalPathMarker) != path)
        {
            await path.WriteInAdsAsync(path, AdsStreamType.LocalPathMarker).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Stores the version and id a file got from the server in its markers.
    /// </summary>
    public static async Task WriteInfoAboutNewFileVersionAsync(this FileInfo file, string version, string guid)
    {
        await file.FullName.WriteInAdsAsync(version, AdsStreamType.FileVersion).ConfigureAwait(false);
        await file.FullName.WriteInAdsAsync(guid, AdsStreamType.FileGuid).ConfigureAwait(false);
    }

    /// <summary>
    /// The version clock a user's write at the given Unix time gives.
    /// </summary>
    public static string IncrementVersion(string userId, string timeStamp)
    {
        var clock = new Clock();
        clock.Entries[userId ?? string.Empty] = long.Parse(timeStamp, CultureInfo.InvariantCulture);
        return clock.ToString();
    }

    /// <summary>
    /// Compares two version clocks: New when the source has everything the target has and more,
    /// Taken for the reverse, Conflict when each has entries the other lacks, Error when either
    /// is missing or unreadable.
    /// </summary>
    public static ComparationItemResults IsNewer(this string sourceVersion, string targetVersion)
    {
        if (string.IsNullOrEmpty(sourceVersion) || string.IsNullOrEmpty(targetVersion))
        {
            return ComparationItemResults.Error;
        }

        Clock source, target;
        try
        {
            source = Clock.StringToClock(sourceVersion);
            target = Clock.StringToClock(targetVersion);
        }
        catch (FormatException)
        {
            return ComparationItemResults.Error;
        }

        var sourceAhead = source.Entries.Any(x => !target.Entries.TryGetValue(x.Key, out var counter) || x.Value > counter);
        var targetAhead = target.Entries.Any(x => !source.Entries.TryGetValue(x.Key, out var counter) || x.Value > counter);
        return sourceAhead
            ? (targetAhead ? ComparationItemResults.Conflict : ComparationItemResults.New)
            : (targetAhead ? ComparationItemResults.Taken : ComparationItemResults.Equal);
    }

    /// <summary>
    /// Seconds since 1970-01-01 UTC.
    /// </summary>
    public static long FromDateTimeToUnixTimeStamp(this DateTime dateTime) =>
        new DateTimeOffset(dateTime.ToUniversalTime()).ToUnixTimeSeconds();

    [DllImport("libc", SetLastError = true)]
    private static extern nint getxattr(string path, string name, byte[] value, nint size);

    [DllImport("libc", SetLastError = true)]
    private static extern int setxattr(string path, string name, byte[] value, nint size, int flags);

    [DllImport("libc", SetLastError = true)]
    private static extern int removexattr(string path, string name);
}
