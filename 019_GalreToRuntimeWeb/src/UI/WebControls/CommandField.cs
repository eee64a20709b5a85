using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using GalreTo.Runtime.Utilities;
using System.Security.Permissions;

namespace GalreTo.Runtime.Web.UI.WebControls
{
	/// <summary>
	/// Represents a <see cref="DataControlField"/> that contains buttons to perform select, cancel, update, 
	/// and/or delete operations on a row in a <see cref="DataControlField"/>.
	/// </summary>
	/// <remarks>
	/// Typically, you do not create programmatically <see cref="CommandField"/> objects in a page. 
	/// Instead, you declaratively add a <see cref="CommandField"/> object to the Columns collection 
	/// of a <see cref="DataControlField"/>, for example, by using the Fields property, 
	/// the <strong>Fields</strong> dialog box in the designer, or Columns element in a declarative page.
	/// </remarks>
    public class CommandField : System.Web.UI.WebControls.CommandField
    {
		/// <summary>
		/// The default "Are you sure ?" confirm text for 'Delete' commands.
		/// </summary>
		public const string DefaultConfirmText = "Are you sure?";
		/// <summary>
		/// Occurs when a cell's control is initalized and captures the data binding event of its list controls.
		/// </summary>
		public event EventHandler<ControlEventArgs> CellControlDataBinding;
		private WebControl _editButton;

		/// <summary>
		/// Initializes a new instance of the <see cref="CommandField"/> class.
		/// </summary>
		public CommandField()
		{
		}
		/// <summary>
		/// Creates a copy of the current <see cref="CommandField"/> class.
		/// </summary>
		/// <returns>A new <see cref="CommandField"/> class with the same properties as the original.</returns>
		protected override DataControlField CreateField()
		{
			return new CommandField();
		}
		/// <summary>
		/// Copies the properties of the current field to the specified field.
		/// </summary>
		/// <param name="newField">The destination field.</param>
		/// <remarks>The <see cref="CopyProperties"/> method copies the property value of the current field 
		/// to the destination field specified in the <paramref name="newField"/> argument.</remarks>
		protected override void CopyProperties(DataControlField newField)
		{
			// Throws if the target is not this CommandField type; CreateField guarantees it is
			// when called by the framework.
			CommandField cmdField = (CommandField)newField;
			cmdField.ConfirmText = this.ConfirmText;
			cmdField.EditUrl = this.EditUrl;
			cmdField.OnClickFormat = this.OnClickFormat;
			base.CopyProperties(newField);
		}
		/// <summary>
		/// Initializes the specified cell when bound to a field.
		/// </summary>
		/// <param name="cell">The cell to initialize.</param>
		/// <param name="cellType">A <see cref="DataControlCellType"/> that indicates the type of cell to initialize.</param>
		/// <param name="rowState">A <see cref="DataControlRowState"/> that describes the state of the row.</param>
		/// <param name="rowIndex">The index of the row that contains the cell that will be initialized.</param>
		public override void InitializeCell(DataControlFieldCell cell, DataControlCellType cellType, DataControlRowState rowState, int rowIndex)
		{
			base.InitializeCell(cell, cellType, rowState, rowIndex);
			// Without edit or delete buttons no handlers are attached and CellControlDataBinding
			// is never raised.
			if (!(this.ShowEditButton || this.ShowDeleteButton))
				return;
			foreach (Control ctrl in cell.Controls)
			{
				// Every control in the cell, not only buttons, gets the data-binding handler.
				ctrl.DataBinding += new EventHandler(this.OnCellControlDataBinding);
				IButtonControl b = ctrl as IButtonControl;
				if (b != null)
				{

					WebControl wc = ctrl as WebControl;
					if (wc != null)
					{
						//set onclick to delete button
						if (this.ShowDeleteButton && string.Compare(b.CommandName, "Delete", StringComparison.OrdinalIgnoreCase) == 0)
						{
							if (!string.IsNullOrEmpty(this.ConfirmText))
								wc.Attributes["onclick"] = string.Format("if (!confirm('{0}')) return false;", ConvertUtilities.EscapeSingleQuotes(this.ConfirmText));
						}
						else if (this.ShowEditButton && string.Compare(b.CommandName, "Edit", StringComparison.OrdinalIgnoreCase) == 0)
						{
							string ok = this.EditUrl;
							if(!string.IsNullOrEmpty(ok))
							{
								string odk;
								if (!string.IsNullOrEmpty(this.OnClickFormat))
									odk = string.Format(this.OnClickFormat, ok);
								else
									odk = ok;
								if (!string.IsNullOrEmpty(odk))
									wc.Attributes["onclick"] = odk;

								// Only the last edit button found is kept, and it is shared across
								// rows because the field instance serves the whole grid.
								_editButton = wc;
							}
						}
					}
				}
			}

		}
		/// <summary>
		/// Method called by event.
		/// </summary>
		/// <param name="sender">The object which generated the event.</param>
		/// <param name="e">The event arguments.</param>
		protected virtual void OnCellControlDataBinding(object sender, EventArgs e)
		{
			Control control = (Control)sender;

			if (_editButton != null)
			{
				// The record key is only filled in when the row's data item implements
				// IGalreToEntity; otherwise the onclick keeps its raw placeholder.
				IGalreToEntity entity = control.Page.GetDataItem() as IGalreToEntity;
				if (entity != null)
				{
					string onClick = _editButton.Attributes["onclick"];
					if(onClick != null)
						_editButton.Attributes["onclick"] = string.Format(onClick, entity.EntityKey);
				}
			}
			if (this.CellControlDataBinding != null)
				this.CellControlDataBinding(this, new ControlEventArgs(sender as Control, null));
		}
		#region Public properties and methods.
		/// <summary>
		/// When this field is an edit link, gets or sets an optionnal link format.
		/// </summary>
		/// <value>The on click format.</value>
		[DefaultValue(null)]
		public virtual string OnClickFormat
		{
			get
			{
				object oof = this.ViewState["OnClickFormat"];
				if (oof != null)
					return (string)oof;
				return null;
			}
			set
			{
				// The field changes only on a real change, so setting the same value does not make
				// the grid rebuild.
				if (!object.Equals(value, this.ViewState["OnClickFormat"]))
				{
					this.ViewState["OnClickFormat"] = value;
					this.OnFieldChanged();
				}
			}
		}
		/// <summary>
		/// Gets or sets an optionnal edit url.
		/// </summary>
		/// <value>The url.</value>
		[DefaultValue(null)]
		public virtual string EditUrl
		{
			get
			{
				object oof = this.ViewState["EditUrl"];
				if (oof != null)
					return (string)oof;
				return null;
			}
			set
			{
				if (!object.Equals(value, this.ViewState["EditUrl"]))
				{
					this.ViewState["EditUrl"] = value;
					this.OnFieldChanged();
				}
			}
		}
		/// <summary>
		/// Gets or sets the confirm text for 'Delete' commands.
		/// </summary>
		/// <value>The confirm text.</value>
		[DefaultValue(DefaultConfirmText)]
		public virtual string ConfirmText
		{
			get
			{
				object cstValue = this.ViewState["ConfirmText"];
				if (cstValue != null)
				{
					return (string)cstValue;
				}
				// A null assignment is stored as null and reads back as the default text, so the
				// prompt can be removed only with an empty string.
				return DefaultConfirmText;
			}
			set
			{
				if (!object.Equals(value, this.ViewState["ConfirmText"]))
				{
					this.ViewState["ConfirmText"] = value;
					this.OnFieldChanged();
				}
			}
		}
		#endregion
	}
}
