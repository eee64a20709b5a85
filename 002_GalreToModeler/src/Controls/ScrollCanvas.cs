using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using GalreTo.Modeler.Surface;
using System.Collections.Generic;
using GalreTo.Runtime.Utilities;
using GalreTo.Modeler.Utilities;

// version with a scale transform. Scale is before the translate in the matrix

namespace GalreTo.Modeler.Controls
{
    /// <summary>
    /// Panel that hosts a single Canvas and implements IScrollInfo by moving and scaling that
    /// canvas through its render transform instead of arranging it at an offset.
    /// </summary>
    public class ScrollCanvas : Panel, IScrollInfo
    {
        private Size _viewPortSize;
        internal MapZoom Zoom { get; set; }
        private readonly TranslateTransform _translate;
        private readonly ScaleTransform _scale;

        public event EventHandler ExtentComputed;

        public ScrollCanvas(double tileHeight, double tileWidth)
        {
            // it's critical to the algorithm that the canvas be the child (the scroll canvas is measured with infinity and the value is sent to the child, which meands that default scrollviewer can be used)
            ContentCanvas = new Canvas();
            ContentCanvas.FocusVisualStyle = Shape.GetCanvasFocusVisualStyle(tileHeight, tileWidth);
            Extent = Size.Empty;

            ContentCanvas.Background = Brushes.White;

            Backdrop = new Border();
            ContentCanvas.Children.Add(Backdrop);

            ScrollIncrement = new Size(10.0, 10.0);

            TransformGroup transformGroup = new TransformGroup();
            _scale = new ScaleTransform();
            _translate = new TranslateTransform();

            // Scale is added before translate, so the translate is applied in already scaled
            // units; offsets below are therefore in scaled pixels.
            transformGroup.Children.Add(_scale);
            transformGroup.Children.Add(_translate);

            ContentCanvas.RenderTransform = transformGroup;

            // Any change to either transform must reach the ScrollViewer so its scroll bars match
            // the new offset or zoom.
            _translate.Changed += OnTranslateChanged;
            _scale.Changed += OnScaleChanged;

            Children.Add(ContentCanvas);
        }

        public IEnumerable<T> GetShapesIntersecting<T>(Rect bounds) where T : Shape
        {
            // A visual and its parent can both map to the same shape, so results are collected
            // without duplicates.
            DistinctDictionary<T> hitResults = new DistinctDictionary<T>();

            RectangleGeometry rectangle = new RectangleGeometry(bounds);
            
            // Hit testing starts at the content canvas, so the bounds are in canvas coordinates,
            // not in the scaled and translated view.
            VisualTreeHelper.HitTest(
                ContentCanvas,
                null,
                result =>
                {
                    Shape shape = result.VisualHit as Shape;
                    if (shape == null)
                    {
                        // The hit is often a child visual of the shape, so the parent and then the
                        // registered model node are tried before giving up.
                        shape = VisualTreeHelper.GetParent(result.VisualHit) as Shape;
                        if (shape == null)
                        {
                            shape = ModelerSurface.GetModelNode(result.VisualHit) as Shape;
                        }
                    }
                    if (shape == null)
                    {
                        // Visuals that map to no shape are skipped and the walk goes on, so hits
                        // under them are still found.
                        return HitTestResultBehavior.Continue;
                    }
                    // Checked against the runtime type so that subclasses of T are also returned.
                    if (typeof(T).IsAssignableFrom(shape.GetType()))
                    {
                        hitResults.Add((T)shape);
                    }
                    return HitTestResultBehavior.Continue;
                }, 
                new GeometryHitTestParameters(rectangle)
                );

            return hitResults;
        }

        public IEnumerable<Shape> GetShapesIntersecting(Point position)
        {
            DistinctDictionary<Shape> hitResults = new DistinctDictionary<Shape>();

            VisualTreeHelper.HitTest(
                ContentCanvas,
                null,
                result =>
                {
                    Shape shape = result.VisualHit as Shape;
                    if (shape == null)
                    {
                        shape = VisualTreeHelper.GetParent(result.VisualHit) as Shape;
                        if (shape == null)
                        {
                            shape = ModelerSurface.GetModelNode(result.VisualHit) as Shape;
                        }
                    }
                    if (shape != null)
                    {
                        hitResults.Add(shape);
                    }
                    return HitTestResultBehavior.Continue;
                }, 
                new PointHitTestParameters(position)
                );

            return hitResults;
        }

        public IEnumerable<Link> GetLinksIntersecting(Point point)
        {
            // A point is widened to a 4 by 4 square so thin link lines can be hit without exact
            // pixel precision.
            return GetLinksIntersecting(new Rect(point, new Size(4, 4)));
        }

        public IEnumerable<Link> GetLinksIntersecting(Rect bounds)
        {
            DistinctDictionary<Link> hitResults = new DistinctDictionary<Link>();

            RectangleGeometry rectangle = new RectangleGeometry(bounds);
            
            VisualTreeHelper.HitTest(
                ContentCanvas, 
                null,
                result => 
                {
                    Link link = result.VisualHit as Link;
                    if (link == null)
                    {
                        link = VisualTreeHelper.GetParent(result.VisualHit) as Link;
                        if (link == null)
                        {
                            link = ModelerSurface.GetModelNode(result.VisualHit) as Link;
                        }
                    }
                    if (link != null)
                    {
                        hitResults.Add(link);
                    }
                    return HitTestResultBehavior.Continue; 
                }, 
                new GeometryHitTestParameters(rectangle)
                );
            
            return hitResults;
        }

        public Canvas ContentCanvas
        {
            get;
            private set;
        }

        public Size ScrollIncrement
        {
            get;
            set;
        }

        // the size in model coordinates of the clip rectangle
        public Size Extent { get; private set; }

        public Border Backdrop { get; private set; }

        public ScaleTransform Scale
        {
            get { return _scale; }
        }

        public TranslateTransform Translate
        {
            get { return _translate; }
        }

        /// <summary>
        /// When overridden in a derived class, measures the size in layout required for child elements and determines a size for the <see cref="T:System.Windows.FrameworkElement"/>-derived class.
        /// </summary>
        /// <param name="availableSize">The available size that parent elements can give to child elements.</param>
        /// <returns>
        /// The size that this element determines it needs during layout, based on its calculations of child element sizes.
        /// </returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            // Children are measured by hand below, so only the base call's side effects matter
            // here.
            base.MeasureOverride(availableSize);

            // all shapes must be measured/arranged every time as the scale might change (otherwise shapes may appear/disappear checking measure flag)

            if (availableSize != _viewPortSize)
            {
                // if availableSize isn't the same, then the scroll is measured to be *
                // so scroll project dimensions are measured as * in normal scrolling (without zoom)
                // in canvas extent is computed following the translatetransform
                // if there is no scale, then viewport = extent
                // this means that scales that are not in manual or a fit mode are not supported
                _viewPortSize = availableSize;
                // A new available size changes the viewport, so the ScrollViewer must recompute
                // its scroll bars.
                OnScrollChanged();
            }

            // the extent of this panel
            Rect extent = new Rect();

            // shapes are measured with infinity (it's a canvas)
            Size measureSize = new Size(Double.PositiveInfinity, Double.PositiveInfinity);
            foreach (UIElement uiElement in ContentCanvas.Children)
            {
                // The backdrop is sized from the extent, so measuring it into the extent would
                // make the extent grow from itself.
                if (uiElement != Backdrop)
                {
                    uiElement.Measure(measureSize);
                    Size desiredSize = uiElement.DesiredSize;
                    Point p = uiElement.GetLeftTop();
                    // An unset Canvas.Left or Top is NaN; such shapes are treated as placed at the
                    // origin.
                    if (Double.IsNaN(p.X)
                        || Double.IsNaN(p.Y))
                    {
                        p = new Point(0, 0);
                    }
                    if (Double.IsNaN(desiredSize.Height)
                        || Double.IsNaN(desiredSize.Width))
                    {
                        desiredSize = new Size(0, 0);
                    }

                    // The extent is the union with an empty Rect, which starts at the origin, so
                    // shapes at negative positions are not fully covered.
                    Rect bounds = new Rect(p, desiredSize);
                    // system problem:
                    // system tooltips shapes may stretch extent beyond whats is correct
                    extent.Union(bounds);
                }
            }

            // Layout and the event only run when the extent actually changes, to avoid repeated
            // re-layout.
            if (extent.Size != Extent)
            {
                Extent = extent.Size;
                EventHandler handler = (EventHandler)ExtentComputed;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }

                // The canvas never shrinks below its own minimum size, whatever the shapes need.
                double width = Math.Max(ContentCanvas.MinWidth, Extent.Width);
                double height = Math.Max(ContentCanvas.MinHeight, Extent.Height);
                ContentCanvas.Width = width;
                ContentCanvas.Height = height;

                // Only ScaleX is used as the zoom, so scaling is assumed equal on both axes.
                double zoom = _scale.ScaleX;
                
                // The viewport is infinite when measured in an unbounded parent; the backdrop is
                // then left as it was.
                if (!Double.IsInfinity(ViewportHeight) && !Double.IsInfinity(ViewportWidth))
                {
                    // The viewport is in scaled pixels, so it is divided by the zoom to get canvas
                    // units. At zoom 2 and a viewport 800 wide the backdrop is at least 400 wide,
                    // filling the visible area.
                    width = Math.Max(width, ViewportWidth / zoom);
                    height = Math.Max(height, ViewportHeight / zoom);

                    Backdrop.Width = width;
                    Backdrop.Height = height;
                }

                OnScrollChanged();
            }

            // With unbounded width the panel asks for the unscaled extent, otherwise it takes all
            // the space given.
            if (Double.IsInfinity(availableSize.Width))
            {
                return Extent;
            }
            else
            {
                return availableSize;
            }
        }

        /// <summary>
        /// When overridden in a derived class, positions child elements and determines a size for a <see cref="T:System.Windows.FrameworkElement"/> derived class.
        /// </summary>
        /// <param name="finalSize">The final area within the parent that this object should use to arrange itself and its children.</param>
        /// <returns>
        /// The actual size that is used after the element is arranged in layout.
        /// </returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            base.ArrangeOverride(finalSize);

            if (finalSize != _viewPortSize)
            {
                _viewPortSize = finalSize;
                OnScrollChanged();
            }

            // The canvas is only arranged once its width and height have been set from an extent.
            if (!Double.IsNaN(ContentCanvas.Width) && !Double.IsNaN(ContentCanvas.Height))
            {
                ContentCanvas.Arrange(new Rect(0, 0, ContentCanvas.Width, ContentCanvas.Height));
            }

            return finalSize;
        }

        private void OnTranslateChanged(object sender, EventArgs e)
        {
            OnScrollChanged();
        }

        private void OnScaleChanged(object sender, EventArgs e)
        {
            OnScrollChanged();
        }

        internal void OnScrollChanged()
        {
            if (ScrollOwner != null)
            {
                ScrollOwner.InvalidateScrollInfo();
            }
        }

        #region IScrollInfo Members

        public bool CanHorizontallyScroll { get; set; }

        public bool CanVerticallyScroll { get; set; }

        // in *content coordinates* (take scale into account)
        public double ExtentHeight
        {
            get { return Extent.Height * _scale.ScaleY; }
        }

        // in *content coordinates* (take scale into account)
        public double ExtentWidth
        {
            get { return Extent.Width * _scale.ScaleX; }
        }

        public void LineDown()
        {
            // Line and wheel steps are multiplied by the zoom so one step moves the same distance
            // in model units. At zoom 2 a 10 unit step scrolls 20 pixels.
            SetVerticalOffset(VerticalOffset + (ScrollIncrement.Height * _scale.ScaleX));
        }

        public void LineLeft()
        {
            SetHorizontalOffset(HorizontalOffset - (ScrollIncrement.Width * _scale.ScaleX));
        }

        public void LineRight()
        {
            SetHorizontalOffset(HorizontalOffset + (ScrollIncrement.Width * _scale.ScaleX));
        }

        public void LineUp()
        {
            SetVerticalOffset(VerticalOffset - (ScrollIncrement.Height * _scale.ScaleX));
        }

        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            // The rectangle is returned unchanged and no scrolling is done to bring it into view.
            return rectangle;
        }

        public void MouseWheelDown()
        {
            SetVerticalOffset(VerticalOffset + (ScrollIncrement.Height * _scale.ScaleX));
        }

        public void MouseWheelLeft()
        {
            // Wheel left moves the offset right and wheel right moves it left, the reverse of
            // LineLeft and LineRight.
            SetHorizontalOffset(HorizontalOffset + (ScrollIncrement.Width * _scale.ScaleX));
        }

        public void MouseWheelRight()
        {
            SetHorizontalOffset(HorizontalOffset - (ScrollIncrement.Width * _scale.ScaleX));
        }

        public void MouseWheelUp()
        {
            SetVerticalOffset(VerticalOffset - (ScrollIncrement.Height * _scale.ScaleX));
        }

        public void PageDown()
        {
            // A page is one viewport, already in scaled pixels, so it is not multiplied by the
            // zoom.
            SetVerticalOffset(VerticalOffset + _viewPortSize.Height);
        }

        public void PageLeft()
        {
            SetHorizontalOffset(HorizontalOffset - _viewPortSize.Width);
        }

        public void PageRight()
        {
            SetHorizontalOffset(HorizontalOffset + _viewPortSize.Width);
        }

        public void PageUp()
        {
            SetVerticalOffset(VerticalOffset - _viewPortSize.Height);
        }

        public ScrollViewer ScrollOwner { get; set; }

        // in *decaled coordinates* (don't take scale into account)
        public void SetHorizontalOffset(double offset)
        {
            // Offsets are clamped to 0 through ExtentWidth minus ViewportWidth. If the content is
            // narrower than the viewport the upper bound is negative and the offset becomes 0.
            double translate = Math.Max(Math.Min(offset, ExtentWidth - ViewportWidth), 0);
            // Scrolling right moves the content left, so the translate is the negative of the
            // offset.
            _translate.X = -translate;

            OnScrollChanged();
        }

        // in *decaled coordinates* (don't take scale into account)
        public void SetVerticalOffset(double offset)
        {
            // in decaled coordinates
            double translate = Math.Max(Math.Min(offset, ExtentHeight - ViewportHeight), 0);
            _translate.Y = -translate;

            OnScrollChanged();
        }

        // in *decaled coordinates* (don't take scale into account)
        public double HorizontalOffset
        {
            // The offset is read back from the translate, so setting the transform directly is
            // also seen as scrolling.
            get { return -_translate.X; }
        }

        // in *decaled coordinates* (don't take scale into account)
        public double VerticalOffset
        {
            get { return -_translate.Y; }
        }

        // in *content coordinates* (take scale into account)
        public double ViewportHeight
        {
            get { return _viewPortSize.Height; }
        }

        // in *content coordinates* (take scale into account)
        public double ViewportWidth
        {
            get { return _viewPortSize.Width; }
        }

        #endregion
    }
}
