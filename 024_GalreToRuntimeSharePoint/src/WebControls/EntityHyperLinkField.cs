/*
 * A grid column that puts one EntityHyperLinkControl from the project into each data cell and
 * copies its own link settings onto it. On the cell's DataBinding it fills the link's Text and
 * EntityKey from the row's data item. DataTextField both formats the text and names the property
 * whose EntityKey becomes the link key.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using GalreTo.Runtime.SharePoint.Resources;
using GalreTo.Runtime.UI;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.SharePoint.WebControls
{
  public abstract class EntityHyperLinkField : DataControlField, IProjectObject
  {
    public abstract GalreToProjectDescriptor Project
    {
      get;
    }

    /// <summary>
    /// These are plain auto-properties, not kept in ViewState like DataTextField, EntityTypeName
    /// and DataTextFormatString; CopyProperties copies all of them to a clone.
    /// </summary>
    public bool ShowModalPopup
    {
      get;
      set;
    }

    public string ShowModalPopupArguments
    {
      get;
      set;
    }

    public bool RefreshOnPopupClose
    {
      get;
      set;
    }

    public bool Detachable
    {
      get;
      set;
    }

    public string PagePostfix
    {
      get;
      set;
    }

    public RendererType RendererType
    {
      get;
      set;
    }

    public string ChoiceMethodName
    {
      get;
      set;
    }

    public string ChoiceViewName
    {
      get;
      set;
    }

    public string DetachedName
    {
      get;
      set;
    }

    protected override void CopyProperties(DataControlField newField)
    {
      // The cast throws InvalidCastException if newField is not an EntityHyperLinkField.
      EntityHyperLinkField field = (EntityHyperLinkField) newField;
      field.ShowModalPopup = ShowModalPopup;
      field.ShowModalPopupArguments = ShowModalPopupArguments;
      field.RefreshOnPopupClose = RefreshOnPopupClose;
      field.PagePostfix = PagePostfix;
      field.EntityTypeName = EntityTypeName;
      field.RendererType = RendererType;
      field.ChoiceMethodName = ChoiceMethodName;
      field.ChoiceViewName = ChoiceViewName;
      field.Detachable = Detachable;
      field.DetachedName = DetachedName;
      field.DataTextField = DataTextField;
      field.DataTextFormatString = DataTextFormatString;
      base.CopyProperties(newField);
    }

    public override void InitializeCell(DataControlFieldCell cell, DataControlCellType cellType, DataControlRowState rowState, int rowIndex)
    {
      // With no DataTextField the method returns before base.InitializeCell, so this field
      // initializes no cell of any type.
      if (string.IsNullOrEmpty(DataTextField))
      {
        return;
      }

      if (cellType == DataControlCellType.DataCell)
      {
        System.Web.UI.Control uc;

        EntityHyperLinkControl liu = Project.CreateProjectObject<EntityHyperLinkControl>();
        // Checked after the control is created but before anything is added to the cell; a missing
        // type name throws for every data cell.
        if (string.IsNullOrEmpty(EntityTypeName))
        {
          throw new GalreToRuntimeSharePointException(SR.GetString("attributeNotSet", "EntityTypeName", GetType().Name));
        }

        liu.EntityTypeName = EntityTypeName;
        liu.ShowModalPopup = ShowModalPopup;
        liu.ShowModalPopupArguments = ShowModalPopupArguments;
        liu.RefreshOnPopupClose = RefreshOnPopupClose;
        liu.PagePostfix = PagePostfix;
        liu.ChoiceMethodName = ChoiceMethodName;
        liu.ChoiceViewName = ChoiceViewName;
        liu.RendererType = RendererType;
        liu.Detachable = Detachable;
        liu.DetachedName = DetachedName;

        uc = liu;

        // The link is the first control in the cell, which OnDataBindField relies on when it reads
        // Controls[0].
        cell.Controls.Add(uc);

        cell.DataBinding += new EventHandler(OnDataBindField);
      }

      base.InitializeCell(cell, cellType, rowState, rowIndex);
    }

    /// <summary>
    /// Called when the data source is bound.
    /// </summary>
    /// <param name="sender">The TableCell object.</param>
    /// <param name="e">An System.EventArgs object that contains the event data.</param>
    protected virtual void OnDataBindField(object sender, EventArgs e)
    {
      TableCell tc = sender as TableCell;
      if (tc == null || tc.Controls.Count == 0)
        return;

      EntityHyperLinkControl liu = tc.Controls[0] as EntityHyperLinkControl;
      if (liu == null)
        return;

      System.Web.UI.Control control = (System.Web.UI.Control) sender;

      // The cell's naming container is the row, whose data item supplies the values; a null item
      // leaves the link untouched.
      object value = DataBinder.GetDataItem(control.NamingContainer);

      if (value != null)
      {
        liu.Text = ConvertUtilities.Evaluate(value, DataTextField, typeof(string), null, null, DataTextFormatString);

        // The key path uses the part before the first dot: "Customer.Name" and "Customer" both
        // give "Customer.EntityKey", while a leading dot (index 0) keeps the whole string.
        string key = DataTextField;
        int index = key.IndexOf('.');
        if (index > 0)
        {
          key = key.Substring(0, index);
        }

        liu.EntityKey = (string) ConvertUtilities.Evaluate(value, key + ".EntityKey", typeof(string), null);
      }
    }

    [DefaultValue("")]
    public virtual string DataTextField
    {
      get
      {
        object value = ViewState["DataTextField"];
        if (value != null)
        {
          return (string) value;
        }
        return string.Empty;
      }
      set
      {
        // OnFieldChanged is raised only when the value differs from the stored one.
        if (!object.Equals(value, ViewState["DataTextField"]))
        {
          ViewState["DataTextField"] = value;
          OnFieldChanged();
        }
      }
    }

    [DefaultValue("")]
    public virtual string EntityTypeName
    {
      get
      {
        object value = ViewState["EntityTypeName"];
        if (value != null)
        {
          return (string) value;
        }
        return string.Empty;
      }

      set
      {
        if (!object.Equals(value, ViewState["EntityTypeName"]))
        {
          ViewState["EntityTypeName"] = value;
          OnFieldChanged();
        }
      }
    }

    [DefaultValue("")]
    public virtual string DataTextFormatString
    {
      get
      {
        object value = ViewState["DataTextFormatString"];
        if (value != null)
        {
          return (string) value;
        }
        return string.Empty;
      }

      set
      {
        if (!object.Equals(value, ViewState["DataTextFormatString"]))
        {
          ViewState["DataTextFormatString"] = value;
          OnFieldChanged();
        }
      }
    }
  }
}
