using System;
using System.Xml;
using GalreTo.Model.Common;

namespace GalreTo.Model.Security
{
    /// <summary>
    /// Represents a directory role: the entity whose instances are the roles of the generated
    /// role provider. The role name is the entity's collection key, which must be a string.
    /// </summary>
    public class DirectoryRole : DirectoryEntity
    {
        internal DirectoryRole(Entity entity)
            : base(entity)
        {
        }

        /// <summary>
        /// Gets the property holding the role name; set by <see cref="Check"/>.
        /// </summary>
        public Property RoleNameProperty { get; private set; }

        /// <summary>
        /// Gets the role name property of an entity: its declared collection key, when that is a
        /// string.
        /// </summary>
        public static Property GetRoleNameProperty(Entity entity, bool throwIfNotFound)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            Property roleName = entity.GetDeclaredCollectionKey();
            if (roleName == null || roleName.ClrFullTypeName != typeof(string).FullName)
            {
                if (throwIfNotFound)
                {
                    Project.Throw(entity.Project, new CodeFluentException(entity, Strings.GetString("DirectoryRole_NoRoleNameProperty", entity.Name)));
                }
                return null;
            }
            return roleName;
        }

        /// <summary>
        /// Resolves the role name property, reporting a role entity without one.
        /// </summary>
        internal void Check()
        {
            RoleNameProperty = GetRoleNameProperty(Entity, true);
        }

        /// <summary>
        /// A role is loaded by its name through the load method the entity's collection key
        /// already gives, so no method is added.
        /// </summary>
        internal void AddMethods()
        {
        }

        /// <summary>
        /// A role has no settings of its own to write.
        /// </summary>
        internal void WriteAttributes(XmlWriter writer, ProjectSaveOptions options)
        {
        }
    }
}
