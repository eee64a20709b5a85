namespace GalreTo.Model.Common.Packaging
{
    using System;
    using System.IO;
    using GalreTo.Runtime;
    using GalreTo.Runtime.Utilities;

    /// <summary>
    /// Represents a collection of <see cref="Part"/> objects keyed by their relative path.
    /// </summary>
    public class PartCollection : SortableBindingCollection<Part, string>
    {
        private readonly Package _package;
        private readonly Part _parent;
        private readonly bool _modelParts;

        internal PartCollection(Package package, Part parent, bool modelParts)
        {
            _package = package;
            _parent = parent;
            _modelParts = modelParts;
        }

        protected override SortableBindingCollection<Part, string> CloneEmptyCollection()
        {
            return new PartCollection(_package, _parent, _modelParts);
        }

        /// <summary>
        /// Gets the part with the specified relative path. A rooted path is first made relative
        /// to the package the way <see cref="Package.GetRelativePath"/> does, so a part is found
        /// by its file path whether the package is a folder or an archive. Returns null when no
        /// part matches.
        /// </summary>
        /// <param name="key">The relative path or the full file path of the part.</param>
        public override Part this[string key]
        {
            get
            {
                Part part = base[key];
                if (part == null && _package.FilePath != null && Path.IsPathRooted(key))
                {
                    part = base[_package.GetRelativePath(key)];
                }

                return part;
            }
            set
            {
                base[key] = value;
            }
        }

        /// <summary>
        /// Inserts a part; without <paramref name="notify"/> no list change is raised for it.
        /// </summary>
        internal void InternalAdd(int index, Part part, bool notify)
        {
            bool raise = RaiseListChangedEvents;
            RaiseListChangedEvents = raise && notify;
            try
            {
                Insert(Math.Min(index, Count), part);
            }
            finally
            {
                RaiseListChangedEvents = raise;
            }
        }

        /// <summary>
        /// Removes a part if present; without <paramref name="notify"/> no list change is raised for it.
        /// </summary>
        internal void InternalRemove(Part part, bool notify)
        {
            bool raise = RaiseListChangedEvents;
            RaiseListChangedEvents = raise && notify;
            try
            {
                Remove(part);
            }
            finally
            {
                RaiseListChangedEvents = raise;
            }
        }

        /// <summary>
        /// Rebuilds the key index from the current relative paths of the parts.
        /// </summary>
        internal void Remap()
        {
            Dictionary.Clear();
            foreach (Part part in this)
            {
                Dictionary[((IKeyable<string>)part).Key] = part;
            }
        }
    }
}
