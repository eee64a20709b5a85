namespace GalreTo.Runtime.SharePoint
{
    /// <summary>
    /// An object that belongs to a project descriptor.
    /// </summary>
    public interface IProjectObject
    {
        GalreToProjectDescriptor Project { get; }
    }
}
