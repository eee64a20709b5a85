namespace ELTATIX.Objects.Enums;

/// <summary>
/// The markers the client keeps in a file's or folder's alternate data streams; the name of a
/// value is the name of its stream.
/// </summary>
public enum AdsStreamType
{
    /// <summary>The object's id on the storage server.</summary>
    FileGuid,

    /// <summary>The version clock of the file's last synced content.</summary>
    FileVersion,

    /// <summary>The full local path the object had when the marker was written.</summary>
    LocalPathMarker,

    /// <summary>The version of a synced database file.</summary>
    SyncedBaseVersion
}
