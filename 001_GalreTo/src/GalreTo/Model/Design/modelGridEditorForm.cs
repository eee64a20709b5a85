/*
 * Modal grid editor for a list of model Instance objects. Setting Value stores the list and calls
 * OnValueChanged, which detaches any previous grid, creates a new sortable binding list, lets
 * GetGridView fill it with wrapped items, and then snapshots the filled list as a backup before
 * docking the grid. The grid's DataChanged event keeps OK enabled only while the grid's data is
 * valid. On close, ApplyChanges passes the edited list, the backup and the original list to the
 * grid's Commit when the user accepts. When the user cancels with unsaved edits, it first asks
 * whether to save them.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using GalreTo.Runtime;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model.Design
{
	public class ModelGridEditorForm : Form, IEditorForm
	{
		private ModelPropertyGrid _gridView;
		private IList _initialList;
		private object _value;
		/// <summary>
		/// The grid edits _bindingList, while _initialBindingList holds the same items as loaded,
		/// so Commit can compare the two against _initialList.
		/// </summary>
		internal SortableBindingList<object> _bindingList;
		private SortableBindingList<object> _initialBindingList;

		#region Designer Stuff

		public Button ButtonCancel;
		public Button ButtonOK;
		protected TableLayoutPanel LayoutPanel;
		private IContainer _components;

		#endregion
		
		public ModelGridEditorForm()
		{
			InitializeComponent();

            // Giving both buttons one high tab index puts them after the grid, which gets index 1
            // in OnValueChanged.
            ButtonOK.TabIndex = 1612;
            ButtonCancel.TabIndex = ButtonOK.TabIndex;

			// Restores the saved layout; OnFormClosing saves it back.
			LayoutOptions.Current.LoadForm(this, null);
		}

		private ITypeDescriptorContext _context;
		public ITypeDescriptorContext Context
		{
			get { return this._context; }
			set { this._context = value; }
		}

		private IServiceProvider _provider;
		public IServiceProvider Provider
		{
			get { return this._provider; }
			set { this._provider = value; }
		}

		public virtual object Value
		{
			get
			{
				// Returns the grid's data source rather than the object given to the setter, or
				// null before any value is set.
				if (this._gridView == null)
					return null;
				return this._gridView.DataSource;
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");

				// Replaces the whole grid on every set; a value that is not an IList makes
				// OnValueChanged throw NotSupportedException.
				this._value = value;
				this.OnValueChanged();
			}
		}

		internal bool DataHasChanged
		{
			get
			{
				if (this._gridView == null)
					return false;

				return this._gridView.DataHasChanged;
			}
		}

		internal void OnValueChanged()
		{
			if (this._gridView != null)
			{
				// Unhooking the old grid first keeps a discarded grid from changing OK or closing
				// the form.
				this.LayoutPanel.Controls.Remove(this._gridView);
				this._gridView.DataChanged -= new EventHandler(this.OnDataChanged);
                this._gridView.KeyDown -= new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
			}

			this._bindingList = new SortableBindingList<object>();
			// Both lists raise no change events and use case-insensitive ordinal comparison as the
			// sort fallback.
			this._bindingList.RaiseListChangedEvents = false;
			this._bindingList.SortFallbackComparison = StringComparison.OrdinalIgnoreCase;
			IList list = this._value as IList;
			if (list == null)
				throw new NotSupportedException();

			this._initialList = list;
			this._gridView = this.GetGridView(this.Context, list);
			this._gridView.DataChanged += new EventHandler(this.OnDataChanged);
			this._gridView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);

			//Backup
			this._initialBindingList = new SortableBindingList<object>();
			this._initialBindingList.RaiseListChangedEvents = false;
			this._initialBindingList.SortFallbackComparison = StringComparison.OrdinalIgnoreCase;
			// Copied only after GetGridView has filled and sorted _bindingList, so the backup has
			// the same items in the same order.
			this._initialBindingList.AddRange(this._bindingList);

			this._gridView.Data = this._bindingList;
			// Sets OK's initial state; OnDataChanged keeps it current afterwards.
			this.ButtonOK.Enabled = this._gridView.IsDataValid;

			this._gridView.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.ColumnHeader);

			this.LayoutPanel.Controls.Add(this._gridView, 0, 0);
			this.LayoutPanel.SetColumnSpan(this._gridView, 3);
			this._gridView.Dock = DockStyle.Fill;
			this._gridView.TabIndex = 1;
			this._gridView.Focus();

			this.Icon = this._gridView.Icon;
			this.Text = this._gridView.Title;
		}

        private void OnKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Handled keys are marked so the grid does not process them as well.
            switch (e.KeyCode)
            {
                case Keys.Escape:
                    {
                        this.DialogResult = DialogResult.Cancel;
                        this.Close();
                        e.Handled = true;
                        break;
                    }
                case Keys.Return:
                    {
                        // Only Ctrl+Enter accepts, and only while the data is valid; plain Enter
                        // is left unhandled.
                        if ((e.KeyData & Keys.Control) == Keys.Control && this.ButtonOK.Enabled)
                        {
                            this.DialogResult = DialogResult.OK;
                            this.Close();
                            e.Handled = true;
                        }
                        break;
                    }
                case Keys.Tab:
                    {
                        if ((e.KeyData & Keys.Control) == Keys.Control)
                        {
                            if (this.ButtonOK.Enabled == true)
                                this.ButtonOK.Focus();
                            else
                                this.ButtonCancel.Focus();
                            e.Handled = true;
                        }
                        break;
                    }
            }
        }

		private void OnDataChanged(object sender, EventArgs args)
		{
			this.ButtonOK.Enabled = this._gridView.IsDataValid;
		}

		/// <summary>
		/// Wraps each Instance in a InstanceDynamicObject exposing the grid's property descriptors, then
		/// sorts; any other item type is not supported.
		/// </summary>
		internal virtual ModelPropertyGrid GetGridView(ITypeDescriptorContext context, IList list)
		{
			ModelPropertyGrid view;

			// The list's element type selects the grid, and only Instance lists are handled.
			Type type = GalreToPersistence.GetItemType(list.GetType());

			if (type == typeof(Instance))
			{
				// Instance grids need the context, because InstanceBindingList is built from it.
				if (context == null)
					throw new ArgumentNullException(DesignResources.InstanceComponentRequired);

				// The binding list model is itself the grid that gets returned.
				InstanceBindingList model = new InstanceBindingList(this.Context);
                view = model;

				foreach (Instance instance in list)
				{
					InstanceDynamicObject contextInstance = new InstanceDynamicObject(instance);

					// Every wrapper receives all of the model's descriptors before LoadValues
					// fills them from the instance.
					foreach (DynamicObjectProperty descriptor in model.Descriptors)
						contextInstance.Properties.Add(descriptor);

					contextInstance.LoadValues();

					this._bindingList.Add(contextInstance);
				}

				this._bindingList.Sort();
			}
			else
				throw new NotSupportedException();

			return view;
		}

		public virtual void Initialize()
		{
		}

		private void OnFormClosing(object sender, FormClosingEventArgs e)
		{
			try
			{
				// If this throws, the error is handled and the form still closes, unless
				// ApplyChanges had already set Cancel.
				this.ApplyChanges(e);
				LayoutOptions.Current.SaveForm(this, null);
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, this);
			}
		}

		internal bool DataIsValid
		{
			get { return this._gridView.IsDataValid; }
		}

		internal void ResetDataChanged()
		{
			this._gridView.DataHasChanged = false;
		}

		internal void ApplyDataChanges()
		{
			this._gridView.Commit(this, this._bindingList, this._initialBindingList, this._initialList);
		}

		private void ApplyChanges(FormClosingEventArgs e)
		{
			// Commits only when the user accepted and the grid reports changes. Close reasons
			// other than the user or None, such as the application exiting, skip both branches and
			// drop edits without asking.
			if ((e.CloseReason == CloseReason.UserClosing || e.CloseReason == CloseReason.None) && this.DialogResult == DialogResult.OK)
			{
				if (this._gridView.DataHasChanged)
				{
					this.ApplyDataChanges();
				}
			}
			else if (e.CloseReason == CloseReason.UserClosing || e.CloseReason == CloseReason.None)
			{
				if (this.DialogResult == DialogResult.Cancel && this._gridView.DataHasChanged)
				{
					// For example, with edits pending and Cancel pressed: answering Cancel keeps
					// the form open, No closes without saving, and Yes commits unless the data is
					// invalid.
					DialogResult result = MessageBox.Show(this, DesignResources.SaveChangesQuestion, DesignResources.GridEditorCaption, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation);
					if (result == DialogResult.Cancel)
						e.Cancel = true;
					else if (result == DialogResult.Yes)
					{
						if (this.DataIsValid == false)
						{
							MessageBox.Show(this, DesignResources.InvalidDataWarning, DesignResources.GridEditorCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
							// In that case a warning is shown and the form stays open.
							e.Cancel = true; //user wants to save changes but content is invalid.
						}
						else
						{
							this.ApplyDataChanges();
						}
					}
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this._components != null)
			{
				this._components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.LayoutPanel = new TableLayoutPanel();
			this.ButtonCancel = new Button();
			this.ButtonOK = new Button();
            this.LayoutPanel.SuspendLayout();
			this.SuspendLayout();
			this.LayoutPanel.ColumnCount = 3;
			this.LayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
			this.LayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 75f));
			this.LayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 75f));
			this.LayoutPanel.Controls.Add(this.ButtonCancel, 2, 1);
			this.LayoutPanel.Controls.Add(this.ButtonOK, 1, 1);
			this.LayoutPanel.Dock = DockStyle.Fill;
			this.LayoutPanel.Location = new Point(0, 0);
			this.LayoutPanel.Name = "LayoutPanel";
			this.LayoutPanel.RowCount = 2;
			this.LayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
			this.LayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 36f));
			this.LayoutPanel.Size = new Size(483, 268);
			this.LayoutPanel.TabIndex = 0;
            this.ButtonCancel.AccessibleName = "";
			this.ButtonCancel.DialogResult = DialogResult.Cancel;
			this.ButtonCancel.Location = new Point(407, 241);
			this.ButtonCancel.Name = "ButtonCancel";
			this.ButtonCancel.Size = new Size(69, 23);
			this.ButtonCancel.TabIndex = 1;
			this.ButtonCancel.Text = "&Cancel";
			this.ButtonCancel.UseVisualStyleBackColor = true;
            this.ButtonOK.AccessibleName = "";
			this.ButtonOK.DialogResult = DialogResult.OK;
			this.ButtonOK.Location = new Point(330, 241);
			this.ButtonOK.Name = "ButtonOK";
			this.ButtonOK.Size = new Size(69, 23);
			this.ButtonOK.TabIndex = 0;
			this.ButtonOK.Text = "&OK";
			this.ButtonOK.UseVisualStyleBackColor = true;
			this.AcceptButton = this.ButtonOK;
			this.AutoScaleDimensions = new SizeF(7f, 16f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(483, 268);
			this.Controls.Add(this.LayoutPanel);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ModelGridEditorForm";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Grid Editor";
			this.FormClosing += new FormClosingEventHandler(this.OnFormClosing);
            this.LayoutPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}

}
