using System;

namespace GalreTo.Runtime.Model
{
    /// <summary>Defines the kinds of methods an entity descriptor looks for.</summary>
    [Flags]
    public enum MethodDescriptorOptions
    {
        None = 0x0,
        IsStatic = 0x1,
        IsOnCollection = 0x2,
        IsPaged = 0x4,
        IsFactory = 0x8,
        ReturnsSet = 0x10,
        Save = 0x20,
        Paged = IsPaged,
        PageLoad = IsStatic | IsOnCollection | IsPaged | ReturnsSet,
        All = IsStatic | IsOnCollection | IsPaged | IsFactory | ReturnsSet | Save,
    }

    /// <summary>Defines how a method is called.</summary>
    [Flags]
    public enum MethodCallOptions
    {
        None = 0x0,
        ForceParameterConversion = 0x1,
        IndexIsRowIndex = 0x2,
    }

    /// <summary>Defines the kinds of project invocations.</summary>
    public enum ProjectInvokeType
    {
        None,
        ModelDefinition,
        EnumerationDefinition,
        MethodCall,
        EntitySaveCall,
        EntityDeleteCall,
    }

    /// <summary>Defines how the result of a project invocation is written.</summary>
    [Flags]
    public enum ProjectInvokeResultOptions
    {
        None = 0x0,
        JsonFormat = 0x1,
        XmlFormat = 0x2,
        JqGridFormat = 0x4,
        EnsureEntityKey = 0x8,
        EnsureEntityDisplayName = 0x10,
        EnsureRowVersion = 0x20,
        EnsureRelatedEntitiesKeys = 0x40,
        PropertiesDefineView = 0x80,
        ViewUsesFormat = 0x100,
        ViewContinueOnEvaluateException = 0x200,
        WrapExceptionsAsJson = 0x400,
        WriteExceptionsToLog = 0x800,
        TraceExceptions = 0x1000,
    }

    /// <summary>Defines the options of a related entity descriptor.</summary>
    [Flags]
    public enum RelatedEntityOptions
    {
        None = 0x0,
    }

    /// <summary>Defines the options of a view descriptor.</summary>
    [Flags]
    public enum ViewDescriptorOptions
    {
        None = 0x0,
        Dynamic = 0x1,
    }

    /// <summary>Defines the options of a view projection.</summary>
    [Flags]
    public enum ViewProjectionOptions
    {
        None = 0x0,
        UsesFormat = 0x1,
        ContinueOnEvaluateException = 0x2,
    }

    /// <summary>Defines the options of a view property descriptor.</summary>
    [Flags]
    public enum ViewPropertyDescriptorOptions
    {
        None = 0x0,
        Key = 0x1,
        IsRowId = 0x2,
        IsPassword = 0x4,
        IsEntity = 0x8,
        IsDynamic = 0x10,
        Entity = 0x20,
        Set = 0x40,
        BinaryLargeObject = 0x80,
        BinaryLinks = 0x100,
    }
}

namespace GalreTo.Runtime.BinaryServices
{
    /// <summary>
    /// Represents a file posted in a multipart request.
    /// </summary>
    public class PostedFile
    {
        /// <summary>Gets or sets the file name.</summary>
        public string FileName { get; set; }

        /// <summary>Gets or sets the content type.</summary>
        public string ContentType { get; set; }

        /// <summary>Gets or sets the input stream.</summary>
        public System.IO.Stream InputStream { get; set; }

        /// <summary>
        /// Gets a posted file from any object that has a readable "InputStream" stream property and "FileName" and "ContentType" text properties
        /// (such as an ASP.NET MVC posted file); null for other objects.
        /// </summary>
        public static PostedFile GetPostedFile(object input)
        {
            if (input == null)
                return null;

            System.Type type = input.GetType();
            System.Reflection.PropertyInfo stream = type.GetProperty("InputStream");
            System.Reflection.PropertyInfo fileName = type.GetProperty("FileName");
            System.Reflection.PropertyInfo contentType = type.GetProperty("ContentType");
            if (stream == null || fileName == null || !typeof(System.IO.Stream).IsAssignableFrom(stream.PropertyType) || fileName.PropertyType != typeof(string))
                return null;

            PostedFile file = new PostedFile();
            file.InputStream = (System.IO.Stream)stream.GetValue(input, null);
            file.FileName = (string)fileName.GetValue(input, null);
            if (contentType != null && contentType.PropertyType == typeof(string))
            {
                file.ContentType = (string)contentType.GetValue(input, null);
            }
            return file;
        }
    }
}
