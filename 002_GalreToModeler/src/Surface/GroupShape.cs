/*
 * Hosts child shapes inside one GroupPanel, its only visual child, and runs the three-step drag
 * protocol of IDragShape. StartDragging hit-tests the mouse-down point and records which of three
 * modes applies. With Shift held over a tree node of a container child, a link drag begins and is
 * drawn as an Arrow on the content canvas. Over a draggable child, that child moves inside the
 * panel. Otherwise the whole group moves. Drag and StopDragging tell the mode from the fields that
 * StartDragging filled, so the three calls must come in that order for each gesture. Measure,
 * arrange and visual-tree queries are all passed to the panel, and subclasses supply the children
 * through AddShapeToGroup and RemoveShapeFromGroup.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using GalreTo.Modeler.Controls;
using GalreTo.Modeler.Utilities;
using GalreTo.Modeler.Automation;
using GalreTo.Model.Common.Design;
using GalreTo.Model;
using GalreTo.Modeler.Design;
using System.Windows.Media.Effects;
using System.ComponentModel.Design.Serialization;
using System.CodeDom;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Design;

namespace GalreTo.Modeler.Surface
{
    public abstract class GroupShape : Shape, IDragShape
    {
        /// <summary>
        /// CreatePanel is virtual and runs here, inside the base constructor, so an override
        /// executes before the derived constructor body and cannot rely on fields that body
        /// assigns.
        /// </summary>
        protected GroupShape(ModelerSurface surface)
            : base(surface)
        {
            this.Panel = this.CreatePanel();
            this.Panel.GroupShape = this;

            // Registers the panel as the single visual child that VisualChildrenCount and
            // GetVisualChild report.
            this.AddVisualChild(this.Panel);
        }

        /// <summary>
        /// Creates GroupShapeAutomationPeer for this GroupShape.
        /// </summary>
        /// <returns>Automation peer.</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new GroupShapeAutomationPeer(this);
        }

        /// <summary>
        /// Assigned once in the constructor and never null afterwards.
        /// </summary>
        protected internal GroupPanel Panel
        {
            get;
            private set;
        }

        public abstract IEnumerable<Shape> Shapes { get; }

        public abstract int ShapeCount { get; }

        /// <summary>
        /// Null by default. GetVisualChild copies the value onto the panel whenever the two differ.
        /// </summary>
        public virtual string HeaderText
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Looks only at the panel's direct children, so a shape nested deeper inside a child is
        /// not counted.
        /// </summary>
        internal bool IsChildShape(Shape shape)
        {
            foreach (UIElement child in this.Panel.Children)
            {
                if (child.Equals(shape))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Source tree node of a Shift link drag, or null when no link drag is running.
        /// </summary>
        private SimpleTreeViewNode _draggingTreeViewNode;
        /// <summary>
        /// Container that owns the source node. A link drag is active whenever this or the node is
        /// set.
        /// </summary>
        private ContainerShape _draggingContainerShape;
        /// <summary>
        /// Tree node last found under the mouse during a link drag, used to place the highlight.
        /// </summary>
        private SimpleTreeViewNode _draggingTargetTreeViewNode;
        /// <summary>
        /// Feedback arrow shown on ContentCanvas for the length of a link drag.
        /// </summary>
        private Arrow _draggingArrow;
        /// <summary>
        /// Child being moved inside the panel. When this is null and no link drag is active, Drag
        /// moves the whole group.
        /// </summary>
        private Shape _draggingShape;
        /// <summary>
        /// Every Drag call measures its offset from this point, so moves use the total offset and
        /// do not build up deltas.
        /// </summary>
        private Point _draggingMouseDownPoint;
        /// <summary>
        /// Group position at mouse-down. It is the base both for moving the group and for growing
        /// it leftward or upward.
        /// </summary>
        private Point _draggingGroupShapePosition;
        /// <summary>
        /// Child position at mouse-down. The total mouse offset is added to it.
        /// </summary>
        private Point _draggingShapePosition;
        /// <summary>
        /// Highlight on the current target node. It is removed on each move and again at drop.
        /// </summary>
        private RelationAdorner _relationAdorner;
        /// <summary>
        /// Positions of all children taken at mouse-down, so that growing the group shifts siblings
        /// from where they started and not from where they were last moved.
        /// </summary>
        private IDictionary<UIElement, Point> _draggingShapesPositions;
        /// <summary>
        /// Restarted on every StartDragging and stopped in StopDragging after non-link drags.
        /// </summary>
        private Stopwatch _draggingWatch = new Stopwatch();

        void IDragShape.StartDragging(Point mouseDownPoint)
        {
            _draggingWatch = new Stopwatch();
            _draggingWatch.Start();
            _draggingMouseDownPoint = mouseDownPoint;
            _draggingGroupShapePosition = WpfUtilities.GetLeftTop(this);
            // Taken before any move so the snapshot holds the true start positions.
            _draggingShapesPositions = this.Panel.GetChildrenTopLeft();

            // Shift is read once here. Releasing it during the drag does not change the mode.
            bool isShiftKeyDown = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;

            // The first panel child under the point that qualifies decides the mode, because each
            // qualifying branch returns at once.
            foreach (Shape shape in this.Surface.GetShapesIntersecting(mouseDownPoint))
            {
                if (this.IsChildShape(shape))
                {
                    #region Process SHIFT + clic

                    if (isShiftKeyDown)
                    {
                        // move to treeview node without links?
                        ContainerShape containerShape = shape as ContainerShape;
                        if (containerShape != null && containerShape.CanDragTreeViewNode)
                        {
                            // GetTreeViewNodeAt expects coordinates relative to the tree view, so
                            // the mouse is read again in that space.
                            Point pointTv = Mouse.GetPosition(containerShape.TreeView);
                            _draggingTreeViewNode = containerShape.GetTreeViewNodeAt(pointTv);
                            _draggingContainerShape = containerShape;

                            if (_draggingTreeViewNode != null || _draggingContainerShape != null)
                            {
                                WpfUtilities.BringToFront(containerShape);

                                _draggingArrow = new Arrow();
                                _draggingArrow.Options |= ArrowOptions.VerticalBreak;
                                _draggingArrow.Opacity = 1.0;
                                _draggingArrow.HeadHeight = 6.0d;
                                _draggingArrow.HeadWidth = 6.0d;

                                _draggingArrow.Stroke = Brushes.Black;
                                _draggingArrow.StrokeThickness = 2.0d;
                                // The arrow lives on ContentCanvas, so its start is read in canvas
                                // coordinates. Both ends begin at the same point, giving a
                                // zero-length arrow until the first Drag. The stored
                                // _draggingMouseDownPoint is left unchanged.
                                mouseDownPoint = Mouse.GetPosition(this.Surface.ContentCanvas);
                                _draggingArrow.X1 = mouseDownPoint.X;
                                _draggingArrow.Y1 = mouseDownPoint.Y;
                                _draggingArrow.X2 = mouseDownPoint.X;
                                _draggingArrow.Y2 = mouseDownPoint.Y;
                                this.Surface.ContentCanvas.Children.Add(_draggingArrow);
                                // The largest Z-index keeps the arrow above every other canvas
                                // child during the drag.
                                System.Windows.Controls.Panel.SetZIndex(_draggingArrow, Int32.MaxValue);

                                return;
                            }
                        }
                    }

                    #endregion

                    // A child that cannot be dragged does not end the search. The loop goes on to
                    // the next shape under the point.
                    if (shape.CanDrag)
                    {
                        _draggingShape = shape;
                        _draggingShapePosition = WpfUtilities.GetLeftTop(_draggingShape);

                        WpfUtilities.BringToFront(_draggingShape);
                        _draggingShape.BringLinksToFront();
                        // Returning here keeps _draggingShapesPositions, which child mode needs
                        // when the child is pushed past the top or left padding.
                        return;
                    }
                }
            }

            // Reached when no child qualifies, which selects group mode.
            _draggingShape = null;
            _draggingShapesPositions = null;
        }

        void IDragShape.Drag(Point mouseMovePoint)
        {
            Vector vector = mouseMovePoint - _draggingMouseDownPoint;

            // A zero offset means the mouse has not left the press point, so nothing is redrawn.
            if (vector.Length == 0)
                return;

            // The old highlight is dropped on every move and added again below only if a valid
            // target is still under the mouse.
            if (_relationAdorner != null)
                _relationAdorner.Remove();

            if (_draggingTreeViewNode != null || _draggingContainerShape != null)
            {
                // move to treeview node without links?

                _draggingArrow.X2 = mouseMovePoint.X;
                _draggingArrow.Y2 = mouseMovePoint.Y;

                foreach (Shape shape in this.Surface.GetShapesIntersecting(mouseMovePoint))
                {
                    ContainerShape containerShape = shape as ContainerShape;
                    if (containerShape != null)
                    {
                        Point pointTv = Mouse.GetPosition(containerShape.TreeView);
                        _draggingTargetTreeViewNode = containerShape.GetTreeViewNodeAt(pointTv);

                        // The source node itself is never highlighted. The first container showing
                        // a different node wins.
                        if (!object.ReferenceEquals(_draggingTargetTreeViewNode, _draggingTreeViewNode) && _draggingTargetTreeViewNode != null)
                        {
                            _relationAdorner = RelationAdorner.Add(_draggingTargetTreeViewNode.Element);
                            break;
                        }
                    }
                }
            }
            else if (_draggingShape != null)
            {
                // Child mode. x and y are the child's position relative to the panel's padded
                // content area. A negative value means the child has been dragged past the left or
                // top padding.
                double posX = _draggingShapePosition.X + vector.X;
                double posY = _draggingShapePosition.Y + vector.Y;

                double x = posX - this.Panel.Padding.Left;
                double y = posY - this.Panel.Padding.Top;

                // Example: padding left 10, child start X 15, vector.X -20. Then posX is -5 and x
                // is -15, so the group's left becomes max(0, groupX - 15). The child is pinned at
                // left 10, and TranslateChildren receives the start snapshot with (+15, 0). The
                // siblings keep their place on screen while the group grows to the left.
                if (x < 0 || y < 0)
                {
                    Vector move = new Vector();

                    double left;

                    if (x < 0)
                    {
                        // Clamped at 0 so the group never leaves the canvas to the left, even when
                        // the child is dragged further.
                        Canvas.SetLeft(this, Math.Max(0, _draggingGroupShapePosition.X + x));
                    
                        move.X = x;
                        left = Panel.Padding.Left;
                    }
                    else
                        left = _draggingShapePosition.X + vector.X;

                    double top;

                    if (y < 0)
                    {
                        Canvas.SetTop(this, Math.Max(_draggingGroupShapePosition.Y + y, 0));

                        move.Y = y;
                        top = Panel.Padding.Top;
                    }
                    else
                        top = _draggingShapePosition.Y + vector.Y;

                    // Only the axes that went negative carry a non-zero move, so the other axis is
                    // not translated.
                    GroupPanel.TranslateChildren(_draggingShapesPositions, -move);
                    _draggingShape.SetPosition(left, top);
                }
                else
                {
                    _draggingShape.SetPosition(_draggingShapePosition.X + vector.X, _draggingShapePosition.Y + vector.Y);
                }

                // Re-measuring lets the group resize around the child's new position.
                Panel.InvalidateMeasure();

                _draggingShape.InvalidateLinks();
            }
            else
            {
                // Group mode: both coordinates are clamped at 0. Every child's links are
                // invalidated because the children moved with the group.
                this.SetPosition(Math.Max(0, _draggingGroupShapePosition.X + vector.X), Math.Max(0, _draggingGroupShapePosition.Y + vector.Y));

                foreach (var shape in this.Shapes)
                {
                    shape.InvalidateLinks();
                }
            }
        }

        void IDragShape.StopDragging(Point mouseUpPoint)
        {
            Vector vector = mouseUpPoint - _draggingMouseDownPoint;

            // The highlight is removed before either branch runs, so it never outlives the
            // gesture.
            if (_relationAdorner != null)
            {
                _relationAdorner.Remove();
                _relationAdorner = null;
            }

            if (_draggingTreeViewNode != null || _draggingContainerShape != null)
            {
                SimpleTreeViewNode treeNodeFound = null;
                foreach (Shape shape in this.Surface.GetShapesIntersecting(mouseUpPoint))
                {
                    ContainerShape containerShape = shape as ContainerShape;
                    if (containerShape != null)
                    {
                        Point pointTv = Mouse.GetPosition(containerShape.TreeView);
                        SimpleTreeViewNode nodeAtPoint = containerShape.GetTreeViewNodeAt(pointTv);

                        // Only a node different from the source node is kept, so treeNodeFound
                        // never holds the source node when the loop ends.
                        if (nodeAtPoint != null && !object.ReferenceEquals(nodeAtPoint, _draggingTreeViewNode))
                        {
                            treeNodeFound = nodeAtPoint;
                            WpfUtilities.BringToFront(containerShape);
                            break;
                        }
                    }
                }

                // create link
                if (treeNodeFound != null)
                {
                    this.Surface.OnLinkCreated(_draggingContainerShape, _draggingTreeViewNode, ((ModelTreeView)treeNodeFound.TreeView).Shape, treeNodeFound);
                }
                else
                {
                    // No node was found, so only the first shape under the drop point receives
                    // OnLinkCreated, with a null target node. If no shape is there, no link is
                    // created.
                    foreach (Shape shape in this.Surface.GetShapesIntersecting(mouseUpPoint))
                    {
                        this.Surface.OnLinkCreated(_draggingContainerShape, _draggingTreeViewNode, shape, null);
                        break;
                    }
                }

                // Clearing both fields ends link mode, and removing the arrow cleans up the
                // canvas.
                _draggingContainerShape = null;
                _draggingTreeViewNode = null;

                this.Surface.ContentCanvas.Children.Remove(_draggingArrow);
                _draggingArrow = null;
            }
            else
            {
                _draggingWatch.Stop();

                // A press and release at the same point on a child counts as a click. The child
                // reference is cleared and the method returns early. In every other case only the
                // position snapshot is released.
                if (vector.Length == 0)
                {
                    if (_draggingShape != null)
                    {
                        _draggingShape = null;
                        return;
                    }
                }

                _draggingShapesPositions = null;
            }
            
        }

        /// <summary>
        /// Called from the base constructor. The Metro ribbon style gives the panel square corners.
        /// </summary>
        protected virtual GroupPanel CreatePanel()
        {
            GroupPanel panel = new GroupPanel(this.Surface);

            if (FontsAndColorsOptions.Current.CurrentSet.GetRibbonStyle() == GalreTo.Modeler.Design.RibbonStyle.Metro)
            {
                panel.Radius = 0;
            }

            return panel;
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            try
            {
                bool intersects = false;

                // Focuses the panel only when no shape other than this group lies under the click,
                // so clicks on child shapes are left to those children.
                foreach (Shape shape in this.Surface.GetShapesIntersecting(e.GetPosition(this.Surface.ContentCanvas)))
                {
                    if (!shape.Equals(this))
                    {
                        intersects = true;
                        break;
                    }
                }

                if (intersects)
                    return;

                if (this.Panel != null)
                    FocusUtilities.Focus(this.Panel);
            }
            catch (Exception ex)
            {
                // An exception is passed to ExceptionHandler and the event is marked handled, so
                // it stops bubbling.
                ExceptionHandler.HandleException(ex);
                e.Handled = true;
            }
        }

        protected void AddShapeToGroup(Shape shape)
        {
            if (shape == null)
                throw new ArgumentNullException("shape");

            shape.ParentShape = this;

            // The child is first detached from any Panel that holds it, because a WPF element can
            // have only one parent panel.
            shape.FocusVisualStyle = DefaultFocusVisualStyle;
            Panel panel = shape.Parent as Panel;
            if (panel != null)
                panel.Children.Remove(shape);
            this.Panel.Children.Add(shape);
        }

        protected void RemoveShapeFromGroup(Shape shape)
        {
            if (shape == null)
                throw new ArgumentNullException("shape");

            this.Panel.Children.Remove(shape);

            shape.ParentShape = null;
        }

        public void MoveOverlappingGroups()
        {
            // normal runs from the centre to the top-left corner, so its length is half this
            // group's diagonal.
            Rect rect = this.GetBounds();
            Point center = rect.GetCenter();
            Vector normal = rect.TopLeft - center;

            // Example: this 200x100 centred at (100,50) has a half-diagonal of about 111.8.
            // Another group 100x100 centred at (150,50) has about 70.7. The direction is (1,0),
            // the distance is about 182.5, and the point passed to AnimateMove is about
            // (332.5,50).
            foreach (GroupShape otherShape in this.Surface.GetShapesIntersecting<GroupShape>(this.AbsoluteBounds))
            {
                if (otherShape != this)
                {
                    Rect otherRect = otherShape.GetBounds();
                    Point otherCenter = otherRect.GetCenter();

                    Vector search = otherCenter - center;
                    search.Normalize();

                    Vector otherNormal = otherRect.TopLeft - otherCenter;
                    search *= normal.Length + otherNormal.Length;

                    Point to = otherCenter + search;

                    otherShape.AnimateMove(to, OnAnimateMoveTick);
                }
            }
        }

        private void OnAnimateMoveTick(object sender, ShapeEventArgs e)
        {
            // Inflating by 20 on each side means cancellation is requested only once the moving
            // group is at least 20 units clear of this one.
            Rect rect = e.Shape.AbsoluteBounds;
            rect.Inflate(20, 20);
            if (!rect.IntersectsWith(this.AbsoluteBounds))
                e.Cancel = true;
        }

        public void AutoSize()
        {
            this.Panel.InvalidateMeasure();
        }

        public void LayoutChildren()
        {
            this.Panel.LayoutChildren();
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// The index is ignored because the panel is the only visual child. Header text is synced
        /// here, during visual-tree queries.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            if (Panel.HeaderText != this.HeaderText)
                Panel.HeaderText = this.HeaderText;
            return this.Panel;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // The panel always fills the group's full final size.
            this.Panel.Arrange(new Rect(new Point(), finalSize));
            return finalSize;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // The group's desired size is whatever the panel asks for.
            this.Panel.Measure(availableSize);
            return this.Panel.DesiredSize;
        }
    }
}
