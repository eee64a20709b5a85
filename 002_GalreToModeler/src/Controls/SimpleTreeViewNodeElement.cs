/*
 * Draws one tree-view row for a SimpleTreeViewNode and hosts a TextBox for in-place renaming of
 * it. Left to right, the row holds an 8-pixel plus/minus glyph at x=0, then either the node's
 * Image or a square ImageBrush, then the node's formatted text. Size, ArrangeCore and OnRender
 * each repeat the same offsets (12, then image plus gap), so a layout change must be made in all
 * three. Editing runs CreateEditor, then Return, Escape or loss of focus reaches CloseEditor,
 * which ends or cancels the node's edit and notifies the owning tree view on commit.
 */
#pragma warning disable 618

using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using GalreTo.Runtime.Diagnostics;
using System.Windows.Automation.Peers;

namespace GalreTo.Modeler.Controls
{
    internal class SimpleTreeViewNodeElement : UIElement
    {
        /// <summary>
        /// Shared by every row and frozen in the static constructor, so WPF does no change tracking
        /// on them and they may be used from any thread.
        /// </summary>
        private static readonly SolidColorBrush _focusBrush;
        private static readonly SolidColorBrush _editorBackgrounBrush;
        private static readonly Pen _focusPen;

        static SimpleTreeViewNodeElement()
        {
            _focusBrush = new SolidColorBrush(Color.FromRgb(122, 150, 223));
            _focusBrush.Opacity = 0.25;
            _focusBrush.Freeze();

            _focusPen = new Pen(Brushes.Black, 1);
            _focusPen.DashStyle = new DashStyle(new double[] { 2.0, 2.0 }, 0);
            _focusPen.Freeze();

            _editorBackgrounBrush = new SolidColorBrush(Colors.White);
            _editorBackgrounBrush.Opacity = 0.5;
            _editorBackgrounBrush.Freeze();
        }

        /// <summary>
        /// Node may be null; ToString, OnCreateAutomationPeer, BrushSize and VisualChildrenCount
        /// guard against that, while layout and rendering assume it is set.
        /// </summary>
        public SimpleTreeViewNodeElement(SimpleTreeViewNode node)
        {
            Node = node;
        }

        public override string ToString()
        {
            if (Node == null)
                return base.ToString();
            return Node.ToString();
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            if (Node == null)
                return base.OnCreateAutomationPeer();

            // The node may supply its own automation peer; if it returns null, the element's
            // default peer is used.
            AutomationPeer peer = Node.OnCreateAutomationPeer();
            if (peer != null)
                return peer;

            return base.OnCreateAutomationPeer();
        }

        public SimpleTreeViewNode Node { get; private set; }

        /// <summary>
        /// Side of the square ImageBrush, kept 4 below the row height; for example, an ItemHeight
        /// of 20 gives 16. It is 0 when there is no node or tree view.
        /// </summary>
        private double BrushSize
        {
            get
            {
                if (Node == null || Node.TreeView == null)
                    return 0;

                return Node.TreeView.ItemHeight - 4;
            }
        }

        internal TextBox Editor { get; private set; }

        /// <summary>
        /// Width sums a 12 left margin, the image or brush plus 4, and the text plus 4. With
        /// ItemHeight 20, a brush and text 50 wide, that is 12 + 20 + 54 = 86. Height is always the
        /// tree's ItemHeight.
        /// </summary>
        internal Size Size
        {
            get
            {
                double size = 12;

                // image
                if (Node.Image != null)
                {
                    size += Node.Image.Width + 4;
                }
                else if (Node.ImageBrush != null)
                {
                    size += BrushSize + 4;
                }

                // text
                size += Node.FormattedText.Width + 4;

                return new Size(size, Node.TreeView.ItemHeight);
            }
        }

        internal void CreateEditor(string text)
        {
            Editor = new TextBox();
            Editor.Background = _editorBackgrounBrush;
            Editor.Focusable = true;
            Editor.MaxLines = 1;
            Editor.HorizontalAlignment = HorizontalAlignment.Left;
            Editor.VerticalAlignment = VerticalAlignment.Top;
            Editor.FontSize = Node.FontSize;
            Editor.FontWeight = Node.FontWeight;
            Editor.FontStretch = Node.FontStretch;
            Editor.FontStyle = Node.FontStyle;
            Editor.FontFamily = Node.FontFamily;
            Editor.Text = text;

            // Runs after the defaults are set, so the node can override any of them.
            Node.InternalAdaptEditor(Editor);

            Editor.SelectAll();

            // The box joins this element's visual tree before Focus is called. It is only exposed
            // as a child while Node.IsEdited is true.
            AddVisualChild(Editor);

            Editor.Focus();

            Editor.LostFocus += OnEditorLostFocus;
            Editor.LostKeyboardFocus += OnEditorLostFocus;
            Editor.KeyDown += OnEditorKeyDown;

            // The owning tree view keeps its own reference to the active editor.
            Node.TreeView.Editor = Editor;
        }
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            HitTestResult hit = base.HitTestCore(hitTestParameters);
            if (hit == null)
            {
                // Any point tested against this element counts as a hit, so clicks on undrawn
                // parts of the row, such as the gap between glyph and text, still reach it.
                hit = new PointHitTestResult(this, hitTestParameters.HitPoint);
            }
            return hit;
        }
        protected override void ArrangeCore(Rect finalRect)
        {
            base.ArrangeCore(finalRect);

            if (Node.IsEdited)
            {
                Rect rc = finalRect;

                // Puts the editor 5 to the left of the text origin. With a 16 brush, that is 12 +
                // 16 + 4 − 5 = 27. The width is 4 more than the final rect.
                double offset = 12;

                if (Node.Image != null)
                {
                    offset += Node.Image.Width + 4;
                }
                else if (Node.ImageBrush != null)
                {
                    offset += BrushSize + 4;
                }
                offset -= 5;

                rc.Location = new Point(offset, 0.5);
                rc.Size = new Size(rc.Width + 4, rc.Height);
                Editor.Arrange(rc);
            }
        }
        private void OnEditorLostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Losing focus counts as a commit. If committing throws, the error is reported and
                // the edit is cancelled instead, which still tears the editor down.
                CloseEditor(true);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                e.Handled = true;
                CloseEditor(false);
            }
        }
        private void OnEditorKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                CloseEditor(true);
                return;
            }
            if (e.Key == Key.Escape)
            {
                CloseEditor(false);
            }
        }
        /// <summary>
        /// Without an editor this returns at once, so repeated calls are harmless.
        /// </summary>
        private void CloseEditor(bool commit)
        {
            if (Editor == null)
                return;

            if (commit)
            {
                Node.EndEdit();
            }
            else
            {
                Node.CancelEdit();
            }

            Node.InternalCloseEditor(Editor);

            RemoveVisualChild(Editor);

            Editor.LostFocus -= OnEditorLostFocus;
            Editor.KeyDown -= OnEditorKeyDown;

            // Editor is cleared before Focus() takes focus from the box, so a focus-loss handler
            // that still fires hits the null guard above and returns.
            Editor = null;

            // Removing the box and changing the text can change the row width, so the tree
            // re-measures.
            Node.TreeView.InvalidateMeasure();

            Focus();

            if (commit)
            {
                // Only a committed edit is reported to the tree view; a cancel is not.
                Node.TreeView.OnNodeChanged(Node);
            }
        }
        protected override int VisualChildrenCount
        {
            get
            {
                if (Node == null)
                    return 0;

                if (Node.IsEdited)
                {
                    return 1;
                }
                return 0;
            }
        }
        /// <summary>
        /// The index is ignored because there is at most one child, the editor.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            if (Node.IsEdited)
            {
                return Editor;
            }
            return null;
        }
        internal bool IsInPlusMinusArea(double x)
        {
            return x < 8;
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);

            // Repaints so the focus rectangle, drawn only while IsKeyboardFocused, disappears.
            InvalidateVisual();
        }
        protected override void OnRender(DrawingContext drawingContext)
        {
            double offset = 0.0;

            // Lets the node draw first, before the row content, on the same drawing context.
            Node.OnBeginRenderElement(drawingContext, this);


            // draw focus
            if (IsKeyboardFocused && !Node.IsEdited)
            {
                // The focus box starts 2 before the text rather than 4. With a 16 brush, it starts
                // at 12 + 16 + 2 = 30 and is Size.Width − 32 wide.
                double rectoOffset = 12;

                if (Node.Image != null)
                {
                    rectoOffset += Node.Image.Width + 2;
                }
                else if (Node.ImageBrush != null)
                {
                    rectoOffset += BrushSize + 2;
                }

                drawingContext.DrawRoundedRectangle(_focusBrush, _focusPen, new Rect(new Point(rectoOffset, 0), new Size(Size.Width - rectoOffset - 2, Size.Height)), 2, 2);
            }

            // The glyph is drawn only when the node has children, but the 12-pixel slot is
            // reserved either way, so text lines up across rows.
            if (Node.ChildNodes.Count > 0)
            {
                SimpleTreeView.RenderPlusOrMinus(drawingContext,
                    new Point(offset, (Node.TreeView.ItemHeight - 8) / 2),
                    8,
                    Node.IsExpanded,
                    Node.IsHighlighted);
            }
            offset += 8;
            offset += 4;

            if (Node.Image != null)
            {
                drawingContext.DrawImage(Node.Image, new Rect(offset, (Node.TreeView.ItemHeight - Node.Image.Height) / 2, Node.Image.Width, Node.Image.Height));

                offset += Node.Image.Width;
                offset += 4;
            }
            else if (Node.ImageBrush != null)
            {
                double brushSize = BrushSize;

                drawingContext.DrawRectangle(Node.ImageBrush, null, new Rect(offset, (Node.TreeView.ItemHeight - brushSize) / 2, brushSize, brushSize));

                offset += brushSize;
                offset += 4;
            }

            // An underline is added to the node's own decoration collection only for this draw.
            // The text's decorations are reset to that collection afterwards, so the FormattedText
            // does not stay underlined.
            TextDecorationCollection sd = Node.TextDecorations;
            if (Node.IsHighlighted)
            {
                sd.Add(TextDecorations.Underline);
            }
            Node.FormattedText.SetTextDecorations(sd);
            // While editing, the TextBox covers the text, so the text itself is not drawn.
            if (!Node.IsEdited)
            {
                drawingContext.DrawText(Node.FormattedText, new Point(offset, (Node.TreeView.ItemHeight - Node.FormattedText.Height) / 2));
            }
            Node.FormattedText.SetTextDecorations(Node.TextDecorations);
        }
    }
}
