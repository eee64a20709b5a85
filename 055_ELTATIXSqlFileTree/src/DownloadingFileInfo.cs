namespace ELTATIX.Objects.Classes;

/// <summary>
/// A file being downloaded from the storage server to a local path.
/// </summary>
public class DownloadingFileInfo
{
    public string LocalFilePath { get; set; }

    public string FileHexPrefix { get; set; }

    public string ObjectKey { get; set; }

    public string ObjectGuid { get; set; }

    public string Version { get; set; }

    public long ByteCount { get; set; }

    public DateTime LastModifiedDateTimeUtc { get; set; }
}
