/*
 * A dialog that builds or edits a View on an entity by checking which of the entity's properties
 * it contains and by adding named expression rows. The constructor creates the property list view
 * by hand, then LoadList fills it: one row for each non-metadata property, with rows from an
 * existing view checked and any unmatched view properties appended as expression rows. A row's Tag
 * records its kind: a Property for an entity property, the ViewProperty once an existing view
 * claims it, or null for an expression row. Every check, selection or name change reruns
 * UpdateControls, and an OK close turns the checked rows into the view's property list.
 */
namespace GalreTo.Modeler.Design
{
	using System;
	using System.Drawing;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using GalreTo.Runtime.Design;
	using GalreTo.Model;
	using GalreTo.Model.Design;
	using View = GalreTo.Model.View;

    /// <summary>
    /// A form to create a <see cref="GalreTo.Model.View"/>.
    /// </summary>
    public class NewView : Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBoxName;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Label label2;

		/// <summary>
		/// Captured in NewView_Load and used by NewView_Resize as the baseline that size changes
		/// are added to.
		/// </summary>
		private Point _buttonOkInitialPosition;
		private Point _buttonCancelInitialPosition;
		private Point _buttonWhereInitialPosition;
		private Size _initialSize;
		private Size _listViewInitialSize;

		/// <summary>
		/// Source of the listed properties and owner of the Views collection that a new view is
		/// added to on OK.
		/// </summary>
		private readonly Entity _entity;
		private readonly ListView _listViewProperties;
		private readonly ColumnHeader _columnName;
		private readonly ColumnHeader _columnExpression;
		private readonly ColumnHeader _columnType;
		private readonly ColumnHeader _columnEntity;
		private System.Windows.Forms.Button buttonAdd;
		private System.Windows.Forms.Button buttonRemove;
		private System.Windows.Forms.Button buttonModify;
		private System.Windows.Forms.CheckBox checkBoxAutoLightweight;
		private System.Windows.Forms.ContextMenuStrip contextMenuProperties;
		private System.Windows.Forms.ToolStripMenuItem checkAllToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem uncheckAllToolStripMenuItem;
		private Button buttonWhere;

        /// <summary>
        /// Initializes a new instance of the <see cref="NewView"/> class
        /// </summary>
        public NewView(Entity entity, View view)
		{
			if (entity == null)
			{
				throw new ArgumentNullException("entity");
			}

			_entity = entity;
			this.View = view;

			_columnName = new ColumnHeader();
			_columnName.Text = "Name";
			_columnName.Width = 88;

			_columnExpression = new ColumnHeader();
			_columnExpression.Text = "Expression";
			_columnExpression.Width = 145;

			_columnType = new ColumnHeader();
			_columnType.Text = "Type";
			_columnType.Width = 144;

			_columnEntity = new ColumnHeader();
			_columnEntity.Text = "Declaring Entity";
			_columnEntity.Width = 162;

			// Built here instead of in InitializeComponent, so it is added to Controls first and
			// the designer code never touches it.
			_listViewProperties = new ListView();
			_listViewProperties.HideSelection = false; //so that the button remove does not disable
			_listViewProperties.CheckBoxes = true;
			_listViewProperties.AccessibleName = "Properties";
			_listViewProperties.Columns.AddRange(new ColumnHeader[]
			{
				_columnName,
				_columnExpression,
				_columnType,
				_columnEntity
			});
			_listViewProperties.FullRowSelect = true;
            _listViewProperties.Location = new System.Drawing.Point(15, 74);
			_listViewProperties.MultiSelect = false;
			_listViewProperties.Name = "listViewProperties";
			_listViewProperties.ShowGroups = false;
			_listViewProperties.Size = new System.Drawing.Size(550, 274);
			_listViewProperties.TabIndex = 2;
			_listViewProperties.UseCompatibleStateImageBehavior = false;
			_listViewProperties.View = System.Windows.Forms.View.Details;
			_listViewProperties.ItemChecked += new ItemCheckedEventHandler(ListViewPropertiesItemChecked);
			_listViewProperties.SelectedIndexChanged += new EventHandler(ListViewPropertiesSelectedIndexChanged);
			_listViewProperties.DoubleClick += new EventHandler(this.listViewProperties_DoubleClick);
			this.Controls.Add(_listViewProperties);

			this.InitializeComponent();

			// Assigned only after InitializeComponent, because that is where contextMenuProperties
			// is created.
			_listViewProperties.ContextMenuStrip = contextMenuProperties;

			this.Icon = ImageLibrary.GalreToIcon;

			// Runs before LoadList, so the OK button starts disabled until a name is entered and a
			// row is checked.
			UpdateControls();

			LoadList();


			// A new view gets an editable name and no Where button, since the Where editor needs
			// an existing View; an existing view's name stays locked because FormClosing checks
			// for duplicate names only when a view is being created.
			if (View == null)
			{
				this.Text = "Add New View";
				this.textBoxName.Enabled = true; //editable on new, read only on edit
				buttonWhere.Enabled = false;
			}
			else
			{
				this.Text = "View Editor";
				this.textBoxName.Enabled = false;
				this.textBoxName.Text = View.Name;
				this.checkBoxAutoLightweight.Checked = View.IsAutoLightWeight;
				buttonWhere.Enabled = true;
			}
		}

		private void LoadList()
		{
			ListViewItem item;

			// Each row holds four columns: name, expression (the property name itself for entity
			// properties), type and declaring entity.
			foreach (Property property in _entity.AllProperties)
			{
				if (property.IsMetaData)
				{
					continue;
				}

				item = new ListViewItem(property.Name);

				item.SubItems.Add(property.Name);
				item.SubItems.Add(property.OriginalTypeName);
				item.SubItems.Add(property.Entity.ClrFullTypeName);
				item.Tag = property;

				this._listViewProperties.Items.Add(item);
				item.Checked = false;
			}

            // For an existing view, a property that matches a listed row checks that row and
            // retags it with the ViewProperty; anything unmatched becomes a new checked expression
            // row.
            if (View != null) {
				ListViewItem item2;
				foreach (ViewProperty vp in View.Properties)
				{  
					if (vp.ProjectProperty != null)
					{
						item2 = GetItem(vp.ProjectProperty);

						if (item2 != null)
						{
							item2.Checked = true;
							item2.Tag = vp;
						}
						else
						{
							item2 = CreateExpressionItem(vp.Name, vp.Expression);
							item2.Checked = true;
						}
					}
					else
					{
						item2 = CreateExpressionItem(vp.Name, vp.Expression);
						item2.Checked = true;
					}
				}
			}
        }

		/// <summary>
		/// When the expression parses as a binding path, the type and declaring entity come from
		/// the last property in the path; for a three-step path that is the third property. If
		/// parsing fails, the row keeps only its name and expression columns.
		/// </summary>
		private void ResolveExpressionItem(string expression, ListViewItem item)
		{
			Property[] properties;

			if (_entity.ParseBindingPath(expression, BindingPathOptions.None, out properties))
			{
				item.SubItems.Add(properties[properties.Length - 1].OriginalTypeName);
				item.SubItems.Add(properties[properties.Length - 1].Entity.ClrFullTypeName);
			}
		}

		/// <summary>
		/// The item is added to the list before its subitems are filled, and its Tag stays null,
		/// which marks it as an expression row elsewhere in the form.
		/// </summary>
		private ListViewItem CreateExpressionItem(string name, string expression)
		{
			ListViewItem item = new ListViewItem(name);

			this._listViewProperties.Items.Add(item);

			item.SubItems.Add(expression);

			ResolveExpressionItem(expression, item);

			return item;
		}

		/// <summary>
		/// Compares by reference against Property tags only, so rows tagged with a ViewProperty or
		/// null never match.
		/// </summary>
		private ListViewItem GetItem(Property property)
		{
			foreach (ListViewItem item in _listViewProperties.Items)
			{
				if (item.Tag as Property == property)
				{
					return item;
				}
			}
			return null;
		}

		/// <summary>
		/// Yields a Property for both plain property rows and rows holding a ViewProperty bound to
		/// a project property; expression rows give null.
		/// </summary>
		private Property GetSelectedProperty()
		{
			if (this._listViewProperties.SelectedItems.Count == 0)
			{
				return null;
			}

			Property property = this._listViewProperties.SelectedItems[0].Tag as Property;

			if (property != null)
			{
				return property;
			}

			ViewProperty vp = this._listViewProperties.SelectedItems[0].Tag as ViewProperty;

			if (vp != null)
			{
				if (vp.ProjectProperty != null)
				{
					return vp.ProjectProperty;
				}
			}

			return null;
		}

		private ViewProperty GetSelectedViewProperty()
		{
			if (this._listViewProperties.SelectedItems.Count == 0)
			{
				return null;
			}

			ViewProperty vp = this._listViewProperties.SelectedItems[0].Tag as ViewProperty;

			if (vp != null)
			{
				return vp;
			}

			return null;
		}

		/// <summary>
		/// Unlike ListView.SelectedItems, this returns the checked rows whose StateImageIndex is 3
		/// or less, in list order; these are what the OK handler saves.
		/// </summary>
		private List<ListViewItem> SelectedItems
		{
			get
			{
				List<ListViewItem> list = new List<ListViewItem>();
				foreach (ListViewItem item in _listViewProperties.Items)
				{
					if (item.Checked && item.StateImageIndex <= 3)
					{
						list.Add(item);
					}
				}
				return list;
			}
		}

		private void UpdateControls()
		{
			// OK needs a non-empty name and at least one qualifying checked row.
			this.buttonOK.Enabled = !string.IsNullOrEmpty(this.textBoxName.Text)
				&& SelectedItems.Count > 0;

			Property property = GetSelectedProperty();

			// Remove and Modify are enabled only when the selected row does not resolve to an
			// entity property, which in practice means expression rows.
			this.buttonRemove.Enabled = property == null && _listViewProperties.SelectedItems.Count > 0;
			this.buttonModify.Enabled = this.buttonRemove.Enabled && this._listViewProperties.SelectedItems.Count > 0;
		}

		private void TextBoxNameTextChanged(object sender, EventArgs e)
		{
			UpdateControls();
		}

		public View View { get; private set; }

		private void NewViewFormClosing(object sender, FormClosingEventArgs e)
		{
			// Only user or unspecified closes save anything; other close reasons skip straight to
			// saving the layout.
			if (e.CloseReason == CloseReason.UserClosing || e.CloseReason == CloseReason.None)
			{
				if (DialogResult == DialogResult.OK)
				{
					string name;

					if (this.View == null)
					{
						name = textBoxName.Text;

						// A clashing name shows a message and cancels the close, leaving the
						// dialog open so the name can be changed.
						if (_entity.Views[name] != null)
						{
							MessageBox.Show(this, "View '"+name+"' already exists for entity '"+_entity.ClrFullTypeName+"'", "GalreTo Entities");
							e.Cancel = true;
							return;
						}
						this.View = new View();
						this.View.Name = name;

						this._entity.Views.Add(this.View);
					}
					else
					{
						// An existing view is rebuilt from scratch from the checked rows, so
						// unchecked rows drop out of it.
						this.View.Properties.Clear();
					}

					this.View.IsAutoLightWeight = checkBoxAutoLightweight.Checked;

					ViewProperty property;
					Property p;

					foreach (ListViewItem item in this.SelectedItems)
					{
						property = new ViewProperty();

						// A row retagged with a ViewProperty falls into the else branch; its text
						// and second column are both the property name, so it is saved by name
						// with no expression, just like a plain property row.
						p = item.Tag as Property;

						if (p != null)
						{
							property.Name = p.Name;
						}
						else
						{
							property.Name = item.Text;

							// The expression is stored only when it differs from the name.
							if (item.SubItems[1].Text != item.Text)
							{
								property.Expression = item.SubItems[1].Text;
							}
						}
						this.View.Properties.Add(property);
					}
				}
			}
			// The form layout is saved whatever the dialog result is.
			GalreTo.Model.Design.LayoutOptions.Current.SaveForm(this, null);
		}

		private void ListViewPropertiesItemChecked(object sender, ItemCheckedEventArgs e)
		{
			UpdateControls();

			// Expression rows (null Tag) get StateImageIndex 3 whenever their check state changes.
			if (e.Item.Tag == null)
			{
				e.Item.StateImageIndex = 3;
			}
		}

		private void ListViewPropertiesSelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateControls();
		}

		private void checkAllToolStripMenuItem_Click(object sender, EventArgs e)
		{
			foreach (ListViewItem item in _listViewProperties.Items)
			{
				item.Checked = true;
			}
		}

		private void uncheckAllToolStripMenuItem_Click(object sender, EventArgs e)
		{
			foreach (ListViewItem item in _listViewProperties.Items)
			{
				item.Checked = false;
			}
		}

		private void buttonAdd_Click(object sender, EventArgs e)
		{
			// The names already in the list are passed to the property dialog.
			NewViewProperty form = new NewViewProperty(this._entity);
			form.ViewName = this.textBoxName.Text;

			foreach (ListViewItem item in this._listViewProperties.Items)
			{
				form.ExistingNames.Add(item.Text);
			}

			ListViewItem newItem;

			if (form.ShowDialog(this) == DialogResult.OK)
			{
				newItem = CreateExpressionItem(form.textBoxName.Text, form.textBoxExpression.Text);

				newItem.Selected = true; //highlight
				newItem.StateImageIndex = 3;
			}

			UpdateControls();
		}

		private void buttonRemove_Click(object sender, EventArgs e)
		{
			if (this._listViewProperties.SelectedItems.Count == 0)
			{
				return;
			}

			this._listViewProperties.Items.Remove(this._listViewProperties.SelectedItems[0]);
			UpdateControls();
		}

		private void buttonModify_Click(object sender, EventArgs e)
		{
			if (this._listViewProperties.SelectedItems.Count == 0)
			{
				return;
			}

			ListViewItem item = this._listViewProperties.SelectedItems[0];

			NewViewProperty form = new NewViewProperty(this._entity);
			// Auto-completion is turned off while the name and expression are pre-filled, then set
			// back from the user's option before the dialog is shown.
			form.AutoCompletionEnabled = false; //disable ctrl+space for pseudo-textbox copy
			form.ViewName = this.textBoxName.Text;
			form.textBoxName.Text = item.Text;
			form.textBoxExpression.Text = item.SubItems[1].Text;

			form.UpdateControls();

			form.AutoCompletionEnabled = Options.Current.UseViewPropertyAutoCompletion;

			if (form.ShowDialog((IWin32Window)this) == DialogResult.OK)
			{
				// The row's columns are rebuilt from the edited expression; the type and entity
				// columns come back only if the expression parses as a binding path.
				item.SubItems.Clear();
				item.SubItems.Add(form.textBoxExpression.Text);

				Property[] properties;

				if (_entity.ParseBindingPath(form.textBoxExpression.Text, BindingPathOptions.None, out properties))
				{
					item.SubItems.Add(properties[properties.Length-1].OriginalTypeName);
					item.SubItems.Add(properties[properties.Length - 1].Entity.ClrFullTypeName);
				}

				item.Selected = true; //highlight
				item.StateImageIndex = 3;
				item.Text = form.textBoxName.Text;
			}
			UpdateControls();
		}

		private void listViewProperties_DoubleClick(object sender, EventArgs e)
		{
			if (this._listViewProperties.SelectedItems.Count == 0)
			{
				return;
			}

			ListViewItem item = this._listViewProperties.SelectedItems[0];

			// Rows tagged with a Node are not opened for editing; all other rows open the Modify
			// dialog.
			if (item.Tag is Node)
			{
				return;
			}

			item.StateImageIndex = 3;

			buttonModify_Click(sender, e);
		}

		private void NewView_Resize(object sender, EventArgs e)
		{
			// Resize can fire before Load has captured the baseline, and an empty OK position
			// marks that case.
			if (this._buttonOkInitialPosition.IsEmpty)
			{
				return;
			}

			// Because MinimumSize equals the initial size, this delta is never negative; growing
			// the form by 100×50 enlarges the list by 100×50 and moves OK, Cancel and Where right
			// 100 and down 50.
			Size size = this.Size - this._initialSize;

			//resize listview
			this._listViewProperties.Size = this._listViewInitialSize + size;
			this.buttonOK.Location = this._buttonOkInitialPosition + size;
			this.buttonCancel.Location = this._buttonCancelInitialPosition + size;
			this.buttonWhere.Location = this._buttonWhereInitialPosition + size;

			//no resize height, but resize margins x
			this.buttonAdd.Location = new Point(this.buttonAdd.Location.X, this.buttonOK.Location.Y);
			this.buttonModify.Location = new Point(this.buttonModify.Location.X, this.buttonOK.Location.Y);
			this.buttonRemove.Location = new Point(this.buttonRemove.Location.X, this.buttonOK.Location.Y);
		}

		private void NewView_Load(object sender, EventArgs e)
		{
			this._initialSize = this.Size;
			// The designed size becomes the smallest allowed size.
			this.MinimumSize = this._initialSize;

			this._listViewInitialSize = this._listViewProperties.Size;
			_buttonOkInitialPosition = this.buttonOK.Location;
			this._buttonCancelInitialPosition = this.buttonCancel.Location;
			this._buttonWhereInitialPosition = this.buttonWhere.Location;

			// Restores a saved layout only after the baseline is captured, so any resize it causes
			// is measured against the designed size.
			GalreTo.Model.Design.LayoutOptions.Current.LoadForm(this, null);
		}

		private void buttonWhere_Click(object sender, EventArgs e)
		{
			if (View == null)
			{
				return;
			}

			// Opens the editor for the view's where clause; this needs an existing View, so new
			// views return early.
			CfqlMethodForm.Edit(this, View);
		}




        #region Designer generated code
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
			// Releases the designer container, which owns the context menu.
			if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.label1 = new System.Windows.Forms.Label();
			this.textBoxName = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.contextMenuProperties = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.checkAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.uncheckAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.buttonAdd = new System.Windows.Forms.Button();
			this.buttonRemove = new System.Windows.Forms.Button();
			this.buttonModify = new System.Windows.Forms.Button();
			this.checkBoxAutoLightweight = new System.Windows.Forms.CheckBox();
			this.buttonWhere = new System.Windows.Forms.Button();
			this.contextMenuProperties.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(62, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "&View name:";
			// 
			// textBoxName
			// 
			this.textBoxName.AccessibleName = "Name";
			this.textBoxName.Location = new System.Drawing.Point(15, 25);
			this.textBoxName.Name = "textBoxName";
			this.textBoxName.Size = new System.Drawing.Size(237, 20);
			this.textBoxName.TabIndex = 0;
			this.textBoxName.TextChanged += new System.EventHandler(this.TextBoxNameTextChanged);
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Enabled = false;
			this.buttonOK.Location = new System.Drawing.Point(409, 354);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 7;
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(490, 354);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 8;
			this.buttonCancel.Text = "&Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(12, 58);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(176, 13);
			this.label2.TabIndex = 4;
			this.label2.Text = "&Entity and custom bound properties:";
			// 
			// contextMenuProperties
			// 
			this.contextMenuProperties.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.checkAllToolStripMenuItem,
            this.uncheckAllToolStripMenuItem});
			this.contextMenuProperties.Name = "contextMenuProperties";
			this.contextMenuProperties.Size = new System.Drawing.Size(138, 48);
			// 
			// checkAllToolStripMenuItem
			// 
			this.checkAllToolStripMenuItem.Name = "checkAllToolStripMenuItem";
			this.checkAllToolStripMenuItem.Size = new System.Drawing.Size(137, 22);
			this.checkAllToolStripMenuItem.Text = "&Check All";
			this.checkAllToolStripMenuItem.Click += new System.EventHandler(this.checkAllToolStripMenuItem_Click);
			// 
			// uncheckAllToolStripMenuItem
			// 
			this.uncheckAllToolStripMenuItem.Name = "uncheckAllToolStripMenuItem";
			this.uncheckAllToolStripMenuItem.Size = new System.Drawing.Size(137, 22);
			this.uncheckAllToolStripMenuItem.Text = "&Uncheck All";
			this.uncheckAllToolStripMenuItem.Click += new System.EventHandler(this.uncheckAllToolStripMenuItem_Click);
			// 
			// buttonAdd
			// 
			this.buttonAdd.Location = new System.Drawing.Point(15, 354);
			this.buttonAdd.Name = "buttonAdd";
			this.buttonAdd.Size = new System.Drawing.Size(75, 23);
			this.buttonAdd.TabIndex = 3;
			this.buttonAdd.Text = "&Add";
			this.buttonAdd.UseVisualStyleBackColor = true;
			this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
			// 
			// buttonRemove
			// 
			this.buttonRemove.Enabled = false;
			this.buttonRemove.Location = new System.Drawing.Point(96, 354);
			this.buttonRemove.Name = "buttonRemove";
			this.buttonRemove.Size = new System.Drawing.Size(75, 23);
			this.buttonRemove.TabIndex = 4;
			this.buttonRemove.Text = "&Remove";
			this.buttonRemove.UseVisualStyleBackColor = true;
			this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
			// 
			// buttonModify
			// 
			this.buttonModify.AccessibleName = "";
			this.buttonModify.Enabled = false;
			this.buttonModify.Location = new System.Drawing.Point(177, 354);
			this.buttonModify.Name = "buttonModify";
			this.buttonModify.Size = new System.Drawing.Size(75, 23);
			this.buttonModify.TabIndex = 5;
			this.buttonModify.Text = "&Modify";
			this.buttonModify.UseVisualStyleBackColor = true;
			this.buttonModify.Click += new System.EventHandler(this.buttonModify_Click);
			// 
			// checkBoxAutoLightweight
			// 
			this.checkBoxAutoLightweight.AutoSize = true;
			this.checkBoxAutoLightweight.Location = new System.Drawing.Point(413, 27);
			this.checkBoxAutoLightweight.Name = "checkBoxAutoLightweight";
			this.checkBoxAutoLightweight.Size = new System.Drawing.Size(152, 17);
			this.checkBoxAutoLightweight.TabIndex = 1;
			this.checkBoxAutoLightweight.Text = "Auto infer lightweight entity";
			this.checkBoxAutoLightweight.UseVisualStyleBackColor = true;
			// 
			// buttonWhere
			// 
			this.buttonWhere.AccessibleName = "";
			this.buttonWhere.Enabled = false;
			this.buttonWhere.Location = new System.Drawing.Point(328, 354);
			this.buttonWhere.Name = "buttonWhere";
			this.buttonWhere.Size = new System.Drawing.Size(75, 23);
			this.buttonWhere.TabIndex = 6;
			this.buttonWhere.Text = "&Edit Where";
			this.buttonWhere.UseVisualStyleBackColor = true;
			this.buttonWhere.Click += new System.EventHandler(this.buttonWhere_Click);
			// 
			// NewView
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(577, 385);
			this.Controls.Add(this.buttonWhere);
			this.Controls.Add(this.buttonModify);
			this.Controls.Add(this.buttonRemove);
			this.Controls.Add(this.checkBoxAutoLightweight);
			this.Controls.Add(this.buttonAdd);
			this.Controls.Add(this.textBoxName);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.label1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "NewView";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Add New View";
			this.Load += new System.EventHandler(this.NewView_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.NewViewFormClosing);
			this.Resize += new System.EventHandler(this.NewView_Resize);
			this.contextMenuProperties.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
        #endregion
        #endregion
    }
}
