/*
 * Builds an entity chooser dialog from two project parts: a method form (EntityMethodPart) stacked
 * above an entity grid (EntityGridPart) that uses the form as its RowProvider. Settings come from
 * ViewState when present, otherwise from query-string parameters of the current SharePoint URI,
 * which are read once and cached in the matching field. CreateControlHierarchy checks the entity
 * and picks a layout. DataBind then fills the key dictionary and binds the grid directly when the
 * form has no method. The OK button script is wired once the grid's columns exist.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using GalreTo.Runtime.SharePoint.Resources;
using GalreTo.Runtime.SharePoint.Utilities;
using GalreTo.Runtime.Utilities;
using Microsoft.SharePoint.WebControls;

namespace GalreTo.Runtime.SharePoint.WebControls
{
  public abstract class EntityChoiceControl : EntityDialogControl, IProjectObject
  {
    private EntityGridPart _gridPart;
    private IOrderedDictionary _values;
    private GalreToMethodDescriptor _method;
    private EntityMethodPart _methodPart;
    private DialogMaster _master;
    private string _entityTypeName;
    private string _methodName;
    private string _viewName;
    private string _formName;
    private bool? _readOnly;
    private string _entityTypeParameterName;
    private string _methodNameParameterName;

    public abstract GalreToProjectDescriptor Project
    {
      get;
    }

    /// <summary>
    /// Default constructor.
    /// </summary>
    public EntityChoiceControl() : base()
    {
      // Project is abstract and is read here inside the base constructor, so a derived class must
      // return a working descriptor before its own constructor body has run.
      _methodPart = Project.CreateProjectObject<EntityMethodPart>();
      _methodPart.OkButtonPosition = FormButtonPosition.Left;
      _methodPart.HasDirectConsumer = true;
      
      _gridPart = Project.CreateProjectObject<EntityGridPart>();

      // The handler uses _master, which OnInitDialog stores, so dialog initialization has to
      // happen before the grid adds its columns.
      _gridPart.ColumnsAdded += new System.EventHandler(OnGridPartColumnsAdded);
      _gridPart.DontShowDelete = true;
      _gridPart.ShowToolbar = false;
      _gridPart.RowProvider = _methodPart;

      // The first read of ReadOnly may pull the "ro" query parameter, and it already sets the row
      // CSS class through SetReadOnly.
      if (!ReadOnly)
      {
        _gridPart.SelectRowStyleCssClass = "cf-gridselect";
      }
    }

    [DefaultValue(FormButtonPosition.Left)]
    public FormButtonPosition SearchButtonPosition
    {
      get
      {
        object o = ViewState["SearchButtonPosition"];
        if (o != null)
        {
          return (FormButtonPosition)o;
        }
        return FormButtonPosition.Left;
      }
      set
      {
        ViewState["SearchButtonPosition"] = value;
        // Only the setter pushes the position to the method part; the getter reads ViewState
        // alone.
        _methodPart.OkButtonPosition = value;
      }
    }

    private void SetReadOnly(bool value)
    {
      // Writing ViewState here also makes later reads of ReadOnly skip the query string.
      ViewState["ReadOnly"] = value;

      if (value)
      {
        _gridPart.SelectRowStyleCssClass = string.Empty;
      }
      else
      {
        _gridPart.SelectRowStyleCssClass = "cf-gridselect";
      }
    }

    [DefaultValue(false)]
    public bool ReadOnly
    {
      get
      {
        object o = ViewState["ReadOnly"];
        if (o != null)
        {
          return (bool)o;
        }
        // Resolved once from "ro" (false when absent) and saved to ViewState by SetReadOnly, so a
        // postback keeps the first request's value.
        if (!_readOnly.HasValue)
        {
          _readOnly = SharePointUtilities.CurrentUri.Parameters.GetValue<bool>("ro", false);
          SetReadOnly(_readOnly.Value);
        }
        return _readOnly.Value;
      }
      set
      {
        SetReadOnly(value);
      }
    }

    private void SetEntityTypeName(string value)
    {
      value = ConvertUtilities.Nullify(value, true);
      ViewState["EntityTypeName"] = value;
      // The grid resolves its Entity from this type name, so it must be set before Entity is
      // consulted for the defaults below.
      _gridPart.EntityClrFullTypeName = value;

      // MethodName falls back to the URI, so the entity's LoadAll method becomes the default only
      // when no method was set or passed in the query string.
      if (string.IsNullOrEmpty(MethodName) && _gridPart.Entity != null && _gridPart.Entity.LoadAllMethod != null)
      {
        MethodName = _gridPart.Entity.LoadAllMethod.Key;
      }
      
      // The view name defaults to the entity's default view, only when the entity has one.
      if (string.IsNullOrEmpty(ViewName) && _gridPart.Entity != null && _gridPart.Entity.DefaultView != null)
      {
        ViewName = _gridPart.Entity.DefaultView.Key;
      }

      _methodPart.EntityClrFullTypeName = value;
    }

    [DefaultValue("et")]
    public string EntityTypeParameterName
    {
      get
      {
        object o = ViewState["EntityTypeParameterName"];
        if (o != null)
        {
          return (string)o;
        }
        if (_entityTypeParameterName == null)
        {
          _entityTypeParameterName = SharePointUtilities.CurrentUri.Parameters.GetValue<string>("etp", "et");

          ViewState["EntityTypeParameterName"] = _entityTypeParameterName;
        }
        return _entityTypeParameterName;
      }
      set
      {
        ViewState["EntityTypeParameterName"] = value;
      }
    }

    [DefaultValue("")]
    public string EntityTypeName
    {
      get
      {
        object o = ViewState["EntityTypeName"];
        if (o != null)
        {
          // Every read that finds a stored value re-applies it, so after ViewState is restored on
          // a postback the first read hands the type to the grid and method parts again.
          SetEntityTypeName((string)o);
          return (string)o;
        }
        if (_entityTypeName == null)
        {
          // The parameter name is indirect: with ?etp=type&type=Customer the type name is
          // "Customer"; with no etp it is read from "et".
          _entityTypeName = SharePointUtilities.CurrentUri.Parameters.GetValue<string>(EntityTypeParameterName, null);
          SetEntityTypeName(_entityTypeName);
        }
        return _entityTypeName;
      }
      set
      {
        SetEntityTypeName(value);
      }
    }

    [DefaultValue("mn")]
    public string MethodNameParameterName
    {
      get
      {
        object o = ViewState["MethodNameParameterName"];
        if (o != null)
        {
          return (string)o;
        }
        if (_methodNameParameterName == null)
        {
          _methodNameParameterName = SharePointUtilities.CurrentUri.Parameters.GetValue<string>("mnp", "mn");

          ViewState["MethodNameParameterName"] = _methodNameParameterName;
        }
        return _methodNameParameterName;
      }
      set
      {
        ViewState["MethodNameParameterName"] = value;
      }
    }

    [DefaultValue("")]
    public string MethodName
    {
      get
      {
        object o = ViewState["MethodName"];
        if (o != null)
        {
          return (string)o;
        }
        if (_methodName == null)
        {
          // As with the type name, ?mnp=m&m=Find yields "Find"; by default the "mn" parameter is
          // read, and the grid gets the same value.
          _methodName = SharePointUtilities.CurrentUri.Parameters.GetValue<string>(MethodNameParameterName, null);
          ViewState["MethodName"] = _methodName;
          _gridPart.MethodName = _methodName;
        }
        return _methodName;
      }
      set
      {
        value = ConvertUtilities.Nullify(value, true);
        ViewState["MethodName"] = value;
        _gridPart.MethodName = value;
      }
    }

    [DefaultValue("")]
    public string FormName
    {
      get
      {
        object o = ViewState["FormName"];
        if (o != null)
        {
          return (string)o;
        }
        if (_formName == null)
        {
          // Read from "fn"; it reaches the method part only in CreateControlHierarchy.
          _formName = SharePointUtilities.CurrentUri.Parameters.GetValue<string>("fn", null);

          ViewState["FormName"] = _formName;
        }
        return _formName;
      }
      set
      {
        ViewState["FormName"] = ConvertUtilities.Nullify(value, true);
      }
    }

    [DefaultValue("")]
    public string ViewName
    {
      get
      {
        object o = ViewState["ViewName"];
        if (o != null)
        {
          return (string)o;
        }
        if (_viewName == null)
        {
          // Read from "vn" and passed to the grid as well.
          _viewName = SharePointUtilities.CurrentUri.Parameters.GetValue<string>("vn", null);
          ViewState["ViewName"] = _viewName;
          _gridPart.ViewName = _viewName;
        }
        return _viewName;
      }
      set
      {
        value = ConvertUtilities.Nullify(value, true);
        ViewState["ViewName"] = value;
        _gridPart.ViewName = value;
      }
    }
    
    protected override void OnInitDialog(DialogMaster master)
    {
      // Kept for OnGridPartColumnsAdded, which writes the OK button's client script.
      _master = master;

      if (ReadOnly)
      {
        master.OkButton.Visible = false;
      }
    }

    protected override bool OnChangeTitle(string title, out string newTitle)
    {
      if (_gridPart.Entity != null)
      {
        // Always returns true; the title becomes the entity's plural display name, or the raw type
        // name when no entity was resolved.
        newTitle = _gridPart.Entity.PluralDisplayName;
      }
      else
      {
        newTitle = _gridPart.EntityClrFullTypeName;
      }
      return true;
    }

    private void OnGridPartColumnsAdded(object sender, System.EventArgs e)
    {
      if (ReadOnly)
      {
        return;
      }

      // With a grid part ClientID of "g1" the id is "g1x". The grid element gets that id so the
      // closeEntityChoice call on OK can find it, and returning its result lets a false value
      // cancel the button's default action.
      string filterId = _gridPart.ClientID + "x";

      _master.OkButton.OnClientClick = "return closeEntityChoice('" + filterId + "');";

      _gridPart.Grid.Attributes["id"] = filterId;
    }

    private IOrderedDictionary Values
    {
      get
      {
        // Parsed lazily from the request context through the entity, so it needs a resolved
        // entity; DataBind reaches it only after EnsureChildControls has run the entity checks.
        if (_values == null && _gridPart != null)
        {
          _values = _gridPart.Entity.ParseEntityKeyFromContext(true);
        }
        return _values;
      }
    }

    private GalreToMethodDescriptor Method
    {
      get
      {
        // Looked up only when a method name exists; CreateControlHierarchy assigns LoadAll
        // directly when this stays null.
        if (_method == null && !string.IsNullOrEmpty(MethodName))
        {
          _method = _gridPart.Entity.GetMethod(MethodName);
        }
        return _method;
      }
    }

    protected override void OnPreRender(System.EventArgs e)
    {
      // Binding here fills the parts before rendering even if the page never calls DataBind.
      DataBind();

      base.OnPreRender(e);
    }

    protected override void CreateControlHierarchy(bool useDataSource)
    {
      base.CreateControlHierarchy(useDataSource);

      // Type name and entity are checked first because every later step dereferences
      // _gridPart.Entity.
      if (string.IsNullOrEmpty(EntityTypeName))
      {
        throw new GalreToRuntimeSharePointException(SR.GetString("attributeNotSet", "EntityTypeName", GetType().Name));
      }

      if (_gridPart.Entity == null)
      {
        throw new GalreToRuntimeSharePointException(SR.GetString("cannotFindEntity", _gridPart.EntityClrFullTypeName));
      }

      if (Method != null)
      {
        // If the method's last parameter is an entity type, the posted "ek" value is stored under
        // that parameter's name; for example, Find(string name, Customer owner) gets
        // Values["owner"] = Request["ek"].
        if (Method.MethodInfoParameters.Length > 0 && (typeof(IGalreToEntity)).IsAssignableFrom(Method.MethodInfoParameters[Method.MethodInfoParameters.Length - 1].ParameterType))
        {
          Values[Method.MethodInfoParameters[Method.MethodInfoParameters.Length - 1].Name] = HttpContext.Current.Request["ek"];
        }

        // Methods flagged NoParameters, and read-only mode, show only the grid; otherwise a
        // full-width two-row table puts the method form, padded 10px, above the grid.
        if ((Method.Options & MethodOptions.NoParameters) == MethodOptions.NoParameters || ReadOnly)
        {
          this.Controls.Add(_gridPart);
        }
        else
        {
          _methodPart.Method = Method;
          _methodPart.FormName = FormName;

          var table = new Table();
          table.CellPadding = 0;
          table.CellSpacing = 0;
          table.Width = Unit.Percentage(100);

          var row = new TableRow();
          table.Rows.Add(row);
          var cell = new TableCell();
          cell.Style["padding-left"] = "10px";
          row.Cells.Add(cell);

          cell.Controls.Add(_methodPart);

          row = new TableRow();
          table.Rows.Add(row);
          cell = new TableCell();
          row.Cells.Add(cell);
          cell.Controls.Add(_gridPart);

          Controls.Add(table);
        }
      }

      // Reached only when no method name resolved to a method; LoadAll is stored in _method so
      // Method and DataBind use it.
      if (Method == null)
      {
        _method = _gridPart.Entity.LoadAllMethod;

        this.Controls.Add(_gridPart);
      }
    }

    public override void DataBind()
    {
      base.DataBind();

      // Runs CreateControlHierarchy if needed, which validates the entity and sets _method and
      // _methodPart.Method before they are read below.
      EnsureChildControls();

      Values["_methodObject"] = Method;
      Values["_entity"] = _gridPart.Entity.EntityType.FullName;
      // The grid is bound from the key dictionary only in the grid-only layouts, where the method
      // form got no method; in the form layout the grid keeps the method part as its RowProvider.
      if (_methodPart.Method == null)
      {
        _gridPart.DataBindFromKeys(Values);
      }
    }
  }
}
