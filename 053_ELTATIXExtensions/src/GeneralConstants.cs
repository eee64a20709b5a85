namespace ELTATIX.Objects.Constants;

/// <summary>
/// Values shared by the ELTATIX client libraries.
/// </summary>
public static class GeneralConstants
{
    /// <summary>
    /// Name of the client's working folder under the user's local application data folder, which
    /// holds the file tree databases.
    /// </summary>
    public const string WORK_DIRECTORY = "ELTATIX";

    /// <summary>
    /// Extensions of the files treated as videos, with their leading dot as Path.GetExtension
    /// returns them.
    /// </summary>
    public static readonly string[] VideoExtensions =
    {
        ".mp4", ".m4v", ".mov", ".avi", ".wmv", ".mkv", ".webm", ".flv", ".mpg", ".mpeg", ".3gp"
    };
}
