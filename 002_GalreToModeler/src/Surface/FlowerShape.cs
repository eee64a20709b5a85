/*
 * Wraps a FlowerCanvas as the only visual child of a shape on a SolarSurface, built around a
 * center BaseType. The canvas is created lazily the first time the Canvas property is read, which
 * happens on the first layout pass through MeasureOverride, ArrangeOverride or GetVisualChild. At
 * that point the canvas lays out its children, and each child shape gets this shape as
 * ParentShape, so its absolute position is offset by this shape's left-top. Measure and arrange
 * pass straight through to the canvas.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using GalreTo.Model;
using GalreTo.Modeler.Controls;
using GalreTo.Modeler.Utilities;

using GalreTo.Runtime.Utilities;

using System.Windows.Media;
using GalreTo.Model.Design;
using System.Windows.Controls.Primitives;

namespace GalreTo.Modeler.Surface
{
    public class FlowerShape : Shape
    {
        public FlowerShape(SolarSurface surface, BaseType center)
            : base(surface)
        {
            CenterType = center;
        }

        public SolarSurface Surface
        {
            get
            {
                return (SolarSurface)base.Surface;
            }
        }

        public FlowerCanvas Canvas
        {
            get
            {
                // The canvas is built once and later reads return the same instance, so the child
                // wiring below runs a single time.
                if (_canvas == null)
                {
                    // root canvas is the only that is attached to this, no need to recurse it
                    _canvas = new FlowerCanvas(this.Surface);
                    // Registers the canvas in this shape's visual tree, which matches the count of
                    // one reported by VisualChildrenCount.
                    AddVisualChild(_canvas);
                    
                    // note, we do pass the initial model node, because the canvas is build by several shape
                    ModelerSurface.SetModelNode(_canvas, ModelNode);

                    _canvas.LayoutChildren();

                    foreach (var sh in Shapes)
                    {
                        // With ParentShape set, each child's AbsoluteBounds and
                        // GetAbsolutePosition add this shape's left-top.
                        sh.ParentShape = this;

                        FrameworkElement fh = sh as FrameworkElement;
                        if (fh != null)
                        {
                            fh.FocusVisualStyle = Shape.DefaultFocusVisualStyle;
                        }
                    }
                }

                return _canvas;
            }
        }

        private FlowerCanvas _canvas;

        public BaseType CenterType
        {
            get;
            private set;
        }

        public IEnumerable<Shape> Shapes
        {
            get
            {
                // Checks the field rather than the property, so enumerating does not create the
                // canvas; before the first layout this yields nothing.
                if (_canvas == null)
                {
                    return Enumerable.Empty<Shape>();
                }

                return Canvas.Shapes;
            }
        }


        protected override int VisualChildrenCount
        {
            get
            {
                return 1;
            }
        }

        // Arrange canvas in shape
        protected override Size ArrangeOverride(Size finalSize)
        {
            Canvas.Arrange(new Rect(new Point(0,0), finalSize));
            return finalSize;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // Reading Canvas here creates the canvas on the first measure, and the shape asks for
            // exactly the size the canvas desires.
            Canvas.Measure(availableSize);
            return Canvas.DesiredSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            return Canvas;
        }
    }
}
