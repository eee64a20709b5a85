using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using GalreTo.Modeler.Design;

namespace GalreTo.Modeler.Surface
{
    /// <summary>
    /// Adorner for a link
    /// </summary>
    public class LinkAdorner : Adorner
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LinkAdorner"/> class.
        /// </summary>
        /// <param name="adornedElement">The adorned element.</param>
        /// <exception cref="System.ArgumentNullException">adornedElement</exception>
        public LinkAdorner(Link adornedElement)
            : base(adornedElement)
        {
            // The highlight defaults to the theme's relation-link brush with a dotted pen; Add can
            // replace the brush.
            Brush = FontsAndColorsOptions.Current.CurrentSet.RelationLinkPenBrush;
            PenDashStyle = DashStyles.Dot;
        }

        /// <summary>
        /// Gets or sets the brush.
        /// </summary>
        /// <value>
        /// The brush.
        /// </value>
        public Brush Brush
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the pen dash style.
        /// </summary>
        /// <value>
        /// The pen dash style.
        /// </value>
        public DashStyle PenDashStyle
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the link.
        /// </summary>
        /// <value>
        /// The link.
        /// </value>
        public Link Link
        {
            get
            {
                return (Link)AdornedElement;
            }
        }

        /// <summary>
        /// Adds the specified link.
        /// </summary>
        /// <param name="link">The link.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">link</exception>
        public static LinkAdorner Add(Link link)
        {
            return Add(link, null);
        }

        /// <summary>
        /// Adds the specified link.
        /// </summary>
        /// <param name="link">The link.</param>
        /// <param name="brush">The brush.</param>
        /// <returns></returns>
        public static LinkAdorner Add(Link link, Brush brush)
        {
            if (link == null)
                throw new ArgumentNullException("link");

            // An element that isn't yet in a visual tree with an adorner layer can't be adorned,
            // so Add returns null; callers must expect that.
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(link);
            if (layer == null)
                return null;

            LinkAdorner adorner = new LinkAdorner(link);
            if (brush != null)
                adorner.Brush = brush;

            layer.Add(adorner);
            return adorner;
        }

        /// <summary>
        /// Removes this instance.
        /// </summary>
        public void Remove()
        {
            // Removing does nothing when the element has already lost its adorner layer.
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(AdornedElement);
            if (layer == null)
                return;

            layer.Remove(this);
        }

        /// <summary>
        /// Returns mock results of hit testing this adorner.
        /// </summary>
        /// <param name="hitTestParameters">Parameters used to control hit testing.</param>
        /// <returns>
        /// Mock <see cref="T:System.Windows.Media.GeometryHitTestResult"/>, or null if the hit test results should be ignored.
        /// </returns>
        protected override GeometryHitTestResult HitTestCore(GeometryHitTestParameters hitTestParameters)
        {
            // Returning null lets clicks and hit tests pass through the highlight to the link
            // beneath it.
            return null;
        }

        /// <summary>
        /// Returns mock results of hit testing this adorner.
        /// </summary>
        /// <param name="hitTestParameters">Parameters used to control hit testing.</param>
        /// <returns>
        /// Mock <see cref="T:System.Windows.Media.PointHitTestResult"/>, or null if the hit test results should be ignored.
        /// </returns>
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            return null;
        }

        /// <summary>
        /// When overridden in a derived class, participates in rendering operations that
        /// are directed by the layout system. The rendering instructions for this element
        /// are not used directly when this method is invoked, and are instead preserved
        /// for later asynchronous use by layout and drawing.
        /// </summary>
        /// <param name="drawingContext">The drawing instructions for a specific element.</param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // The highlight is 2 units thicker than the link stroke, so it shows around the line
            // it traces.
            var p = new Pen(Brush, Link.StrokeThickness + 2.0d);
            p.DashStyle = PenDashStyle;

            drawingContext.DrawGeometry(null, p, Link.Line.Geometry);
        }
    }
}
