/*
 * Data control field that shows an enum value. In edit or insert rows, or whenever EditMode is
 * set, each data cell gets an EnumCheckBoxList configured from this field's settings; other data
 * cells get a Label. When the cell binds, OnDataBindField reads DataValueField from the row's data
 * item. The label gets the value's name text, optionally translated through the culture entry
 * matching the current UI culture, and the check box list gets its decimal form. The Initializing,
 * DataBinding, DataBound and SelectedIndexChanged events are relayed from the created controls,
 * and Selecting and Selected bracket each value assignment.
 */
using System;
using GalreTo.Runtime.Utilities;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace GalreTo.Runtime.Web.UI.WebControls
{
	public class EnumCheckBoxListField : DataControlField
	{
		public EnumCultureCollection Cultures { get; private set; }
		
		public ConvertUtilities.DecamelizeOptions DecamelizeOptions { get; set; }

		public string CultureMappings { get; set; }
		
		public bool Enabled { get; set; }
		
		public bool EditMode { get; set; }
		
		/// <summary>
		/// Delegate fields back the explicit events below; each raiser checks for null before
		/// invoking.
		/// </summary>
		private System.EventHandler<ControlEventArgs> m_selectedIndexChanged = null;
		
		private System.EventHandler<ControlEventArgs> m_selecting = null;
		
		private System.EventHandler<ControlEventArgs> m_selected = null;
		
		private System.EventHandler<ControlEventArgs> m_initializing = null;
		
		private System.EventHandler<ControlEventArgs> m_dataBound = null;
		
		private System.EventHandler<ControlEventArgs> m_dataBinding = null;
		
		public event System.EventHandler<ControlEventArgs> SelectedIndexChanged
		{
			add
			{
				this.m_selectedIndexChanged += value;
			}
			remove
			{
				this.m_selectedIndexChanged -= value;
			}
		}
		
		public event System.EventHandler<ControlEventArgs> Selecting
		{
			add
			{
				this.m_selecting += value;
			}
			remove
			{
				this.m_selecting -= value;
			}
		}
		
		public event System.EventHandler<ControlEventArgs> Selected
		{
			add
			{
				this.m_selected += value;
			}
			remove
			{
				this.m_selected -= value;
			}
		}
		
		public event System.EventHandler<ControlEventArgs> Initializing
		{
			add
			{
				this.m_initializing += value;
			}
			remove
			{
				this.m_initializing -= value;
			}
		}
		
		public event System.EventHandler<ControlEventArgs> DataBound
		{
			add
			{
				this.m_dataBound += value;
			}
			remove
			{
				this.m_dataBound -= value;
			}
		}
		
		public event System.EventHandler<ControlEventArgs> DataBinding
		{
			add
			{
				this.m_dataBinding += value;
			}
			remove
			{
				this.m_dataBinding -= value;
			}
		}
		
		public EnumCheckBoxListField()
		{
			Enabled = true;
			Cultures = new EnumCultureCollection();
		}
		
		protected override DataControlField CreateField()
		{
			// CreateField and CopyProperties together let the owning control clone this field.
			return new EnumCheckBoxListField();
		}
		
		protected override void CopyProperties(DataControlField newField)
		{
			EnumCheckBoxListField f = ((EnumCheckBoxListField)(newField));
			f.AutoPostBack = this.AutoPostBack;
			f.EnumTypeName = this.EnumTypeName;
			f.DecamelizeOptions = this.DecamelizeOptions;
			f.Enabled = this.Enabled;
			f.CultureMappings = this.CultureMappings;
			f.DataValueField = this.DataValueField;
			f.EditMode = this.EditMode;
			// Cultures are copied into the new field's own collection rather than shared with it.
			this.Cultures.CopyTo(f.Cultures);
			base.CopyProperties(newField);
		}
		
		public override void InitializeCell(DataControlFieldCell cell, DataControlCellType cellType, DataControlRowState rowState, int rowIndex)
		{
			// With no EnumTypeName the method returns before base.InitializeCell, so no cell gets
			// content, header text included.
			if (string.IsNullOrEmpty(this.EnumTypeName))
			{
				return;
			}
			
			if ((cellType == DataControlCellType.DataCell))
			{
				// Flags are tested bit by bit: for example, a rowState of Alternate|Edit still has
				// the Edit bit set, so it gets the check box list.
				if (((rowState & DataControlRowState.Edit) 
							== DataControlRowState.Edit) 
							|| ((rowState & DataControlRowState.Insert) 
							== DataControlRowState.Insert) 
							|| this.EditMode)
				{
					EnumCheckBoxList cbl = new EnumCheckBoxList();
					cbl.EnumTypeName = this.EnumTypeName;
					cbl.CultureMappings = this.CultureMappings;
					cbl.AutoPostBack = this.AutoPostBack;
					cbl.SortExpression = this.SortExpression;
					cbl.DecamelizeOptions = this.DecamelizeOptions;
					cbl.Enabled = this.Enabled;
					// These handlers relay the inner control's events as this field's own events,
					// with the field as sender.
					cbl.DataBinding += new  System.EventHandler(this.OnControlDataBinding);
					cbl.DataBound += new  System.EventHandler(this.OnControlDataBound);
					this.Cultures.CopyTo(cbl.Cultures);
					cbl.SelectedIndexChanged += new  System.EventHandler(this.OnControlSelectedIndexChanged);
					// Initializing fires before the control is added to the cell, so handlers can
					// still adjust it.
					this.OnInitializing(this, new ControlEventArgs(cbl, null));
					cell.Controls.Add(cbl);
				}
				else
				{
					Label l = new Label();
					l.EnableViewState = true;
					this.OnInitializing(this, new ControlEventArgs(l, null));
					cell.Controls.Add(l);
				}
				
				// The value is assigned later, at cell binding, when the row's data item is
				// available.
				cell.DataBinding += new  System.EventHandler(this.OnDataBindField);
			}
			base.InitializeCell(cell, cellType, rowState, rowIndex);
		}
		
		protected virtual void OnControlDataBinding(object sender, EventArgs e)
		{
			this.OnDataBinding(this, new ControlEventArgs((sender as Control), null));
		}
		
		protected virtual void OnControlDataBound(object sender, EventArgs e)
		{
			this.OnDataBound(this, new ControlEventArgs((sender as Control), null));
		}
		
		protected virtual void OnDataBound(object sender, ControlEventArgs e)
		{
			if ((this.m_dataBound != null))
			{
				this.m_dataBound(sender, e);
			}
		}
		
		protected virtual void OnDataBinding(object sender, ControlEventArgs e)
		{
			if ((this.m_dataBinding != null))
			{
				this.m_dataBinding(sender, e);
			}
		}
		
		protected virtual void OnInitializing(object sender, ControlEventArgs e)
		{
			if ((this.m_initializing != null))
			{
				this.m_initializing(sender, e);
			}
		}
		
		protected virtual void OnControlSelectedIndexChanged(object sender, EventArgs e)
		{
			if ((this.m_selectedIndexChanged != null))
			{
				this.m_selectedIndexChanged(this, new ControlEventArgs((sender as Control), null));
			}
		}
		
		protected virtual void OnSelecting(object sender, ControlEventArgs e)
		{
			if ((this.m_selecting != null))
			{
				this.m_selecting(sender, e);
			}
		}
		
		protected virtual void OnSelected(object sender, ControlEventArgs e)
		{
			if ((this.m_selected != null))
			{
				this.m_selected(sender, e);
			}
		}
		
		protected virtual void OnDataBindField(object sender, EventArgs e)
		{
			TableCell cell = (sender as TableCell);
			
			if (((cell == null) 
						|| (cell.Controls.Count == 0)))
			{
				return;
			}
			
			// The data item comes from the row holding the cell; when there is none, the cell is
			// left untouched.
			object dataValue = DataBinder.GetDataItem(((Control)(sender)).NamingContainer);
			
			if ((dataValue == null))
			{
				return;
			}
			
			// Relies on the control added by InitializeCell being the first control in the cell.
			Label label = (cell.Controls[0] as Label);
			
			if ((label != null))
			{
				// "{0}" gives an enum's name text. For example, with Read = 1 and Write = 2, a
				// flags value of 3 becomes "Read, Write" before any culture mapping.
				string t = DataBinder.Eval(dataValue, this.DataValueField, "{0}");
				
				if ((this.Cultures.Count > 0))
				{
					EnumCulture ec = this.Cultures.Find(System.Threading.Thread.CurrentThread.CurrentUICulture);
					
					if ((ec != null))
					{
						t = ec.MapName(t);
					}
				}
				
				// Selecting and Selected surround the assignment and receive the data item along
				// with the control.
				this.OnSelecting(this, new ControlEventArgs(label, dataValue));
				label.Text = t;
				this.OnSelected(this, new ControlEventArgs(label, dataValue));
				return;
			}
			
			EnumCheckBoxList cbl = (cell.Controls[0] as EnumCheckBoxList);
			
			if ((cbl == null))
			{
				return;
			}
			
			this.OnSelecting(this, new ControlEventArgs(cbl, dataValue));
			// "{0:d}" gives the decimal number, so the same value 3 becomes "3" for the check box
			// list.
			cbl.Value = DataBinder.Eval(dataValue, this.DataValueField, "{0:d}");
			this.OnSelected(this, new ControlEventArgs(cbl, dataValue));
		}
		
		[System.ComponentModel.DefaultValue(false)]
		public bool AutoPostBack
		{
			get
			{
				object o = this.ViewState["AutoPostBack"];
				// An unset value reads as false.
				return ((o != null) 
						&& ((bool)(o)));
			}
			set
			{
				this.ViewState["AutoPostBack"] = value;
			}
		}
		
		[System.ComponentModel.DefaultValue("")]
		public virtual string EnumTypeName
		{
			get
			{
				object o = this.ViewState["EnumTypeName"];
				
				if ((o != null))
				{
					return ((string)(o));
				}
				
				return string.Empty;
			}
			set
			{
				// OnFieldChanged is called only when the value actually changes, so the owning
				// control is not notified on repeated assignments of the same name.
				if (!object.Equals(value, this.ViewState["EnumTypeName"]))
				{
					this.ViewState["EnumTypeName"] = value;
					this.OnFieldChanged();
				}
			}
		}
		
		[System.ComponentModel.DefaultValue("")]
		public virtual string DataValueField
		{
			get
			{
				object o = this.ViewState["DataValueField"];
				
				if ((o != null))
				{
					return ((string)(o));
				}
				
				return string.Empty;
			}
			set
			{
				if (!object.Equals(value, this.ViewState["DataValueField"]))
				{
					this.ViewState["DataValueField"] = value;
					this.OnFieldChanged();
				}
			}
		}
	}
}
