using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model
{
    // Members of the project that only the design-time classes and the user interface model call.
    public sealed partial class Project
    {
        /// <summary>
        /// The extension of the file a converted project is saved to.
        /// </summary>
        public const string DefaultFileExtension = GalreTo.Model.Common.Packaging.Part.VisualStudioProjectExtension;

        private ProjectChangeGroup _modelChanges;

        /// <summary>
        /// Gets the namespaces that have no parent namespace.
        /// </summary>
        [Browsable(false)]
        public Namespace[] RootNamespaces
        {
            get
            {
                List<Namespace> roots = new List<Namespace>();
                foreach (Namespace ns in AllNamespaces)
                {
                    if (ns.IsRoot)
                        roots.Add(ns);
                }
                return roots.ToArray();
            }
        }

        /// <summary>
        /// Gets the grouping of model changes: inside a group the project raises no change events, so a change made of
        /// several steps is seen once.
        /// </summary>
        [Browsable(false)]
        internal ProjectChangeGroup ModelChanges
        {
            get
            {
                if (_modelChanges == null)
                    _modelChanges = new ProjectChangeGroup(this);
                return _modelChanges;
            }
        }

        /// <summary>
        /// Gets the document a project template type builds: the type is resolved by name and must implement
        /// <see cref="IProjectTemplate"/>.
        /// </summary>
        public XmlDocument GetDocumentFromTypeName(string typeName)
        {
            if (typeName == null)
                throw new ArgumentNullException("typeName");

            Type type = AssemblyUtilities.GetType(typeName, true);
            IProjectTemplate template = (IProjectTemplate)Activator.CreateInstance(type);
            return template.Run(null);
        }
    }

    /// <summary>
    /// Nested groups of model changes of a project: the project's events are off from the first begin to the last
    /// close, then back to what they were.
    /// </summary>
    internal sealed class ProjectChangeGroup
    {
        private readonly Project _project;
        private int _depth;
        private bool _eventsOn;

        internal ProjectChangeGroup(Project project)
        {
            _project = project;
        }

        public void BeginProjectGroup()
        {
            if (_depth++ == 0)
            {
                _eventsOn = _project.EventsOn;
                _project.EventsOn = false;
            }
        }

        public void CloseProjectGroup()
        {
            if (_depth > 0 && --_depth == 0)
            {
                _project.EventsOn = _eventsOn;
            }
        }
    }
}
