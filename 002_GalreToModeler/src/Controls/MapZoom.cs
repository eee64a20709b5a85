using System;
using System.Windows;
using System.Windows.Input;

namespace GalreTo.Modeler.Controls
{
    /// <summary>
    /// Zooms a scroll canvas with Ctrl + mouse wheel around the mouse position, and moves it
    /// (Offset is the canvas' scroll offset, used by panning).
    /// </summary>
    public class MapZoom
    {
        private const double MinScale = 0.1;
        private const double MaxScale = 4;
        private const double Step = 1.1;
        private readonly ScrollCanvas _canvas;

        public MapZoom(ScrollCanvas canvas)
        {
            if (canvas == null)
                throw new ArgumentNullException("canvas");

            _canvas = canvas;
            _canvas.Zoom = this;
            // The preview event is used so the canvas sees the wheel before its children do.
            _canvas.PreviewMouseWheel += OnMouseWheel;
        }

        public double Scale
        {
            get { return _canvas.Scale.ScaleX; }
            set
            {
                // The scale is always kept between 0.1 and 4, and X and Y stay equal, so Scale can
                // read ScaleX alone.
                double scale = Math.Max(MinScale, Math.Min(MaxScale, value));
                _canvas.Scale.ScaleX = scale;
                _canvas.Scale.ScaleY = scale;
            }
        }

        /// <summary>
        /// The scroll offset of the canvas (scaled pixels).
        /// </summary>
        public Point Offset
        {
            get { return new Point(_canvas.HorizontalOffset, _canvas.VerticalOffset); }
            set
            {
                _canvas.SetHorizontalOffset(value.X);
                _canvas.SetVerticalOffset(value.Y);
            }
        }

        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Without Ctrl the event is left unhandled, so the wheel keeps its normal behaviour.
            if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
                return;

            // The mouse position and offset are read before the scale changes, because the offset
            // formula needs both as they were at the old scale.
            Point mouse = e.GetPosition(_canvas);
            Point offset = Offset;
            double oldScale = Scale;
            Scale = e.Delta > 0 ? oldScale * Step : oldScale / Step;
            // The ratio is taken after clamping, so at a limit it is 1 and the offset does not
            // move. Example: scale 1 → 1.1 gives ratio 1.1; with offset 100 and mouse 50, the new
            // offset is (100 + 50) * 1.1 - 50 = 115.
            double ratio = Scale / oldScale;

            // keeps the point under the mouse where it is
            Offset = new Point((offset.X + mouse.X) * ratio - mouse.X, (offset.Y + mouse.Y) * ratio - mouse.Y);
            // Marking the preview event handled also stops the bubbling wheel event, so Ctrl +
            // wheel zooms without scrolling as well.
            e.Handled = true;
        }
    }

    /// <summary>
    /// Shift + drag on the empty canvas draws a selection rectangle; the shapes it touches get
    /// the focus when the mouse is released.
    /// </summary>
    public class RectangleSelectionGesture
    {
        private readonly System.Windows.Controls.Canvas _canvas;
        private readonly System.Windows.Shapes.Rectangle _rectangle;
        private Point _start;

        public RectangleSelectionGesture(System.Windows.Controls.Canvas canvas)
        {
            if (canvas == null)
                throw new ArgumentNullException("canvas");

            _canvas = canvas;
            _rectangle = new System.Windows.Shapes.Rectangle();
            _rectangle.Stroke = System.Windows.Media.Brushes.RoyalBlue;
            _rectangle.StrokeDashArray = new System.Windows.Media.DoubleCollection(new double[] { 2, 2 });
            // The rectangle sits under the pointer while dragging, so it must not take hit tests
            // from the canvas or the shapes beneath it.
            _rectangle.IsHitTestVisible = false;
            _canvas.MouseLeftButtonDown += OnMouseLeftButtonDown;
            _canvas.MouseMove += OnMouseMove;
            _canvas.MouseLeftButtonUp += OnMouseLeftButtonUp;
        }

        public bool IsSelecting { get; private set; }

        /// <summary>
        /// The last rectangle drawn (canvas coordinates).
        /// </summary>
        public Rect Selection { get; private set; }

        public event EventHandler Selected;

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The source check means the drag only starts on the empty canvas, not on a shape or
            // another child.
            if ((Keyboard.Modifiers & ModifierKeys.Shift) != ModifierKeys.Shift || e.Source != _canvas)
                return;

            IsSelecting = true;
            _start = e.GetPosition(_canvas);
            System.Windows.Controls.Canvas.SetLeft(_rectangle, _start.X);
            System.Windows.Controls.Canvas.SetTop(_rectangle, _start.Y);
            _rectangle.Width = 0;
            _rectangle.Height = 0;
            _canvas.Children.Add(_rectangle);
            // Capture keeps the move and button-up events coming when the pointer leaves the
            // canvas. Without it, a release outside would leave IsSelecting set and the rectangle
            // on the canvas.
            _canvas.CaptureMouse();
            e.Handled = true;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (!IsSelecting)
                return;

            // Rect(Point, Point) normalises the corners, so dragging up or left still gives a
            // positive width and height.
            Rect rect = new Rect(_start, e.GetPosition(_canvas));
            System.Windows.Controls.Canvas.SetLeft(_rectangle, rect.X);
            System.Windows.Controls.Canvas.SetTop(_rectangle, rect.Y);
            _rectangle.Width = rect.Width;
            _rectangle.Height = rect.Height;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!IsSelecting)
                return;

            // The flag is cleared first, so events raised while capture is released find no
            // gesture in progress.
            IsSelecting = false;
            _canvas.ReleaseMouseCapture();
            _canvas.Children.Remove(_rectangle);
            // The selection uses the release point, not the last move, so a release without a
            // final move still gets the full rectangle.
            Selection = new Rect(_start, e.GetPosition(_canvas));
            EventHandler handler = Selected;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
