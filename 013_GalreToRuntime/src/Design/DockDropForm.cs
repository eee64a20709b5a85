/*
 * Shows a docking guide over a DockPanel while a tab or a group of dock windows is dragged, then
 * turns the drop into changes to the panel's windows. HandleMouseMove runs on each drag step. It
 * clears DropWindow, TargetItem and DropWindowPosition, then hit-tests the cursor against floating
 * windows, the panel's four edge indicators and the docked window under the cursor, records the
 * chosen target, and moves SelectionForm to preview it. HandleMouseUp reads that recorded state,
 * moves the dragged item or windows, lays out every owner it touched and closes the form. After
 * Escape sets Canceled, both handlers return at once. The static hit tests are shared with
 * DockFloatDropForm, which draws the center indicator over floating windows.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Design
{
    public class DockDropForm : Form
    {
        /// <summary>
        /// Inset in pixels applied to the four arm hit bands of the center indicator, so each band
        /// starts a few pixels inside the image edge.
        /// </summary>
        public const int MoveThreshold = 4;

        /// <summary>
        /// The panel must not be null. locationOffset is subtracted from the cursor position
        /// wherever a new floating window or a floating preview is placed, so the drop lands where
        /// the dragged content was held.
        /// </summary>
        public DockDropForm(DockPanel panel, Point locationOffset)
        {
            if (panel == null)
                throw new ArgumentNullException("panel");

            this.LocationOffset = locationOffset;
            this.Panel = panel;

            this.FormBorderStyle = FormBorderStyle.None;
            this.ShowInTaskbar = false;


            // The form takes the panel's size so the edge indicators drawn in OnPaint, and tested
            // in OnTop, OnBottom, OnLeft and OnRight, sit along the panel's edges.
            this.Height = this.Panel.Height;
            this.Width = this.Panel.Width;

            //// FF00FF (magenta)
            this.TransparencyKey = Color.Magenta;
            // With the back color equal to the transparency key, the form's background is
            // see-through and only the indicator images drawn in OnPaint show.
            this.BackColor = Color.Magenta;

            // SelectionForm is the preview rectangle that SelectionBounds moves. FloatDropForm
            // carries the center indicator that HandleMouseMove places over floating windows.
            this.SelectionForm = this.Panel.CreateSelectionForm();
            this.FloatDropForm = new DockFloatDropForm(panel);
        }

        protected override void Dispose(bool disposing)
        {
            // The base form is disposed first, and then the SelectionForm this form obtained from
            // the panel.
            base.Dispose(disposing);

            if (this.SelectionForm != null)
            {
                this.SelectionForm.Dispose();
            }
        }

        #region Properties

        /// <summary>
        /// Set only by Escape in OnKeyPress. Once true, HandleMouseMove and HandleMouseUp return
        /// without acting.
        /// </summary>
        public bool Canceled { get; private set; }

        public Point LocationOffset { get; private set; }
        
        public Form SelectionForm { get; private set; }

        public DockFloatDropForm FloatDropForm { get; private set; }

        public DockPanel Panel { get; private set; }

        /// <summary>
        /// Drop state written by HandleMouseMove and read by HandleMouseUp. DropWindow with a
        /// position splits that window. DropWindow without a position joins its tabs. TargetItem
        /// alone inserts at that tab. A position alone docks at that panel edge. When none is set,
        /// the drop floats.
        /// </summary>
        public DockWindow DropWindow { get; internal set; }

        public DockItem DropItem { get; internal set; }

        public DockItem TargetItem { get; internal set; }

        public DockWindowPosition? DropWindowPosition { get; internal set; }

        private Rectangle _dropCenterBounds;

        /// <summary>
        /// Client coordinates of the docked window currently offered as a drop target. An empty
        /// value hides the center indicator and makes every OnDrop test return false.
        /// </summary>
        public virtual Rectangle DropCenterBounds
        {
            get
            {
                return this._dropCenterBounds;
            }
            set
            {
                // Skipping equal values keeps repeated mouse moves over the same window from
                // forcing a repaint each time.
                if (this._dropCenterBounds == value)
                {
                    return;
                }

                this._dropCenterBounds = value;
                // Invalidate makes OnPaint redraw the center indicator at the new bounds.
                this.Invalidate();
            }
        }

        /// <summary>
        /// Takes screen coordinates, because SelectionForm is a top-level form. An empty rectangle
        /// hides the preview. The getter returns only the client rectangle, whose location is
        /// always zero.
        /// </summary>
        public virtual Rectangle SelectionBounds
        {
            get
            {
                return this.SelectionForm.ClientRectangle;
            }
            set
            {
                if (value.IsEmpty)
                {
                    this.SelectionForm.Visible = false;
                    return;
                }

                this.SelectionForm.Location = value.Location;
                this.SelectionForm.Size = value.Size;
                this.SelectionForm.Visible = true;
            }
        }

        #endregion

        #region Events

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);

            // Character 27 is Escape. The drag is cancelled, and this form, the preview and the
            // floating indicator are all hidden.
            if (e.KeyChar == (char)27)
            {
                e.Handled = true;

                this.Canceled = true;
                this.Visible = false;
                this.SelectionForm.Visible = false;
                this.FloatDropForm.Visible = false;
            }
        }

        /// <summary>
        /// True when the cursor lies strictly inside the top edge indicator, which OnPaint draws
        /// half a tab-strip height below the top and centred horizontally. Example: with
        /// TabsListHeight 24, form width 400 and a 40×30 image, the hit area is X 181–219 and Y
        /// 13–41.
        /// </summary>
        public virtual bool OnTop(Point screenLocation)
        {
            screenLocation = this.PointToClient(screenLocation);

            return (screenLocation.Y > this.Panel.TabsListHeight / 2 && screenLocation.Y < this.Panel.TabsListHeight / 2 + DockPanel.DockDropTopImage.Height &&
                screenLocation.X > (this.Width - DockPanel.DockDropTopImage.Width) / 2 && screenLocation.X < (this.Width - DockPanel.DockDropTopImage.Width) / 2 + DockPanel.DockDropTopImage.Width);
        }

        /// <summary>
        /// Mirrors OnTop at the bottom edge. The image is raised from the bottom by half a
        /// tab-strip height, matching its OnPaint position.
        /// </summary>
        public virtual bool OnBottom(Point screenLocation)
        {
            screenLocation = this.PointToClient(screenLocation);

            return (screenLocation.Y > this.Height - DockPanel.DockDropBottomImage.Height - this.Panel.TabsListHeight / 2 && screenLocation.Y < this.Height - this.Panel.TabsListHeight / 2 &&
                screenLocation.X > (this.Width - DockPanel.DockDropBottomImage.Width) / 2 && screenLocation.X < (this.Width - DockPanel.DockDropBottomImage.Width) / 2 + DockPanel.DockDropBottomImage.Width);
        }

        /// <summary>
        /// Left edge indicator: half a tab-strip height in from the left and centred vertically.
        /// The edges are exclusive, as in the other tests.
        /// </summary>
        public virtual bool OnLeft(Point screenLocation)
        {
            screenLocation = this.PointToClient(screenLocation);

            return (screenLocation.Y > (this.Height - DockPanel.DockDropLeftImage.Height) / 2 && screenLocation.Y < (this.Height - DockPanel.DockDropLeftImage.Height) / 2 + DockPanel.DockDropLeftImage.Height &&
                screenLocation.X > this.Panel.TabsListHeight / 2 && screenLocation.X < this.Panel.TabsListHeight / 2 + DockPanel.DockDropLeftImage.Width);
        }

        /// <summary>
        /// Right edge indicator: its right side is half a tab-strip height in from the form's right
        /// edge, centred vertically.
        /// </summary>
        public virtual bool OnRight(Point screenLocation)
        {
            screenLocation = this.PointToClient(screenLocation);

            return (screenLocation.Y > (this.Height - DockPanel.DockDropRightImage.Height) / 2 && screenLocation.Y < (this.Height - DockPanel.DockDropRightImage.Height) / 2 + DockPanel.DockDropRightImage.Height &&
                screenLocation.X > this.Width - DockPanel.DockDropRightImage.Width - this.Panel.TabsListHeight / 2 && screenLocation.X < this.Width - this.Panel.TabsListHeight / 2);
        }

        /// <summary>
        /// Center square of the cross-shaped center image, which is centred in dropCenterBounds.
        /// The area is the image less 32 pixels on every side. Example: bounds 0,0,200,200 and a
        /// 100-pixel image give left = top = 50, so a hit needs X and Y between 82 and 118,
        /// exclusive.
        /// </summary>
        public static bool OnDropCenter(Control control, Rectangle dropCenterBounds, Point screenLocation)
        {
            if (control == null)
                throw new ArgumentNullException("control");

            // Checked before the control conversion, so an empty target never reports a hit.
            if (dropCenterBounds.IsEmpty)
                return false;

            // The bounds are in the control's client coordinates, so the screen point is converted
            // into that frame.
            screenLocation = control.PointToClient(screenLocation);

            int left = dropCenterBounds.Left + (dropCenterBounds.Width - DockPanel.DockDropCenterImage.Width) / 2;
            int top = dropCenterBounds.Top + (dropCenterBounds.Height - DockPanel.DockDropCenterImage.Height) / 2;

            return (screenLocation.X > left + 32 && screenLocation.X < left + DockPanel.DockDropCenterImage.Width - 32 &&
                screenLocation.Y > top + 32 && screenLocation.Y < top + DockPanel.DockDropCenterImage.Height - 32);
        }

        public virtual bool OnDropCenter(Point screenLocation)
        {
            return OnDropCenter(this, this.DropCenterBounds, screenLocation);
        }

        /// <summary>
        /// Top arm: the same horizontal band as the center square, and a 24-pixel-high strip
        /// starting MoveThreshold below the image top. With the example above, X 82–118 and Y
        /// 54–78.
        /// </summary>
        public static bool OnDropTop(Control control, Rectangle dropCenterBounds, Point screenLocation)
        {
            if (control == null)
                throw new ArgumentNullException("control");

            if (dropCenterBounds.IsEmpty)
                return false;

            screenLocation = control.PointToClient(screenLocation);

            int left = dropCenterBounds.Left + (dropCenterBounds.Width - DockPanel.DockDropCenterImage.Width) / 2;
            int top = dropCenterBounds.Top + (dropCenterBounds.Height - DockPanel.DockDropCenterImage.Height) / 2;

            return (screenLocation.X > left + 32 && screenLocation.X < left + DockPanel.DockDropCenterImage.Width - 32 &&
                screenLocation.Y > top + MoveThreshold && screenLocation.Y < top + MoveThreshold + 24);
        }

        public virtual bool OnDropTop(Point screenLocation)
        {
            return OnDropTop(this, this.DropCenterBounds, screenLocation);
        }

        /// <summary>
        /// Left arm: a 24-pixel-wide strip starting MoveThreshold in from the image's left edge, at
        /// the center square's height. With the example above, X 54–78 and Y 82–118.
        /// </summary>
        public static bool OnDropLeft(Control control, Rectangle dropCenterBounds, Point screenLocation)
        {
            if (control == null)
                throw new ArgumentNullException("control");

            if (dropCenterBounds.IsEmpty)
                return false;

            screenLocation = control.PointToClient(screenLocation);

            int left = dropCenterBounds.Left + (dropCenterBounds.Width - DockPanel.DockDropCenterImage.Width) / 2;
            int top = dropCenterBounds.Top + (dropCenterBounds.Height - DockPanel.DockDropCenterImage.Height) / 2;

            return (screenLocation.X > left + MoveThreshold && screenLocation.X < left + MoveThreshold + 24 &&
                screenLocation.Y > top + 32 && screenLocation.Y < top + DockPanel.DockDropCenterImage.Height - 32);
        }

        public virtual bool OnDropLeft(Point screenLocation)
        {
            return OnDropLeft(this, this.DropCenterBounds, screenLocation);
        }

        /// <summary>
        /// Right arm: from MoveThreshold past the center square's right side to MoveThreshold
        /// inside the image's right edge. With the example above, X 122–146 and Y 82–118.
        /// </summary>
        public static bool OnDropRight(Control control, Rectangle dropCenterBounds, Point screenLocation)
        {
            if (control == null)
                throw new ArgumentNullException("control");

            if (dropCenterBounds.IsEmpty)
                return false;

            screenLocation = control.PointToClient(screenLocation);

            int left = dropCenterBounds.Left + (dropCenterBounds.Width - DockPanel.DockDropCenterImage.Width) / 2;
            int top = dropCenterBounds.Top + (dropCenterBounds.Height - DockPanel.DockDropCenterImage.Height) / 2;

            return (screenLocation.X > left + DockPanel.DockDropCenterImage.Width - 32 + MoveThreshold && screenLocation.X < left + DockPanel.DockDropCenterImage.Width - MoveThreshold &&
                screenLocation.Y > top + 32 && screenLocation.Y < top + DockPanel.DockDropCenterImage.Height - 32);
        }

        public virtual bool OnDropRight(Point location)
        {
            return OnDropRight(this, this.DropCenterBounds, location);
        }

        /// <summary>
        /// Bottom arm: the vertical mirror of the right arm. With the example above, X 82–118 and Y
        /// 122–146.
        /// </summary>
        public static bool OnDropBottom(Control control, Rectangle dropCenterBounds, Point screenLocation)
        {
            if (control == null)
                throw new ArgumentNullException("control");

            if (dropCenterBounds.IsEmpty)
                return false;

            screenLocation = control.PointToClient(screenLocation);

            int left = dropCenterBounds.Left + (dropCenterBounds.Width - DockPanel.DockDropCenterImage.Width) / 2;
            int top = dropCenterBounds.Top + (dropCenterBounds.Height - DockPanel.DockDropCenterImage.Height) / 2;

            return (screenLocation.X > left + 32 && screenLocation.X < left + DockPanel.DockDropCenterImage.Width - 32 &&
                screenLocation.Y > top + DockPanel.DockDropCenterImage.Height - 32 + MoveThreshold && screenLocation.Y < top + DockPanel.DockDropCenterImage.Height - MoveThreshold);
        }

        /// <summary>
        /// Applies the same bottom-arm test as the static overload, but computes it inline against
        /// this form and its DropCenterBounds.
        /// </summary>
        public virtual bool OnDropBottom(Point location)
        {
            Rectangle clipBounds = this.DropCenterBounds;

            if (clipBounds.IsEmpty)
                return false;

            location = this.PointToClient(location);

            int left = clipBounds.Left + (clipBounds.Width - DockPanel.DockDropCenterImage.Width) / 2;
            int top = clipBounds.Top + (clipBounds.Height - DockPanel.DockDropCenterImage.Height) / 2;

            return (location.X > left + 32 && location.X < left + DockPanel.DockDropCenterImage.Width - 32 &&
                location.Y > top + DockPanel.DockDropCenterImage.Height - 32 + MoveThreshold && location.Y < top + DockPanel.DockDropCenterImage.Height - MoveThreshold);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);


            // The center indicator is drawn only while a docked window is offered, centred in
            // DropCenterBounds by the same arithmetic the OnDrop tests use.
            Rectangle clipBounds = this.DropCenterBounds;

            if (!clipBounds.IsEmpty)
            {
                int left = clipBounds.Left + (clipBounds.Width - DockPanel.DockDropCenterImage.Width) / 2;
                int top = clipBounds.Top + (clipBounds.Height - DockPanel.DockDropCenterImage.Height) / 2;
                e.Graphics.DrawImage(DockPanel.DockDropCenterImage, left, top);
            }


            // The four edge indicators are always drawn, each inset by half the tab-strip height,
            // at the positions OnTop, OnBottom, OnLeft and OnRight test.
            e.Graphics.DrawImage(DockPanel.DockDropTopImage, (this.Width - DockPanel.DockDropTopImage.Width) / 2, this.Panel.TabsListHeight / 2);


            e.Graphics.DrawImage(DockPanel.DockDropBottomImage, (this.Width - DockPanel.DockDropBottomImage.Width) / 2,
                this.Height - DockPanel.DockDropBottomImage.Height - this.Panel.TabsListHeight / 2);


            e.Graphics.DrawImage(DockPanel.DockDropLeftImage, this.Panel.TabsListHeight / 2, (this.Height - DockPanel.DockDropLeftImage.Height) / 2);


            e.Graphics.DrawImage(DockPanel.DockDropRightImage, this.Width - DockPanel.DockDropLeftImage.Width -
                this.Panel.TabsListHeight / 2, (this.Height - DockPanel.DockDropLeftImage.Height) / 2);
        }

        #endregion

        /// <summary>
        /// Returning false lets showing this form activate it, so it can receive the Escape key
        /// handled in OnKeyPress.
        /// </summary>
        protected override bool ShowWithoutActivation
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// location is in screen coordinates. A size with zero width or height gives an empty
        /// rectangle, which hides the preview.
        /// </summary>
        private void SetSelection(Point location, Size size)
        {
            this.SelectionBounds = new Rectangle(location, size);
        }

        /// <summary>
        /// location is in control's client coordinates and is used only when a new floating window
        /// is placed. A non-null item takes precedence over windows. The form closes at the end, or
        /// early when a window group is dropped onto itself or is already floating.
        /// </summary>
        public virtual void HandleMouseUp(Control control, Point location, IEnumerable<DockWindow> windows, DockItem item)
        {
            if (control == null)
                throw new ArgumentNullException("control");

            if (this.Canceled)
                return;

            // Every owner whose windows change is added here and asked to lay out after the move.
            DistinctDictionary<IDockWindowOwner> owners = new DistinctDictionary<IDockWindowOwner>();

            this.FloatDropForm.Visible = false;

            // Single-tab drop. The branches follow the drop-state combinations recorded by
            // HandleMouseMove.
            if (item != null)
            {
                if (this.DropWindow != null)
                {
                    // Split: a new window is placed beside DropWindow, on the recorded side,
                    // within the same owner, and receives the item.
                    if (this.DropWindowPosition != null)
                    {
                        DockWindow window = new DockWindow();
                        window.Position = this.DropWindowPosition.Value;
                        window.PositionRelativeTo = this.DropWindow;
                        this.DropWindow.Owner.Windows.Add(window);
                        window.Items.Add(item);

                        owners.Add(this.DropWindow.Owner);
                    }
                    else
                    {
                        DockWindow moving = item.Window;
                        // Read before the item is added elsewhere, so a source window whose only
                        // item is this one is known and removed from the panel afterwards.
                        bool removeWindow = (moving != null && moving.Items.Count == 1);

                        if (this.TargetItem != null)
                        {
                            // Inserting at the target tab's index places the dropped tab at that
                            // tab's position.
                            this.DropWindow.Items.Insert(this.TargetItem.Index, item);
                        }
                        else
                        {
                            this.DropWindow.Items.Add(item);
                        }

                        if (removeWindow)
                        {
                            this.Panel.Windows.Remove(moving);
                        }

                        owners.Add(this.Panel);
                    }
                }
                else if (this.TargetItem != null)
                {
                    // Within the same window the tab is reordered. Otherwise it is inserted at the
                    // target tab's position in that window.
                    if (item.Window == this.TargetItem.Window)
                    {
                        this.TargetItem.Window.Items.Move(item, this.TargetItem.Index);
                    }
                    else
                    {
                        this.TargetItem.Window.Items.Insert(this.TargetItem.Index, item);
                    }
                }
                else
                {
                    // Edge dock: a new window is added to the panel at the recorded edge, with no
                    // relative window.
                    if (this.DropWindowPosition != null)
                    {
                        DockWindow window = new DockWindow();
                        window.Position = this.DropWindowPosition.Value;
                        this.Panel.Windows.Add(window);

                        DockWindow moving = item.Window;
                        bool removeWindow = (moving != null && moving.Items.Count == 1);

                        window.Items.Add(item);

                        if (removeWindow)
                        {
                            this.Panel.Windows.Remove(moving);
                        }

                        owners.Add(this.Panel);
                    }
                    else
                    {
                        // No target, so the item floats in a new window that takes the item's
                        // FloatBounds size.
                        DockFloatWindow floatWindow = this.Panel.CreateFloatWindow();

                        floatWindow.Size = item.FloatBounds.Size;

                        // Example: cursor at 300,200 with LocationOffset 20,10 puts the window's
                        // corner at control point 280,190 before conversion to screen coordinates.
                        location = new Point(location.X - this.LocationOffset.X, location.Y - this.LocationOffset.Y);

                        floatWindow.Location = control.PointToScreen(location);

                        this.Panel.FloatWindows.Add(floatWindow);

                        DockWindow window = new DockWindow();
                        floatWindow.Windows.Add(window);
                        window.Items.Add(item);

                        owners.Add(this.Panel);
                        owners.Add(floatWindow);
                    }
                }
            }
            else if (windows != null)
            {
                // The sequence is copied once so it can be counted, indexed and checked with
                // Contains below.
                List<DockWindow> items = new List<DockWindow>(windows);

                if (items.Count > 0)
                {
                    if (this.DropWindow != null)
                    {
                        if (this.DropWindowPosition != null)
                        {
                            DockWindow window = new DockWindow();
                            window.Position = this.DropWindowPosition.Value;
                            window.PositionRelativeTo = this.DropWindow;
                            this.DropWindow.Owner.Windows.Add(window);

                            foreach (DockWindow item2 in items)
                            {
                                // Each loop walks a snapshot of item2.Items, so moving items out
                                // of it does not disturb the enumeration.
                                foreach (DockItem item3 in new List<DockItem>(item2.Items))
                                {
                                    window.Items.Add(item3);
                                }

                                // Emptied source windows are removed from their owners, and those
                                // owners are laid out too.
                                if (item2.Owner != null)
                                {
                                    owners.Add(item2.Owner);
                                    item2.Owner.Windows.Remove(item2);
                                }
                            }

                            owners.Add(this.DropWindow.Owner);
                        }
                        else
                        {
                            // -1 means no target tab, so items are appended to DropWindow.
                            int targetIndex = (this.TargetItem != null) ? this.TargetItem.Index : -1;

                            foreach (DockWindow item2 in items)
                            {
                                int index2 = 0;

                                foreach (DockItem item3 in new List<DockItem>(item2.Items))
                                {
                                    // Items keep their order after the target. For a target index
                                    // of 2, three items land at 2, 3 and 4. index2 restarts at
                                    // zero for each source window.
                                    if (targetIndex >= 0)
                                    {
                                        this.DropWindow.Items.Insert(targetIndex + index2, item3);
                                        index2++;
                                    }
                                    else
                                    {
                                        this.DropWindow.Items.Add(item3);
                                    }
                                }

                                if (item2.Owner != null)
                                {
                                    owners.Add(item2.Owner);
                                    item2.Owner.Windows.Remove(item2);
                                }
                            }
                        }
                    }
                    else
                    {
                        if (this.DropWindowPosition != null)
                        {
                            DockWindow window = new DockWindow();
                            window.Position = this.DropWindowPosition.Value;
                            this.Panel.Windows.Add(window);

                            // Edge dock for a window group. The items are gathered into one new
                            // window at the recorded edge, and each source window is removed from
                            // the panel.
                            foreach (DockWindow item2 in new List<DockWindow>(items))
                            {
                                if (item2.Owner != null)
                                {
                                    owners.Add(item2.Owner);
                                }

                                foreach (DockItem item3 in new List<DockItem>(item2.Items))
                                {
                                    window.Items.Add(item3);
                                }

                                this.Panel.Windows.Remove(item2);
                            }

                            owners.Add(this.Panel);
                        }
                        else
                        {
                            // Dropping a group onto a tab of its own first window closes the form
                            // with no change.
                            if (this.TargetItem != null && this.TargetItem.Window == items[0])
                            {
                                this.Close();
                                return;
                            }

                            // A group that already sits in a floating window is left unchanged
                            // when there is no target.
                            if (items[0].Owner is DockFloatWindow)
                            {
                                this.Close();
                                return;
                            }

                            DockFloatWindow floatWindow = this.Panel.CreateFloatWindow();
                            // The new floating window takes the first window's size and the same
                            // offset-adjusted placement as a single floated item.
                            floatWindow.Size = items[0].Size;

                            location = new Point(location.X - this.LocationOffset.X, location.Y - this.LocationOffset.Y);
                            floatWindow.Location = control.PointToScreen(location);
                            this.Panel.FloatWindows.Add(floatWindow);

                            foreach (DockWindow item2 in items)
                            {
                                // A window placed relative to one that stays behind loses that
                                // reference, so windows in the new floating window refer only to
                                // windows moved with them.
                                if (item2.PositionRelativeTo != null && !items.Contains(item2.PositionRelativeTo))
                                {
                                    item2.PositionRelativeTo = null;
                                }
                                floatWindow.Windows.Add(item2);
                            }

                            owners.Add(floatWindow);
                            owners.Add(this.Panel);
                        }
                    }
                }
            }

            // Layout runs only after every move is done, so each owner lays out its final set of
            // windows.
            foreach (IDockWindowOwner owner in owners)
            {
                owner.PerformLayout();
            }

            this.Close();
        }
        
        /// <summary>
        /// location is in control's client coordinates. moving is the docked window being dragged,
        /// and it is never offered as a join or split target. floatMoving is the floating window
        /// being dragged. An empty floatSize means no floating preview is shown when nothing else
        /// matches.
        /// </summary>
        public virtual void HandleMouseMove(Control control, Point location, DockWindow moving, DockFloatWindow floatMoving, Size floatSize)
        {
            if (control == null)
                throw new ArgumentNullException("control");

            if (this.Canceled)
                return;

            // Cleared on every move, so a target from an earlier position never carries into the
            // drop.
            this.DropWindowPosition = null;
            this.DropWindow = null;
            this.TargetItem = null;

            Point screenLocation = control.PointToScreen(location);

            DockFloatWindow floatWindow0 = this.Panel.GetFloatWindowFromPoint(screenLocation);

            // First case: the cursor is over a floating window other than the one being dragged.
            if (floatWindow0 != null && floatMoving != floatWindow0)
            {
                DockWindow window0 = floatWindow0.GetWindowFromPoint(screenLocation);

                if (window0 != null)
                {
                    // The floating indicator is laid over the window under the cursor. Its
                    // DropCenterBounds starts at zero with the window's size, so the center image
                    // is centred in that window.
                    Point screenOrigin = window0.PointToScreen(Point.Empty);

                    this.FloatDropForm.Show();
                    this.FloatDropForm.Location = screenOrigin;
                    this.FloatDropForm.DropCenterBounds = new Rectangle(Point.Empty, window0.Size);
                    this.FloatDropForm.Size = window0.Size;


                    // The center square, the caption or the tab strip means join. A tab under the
                    // cursor becomes TargetItem; otherwise the whole window becomes DropWindow.
                    if (this.FloatDropForm.OnDropCenter(screenLocation)
                        || window0.Caption.Bounds.Contains(window0.Caption.PointToClient(screenLocation))
                        || new Rectangle(new Point(), window0.TabsList.Size).Contains(window0.TabsList.PointToClient(screenLocation)))
                    {
                        Point p0 = window0.TabsList.PointToClient(screenLocation);
                        this.TargetItem = window0.TabsList.GetItemAt(p0.X, p0.Y);
                        if (this.TargetItem != null)
                        {
                            Rectangle itemTargetBounds = window0.TabsList.GetItemBounds(this.TargetItem);

                            // Tab bounds are converted to screen coordinates because
                            // SelectionBounds positions a top-level form.
                            itemTargetBounds.Location = window0.TabsList.PointToScreen(itemTargetBounds.Location);

                            this.SelectionBounds = itemTargetBounds;
                        }
                        else
                        {
                            this.SetSelection(screenOrigin, window0.Size);
                            this.DropWindow = window0;
                        }
                        return;
                    }
                    else if (this.FloatDropForm.OnDropLeft(screenLocation))
                    {
                        // The arms preview half of the window. Example: a 300×200 window gives a
                        // 150×200 area at its origin for left; for right the same area starts 150
                        // pixels to the right.
                        this.SetSelection(screenOrigin, new Size(window0.Width / 2, window0.Height));
                        this.DropWindowPosition = DockWindowPosition.Left;
                        this.DropWindow = window0;
                        return;
                    }
                    else if (this.FloatDropForm.OnDropRight(screenLocation))
                    {
                        this.SetSelection(new Point(screenOrigin.X + (window0.Width / 2), screenOrigin.Y), new Size(window0.Width / 2, window0.Height));
                        this.DropWindowPosition = DockWindowPosition.Right;
                        this.DropWindow = window0;
                        return;
                    }
                    else if (this.FloatDropForm.OnDropTop(screenLocation))
                    {
                        this.SetSelection(screenOrigin, new Size(window0.Width, window0.Height / 2));
                        this.DropWindowPosition = DockWindowPosition.Top;
                        this.DropWindow = window0;
                        return;
                    }
                    else if (this.FloatDropForm.OnDropBottom(screenLocation))
                    {
                        this.SetSelection(new Point(screenOrigin.X, screenOrigin.Y + (window0.Height / 2)), new Size(window0.Width, window0.Height / 2));
                        this.DropWindowPosition = DockWindowPosition.Bottom;
                        this.DropWindow = window0;
                        return;
                    }
                }
                else
                {
                    // No dock window is under the cursor inside that floating window, so its
                    // indicator is hidden and the panel checks below run.
                    this.FloatDropForm.Visible = false;
                }
            }
            else if (floatWindow0 != null && floatWindow0 == floatMoving)
            {
                DockWindow window0 = floatWindow0.GetWindowFromPoint(screenLocation);

                if (window0 != null)
                {
                    if (window0.Caption.Bounds.Contains(window0.Caption.PointToClient(screenLocation))
                        || new Rectangle(new Point(), window0.TabsList.Size).Contains(window0.TabsList.PointToClient(screenLocation)))
                    {
                        Point p0 = window0.TabsList.PointToClient(screenLocation);
                        this.TargetItem = window0.TabsList.GetItemAt(p0.X, p0.Y);
                        if (this.TargetItem != null)
                        {
                            Rectangle itemTargetBounds = window0.TabsList.GetItemBounds(this.TargetItem);

                            itemTargetBounds.Location = window0.TabsList.PointToScreen(itemTargetBounds.Location);

                            this.SelectionBounds = itemTargetBounds;
                            return;
                        }
                    }
                }
            }

            // The edge indicators preview a quarter of the panel. Example: an 800×600 panel gives
            // an 800×150 strip at the top, or one starting at Y 450 for the bottom.
            if (this.OnTop(screenLocation))
            {
                this.SetSelection(this.Panel.PointToScreen(Point.Empty), new Size(this.Panel.Width, this.Panel.Height / 4));
                this.DropWindowPosition = DockWindowPosition.Top;
                return;
            }
            else if (this.OnBottom(screenLocation))
            {
                Point p = Point.Empty;
                p.Y += this.Panel.Height - this.Panel.Height / 4;
                this.SetSelection(this.Panel.PointToScreen(p), new Size(this.Panel.Width, this.Panel.Height / 4));
                this.DropWindowPosition = DockWindowPosition.Bottom;
                return;
            }
            else if (this.OnLeft(screenLocation))
            {
                this.SetSelection(this.Panel.PointToScreen(Point.Empty), new Size(this.Panel.Width / 4, this.Panel.Height));
                this.DropWindowPosition = DockWindowPosition.Left;
                return;
            }
            else if (this.OnRight(screenLocation))
            {
                Point p = Point.Empty;
                p.X += this.Panel.Width - this.Panel.Width / 4;
                this.SetSelection(this.Panel.PointToScreen(p), new Size(this.Panel.Width / 4, this.Panel.Height));
                this.DropWindowPosition = DockWindowPosition.Right;
                return;
            }
            else
            {
                // Last, the docked window under the cursor, which is offered the center cross
                // unless it is the window being dragged.
                DockWindow window0 = this.Panel.GetWindowFromPoint(screenLocation);

                if (window0 != null && window0 != moving)
                {
                    this.DropWindow = window0;

                    // The window's origin is taken relative to the panel's client area. OnPaint
                    // and the OnDrop tests read DropCenterBounds as this form's client
                    // coordinates.
                    this.DropCenterBounds = new Rectangle(this.Panel.PointToClient(window0.PointToScreen(Point.Empty)), window0.Size);

                    if (this.OnDropCenter(screenLocation)
                        || window0.Caption.Bounds.Contains(window0.Caption.PointToClient(screenLocation))
                        || new Rectangle(new Point(), window0.TabsList.Size).Contains(window0.TabsList.PointToClient(screenLocation)))
                    {
                        Point p = window0.TabsList.PointToClient(screenLocation);
                        this.TargetItem = window0.TabsList.GetItemAt(p.X, p.Y);

                        if (this.TargetItem != null)
                        {
                            Rectangle itemTargetBounds = window0.TabsList.GetItemBounds(this.TargetItem);

                            itemTargetBounds.Location = window0.TabsList.PointToScreen(itemTargetBounds.Location);

                            this.SelectionBounds = itemTargetBounds;
                        }
                        else
                        {
                            this.SetSelection(window0.PointToScreen(Point.Empty), window0.Size);
                            this.DropWindowPosition = null;
                        }
                        return;
                    }
                    else if (this.OnDropLeft(screenLocation))
                    {
                        this.SetSelection(window0.PointToScreen(Point.Empty), new Size(window0.Width / 2, window0.Height));
                        this.DropWindowPosition = DockWindowPosition.Left;
                        return;
                    }
                    else if (this.OnDropRight(screenLocation))
                    {
                        // The right half starts at half the window's width, converted from window
                        // to screen coordinates.
                        this.SetSelection(window0.PointToScreen(new Point(window0.Width / 2, 0)), new Size(window0.Width / 2, window0.Height));
                        this.DropWindowPosition = DockWindowPosition.Right;
                        return;
                    }
                    else if (this.OnDropTop(screenLocation))
                    {
                        this.SetSelection(window0.PointToScreen(Point.Empty), new Size(window0.Width, window0.Height / 2));
                        this.DropWindowPosition = DockWindowPosition.Top;
                        return;
                    }
                    else if (this.OnDropBottom(screenLocation))
                    {
                        this.SetSelection(window0.PointToScreen(new Point(0, window0.Height / 2)), new Size(window0.Width, window0.Height / 2));
                        this.DropWindowPosition = DockWindowPosition.Bottom;
                        return;
                    }
                    else
                    {
                        // Over the window but off every indicator, so DropWindow is cleared and
                        // the drop will not join or split it. The float preview below applies.
                        this.DropWindow = null;
                    }
                }
                else
                {
                    // Over the dragged window's own tab strip: a tab under the cursor is offered
                    // for reordering. Otherwise the preview is hidden and the float preview is
                    // skipped.
                    if (window0 != null && window0 == moving && new Rectangle(new Point(), window0.TabsList.Size).Contains(window0.TabsList.PointToClient(screenLocation)))
                    {
                        Point p = window0.TabsList.PointToClient(screenLocation);
                        this.TargetItem = window0.TabsList.GetItemAt(p.X, p.Y);
                        if (this.TargetItem != null)
                        {
                            Rectangle itemTargetBounds = window0.TabsList.GetItemBounds(this.TargetItem);

                            itemTargetBounds.Location = window0.TabsList.PointToScreen(itemTargetBounds.Location);

                            this.SelectionBounds = itemTargetBounds;

                            return;
                        }

                        this.SelectionBounds = Rectangle.Empty;
                        return;
                    }

                    // Nothing to dock into, so the target is cleared and the center indicator
                    // disappears on the next paint.
                    this.DropWindow = null;
                    this.DropCenterBounds = Rectangle.Empty;
                }
            }

            // Fallback preview of a floating drop, offset by LocationOffset just as HandleMouseUp
            // places the new floating window.
            if (!floatSize.IsEmpty)
            {
                this.SetSelection(control.PointToScreen(new Point(location.X - this.LocationOffset.X, location.Y - this.LocationOffset.Y)), floatSize);
            }
            else
            {
                this.SelectionBounds = Rectangle.Empty;
            }
        }
    }
}
