using System.Drawing;
using System.Windows.Forms;

namespace GalreTo.Runtime.Design
{
    /// <summary>
    /// Represents an item that can be added in a docked panel (the panel can contains multiple items)
    /// </summary>
    public class DockItem
    {
        /// <summary>
        /// Items can be closed and auto-hidden unless told otherwise.
        /// </summary>
        private bool _canClose = true;
        private bool _canAutoHide = true;
        private Rectangle _floatBounds = Rectangle.Empty;
        private Control _control;
        private string _title;
        private Image _image;
        private bool _selected;
        internal int _dockedWidth;
        internal int _dockedX;
        internal Rectangle _autoHideBounds;
        internal int _textWidth;
        internal int _textHeight;
        internal bool _reduced;

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the index of the item in <see cref="DockItemCollection"/>.
        /// </summary>
        /// <value>The index of the item.</value>
        public int Index
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the window containing this item.
        /// </summary>
        /// <value>The window containing the item.</value>
        public DockWindow Window
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets or sets the auto hide size.
        /// </summary>
        /// <value>The size of the auto hide window.</value>
        public int AutoHideSize
        {
            get;
            set;
        }

        /// <summary>
        /// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </returns>
        public override string ToString()
        {
            return Title;
        }

        /// <summary>
        /// Closes the window.
        /// </summary>
        public virtual void Close()
        {
            // Does nothing when the item is in no window or CanClose is false. The panel can veto,
            // and it is told about the close only after the removal.
            if (Window == null || !CanClose)
                return;

            DockPanel panel = Window.Panel;

            if (panel != null && !panel.CanCloseItem(this))
                return;

            // If this was the window's last item, the removal also takes the window out of its
            // owner.
            Window.Items.Remove(this);

            if (panel != null)
                panel.ItemIsClosed(this);
        }

        /// <summary>
        /// Updates the window.
        /// </summary>
        protected virtual void UpdateWindow()
        {
            if (Window != null)
            {
                bool controlInside = false;
                Control shownControl = Window.SelectedItem != null ? Window.SelectedItem.Control : Control;

                // The child panel shows one control. It is kept if it is already the selected
                // item's control; otherwise it is cleared, so a null Control leaves the panel empty.
                if (Window.ChildPanel.Controls.Count > 0)
                {
                    if (shownControl != Window.ChildPanel.Controls[0])
                    {
                        Window.ChildPanel.Controls.Clear();
                    }
                    else
                    {
                        controlInside = true;
                    }
                }

                if (shownControl != null && !controlInside)
                    Window.ChildPanel.Controls.Add(shownControl);

                Window.PerformLayout();
                Window.Caption.Invalidate();
                Window.ChildPanel.Invalidate();
                Window.TabsList.PerformLayout();
                Window.TabsList.Invalidate();
                Window.Invalidate();

                if (Window.Mode == DockWindowMode.AutoHide && Window.Panel != null)
                {
                    // The auto-hide panel for the window's side is looked up by Position cast to
                    // int.
                    Window.Panel.AutoHidePanels[(int)Window.Position].PerformLayout();
                    Window.Panel.AutoHidePanels[(int)Window.Position].Invalidate();
                }

                DockFloatWindow floatWindow = Window.Owner as DockFloatWindow;
                // A floating window's title follows the window's selected item.
                if (floatWindow != null && Window.SelectedItem != null)
                    floatWindow.Text = Window.SelectedItem.Title;
            }
        }

        /// <summary>
        /// Gets or sets the image of item.
        /// </summary>
        /// <value>The image.</value>
        public virtual Image Image
        {
            get
            {
                return _image;
            }
            set
            {
                if (_image == value)
                    return;

                _image = value;
                UpdateWindow();
            }
        }

        /// <summary>
        /// Sets the <see cref="DockItem.Selected"/> property value.
        /// </summary>
        /// <param name="value">if set to <c>true</c> [value].</param>
        protected internal virtual void SetSelected(bool value)
        {
            // Other items' flags are written directly, so they get no refresh of their own. With
            // no window, only this flag changes.
            _selected = value;

            if (Window == null)
                return;

            if (value)
            {
                // Selecting this item clears every other selection in the window.
                foreach (DockItem item in Window.Items)
                {
                    if (item != this)
                        item._selected = false;
                }
            }
            else
            {
                // Deselecting hands the selection to the first other item, so a window with two or
                // more items keeps one selected. A lone item is left with none.
                foreach (DockItem item in Window.Items)
                {
                    if (item != this)
                    {
                        item._selected = true;
                        break;
                    }
                }
            }

            UpdateWindow();
        }

        /// <summary>
        /// Gets or sets the float bounds.
        /// </summary>
        /// <value>The float bounds.</value>
        public virtual Rectangle FloatBounds
        {
            get
            {
                return _floatBounds;
            }
            set
            {
                // Only stored; changing FloatBounds triggers no refresh.
                _floatBounds = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="DockItem"/> is selected.
        /// </summary>
        /// <value><c>true</c> if selected; otherwise, <c>false</c>.</value>
        public virtual bool Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                // Setting the current value does nothing. This and the other setters refresh the
                // window only on a real change.
                if (_selected == value)
                    return;

                SetSelected(value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can close.
        /// </summary>
        /// <value><c>true</c> if this instance can close; otherwise, <c>false</c>.</value>
        public virtual bool CanClose
        {
            get
            {
                return _canClose;
            }
            set
            {
                if (_canClose == value)
                    return;

                _canClose = value;
                UpdateWindow();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can auto hide.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance can auto hide; otherwise, <c>false</c>.
        /// </value>
        public virtual bool CanAutoHide
        {
            get
            {
                return _canAutoHide;
            }
            set
            {
                if (_canAutoHide == value)
                    return;

                _canAutoHide = value;
                UpdateWindow();
            }
        }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public virtual string Title
        {
            get
            {
                return _title;
            }
            set
            {
                if (_title == value)
                    return;

                _title = value;
                UpdateWindow();
            }
        }

        /// <summary>
        /// Gets or sets the control.
        /// </summary>
        /// <value>The control.</value>
        public virtual Control Control
        {
            get
            {
                return _control;
            }
            set
            {
                if (_control == value)
                    return;

                _control = value;
                UpdateWindow();
            }
        }
    }
}
