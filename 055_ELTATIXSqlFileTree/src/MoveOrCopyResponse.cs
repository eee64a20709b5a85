namespace ELTATIX.Objects.Classes.OutputContracts;

/// <summary>
/// The server's answer to a move or copy of an object.
/// </summary>
public class MoveOrCopyResponse
{
    public bool IsSuccess { get; set; }

    public string ObjectGuid { get; set; }

    public string NewKey { get; set; }
}
