using GalreTo.Model.Design;

namespace GalreTo.Modeler.Package
{
    /// <summary>
    /// Names of the project tree icons. The project node's image list is the model's
    /// <see cref="ImageLibrary"/>, so every name is an <see cref="ImageLibraryIndex"/> value.
    /// </summary>
    public enum CfxImageName
    {
        ModelFolder = ImageLibraryIndex.CodeFluentFolder,
        OpenModelFolder = ImageLibraryIndex.OpenCodeFluentFolder,
        ReferenceFolder = ImageLibraryIndex.ReferenceFolder,
        OpenReferenceFolder = ImageLibraryIndex.OpenCodeFluentFolder,
        ResourceFolder = ImageLibraryIndex.CodeFluentResource,
        ResourceFolderOpen = ImageLibraryIndex.OpenCodeFluentFolder,
        ClosedFolder = ImageLibraryIndex.Folder,
        OpenFolder = ImageLibraryIndex.OpenFolder,
        MissingDocument = ImageLibraryIndex.MissingFile,
        CodeFluentProject = ImageLibraryIndex.CodeFluentProject,
        GeneratedLibrary = ImageLibraryIndex.CodeFluentDefaultPart,
        Dependency = ImageLibraryIndex.Reference,
        Model = ImageLibraryIndex.CodeFluentPart,
        XmlFile = ImageLibraryIndex.CodeFluentProjectPart,
    }
}
