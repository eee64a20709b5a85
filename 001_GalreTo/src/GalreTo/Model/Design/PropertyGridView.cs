using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model.Design
{
    /// <summary>
    /// Represents a DataGridView control to display object properties.
    /// </summary>
    public partial class PropertyGridView : DataGridView, IServiceProvider, IWindowsFormsEditorService
    {
        #region PropertyGridButton
        /// <summary>
        /// Small button hosted inside the grid that opens a value editor for the current cell. The
        /// grid creates two of them, one for drop-down editors and one for modal dialogs, and shows
        /// at most one at a time.
        /// </summary>
        private class PropertyGridButton : Button
        {
            #region fields
            /// <summary>
            /// Set by the mouse overrides and read in OnPaint to pick the Pressed, Hot or Normal
            /// combo box state.
            /// </summary>
            private bool _mouseDown;
            private bool _mouseOver;
            /// <summary>
            /// When true and visual styles are on, OnPaint draws a themed drop-down arrow over the
            /// standard button face.
            /// </summary>
            private bool _userComboBoxTheme;
            #endregion

            #region ctors
            /// <summary>
            /// Initializes a new instance of the <see cref="PropertyGridView.PropertyGridButton"/> class.
            /// </summary>
            private PropertyGridButton()
            {
                // The button must take focus on click. The drop-down's lost-focus handler checks
                // whether the cursor is over this button to decide whether to close.
                SetStyle(ControlStyles.Selectable, true);
            }
            #endregion

            #region events

            /// <summary>
            /// Raises the <see cref="E:System.Windows.Forms.Control.MouseEnter"/> event.
            /// </summary>
            /// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
            protected override void OnMouseEnter(EventArgs e)
            {
                _mouseOver = true;
                base.OnMouseEnter(e);
            }

            /// <summary>
            /// Raises the <see cref="E:System.Windows.Forms.Control.MouseLeave"/> event.
            /// </summary>
            /// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
            protected override void OnMouseLeave(EventArgs e)
            {
                // The flag is cleared after the base call, so MouseLeave handlers still see the
                // hot state while they run.
                base.OnMouseLeave(e);
                _mouseOver = false;
            }

            /// <summary>
            /// Raises the <see cref="E:System.Windows.Forms.Control.MouseDown"/> event.
            /// </summary>
            /// <param name="e">A <see cref="T:System.Windows.Forms.MouseEventArgs"/> that contains the event data.</param>
            protected override void OnMouseDown(MouseEventArgs e)
            {
                _mouseDown = true;
                base.OnMouseDown(e);
            }

            /// <summary>
            /// Raises the <see cref="E:System.Windows.Forms.Control.MouseUp"/> event.
            /// </summary>
            /// <param name="e">A <see cref="T:System.Windows.Forms.MouseEventArgs"/> that contains the event data.</param>
            protected override void OnMouseUp(MouseEventArgs e)
            {
                // Same ordering as OnMouseLeave: the pressed flag stays set while base MouseUp
                // handlers and the click run.
                base.OnMouseUp(e);
                _mouseDown = false;
            }

            /// <summary>
            /// Raises the <see cref="E:System.Windows.Forms.Control.Paint"/> event.
            /// </summary>
            /// <param name="pevent">A <see cref="T:System.Windows.Forms.PaintEventArgs"/> that contains the event data.</param>
            protected override void OnPaint(PaintEventArgs pevent)
            {
                // The themed arrow is drawn after the base paint so it covers the whole client
                // area, including the image set by the factory.
                base.OnPaint(pevent);
                if (Application.RenderWithVisualStyles && _userComboBoxTheme)
                {
                    System.Windows.Forms.VisualStyles.ComboBoxState state = System.Windows.Forms.VisualStyles.ComboBoxState.Normal;
                    if (_mouseDown)
                        state = System.Windows.Forms.VisualStyles.ComboBoxState.Pressed;
                    else if (_mouseOver)
                        state = System.Windows.Forms.VisualStyles.ComboBoxState.Hot;

                    // Drawn over the full client rectangle (0,0,Width,Height). A resize therefore
                    // needs a repaint, which the Height setters on the button trigger.
                    ComboBoxRenderer.DrawDropDownButton(pevent.Graphics, new Rectangle(0, 0, Width, Height), state);
                }
            }
            #endregion

            #region utilities

            /// <summary>
            /// Write-only; only the combo factory sets it. Invalidate runs only on a real change,
            /// to avoid needless repaints.
            /// </summary>
            private bool UseComboBoxTheme
            {
                set
                {
                    if (_userComboBoxTheme != value)
                    {
                        _userComboBoxTheme = value;
                        Invalidate();
                    }
                }
            }
            #endregion

            /// <summary>
            /// Creates a combo box styled button.
            /// </summary>
            /// <param name="height">The height.</param>
            /// <returns></returns>
            public static PropertyGridButton Factory_ClassField(int height)
            {
                PropertyGridButton button = new PropertyGridButton();
                button.UseComboBoxTheme = true;

                // The icon is loaded from the PropertyGrid assembly's embedded resources and
                // disposed right after conversion. The bitmap returned by ToBitmap is an
                // independent copy owned by the button.
                using (Icon icon = new Icon(typeof(PropertyGrid), "PropertyDesc.ico"))
                {
                    button.Image = icon.ToBitmap();
                }

                button.BackColor = SystemColors.Control;
                button.ForeColor = SystemColors.ControlText;
                // Width matches a vertical scroll bar arrow, so the button looks like a standard
                // combo drop-down. Height comes from the caller and is reset per row by
                // SizeButtons.
                button.Size = new Size(SystemInformation.VerticalScrollBarArrowHeight, height);
                return button;
            }

            /// <summary>
            /// Creates a dialog button.
            /// </summary>
            /// <param name="height">The height.</param>
            /// <returns></returns>
            public static PropertyGridButton Factory(int height)
            {
                PropertyGridButton button = new PropertyGridButton();
                button.BackColor = SystemColors.Control;
                button.ForeColor = SystemColors.ControlText;
                // Unlike the combo variant, the image stays visible because UseComboBoxTheme is
                // left false and OnPaint draws nothing over it.
                button.Image = new Bitmap(typeof(PropertyGrid), "Designer.bmp");
                button.Size = new Size(SystemInformation.VerticalScrollBarArrowHeight, height);
                return button;
            }
        }
        #endregion
        #region ROW
        /// <summary>
        /// Row type used for every grid row. It draws the row's index, right-aligned, in the row
        /// header.
        /// </summary>
        private class ROW : DataGridViewRow
        {
            #region ctors
            /// <summary>
            /// Initializes a new instance of the <see cref="PropertyGridView.ROW"/> class.
            /// </summary>
            public ROW()
            {
            }
            #endregion

            #region overrides
            /// <summary>
            /// Paints the row header section of a row.
            /// </summary>
            /// <param name="graphics">A <see cref="T:System.Drawing.Graphics"/> that represents the graphics used to paint the header cell.</param>
            /// <param name="clipBounds">A <see cref="T:System.Drawing.Rectangle"/> that represents the clip bounds of the header cell.</param>
            /// <param name="rowBounds">A <see cref="T:System.Drawing.Rectangle"/> that represents the bounds for the row that this header cell belongs to.</param>
            /// <param name="rowIndex">The row index of the row that this header cell belongs to.</param>
            /// <param name="rowState">A bitwise combination of <see cref="T:System.Windows.Forms.DataGridViewElementStates"/> constants that specifies the state of the row that this header cell belongs to.</param>
            /// <param name="isFirstDisplayedRow">true to indicate that this row is the first one that is visible on the screen; otherwise, false.</param>
            /// <param name="isLastVisibleRow">true to indicate that this row is the last one that is visible on the screen; otherwise, false.</param>
            /// <param name="paintParts">A bitwise combination of <see cref="T:System.Windows.Forms.DataGridViewPaintParts"/> value that specifies which parts of the row header cell need to be painted.</param>
            protected override void PaintHeader(Graphics graphics, Rectangle clipBounds, Rectangle rowBounds, int rowIndex, DataGridViewElementStates rowState, bool isFirstDisplayedRow, bool isLastVisibleRow, DataGridViewPaintParts paintParts)
            {
                base.PaintHeader(graphics, clipBounds, rowBounds, rowIndex, rowState, isFirstDisplayedRow, isLastVisibleRow, paintParts);

                // The new (placeholder) row gets no number, so numbering covers only rows bound to
                // real items.
                if (rowIndex != this.DataGridView.NewRowIndex)
                {
                    string sText = rowIndex.ToString();
                    SizeF szText = graphics.MeasureString(sText, this.DataGridView.DefaultCellStyle.Font);
                    // Right-aligned with a 2-pixel margin from the header's right edge and
                    // vertically centred. For example, a 40-wide header, 20-high row and 10x12
                    // text gives x = Left + 28 and y = Top + 4.
                    PointF ptText = new PointF(rowBounds.Left + this.DataGridView.RowHeadersWidth - szText.Width - 2, rowBounds.Top + (rowBounds.Height - szText.Height) / 2);
                    graphics.DrawString(sText, this.DataGridView.DefaultCellStyle.Font, Brushes.Black, ptText);
                }
            }
            #endregion
        }
        #endregion
        #region CommandStrip
        /// <summary>
        /// Row-header context menu offering move up, move down and delete on the bound list. Moves
        /// swap items in the binding source; delete goes through the grid rows so OnRowsRemoved
        /// keeps the source in step.
        /// </summary>
        private class CommandStrip : ContextMenuStrip
        {
            #region fields
            private PropertyGridView _gridView;

            private ToolStripMenuItem _upMenu;
            private ToolStripMenuItem _downMenu;
            private ToolStripMenuItem _deleteMenu;
            private ToolStripSeparator _separator;

            /// <summary>
            /// Starts true, matching the initially visible up, down and separator items; the setter
            /// only reacts to changes.
            /// </summary>
            private bool _allowUserToMoveRows = true;
            #endregion
            #region ctors
            /// <summary>
            /// Initializes a new instance of the <see cref="PropertyGridView.CommandStrip"/> class.
            /// </summary>
            /// <param name="gridView">The grid view.</param>
            public CommandStrip(PropertyGridView gridView)
            {
                _gridView = gridView;
                _upMenu = new ToolStripMenuItem("MoveUp", null, new EventHandler(OnMenuUpClick));
                _downMenu = new ToolStripMenuItem("MoveDown", null, new EventHandler(OnMenuDownClick));
                _separator = new ToolStripSeparator();
                this.Items.Add(_upMenu);
                this.Items.Add(_downMenu);
                this.Items.Add(_separator);
                _deleteMenu = new ToolStripMenuItem("Delete", null, new EventHandler(OnMenuDeleteClick));
                this.Items.Add(_deleteMenu);
            }
            #endregion
            #region methods
            /// <summary>
            /// Gets or sets a value indicating whether [allow user to move rows].
            /// </summary>
            /// <value>
            /// 	<c>true</c> if [allow user to move rows]; otherwise, <c>false</c>.
            /// </value>
            public bool AllowUserToMoveRows
            {
                get { return _allowUserToMoveRows; }
                set
                {
                    if (_allowUserToMoveRows == value)
                        return;
                    _allowUserToMoveRows = value;
                    _upMenu.Visible = value;
                    _downMenu.Visible = value;
                    _separator.Visible = value;
                }
            }

            /// <summary>
            /// Uses the first selected row. With MultiSelect off there is at most one, but the
            /// collection must not be empty or the indexer throws. Returns -1 for the new-row
            /// placeholder, which has no item behind it.
            /// </summary>
            private int GetSelectedRowIndex()
            {
                int iIndex = _gridView.SelectedRows[0].Index;
                if (iIndex == _gridView.NewRowIndex)
                {
                    return -1;
                }
                return iIndex;
            }

            /// <summary>
            /// Called when [menu up click].
            /// </summary>
            /// <param name="sender">The source of the event.</param>
            /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
            private void OnMenuUpClick(object sender, EventArgs e)
            {
                int iIndex = GetSelectedRowIndex();
                // Row 0 has nothing above it to swap with.
                if (iIndex < 0 || iIndex == 0)
                    return;

                MoveRow(iIndex);
                // Selection follows the item to its new position one row up.
                _gridView.SelectRowAt(iIndex - 1);
            }

            /// <summary>
            /// Swaps the items at iIndex and iIndex - 1 in the binding source, so iIndex must be at
            /// least 1 and below Count. The grid rows stay; the cells read their values from the
            /// source by index.
            /// </summary>
            private void MoveRow(int iIndex)
            {
                object oTemp = _gridView._bindingSource[iIndex];
                _gridView._bindingSource[iIndex] = _gridView._bindingSource[iIndex - 1];
                _gridView._bindingSource[iIndex - 1] = oTemp;
            }

            /// <summary>
            /// Called when [menu down click].
            /// </summary>
            /// <param name="sender">The source of the event.</param>
            /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
            private void OnMenuDownClick(object sender, EventArgs e)
            {
                int iIndex = GetSelectedRowIndex();
                if (iIndex < 0 || iIndex + 1 >= _gridView._bindingSource.Count)
                    return;
                // MoveRow swaps with the previous index, so moving down is done by swapping the
                // next row with this one. For example, selection 2 swaps items 3 and 2 and then
                // selects row 3.
                iIndex = iIndex + 1;
                MoveRow(iIndex);
                _gridView.SelectRowAt(iIndex);
            }

            /// <summary>
            /// Called when [menu delete click].
            /// </summary>
            /// <param name="sender">The source of the event.</param>
            /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
            private void OnMenuDeleteClick(object sender, EventArgs e)
            {
                int iIndex = GetSelectedRowIndex();
                if (iIndex < 0)
                    return;

                // Removing the grid row raises OnRowsRemoved, which removes the matching source
                // item when _listen is set.
                _gridView.Rows.RemoveAt(iIndex);

                if (_gridView.Rows.Count > 0)
                {
                    // After removal, the row now at iIndex is the old next row. If it is the
                    // new-row placeholder, the selection falls back to the row above, or to
                    // nothing when the list became empty.
                    if (iIndex < _gridView.NewRowIndex)
                    {
                        _gridView.SelectRowAt(iIndex);
                    }
                    else if (iIndex > 0)
                    {
                        _gridView.SelectRowAt(iIndex - 1);
                    }
                }
            }
            #endregion
            #region overrides

            /// <summary>
            /// Raises the <see cref="E:Opening"/> event.
            /// </summary>
            /// <param name="e">A <see cref="T:System.ComponentModel.CancelEventArgs"/> that contains the event data.</param>
            protected override void OnOpening(CancelEventArgs e)
            {
                // Base runs first so Opening handlers still see the event. Cancelling afterwards
                // suppresses the menu.
                base.OnOpening(e);

                // Uses the live cursor position because the menu may open from the keyboard, where
                // no click point is passed in. The menu only shows over a row header of a real
                // row.
                Point absolute = _gridView.PointToClient(Cursor.Position);
                DataGridView.HitTestInfo hitTest = _gridView.HitTest(absolute.X, absolute.Y);
                if (hitTest.Type != DataGridViewHitTestType.RowHeader || hitTest.RowIndex == _gridView.NewRowIndex)
                {
                    e.Cancel = true;
                    return;
                }

                // Move Up is disabled on the first row and Move Down on the last real row (the one
                // just above the placeholder). The click handlers guard again because the
                // selection may differ from the clicked row.
                if (hitTest.RowIndex == 0)
                {
                    _upMenu.Enabled = false;
                }
                else
                {
                    _upMenu.Enabled = true;
                }

                if (hitTest.RowIndex == _gridView.NewRowIndex - 1)
                {
                    _downMenu.Enabled = false;
                }
                else
                {
                    _downMenu.Enabled = true;
                }
            }
            #endregion
        }
        #endregion

        #region CELL
        /// <summary>
        /// Text cell whose value lives in the bound item through the column's PropertyDescriptor,
        /// not in the grid. When text cannot be converted to the property type, it is held in
        /// _object with _edit set, so the user's raw input stays visible and can be flagged as
        /// invalid.
        /// </summary>
        private class CELL : DataGridViewTextBoxCell
        {
            #region fields
            /// <summary>
            /// Raw, not-yet-convertible input; only meaningful while _edit is true.
            /// </summary>
            private object _object;
            private bool _edit;
            #endregion

            #region ctors

            /// <summary>
            /// Initializes a new instance of the <see cref="CELL"/> class.
            /// </summary>
            public CELL()
            {
                // Null must stay null both ways, so an empty cell maps to a null property value
                // rather than to DBNull or an empty string.
                Style.NullValue = null;
                Style.DataSourceNullValue = null;
            }

            /// <summary>
            /// Gets the <see cref="System.Type"/> of the underlying editing control.
            /// </summary>
            /// <value></value>
            /// <returns>A <see cref="System.Type"/> that represents the type of the editing control that is used with this cell.</returns>
            public override Type EditType
            {
                // Custom editing control that can report a null formatted value after the text is
                // cleared.
                get { return typeof(DataGridViewEditTextBoxControl); }
            }

            public PropertyGridColumn PGCOLUMN
            {
                get { return (PropertyGridColumn)OwningColumn; }
            }

            public ROW PGROW
            {
                get { return (ROW)OwningRow; }
            }

            public ROW DBROW
            {
                // Looks the row up through the grid by index instead of OwningRow. Returns null
                // for shared or unattached cells, whose RowIndex is -1.
                get { return (RowIndex < 0) ? null : (ROW)PGGRIDVIEW.Rows[RowIndex]; }
            }

            /// <summary>
            /// Commits the edit.
            /// </summary>
            public void CommitEdit()
            {
                // A cell holding unconvertible input is reset to the bound value: the pending raw
                // input is dropped and a value-change is raised so the grid repaints and
                // DataChanged fires.
                if (_edit)
                {
                    _object = null;
                    _edit = false;
                    RaiseCellValueChanged(new DataGridViewCellEventArgs(ColumnIndex, PGROW.Index)); // this is not automatically done by DataGridView
                }
            }

            private PropertyGridView PGGRIDVIEW
            {
                get { return (PropertyGridView)DataGridView; }
            }

            /// <summary>
            /// Gets the <see cref="System.Type"/> of the value that the cell contains.
            /// </summary>
            /// <value></value>
            /// <returns>A <see cref="System.Type"/> that represents the type of the value that the cell contains.</returns>
            public override Type ValueType
            {
                get { return PGCOLUMN.Descriptor.PropertyType; }
            }

            /// <summary>
            /// Gets a value indicating whether the cell is read-only.
            /// </summary>
            /// <value></value>
            /// <returns>true if the cell is read-only; otherwise, false.</returns>
            public override bool ReadOnly
            {
                get { return PGCOLUMN.ReadOnly; }
            }
            #endregion

            #region methods

            /// <summary>
            /// Gets the value of an ErrorTextNeeded event.
            /// </summary>
            /// <param name="rowIndex">The index of the row for which the error text is being requested.</param>
            /// <returns>
            /// Returns the error message string associated with the specified row, if one exists.
            /// </returns>
            protected override string GetErrorText(int rowIndex)
            {
                // Error text is computed on demand from the current value each time the grid asks,
                // so no ErrorText has to be stored or cleared.
                string text = ValidateCell(rowIndex);
                return text;
            }

            /// <summary>
            /// Builds the message prefix. Fixed strings are fetched from the handler: one when
            /// there is no value (pending input while editing, the bound value otherwise), and
            /// another placed on each side of the text.
            /// </summary>
            private string GetDisplayText(object text)
            {
                if (_edit)
                {
                    if (_object == null)
                        return SytaRa.License.Handler.GetValue<string>(2590, Assembly.GetExecutingAssembly());
                }
                else
                {
                    if (Value == null)
                        return SytaRa.License.Handler.GetValue<string>(2590, Assembly.GetExecutingAssembly());
                }

                return SytaRa.License.Handler.GetValue<string>(1594, Assembly.GetExecutingAssembly()) + text + SytaRa.License.Handler.GetValue<string>(1594, Assembly.GetExecutingAssembly());
            }

            private string ValidateCell(int rowIndex)
            {
                // No error for shared cells, the new-row placeholder or read-only columns.
                if (rowIndex < 0 || rowIndex == PGGRIDVIEW.NewRowIndex || ReadOnly)
                    return null;

                IDataErrorInfo model;
                string column;
                // The item's own IDataErrorInfo takes priority. A non-null message for this
                // property is returned unchanged, even if the value itself converts.
                if (PGGRIDVIEW._bindingSource.Count > rowIndex)
                {
                    model = PGGRIDVIEW._bindingSource[rowIndex] as IDataErrorInfo;
                    if (model != null)
                    {
                        column = model[PGCOLUMN.Descriptor.Name];
                        if (column != null)
                            return column;
                    }
                }

                object str = PGGRIDVIEW.DataRow(rowIndex).Cells[PGCOLUMN.Index].FormattedValue;
                object obj = PGGRIDVIEW.DataRow(rowIndex).Cells[PGCOLUMN.Index].Value;

                // Subclasses can bypass all type checking here and only run their own
                // ValidateCell.
                if (PGGRIDVIEW.ForceCellValid(this))
                {
                    return PGGRIDVIEW.ValidateCell(this);
                }

                // A value already of the property type, or null for a reference type, is valid as
                // far as type goes. Only the subclass validation remains.
                if (obj != null)
                {
                    if (ValueType.IsAssignableFrom(obj.GetType()))
                    {
                        return PGGRIDVIEW.ValidateCell(this);
                    }
                }
                else if (!ValueType.IsValueType)
                {
                    return PGGRIDVIEW.ValidateCell(this);
                }

                // Next tries the property's TypeConverter. Any exception counts as not converted,
                // and the code moves on to TryChangeType.
                DataGridViewCellContext cc;
                if (PGCOLUMN.Descriptor.Converter != null && PGCOLUMN.Descriptor.Converter.CanConvertTo(ValueType))
                {
                    cc = new DataGridViewCellContext(PGGRIDVIEW, this);
                    try
                    {
                        // A null for a value type counts as valid by creating the default
                        // instance, e.g. 0 for int.
                        if (ValueType.IsValueType && obj == null)
                        {
                            obj = Activator.CreateInstance(ValueType); // new struct 
                        }
                        else
                        {
                            obj = PGCOLUMN.Descriptor.Converter.ConvertTo(cc, null, obj, ValueType);
                        }
                        return PGGRIDVIEW.ValidateCell(this);
                    }
                    catch { }
                }

                if (ConvertUtilities.TryChangeType(obj, ValueType, null, out obj))
                {
                    return PGGRIDVIEW.ValidateCell(this);
                }

                // Subclass error text is used before the generic messages.
                string errorText = PGGRIDVIEW.GetCellErrorText(this);
                if (errorText != null)
                {
                    return errorText;
                }

                string text = GetDisplayText(str);

                // Culture and encoding columns get their own messages. No value means no error
                // here.
                if (ValueType == typeof(CultureInfo))
                {
                    if (_edit)
                    {
                        if (_object == null)
                            return null;
                    }
                    else
                    {
                        if (Value == null)
                            return null;
                    }

                    return text + DesignResources.InvalidCulture;
                }

                if (ValueType == typeof(Encoding))
                {
                    if (_edit)
                    {
                        if (_object == null)
                            return null;
                    }
                    else
                    {
                        if (Value == null)
                            return null;
                    }

                    return text + DesignResources.InvalidEncoding;
                }

                // Generic message, e.g. prefix + DesignResources.Invalid + "Int32" + ".".
                return text + DesignResources.Invalid + ValueType.Name + ".";
            }

            /// <summary>
            /// Gets a value stored in the cell.
            /// </summary>
            /// <param name="rowIndex">The row index of the cell value to retrieve.</param>
            /// <returns>The data stored in the specified cell.</returns>
            protected override object GetValue(int rowIndex)
            {
                // Returns null for shared cells, the placeholder row and any index past the
                // source's end. This can happen briefly while rows and source items are out of
                // step.
                if (rowIndex < 0)
                    return null;

                if (rowIndex == PGGRIDVIEW.NewRowIndex)
                    return null;

                if (PGGRIDVIEW._bindingSource.Count <= rowIndex)
                    return null;

                return PGCOLUMN.Descriptor.GetValue(PGGRIDVIEW._bindingSource[rowIndex]);
            }

            /// <summary>
            /// Sets a value in the cell.
            /// </summary>
            /// <param name="rowIndex">The row index of the cell.</param>
            /// <param name="value">The new value of the cell.</param>
            /// <returns>
            /// 	<b>true</b> if the value was parsed successfully; otherwise <b>false</b>.
            /// </returns>
            protected override bool SetValue(int rowIndex, object value)
            {
                // PGCOLUMN is null while the cell has no owning column.
                if (PGCOLUMN == null)
                {
                    return false;
                }

                object obj = GetValue(rowIndex);

                // Unchanged values, including null to null, only clear the pending state. No
                // change event is raised, so DataChanged does not fire on no-op edits.
                if (obj == null)
                {
                    if (value == null)
                    {
                        _edit = false;
                        return true;
                    }
                }
                else if (obj.Equals(value))
                {
                    _edit = false;
                    return true;
                }

                // try to set the value.
                if (value != null)
                {
                    object convertedValue;

                    // Converter path first. On success the property is written and the change
                    // event raised right away; exceptions fall through to TryChangeType.
                    if (PGCOLUMN.Descriptor.Converter != null && PGCOLUMN.Descriptor.Converter.CanConvertTo(ValueType))
                    {
                        DataGridViewCellContext cc = new DataGridViewCellContext(PGGRIDVIEW, this);
                        try
                        {
                            convertedValue = PGCOLUMN.Descriptor.Converter.ConvertTo(cc, null, value, ValueType);
                            _object = null;
                            _edit = false;
                            // Editing the placeholder row (index == Count) first creates the item,
                            // with its defaults applied, so the indexer below finds it.
                            if (rowIndex == PGGRIDVIEW._bindingSource.Count)
                            {
                                PGGRIDVIEW.AddNew();
                            }
                            PGCOLUMN.Descriptor.SetValue(PGGRIDVIEW._bindingSource[rowIndex], convertedValue);
                            this.RaiseCellValueChanged(new DataGridViewCellEventArgs(ColumnIndex, rowIndex));
                            return true;
                        }
                        catch { }
                    }

                    if (ConvertUtilities.TryChangeType(value, ValueType, null, out convertedValue))
                    {
                        if (rowIndex == PGGRIDVIEW._bindingSource.Count)
                            PGGRIDVIEW.AddNew();
                        PGCOLUMN.Descriptor.SetValue(PGGRIDVIEW._bindingSource[rowIndex], convertedValue);
                        _edit = false;
                    }
                    else
                    {
                        // Unconvertible input is kept, not discarded. It shows through
                        // PrivGetFormattedValue and is reported by ValidateCell until corrected or
                        // committed.
                        _object = value;
                        _edit = true;
                    }
                }
                else
                {
                    if (rowIndex == PGGRIDVIEW._bindingSource.Count)
                        PGGRIDVIEW.AddNew();
                    PGCOLUMN.Descriptor.SetValue(PGGRIDVIEW._bindingSource[rowIndex], null);
                    _edit = false;
                }

                // Raised even for pending, unconvertible input, so the grid marks data as changed
                // and repaints the error.
                this.RaiseCellValueChanged(new DataGridViewCellEventArgs(ColumnIndex, rowIndex));
                return true;
            }

            /// <summary>
            /// Gets the formatted value of the cell.
            /// </summary>
            /// <param name="value">The <see cref="T:System.Object"/> to be formatted.</param>
            /// <param name="rowIndex">The index of the cell's parent row.</param>
            /// <param name="cellStyle">A <see cref="T:System.Windows.Forms.DataGridViewCellStyle"/> in effect for the cell.</param>
            /// <param name="valueTypeConverter">A <see cref="T:System.ComponentModel.TypeConverter"/> associated with the value type that provides custom conversion to the formatted value type, or a null reference (Nothing in Visual Basic) if one does not exist.</param>
            /// <param name="formattedValueTypeConverter">A <see cref="T:System.ComponentModel.TypeConverter"/> associated with the formatted value type that provides custom conversion from the value type, or a null reference (Nothing in Visual Basic) if one does not exist.</param>
            /// <param name="context">The <see cref="T:System.Windows.Forms.DataGridViewDataErrorContexts"/> being used to request a formatted value.</param>
            /// <returns>The formatted value of the cell.</returns>
            protected override object GetFormattedValue(
                object value,
                int rowIndex,
                ref DataGridViewCellStyle cellStyle,
                TypeConverter valueTypeConverter,
                TypeConverter formattedValueTypeConverter,
                DataGridViewDataErrorContexts context)
            {
                object obj = PrivGetFormattedValue(value, rowIndex, ref cellStyle, valueTypeConverter, formattedValueTypeConverter, context);
                return obj;
            }

            private object PrivGetFormattedValue(
                object value,
                int rowIndex,
                ref DataGridViewCellStyle cellStyle,
                TypeConverter valueTypeConverter,
                TypeConverter formattedValueTypeConverter,
                DataGridViewDataErrorContexts context)
            {
                // Pending raw input is shown as typed, skipping all formatting.
                if (_edit)
                {
                    return _object;
                }
                if (ValueType == typeof(Encoding))
                {
                    valueTypeConverter = new EncodingConverter();
                }
                // Cultures display by their Name, e.g. "fr-FR". Null shows as null, so the grid's
                // null text applies.
                if (ValueType == typeof(CultureInfo))
                {
                    if (value == null)
                        return null;

                    CultureInfo ci = ConvertUtilities.ChangeType<CultureInfo>(value);
                    return ci.Name;
                }

                // The property's converter replaces any converter passed in, including the
                // EncodingConverter set just above.
                valueTypeConverter = PGCOLUMN.Descriptor.Converter;
                if (valueTypeConverter != null && valueTypeConverter.CanConvertTo(FormattedValueType))
                {
                    DataGridViewCellContext cc = new DataGridViewCellContext(PGGRIDVIEW, this);
                    return valueTypeConverter.ConvertTo(cc, null, value, FormattedValueType);
                }
                return base.GetFormattedValue(value, rowIndex, ref cellStyle, valueTypeConverter, formattedValueTypeConverter, context);
            }

            /// <summary>
            /// Converts a cell's contents to a value with the specified type.
            /// </summary>
            /// <param name="formattedValue">The <see cref="T:System.Object"/> to be converted.</param>
            /// <param name="cellStyle">A <see cref="T:System.Windows.Forms.DataGridViewCellStyle"/> in effect for the cell.</param>
            /// <param name="formattedValueTypeConverter">A <see cref="T:System.ComponentModel.TypeConverter"/> associated with the formatted value type that provides custom conversion to the value type, or a null reference (Nothing in Visual Basic) if one does not exist.</param>
            /// <param name="valueTypeConverter">A <see cref="T:System.ComponentModel.TypeConverter"/> associated with the value type that provides custom conversion from the formatted value type, or a null reference (Nothing in Visual Basic) if one does not exist.</param>
            /// <returns>
            /// The <see cref="T:System.Object"/> that results from the conversion.
            /// </returns>
            public override object ParseFormattedValue(
                object formattedValue,
                DataGridViewCellStyle cellStyle,
                TypeConverter formattedValueTypeConverter,
                TypeConverter valueTypeConverter)
            {
                object obj;

                // Returns the input unchanged when it cannot be converted, so SetValue receives
                // the raw text and can keep it as pending input.
                if (ConvertUtilities.TryChangeType(formattedValue, ValueType, null, out obj))
                    return obj;
                return formattedValue;
            }

            /// <summary>
            /// Get the error icon bounds given the specified graphics, cell style and row index.
            /// </summary>
            /// <param name="graphics"></param>
            /// <param name="cellStyle"></param>
            /// <param name="rowIndex"></param>
            /// <returns></returns>
            protected override Rectangle GetErrorIconBounds(Graphics graphics, DataGridViewCellStyle cellStyle, int rowIndex)
            {
                Rectangle error = base.GetErrorIconBounds(graphics, cellStyle, rowIndex);
                // Only the current cell shows an editor button, so only there is the error icon
                // shifted left by the button width to stay visible.
                if (PGGRIDVIEW.ButtonNeeded(ColumnIndex) && (PGGRIDVIEW.CurrentCellExtended == this))
                {
                    error.X -= PGGRIDVIEW._classFieldButton.Width;
                }
                return error;
            }

            /// <summary>
            /// Paints the specified graphics.
            /// </summary>
            /// <param name="graphics">The graphics.</param>
            /// <param name="clipBounds">The clip bounds.</param>
            /// <param name="cellBounds">The cell bounds.</param>
            /// <param name="rowIndex">Index of the row.</param>
            /// <param name="cellState">State of the cell.</param>
            /// <param name="value">The value.</param>
            /// <param name="formattedValue">The formatted value.</param>
            /// <param name="errorText">The error text.</param>
            /// <param name="cellStyle">The cell style.</param>
            /// <param name="advancedBorderStyle">The advanced border style.</param>
            /// <param name="paintParts">The paint parts.</param>
            protected override void Paint(Graphics graphics,
                Rectangle clipBounds,
                Rectangle cellBounds,
                int rowIndex,
                DataGridViewElementStates cellState,
                object value,
                object formattedValue,
                string errorText,
                DataGridViewCellStyle cellStyle,
                DataGridViewAdvancedBorderStyle advancedBorderStyle,
                DataGridViewPaintParts paintParts)
            {
                base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState,
                    value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);

                // Null text is drawn over empty cells of real rows, in NullBrush. It is skipped
                // for pending input, whose text the base paint already shows.
                if (!_edit)
                {
                    if (rowIndex >= 0 &&
                        rowIndex < PGGRIDVIEW.NewRowIndex &&
                        !string.IsNullOrEmpty(PGGRIDVIEW.NullText) &&
                        value == cellStyle.NullValue)
                    {
                        SizeF szText = graphics.MeasureString(PGGRIDVIEW.NullText, cellStyle.Font);
                        PointF ptText = new PointF(cellBounds.Left, cellBounds.Top + (cellBounds.Height - szText.Height) / 2);
                        graphics.DrawString(PGGRIDVIEW.NullText, cellStyle.Font, PGGRIDVIEW.NullBrush, ptText);
                    }
                }
            }
            #endregion
        }
        #endregion
        #region TEXTBOX

        /// <summary>
        /// Editing text box that reports null, not an empty string, after its value was set to null
        /// and before the user types anything.
        /// </summary>
        private class DataGridViewEditTextBoxControl : DataGridViewTextBoxEditingControl
        {
            private bool _dbnull;

            /// <summary>
            /// Returns the current value of the editing control.
            /// </summary>
            /// <param name="context">A bitwise combination of <see cref="T:System.Windows.Forms.DataGridViewDataErrorContexts"/> values describing the context in which the fully qualified value is needed.</param>
            /// <returns>
            /// An <see cref="T:System.Object"/> that represents the formatted value of the editing control.
            /// </returns>
            public override object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
            {
                if (_dbnull)
                {
                    return null;
                }
                return base.GetEditingControlFormattedValue(context);
            }

            /// <summary>
            /// Raises the <see cref="E:System.Windows.Forms.TextBox.TextChanged"/> event.
            /// </summary>
            /// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
            protected override void OnTextChanged(EventArgs e)
            {
                // Exceptions from TextChanged handlers are swallowed so typing never fails the
                // edit.
                try
                {
                    base.OnTextChanged(e);
                }
                catch (Exception)
                {
                }

                // Only non-empty text clears the null flag. Clearing the text after a null
                // assignment keeps reporting null.
                if (!string.IsNullOrEmpty(this.Text))
                {
                    _dbnull = false;
                }
            }

            /// <summary>
            /// Gets or sets the value associated with the control.
            /// </summary>
            /// <value></value>
            /// <returns>
            /// An <see cref="T:System.Object"/> that represents the value associated with the control.
            /// </returns>
            public override object EditingControlFormattedValue
            {
                get
                {
                    return base.EditingControlFormattedValue;
                }
                set
                {
                    base.EditingControlFormattedValue = value;
                    // Remembers whether the grid loaded a null, so an untouched editor commits
                    // null back instead of "".
                    _dbnull = (value == null);
                }
            }
        }
        #endregion

        /// <summary>
        /// Gets or sets the current cell.
        /// </summary>
        /// <value>The current cell.</value>
        private CELL CurrentCellExtended
        {
            // Cast throws if CurrentCell is not a CELL; every generated column uses CELL as its
            // template.
            get { return (CELL)CurrentCell; }
            set { CurrentCell = value; }
        }

        // custom cells

        private ROW DataRow(int rowIndex)
        {
            return (ROW)Rows[rowIndex];
        }

        private CELL DataCell(DataGridViewCellEventArgs e)
        {
            return DataCell(e.ColumnIndex, e.RowIndex);
        }

        private CELL DataCell(int columnIndex, int rowIndex)
        {
            return (CELL)Rows[rowIndex].Cells[columnIndex];
        }

        private PropertyGridColumn DataColumn(int columnIndex)
        {
            return (PropertyGridColumn)Columns[columnIndex];
        }

        #region fields
        /// <summary>
        /// Guards the row add/remove handlers so grid rows built from the source are not mirrored
        /// back into it. Off while Data is being rebuilt and after Dispose starts.
        /// </summary>
        private bool _listen;
        private BindingSource _bindingSource;
        private readonly PropertyGridButton _classFieldButton;
        private readonly PropertyGridButton _comboButton;
        private readonly DropDownControl _control;
        private bool _modified;
        #endregion
        #region ctors


        /// <summary>
        /// Initializes a new instance of <see cref="PropertyGridView"/>.
        /// </summary>
        public PropertyGridView()
        {
            ColumnSortMode = DataGridViewColumnSortMode.NotSortable;
            AutoGenerateColumns = false;
            MultiSelect = false;
            ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableWithoutHeaderText;

            // Button height comes from a value fetched from the handler. Real heights are set per
            // row by SizeButtons on cell entry.
            _classFieldButton = PropertyGridButton.Factory(SytaRa.License.Handler.GetValue<int>(2060, Assembly.GetExecutingAssembly()));
            // Both buttons share one click handler; the column's editor decides between drop-down
            // and dialog.
            _classFieldButton.Click += new EventHandler(ed_EditButtonClick);
            _classFieldButton.Visible = false;
            // Hosted as child controls of the grid and positioned over the current cell's right
            // edge.
            this.Controls.Add(_classFieldButton);

            _comboButton = PropertyGridButton.Factory_ClassField(SytaRa.License.Handler.GetValue<int>(2060, Assembly.GetExecutingAssembly()));
            _comboButton.Click += new EventHandler(ed_EditButtonClick);
            _comboButton.Visible = false;
            this.Controls.Add(_comboButton);

            _control = new DropDownControl(this);

            this.ContextMenuStrip = new CommandStrip(this);

            NullText = DesignResources.NullText;

            // Every row the grid creates, including the placeholder, is a ROW, which the casts in
            // DataRow and CELL rely on.
            RowTemplate = new ROW();
        }
        #endregion
        #region events
        private event EventHandler _DataChanged;
        /// <summary>
        /// Occurs when [data changed].
        /// </summary>
        public event EventHandler DataChanged
        {
            // Synchronized accessors lock the instance while the handler list changes.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                _DataChanged += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                _DataChanged -= value;
            }
        }
        #endregion
        #region overrides

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="T:System.Windows.Forms.DataGridView"/> and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Stops row-removal handlers from deleting source items while base disposal tears down
            // the rows.
            _listen = false;
            base.Dispose(disposing);
            // The brush is disposed even if the caller supplied it through NullBrush.
            if (_nullBrush != null)
            {
                _nullBrush.Dispose();
                _nullBrush = null;
            }
        }

        /// <summary>
        /// Gets the data source.
        /// </summary>
        /// <value>The data source.</value>
        protected BindingSource BindingSource
        {
            get
            {
                return _bindingSource;
            }
        }

        /// <summary>
        /// Gets the cell error text.
        /// </summary>
        /// <param name="cell">The cell.</param>
        /// <returns></returns>
        protected virtual string GetCellErrorText(DataGridViewCell cell)
        {
            return null;
        }

        /// <summary>
        /// Forces the cell valid.
        /// </summary>
        /// <param name="cell">The cell.</param>
        /// <returns></returns>
        protected virtual bool ForceCellValid(DataGridViewCell cell)
        {
            return false;
        }

        /// <summary>
        /// Validates the cell.
        /// </summary>
        /// <param name="cell">The cell.</param>
        /// <returns></returns>
        protected virtual string ValidateCell(DataGridViewCell cell)
        {
            return null;
        }

        /// <summary>
        /// Determines whether is data valid.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if is data valid; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool IsDataValid
        {
            get
            {
                // Unchanged data counts as valid without checking the rows.
                if (!this.DataHasChanged)
                    return true;

                foreach (DataGridViewRow item in this.Rows)
                {
                    if (item.Index == this.NewRowIndex)
                        continue;
                    // The placeholder row is skipped. Row errors and per-cell ErrorText are both
                    // checked, so error text set by outside code also counts.
                    if (!string.IsNullOrEmpty(item.GetErrorText(item.Index)))
                        return false;
                    foreach (DataGridViewCell cell in item.Cells)
                    {
                        if (!string.IsNullOrEmpty(cell.ErrorText))
                            return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the data has changed.
        /// </summary>
        public bool DataHasChanged
        {
            get
            {
                return _modified;
            }
            internal set
            {
                _modified = value;
            }
        }

        /// <summary>
        /// Shown in grey over empty cells of real rows. An empty value turns this off.
        /// </summary>
        private string _nullText;
        /// <summary>
        /// Gets or sets the string text to display for null values.
        /// </summary>
        /// <value></value>
        public string NullText
        {
            get
            {
                return _nullText;
            }
            set
            {
                _nullText = value;
            }
        }

        private Brush _nullBrush;
        /// <summary>
        /// Gets or sets the brush to use for null values.
        /// </summary>
        /// <value></value>
        public Brush NullBrush
        {
            get
            {
                if (_nullBrush == null)
                {
                    _nullBrush = new SolidBrush(Color.Gray);
                }
                return _nullBrush;
            }
            set
            {
                // The brush it replaces is not disposed here.
                if (_nullBrush == value)
                    return;
                _nullBrush = value;
            }
        }

        /// <summary>
        /// Called when [data changed].
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected internal virtual void OnDataChanged(object sender, EventArgs e)
        {
            // Any data event marks the grid modified, including row adds and removes.
            DataHasChanged = true;
            EventHandler eh = _DataChanged;
            if (eh != null)
                eh(sender, e);
        }
        #endregion

        #region IWindowsFormsEditorService Members

        private void CloseDropDown()
        {
            ((IWindowsFormsEditorService)this).CloseDropDown();
        }

        void IWindowsFormsEditorService.CloseDropDown()
        {
            _control.Visible = false;
        }

        /// <summary>
        /// Blocks until the drop-down closes, because SetUp runs its own message loop. The editor's
        /// EditValue then continues with the chosen value. Exceptions during display are swallowed.
        /// </summary>
        void IWindowsFormsEditorService.DropDownControl(Control control)
        {
            try
            {
                CELL selectedCell = this.CurrentCellExtended;
                Rectangle cellBounds = GetCellDisplayRectangle(
                      selectedCell.OwningColumn.Index,
                      selectedCell.OwningRow.Index,
                      true);
                // Attached only for the modal span of SetUp and detached afterwards, so hosted
                // controls reused by editors do not collect handlers.
                control.LostFocus += new EventHandler(control_LostFocus); // control is not focusable, for some reason the editor loses the focus
                _control.SetUp(control, selectedCell.Style.Font, cellBounds);
                control.LostFocus -= new EventHandler(control_LostFocus);
            }
            catch (Exception)
            {
            }
        }

        private void control_LostFocus(object sender, EventArgs e)
        {
            if (_comboButton.Visible)
            {
                // A click on the combo button is left alone, because its click handler already
                // closes the open drop-down. Closing here as well would reopen it.
                bool acceptable = _comboButton.ClientRectangle.Contains(_comboButton.PointToClient(Cursor.Position)); // basically if the button is hit do nothing, since it will close the drop down
                if (!acceptable)
                {
                    CloseDropDown();
                }
            }
        }

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        /// <param name="dialog">The dialog.</param>
        /// <returns></returns>
        System.Windows.Forms.DialogResult IWindowsFormsEditorService.ShowDialog(Form dialog)
        {
            if (dialog == null)
            {
                throw new ArgumentNullException("dialog");
            }

            // A centred dialog the same size as the top-level window would cover it exactly, so it
            // is offset 2 pixels down and right from the window's location.
            if (dialog.StartPosition == FormStartPosition.CenterScreen)
            {
                Control parent = this;
                while (parent.Parent != null)
                    parent = parent.Parent;
                if (parent.Size.Equals(dialog.Size))
                {
                    dialog.StartPosition = FormStartPosition.Manual;
                    Point p = parent.Location;
                    p.Offset(2, 2);
                    dialog.Location = p;
                }
            }

            // remember the focused window to restore it after the dialog
            IntPtr ptr = DropDownControl.GetFocus();

            DialogResult result;
            IUIService uiService = (IUIService)this.GetService(typeof(IUIService));
            // A designer IUIService, when present, owns dialog display; otherwise the dialog is
            // shown modal to this grid.
            if (uiService != null)
            {
                result = uiService.ShowDialog(dialog);
            }
            else
            {
                result = dialog.ShowDialog(this);
            }

            // restore the focused window
            if (ptr != IntPtr.Zero)
                DropDownControl.SetFocus(ptr);
            return result;
        }

        /// <summary>
        /// Gets the service object of the specified type.
        /// </summary>
        /// <param name="serviceType">An object that specifies the type of service object to get.</param>
        /// <returns>
        /// A service object of type serviceType.
        /// </returns>
        object IServiceProvider.GetService(Type serviceType)
        {
            return GetService(serviceType);
        }

        /// <summary>
        /// Gets the specified service.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <returns></returns>
        protected override object GetService(Type service)
        {
            // Editors ask the context for IWindowsFormsEditorService, and the context forwards
            // here, so the grid itself serves drop-downs and dialogs.
            if (service == typeof(IWindowsFormsEditorService))
                return this;
            return base.GetService(service);
        }

        #endregion

        #region grid behavior

        /// <summary>
        /// Sorts the contents of the control using the specified column.
        /// </summary>
        /// <param name="dataGridViewColumn">The column to sort by.</param>
        /// <param name="direction">The sort direction.</param>
        public override void Sort(DataGridViewColumn dataGridViewColumn, ListSortDirection direction)
        {
            PropertyGridColumn column = dataGridViewColumn as PropertyGridColumn;
            if (column != null)
            {
                IBindingList list = _bindingSource.List as IBindingList;
                if (list != null)
                {
                    // The underlying list is sorted when it supports IBindingList; ApplySort
                    // throws if that list does not support sorting. Base Sort then runs too.
                    list.ApplySort(column.Descriptor, direction);
                }
            }
            base.Sort(dataGridViewColumn, direction);
        }

        /// <summary>
        /// Toggles: a second click while the drop-down is open only closes it.
        /// </summary>
        private void ed_EditButtonClick(object sender, EventArgs e)
        {
            if (_control.Visible)
            {
                CloseDropDown();
                return;
            }

            CELL cell = CurrentCellExtended;
            if (cell == null || cell.PGCOLUMN.Editor == null)
                return;

            // Editing from the placeholder adds a real row first. Adding before the placeholder
            // shifts it down, so the cell one row up is the new row's cell. The current cell moves
            // there without validation.
            if (cell.RowIndex == NewRowIndex)
            {
                ROW row = new ROW();
                Rows.Add(row);
                cell = DataCell(cell.ColumnIndex, cell.RowIndex - 1);
                SetCurrentCellAddressCore(cell.ColumnIndex, cell.RowIndex, false, false, true);
            }

            UITypeEditor editor = cell.PGCOLUMN.Editor;
            _control.ResizableMode = editor.IsDropDownResizable;
            DataGridViewCellContext context = new DataGridViewCellContext(this, cell);
            // Assigning the returned value goes through SetValue, which converts and writes it to
            // the item. A dropped or cancelled editor usually returns the old value, which
            // SetValue treats as a no-op.
            cell.Value = editor.EditValue(context, context, cell.Value);
        }

        /// <summary>
        /// Raises the ColumnWidthChanged event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnColumnWidthChanged(DataGridViewColumnEventArgs e)
        {
            base.OnColumnWidthChanged(e);
            PositionButtons(CurrentCellExtended);
        }

        /// <summary>
        /// Changes the current cell address.
        /// </summary>
        protected override bool SetCurrentCellAddressCore(int columnIndex, int rowIndex, bool setAnchorCellAddress, bool validateCurrentCell, bool throughMouseClick)
        {
            // Buttons are repositioned after every current-cell change, including those made from
            // code.
            bool result = base.SetCurrentCellAddressCore(columnIndex, rowIndex, setAnchorCellAddress, validateCurrentCell, throughMouseClick);
            PositionButtons(CurrentCellExtended);
            return result;
        }

        /// <summary>
        /// Raises the Scroll event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnScroll(ScrollEventArgs e)
        {
            base.OnScroll(e);
            // Hidden on scroll rather than moved; they reappear on the next cell entry.
            _comboButton.Visible = false;
            _classFieldButton.Visible = false;
        }

        /// <summary>
        /// Raises the ColumnHeadersHeightChanged event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnColumnHeadersHeightChanged(EventArgs e)
        {
            base.OnColumnHeadersHeightChanged(e);
            PositionButtons(CurrentCellExtended);
        }

        /// <summary>
        /// Raises the RowHeadersWidthChanged event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnRowHeadersWidthChanged(EventArgs e)
        {
            base.OnRowHeadersWidthChanged(e);
            PositionButtons(CurrentCellExtended);
        }

        /// <summary>
        /// Raises the MouseMove event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Forces a repaint during left-button drags so the pressed or hot state follows the
            // mouse.
            if ((Control.MouseButtons & MouseButtons.Left) == MouseButtons.Left)
            {
                if (_comboButton.Visible)
                {
                    _comboButton.Refresh();
                    return;
                }
                if (_classFieldButton.Visible)
                {
                    _classFieldButton.Refresh();
                }
            }
        }

        /// <summary>
        /// Raises the RowHeightChanged event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnRowHeightChanged(DataGridViewRowEventArgs e)
        {
            base.OnRowHeightChanged(e);
            SizeButtons(e.Row.Index);
        }

        private void PositionButtons(CELL cell)
        {
            if (cell == null)
                return;

            Rectangle rect = GetCellDisplayRectangle(cell.PGCOLUMN.Index, cell.PGROW.Index, false);
            // The combo button sits 1 pixel lower and SizeButtons makes it 1 pixel shorter than
            // the dialog button, keeping it inside the cell border.
            _comboButton.Location = new Point(rect.Right - _comboButton.Width, rect.Top + 1);
            _classFieldButton.Location = new Point(rect.Right - _classFieldButton.Width, rect.Top);
        }

        private void SizeButtons(int rowIndex)
        {
            // For example, a 22-pixel row gives a 19-pixel combo button and a 20-pixel dialog
            // button.
            _comboButton.Height = Rows[rowIndex].Height - 3;
            _classFieldButton.Height = Rows[rowIndex].Height - 2;
        }

        /// <summary>
        /// Raises the CellValueChanged event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnCellValueChanged(DataGridViewCellEventArgs e)
        {
            base.OnCellValueChanged(e);
            // Every cell value change, including pending invalid input, is reported as a data
            // change.
            OnDataChanged(this, e);
        }

        /// <summary>
        /// Raises the CellEnter event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnCellEnter(DataGridViewCellEventArgs e)
        {
            base.OnCellEnter(e);
            CELL cell = DataCell(e);
            SizeButtons(e.RowIndex);
            PositionButtons(cell);
            // Only drop-down and modal editors get a button. Other styles hide both, in case one
            // stayed visible from a previous cell.
            switch (DataColumn(e.ColumnIndex).EditStyle)
            {
                case UITypeEditorEditStyle.DropDown:
                    _comboButton.Visible = true;
                    _comboButton.BringToFront();
                    break;

                case UITypeEditorEditStyle.Modal:
                    _classFieldButton.Visible = true;
                    _classFieldButton.BringToFront();
                    break;

                default:
                    _comboButton.Visible = false;
                    _classFieldButton.Visible = false;
                    break;
            }
        }

        internal bool ButtonNeeded(int columnIndex)
        {
            switch (DataColumn(columnIndex).EditStyle)
            {
                case UITypeEditorEditStyle.Modal:
                case UITypeEditorEditStyle.DropDown:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Raises the CellLeave event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnCellLeave(DataGridViewCellEventArgs e)
        {
            base.OnCellLeave(e);
            _comboButton.Visible = false;
            _classFieldButton.Visible = false;
        }

        /// <summary>
        /// Raises the DataError event.
        /// </summary>
        /// <param name="displayErrorDialogIfNoHandler">Whether to display an error dialog if there is no handler.</param>
        /// <param name="e">The event data.</param>
        protected override void OnDataError(bool displayErrorDialogIfNoHandler, DataGridViewDataErrorEventArgs e)
        {
            // Conversion and formatting errors are swallowed, without the default error dialog.
            // Invalid input is reported by the cell's error text instead.
            e.ThrowException = false;
        }

        /// <summary>
        /// Raises the KeyDown event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            Keys key = e.KeyCode;
            // Key codes come from values fetched from the handler. With Control held, the first
            // pastes into the cell and the second commits the pending edit.
            if (key == (Keys)SytaRa.License.Handler.GetValue<int>(2362, Assembly.GetExecutingAssembly()))
            {
                if ((e.KeyData & Keys.Control) == Keys.Control)
                {
                    PasteFromClipboard();
                    e.Handled = true;
                    return;
                }
            }
            else if (key == (Keys)SytaRa.License.Handler.GetValue<int>(1702, Assembly.GetExecutingAssembly()))
            {
                if ((e.KeyData & Keys.Control) == Keys.Control)
                {
                    CommitCurrentCellEdit();
                    e.Handled = true;
                    return;
                }
            }
            else if (key == (Keys)SytaRa.License.Handler.GetValue<int>(1600, Assembly.GetExecutingAssembly()) &&
                (e.KeyData & Keys.Control) != Keys.Control &&
                (e.KeyData & Keys.Alt) != Keys.Alt &&
                (e.KeyData & Keys.Shift) != Keys.Shift)
            {
                ed_EditButtonClick(this, e);
                e.Handled = true;
                return;
            }
            base.OnKeyDown(e);
        }

        private void CommitCurrentCellEdit()
        {
            CELL cell = CurrentCellExtended;
            if (cell != null)
            {
                cell.CommitEdit();
            }
        }

        /// <summary>
        /// Pastes the clipboard text into the selected cell.
        /// </summary>
        protected virtual void PasteFromClipboard()
        {
            // Paste targets one cell only; nothing happens when whole rows or several cells are
            // selected.
            if (SelectedRows.Count > 0)
                return;

            if (SelectedCells.Count != 1)
                return;

            CELL cell = (CELL)SelectedCells[0];
            // The text goes through SetValue, so unconvertible text becomes pending input instead
            // of failing.
            cell.Value = Clipboard.GetText(cell.PGCOLUMN.TextDataFormat);
        }

        internal void SelectRowAt(int rowIndex)
        {
            // Selects the row and makes its first cell current, so Rows[rowIndex] must exist.
            Rows[rowIndex].Selected = true;
            if (Rows[rowIndex].Cells.Count > 0)
            {
                CurrentCellExtended = DataCell(0, rowIndex);
            }
        }

        /// <summary>
        /// Raises the MouseDown event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            DataGridView.HitTestInfo hitTest = HitTest(e.X, e.Y);
            if (hitTest.Type == DataGridViewHitTestType.RowHeader)
            {
                // Row-header clicks select the whole row before base handling, which the context
                // menu's GetSelectedRowIndex relies on.
                SelectRowAt(hitTest.RowIndex);
            }
            base.OnMouseDown(e);
            // Any click in the grid closes an open drop-down.
            CloseDropDown();
        }

        /// <summary>
        /// Gets the editable and browsable properties of the items.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>A collection of property descriptors.</returns>
        protected virtual PropertyDescriptorCollection GetItemProperties(BindingSource source)
        {
            List<PropertyDescriptor> list = new List<PropertyDescriptor>();
            foreach (PropertyDescriptor pd in source.GetItemProperties(null))
            {
                // Only writable, browsable properties become columns and get defaults.
                if (!pd.IsReadOnly && pd.IsBrowsable)
                {
                    list.Add(pd);
                }
            }
            return new PropertyDescriptorCollection(list.ToArray());
        }

        /// <summary>
        /// Raises the RowsAdded event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnRowsAdded(DataGridViewRowsAddedEventArgs e)
        {
            base.OnRowsAdded(e);
            // Only rows added by the user or by the edit button get a new source item. Rows built
            // in OnDataSourceChanged are ignored because _listen is false then.
            if (_listen)
            {
                OnDataChanged(this, e);
                for (int i = 0; i < e.RowCount; i++)
                {
                    AddNew();
                }
            }
        }

        /// <summary>
        /// Raises the RowsRemoved event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnRowsRemoved(DataGridViewRowsRemovedEventArgs e)
        {
            base.OnRowsRemoved(e);
            if (_listen)
            {
                OnDataChanged(this, e);
                for (int i = 0; i < e.RowCount; i++)
                {
                    // Rows are removed as a contiguous block starting at e.RowIndex, so the same
                    // index is removed RowCount times. The bound check skips rows with no item,
                    // such as the placeholder.
                    if (e.RowIndex < _bindingSource.Count)
                    {
                        _bindingSource.RemoveAt(e.RowIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a new item to the underlying source.
        /// </summary>
        /// <returns>The new item.</returns>
        protected virtual object AddNewFromSource()
        {
            return _bindingSource.AddNew();
        }

        /// <summary>
        /// Adds a new item and sets its default values.
        /// </summary>
        /// <returns>The new item.</returns>
        protected virtual object AddNew()
        {
            object newObject = AddNewFromSource();
            SetupDefaultValues(newObject);
            return newObject;
        }

        /// <summary>
        /// Sets the default values of a new item.
        /// </summary>
        /// <param name="newObject">The new item.</param>
        protected virtual void SetupDefaultValues(object newObject)
        {
            if (newObject == null)
                return;

            // Defaults come from each property's DefaultValueAttribute, converted to the property
            // type. Values that cannot be converted are skipped, leaving what AddNew produced.
            PropertyDescriptorCollection pdc = GetItemProperties(_bindingSource);
            foreach (PropertyDescriptor pd in pdc)
            {
                DefaultValueAttribute attribute = AssemblyUtilities.GetAttribute<DefaultValueAttribute>(pd.Attributes);
                object value;
                if (attribute != null && ConvertUtilities.TryChangeType(attribute.Value, pd.PropertyType, null, out value))
                {
                    pd.SetValue(newObject, value);
                }
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets the data object that holds rows.
        /// </summary>
        public object Data
        {
            get
            {
                if (_bindingSource == null)
                    return null;
                return _bindingSource.DataSource;
            }
            set
            {
                // Rebuilding rows must not create or delete source items, so the listener is off
                // until the rebuild ends. Setting null clears the grid.
                _listen = false;
                if (value != null)
                {
                    _bindingSource = new BindingSource();
                    _bindingSource.DataSource = value;
                }
                else
                {
                    _bindingSource = null;
                }
                OnDataSourceChanged();
                _listen = true;
            }
        }

        private void OnDataSourceChanged()
        {
            // Columns and rows are cleared first, so a null source leaves an empty grid.
            Columns.Clear();
            Rows.Clear();

            if (_bindingSource == null)
                return;

            PropertyDescriptorCollection pdc = GetItemProperties(_bindingSource);

            foreach (PropertyDescriptor pd in pdc)
            {
                PropertyGridColumn ddgc = new PropertyGridColumn(pd);
                ddgc.SortMode = ColumnSortMode;
                Columns.Add(ddgc);
            }

            // One empty ROW per item. Cell values are read from the source by index, so row i
            // always shows item i.
            foreach (object item in _bindingSource)
            {
                ROW r = new ROW();
                Rows.Add(r);
            }
        }

        private DataGridViewColumnSortMode _columnSortMode;
        /// <summary>
        /// Gets or sets the sort mode applied to the generated columns.
        /// </summary>
        /// <returns>One of the <see cref="T:System.Windows.Forms.DataGridViewColumnSortMode"/> values.</returns>
        public DataGridViewColumnSortMode ColumnSortMode
        {
            get { return _columnSortMode; }
            set { _columnSortMode = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [allow user to move rows].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [allow user to move rows]; otherwise, <c>false</c>.
        /// </value>
        public bool AllowUserToMoveRows
        {
            get { CommandStrip cs = this.ContextMenuStrip as CommandStrip; return (cs != null) && cs.AllowUserToMoveRows; }
            set { CommandStrip cs = this.ContextMenuStrip as CommandStrip; if (cs != null) cs.AllowUserToMoveRows = value; }
        }
    }
}
