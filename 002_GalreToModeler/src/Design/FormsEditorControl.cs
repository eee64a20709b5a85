/*
 * Edits one model form in a split view: the form's tab and zone layout on the left, and on the
 * right a selection combo, a property grid and a stack of field lists grouped by where each field
 * comes from. Selection goes through SelectedObject into the grid, and each new selection rebuilds
 * the combo from related objects. Picking an item in the combo moves the layout back to that
 * object. Dragging a field is a series of DragField calls followed by one StopDragField, and these
 * share the _fieldCopy, _fieldCopyForm, _fieldCopyDocked and _fieldSet state. Adding or removing a
 * command changes the model first, then reloads the zone or form command strip that holds it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Control = System.Windows.Forms.Control;
using GalreTo.Model.UI;
using GalreTo.Model.Design;
using System.ComponentModel;
using GalreTo.Model;
using System.Drawing;
using GalreTo.Model.Common.Naming;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Code;
using GalreTo.Runtime;

namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// Provides an editor for forms property.
    /// </summary>
    public class FormsEditorControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FormsEditorControl"/> class.
        /// </summary>
        /// <param name="form">The form.</param>
        public FormsEditorControl(Model.UI.Form form)
        {
            // The field lists built later are filled from Form, so a null form is rejected before
            // any control is created.
            if (form == null)
            {
                throw new ArgumentNullException("form");
            }

            Form = form;

            // This must run first, because the panels and split containers used below are created
            // inside it.
            InitializeComponent();

            // properties grid
            _propHeader = new FormsEditorFieldsControl.GradientLabel();
            // Row 0 of tableLayoutPanel1 is the fixed 20-pixel header row, and the grid fills row
            // 1.
            _propHeader.Text = "Selected Object Properties";
            this.tableLayoutPanel1.Controls.Add(_propHeader, 0, 0);

            _propertyGrid = new AdvancedPropertyGrid();
            // Grid edits are routed to a handler that keeps the visual layout in step with renamed
            // or reordered objects.
            this._propertyGrid.PropertyValueChanged += new PropertyValueChangedEventHandler(OnPropertyGridPropertyValueChanged);
            this._propertyGrid.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Controls.Add(this._propertyGrid, 0, 1);

            FormControl = new FormsEditorFormControl(this);
            FormControl.Dock = DockStyle.Fill;
            this.splitContainer1.Panel1.Controls.Add(FormControl);

            // fields
            LoadFieldsControls();

            // Each non-empty field list gets its own row, in the order LoadFieldsControls chose;
            // for example, three lists go into rows 0, 1 and 2.
            this.tableLayoutPanel2.RowCount = _fieldsControls.Count;
            int i = 0;
            foreach (FormsEditorFieldsControl fieldsControl in _fieldsControls)
            {
                fieldsControl.Dock = DockStyle.Fill;
                this.tableLayoutPanel2.Controls.Add(fieldsControl, 0, i++);
            }

            // The first tab becomes the initial selection; a form with no tabs starts with an
            // empty grid and an empty combo.
            if (form.Tabs.Count > 0)
            {
                SelectedObject = form.Tabs[0];
            }
        }

        private void OnPropertyGridPropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            // This stays null when the grid reports no changed item or descriptor, so no name test
            // below matches and nothing is refreshed.
            string name = null;

            if (e.ChangedItem != null && e.ChangedItem.PropertyDescriptor != null)
            {
                name = e.ChangedItem.PropertyDescriptor.Name.ToLowerInvariant();
            }

            Command command = _propertyGrid.SelectedObject as Command;

            if (command != null)
            {
                // Only these three property names cause a reload of the command strip, which is
                // the command's zone when ParentZone is set and the form-level strip otherwise.
                if (name == "name" || name == "displayname" || name == "sortorder")
                {
                    this.RefreshCommands(command, command.ParentZone);
                    return;
                }
            }

            FormsEditorFieldControl.DockedFieldObject docked = _propertyGrid.SelectedObject as FormsEditorFieldControl.DockedFieldObject;

            if (docked != null)
            {
                // A renamed docked field copies its new name onto the matching field control in
                // the tabs, so the layout shows the new text at once.
                if (name == "name")
                {
                    FormsEditorFieldControl f = FormControl.TabsControl.FindFieldControl(docked.FieldControl.Field);
                    f.Text = docked.Name;
                }
            }
        }

        internal Command AddCommand(FormsEditorZoneControl zoneControl)
        {
            // A null zoneControl means the command belongs to the form itself rather than to a
            // zone; the new command is returned after the view has reloaded.
            Command command;

            if (zoneControl != null)
                command = zoneControl.Zone.Commands.AddNewCommand();
            else
                command = this.Form.Commands.AddNewCommand();

            this.RefreshCommands(command, zoneControl == null ? null : zoneControl.Zone);

            return command;
        }

        internal void RemoveCommand(Command command)
        {
            // The zone is read before the command is removed, so the reload targets the zone that
            // held the command, whatever Remove does to ParentZone.
            Zone zone = null;

            if (command.ParentZone != null)
            {
                zone = command.ParentZone;
                command.ParentZone.Commands.Remove(command);
            }
            else
            {
                command.Form.Commands.Remove(command);
            }

            this.RefreshCommands(command, zone);
        }

        private void RefreshCommands(Command command, Zone parentZone)
        {
            // For a zone, its control is reloaded and resized; if no control is found for that
            // zone, nothing is refreshed, and a null zone reloads the form-level strip.
            if (parentZone != null)
            {
                FormsEditorZoneControl zoneControl = FormControl.TabsControl.FindZoneControl(parentZone);

                if (zoneControl != null)
                {
                    zoneControl.ReloadCommands();
                    zoneControl.UpdateSizes();
                }
            }
            else
            {
                this.FormControl.ReloadCommands();
            }
        }

        public Command GetCommandAt(Point screenPoint)
        {
            FormsEditorCommandControl control = GetCommandControlAt(screenPoint);

            if (control == null)
            {
                return null;
            }

            return control.Command;
        }

        public FormsEditorCommandControl GetCommandControlAt(Point screenPoint)
        {
            // The point is in screen coordinates, and the form-level command strip is checked
            // before the tabs, so where both overlap the form-level command wins.
            FormsEditorCommandControl control = FormControl.GetCommandControlAt(screenPoint);

            if (control != null)
            {
                return control;
            }

            return FormControl.TabsControl.GetCommandControlAt(screenPoint);
        }

        public FormsEditorFieldsControl GetFieldsControlAt(Point screenPoint)
        {
            // Each list converts the screen point into its own client coordinates; the first list
            // in display order that contains the point is returned, and null means the point is
            // outside every list.
            foreach (FormsEditorFieldsControl fieldsControl in _fieldsControls)
            {
                if (fieldsControl.ClientRectangle.Contains(fieldsControl.PointToClient(screenPoint)))
                {
                    return fieldsControl;
                }
            }

            return null;
        }

        internal FormsEditorFieldControl GetDockedFieldControl(FormsEditorFieldControl field)
        {
            foreach (FormsEditorFieldsControl control in _fieldsControls)
            {
                foreach (FormsEditorFieldControl dockedField in control.FieldControls)
                {
                    // Any unbound field maps to the first unbound docked entry found, whatever its
                    // name; other fields match on FieldName.
                    if (field.IsUnbound && dockedField.IsUnboundDockedField)
                    {
                        return dockedField;
                    }
                    if (dockedField.FieldName == field.FieldName)
                    {
                        return dockedField;
                    }
                }
            }

            return null;
        }

        public FormsEditorFormControl FormControl { get; private set; }

        /// <summary>
        /// Ends a drag, using the state that the last DragField call left on _fieldCopy: Deleting
        /// removes the field from its column, Blocked changes nothing, and any other state drops
        /// the field at the cursor.
        /// </summary>
        internal void StopDragField()
        {
            if (_fieldCopyDocked != null)
            {
                // The docked entry was highlighted while the drag ran, so its default color is
                // restored.
                _fieldCopyDocked.FrontColor = ImageLabel.DefaultFrontColor;
            }

            if (_fieldCopyForm != null)
            {


                // The copy is detached before the floating form is disposed, so _fieldCopy can
                // still be read below.
                _fieldCopyForm.Controls.Remove(_fieldCopy);
                _fieldCopyForm.Dispose();
                _fieldCopyForm = null;
            }

            if (_fieldCopy != null)
            {
                switch (_fieldCopy.State)
                {
                    case FormsEditorFieldState.Deleting:
                        // remove
                        Column column = _fieldCopy.FieldControl.Field.Column;
                        column.Fields.Remove(_fieldCopy.FieldControl.Field);
                        // Renumber makes each field's Index match its position again after the
                        // removal.
                        column.Fields.Renumber();
                        _fieldCopy.FieldControl.ColumnControl.ReloadColumns();

                        break;
                    case FormsEditorFieldState.Blocked:
                        // nothing
                        break;
                    default:
                        // move
                        Model.UI.Field fmove = new Model.UI.Field();
                        fmove.Name = _fieldCopy.FieldControl.FieldName;

                        Point point = Cursor.Position;

                        FormsEditorZoneControl zoneControl = FormControl.TabsControl.GetTerminalZoneControlAt(point);

                        if (zoneControl != null)
                        {
                            FormsEditorColumnControl columnControl = zoneControl.GetColumnControlAt(point);

                            if (columnControl != null)
                            {
                                FormsEditorColumnControl.FieldSet fieldSet = columnControl.GetFieldSetAt(point);

                                int newIndex = fieldSet.GetDropFieldIndex();

                                Model.UI.Field exist = columnControl.Column.Fields[fmove.Name];

                                if (exist != null)
                                {
                                    // Dropping a field at its own index leaves the switch without
                                    // changing anything; the cleanup after the switch still runs.
                                    if (exist.Index == newIndex)
                                    {
                                        break;
                                    }

                                    // Removing the field first shifts later positions up by one;
                                    // for example, with B at 1 in [A,B,C,D,E] and a drop at 4,
                                    // index 3 puts B between D and E again.
                                    if (exist.Index < newIndex)
                                        newIndex--;

                                    // remove existing
                                    columnControl.Column.Fields.Remove(exist);
                                    fmove = exist;
                                }

                                // An index at or past the end appends the field.
                                if (newIndex >= columnControl.Column.Fields.Count)
                                {
                                    columnControl.Column.Fields.Add(fmove);
                                }
                                else
                                {
                                    // add
                                    columnControl.Column.Fields.Insert(newIndex, fmove);
                                }

                                // Renumbering keeps Index equal to position, which the exist.Index
                                // comparison above depends on for the next drop.
                                columnControl.Column.Fields.Renumber();

                                // The drop indicator in the target column is cleared before its
                                // controls are reloaded.
                                fieldSet.Column.SetTargetFieldIndex(-1, null);
                                columnControl.ReloadColumns();

                                // actual move
                                if (_fieldCopy.FieldControl.ColumnControl != null && columnControl != _fieldCopy.FieldControl.ColumnControl)
                                {
                                    Column c = _fieldCopy.FieldControl.ColumnControl.Column;
                                    Model.UI.Field f = _fieldCopy.FieldControl.Field;

                                    c.Fields.Remove(f);
                                    c.Fields.Renumber();
                                    _fieldCopy.FieldControl.ColumnControl.ReloadColumns();
                                }
                                
                            }

                        }
                        break;
                }

                // The copy and the hovered field set are reset whatever the outcome, so the next
                // DragField call starts a new drag.
                _fieldCopy = null;

                if (_fieldSet != null)
                {
                    _fieldSet.Column.SetTargetFieldIndex(-1, null);
                    _fieldSet = null;
                }
            }
        }

        /// <summary>
        /// Called again and again with the live cursor position; the first call creates the
        /// floating drag form and the copy, and later calls only move the copy and work out a new
        /// drop state.
        /// </summary>
        internal void DragField(FormsEditorFieldControl field)
        {
            Point point = Cursor.Position;

            Control tabsControl = FormControl.TabsControl;
            Screen screen;

            if (_fieldCopy == null)
            {
                // The grab offset is the cursor's position inside the dragged field, so the copy
                // keeps the same offset under the pointer.
                _initialFieldCopyPos = field.PointToClient(point);

                _fieldCopyForm = new FormsEditorDragDrop();
                _fieldCopyForm.Show();
                screen = Screen.FromPoint(point);
                
                // The drag form covers the working area of the screen under the cursor, so the
                // copy can be placed anywhere on that screen.
                _fieldCopyForm.Location = screen.WorkingArea.Location;
                _fieldCopyForm.Size = screen.WorkingArea.Size;

                _fieldCopyDocked = GetDockedFieldControl(field);

                if (_fieldCopyDocked != null)
                {
                    _fieldCopyDocked.FieldsControl.ScrollTo(_fieldCopyDocked);
                    // When the field has a docked entry, that entry is scrolled into view and the
                    // grab point becomes its center; for example, a 120x20 entry gives an offset
                    // of (60,10).
                    _initialFieldCopyPos = new Point(_fieldCopyDocked.Width / 2, _fieldCopyDocked.Height / 2);
                }

                _fieldCopy = new FormsEditorFieldControlBase(field);
                // The copy starts Blocked until a valid target is found below.
                _fieldCopy.State = FormsEditorFieldState.Blocked;
                
                _fieldCopyForm.Controls.Add(_fieldCopy);
            }

            Point clientPoint = tabsControl.PointToClient(point);

            TabPage tab = FormControl.TabsControl.GetTabAt(clientPoint);
            if (tab != null)
            {
                // Hovering over a tab header switches to that tab, except for the special new-tab
                // page.
                if (!FormsEditorTabControl.IsNewTabPage(tab))
                {
                    FormControl.TabsControl.SelectedTab = tab;
                }
            }

            Point formPoint = _fieldCopyForm.PointToClient(point);
            // With the cursor at (300,200) in the drag form and an offset of (60,10), the copy is
            // placed at (240,190).
            _fieldCopy.Location = new Point(formPoint.X - _initialFieldCopyPos.X, formPoint.Y - _initialFieldCopyPos.Y);

            FormsEditorFieldState state;
            // A field taken from the layout, with no FieldsControl, that hovers over any field
            // list is marked for deletion; every other case starts as Blocked.
            if (field.FieldsControl == null)
            {
                if (this.GetFieldsControlAt(point) != null)
                {
                    state = FormsEditorFieldState.Deleting;
                }
                else
                {
                    state = FormsEditorFieldState.Blocked;
                }
            }
            else
            {
                state = FormsEditorFieldState.Blocked;
            }

            FormsEditorColumnControl.FieldSet dropFieldSet = null;

            FormsEditorZoneControl zoneControl = FormControl.TabsControl.GetTerminalZoneControlAt(point);

            if (zoneControl != null)
            {
                FormsEditorColumnControl columnControl = zoneControl.GetColumnControlAt(point);

                if (columnControl != null)
                {
                    dropFieldSet = columnControl.GetFieldSetAt(point);

                    // Being over a column in a terminal zone overrides either state above, so
                    // Normal wins even when a field list is also under the cursor.
                    state = FormsEditorFieldState.Normal;

                    SetDropColumn(columnControl, dropFieldSet);
                }
            }

            _fieldCopy.State = state;

            if (_fieldSet != null)
            {
                // The old column's indicator is cleared only when the target is gone or is a
                // different column; in the same column, SetDropColumn has already moved it.
                if (dropFieldSet == null || _fieldSet.Column != dropFieldSet.Column)
                {
                    _fieldSet.Column.SetTargetFieldIndex(-1, null);
                }
            }

            _fieldSet = dropFieldSet;
        }

        /// <summary>
        /// Every path sets the target index together with the docked entry; only when a field comes
        /// before the drop point are the neighbors scrolled into view, the one before first and
        /// then the one after.
        /// </summary>
        private void SetDropColumn(FormsEditorColumnControl columnControl, FormsEditorColumnControl.FieldSet fieldSet)
        {
            int targetFieldIndex = fieldSet.GetDropFieldIndex();

            if (fieldSet.FieldAfter == null && fieldSet.FieldBefore == null)
            {
                columnControl.SetTargetFieldIndex(targetFieldIndex, _fieldCopyDocked);
                return;
            }

            if (fieldSet.FieldBefore == null)
            {
                columnControl.SetTargetFieldIndex(targetFieldIndex, _fieldCopyDocked);
                return;
            }

            columnControl.SetTargetFieldIndex(targetFieldIndex, _fieldCopyDocked);
            columnControl.ScrollControlIntoView(fieldSet.FieldBefore);
            columnControl.ScrollControlIntoView(fieldSet.FieldAfter);
        }

        /// <summary>
        /// Sorts every available field name into one of six lists by the kind and origin of its
        /// typed object, and skips names with no typed object, metadata properties and other kinds.
        /// Only non-empty lists are kept, in a fixed order that sets both the display rows and the
        /// order of hit tests.
        /// </summary>
        private void LoadFieldsControls()
        {
            _fieldsControls = new List<FormsEditorFieldsControl>();

            FormsEditorFieldsControl entity = new FormsEditorFieldsControl(this);
            entity.Title = "Entity Properties";

            // create unbound field first !
            entity.AddTypedObject(new FormsEditorFieldControl.UnboundTypedObject());

            FormsEditorFieldsControl ascendantEntityProperties = new FormsEditorFieldsControl(this);
            ascendantEntityProperties.Title = "Entity Ascendant Properties";

            FormsEditorFieldsControl ascendantEntityViewProperties = new FormsEditorFieldsControl(this);
            ascendantEntityViewProperties.Title = "Entity Ascendant Views Properties";

            FormsEditorFieldsControl entityViewProperties = new FormsEditorFieldsControl(this);
            entityViewProperties.Title = "Entity Views Properties";

            FormsEditorFieldsControl methodParams = new FormsEditorFieldsControl(this);
            methodParams.Title = "Method Parameters";

            FormsEditorFieldsControl viewProps = new FormsEditorFieldsControl(this);
            viewProps.Title = "View Properties";

            // populate controls lists
            foreach (string name in Form.GetAvailableFieldNames())
            {
                ITypedObject typedObject = Form.GetTypedObject(name);

                if (typedObject == null)
                    continue;

                Property prop = typedObject as Property;

                if (prop != null)
                {
                    if (prop.IsMetaData)
                    {
                        continue;
                    }

                    // A property declared on the form's own entity goes to the entity list;
                    // properties from any other entity go to the ascendant list.
                    if (Form.Entity == prop.Entity)
                    {
                        entity.AddTypedObject(typedObject);
                    }
                    else
                    {
                        ascendantEntityProperties.AddTypedObject(typedObject);
                    }

                    continue;
                }

                MethodParameter methodParameter = typedObject as MethodParameter;

                if (methodParameter != null)
                {
                    methodParams.AddTypedObject(typedObject);
                    continue;
                }

                ViewProperty viewProperty = typedObject as ViewProperty;

                if (viewProperty != null)
                {
                    // When the form has a view, every view property goes to View Properties;
                    // otherwise each is sorted by whether its view's entity is the form's entity.
                    if (Form.View != null)
                    {
                        viewProps.AddTypedObject(typedObject);
                    }
                    else if (viewProperty.View.Entity == Form.Entity)
                    {
                        entityViewProperties.AddTypedObject(typedObject);
                    }
                    else
                    {
                        ascendantEntityViewProperties.AddTypedObject(typedObject);
                    }

                    continue;
                }
            }

            if (entity.TypedObjectsCount > 0)
                _fieldsControls.Add(entity);

            if (ascendantEntityProperties.TypedObjectsCount > 0)
                _fieldsControls.Add(ascendantEntityProperties);

            if (ascendantEntityViewProperties.TypedObjectsCount > 0)
                _fieldsControls.Add(ascendantEntityViewProperties);

            if (entityViewProperties.TypedObjectsCount > 0)
                _fieldsControls.Add(entityViewProperties);

            if (methodParams.TypedObjectsCount > 0)
                _fieldsControls.Add(methodParams);

            if (viewProps.TypedObjectsCount > 0)
                _fieldsControls.Add(viewProps);
        }

        /// <summary>
        /// Setting an object equal to the current one, or null when the grid is already empty,
        /// returns early, so combo handlers that assign SelectedObject again do not rebuild the
        /// combo in a loop.
        /// </summary>
        public object SelectedObject
        {
            get
            {
                return _propertyGrid.SelectedObject;
            }
            set
            {
                if (value == null)
                {
                    if (_propertyGrid.SelectedObject == null)
                        return;
                }
                else if (value.Equals(_propertyGrid.SelectedObject))
                    return;

                _propertyGrid.SelectedObject = value;
                ReloadSelectionCombo();
            }
        }

        /// <summary>
        /// The combo holds the selection first and then its related objects; the matching item is
        /// selected again via Equals, and EndUpdate runs even on the early return for a null
        /// selection.
        /// </summary>
        private void ReloadSelectionCombo()
        {
            comboBoxSelection.BeginUpdate();

            try
            {
                comboBoxSelection.Items.Clear();

                if (_propertyGrid.SelectedObject == null)
                    return;

                comboBoxSelection.Items.Add(_propertyGrid.SelectedObject);

                AddRelatedObjects(_propertyGrid.SelectedObject);

                foreach (object o in comboBoxSelection.Items)
                {
                    if (_propertyGrid.SelectedObject.Equals(o))
                    {
                        comboBoxSelection.SelectedItem = o;
                        break;
                    }
                }

            }
            finally
            {
                comboBoxSelection.EndUpdate();
            }
        }

        private void AddRelatedObjects(object selection)
        {
            // For a tab, its sibling tabs and a wrapper for its zone are added; commands list
            // their siblings, docked fields and zones supply their own objects, and any other type
            // adds nothing.
            Tab tab = selection as Tab;
            if (tab != null)
            {
                ITabCollectionNode node = tab.ModelParent as ITabCollectionNode;

                if (node != null)
                {
                    foreach (Tab t in node.Tabs)
                    {
                        if (!selection.Equals(t))
                        {
                            comboBoxSelection.Items.Add(t);
                        }
                    }
                }

                FormsEditorZoneControl zoneControl = FormControl.TabsControl.FindZoneControl(tab.Zone);

                if (zoneControl != null)
                {
                    comboBoxSelection.Items.Add(new FormsEditorZoneControl.ZoneObject(zoneControl, "Default Zone"));
                }

                return;
            }

            Command command = selection as Command;
            if (command != null)
            {
                ICommandCollectionNode node = command.ModelParent as ICommandCollectionNode;

                if (node != null)
                {
                    foreach (Command c in node.Commands)
                    {
                        if (!selection.Equals(c))
                        {
                            comboBoxSelection.Items.Add(c);
                        }
                    }
                }
                return;
            }

            FormsEditorFieldControl.DockedFieldObject docked = selection as FormsEditorFieldControl.DockedFieldObject;

            if (docked != null)
            {
                foreach (object o in docked.GetSelectableObjects())
                {
                    comboBoxSelection.Items.Add(o);
                }

                return;
            }

            FormsEditorZoneControl.ZoneObject zone = selection as FormsEditorZoneControl.ZoneObject;

            if (zone != null)
            {
                foreach (object o in zone.GetSelectableObjects())
                {
                    comboBoxSelection.Items.Add(o);
                }

                return;
            }
        }

        public Model.UI.Form Form { get; private set; }

        /// <summary>
        /// Repaints the owner-drawn combo after a resize, a splitter move or a selection change.
        /// </summary>
        private void FixComboBug()
        {
            // buggy Windows Forms...
            comboBoxSelection.Refresh();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            FixComboBug();
        }

        private void splitContainer1_SplitterMoved(object sender, SplitterEventArgs e)
        {
            FixComboBug();
        }

        /// <summary>
        /// Turns the chosen combo item into something in the layout: a zone control to focus, a
        /// docked field to scroll to, a tab page to select, or a command control to focus.
        /// </summary>
        private void comboBoxSelection_SelectedIndexChanged(object sender, EventArgs e)
        {
            FixComboBug();

            Control c = null;

            FormsEditorZoneControl.ZoneObject z = comboBoxSelection.SelectedItem as FormsEditorZoneControl.ZoneObject;

            if (z != null)
            {
                FormsEditorZoneControl zoneControl = FormControl.TabsControl.FindZoneControl(z.ZoneControl.Zone);

                c = zoneControl;
            }

            FormsEditorFieldControl.DockedFieldObject f = comboBoxSelection.SelectedItem as FormsEditorFieldControl.DockedFieldObject;

            if (f != null)
            {
                FormsEditorFieldControl fieldControl = GetDockedFieldControl(f.FieldControl);

                if (fieldControl != null)
                {
                    fieldControl.FieldsControl.ScrollTo(fieldControl);
                }
            }

            Tab tab = comboBoxSelection.SelectedItem as Tab;

            if (tab != null)
            {
                foreach (TabPage tp in FormControl.TabsControl.TabPages)
                {
                    if (tab.Equals(tp.Tag))
                    {
                        // When the tab's page is already selected, the object is assigned
                        // directly; otherwise the page selection changes and the method returns
                        // without focusing anything.
                        if (FormControl.TabsControl.SelectedTab == tp)
                        {
                            SelectedObject = tab;
                        }
                        else
                        {
                            FormControl.TabsControl.SelectedTab = tp;
                        }
                        return;
                    }
                }
            }
            else
            {
                Command command = comboBoxSelection.SelectedItem as Command;

                if (command != null)
                {
                    c = FormControl.GetCommandControl(command);
                }
            }

            if (c != null)
            {
                c.Focus();
            }
        }

        private void comboBoxSelection_DrawItem(object sender, DrawItemEventArgs e)
        {
            e.DrawBackground();

            // A negative index means there is no item to draw, so only the background is painted.
            object o = e.Index < 0 ? null : comboBoxSelection.Items[e.Index];

            if (o == null)
            {
                return;
            }

            using (Font font = new Font(comboBoxSelection.Font, FontStyle.Bold))
            {
                using (Brush forebrush = new SolidBrush(comboBoxSelection.ForeColor))
                {
                    string name;
                    IClassNameObject cno = o as IClassNameObject;
                    if (cno != null)
                    {
                        name = cno.ClassName;
                    }
                    else
                    {
                        // Objects without a class name show their runtime type name, decamelized.
                        name = ConvertUtilities.Decamelize(o.GetType().Name);
                    }
                    if (name == null)
                        name = String.Empty;

                    string label;
                    IComponentNameObject cno2 = o as IComponentNameObject;
                    if (cno2 != null)
                    {
                        label = cno2.ComponentName;
                    }
                    else
                    {
                        label = ModelTypeConverter.GetDisplayName(o);
                    }
                    if (label == null)
                        label = String.Empty;

                    // The label is drawn in bold, then the type name in the regular font, starting
                    // after the label's width plus the width of one "X" as a gap.
                    SizeF sz = e.Graphics.MeasureString(label + "X", font);

                    e.Graphics.DrawString(label, font, forebrush, e.Bounds);
                    e.Graphics.DrawString(name, comboBoxSelection.Font, forebrush, e.Bounds.X + sz.Width, e.Bounds.Y);
                }
            }

            e.DrawFocusRectangle();
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="T:System.ComponentModel.Component"/> and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Releases the designer components container, then lets the base class dispose the
            // child controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Generated

        /// <summary>
        /// Builds the layout: splitContainer1 has the form layout on the left; its right side
        /// splits into the combo above the header and grid, and a scrolling table of field lists
        /// below.
        /// </summary>
        private void InitializeComponent()
        {
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.splitContainer3 = new System.Windows.Forms.SplitContainer();
            this.comboBoxSelection = new System.Windows.Forms.ComboBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.splitContainer3.Panel1.SuspendLayout();
            this.splitContainer3.Panel2.SuspendLayout();
            this.splitContainer3.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.splitContainer2);
            this.splitContainer1.Size = new System.Drawing.Size(718, 495);
            this.splitContainer1.SplitterDistance = 502;
            this.splitContainer1.TabIndex = 0;
            this.splitContainer1.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitContainer1_SplitterMoved);
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.splitContainer3);
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.AutoScroll = true;
            this.splitContainer2.Panel2.Controls.Add(this.tableLayoutPanel2);
            this.splitContainer2.Size = new System.Drawing.Size(212, 495);
            this.splitContainer2.SplitterDistance = 261;
            this.splitContainer2.TabIndex = 0;
            // 
            // splitContainer3
            // 
            this.splitContainer3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer3.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer3.IsSplitterFixed = true;
            this.splitContainer3.Location = new System.Drawing.Point(0, 0);
            this.splitContainer3.Name = "splitContainer3";
            this.splitContainer3.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer3.Panel1
            // 
            this.splitContainer3.Panel1.Controls.Add(this.comboBoxSelection);
            this.splitContainer3.Panel1.Padding = new System.Windows.Forms.Padding(2, 4, 2, 4);
            // 
            // splitContainer3.Panel2
            // 
            this.splitContainer3.Panel2.BackColor = System.Drawing.SystemColors.ButtonShadow;
            this.splitContainer3.Panel2.Controls.Add(this.tableLayoutPanel1);
            this.splitContainer3.Panel2.Padding = new System.Windows.Forms.Padding(1);
            this.splitContainer3.Size = new System.Drawing.Size(212, 261);
            this.splitContainer3.SplitterDistance = 30;
            this.splitContainer3.TabIndex = 0;
            // 
            // comboBoxSelection
            // 
            this.comboBoxSelection.Dock = System.Windows.Forms.DockStyle.Fill;
            this.comboBoxSelection.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.comboBoxSelection.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxSelection.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.comboBoxSelection.FormattingEnabled = true;
            this.comboBoxSelection.Location = new System.Drawing.Point(2, 4);
            this.comboBoxSelection.Name = "comboBoxSelection";
            this.comboBoxSelection.Size = new System.Drawing.Size(208, 21);
            this.comboBoxSelection.TabIndex = 0;
            this.comboBoxSelection.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.comboBoxSelection_DrawItem);
            this.comboBoxSelection.SelectedIndexChanged += new System.EventHandler(this.comboBoxSelection_SelectedIndexChanged);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.BackColor = System.Drawing.SystemColors.Control;
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(1, 1);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(210, 225);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 1;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 2;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(212, 230);
            this.tableLayoutPanel2.TabIndex = 0;
            // 
            // FormsEditorControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Name = "FormsEditorControl";
            this.Size = new System.Drawing.Size(718, 495);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.ResumeLayout(false);
            this.splitContainer3.Panel1.ResumeLayout(false);
            this.splitContainer3.Panel2.ResumeLayout(false);
            this.splitContainer3.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private System.ComponentModel.IContainer components;
        private SplitContainer splitContainer1;
        private SplitContainer splitContainer2;
        private AdvancedPropertyGrid _propertyGrid;
        /// <summary>
        /// Holds the non-empty field lists in display order; the row layout, hit tests and
        /// docked-field lookups all walk this list.
        /// </summary>
        private System.Collections.Generic.List<FormsEditorFieldsControl> _fieldsControls;

        private SplitContainer splitContainer3;
        private ComboBox comboBoxSelection;
        private TableLayoutPanel tableLayoutPanel1;
        private Label _propHeader;
        private TableLayoutPanel tableLayoutPanel2;

        /// <summary>
        /// Holds the floating copy during a drag; its State is the drop result that StopDragField
        /// acts on, and null means no drag is running.
        /// </summary>
        private FormsEditorFieldControlBase _fieldCopy;
        /// <summary>
        /// The full-screen form that hosts the floating copy; it is disposed and cleared when the
        /// drag stops.
        /// </summary>
        private FormsEditorDragDrop _fieldCopyForm;
        /// <summary>
        /// The grab offset subtracted from the cursor position to place the copy.
        /// </summary>
        private Point _initialFieldCopyPos;
        /// <summary>
        /// The field-list entry for the dragged field, if any; it is passed as the drop target and
        /// its color is restored when the drag stops.
        /// </summary>
        private FormsEditorFieldControl _fieldCopyDocked;

        /// <summary>
        /// The field set hovered on the last DragField call; its column's drop indicator is cleared
        /// when the hover leaves that column or the drag ends.
        /// </summary>
        private FormsEditorColumnControl.FieldSet _fieldSet;

        #endregion
    }
}
