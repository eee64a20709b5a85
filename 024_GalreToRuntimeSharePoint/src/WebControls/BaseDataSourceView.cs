using GalreTo.Runtime.SharePoint;

namespace GalreTo.Runtime.SharePoint.WebControls
{
  /// <summary>
  /// Represents a common <see cref="System.Web.UI.DataSourceView"/> used by <see cref="GalreTo.Runtime.SharePoint.WebControls.EntityDataSourceControl"/> implementations, such as the <see cref="GalreTo.Runtime.SharePoint.WebControls.CollectionDataSourceView"/> class.
  /// </summary>
  public abstract class BaseDataSourceView : System.Web.UI.DataSourceView
  {
    private EntityDataSourceControl _owner;

    /// <summary>
    /// The owner is kept typed as EntityDataSourceControl so derived views reach its entity
    /// settings without casting.
    /// </summary>
    internal BaseDataSourceView(EntityDataSourceControl owner, string viewName) : base(owner, viewName)
    {
      _owner = owner;
    }

    /// <summary>
    /// Gets the owner.
    /// </summary>
    /// <value>The owner.</value>
    public EntityDataSourceControl Owner
    {
      get { return _owner;}
    }

    /// <summary>
    /// Gets a value indicating whether the data source supports the delete operation.
    /// </summary>
    public override bool CanDelete
    {
      get { return true; }
    }

    /// <summary>
    /// Gets a value indicating whether the data source supports the insert operation.
    /// </summary>
    public override bool CanInsert
    {
      get { return true; }
    }

    /// <summary>
    /// Gets a value indicating whether the data source supports server-side paging.
    /// </summary>
    public override bool CanPage
    {
      get { return true; }
    }

    /// <summary>
    /// Gets a value indicating whether the data source can retrieve the total row count of the data in the view.
    /// </summary>
    public override bool CanRetrieveTotalRowCount
    {
      get { return true; }
    }

    /// <summary>
    /// Gets a value indicating whether the data source supports sorting.
    /// </summary>
    public override bool CanSort
    {
      get { return true; }
    }

    /// <summary>
    /// Gets a value indicating whether the data source supports the update operation.
    /// </summary>
    public override bool CanUpdate
    {
      get { return true; }
    }
  }
}
