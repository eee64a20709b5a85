namespace GalreTo.Runtime.SharePoint.WebControls
{
    /// <summary>
    /// Marks a row provider part that binds its data by itself, so its consumers need not ask it to.
    /// </summary>
    public interface IAutobindable
    {
    }
}
