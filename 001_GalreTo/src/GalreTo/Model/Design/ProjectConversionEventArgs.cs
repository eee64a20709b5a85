using System;
using System.ComponentModel;

namespace GalreTo.Model.Design
{
    /// <summary>
    /// Provides data for the <see cref="ProjectConverter.Converting"/> event.
    /// </summary>
    public class ProjectConversionEventArgs : CancelEventArgs
    {
        private string _sourcePath;
        private string _destinationPath;
        private ProjectConversionAction _action;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectConversionEventArgs"/> class.
        /// </summary>
        /// <param name="action">The conversion action.</param>
        /// <param name="sourcePath">The source path.</param>
        public ProjectConversionEventArgs(ProjectConversionAction action, string sourcePath)
            : this(action, sourcePath, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectConversionEventArgs"/> class.
        /// </summary>
        /// <param name="action">The conversion action.</param>
        /// <param name="sourcePath">The source path.</param>
        /// <param name="destinationPath">The destination path.</param>
        public ProjectConversionEventArgs(ProjectConversionAction action, string sourcePath, string destinationPath)
        {
            Action = action;
            SourcePath = sourcePath;
            DestinationPath = destinationPath;
        }

        /// <summary>
        /// Gets a message describing the conversion action.
        /// </summary>
        /// <value>The message.</value>
        public string Message
        {
            get
            {
                // Write events have no destination, so their message names only the source path.
                if (Action == ProjectConversionAction.Write)
                    return "Writing " + SourcePath;

                // For other actions the message has the form "Copy a -> b", using the enum name of
                // the action.
                return string.Concat(Action, " ", SourcePath, " -> ", DestinationPath);
            }
        }

        /// <summary>
        /// Gets the source path.
        /// </summary>
        /// <value>The source path.</value>
        public string SourcePath
        {
            get
            {
                return _sourcePath;
            }
            private set
            {
                _sourcePath = value;
            }
        }

        /// <summary>
        /// Gets the destination path.
        /// </summary>
        /// <value>The destination path.</value>
        public string DestinationPath
        {
            get
            {
                return _destinationPath;
            }
            private set
            {
                _destinationPath = value;
            }
        }

        /// <summary>
        /// Gets the conversion action.
        /// </summary>
        /// <value>The action.</value>
        public ProjectConversionAction Action
        {
            get
            {
                return _action;
            }
            private set
            {
                _action = value;
            }
        }
    }
}
