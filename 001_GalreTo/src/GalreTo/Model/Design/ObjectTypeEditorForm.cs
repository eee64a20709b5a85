/*
 * A dialog that edits either a plain text value or a typed value made of a literal, a type name, a
 * culture name and an array flag. The constructor chooses the mode once: in typed mode it adds
 * three more rows and a taller window, and the TypedValue property then converts between those
 * fields and an ObjectTypeEditor.TypedValue; in plain mode only the value box is used and read
 * back as a string.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GalreTo.Model.Design
{
    /// <summary>
    /// Dialog of the <see cref="ObjectTypeEditor"/>: the value as text, and, for a typed value, its type name,
    /// culture and whether it is an array.
    /// </summary>
    public class ObjectTypeEditorForm : Form
    {
        /// <summary>
        /// Fixed for the life of the form; it decides both which rows exist and what TypedValue
        /// returns.
        /// </summary>
        private readonly bool _useTypedValue;
        private readonly TextBox _textLiteral = new TextBox();
        private readonly TextBox _textTypeName = new TextBox();
        private readonly TextBox _textCulture = new TextBox();
        private readonly CheckBox _checkIsArray = new CheckBox();

        public ObjectTypeEditorForm(bool useTypedValue)
        {
            _useTypedValue = useTypedValue;
            Text = "Value";
            Icon = ImageLibrary.GalreToIcon;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            // 70 pixels is sized for the single value row plus the buttons; 150 leaves room for
            // the three extra typed rows.
            ClientSize = new Size(400, useTypedValue ? 150 : 70);

            TableLayoutPanel layout = new TableLayoutPanel();
            layout.Dock = DockStyle.Fill;
            layout.ColumnCount = 2;
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 90f));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            AddRow(layout, "Value:", _textLiteral);
            if (useTypedValue)
            {
                AddRow(layout, "Type name:", _textTypeName);
                AddRow(layout, "Culture:", _textCulture);
                _checkIsArray.Text = "Array";
                AddRow(layout, string.Empty, _checkIsArray);
            }

            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.Dock = DockStyle.Fill;
            buttons.FlowDirection = FlowDirection.RightToLeft;
            Button cancel = new Button { Text = "&Cancel", DialogResult = DialogResult.Cancel };
            Button ok = new Button { Text = "&OK", DialogResult = DialogResult.OK };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            // The buttons take the next free row and span both columns; RowCount is raised
            // afterwards just as AddRow does, keeping it equal to the number of rows used.
            layout.Controls.Add(buttons, 0, layout.RowCount);
            layout.SetColumnSpan(buttons, 2);
            layout.RowCount++;
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.Add(layout);
        }

        /// <summary>
        /// Puts the label in column 0 and the control in column 1 of the row numbered RowCount,
        /// then increments RowCount, so successive calls stack rows top to bottom in call order.
        /// </summary>
        private static void AddRow(TableLayoutPanel layout, string label, Control control)
        {
            control.Dock = DockStyle.Fill;
            layout.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left }, 0, layout.RowCount);
            layout.Controls.Add(control, 1, layout.RowCount);
            layout.RowCount++;
        }

        /// <summary>
        /// Gets or sets the edited value: a <see cref="ObjectTypeEditor.TypedValue"/> when the form edits typed
        /// values, else the text.
        /// </summary>
        public object TypedValue
        {
            get
            {
                if (!_useTypedValue)
                    return _textLiteral.Text;

                ObjectTypeEditor.TypedValue value = new ObjectTypeEditor.TypedValue();
                value.Literal = _textLiteral.Text;
                // Empty boxes become null rather than "", so an unset type name or culture reads
                // as absent, while the literal keeps "" as a real empty value.
                value.TypeName = _textTypeName.Text.Length > 0 ? _textTypeName.Text : null;
                value.CultureName = _textCulture.Text.Length > 0 ? _textCulture.Text : null;
                value.IsArray = _checkIsArray.Checked;
                return value;
            }
            set
            {
                ObjectTypeEditor.TypedValue typed = value as ObjectTypeEditor.TypedValue;
                if (typed != null)
                {
                    _textLiteral.Text = typed.Literal;
                    // A null TypeName or CultureName leaves an empty box, which the getter turns
                    // back into null, so a round trip keeps the absence.
                    _textTypeName.Text = typed.TypeName;
                    _textCulture.Text = typed.CultureName;
                    _checkIsArray.Checked = typed.IsArray;
                }
                else
                {
                    // A value that is not a TypedValue, even in typed mode, fills only the value
                    // box as text and leaves the other fields as they were.
                    _textLiteral.Text = value != null ? value.ToString() : string.Empty;
                }
            }
        }
    }
}
