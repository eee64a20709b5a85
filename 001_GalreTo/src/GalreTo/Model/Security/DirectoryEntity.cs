using System;
using System.ComponentModel;

namespace GalreTo.Model.Security
{
    /// <summary>
    /// An entity that stands for a directory concept (user, role, user-role link) of the
    /// generated membership and role providers.
    /// </summary>
    public abstract class DirectoryEntity
    {
        private readonly Entity _entity;

        internal DirectoryEntity(Entity entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            _entity = entity;
        }

        /// <summary>
        /// Gets the entity.
        /// </summary>
        [Browsable(false)]
        public Entity Entity
        {
            get { return _entity; }
        }

        /// <summary>
        /// Gets the entity name.
        /// </summary>
        public string Name
        {
            get { return _entity.Name; }
        }

        /// <summary>
        /// Gets the CLR full type name of the entity.
        /// </summary>
        public string ClrFullTypeName
        {
            get { return _entity.ClrFullTypeName; }
        }

        /// <summary>
        /// Gets the CLR full type name of the entity's collection (set), or null when it has none.
        /// </summary>
        public string SetClrFullTypeName
        {
            get { return _entity.Set != null ? _entity.Set.ClrFullTypeName : null; }
        }
    }
}
