/*
 * Extends the Windows Forms PropertyGrid with model-level tabs, a hidden error label on the grid's
 * toolstrip and a narrow column of error icons docked inside the grid's views control. Validation
 * comes from IDataErrorInfo on the selected object: its Error text drives the toolstrip label, and
 * its per-property indexer decides which rows PanelIcons marks when it paints. Row count, row
 * items and row rectangles come from non-public members of the views control, read through
 * reflection helpers. A one-item context menu resets the selected property to a default taken from
 * a ModelDescriptor or a ModelValueAttribute. Selection changes and value edits rerun validation
 * and repaint the icon column.
 */
namespace GalreTo.Model.Design
{
    using GalreTo.Model.Common.Design;
    using GalreTo.Runtime.Design;
    using GalreTo.Runtime.Diagnostics;
    using GalreTo.Runtime.Utilities;

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Windows.Forms.Design;
    using System.Windows.Forms.PropertyGridInternal;
    using System.Reflection;

    /// <summary>
    /// Represents an advanced property grid.
    /// </summary>
    public class AdvancedPropertyGrid : PropertyGrid
    {
        /// <summary>
        /// Set only when the grid's child controls include a ToolStrip; otherwise it stays null,
        /// which is why every use checks for null first.
        /// </summary>
        private readonly ToolStripLabel _errorButton;
        /// <summary>
        /// The child control that implements IWindowsFormsEditorService; the reflection helpers
        /// call members on its runtime type, so they need this to be set before they run.
        /// </summary>
        private readonly Control _viewsPanel;
        /// <summary>
        /// Null when no views control was found; OnPaint and OnPropertyValueChanged check for that.
        /// </summary>
        private readonly PanelIcons _panelIcons;

        /// <summary>
        /// Initializes a new instance of the <see cref="AdvancedPropertyGrid"/> class.
        /// </summary>
        public AdvancedPropertyGrid()
            : this(ModelLevel.Basic)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AdvancedPropertyGrid"/> class.
        /// </summary>
        /// <param name="level">The model level.</param>
        public AdvancedPropertyGrid(ModelLevel level)
            : this(level, true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AdvancedPropertyGrid"/> class.
        /// </summary>
        /// <param name="level">The model level.</param>
        /// <param name="showPatterns">if set to <c>true</c> [show pattern tab].</param>
        public AdvancedPropertyGrid(ModelLevel level, bool showPatterns)
        {
            // Read later by SetBrowsableAttributes, where ModelLevel.Reserved means no level
            // filter is added.
            Level = level;

            // Removes the built-in properties tab so only the tab types added below remain;
            // GetTabIndex positions in this collection are later used to pick a button in
            // SelectTab.
            PropertyTabs.RemoveTabType(typeof(PropertiesTab));
            PropertyTabs.AddTabType(typeof(NormalPropertyTab), PropertyTabScope.Global);
            PropertyTabs.AddTabType(typeof(AdvancedPropertyTab), PropertyTabScope.Global);
            if (showPatterns)
            {
                PropertyTabs.AddTabType(typeof(PatternsPropertyTab), PropertyTabScope.Global);
            }
            // The static flag is read once, at construction, so changing it later does not add the
            // debug tab to grids that already exist.
            if (ModelPropertyTabAttribute.ShowDebugProperties)
            {
                PropertyTabs.AddTabType(typeof(DebugPropertyTab), PropertyTabScope.Global);
            }

            // The toolstrip and the views control are found by type rather than by name; if either
            // is missing, the fields tied to it stay null.
            foreach (Control control in Controls)
            {
                // PropertyGrid toolstrip, add error button
                if (control is ToolStrip bar)
                {
                    // The label starts hidden; only ValidateSelectedObject shows or hides it. The
                    // static Bitmap is already set here because static initializers run before any
                    // instance constructor.
                    _errorButton = new ToolStripLabel();
                    _errorButton.Visible = false;
                    _errorButton.Image = Bitmap;
                    _errorButton.Text = MessageResources.PropertyGridErrorsToolTip;
                    _errorButton.Alignment = ToolStripItemAlignment.Right;
                    bar.Items.Add(_errorButton);
                }

                if (control is IWindowsFormsEditorService)
                {
                    _viewsPanel = control;

                    // Whenever the grid itself paints, the icon column is refreshed as well.
                    Paint += OnPaint;

                    _panelIcons = new PanelIcons(this, _viewsPanel);
                    _viewsPanel.Controls.Add(_panelIcons);

                    // The menu holds one item, and both OnMenuPopup and OnRestoreDefaultValue
                    // address it as MenuItems[0]; its "?" text is rewritten on each popup.
                    control.ContextMenu = new ContextMenu();
                    control.ContextMenu.Popup += OnMenuPopup;
                    control.ContextMenu.MenuItems.Add(string.Format(MessageResources.ResetToDefaultTemplate, "?"), OnRestoreDefaultValue);
                }
            }

            // Edits made in the grid rerun validation and repaint the icon column.
            PropertyValueChanged += OnPropertyValueChanged;
        }

        /// <summary>
        /// One image made from a new ErrorProvider's icon, shared by every grid and by PanelIcons;
        /// its width also sets the icon column width.
        /// </summary>
        private static readonly Bitmap Bitmap = new ErrorProvider().Icon.ToBitmap();

        /// <summary>
        /// Gets the <see cref="CodeFluent.Model.Common.Design.ModelLevel"/> of this instance.
        /// </summary>
        /// <value>The <see cref="CodeFluent.Model.Common.Design.ModelLevel"/> of this instance.</value>
        public ModelLevel Level { get; private set; }

        private void OnPaint(object sender, PaintEventArgs e)
        {
            if (_panelIcons != null)
            {
                _panelIcons.Refresh();
            }
        }

        #region Helper methods

        /// <summary>
        /// Gets the grid item count.
        /// </summary>
        /// <value>The grid item count.</value>
        protected int PropertyCount
        {
            // Row count read from a non-public property of the views control; PanelIcons uses it
            // as its loop bound.
            get { return (int)_viewsPanel.GetType().InvokeMember("PropertyCount", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.GetProperty | BindingFlags.NonPublic, null, _viewsPanel, null); }
        }

        /// <summary>
        /// Gets the tab index of the specified <see cref="PropertyTab"/>.
        /// </summary>
        /// <param name="tab">The tab.</param>
        /// <returns>The tab index.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="tab"/> is null.</exception>
        protected int GetTabIndex(PropertyTab tab)
        {
            if (tab == null)
            {
                throw new ArgumentNullException("tab");
            }

            // Compares by reference and returns -1 when the tab is not registered in PropertyTabs.
            for (int i = 0; i < PropertyTabs.Count; i++)
            {
                if (PropertyTabs[i] == tab)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Selects the specified tab in the property grid.
        /// </summary>
        /// <param name="tab">The tab to select.</param>
        /// <param name="updateSelection">if set to <c>true</c>, updates the selection on the property grid.</param>
        /// <returns><c>true</c> if tab is found, <c>false</c> otherwise.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="tab"/> is null.</exception>
        public bool SelectTab(PropertyTab tab, bool updateSelection)
        {
            if (tab == null)
            {
                throw new ArgumentNullException("tab");
            }

            // Reads the grid's non-public tab button array, picks the button at the tab's position
            // in PropertyTabs and invokes OnTabClicked as if that button were clicked; an
            // unregistered tab returns false without invoking anything.
            ToolStripButton[] propertyTabButtons = (ToolStripButton[])typeof(PropertyGrid).InvokeMember("PropertyTabButtons", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.GetProperty | BindingFlags.NonPublic, null, this, null);

            int index = GetTabIndex(tab);
            if (index < 0)
            {
                return false;
            }
            ToolStripButton tabButton = propertyTabButtons[index];

            typeof(PropertyGrid).InvokeMember("OnTabClicked", BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.NonPublic, null, this, new object[] { tabButton, updateSelection });

            return true;
        }

        /// <summary>
        /// Get the GridItem at the specified position.
        /// </summary>
        /// <param name="row">The index of the row to retrieve.</param>
        /// <returns>The GridItem representing the item at the specified position.</returns>
        protected GridItem GetItem(int row)
        {
            // Returns the item for a row index; ValidateItem handles a null result.
            return (GridItem)_viewsPanel.GetType().InvokeMember("GetItem", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.NonPublic, null, _viewsPanel, new object[] { row });
        }

        /// <summary>
        /// Gets the row index of the GridItem.
        /// </summary>
        /// <param name="entry">The GridItem to find the index for.</param>
        /// <returns>The row index of the GridItem.</returns>
        protected int GetRow(GridItem entry)
        {
            if (entry == null)
            {
                throw new ArgumentNullException("entry");
            }

            return (int)_viewsPanel.GetType().InvokeMember("GetRow", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.NonPublic, null, _viewsPanel, new object[] { entry });
        }

        /// <summary>
        /// Gets the rectangle of the label at the specified position in the grid.
        /// </summary>
        /// <param name="row">The index of the row to retrieve.</param>
        /// <returns>The Rectangle that represents the label at the specified position.</returns>
        protected Rectangle GetRectangle(int row)
        {
            // PanelIcons draws its icon at the top-left corner of the rectangle returned here.
            return (Rectangle)_viewsPanel.GetType().InvokeMember("GetRectangle", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.NonPublic, null, _viewsPanel, new object[] { row, 1 });
        }

        /// <summary>
        /// Definies a full refresh.
        /// </summary>
        protected void FullRefresh()
        {
            // Called after a default is restored so the rows redraw with their current values.
            _viewsPanel.GetType().InvokeMember("ResetInvalidItems", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.NonPublic, null, _viewsPanel, new object[] { true, 0, -1 });
        }

        #endregion

        private object CurrentComponent
        {
            get { return SelectedObject; }
        }

        private void OnMenuPopup(object sender, EventArgs e)
        {
            ContextMenu menu = (ContextMenu)sender;

            GridItem item = SelectedGridItem;
            // Hides the reset item for no selection, for non-property rows such as categories and
            // for read-only properties.
            if (item == null || item.GridItemType != GridItemType.Property || (item.PropertyDescriptor != null && item.PropertyDescriptor.IsReadOnly))
            {
                menu.MenuItems[0].Visible = false;
                return;
            }

            object value;
            ModelDescriptor modelDescriptor = item.PropertyDescriptor as ModelDescriptor;
            if (modelDescriptor != null)
            {
                // A ModelDescriptor default is offered as-is, without comparing it to the current
                // value.
                value = modelDescriptor.DefaultValue;
            }
            else if (item.PropertyDescriptor != null)
            {
                // Other descriptors hide the item when no ModelValue default exists or the current
                // value already equals it; for example, a default of 0 with a current value of 5
                // keeps the item shown with 0 in its text, while null and null hides it.
                if (!ModelValueAttribute.TryGetDefaultValue(GetComponent(item), item.PropertyDescriptor.Name, out value) || (value != null && value.Equals(item.Value)) || (value == null && item.Value == null))
                {
                    menu.MenuItems[0].Visible = false;
                    return;
                }
            }
            else
            {
                value = null;
            }

            if (value == null)
            {
                // A null default is shown as an empty string in the menu text.
                value = string.Empty;
            }

            menu.MenuItems[0].Visible = true;
            menu.MenuItems[0].Text = string.Format(MessageResources.ResetToDefaultTemplate, value);
        }

        public static object GetComponent(GridItem item)
        {
            // Returns the object that owns the row's property, or null when the item is not an
            // ITypeDescriptorContext.
            ITypeDescriptorContext context = item as ITypeDescriptorContext;
            if (context == null)
            {
                return null;
            }

            return context.Instance;
        }

        private void OnRestoreDefaultValue(object sender, EventArgs e)
        {
            GridItem item = SelectedGridItem;
            if (item == null || item.GridItemType != GridItemType.Property)
            {
                return;
            }

            // Uses the same default lookup as OnMenuPopup; if no default is found, nothing changes
            // and no refresh happens.
            object value = null;
            ModelDescriptor modelDescriptor = item.PropertyDescriptor as ModelDescriptor;
            if (modelDescriptor != null)
            {
                value = modelDescriptor.DefaultValue;
            }
            else if (item.PropertyDescriptor != null && !ModelValueAttribute.TryGetDefaultValue(GetComponent(item), item.PropertyDescriptor.Name, out value))
            {
                return;
            }

            if (item.PropertyDescriptor != null)
            {
                object oldValue = item.PropertyDescriptor.GetValue(GetComponent(item));
                // The default is converted to the property's type before it is set, then
                // PropertyValueChanged is raised with the old value so the handler wired in the
                // constructor revalidates and repaints.
                value = ConvertUtilities.ChangeType(value, item.PropertyDescriptor.PropertyType);
                item.PropertyDescriptor.SetValue(GetComponent(item), value);
                OnPropertyValueChanged(new PropertyValueChangedEventArgs(item, oldValue));
            }

            FullRefresh();
        }

        /// <summary>Raises the <see cref="E:SelectedObjectChanged" />
        /// event.</summary>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        protected override void OnSelectedObjectsChanged(EventArgs e)
        {
            // Exceptions are reported through ExceptionHandler.Current and then rethrown, so
            // callers still see them.
            try
            {
                OnSelectedObjectChangedInternal(e);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        private void OnSelectedObjectChangedInternal(EventArgs e)
        {
            // Base selection handling runs first, then the selected object is validated to update
            // the error label.
            base.OnSelectedObjectsChanged(e);
            ValidateSelectedObject();
        }

        /// <summary>
        /// Sets the browsable attributes.
        /// </summary>
        /// <param name="attributes">The attributes.</param>
        protected void SetBrowsableAttributes(AttributeCollection attributes)
        {
            // BrowsableAttribute(true) is always included and caller attributes are appended; for
            // example, Level Basic with null attributes gives Browsable(true) and
            // ModelLevel(Basic).
            List<Attribute> browsableAttributes = new List<Attribute>();
            browsableAttributes.Add(new BrowsableAttribute(true));
            if (Level != ModelLevel.Reserved)
            {
                browsableAttributes.Add(new ModelLevelAttribute(Level));
            }
            if (attributes != null)
            {
                foreach (Attribute attribute in attributes)
                {
                    browsableAttributes.Add(attribute);
                }
            }
            BrowsableAttributes = new AttributeCollection(browsableAttributes.ToArray());
        }

        /// <summary>
        /// Called when [property value changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyValueChangedEventArgs"/> instance containing the event data.</param>
        protected void OnPropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
        {
            ValidateSelectedObject();

            if (_panelIcons != null)
            {
                _panelIcons.Invalidate();
                _panelIcons.Refresh();
            }
        }

        /// <summary>
        /// Validates the specified property at the specified row.
        /// </summary>
        /// <param name="row">The row index.</param>
        /// <returns>An error message is result is invalid; otherwise, <c>null</c>.</returns>
        protected string ValidateItem(int row)
        {
            // Returns null for a missing row, a row without a descriptor, or a selected object
            // without IDataErrorInfo; otherwise it returns the indexer result for the row's
            // property name.
            GridItem item = GetItem(row);
            if (item == null)
            {
                return null;
            }
            if (item.PropertyDescriptor == null)
            {
                return null;
            }

            IDataErrorInfo errorInfo = SelectedObject as IDataErrorInfo;
            if (errorInfo != null)
            {
                return errorInfo[item.PropertyDescriptor.Name];
            }

            return null;
        }

        /// <summary>
        /// Validates the selected object.
        /// </summary>
        /// <returns><c>true</c> if object is valid; otherwise, <c>false</c>.</returns>
        public bool ValidateSelectedObject()
        {
            // A selected object that does not implement IDataErrorInfo counts as valid; a
            // non-empty Error shows the label with that text as its tooltip and returns false.
            IDataErrorInfo errorInfo = SelectedObject as IDataErrorInfo;
            if (errorInfo != null)
            {
                string message = errorInfo.Error;
                if (!string.IsNullOrEmpty(message))
                {
                    if (_errorButton != null)
                    {
                        _errorButton.ToolTipText = message;
                        _errorButton.Visible = true;
                    }
                    return false;
                }
            }
            if (_errorButton != null)
            {
                _errorButton.Visible = false;
            }
            return true;
        }

        #region Nested type: PanelIcons

        /// <summary>
        /// A transparent panel docked left inside the views control; it starts at zero width so
        /// nothing shows until the first Refresh.
        /// </summary>
        private sealed class PanelIcons : Panel
        {
            private Control _viewsPanel;
            private static readonly Image ErrorIcon = Bitmap;
            private readonly AdvancedPropertyGrid _propertyGrid;

            public PanelIcons(AdvancedPropertyGrid owner, Control viewsPanel)
            {
                _propertyGrid = owner;
                _viewsPanel = viewsPanel;

                Dock = DockStyle.Left;
                Width = 0;
                BackColor = Color.Transparent;
                TabStop = false;
            }

            public override void Refresh()
            {
                // The width is set once, lazily: a 16-pixel-wide icon gives a 16-pixel column.
                if (Width == 0)
                {
                    Width = Bitmap.Width;
                }
                base.Refresh();
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);

                // PropertyCount is read through reflection on each loop check.
                if (_propertyGrid == null || _propertyGrid.PropertyCount == 0)
                {
                    return;
                }

                for (int i = 0; i < _propertyGrid.PropertyCount; i++)
                {
                    string message;
                    try
                    {
                        // A validation exception becomes the message, so that row still gets an
                        // icon and painting goes on for the remaining rows.
                        message = _propertyGrid.ValidateItem(i);
                    }
                    catch (Exception ex)
                    {
                        message = ex.Message;
                    }

                    if (!string.IsNullOrEmpty(message))
                    {
                        Rectangle rc = _propertyGrid.GetRectangle(i);

                        e.Graphics.DrawImage(ErrorIcon, rc.Left, rc.Top);
                    }
                }
            }

            protected override void WndProc(ref Message m)
            {
                // Messages with code 0x210 are answered with a result of -1 and are not passed to
                // default handling; all other messages go to the base.
                if (m.Msg == 0x210)
                {
                    m.Result = new IntPtr(-1);
                    return;
                }
                base.WndProc(ref m);
            }
        }

        #endregion
    }
}
