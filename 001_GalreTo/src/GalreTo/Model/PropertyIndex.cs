using System;
using System.Globalization;
using GalreTo.Model.Common.Naming;

namespace GalreTo.Model
{
    /// <summary>
    /// An index a property declares it belongs to (attribute indexNames: name and position), the
    /// counterpart of <see cref="GalreTo.Model.Persistence.UniqueConstraint"/> for indexes.
    /// Properties naming the same index form one index of the table.
    /// </summary>
    public sealed class PropertyIndex : INamedObject, IFormattable
    {
        /// <summary>
        /// Initializes an index declaration.
        /// </summary>
        public PropertyIndex(int position, string name)
        {
            Position = position;
            Name = name;
            PersistenceName = name;
        }

        /// <summary>
        /// Gets the name of the index.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the position of the property among the columns of the index.
        /// </summary>
        public int Position { get; private set; }

        /// <summary>
        /// Gets the database name of the index.
        /// </summary>
        public string PersistenceName { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether the property is indexed on its own (attribute isIndex).
        /// </summary>
        public bool IsTrue { get; internal set; }

        /// <summary>
        /// Gets the name of the index a property marked isIndex gets on its own: the entity's
        /// persistence name, the project's table identifier separator and the property's
        /// persistence name.
        /// </summary>
        public static string GetNameFromProperty(Property property)
        {
            if (property == null)
                throw new ArgumentNullException("property");

            string entityName = property.Entity == null ? null : property.Entity.PersistenceName;
            if (string.IsNullOrEmpty(entityName))
                return property.PersistenceName;

            char separator = property.Project == null ? '_' : property.Project.PersistenceTableIdentifierSeparatorChar;
            return entityName + separator + property.PersistenceName;
        }

        public override string ToString()
        {
            return ToString(null, null);
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            return Position == 0 ? Name : Name + ":" + Position.ToString(CultureInfo.InvariantCulture);
        }
    }
}
