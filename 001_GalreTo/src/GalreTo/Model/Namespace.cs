using System;
using System.Collections.Generic;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Packaging;
using System.Drawing.Design;
using System.Diagnostics;
using System.Collections;
using GalreTo.Runtime;
using Strings = GalreTo.Model.Properties.Resources;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.Common.Design;

namespace GalreTo.Model
{
    /// <summary>
    /// Represents a namespace that exists in a .NET application. A namespace is a collection of base types and child namespaces.
    /// </summary>
    [TypeConverter(typeof(ModelTypeConverter))]
    [DebuggerDisplay("{FullName}")]
    public sealed class Namespace : IDisplayNamedObject, IFullNamedObject, INamedObject, IEnumerable<BaseType>, IEnumerable<Namespace>, IComparable<Namespace>, IEquatable<Namespace>, IEnumerable, INotifyPropertyChanged, IProjectNode, IComparable, IFormattable
    {
        /// <summary>
        /// May stay null; DefaultPartContainsAllTypes then returns false.
        /// </summary>
        private ProjectPart p_defaultPart;
        private EventHandler<NodeChangedEventArgs> m_typesChanged;
        private PropertyChangedEventHandler m_propertyChanged;
        private int m_index;
        private Namespace m_parent;
        private readonly List<Namespace> m_childNamespaces = new List<Namespace>();
        private readonly List<BaseType> m_types = new List<BaseType>();
        private string m_name;
        private Project m_project;

        /// <summary>
        /// The parent, when given, registers this namespace itself, so callers must not add it to
        /// the parent's child list again.
        /// </summary>
        internal Namespace(Project project, string name, Namespace parent)
        {
            if (project == null)
                throw new ArgumentNullException(Strings.E_projectIsNull);

            if (name == null)
                throw new ArgumentNullException(Strings.E_nameIsNull);

            Project = project;
            Name = name;
            Parent = parent;
            if (Parent != null)
            {
                // Index is the position in the parent's child list, taken before the add, so the
                // first child gets 0, the next 1, and so on.
                Index = Parent.m_childNamespaces.Count;
                Parent.m_childNamespaces.Add(this);
            }
            else
            {
                // A root namespace takes the project's current namespace count as its index, so it
                // must be read before the project counts this namespace.
                Index = Project.AllNamespaces.Length;
            }
        }

        /// <summary>
        /// Occurs when one or more types have changed in this namespace.
        /// </summary>
        public event EventHandler<NodeChangedEventArgs> TypesChanged
        {
            // Synchronized locks on this instance so that concurrent subscribe and unsubscribe
            // calls do not lose handlers.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_typesChanged = (EventHandler<NodeChangedEventArgs>)Delegate.Combine(m_typesChanged, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_typesChanged = (EventHandler<NodeChangedEventArgs>)Delegate.Remove(m_typesChanged, value);
            }
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_propertyChanged = (PropertyChangedEventHandler)Delegate.Combine(m_propertyChanged, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_propertyChanged = (PropertyChangedEventHandler)Delegate.Remove(m_propertyChanged, value);
            }
        }

        /// <summary>
        /// Gets the relative namespace.
        /// </summary>
        /// <param name="ns">The namespace.</param>
        public string GetRelativeNamespace(string ns)
        {
            // Returns the part of ns below this namespace. With FullName "A.B", "A.B.C.D" gives
            // "C.D", "A.B" gives an empty string, and "A.BC" is returned unchanged because the dot
            // is part of the prefix test.
            if (ns == null)
                throw new ArgumentNullException(Strings.E_nsIsNull);

            if (ns == FullName)
                return string.Empty;

            if (FullName == null)
                return string.Empty;

            if (ns.StartsWith(FullName + "."))
                return ns.Substring(FullName.Length + 1);

            return ns;
        }

        /// <summary>
        /// Gets the hierarchy id within the project hierarchy.
        /// </summary>
        /// <param name="separator">The hierarchy item separator.</param>
        public string GetHierarchyId(string separator)
        {
            // Builds a path of indexes from the root down. A child at index 2 under root 0 with
            // separator "/" gives "0/2".
            if (Parent == null)
                return Index.ToString();

            return Parent.GetHierarchyId(separator) + separator + Index;
        }

        /// <summary>
        /// Gets the index within <see cref="Namespace.Parent"/>.
        /// </summary>
        /// <value>The index.</value>
        [Browsable(false)]
        [Category("Model")]
        public int Index
        {
            get
            {
                return m_index;
            }
            internal set
            {
                m_index = value;
            }
        }

        /// <summary>
        /// Gets the parent namespace.
        /// </summary>
        [Category("Model")]
        [DisplayName("Parent")]
        [Description("The parent namespace.")]
        [ModelLevel(ModelLevel.Read)]
        public Namespace Parent
        {
            get
            {
                return m_parent;
            }
            private set
            {
                m_parent = value;
            }
        }

        /// <summary>
        ///  Gets the namespace name.
        /// </summary>
        [DisplayName("Name")]
        [Description("Defines the namespace name.")]
        [Category("Model")]
        [ModelLevel(ModelLevel.Read)]
        public string Name
        {
            get
            {
                return m_name;
            }
            private set
            {
                m_name = value;
            }
        }
          
        /// <summary>
        /// Gets the namespace full name.
        /// </summary>
        [Description("The namespace full name.")]
        [Category("Model")]
        [ModelLevel(ModelLevel.Read)]
        [DisplayName("Full Name")]
        public string FullName
        {
            get
            {
                // The full name is rebuilt from the parent chain on every call, so it always
                // follows the current parents and names.
                if (Parent == null)
                    return Name;

                return Parent.FullName + "." + Name;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this namespace contains another namespace.
        /// </summary>
        /// <param name="ns">The namespace to find.</param>
        /// <returns><c>true</c> if this namespace contains <paramref name="ns"/>, otherwise <c>false</c>.</returns>
        public bool IsChildOf(Namespace ns)
        {
            if (ns == null)
                throw new ArgumentNullException(Strings.E_nsIsNull);

            // A namespace is not its own child. The check compares full names, so two distinct
            // objects with the same full name also return false.
            if (Equals(ns))
                return false;

            // Searches the whole subtree of ns, depth first, and does not walk up through this
            // namespace's parents.
            foreach (Namespace child in ns.m_childNamespaces)
            {
                if (child == this)
                    return true;

                if (IsChildOf(child))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Gets a value indicating whether this namespace is the root namespace (project).
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this namespace is the root namespace, otherwise, <c>false</c>.
        /// </value>
        [Browsable(false)]
        public bool IsRoot
        {
            get
            {
                return Parent == null;
            }
        }

        /// <summary>
        /// Gets the parent project.
        /// </summary>
        [ModelLevel(ModelLevel.Save)]
        [Category("Model")]
        [Description("Defines the parent project.")]
        [DisplayName("Project")]
        public Project Project
        {
            get
            {
                return m_project;
            }
            private set
            {
                m_project = value;
            }
        }

        /// <summary>
        /// Gets or sets the default part, the part used to store new types.
        /// </summary>
        [Editor(typeof(Design.NullablePartEditor), typeof(UITypeEditor))]
        [Description("Defines the part corresponding to the namespace.")]
        [Category("Model Storage")]
        [DisplayName("Default Part")]
        [ModelLevel(ModelLevel.Read)]
        public ProjectPart DefaultPart
        {
            get
            {
                return p_defaultPart;
            }
            set
            {
                if (p_defaultPart == value)
                    return;

                p_defaultPart = value;

                OnPropertyChanged("DefaultPart");
            }
        }

        /// <summary>
        /// Gets the count of types (Entity, Enumeration, etc) declared in this namespace.
        /// </summary>
        /// <value>The base types count.</value>
        [Browsable(false)]
        public int BaseTypesCount
        {
            get
            {
                return m_types.Count;
            }
        }

        /// <summary>
        /// Gets the list of types (Entity, Enumeration, etc) declared in this namespace.
        /// </summary>
        /// <value>The base types.</value>
        [Browsable(false)]
        public IEnumerable<BaseType> BaseTypes
        {
            get
            {
                return m_types;
            }
        }

        // note: contains also sets as opposed to "BaseTypes" but ordered by types first
        internal IEnumerable<BaseType> BaseTypesWithSet
        {
            get
            {
                foreach (BaseType type in m_types)
                {
                    yield return type;

                    Entity entity = type as Entity;
                    if (entity != null && entity.Set != null)
                        yield return entity.Set;
                }
            }
        }

        /// <summary>
        /// Gets the list of types (Entity, Enumeration, etc) declared in this namespace.
        /// </summary>
        [DisplayName("Types")]
        [Category("Model")]
        [Description("The list of base types (Entity, Enumeration) declared in this namespace.")]
        [ModelLevel(ModelLevel.Read)]
        public BaseType[] Types
        {
            get
            {
                return m_types.ToArray();
            }
        }

        /// <summary>
        /// Gets the list of namespace within this namespace instance.
        /// </summary>
        [Category("Model")]
        [Description("The list of child namespace of this namespace.")]
        [ModelLevel(ModelLevel.Read)]
        [DisplayName("Child Namespaces")]
        public Namespace[] ChildNamespaces
        {
            get
            {
                return m_childNamespaces.ToArray();
            }
        }

        /// <summary>
        /// Changes the namespace name.
        /// </summary>
        /// <remarks>Types are modified quietly.</remarks>
        /// <param name="newName">The fully qualified namespace name to change.</param>
        public bool ChangeName(string newName)
        {
            // Works on a copy of the list because setting type.Namespace may call OnTypeRemoved
            // and change m_types during the loop.
            if (newName == null)
                throw new ArgumentNullException(Strings.E_newNameIsNull);

            // Returns false when the name is unchanged and true otherwise, even if the namespace
            // has no types.
            if (newName == FullName)
                return false;

            foreach (BaseType type in new List<BaseType>(m_types))
            {
                type.Namespace = newName;
            }
            return true;
        }

        /// <summary>
        /// Change the part of a type.
        /// </summary>
        /// <param name="type">The type to change.</param>
        /// <param name="newPart">The new part.</param>
        public void ChangePart(BaseType type, ProjectPart newPart)
        {
            if (type == null)
                throw new ArgumentNullException(Strings.E_typeIsNull);

            ChangePart(new BaseType[] { type }, newPart);
        }

        /// <summary>
        /// Change the part of types.
        /// </summary>
        /// <param name="types">The types to change.</param>
        /// <param name="newPart">The new part.</param>
        public void ChangePart(IEnumerable<BaseType> types, ProjectPart newPart)
        {
            // A null list of types is ignored, but a null part is an error.
            if (newPart == null)
                throw new ArgumentNullException(Strings.E_partIsNull);

            if (types == null)
                return;

            foreach (BaseType type in types)
            {
                // Sets are skipped here because each one is moved together with its entity below.
                if (type is Set)
                    continue;

                type.Part = newPart;

                Entity entity = type as Entity;
                // The set takes the entity's part so that the entity and its set are always stored
                // in the same part.
                if (entity != null && entity.Set != null)
                    entity.Set.Part = entity.Part;

                type.ChildNodes.SetPart(newPart);
            }
        }

        /// <summary>
        /// Determines whether the default part contains all types.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if the default part contains all types; otherwise, <c>false</c>.
        /// </returns>
        public bool DefaultPartContainsAllTypes()
        {
            // Sets are ignored. An empty namespace with a default part returns true.
            if (p_defaultPart == null)
                return false;

            foreach (BaseType type in BaseTypes)
            {
                if ((type is Set) || (p_defaultPart == type.Part))
                    continue;

                return false;
            }
            return true;
        }

        private void OnPropertyChanged(string propertyName)
        {
            // Handlers are copied first so that an unsubscribe on another thread cannot leave the
            // call working with a null delegate.
            PropertyChangedEventHandler pch = m_propertyChanged;
            if (pch != null)
                pch(this, new PropertyChangedEventArgs(propertyName));

            // The project is told about every property change, whether or not anyone is subscribed
            // here.
            if (Project != null)
                Project.OnNamespaceChange(this);
        }

        #region statics
        /// <summary>
        /// Gets the namespace to which the specified node belongs.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>The namespace to which the node belongs.</returns>
        public static Namespace GetNamespace(Node node)
        {
            BaseType type = node as BaseType;
            // Returns null for anything that is not a BaseType or has no project.
            if (type == null || type.Project == null)
                return null;

            return type.Project.GetNodeNamespace(type);
        }

        /// <summary>
        /// Gets the namespaces.
        /// </summary>
        /// <param name="nodes">The nodes.</param>
        public static IEnumerable<Namespace> GetNamespaces(IEnumerable<Node> nodes)
        {
            return GetNamespaces(nodes, true);
        }

        /// <summary>
        /// Gets the namespaces.
        /// </summary>
        /// <param name="nodes">The nodes.</param>
        /// <param name="sorted">if set to <c>true</c> sorted.</param>
        public static IEnumerable<Namespace> GetNamespaces(IEnumerable<Node> nodes, bool sorted)
        {
            // DistinctDictionary removes duplicates, so a namespace shared by several nodes
            // appears once. A null input gives an empty result.
            DistinctDictionary<Namespace> namespaces = new DistinctDictionary<Namespace>();
            if (nodes == null)
                return namespaces;

            foreach (Node node in nodes)
            {
                BaseType type = node as BaseType;
                // Sets are skipped, so only their entities decide which namespaces are included.
                if (type == null || type.NodeType == NodeType.Set)
                    continue;

                Namespace ns = GetNamespace(type);
                if (ns == null)
                    continue;

                namespaces.Add(ns);
            }

            if (sorted)
            {
                // sort
                List<Namespace> list = new List<Namespace>(namespaces);
                // The sort uses CompareTo, which orders by full name.
                list.Sort();
                return list;
            }

            return namespaces;
        }
        #endregion

        #region internals
        internal void OnTypeAdded(BaseType type)
        {
            // Adding a type that is already present does nothing and raises no event.
            if (m_types.IndexOf(type) >= 0)
                return;

            m_types.Add(type);

            // event
            EventHandler<NodeChangedEventArgs> handler = this.m_typesChanged;
            // The event is only raised while the project has events turned on. Project must not be
            // null here.
            if (handler != null && Project.EventsOn)
            {
                handler(this, new NodeChangedEventArgs(Project, type, null));
            }
        }

        internal void OnTypeRemoved(BaseType type)
        {
            // Removing a type that is not present still raises the event.
            m_types.Remove(type);

            // event
            EventHandler<NodeChangedEventArgs> handler = this.m_typesChanged;
            if (handler != null && Project.EventsOn)
            {
                handler(this, new NodeChangedEventArgs(Project, null, type));
            }
        }
        #endregion

        #region BaseTypes()
        /// <summary>
        /// Gets the <see cref="BaseType"/> with the specified name, if any, <c>null</c> otherwise.
        /// </summary>
        public BaseType this[string name]
        {
            get
            {
                if (name == null)
                    throw new ArgumentNullException(Strings.E_nameIsNull);

                // Exact, case-sensitive match on the short type name. Returns the first match, or
                // null when none is found.
                return m_types.Find(delegate(BaseType type) { return type.Name == name; });
            }
        }
        #endregion

        #region misc.
        int IComparable.CompareTo(object obj)
        {
            if (object.ReferenceEquals(obj, null))
                throw new ArgumentNullException(Strings.E_objIsNull);

            Namespace n = obj as Namespace;
            if (object.ReferenceEquals(n, null))
                throw new ArgumentException(null, Strings.E_objIsNull);

            return CompareTo(n);
        }

        /// <summary>
        /// Compare the instance with the specified namespace.
        /// </summary>
        /// <param name="other">The namespace to compare.</param>
        public int CompareTo(Namespace other)
        {
            if (other == null)
                throw new ArgumentNullException(Strings.E_otherIsNull);

            // Ordinal-free comparison of full names. This matches Equals and GetHashCode, which
            // are also based on the full name.
            return FullName.CompareTo(other.FullName);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A 32-bit signed integer that is the hash code for this instance.
        /// </returns>
        public override int GetHashCode()
        {
            // The hash depends on parents and names, so a namespace must not be renamed or moved
            // while it is used as a dictionary key.
            return FullName.GetHashCode();
        }

        /// <summary>
        /// Determines whether this instance is equal to a specified object.
        /// </summary>
        /// <param name="obj">The object to compare with this instance.</param>
        /// <returns>
        /// 	<c>true</c> if obj and this instance are the same type and represent the same namespace; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            Namespace n = obj as Namespace;
            if (n == null)
                return false;

            return Equals(n);
        }

        /// <summary>
        /// An equality operator.
        /// </summary>
        /// <param name="x">The first value to compare.</param>
        /// <param name="y">The second value to compare.</param>
        /// <returns>
        /// 	<c>true</c> if <paramref name="x"/> and <paramref name="y"/> represent the same namespace; otherwise, <c>false</c>.
        /// </returns>
        public static bool operator ==(Namespace x, Namespace y)
        {
            // Two null values are equal. A null value is never equal to a non-null namespace.
            if (object.ReferenceEquals(x, null))
                return object.ReferenceEquals(y, null);

            return x.Equals(y);
        }

        /// <summary>
        /// An inequality operator.
        /// </summary>
        /// <param name="x">The first value to compare.</param>
        /// <param name="y">The second value to compare.</param>
        /// <returns>
        /// 	<c>true</c> if <paramref name="x"/> and <paramref name="y"/> are not the same; otherwise, <c>false</c>.
        /// </returns>
        public static bool operator !=(Namespace x, Namespace y)
        {
            return !(x == y);
        }

        /// <summary>
        /// Compare the instance with the specified namespace.
        /// </summary>
        /// <param name="obj">The namespace to compare.</param>
        /// <returns>
        /// 	<c>true</c> if <paramref name="obj"/> is the same as the instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(Namespace obj)
        {
            if (obj == null)
                return false;

            // Equality is by full name, not by reference, so two namespaces with the same path in
            // different projects are equal.
            return FullName == obj.FullName;
        }

        /// <summary>
        /// Returns the full name of the namespace.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"></see> containing a fully qualified type name.
        /// </returns>
        public override string ToString()
        {
            return FullName;
        }

        /// <summary>
        /// Returns the namespace formatted.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="formatProvider">The format provider.</param>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format))
                return FullName;

            // Any non-empty format string is handed on to ConvertUtilities.Format.
            return ConvertUtilities.Format(this, format, formatProvider);
        }

        /// <summary>
        /// Return an <see cref="IEnumerator"/> instance.
        /// </summary>
        /// <returns>An <see cref="IEnumerator"/> instance.</returns>
        public IEnumerator<BaseType> GetEnumerator()
        {
            return m_types.GetEnumerator();
        }

        /// <summary>
        /// Enumerating this object as IEnumerable&lt;Namespace&gt; gives the child namespaces,
        /// while the plain enumerator gives the types.
        /// </summary>
        IEnumerator<Namespace> IEnumerable<Namespace>.GetEnumerator()
        {
            return m_childNamespaces.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion

        #region IDisplayNamedObject Members
        string IDisplayNamedObject.DisplayName
        {
            get
            {
                return FullName;
            }
        }
        #endregion
    }
}
