/*
 * Lays out one model Column's fields as a single-column table of field controls and lets a dragged
 * field be dropped into it. ReloadColumns builds one row per field plus a spare last row. During a
 * drag, GetFieldSetAt turns a screen point into the fields on either side of it,
 * FieldSet.GetDropFieldIndex turns those into a row index, and SetTargetFieldIndex inserts, moves
 * or removes a single placeholder row at that index. The _targetField and _targetFieldIndex fields
 * carry that placeholder between calls, and RowCount grows and shrinks with it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GalreTo.Modeler.Utilities;
using GalreTo.Model.UI;

namespace GalreTo.Modeler.Design
{

    public class FormsEditorColumnControl : TableLayoutPanel
    {
        /// <summary>
        /// The extra field control inserted while a drop position is shown; null when none is
        /// shown.
        /// </summary>
        FormsEditorFieldControl _targetField;
        /// <summary>
        /// Row of the current drop position; a negative value means no target. Starts at 0.
        /// </summary>
        private int _targetFieldIndex;
        private IContainer components = null;

        #region Constructors

        public FormsEditorColumnControl(FormsEditorZoneControl zoneControl, Column column)
        {
            if (zoneControl == null)
                throw new ArgumentNullException("zoneControl");

            if (column == null)
                throw new ArgumentNullException("column");

            this.ZoneControl = zoneControl;
            this.Column = column;

            InitializeComponent();

            BackColor = System.Drawing.Color.FromArgb(215, 228, 242);
            AutoScroll = true;

            // Rows are built at once, so the control shows the column's fields as soon as it is
            // constructed.
            ReloadColumns();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Discards every child control and rebuilds one field control per field, top to bottom.
        /// RowCount is the field count plus one, which leaves an empty last row for a drop at the
        /// end of the column: with three fields, rows 0-2 hold fields and row 3 stays free. Layout
        /// is suspended so the panel lays out once, and the finally block resumes it even if
        /// creating a field control throws.
        /// </summary>
        internal void ReloadColumns()
        {
            SuspendLayout();

            try
            {
                Controls.Clear();
                RowCount = Column.Fields.Count + 1;
                ColumnCount = 1;

                int i = 0;

                FormsEditorFieldControl fieldControl;

                foreach (Field field in Column.Fields)
                {
                    fieldControl = new FormsEditorFieldControl(this, field);
                    Controls.Add(fieldControl, 0, i++);
                }
            }
            finally
            {
                ResumeLayout();
            }
        }

        /// <summary>
        /// Moves the drop position to row value. fieldControl supplies the typed object shown by a
        /// newly created placeholder, or none when it is null. A call with the current index does
        /// nothing, a negative value removes the placeholder, and int.MaxValue means the end of the
        /// column.
        /// </summary>
        internal void SetTargetFieldIndex(int value, FormsEditorFieldControl fieldControl)
        {
            if (_targetFieldIndex == value)
                return;

            _targetFieldIndex = value;

            if (_targetFieldIndex < 0)
            {
                if (_targetField != null)
                {
                    // Removes the first child that reports IsDropTarget, then gives back the row
                    // that was added when the placeholder was created.
                    foreach (FormsEditorFieldControl control in FormUtilities.EnumerateChildControls<FormsEditorFieldControl>(this))
                    {
                        if (control.IsDropTarget)
                        {
                            Controls.Remove(control);
                            break;
                        }
                    }

                    _targetField = null;
                    RowCount--;
                }

                return;
            }

            if (_targetFieldIndex == int.MaxValue)
            {
                // int.MaxValue is what FieldSet.GetDropFieldIndex returns when no field lies below
                // the pointer. It maps to the last row, which is the spare row from ReloadColumns
                // (index 3 for a three-field column).
                _targetFieldIndex = RowCount - 1;
            }

            // On the first target the placeholder is created and a row is added for it; later
            // calls only move the existing placeholder with SetRow.
            if (_targetField == null)
            {
                _targetField = new FormsEditorFieldControl(this, (fieldControl == null ? null : fieldControl.TypedObject));
                RowCount++;

                Controls.Add(_targetField, 0, _targetFieldIndex);
                return;
            }

            SetRow(_targetField, _targetFieldIndex);
        }

        /// <summary>
        /// Linear search of the child field controls, comparing Field by reference; returns null
        /// when no control shows the field.
        /// </summary>
        public FormsEditorFieldControl FindFieldControl(Field field)
        {
            if (field == null)
                throw new ArgumentNullException("field");

            foreach (FormsEditorFieldControl fieldControl in FormUtilities.EnumerateChildControls<FormsEditorFieldControl>(this))
            {
                if (fieldControl.Field == field)
                    return fieldControl;
            }

            return null;
        }

        /// <summary>
        /// Returns the first child field control, placeholders included, whose client area contains
        /// the screen point, or null.
        /// </summary>
        public FormsEditorFieldControl GetFieldControlAt(Point screenPosition)
        {
            foreach (FormsEditorFieldControl fieldControl in FormUtilities.EnumerateChildControls<FormsEditorFieldControl>(this))
            {
                if (fieldControl.ClientRectangle.Contains(fieldControl.PointToClient(screenPosition)))
                    return fieldControl;
            }

            return null;
        }

        /// <summary>
        /// Finds where a drop at screenPoint would land. FieldAfter is the first non-placeholder
        /// field, in top-to-bottom order, whose vertical midpoint lies below the point, and
        /// FieldBefore is the field just above it. Each control converts the point into its own
        /// coordinates. Example: fields 20 high at Top 0, 20 and 40, with the point at column Y 25,
        /// give local Y values 25, 5 and -15; the second field matches (5 &lt; 10), so it becomes
        /// FieldAfter and the first becomes FieldBefore. With no match or no fields, both stay
        /// null.
        /// </summary>
        internal FieldSet GetFieldSetAt(Point screenPoint)
        {
            FieldSet set = new FieldSet();
            set.Column = this;

            List<FormsEditorFieldControl> fieldControls = new List<FormsEditorFieldControl>();

            foreach (FormsEditorFieldControl fieldControl in FormUtilities.EnumerateChildControls<FormsEditorFieldControl>(this))
            {
                if (!fieldControl.IsDropTarget)
                {
                    fieldControls.Add(fieldControl);
                }
            }

            if (fieldControls.Count == 0)
                return set;

            // Child enumeration order need not match screen order, so the fields are sorted by Top
            // before the midpoint test.
            fieldControls.Sort(new FieldPositionControlComparer());

            FormsEditorFieldControl target = null;
            int index = 0;

            for (; index < fieldControls.Count; index++)
            {
                FormsEditorFieldControl fieldControl = fieldControls[index];
                Point point = fieldControl.PointToClient(screenPoint);

                if (point.Y < fieldControl.Height / 2)
                {
                    target = fieldControl;
                    break;
                }
            }

            if (target != null)
            {
                set.FieldAfter = target;

                if (index >= 1)
                {
                    set.FieldBefore = fieldControls[index - 1];
                }
            }

            return set;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Repaints the whole panel whenever it scrolls.
        /// </summary>
        protected override void OnScroll(ScrollEventArgs se)
        {
            Invalidate();
            return;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion

        #region Internal Classes

        /// <summary>
        /// Result of GetFieldSetAt: the column under the pointer and the fields on either side of
        /// the drop point.
        /// </summary>
        internal class FieldSet
        {
            public FormsEditorColumnControl Column;
            public FormsEditorFieldControl FieldBefore;
            public FormsEditorFieldControl FieldAfter;

            /// <summary>
            /// Both fields null (pointer below every field, or an empty column) gives int.MaxValue,
            /// meaning the end. No field before gives row 0, the top. Otherwise
            /// FieldAfter.ControlIndex is returned.
            /// </summary>
            public int GetDropFieldIndex()
            {
                if (FieldAfter == null && FieldBefore == null)
                {
                    return int.MaxValue;
                }
                else if (FieldBefore == null)
                {
                    return 0;
                }
                else
                {
                    return FieldAfter.ControlIndex;
                }
            }
        }

        /// <summary>
        /// Orders field controls by their Top coordinate, top to bottom.
        /// </summary>
        private class FieldPositionControlComparer : IComparer<FormsEditorFieldControl>
        {
            #region IComparer<FormsEditorFieldControl> Members

            int IComparer<FormsEditorFieldControl>.Compare(FormsEditorFieldControl x, FormsEditorFieldControl y)
            {
                return x.Top.CompareTo(y.Top);
            }

            #endregion
        }

        #endregion

        #region Properties

        /// <summary>
        /// Reached through the owning zone control.
        /// </summary>
        public FormsEditorControl FormControl
        {
            get
            {
                return ZoneControl.FormControl;
            }
        }

        public FormsEditorZoneControl ZoneControl
        {
            get;
            private set;
        }

        public Column Column
        {
            get;
            private set;
        }

        #endregion
    }
}
