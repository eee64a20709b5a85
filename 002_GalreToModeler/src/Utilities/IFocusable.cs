/*
 * Lets a focusable element react to focus moves and choose the fill and pen of its outline.
 */
using System.Windows;
using System.Windows.Media;

namespace GalreTo.Modeler.Utilities
{
    public interface IFocusable
    {
        void OnGotFocus(UIElement previouslyFocused);
        void OnLostFocus(UIElement newlyFocused);

        Brush FocusBrush { get; }
        Pen FocusPen { get; }
    }
}
