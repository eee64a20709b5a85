namespace ELTATIX.Objects.Enums;

/// <summary>
/// Result of comparing two records of one object, or the versions they carry.
/// </summary>
public enum ComparationItemResults
{
    /// <summary>Both sides hold the same version.</summary>
    Equal,

    /// <summary>The first side is newer, or the second side has no record.</summary>
    New,

    /// <summary>The records differ.</summary>
    Changed,

    /// <summary>Each side has changes the other lacks.</summary>
    Conflict,

    /// <summary>The second side is newer: its version has already taken in the first one.</summary>
    Taken,

    /// <summary>The records or versions could not be compared.</summary>
    Error
}
