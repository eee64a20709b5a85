/*
 * Collects changed file paths, each paired with its change flags, in two parallel lists that
 * AddFilePath always grows together, so index i in FilePaths matches index i in Flags.
 * FirstFilePath and FirstFlag read the first pair, or return null and zero when nothing was added.
 */
using System;

using System.Collections.Generic;
using Microsoft.VisualStudio.Shell.Interop;

namespace GalreTo.Modeler.Package.Utilities
{
    public class FilesChangedEventArgs : EventArgs
    {
        #region FilePaths

        /// <summary>
        /// Holds the paths, parallel to _flags; the empty checks below test only this list, which
        /// is valid because both lists stay the same length.
        /// </summary>
        private readonly List<string> _files = new List<string>();

        public IEnumerable<_VSFILECHANGEFLAGS> Flags
        {
            get { return _flags; }
        }

        public _VSFILECHANGEFLAGS FirstFlag
        {
            get
            {
                if (_files.Count == 0)
                {
                    // Zero stands for "no flags" when no file was added.
                    return (_VSFILECHANGEFLAGS) 0;
                }
               
                return _flags[0];
            }
        }

        public string FirstFilePath
        {
            get
            {
                if (_files.Count == 0)
                {
                    return null;
                }

                return _files[0];
            }
        }

        internal void AddFilePath(string path, _VSFILECHANGEFLAGS flags)
        {
            // Rejecting null before either list changes keeps the two lists the same length.
            if (path == null) throw new ArgumentNullException("path");

            _files.Add(path);
            _flags.Add(flags);
        }

        public IEnumerable<string> FilePaths
        {
            get { return _files; }
        }

        #endregion

        private readonly List<_VSFILECHANGEFLAGS> _flags = new List<_VSFILECHANGEFLAGS>();
    }
}
