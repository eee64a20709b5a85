/*
 * Turns left-button mouse gestures on the target's parent panel into either dragging a shape or
 * panning the view through the zoom offset. On button down, the first draggable shape under the
 * pointer on a ScrollCanvas is picked, unless a rectangle selection is under way, and a pan start
 * is also recorded when no modifier keys are held. Mouse move takes capture on the first move and
 * sends the motion to that shape or to MoveBy. Button up releases capture and ends the shape drag.
 * IsDragging, the captured flag and the stored points carry state between the three handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalreTo.Modeler.Surface;
using GalreTo.Modeler.Utilities;
using GalreTo.Runtime.Diagnostics;

namespace GalreTo.Modeler.Controls
{
	internal class Pan
	{
		private const ModifierKeys _mods = ModifierKeys.None;
		private readonly FrameworkElement _target;
		private readonly MapZoom _zoom;
		private bool _captured;
		private readonly Panel _container;

		private Point _mouseDownPoint;
		private Point _startTranslate;

		private readonly RectangleSelectionGesture _selection;

		private IDragShape _draggingShape;

		#region Constructor

		public Pan(FrameworkElement target, MapZoom zoom, RectangleSelectionGesture selection)
		{
			_target = target;
			// The target must sit directly inside a Panel, because that parent's mouse events
			// drive every gesture.
			_container = target.Parent as Panel;

			if (_container == null)
			{
				throw new ArgumentException(null, "target");
			}

			_selection = selection;
			_zoom = zoom;

			_container.MouseLeftButtonDown += OnMouseLeftButtonDown;
			_container.MouseLeftButtonUp += OnMouseLeftButtonUp;
			_container.MouseMove += OnMouseMove;
		}

		#endregion

		#region Methods

		public bool IsDragging { get; private set; }

		#endregion

		#region Events

		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				ScrollCanvas scrollCanvas = _container as ScrollCanvas;

				if (scrollCanvas != null && !_selection.IsSelecting)
				{
					_mouseDownPoint = e.GetPosition(scrollCanvas.ContentCanvas);

					foreach (GalreTo.Modeler.Surface.Shape item in scrollCanvas.GetShapesIntersecting(_mouseDownPoint))
					{
						IDragShape dragObject = item as IDragShape;

						if (dragObject != null)
						{
							_draggingShape = dragObject;
							WpfUtilities.BringToFront(item);
							_draggingShape.StartDragging(_mouseDownPoint);
							IsDragging = true;
							break;
						}
					}
				}

				// This also runs after a shape was picked and overwrites the down point with
				// container coordinates, but OnMouseMove checks the shape first, so a held shape
				// wins over panning.
				if (!e.Handled && Keyboard.Modifiers == _mods && _mods == ModifierKeys.None)
				{
					{
						_container.Cursor = Cursors.Hand;
						_mouseDownPoint = e.GetPosition(_container);

						Point offset = _zoom.Offset;

						_startTranslate = new Point(offset.X, offset.Y);
						IsDragging = true;
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}
		}

		private void OnMouseMove(object sender, MouseEventArgs e)
		{
			try
			{
				if (IsDragging)
				{
					// Capture is taken on the first move rather than on button down, so a plain
					// click never captures the mouse.
					if (!_captured)
					{
						_captured = true;
						_target.Cursor = Cursors.Hand;
						Mouse.Capture(_target, CaptureMode.SubTree);
					}

					if (_draggingShape != null)
					{
						_draggingShape.Drag(e.GetPosition(((ScrollCanvas)_container).ContentCanvas));
						UIElement element = _target.Parent as UIElement;
						if (element != null)
						{
							element.InvalidateMeasure();
						}
					}
					else
					{
						// Down at (100,100) and now at (130,110) gives (-30,-10), and MoveBy turns
						// that into the start offset plus (30,10), so the view follows the
						// pointer.
						MoveBy(_mouseDownPoint - e.GetPosition(_container));
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}
		}

		private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// The release is marked handled only when a drag actually captured the mouse.
				if (_captured)
				{
					Mouse.Capture(_target, CaptureMode.None);
					e.Handled = true;
					_captured = false;
				}

				IsDragging = false;
				_target.Cursor = Cursors.Arrow;

				if (_draggingShape != null)
				{
					try
					{
						_draggingShape.StopDragging(e.GetPosition(((ScrollCanvas)_container).ContentCanvas));
					}
					catch (Exception ex)
					{
						ExceptionHandler.HandleException(ex);
						return;
					}

					_draggingShape = null;
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}
		}

		/// <summary>
		/// The offset is always set from the offset saved at button down, never added to the
		/// current one, so repeated moves do not build up.
		/// </summary>
		public void MoveBy(Vector v)
		{
			_zoom.Offset = new Point(_startTranslate.X - v.X, _startTranslate.Y - v.Y);
			_target.InvalidateVisual();
		}

		#endregion
	}
}
