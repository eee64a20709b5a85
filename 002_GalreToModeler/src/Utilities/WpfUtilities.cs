using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace GalreTo.Modeler.Utilities
{
    /// <summary>
    /// Small helpers over WPF used by the surface and its editors.
    /// </summary>
    public static class WpfUtilities
    {
        /// <summary>
        /// A hatch brush: an empty background crossed by diagonal lines.
        /// </summary>
        public sealed class HatchBrushDefinition
        {
            public Brush FillBrush { get; set; }
            public Brush EmptyBrush { get; set; }
            public double Thickness { get; set; }
        }

        public static bool IsShiftKeyDown
        {
            get { return (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift; }
        }

        public static bool IsControlKeyDown
        {
            get { return (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control; }
        }

        /// <summary>
        /// The element itself when it is a T, else its nearest visual (or logical) parent that is one.
        /// </summary>
        public static T GetSelfOrParent<T>(DependencyObject element) where T : DependencyObject
        {
            while (element != null)
            {
                T found = element as T;
                if (found != null)
                    return found;

                DependencyObject parent = element is Visual ? VisualTreeHelper.GetParent(element) : null;
                element = parent ?? LogicalTreeHelper.GetParent(element);
            }
            return null;
        }

        /// <summary>
        /// Runs the action later on the object's dispatcher thread.
        /// </summary>
        public static void BeginInvoke(DispatcherObject dispatcherObject, Action action)
        {
            if (dispatcherObject == null)
                throw new ArgumentNullException("dispatcherObject");

            if (action == null)
                throw new ArgumentNullException("action");

            dispatcherObject.Dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
        }

        /// <summary>
        /// The default point (0, 0) stands for "no point given".
        /// </summary>
        public static bool IsEmpty(Point point)
        {
            return point.X == 0 && point.Y == 0;
        }

        /// <summary>
        /// Runs the action later on the object's dispatcher thread, with the given priority.
        /// </summary>
        public static void BeginInvoke(DispatcherObject dispatcherObject, DispatcherPriority priority, Action action)
        {
            if (dispatcherObject == null)
                throw new ArgumentNullException("dispatcherObject");

            if (action == null)
                throw new ArgumentNullException("action");

            dispatcherObject.Dispatcher.BeginInvoke(priority, action);
        }

        /// <summary>
        /// The element's position in its canvas; an unset coordinate counts as 0.
        /// </summary>
        public static Point GetLeftTop(this UIElement element)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            double left = Canvas.GetLeft(element);
            double top = Canvas.GetTop(element);
            return new Point(double.IsNaN(left) ? 0 : left, double.IsNaN(top) ? 0 : top);
        }

        public static Vector GetLeftTopVector(this UIElement element)
        {
            Point point = GetLeftTop(element);
            return new Vector(point.X, point.Y);
        }

        public static void SetLeftTop(this UIElement element, Point point)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            Canvas.SetLeft(element, point.X);
            Canvas.SetTop(element, point.Y);
        }

        /// <summary>
        /// The element's rendered size, or its desired size before it is arranged.
        /// </summary>
        public static Size GetSize(this UIElement element)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            Size size = element.RenderSize;
            if (size.Width == 0 && size.Height == 0)
                return element.DesiredSize;

            return size;
        }

        /// <summary>
        /// The element's rectangle in its canvas.
        /// </summary>
        public static Rect GetBounds(this UIElement element)
        {
            return new Rect(GetLeftTop(element), GetSize(element));
        }

        /// <summary>
        /// The colour of a solid brush, the first stop of a gradient, else the default.
        /// </summary>
        public static Color GetColor(this Brush brush, Color defaultColor)
        {
            SolidColorBrush solid = brush as SolidColorBrush;
            if (solid != null)
                return solid.Color;

            GradientBrush gradient = brush as GradientBrush;
            if (gradient != null && gradient.GradientStops.Count > 0)
                return gradient.GradientStops[0].Color;

            return defaultColor;
        }

        public static Point GetCenter(this Rect rect)
        {
            return new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
        }

        /// <summary>
        /// Puts the element above its siblings in its panel.
        /// </summary>
        public static void BringToFront(UIElement element)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            Panel panel = VisualTreeHelper.GetParent(element) as Panel;
            if (panel == null)
                return;

            int max = 0;
            foreach (UIElement child in panel.Children)
            {
                if (child != element)
                {
                    max = Math.Max(max, Panel.GetZIndex(child));
                }
            }
            Panel.SetZIndex(element, max + 1);
        }

        /// <summary>
        /// Hides the adorners of the given type placed on the element.
        /// </summary>
        public static void HideAdorners<T>(UIElement element) where T : Adorner
        {
            if (element == null)
                throw new ArgumentNullException("element");

            AdornerLayer layer = AdornerLayer.GetAdornerLayer(element);
            if (layer == null)
                return;

            Adorner[] adorners = layer.GetAdorners(element);
            if (adorners == null)
                return;

            foreach (Adorner adorner in adorners)
            {
                if (adorner is T)
                {
                    adorner.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Builds a tiled brush: a square of the empty brush crossed by a diagonal line of the fill
        /// brush, the tile being four line thicknesses wide.
        /// </summary>
        public static DrawingBrush GetHatchBrush(HatchBrushDefinition definition)
        {
            if (definition == null)
                throw new ArgumentNullException("definition");

            double size = Math.Max(1, definition.Thickness * 4);
            DrawingGroup group = new DrawingGroup();
            group.Children.Add(new GeometryDrawing(definition.EmptyBrush, null, new RectangleGeometry(new Rect(0, 0, size, size))));
            group.Children.Add(new GeometryDrawing(null, new Pen(definition.FillBrush, definition.Thickness), new LineGeometry(new Point(0, size), new Point(size, 0))));

            DrawingBrush brush = new DrawingBrush(group);
            brush.TileMode = TileMode.Tile;
            brush.Viewport = new Rect(0, 0, size, size);
            brush.ViewportUnits = BrushMappingMode.Absolute;
            return brush;
        }

        /// <summary>
        /// Reads back a brush made by GetHatchBrush; null for any other brush.
        /// </summary>
        public static HatchBrushDefinition GetHatchBrushDefinition(Brush brush)
        {
            DrawingBrush drawingBrush = brush as DrawingBrush;
            if (drawingBrush == null || drawingBrush.TileMode != TileMode.Tile)
                return null;

            DrawingGroup group = drawingBrush.Drawing as DrawingGroup;
            if (group == null || group.Children.Count != 2)
                return null;

            GeometryDrawing back = group.Children[0] as GeometryDrawing;
            GeometryDrawing line = group.Children[1] as GeometryDrawing;
            if (back == null || line == null || !(back.Geometry is RectangleGeometry) || !(line.Geometry is LineGeometry) || line.Pen == null)
                return null;

            HatchBrushDefinition definition = new HatchBrushDefinition();
            definition.EmptyBrush = back.Brush;
            definition.FillBrush = line.Pen.Brush;
            definition.Thickness = line.Pen.Thickness;
            return definition;
        }
    }
}
