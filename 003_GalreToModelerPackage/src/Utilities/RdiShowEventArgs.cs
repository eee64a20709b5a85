/*
 * Event data for a document being shown: its URL, whether this is the first show, and its window
 * frame, all set once in the constructor and read-only afterwards.
 */
using System;
using Microsoft.VisualStudio.Shell.Interop;

namespace GalreTo.Modeler.Package.Utilities
{
    class RdiShowEventArgs: EventArgs
    {
        public RdiShowEventArgs(string url, bool firstShow, IVsWindowFrame frame)
        {
            Url = url;
            FirstShow = firstShow;
            Frame = frame;
        }

        public string Url
        {
            get;
            private set;
        }

        public IVsWindowFrame Frame
        {
            get;
            private set;
        }

        public bool FirstShow
        {
            get;
            private set;
        }

    }
}
