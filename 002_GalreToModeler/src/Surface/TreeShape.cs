/*
 * Hosts a TreeCanvas as the only visual child of a shape on a TreeSurface, built around a center
 * BaseType. Unlike FlowerShape, this shape builds a fresh canvas on every GetVisualChild call: it
 * detaches the previous canvas's shapes, creates and lays out a new canvas, and gives its shapes
 * this shape as parent. Shapes reads the current Canvas directly, with no empty fallback.
 */
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows;

using GalreTo.Modeler.Controls;

using GalreTo.Model;

namespace GalreTo.Modeler.Surface
{
    public class TreeShape : Shape
    {
        public TreeShape(TreeSurface surface, BaseType center)
            : base(surface)
        {
            CenterType = center;
        }

        public TreeSurface Surface
        {
            get
            {
                return (TreeSurface)base.Surface;
            }
        }

        public TreeCanvas Canvas
        {
            get;
            private set;
        }

        public BaseType CenterType
        {
            get;
            private set;
        }

        public IEnumerable<Shape> Shapes
        {
            get
            {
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

        protected override Visual GetVisualChild(int index)
        {
            if (Canvas != null)
            {
                // Old children lose this shape as parent and are removed from the old canvas
                // before a new one replaces it.
                foreach (Shape sh in Shapes)
                {
                    sh.ParentShape = null;
                    Canvas.Children.Remove(sh);
                }
            }

            Canvas = new TreeCanvas(this.Surface);
            ModelerSurface.SetModelNode(Canvas, ModelNode);
            // The center type is set before LayoutChildren runs on the new canvas.
            Canvas.CenterType = CenterType;
            Canvas.LayoutChildren();

            foreach (Shape sh in Shapes)
            {
                // From here on, each new child's absolute position adds this shape's left-top.
                sh.ParentShape = this;

                FrameworkElement fh = sh;
                if (fh != null)
                {
                    fh.FocusVisualStyle = Shape.DefaultFocusVisualStyle;
                }
            }

            return Canvas;
        }
    }
}
