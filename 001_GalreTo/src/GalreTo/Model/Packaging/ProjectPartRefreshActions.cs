using System;
using System.Collections.Generic;

namespace GalreTo.Model.Packaging
{
    /// <summary>
    /// The changes that refreshing a project part from its file makes: the nodes the file adds,
    /// the nodes it no longer holds, and the errors of loading it.
    /// </summary>
    public class ProjectPartRefreshActions
    {
        private readonly ProjectPart _part;
        private readonly List<Node> _addedNodes = new List<Node>();
        private readonly List<Node> _deletedNodes = new List<Node>();
        private ErrorCollection _errors = new ErrorCollection();

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectPartRefreshActions"/> class.
        /// </summary>
        /// <param name="part">The refreshed part.</param>
        public ProjectPartRefreshActions(ProjectPart part)
        {
            if (part == null)
                throw new ArgumentNullException("part");

            _part = part;
        }

        /// <summary>
        /// Gets the refreshed part.
        /// </summary>
        public ProjectPart Part
        {
            get { return _part; }
        }

        /// <summary>
        /// Gets the nodes the file holds that the part did not.
        /// </summary>
        public List<Node> AddedNodes
        {
            get { return _addedNodes; }
        }

        /// <summary>
        /// Gets the nodes of the part that the file no longer holds.
        /// </summary>
        public List<Node> DeletedNodes
        {
            get { return _deletedNodes; }
        }

        /// <summary>
        /// Gets or sets the errors of loading the file; when there are some, nothing is changed.
        /// </summary>
        public ErrorCollection Errors
        {
            get { return _errors; }
            set { _errors = value ?? new ErrorCollection(); }
        }

        /// <summary>
        /// Applies the changes to the project: the deleted nodes leave it and the added nodes join
        /// it, through the part.
        /// </summary>
        public void Do()
        {
            if (_errors.Count > 0)
                return;

            _part.CancelRefresh(this);
        }
    }
}
