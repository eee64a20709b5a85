namespace GalreTo.Runtime.SharePoint
{
    /// <summary>
    /// How a property or parameter is shown and edited.
    /// </summary>
    public enum UIType
    {
        Text,
        Memo,
        Html,
        Password,
        Label,
        HyperLink,
        Url,
        Bool,
        Enum,
        List,
        DropDownList,
        Object,
        Date,
        Time,
        DateTime,
        TimeSpan,
        Binary,
        Blob,
        Image,
        Video,
        File,
        FileLink,
        XmlDocument,
    }
}
