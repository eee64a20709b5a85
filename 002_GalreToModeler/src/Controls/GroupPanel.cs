using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GalreTo.Modeler.Surface;
using GalreTo.Modeler.Utilities;

namespace GalreTo.Modeler.Controls
{
    /// <summary>
    /// The visual of a group shape (a namespace box): a rounded box with a header text whose
    /// children are placed freely (canvas positions). The box grows to hold its children;
    /// LayoutChildren puts them on a grid.
    /// </summary>
    public class GroupPanel : Panel
    {
        private const double HeaderHeight = 24;

        public GroupPanel(ModelerSurface surface)
        {
            if (surface == null)
                throw new ArgumentNullException("surface");

            Surface = surface;
            Padding = new Thickness(10, HeaderHeight + 10, 10, 10);
            Spacing = new Size(40, 40);
            Radius = 5;
            HeaderForeground = Brushes.Black;
        }

        public ModelerSurface Surface { get; private set; }

        public GroupShape GroupShape { get; set; }

        public Thickness Padding { get; set; }

        /// <summary>
        /// The room left between two children laid out side by side.
        /// </summary>
        public Size Spacing { get; set; }

        public double Radius { get; set; }

        public string HeaderText { get; set; }

        public Brush HeaderForeground { get; set; }

        /// <summary>
        /// The pen of the box's outline.
        /// </summary>
        public Pen HeaderTextPen { get; set; }

        /// <summary>
        /// The children's positions, to move them back with TranslateChildren.
        /// </summary>
        public IDictionary<UIElement, Point> GetChildrenTopLeft()
        {
            Dictionary<UIElement, Point> positions = new Dictionary<UIElement, Point>();
            foreach (UIElement child in Children)
            {
                positions[child] = child.GetLeftTop();
            }
            return positions;
        }

        /// <summary>
        /// Moves each child from its given position by the vector.
        /// </summary>
        public static void TranslateChildren(IDictionary<UIElement, Point> positions, Vector vector)
        {
            if (positions == null)
                return;

            foreach (KeyValuePair<UIElement, Point> position in positions)
            {
                Shape shape = position.Key as Shape;
                if (shape != null)
                {
                    shape.SetPosition(position.Value + vector);
                }
                else
                {
                    position.Key.SetLeftTop(position.Value + vector);
                }
            }
        }

        /// <summary>
        /// Puts the children on a near-square grid, in their current order.
        /// </summary>
        public void LayoutChildren()
        {
            List<UIElement> children = Children.Cast<UIElement>().ToList();
            if (children.Count == 0)
                return;

            int rowSize = (int)Math.Ceiling(Math.Sqrt(children.Count));
            double left = Padding.Left;
            double top = Padding.Top;
            double rowHeight = 0;
            int column = 0;
            foreach (UIElement child in children)
            {
                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                Shape shape = child as Shape;
                if (shape != null)
                {
                    shape.SetPosition(left, top);
                }
                else
                {
                    child.SetLeftTop(new Point(left, top));
                }

                left += child.DesiredSize.Width + Spacing.Width / 4;
                rowHeight = Math.Max(rowHeight, child.DesiredSize.Height);
                if (++column == rowSize)
                {
                    column = 0;
                    left = Padding.Left;
                    top += rowHeight + Spacing.Height / 4;
                    rowHeight = 0;
                }
            }
            InvalidateMeasure();
        }

        /// <summary>
        /// Places a new shape with its centre at the point (relative to its group when it has one).
        /// </summary>
        public static void LayoutNewChild(Point center, Shape shape)
        {
            if (shape == null)
                throw new ArgumentNullException("shape");

            shape.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Size size = shape.DesiredSize;
            Point position = new Point(Math.Max(0, center.X - size.Width / 2), Math.Max(0, center.Y - size.Height / 2));
            shape.SetAbsolutePosition(position);
        }

        /// <summary>
        /// Places new shapes in a row centred on the point.
        /// </summary>
        public static void LayoutNewChildren(Point center, IEnumerable<Shape> shapes)
        {
            if (shapes == null)
                return;

            double offset = 0;
            foreach (Shape shape in shapes)
            {
                LayoutNewChild(new Point(center.X + offset, center.Y), shape);
                offset += shape.DesiredSize.Width + 20;
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            double width = 0;
            double height = 0;
            foreach (UIElement child in Children)
            {
                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                Point point = child.GetLeftTop();
                width = Math.Max(width, point.X + child.DesiredSize.Width);
                height = Math.Max(height, point.Y + child.DesiredSize.Height);
            }

            FormattedText header = GetHeader();
            width = Math.Max(width + Padding.Right, Padding.Left + (header == null ? 0 : header.Width) + Padding.Right);
            height = Math.Max(height + Padding.Bottom, Padding.Top + Padding.Bottom);
            return new Size(width, height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement child in Children)
            {
                child.Arrange(new Rect(child.GetLeftTop(), child.DesiredSize));
            }
            return finalSize;
        }

        protected override void OnRender(DrawingContext dc)
        {
            Rect box = new Rect(RenderSize);
            dc.DrawRoundedRectangle(Background, HeaderTextPen, box, Radius, Radius);
            FormattedText header = GetHeader();
            if (header != null)
            {
                dc.DrawText(header, new Point(Padding.Left, (HeaderHeight - header.Height) / 2 + 4));
                if (HeaderTextPen != null)
                {
                    dc.DrawLine(HeaderTextPen, new Point(0, HeaderHeight + 4), new Point(box.Width, HeaderHeight + 4));
                }
            }
        }

        private FormattedText GetHeader()
        {
            if (string.IsNullOrEmpty(HeaderText))
                return null;

            return new FormattedText(HeaderText, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                new Typeface(Surface.FontFamily, FontStyles.Normal, FontWeights.Bold, FontStretches.Normal), 13, HeaderForeground ?? Brushes.Black);
        }
    }
}
