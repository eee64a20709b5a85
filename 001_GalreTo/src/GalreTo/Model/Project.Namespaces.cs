using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using GalreTo.Model.Common.Design;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model
{
    /// <summary>
    /// Namespaces of the project's types, the message list, output encoding and the procedure
    /// name formats the persistence layer asks for.
    /// </summary>
    public sealed partial class Project
    {
        #region Namespaces

        /// <summary>
        /// Gets every namespace the project's types live in, roots first in creation order and
        /// each child after the namespaces created before it.
        /// </summary>
        [Browsable(false)]
        public Namespace[] AllNamespaces
        {
            get { return namespaceList.ToArray(); }
        }

        /// <summary>
        /// Gets the namespace named <see cref="DefaultNamespace"/>, made when no type lives in it yet.
        /// </summary>
        [Browsable(false)]
        public Namespace DefaultNamespaceObject
        {
            get { return GetOrCreateNamespace(DefaultNamespace); }
        }

        /// <summary>
        /// Gets the namespace with the given full name, or null.
        /// </summary>
        internal Namespace FindNamespace(string fullName)
        {
            if (fullName == null)
                return null;

            return namespaceList.Find(delegate(Namespace ns) { return string.Equals(ns.FullName, fullName, StringComparison.Ordinal); });
        }

        /// <summary>
        /// Gets the namespace with the given full name, creating it and its missing parents
        /// (one per dotted part).
        /// </summary>
        internal Namespace GetOrCreateNamespace(string fullName)
        {
            if (fullName == null)
                throw new ArgumentNullException("fullName");

            Namespace ns = FindNamespace(fullName);
            if (ns != null)
                return ns;

            Namespace parent = null;
            string name = fullName;
            int dot = fullName.LastIndexOf('.');
            if (dot > 0)
            {
                parent = GetOrCreateNamespace(fullName.Substring(0, dot));
                name = fullName.Substring(dot + 1);
            }

            ns = new Namespace(this, name, parent);
            namespaceList.Add(ns);
            EventHandler<NamespaceChangedEventArgs> handler = this.NamespaceAdded;
            if (handler != null && EventsOn)
            {
                handler(this, new NamespaceChangedEventArgs(ns));
            }

            return ns;
        }

        /// <summary>
        /// Records that a type lives in a namespace. A type moved from another namespace leaves it.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="fullNamespace">The namespace's full name; null or empty for the default namespace.</param>
        /// <param name="typeName">The type's name in the namespace (kept for the callers; the type carries it).</param>
        internal void SetNodeNamespace(BaseType type, string fullNamespace, string typeName)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            if (string.IsNullOrEmpty(fullNamespace))
                fullNamespace = DefaultNamespace;

            if (string.IsNullOrEmpty(fullNamespace))
                return;

            Namespace ns = GetOrCreateNamespace(fullNamespace);
            Namespace old;
            if (namespacesByType.TryGetValue(type, out old))
            {
                if (ReferenceEquals(old, ns))
                    return;

                old.OnTypeRemoved(type);
            }

            namespacesByType[type] = ns;
            ns.OnTypeAdded(type);
        }

        /// <summary>
        /// Gets the namespace a type was recorded in, or null.
        /// </summary>
        internal Namespace GetNodeNamespace(BaseType type)
        {
            if (type == null)
                return null;

            Namespace ns;
            return namespacesByType.TryGetValue(type, out ns) ? ns : null;
        }

        /// <summary>
        /// Forgets the namespace of a type (the type is leaving the project).
        /// </summary>
        internal void RemoveNodeNamespace(BaseType type, string fullNamespace)
        {
            if (type == null)
                return;

            Namespace ns;
            if (namespacesByType.TryGetValue(type, out ns))
            {
                namespacesByType.Remove(type);
                ns.OnTypeRemoved(type);
            }
        }

        #endregion

        #region Messages and categories

        /// <summary>
        /// Gets the messages of the whole project (every node's messages, by key).
        /// </summary>
        [Browsable(false)]
        public MessageCollection AllMessages
        {
            get
            {
                if (messages == null)
                    messages = new MessageCollection(null, true, true);

                return messages;
            }
        }

        /// <summary>
        /// Gets the top-level categories.
        /// </summary>
        [Browsable(false)]
        public CategoryCollection Categories
        {
            get { return RootCategory == null ? null : RootCategory.SubCategories; }
        }

        /// <summary>
        /// Gets the name a property takes when its declared name is already used in its entity;
        /// the caller makes it unique.
        /// </summary>
        internal static string GetDefaultPropertyName(Project project, string name)
        {
            if (!string.IsNullOrEmpty(name))
                return name;

            return "Property";
        }

        #endregion

        #region Output

        /// <summary>
        /// Gets or sets a value indicating whether files written by the producers start with the
        /// encoding's byte order mark.
        /// </summary>
        [Category("Production"), DefaultValue(true)]
        [ModelLevel(ModelLevel.Advanced)]
        public bool OutputEncodingEmitIdentifier
        {
            get { return XmlUtilities.GetAttribute(Element, "outputEncodingEmitIdentifier", true); }
            set { XmlUtilities.SetAttribute(Element, "outputEncodingEmitIdentifier", value.ToString().ToLowerInvariant()); }
        }

        /// <summary>
        /// Gets or sets the encoding of the files the producers write (model attribute
        /// "outputEncoding", an encoding name); UTF-8 when not set or unknown.
        /// </summary>
        [Browsable(false)]
        public Encoding OutputEncoding
        {
            get
            {
                string name = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "outputEncoding", (string)null), true);
                if (name != null)
                {
                    try
                    {
                        return Encoding.GetEncoding(name);
                    }
                    catch (ArgumentException)
                    {
                        // an unknown name falls back to the default
                    }
                }

                return new UTF8Encoding(OutputEncodingEmitIdentifier);
            }
            set { XmlUtilities.SetAttribute(Element, "outputEncoding", value == null ? null : value.WebName); }
        }

        #endregion

        #region Procedure name formats

        /// <summary>
        /// Gets or sets the format of column names built for properties; {0} is the entity's
        /// persistence name, {1} the property's.
        /// </summary>
        [ModelValue(DynamicDefaultValue = true)]
        [Category("Persistence")]
        [ModelLevel(ModelLevel.GeneratedModel)]
        public string PersistencePropertyNameFormat
        {
            get { return XmlUtilities.GetAttribute(this.Element, "persistencePropertyNameFormat", SytaRa.License.Handler.GetValue<string>(1149, System.Reflection.Assembly.GetExecutingAssembly())); }
            set { XmlUtilities.SetAttribute(this.Element, "persistencePropertyNameFormat", value); }
        }

        /// <summary>
        /// Gets or sets the name format of the procedures that delete an entity; {0} is the
        /// entity's persistence name, {1} the method name.
        /// </summary>
        [DefaultValue("{0}_{1}")]
        [ModelValue(DynamicDefaultValue = true)]
        [Category("Persistence")]
        [ModelLevel(ModelLevel.GeneratedModel)]
        public string PersistenceDeleteProcedureFormat
        {
            get { return XmlUtilities.GetAttribute(this.Element, "persistenceDeleteProcedureFormat", "{0}" + this.PersistenceProcedureIdentifierSeparatorChar + "{1}"); }
            set { XmlUtilities.SetAttribute(this.Element, "persistenceDeleteProcedureFormat", value); }
        }

        /// <summary>
        /// Gets or sets the name format of the procedures of raw methods; {0} is the entity's
        /// persistence name, {1} the method name.
        /// </summary>
        [DefaultValue("{0}_{1}")]
        [ModelValue(DynamicDefaultValue = true)]
        [Category("Persistence")]
        [ModelLevel(ModelLevel.GeneratedModel)]
        public string PersistenceRawProcedureFormat
        {
            get { return XmlUtilities.GetAttribute(this.Element, "persistenceRawProcedureFormat", "{0}" + this.PersistenceProcedureIdentifierSeparatorChar + "{1}"); }
            set { XmlUtilities.SetAttribute(this.Element, "persistenceRawProcedureFormat", value); }
        }

        /// <summary>
        /// Gets or sets the name format of the procedures of count methods; {0} is the entity's
        /// persistence name, {1} the method name.
        /// </summary>
        [DefaultValue("{0}_{1}")]
        [ModelValue(DynamicDefaultValue = true)]
        [Category("Persistence")]
        [ModelLevel(ModelLevel.GeneratedModel)]
        public string PersistenceCountProcedureFormat
        {
            get { return XmlUtilities.GetAttribute(this.Element, "persistenceCountProcedureFormat", "{0}" + this.PersistenceProcedureIdentifierSeparatorChar + "{1}"); }
            set { XmlUtilities.SetAttribute(this.Element, "persistenceCountProcedureFormat", value); }
        }

        /// <summary>
        /// Gets or sets the name format of the procedures that read a binary large object; {0} is
        /// the entity's persistence name, {1} the column name.
        /// </summary>
        [DefaultValue("{0}_LoadBlob{1}")]
        [ModelValue(DynamicDefaultValue = true)]
        [Category("Persistence")]
        [ModelLevel(ModelLevel.GeneratedModel)]
        public string PersistenceLoadBlobProcedureFormat
        {
            get { return XmlUtilities.GetAttribute(this.Element, "persistenceLoadBlobProcedureFormat", "{0}" + this.PersistenceProcedureIdentifierSeparatorChar + "LoadBlob{1}"); }
            set { XmlUtilities.SetAttribute(this.Element, "persistenceLoadBlobProcedureFormat", value); }
        }

        #endregion
    }
}
