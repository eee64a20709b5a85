namespace GalreTo.Runtime.SharePoint.WebControls
{
    /// <summary>
    /// A grid column linking to the related entities of a collection property; the generated project type names the project.
    /// </summary>
    public abstract class CollectionHyperLinkField : EntityHyperLinkField
    {
    }
}
