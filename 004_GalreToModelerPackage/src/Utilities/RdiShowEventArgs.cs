/*
 * Carries a document Url, its window frame, and whether this is the first time it is shown; all
 * three are set once in the constructor.
 */
using System;
using Microsoft.VisualStudio.Shell.Interop;

namespace GalreTo.Modeler.Package.Utilities
{
    internal class RdiShowEventArgs : EventArgs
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
