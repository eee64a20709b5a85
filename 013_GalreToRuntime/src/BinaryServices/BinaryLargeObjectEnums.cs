using System;

namespace GalreTo.Runtime.BinaryServices
{
    /// <summary>
    /// Defines the meta datas stored with a binary large object.
    /// </summary>
    [Flags]
    public enum BinaryLargeObjectMetaDatas
    {
        /// <summary>No meta data.</summary>
        None = 0x0,
        /// <summary>The content type.</summary>
        ContentType = 0x1,
        /// <summary>The file name.</summary>
        FileName = 0x2,
        /// <summary>The length.</summary>
        Length = 0x4,
        /// <summary>The creation time (UTC).</summary>
        CreationTimeUtc = 0x8,
        /// <summary>The last write time (UTC).</summary>
        LastWriteTimeUtc = 0x10,
        /// <summary>The last access time (UTC).</summary>
        LastAccessTimeUtc = 0x20,
        /// <summary>The file attributes.</summary>
        Attributes = 0x40,
        /// <summary>The original file name.</summary>
        OriginalFileName = 0x80,
        /// <summary>The attachment flag.</summary>
        Attachment = 0x100,
        /// <summary>The size.</summary>
        Size = Length,
        /// <summary>The default meta datas.</summary>
        Default = ContentType | FileName | Length | CreationTimeUtc | LastWriteTimeUtc | LastAccessTimeUtc | Attributes,
        /// <summary>All meta datas.</summary>
        All = Default | OriginalFileName | Attachment,
    }

    /// <summary>
    /// Defines the events raised by a binary large object.
    /// </summary>
    public enum BinaryLargeObjectActionEventType
    {
        /// <summary>Undefined.</summary>
        Undefined,
        BeforeLoad,
        AfterLoad,
        Loading,
        Loaded,
        LoadingMetadata,
        LoadedMetadata,
        LoadingAsRtf,
        LoadedAsRtf,
        LoadingToFile,
        LoadedToFile,
        BeforeLoadCache,
        AfterLoadCache,
        LoadingCache,
        LoadedCache,
        BeforeSave,
        AfterSave,
        Saving,
        Saved,
        SavingMetadata,
        SavedMetadata,
        SavingHttpPostedFile,
        SavedHttpPostedFile,
        SavingBinaryLargeObjectMessage,
        SavedBinaryLargeObjectMessage,
        Deleting,
        Deleted,
        DeletingCache,
        DeletedCache,
        DeletingHttpPostedFile,
        DeletedHttpPostedFile,
    }

    /// <summary>
    /// Defines the types of binary large object messages.
    /// </summary>
    public enum BinaryLargeObjectMessageType
    {
        /// <summary>Loads the meta data.</summary>
        LoadMetaData,
        /// <summary>Loads without a session.</summary>
        SessionLessLoad,
        /// <summary>Saves without a session.</summary>
        SessionLessSave,
        /// <summary>Deletes without a session.</summary>
        SessionLessDelete,
    }

    /// <summary>
    /// Defines options used when a binary large object is saved.
    /// </summary>
    [Flags]
    public enum BinaryLargeObjectSaveOptions
    {
        None = 0x0,
        SaveEntity = 0x1,
        SaveEntityBefore = 0x2,
        SaveCache = 0x4,
        UpdateCache = 0x8,
    }
}

namespace GalreTo.Runtime.Web.UI.WebControls
{
    /// <summary>
    /// Defines the types of URL the binary large object HTTP handler serves.
    /// </summary>
    public enum BinaryLargeObjectUrlType
    {
        Raw,
        Content,
        Image,
        Thumbnail,
        File,
        FileSmallImage,
        FileExtension,
        FileExtensionSmall,
        Inline,
        InlineSmallImage,
        Download,
        IconRaw,
        IconContent,
        Captcha,
        Session,
    }
}
