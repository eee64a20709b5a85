/*
 * Keeps one application-wide focused element and selected model object in static state, and draws
 * a dashed rounded outline around the focused element in its adorner layer. Focus moves the
 * outline and calls the IFocusable callbacks on the old and new elements. It then maps the element
 * to its model node and raises SelectedObjectChanged when that object differs. SuspendFocusChanges
 * and ReleaseFocusChanges form a counted pair. While the count is above zero, the unfocus and
 * ensure calls do nothing and only the last Focus request is kept; that request is applied when
 * the count returns to zero.
 */
using System;
using System.Collections.Generic;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows;
using System.Threading;
using GalreTo.Model.Common;

namespace GalreTo.Modeler.Utilities
{
    public static class FocusUtilities
    {        
        /// <summary>
        /// Null when nothing is focused or the focused element is not a Shape.
        /// </summary>
        public static GalreTo.Modeler.Surface.Shape FocusedShape
        {
            get
            {
                return FocusedElement as GalreTo.Modeler.Surface.Shape;
            }
        }

        /// <summary>
        /// Raised with the previous selected object as sender and empty args, not with
        /// FocusUtilities as sender.
        /// </summary>
        public static event EventHandler SelectedObjectChanged;

        public static object SelectedObject { get; private set; }

        /// <summary>
        /// Changed only by Focus and Unfocus; a buffered focus request does not set it until
        /// ReleaseFocusChanges applies it.
        /// </summary>
        public static UIElement FocusedElement { get; private set; }

        /// <summary>
        /// Always notifies, so the selected object is cleared to null as well.
        /// </summary>
        public static void Unfocus()
        {
            Unfocus(true);
        }

        /// <summary>
        /// Removes the outline and clears FocusedElement, so focusing the same element again
        /// draws the outline again.
        /// </summary>
        public static void Unfocus(bool notify)
        {
            if (IsFocusChangesSuspended)
                return;

            RemoveAdorner(FocusedElement);
            FocusedElement = null;

            if (notify)
                OnSelectedNodeChanged(null);
        }

        /// <summary>
        /// Clears focus when the element or any of its descendants holds it. It throws on null only
        /// when not suspended, since the suspension check comes first.
        /// </summary>
        public static void Unfocus(UIElement element)
        {
            if (IsFocusChangesSuspended)
                return;

            if (element == null)
                throw new ArgumentNullException("element");

            if (element == FocusedElement || FocusUtilities.IsFocusOnChild(element))
                Unfocus();
        }

        /// <summary>
        /// The element itself does not count. For example, with a panel focused, asking about that
        /// panel gives false, while asking about its parent gives true.
        /// </summary>
        public static bool IsFocusOnChild(UIElement element)
        {            
            var focused = FocusedElement;
            if (focused == null || focused == element)
                return false;
            return focused.IsDescendantOf(element);
        }

        /// <summary>
        /// Adds an outline to the current focused element; does nothing when nothing is focused or
        /// no adorner layer is found.
        /// </summary>
        public static void EnsureFocus()
        {
            if (IsFocusChangesSuspended)
                return;

            AddAdorner(FocusedElement);
        }

        /// <summary>
        /// Moves focus to the shape in the given surface that shows the same model node as the
        /// focused shape. Nothing happens when no shape is focused or the surface has no shape for
        /// that node.
        /// </summary>
        public static void EnsureSurfaceFocus(Surface.ModelerSurface surface)
        {
            if (IsFocusChangesSuspended)
                return;

            if (surface == null)
                throw new ArgumentNullException("surface");

            var focusedShape = FocusedShape;
            if (focusedShape != null)
            {
                var s = surface.GetShape(focusedShape.ModelNode);
                if (s != null)
                    FocusUtilities.Focus(s);
            }
        }

        /// <summary>
        /// Nesting count for SuspendFocusChanges; focus changes are suspended while it is non-zero.
        /// </summary>
        private static int _suspend = 0;
        public static bool IsFocusChangesSuspended
        {
            get
            {
                // CompareExchange with equal values changes nothing and acts as an atomic read of
                // the count.
                return Interlocked.CompareExchange(ref _suspend, 0, 0) != 0;
            }
        }

        public static void SuspendFocusChanges()
        {
            Interlocked.Increment(ref _suspend);
        }

        /// <summary>
        /// Each call must pair with an earlier SuspendFocusChanges, and only the call that brings
        /// the count to zero applies the buffered focus. For example, after two suspends, Focus(a)
        /// and Focus(b), the first release does nothing and the second focuses b with b's notify
        /// flag.
        /// </summary>
        public static void ReleaseFocusChanges()
        {
            if (Interlocked.Decrement(ref _suspend) == 0)
            {
                var toBefocused = _bufferedFocus;
                // Cleared before calling Focus so the buffered request is applied once.
                _bufferedFocus = null;
                if (toBefocused != null )
                    Focus(toBefocused, _bufferedFocusNotify);
            }
        }

        /// <summary>
        /// Only the latest request made while suspended is kept; each new one overwrites the last.
        /// </summary>
        private static UIElement _bufferedFocus;
        private static bool _bufferedFocusNotify;
        public static void Focus(UIElement element)
        {            
            Focus(element, true);
        }

        public static void Focus(UIElement element, bool notify)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            // Checked before the suspension test, so asking to focus the current element neither
            // buffers nor notifies.
            if (element.Equals(FocusedElement))
                return;

            if (IsFocusChangesSuspended)
            {
                _bufferedFocusNotify = notify;
                _bufferedFocus = element;
                return;
            }

            // The outline moves first. Then the old element is told of its loss with the new one,
            // FocusedElement changes, and the new element is given the old one, so each callback
            // sees the other side.
            RemoveAdorner(FocusedElement);
            AddAdorner(element);

            IFocusable focusable = FocusedElement as IFocusable;
            if (focusable != null)
                focusable.OnLostFocus(element);

            UIElement previousFocused = FocusedElement;
            FocusedElement = element;

            focusable = element as IFocusable;
            if (focusable != null)
                focusable.OnGotFocus(previousFocused);


            // The selected object becomes the model node that ModelerSurface maps the element to;
            // OnSelectedNodeChanged skips the event if that object is unchanged.
            if (notify)
            {
                var d = element as DependencyObject;
                if (d != null)
                    FocusUtilities.OnSelectedNodeChanged(Surface.ModelerSurface.GetModelNode(d));
            }
        }

        /// <summary>
        /// Raises the event only on a real change: it returns early for null to null, or when the
        /// new value Equals the current one.
        /// </summary>
        internal static void OnSelectedNodeChanged(object obj)
        {
            if (SelectedObject == null)
            {
                if (obj == null)
                    return;
            }
            else
            {
                if (SelectedObject.Equals(obj))
                    return;
            }

            object oldObject = SelectedObject;

            SelectedObject = obj;

            if (SelectedObjectChanged != null)
                SelectedObjectChanged(oldObject, EventArgs.Empty);            
        }

        /// <summary>
        /// Holds the outline created last; only one outline is tracked at a time.
        /// </summary>
        private static Adorner _adorner;
        private static void AddAdorner(UIElement element)
        {
            if (element == null)
                return;

            // An element with no adorner layer gets no outline, and _adorner is left as it was.
            var layer = AdornerLayer.GetAdornerLayer(element);
            if (layer == null)
                return;

            // hide default adorners
            WpfUtilities.HideAdorners<FocusUtilities.FocusAdorner>(element);

            _adorner = new FocusAdorner(element);
            layer.Add(_adorner);
        }

        private static void RemoveAdorner(UIElement element)
        {
            if (element == null)
                return;

            // A focused element that had no adorner layer has no outline to remove.
            if (_adorner == null)
                return;

            var layer = AdornerLayer.GetAdornerLayer(element);
            if (layer == null)
                return;

            layer.Remove(_adorner);
        }

        /// <summary>
        /// Draws the focus outline over the adorned element, reading the element's IFocusable side
        /// once, when the adorner is created.
        /// </summary>
        private class FocusAdorner : Adorner
        {
            /// <summary>
            /// Default outline pen, one unit wide and dashed two on, two off; it is frozen and
            /// shared by all adorners.
            /// </summary>
            private static Pen _pen;
            static FocusAdorner()
            {
                _pen = new Pen(Brushes.Black, 1d);
                _pen.DashStyle = new DashStyle(new System.Windows.Media.DoubleCollection(new double[] { 2d, 2d }), 0d);
                _pen.Freeze();
            }

            private IFocusable _focusable;
            public FocusAdorner(UIElement adornedElement)
                : base(adornedElement)
            {
                _focusable = adornedElement as IFocusable;

                this.IsClipEnabled = true;
                // Not hit-testable, so clicks pass through the outline to the element beneath.
                this.IsHitTestVisible = false;
                this.IsEnabled = false;
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                Size size = this.AdornedElement.RenderSize;
                // Nothing is drawn when the width or height is zero, for example before layout.
                if (size.Height == 0 || size.Width == 0)
                    return;

                Rect rect = new Rect(size);
                // Inflated by 2 on each side. A 100 by 40 element gives a rect at (-2,-2) sized
                // 104 by 44, drawn with corner radius 2.
                rect.Inflate(2d, 2d);

                // An IFocusable element supplies its own fill and pen; any other element gets no
                // fill and the default dashed pen.
                drawingContext.DrawRoundedRectangle(
                    _focusable == null ? null : _focusable.FocusBrush,
                    _focusable == null ? _pen : _focusable.FocusPen,
                    rect, 2d, 2d);
            }
        }
    }
}
