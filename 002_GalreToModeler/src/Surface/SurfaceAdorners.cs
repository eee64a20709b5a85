using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using GalreTo.Modeler.Utilities;

namespace GalreTo.Modeler.Surface
{
    /// <summary>
    /// Marks the tree row a dragged node would link to.
    /// </summary>
    public class RelationAdorner : Adorner
    {
        private static readonly Pen _pen = CreatePen();

        private RelationAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            IsHitTestVisible = false;
        }

        private static Pen CreatePen()
        {
            Pen pen = new Pen(Brushes.RoyalBlue, 2);
            pen.Freeze();
            return pen;
        }

        /// <summary>
        /// Adorns the element; null when it is in no adorner layer.
        /// </summary>
        public static RelationAdorner Add(UIElement element)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            AdornerLayer layer = AdornerLayer.GetAdornerLayer(element);
            if (layer == null)
                return null;

            RelationAdorner adorner = new RelationAdorner(element);
            layer.Add(adorner);
            return adorner;
        }

        public void Remove()
        {
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(AdornedElement);
            if (layer != null)
            {
                layer.Remove(this);
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRoundedRectangle(null, _pen, new Rect(AdornedElement.RenderSize), 2, 2);
        }
    }

    /// <summary>
    /// Brings a shape into view and gives it the focus (the surface's selection).
    /// </summary>
    public static class SelectedAdorner
    {
        public static void Select(Shape shape)
        {
            if (shape == null)
                throw new ArgumentNullException("shape");

            shape.ZoomTo();
            FocusUtilities.Focus(shape);
        }
    }
}
