/*
 * Contract for one row of a tree-style property list. It exposes selection and edit flags, text in
 * display and typed form together with any invalid text and error, and three rectangles for row,
 * node and cell layout. It also carries the property descriptor and type editor, plus calls to
 * scroll the row into view, repaint it and edit it. EndEdit's flag cancels the edit.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.ComponentModel;

namespace GalreTo.Modeler.Design
{
    public interface ITreeViewListNode
    {
        bool Selected { get; set; }
        bool IsEditable { get; }
        bool IsReadOnly { get; }
        bool CanConvertToString { get; }
        Exception Error { get; set; }

        TreeViewListNode Node { get; }
        string Text { get; set; }
        string ToolTipText { get; set; }
        object Tag { get; set; }

        string InvalidText { get; set; }
        object TypedValue { get; set; }

        Rectangle RowBounds { get; }
        Rectangle Bounds { get; }
        Rectangle CellBounds { get; }

        PropertyDescriptor Descriptor { get; }
        UITypeEditorEditStyle EditStyle { get; }
        UITypeEditor Editor { get; }

        void EnsureVisible();
        void Invalidate();

        void BeginEdit();
        void EndEdit(bool cancel);
    }
}
