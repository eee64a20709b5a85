namespace GalreTo.Producers.UI
{
    using System;
    using System.Collections.Generic;
    using GalreTo.Model.Common.Naming;
    using GalreTo.Model;
    using GalreTo.Runtime.Utilities;

    /// <summary>
    /// Represents a visible <see cref="Namespace"/> object.
    /// </summary>
    public class VisibleNamespace : IComparable, IComparable<VisibleNamespace>, INamedObject, IDisplayNamedObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VisibleNamespace"/> class.
        /// </summary>
        /// <param name="ns">A <see cref="Namespace"/> object.</param>
        public VisibleNamespace(Namespace ns) {
            // A null namespace is rejected here so that the display name and comparisons never
            // have to test for it later.
            if (ns == null) {
                throw new ArgumentNullException("ns");
            }
            this.Namespace = ns;

            this.Entities = new List<Entity>();
            this.Enumerations = new List<Enumeration>();

            // Only entities that are shown in the UI and are not lightweight are kept, in the
            // order the namespace lists its base types.
            foreach (BaseType bt in ns.BaseTypes) {
                Entity e = bt as Entity;
                if (e != null && e.UIEnabled && !e.IsLightWeight) {
                    this.Entities.Add(e);
                }
            }

            // This second pass over the base types keeps enumerations apart from entities, so each
            // list holds a single kind and keeps the model order.
            foreach (BaseType bt in this.Namespace.BaseTypes) {
                Enumeration e = bt as Enumeration;
                if (e != null && e.UIEnabled) {
                    this.Enumerations.Add(e);
                }
            }
        }

        #region Properties

        /// <summary>
        /// Gets the current <see cref="Namespace"/> object.
        /// </summary>
        /// <value>The <b>Namespace</b> object.</value>
        public Namespace Namespace {
            get;
            private set;
        }

        /// <summary>
        /// Gets the name of the current visible namespace.
        /// </summary>
        public virtual string Name {
            get {
                return this.Namespace.Name;
            }
        }

        /// <summary>
        /// Gets the display name in the form of the namespace starting with the 'default' namespace.
        /// </summary>
        public virtual string DisplayName {
            get {
                // A root namespace has no default namespace above it, so its full name is used as
                // it stands, without decamelizing.
                if (this.Namespace.IsRoot) {
                    return this.Namespace.FullName;
                }
                // For the others the name is relative to the project's default namespace, with the
                // dots turned into spaces.
                Namespace def = this.Namespace.Project.DefaultNamespaceObject;
                string name = def.GetRelativeNamespace(this.Namespace.FullName).Replace('.', ' ');
                // An empty relative name is replaced by the full name, so the display name is
                // never left blank.
                if (string.IsNullOrEmpty(name)) {
                    name = this.Namespace.FullName.Replace('.', ' ');
                }

                return name.Decamelize();
            }
        }

        /// <summary>
        /// Gets the list of visible <see cref="Entity">entities</see>.
        /// </summary>
        /// <value>
        /// A list of visible <see cref="Entity"/> objects.
        /// </value>
        public virtual IList<Entity> Entities {
            get;
            private set;
        }

        /// <summary>
        /// Gets the list of visible <see cref="Enumeration">enumerations</see>.
        /// </summary>
        /// <value>
        /// A list of visible <see cref="Enumeration"/> objects.
        /// </value>
        public virtual IList<Enumeration> Enumerations {
            get;
            private set;
        }

        #endregion

        /// <summary>
        /// Compares to another visible namespace.
        /// </summary>
        /// <param name="other">A <see cref="VisibleNamespace"/> object.</param>
        /// <returns>An integer.</returns>
        public virtual int CompareTo(VisibleNamespace other) {
            // Passing null throws rather than sorting it first or last, and the non-generic
            // CompareTo also reaches this check for anything that is not a VisibleNamespace.
            if (other == null) {
                throw new ArgumentNullException("other");
            }

            // The order comes from the decamelized display names, not from the raw namespace
            // names.
            return this.DisplayName.CompareTo(other.DisplayName);
        }

        #region IComparable Members

        int IComparable.CompareTo(object obj) {
            return this.CompareTo(obj as VisibleNamespace);
        }

        #endregion
    }
}
