using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using GalreTo.Runtime.SharePoint.Resources;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.SharePoint.WebControls
{
  /// <summary>
  /// Represents a <see cref="System.Web.UI.WebControls.DropDownList"/>
  /// referencing an instance of an entity.
  /// </summary>
  public abstract class EntityDropDownList : GalreTo.Runtime.Web.UI.WebControls.DropDownList, GalreTo.Runtime.SharePoint.IProjectObject, GalreTo.Runtime.SharePoint.WebControls.IEntityListControl
  {
    /// <summary>
    /// Gets the project.
    /// </summary>
    /// <value>The project.</value>
    public abstract GalreTo.Runtime.SharePoint.GalreToProjectDescriptor Project { get;}

    /// <summary>
    /// Default constructor.
    /// </summary>
    public EntityDropDownList() : base()
    {
      this.DataTextField = "EntityDisplayName";
      this.DataValueField = "EntityKey";

      // Page 0 with a page size of int.MaxValue loads every entity into the list in one page.
      this.MethodPageIndex = 0;
      this.MethodPageSize = int.MaxValue;
    }

    /// <summary>
    /// Sorts entities.
    /// </summary>
    /// <value>The comparer.</value>
    public IComparer Comparer { get; set;}

    /// <summary>
    /// Gets or sets the method parameters values.
    /// </summary>
    /// <value>The arguments.</value>
    public IOrderedDictionary MethodArguments { get; set;}

    /// <summary>
    /// Gets or sets the method property options.
    /// </summary>
    /// <value>The options.</value>
    public PageOptions MethodPageOptions { get; set;}

    /// <summary>
    /// Gets or sets the index of the method page.
    /// </summary>
    /// <value>The index of the method page.</value>
    public int MethodPageIndex { get; set;}

    /// <summary>
    /// Gets or sets the size of the method page.
    /// </summary>
    /// <value>The size of the method page.</value>
    public int MethodPageSize { get;set;}

    /// <summary>
    /// Raises the <see cref="E:System.Web.UI.Control.Init"/> event.
    /// </summary>
    /// <param name="e">An <see cref="T:System.EventArgs"/> object that contains the event data.</param>
    protected override void OnInit(EventArgs e)
    {
      base.OnInit(e);
      // The detach item is inserted once at init; AppendDataBoundItems keeps it when the list is
      // data bound.
      if (AllowDetach)
      {
        AppendDataBoundItems = true;
        // A null value makes ListItem use its text as the value, so the detach item's value is
        // DetachedName.
        ListItem li = new ListItem(DetachedName, null);
        this.Items.Insert(0, li);
      }
    }

    internal static DataSourceView GetData(Control owner, GalreTo.Runtime.SharePoint.GalreToProjectDescriptor project, string entityTypeName, string choiceMethodName, IOrderedDictionary methodArguments, int methodPageIndex, int methodPageSize, PageOptions methodPageOptions, IComparer comparer)
    {
      if (string.IsNullOrEmpty(entityTypeName))
      {
        // An empty type name gives an empty list rather than an error.
        return new EnumerableDataSource(null).View;
      }

      GalreTo.Runtime.SharePoint.GalreToEntityDescriptor entity = project.GetEntity(entityTypeName);

      if (entity == null)
      {
        throw new GalreTo.Runtime.SharePoint.GalreToRuntimeSharePointException(SR.GetString("cannotFindEntity", entityTypeName));
      }

      GalreTo.Runtime.SharePoint.GalreToMethodDescriptor method;

      if (!string.IsNullOrEmpty(choiceMethodName))
      {
        method = entity.GetMethod(choiceMethodName);

        if (method == null)
        {
          throw new GalreTo.Runtime.SharePoint.GalreToRuntimeSharePointException(SR.GetString("cannotFindMethod", choiceMethodName));
        }
      }
      else
      {
        method = entity.LoadAllMethod;

        if (method == null)
        {
          throw new GalreTo.Runtime.SharePoint.GalreToRuntimeSharePointException(SR.GetString("cannotFindMethod", "LoadAll"));
        }
      }

      int totalRowCount;

      // The total row count is returned but not used; the whole set is loaded.
      IGalreToSet csef = CollectionDataSourceView.GetDataSource(owner, entity, method, methodArguments, methodPageIndex, methodPageSize, methodPageOptions, false, out totalRowCount);

      if (comparer == null)
      {
        return new EnumerableDataSource(csef).View;
      }

      // sort
      ArrayList arrayList = new ArrayList();
      foreach( object item in csef)
      {
        arrayList.Add(item);
      }
      arrayList.Sort(comparer);
      return new EnumerableDataSource(arrayList).View;
    }

    protected override DataSourceView GetData()
    {
      return GetData(this, Project, EntityTypeName, ChoiceMethodName, MethodArguments, MethodPageIndex, MethodPageSize, MethodPageOptions, Comparer);
    }

    /// <summary>
    /// Gets the new value chosen by the user.
    /// </summary>
    /// <value>The value.</value>
    public string NewSelectedValue
    {
      get
      {
        return this.SelectedValue;
      }
    }

    /// <summary>
    /// Determines whether the detach item is allowed.
    /// </summary>
    /// <remarks>
    /// If false, the detached entity is not part of the list.
    /// </remarks>
    [DefaultValue(true)]
    public bool AllowDetach
    {
      get
      {
        object o = ViewState["AllowDetach"];
        return o == null ? true : (bool)o;
      }

      set
      {
        ViewState["AllowDetach"] = value;
      }
    }

    /// <summary>
    /// Gets or sets the displayed name when the referenced entity is not linked to another entity.
    /// </summary>
    /// <value>The name of the detached display.</value>
    [DefaultValue("")]
    public string DetachedName
    {
      get
      {
        object o = ViewState["DetachedName"];
        if (o != null)
        {
          return (string)o;
        }
        return null;
      }

      set
      {
        ViewState["DetachedName"] = value;
      }
    }

    /// <summary>
    /// Gets or sets the entity type name.
    /// </summary>
    /// <value>The name of the referenced entity type.</value>
    [DefaultValue("")]
    public string EntityTypeName
    {
      get
      {
        object o = ViewState["EntityTypeName"];
        if (o != null)
        {
          return (string)o;
        }
        return null;
      }

      set
      {
        ViewState["EntityTypeName"] = value;
      }
    }

    [DefaultValue("")]
    public string ChoiceMethodName
    {
      get
      {
        object o = ViewState["ChoiceMethodName"];
        if (o != null)
        {
          return (string)o;
        }
        return null;
      }

      set
      {
        ViewState["ChoiceMethodName"] = value;
      }
    }
  }
}
