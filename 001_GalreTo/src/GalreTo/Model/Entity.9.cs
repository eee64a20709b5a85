using System;
using System.ComponentModel;
using GalreTo.Model.Security;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model
{
    /// <summary>
    /// An entity of the model: inheritance (base entity, root) and the directory role read at load.
    /// </summary>
    public sealed partial class Entity
    {
        /// <summary>
        /// Gets the name under which the entity is registered in its namespace.
        /// </summary>
        [Browsable(false)]
        public string NamespaceTypeName
        {
            get { return Name; }
        }

        /// <summary>
        /// Reads the directory role of the entity (users, roles, user-role links) from its
        /// element and records it; Undefined when the element names none or an unknown one.
        /// </summary>
        internal DirectoryEntityType GetDirectoryEntityType()
        {
            DirectoryEntityType type = DirectoryEntityType.Undefined;
            if (Element != null)
            {
                type = XmlUtilities.GetAttribute(Element, ModelAttributeNames.DirectoryEntityType, DirectoryEntityType.Undefined);
            }

            DirectoryEntityType = type;
            return type;
        }

        /// <summary>
        /// Resolves the stored base type name: an entity of the project makes this entity
        /// project-derived; any other name is a CLR base type (derived, not project-derived).
        /// </summary>
        internal void DetermineIfDerived()
        {
            string name = GetBaseTypeNameAttribute();
            if (name != null && Project != null && name.StartsWith("[ns]", StringComparison.Ordinal))
            {
                // the form SetBaseTypeNameAttribute stores for names under the default namespace
                name = Project.DefaultNamespace + "." + name.Substring(4);
            }

            _baseEntity = null;
            if (string.IsNullOrEmpty(name))
            {
                IsDerived = false;
                IsProjectDerived = false;
                return;
            }

            Entity baseEntity = Project == null ? null : Project.Entities[name];
            if (baseEntity != null && !ReferenceEquals(baseEntity, this))
            {
                _baseEntity = baseEntity;
                IsDerived = true;
                IsProjectDerived = true;
                return;
            }

            IsDerived = true;
            IsProjectDerived = false;
        }

        /// <summary>
        /// Sets <see cref="RootEntity"/>: the first entity up the project inheritance chain that
        /// does not derive from another project entity (the entity itself when it does not).
        /// </summary>
        internal void FindRoot()
        {
            Entity root = this;
            int guard = Project == null ? 0 : Project.Entities.Count;
            while (root.IsProjectDerived && root._baseEntity != null && guard-- > 0)
            {
                root = root._baseEntity;
            }

            RootEntity = root;
        }
    }
}
