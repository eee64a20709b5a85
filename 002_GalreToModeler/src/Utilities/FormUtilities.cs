using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using System.Reflection;
using GalreTo.Modeler.Resources;
using System.Drawing.Drawing2D;
using System.Collections.Generic;

namespace GalreTo.Modeler.Utilities
{
	/// <summary>
	/// Provides some native win32 methods and useful related methods.
	/// </summary>
	public sealed class FormUtilities
	{
		private static MethodInfo _decodeMessage;

		/// <summary>
		/// Only static members exist; the private constructor prevents instances.
		/// </summary>
		private FormUtilities()
		{
		}

		[DllImport("user32.dll")]
		private static extern IntPtr GetFocus();

		/// <summary>
		/// Gets the window handle with the keyboard input focus.
		/// </summary>
		/// <returns>The pointer to the window handle with the keyboard input focus.</returns>
		public static IntPtr GetFocusedPtr()
		{
			return GetFocus();
		}

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern int GetClassName(IntPtr hwnd, StringBuilder lpString, int nMaxCount);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern int GetWindowText(IntPtr hwnd, StringBuilder lpString, int nMaxCount);

		/// <summary>
		/// Gets the current control handle information.
		/// </summary>
		/// <returns>The current control handle information.</returns>
		public static string GetFocusedInfo()
		{
			IntPtr hwndFocus;
			StringBuilder className;
			StringBuilder windowText;

			hwndFocus = GetFocus();
			// Both buffers hold 256 characters; longer class names or titles come back truncated.
			// The call results are not checked, so a failed call leaves that part empty.
			className = new StringBuilder(256);
			GetClassName(hwndFocus, className, className.Capacity);
			windowText = new StringBuilder(256);
			GetWindowText(hwndFocus, windowText, windowText.Capacity);

			// The format is handle/class/title.
			return hwndFocus.ToString() + "/" + className.ToString() + "/" + windowText.ToString();
		}

		/// <summary>
		/// Gets the control that has the focus.
		/// </summary>
		/// <returns>The control that has the focus.</returns>
		public static Control GetFocused()
		{
			IntPtr hnd;

			hnd = GetFocus();
			// GetFocus reports only windows of the calling thread's queue. FromHandle still
			// returns null when the handle does not belong to a Windows Forms control.
			if (hnd == IntPtr.Zero)
				return null;

			return Control.FromHandle(hnd);
		}

		/// <summary>
		/// Returns the X and Y of the DPI settings selected in the Windows's display properties.
		/// </summary>
		/// <returns>The X and Y of the DPI settings selected in the Windows's display properties.</returns>
		public static SizeF GetDpiSettings()
		{
			try
			{
				// A zero handle gives a Graphics for the whole screen.
				using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
				{
					return new SizeF(graphics.DpiX, graphics.DpiY);
				}
			}
			catch
			{
				// On failure both DPI values are 0, so callers dividing by them must test for
				// that.
				return default(SizeF);
			}
		}

		/// <summary>
		/// Returns the text representation of a specified <see cref="Message"/>.
		/// </summary>
		/// <remarks>
		/// It uses reflection on a hidden class (<b>System.Windows.Forms.MessageDecoder</b>).
		/// </remarks>
		/// <param name="message">The message.</param>
		/// <returns>the text representation of the specified <see cref="Message"/>.</returns>
		public static string DecodeMessage(Message message)
		{
			// The reflected method is looked up once and kept in _decodeMessage. With throwOnError
			// true, a missing type throws TypeLoadException.
			if (_decodeMessage == null)
			{
				Type t;

				t = typeof(Message).Assembly.GetType("System.Windows.Forms.MessageDecoder", true);
				_decodeMessage = t.GetMethod("ToString", BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod);
			}

			return (string)_decodeMessage.Invoke(message, null);
		}

		/// <summary>
		/// Displays a message box, specific for this application.
		/// </summary>
		/// <param name="owner">the owner window.</param>
		/// <param name="text">the text to display.</param>
		public static void ShowMessage(IWin32Window owner, string text)
		{
			MessageBox.Show(owner, text, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		/// <summary>
		/// Confirm an operation.
		/// </summary>
		/// <param name="owner">the owner window.</param>
		/// <param name="text">the text to display.</param>
		/// <returns>The result from the confirmation message box.</returns>
		public static DialogResult ShowConfirm(IWin32Window owner, string text)
		{
			// The default button is No, so pressing Enter declines the operation.
			return MessageBox.Show(owner, text, SR.GetString("confirmTitle", Application.ProductName), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
		}

		/// <summary>
		/// Displays a message box, specific for this application, with the error icon.
		/// </summary>
		/// <param name="owner">the owner window.</param>
		/// <param name="text">the text to display.</param>
		public static void ShowError(IWin32Window owner, string text)
		{
			MessageBox.Show(owner, text, SR.GetString("errorTitle", Application.ProductName), MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		/// <summary>
		/// Draws a rounded rectangle.
		/// </summary>
		/// <param name="graphics">The <b>Graphics</b> to use to draw the shadow.</param>
		/// <param name="rectangle">The location of the rounded rectangle.</param>
		/// <param name="pen">The color and width of an outline.</param>
		/// <param name="radius">The radius of the rounded corner.</param>
		public static void DrawRoundedRectangle(Graphics graphics, Rectangle rectangle, Pen pen, int radius)
		{
			SmoothingMode oldMode;

			if (graphics == null)
				throw new ArgumentNullException("graphics");

			// The caller's smoothing mode is saved and restored after drawing, so anti-aliasing
			// does not leak into later drawing.
			oldMode = graphics.SmoothingMode;
			graphics.SmoothingMode = SmoothingMode.AntiAlias;

			using (GraphicsPath path = RoundedRectangle(rectangle, radius))
				graphics.DrawPath(pen, path);

			graphics.SmoothingMode = oldMode;
		}

		/// <summary>
		/// Fills the interior of a rounded rectangle.
		/// </summary>
		/// <param name="graphics">The <b>Graphics</b> to use to draw the shadow.</param>
		/// <param name="rectangle">The location of the rounded rectangle.</param>
		/// <param name="brush">The <see cref="Brush"/> that determines the characteristics of the fill.</param>
		/// <param name="radius">The radius of the rounded corner.</param>
		public static void FillRoundedRectangle(Graphics graphics, Rectangle rectangle, Brush brush, int radius)
		{
			FillRoundedRectangle(graphics, rectangle, brush, radius, null);
		}

		/// <summary>
		/// Fills the interior of a rounded rectangle.
		/// </summary>
		/// <param name="graphics">The <b>Graphics</b> to use to draw the shadow.</param>
		/// <param name="rectangle">The location of the rounded rectangle.</param>
		/// <param name="brush">The <see cref="Brush"/> that determines the characteristics of the fill.</param>
		/// <param name="radius">The radius of the rounded corner.</param>
		/// <param name="border">The color and width of an outline. Can be null.</param>
		public static void FillRoundedRectangle(Graphics graphics, Rectangle rectangle, Brush brush, int radius, Pen border)
		{
			SmoothingMode oldMode;

			if (graphics == null)
				throw new ArgumentNullException("graphics");

			oldMode = graphics.SmoothingMode;
			graphics.SmoothingMode = SmoothingMode.AntiAlias;

			using (GraphicsPath path = RoundedRectangle(rectangle, radius))
			{
				graphics.FillPath(brush, path);

				// The border is drawn after the fill so the outline is not covered by it.
				if (border != null)
					graphics.DrawPath(border, path);
			}

			graphics.SmoothingMode = oldMode;
		}

		/// <summary>
		/// Creates a rounded rectangle.
		/// </summary>
		/// <param name="r">The rectangle to create a rounded rectangle from.</param>
		/// <param name="radius">The radius of the rounded corner.</param>
		/// <returns>A new <see cref="GraphicsPath"/> which represents a rounded rectangle.</returns>
		public static GraphicsPath RoundedRectangle(Rectangle r, int radius)
		{
			GraphicsPath gp;
			int cornerSize;

			gp = new GraphicsPath();
			// cornerSize is the diameter, since each arc is drawn inside a square of that side.
			// Example: r = (0, 0, 100, 50) and radius 10 give arc squares 20 wide, and the top
			// line runs from x 20 to x 80.
			cornerSize = radius * 2;

			// GraphicsPath joins each segment to the previous one. The gap between a line's end at
			// Right - cornerSize and the arc's start at Right - radius is therefore bridged, and
			// the figure stays one closed outline.
			gp.AddLine(r.Left + cornerSize, r.Top, r.Right - cornerSize, r.Top);
			// The arcs sweep 90 degrees clockwise from -90 (top-right), 0 (bottom-right), 90
			// (bottom-left) and 180 (top-left), so their order must follow the lines around the
			// rectangle.
			gp.AddArc(Rectangle.FromLTRB(r.Right - cornerSize, r.Top, r.Right, r.Top + cornerSize), -90, 90);
			gp.AddLine(r.Right, r.Top + cornerSize, r.Right, r.Bottom - cornerSize);
			gp.AddArc(Rectangle.FromLTRB(r.Right - cornerSize, r.Bottom - cornerSize, r.Right, r.Bottom), 0, 90);
			gp.AddLine(r.Right - cornerSize, r.Bottom, r.Left + cornerSize, r.Bottom);
			gp.AddArc(Rectangle.FromLTRB(r.Left, r.Bottom - cornerSize, r.Left + cornerSize, r.Bottom), 90, 90);
			gp.AddLine(r.Left, r.Bottom - cornerSize, r.Left, r.Top + cornerSize);
			gp.AddArc(Rectangle.FromLTRB(r.Left, r.Top, r.Left + cornerSize, r.Top + cornerSize), 180, 90);
			gp.CloseFigure();

			return gp;
		}

		/// <summary>
		/// Sets the Z-Order for a specified control.
		/// </summary>
		/// <param name="control">The control.</param>
		/// <param name="order">The Z-Order.</param>
		public static void SetControlZOrder(Control control, int order)
		{
			if (control == null)
				throw new ArgumentNullException("control");

			// A control with no parent has no z-order to change and is ignored.
			if (control.Parent == null)
				return;

			// In a ControlCollection, index 0 is the front of the z-order.
			control.Parent.Controls.SetChildIndex(control, order);
		}

		[DllImport("user32.dll", SetLastError = false, CharSet = CharSet.Auto)]
		private static extern IntPtr GetAncestor(IntPtr hWnd, int flags);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr GetForegroundWindow();

		/// <summary>
		/// Retrieves a pointer to the foreground window
		/// </summary>
		/// <returns>pointer to the foreground window</returns>
		public static IntPtr GetForegroundHWnd()
		{
		  return GetForegroundWindow();
		}

		/// <summary>
		/// The root window is the window that is not a child of any other window
		/// </summary>
		/// <param name="control">control to get the root window from</param>
		/// <returns>pointer to the root window handle</returns>
		public static IntPtr GetRootHWnd(Control control)
		{
		  // Reading Handle creates the window handle if it does not exist yet.
		  return GetRootHWnd(control.Handle);
		}
		/// <summary>
		/// Takes a window handle and returns the parent that is not a child window.
		/// The root window is the window that is not a child of any other window
		/// </summary>
		/// <param name="hwnd">window handle to get the root window from</param>
		/// <returns>pointer to the parent window handle</returns>
		public static IntPtr GetRootHWnd(IntPtr hwnd)
		{
			return GetAncestor(hwnd, /* GA_ROOT */2);
		}

		/// <summary>
		/// Returns the parent control of a given type.
		/// </summary>
		/// <typeparam name="T">The type of the searched control.</typeparam>
		/// <param name="control">The control to search from.</param>
		/// <returns>The parent control of the given type.</returns>
		public static T GetParentOfType<T>(Control control) where T : Control
		{
			if (control == null)
				throw new ArgumentNullException("control");

			// The search starts at the parent, so the control itself is never returned. It yields
			// null once the top is reached without a match.
			if (control.Parent == null)
				return null;

			if (typeof(T).IsAssignableFrom(control.Parent.GetType()))
				return (T)control.Parent;

			return GetParentOfType<T>(control.Parent);
		}

		/// <summary>
		/// Returns the child control of a given type.
		/// </summary>
		/// <typeparam name="T">The type of the searched control.</typeparam>
		/// <param name="control">The control to search from.</param>
		/// <returns>The child control of the given type.</returns>
		public static IEnumerable<T> EnumerateChildControls<T>(Control control) where T : Control
		{
			if (control == null)
				throw new ArgumentNullException("control");

			// Only direct children are examined, not grandchildren. Being an iterator, the null
			// check runs only when enumeration starts, not at the call.
			foreach (Control child in control.Controls)
			{
				if (typeof(T).IsAssignableFrom(child.GetType()))
					yield return (T)child;
			}
		}

		/// <summary>
		/// Removes all control of the specified types from the control.
		/// </summary>
		/// <param name="control">The control.</param>
		/// <param name="types">The control types to remove.</param>
		public static void RemoveControlsOfType(Control control, params Type[] types)
		{
			List<Control> toRemoveColllection;

			if (control == null)
				throw new ArgumentNullException("control");

			if (types == null || types.Length == 0)
				return;

			// Matches are collected first, because removing from Controls while enumerating it
			// would change the collection mid-loop. A child matching several types is listed once
			// per match.
			toRemoveColllection = new List<Control>();

			foreach (Control child in control.Controls)
			{
				foreach (Type type in types)
				{
					if (type.IsAssignableFrom(child.GetType()))
						toRemoveColllection.Add(child);
				}
			}

			// Removed controls are only detached from the parent, not disposed.
			foreach (Control toRemove in toRemoveColllection)
				control.Controls.Remove(toRemove);
		}

		/// <summary>
		/// Draws a drop shadow.
		/// </summary>
		/// <param name="graphics">The <b>Graphics</b> to use to draw the shadow.</param>
		/// <param name="x">The x-coordinate of the window.</param>
		/// <param name="y">The y-coordinate of the window.</param>
		/// <param name="width">The width of the control holding the shadow. Can be less or equal to the width of the window itself.</param>
		/// <param name="height">The height of the control holding the shadow. Can be less or equal to the height of the window itself.</param>
		/// <param name="shadowSize">The shadow size (dimensions of the images are 20x20, so 20 is the max size).</param>
		/// <param name="shadowMargin">The margin size of the shadow, to best fit to the window.</param>
		public static void DrawDropShadow(Graphics graphics, int x, int y, int width, int height, int shadowSize, int shadowMargin)
		{
			Rectangle longueur;
			Rectangle epaisseur;

			if (graphics == null)
				throw new ArgumentNullException("graphics");

			using (TextureBrush downBrush = new TextureBrush(SR.ShadowDown, WrapMode.Tile))
			{
				// Each brush's tiling is shifted so the pattern is offset to the edge where its
				// strip lies, rather than starting at the drawing origin.
				downBrush.TranslateTransform(0, height - shadowSize);

				using (TextureBrush rightBrush = new TextureBrush(SR.ShadowRight, WrapMode.Tile))
				{
					rightBrush.TranslateTransform(width - shadowSize, 0);

					// The strips start after the corner image plus margin and end where the
					// bottom-right corner begins. Example: x = 0, y = 0, width = 200, height =
					// 100, size 5, margin 3 give a bottom strip at (8, 95) that is 187 wide,
					// ending at 195. The right strip is at (195, 8) and is 87 high, ending at 95.
					longueur = new Rectangle(x + (shadowSize + shadowMargin), y + height - shadowSize,
						width - ((shadowSize * 2) + shadowMargin), shadowSize);
					epaisseur = new Rectangle(x + width - shadowSize, y + (shadowSize + shadowMargin),
						shadowSize, height - ((shadowSize * 2) + shadowMargin));

					graphics.FillRectangle(downBrush, longueur);
					graphics.FillRectangle(rightBrush, epaisseur);
				}
			}

			// Corner images are drawn after the strips, so they sit on top where the pieces meet.
			graphics.DrawImage(SR.ShadowTopRight, new Rectangle(x + width - shadowSize, y + shadowMargin, shadowSize, shadowSize));
			graphics.DrawImage(SR.ShadowDownRight, new Rectangle(x + width - shadowSize, y + height - shadowSize, shadowSize, shadowSize));
			graphics.DrawImage(SR.ShadowDownLeft, new Rectangle(x + shadowMargin, y + height - shadowSize, shadowSize, shadowSize));
		}
	}
}
