namespace GalreTo.Runtime.SharePoint.WebControls
{
    /// <summary>
    /// A link to the related entities of a collection property; the generated project type names the project.
    /// </summary>
    public abstract class CollectionHyperLinkControl : EntityHyperLinkControl
    {
    }
}
