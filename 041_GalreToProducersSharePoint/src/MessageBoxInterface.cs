/*
 * Settable caption, text and begin and end gradient colours that a message box implementation
 * exposes.
 */
using System.Drawing;

namespace GalreTo.Producers.SharePoint
{
    public interface MessageBoxInterface
    {
        string MessageBoxCaption { get; set; }

        string MessageBoxText { get; set; }

        Color MessageBoxGradientBegin { get; set; }

        Color MessageBoxGradientEnd { get; set; }

    }
}
