/*
 * Event data carrying a directory path that is fixed at construction and read-only afterwards.
 */
using System;

namespace GalreTo.Modeler.Package.Utilities
{
    class DirectoryChangedEventArgs : EventArgs
    {
        public DirectoryChangedEventArgs(string directoryPath)
        {
            this.DirectoryPath = directoryPath;
        }

        public string DirectoryPath { get; private set; }
    }
}
