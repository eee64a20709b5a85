namespace GalreTo.Model.Production
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Provides a collection of meta data file properties for a file.
    /// </summary>
    /// <remarks>
    /// A <see cref="MetaDataFilePropertyCollection"/> instance provides all the properties associated to a file.
    /// </remarks>
    public sealed class MetaDataFilePropertyCollection : IEnumerable<MetaDataFileProperty>
    {
        private List<MetaDataFileProperty> _list;
        /// <summary>
        /// The list keeps insertion order for enumeration and Save, while the dictionary gives
        /// case-insensitive lookup by name; both must always hold the same properties.
        /// </summary>
        private Dictionary<string, MetaDataFileProperty> _properties;
        private string _fullPath;
        private MetaDataFile _metaDataFile;

        internal MetaDataFilePropertyCollection(MetaDataFile metaDataFile, string fileFullPath)
        {
            this.MetaDataFile = metaDataFile;
            this.FullPath = fileFullPath;
            this._list = new List<MetaDataFileProperty>();
            this._properties = new Dictionary<string, MetaDataFileProperty>(StringComparer.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Gets the number of properties.
        /// </summary>
        /// <value>The number of properties.</value>
        public int Count
        {
            get
            {
                return this._list.Count;
            }
        }

        /// <summary>
        /// Gets the full path of the file.
        /// </summary>
        /// <value>
        /// The full path of the file.
        /// </value>
        public string FullPath
        {
            get
            {
                return _fullPath;
            }
            private set
            {
                _fullPath = value;
            }
        }

        /// <summary>
        /// Gets the meta data file.
        /// </summary>
        /// <value>The meta data file.</value>
        public MetaDataFile MetaDataFile
        {
            get
            {
                return _metaDataFile;
            }
            private set
            {
                _metaDataFile = value;
            }
        }

        /// <summary>
        /// Adds a property.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        /// <param name="value">The value of the property.</param>
        public MetaDataFileProperty Add(string name, object value)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            MetaDataFileProperty property = new MetaDataFileProperty(name, value);
            return Add(property);
        }

        /// <summary>
        /// Adds a property.
        /// </summary>
        /// <param name="property">The property to add.</param>
        public MetaDataFileProperty Add(MetaDataFileProperty property)
        {
            if (property == null)
            {
                throw new ArgumentNullException("property");
            }
            // Adding under an existing name, in any casing, updates the stored property's value
            // and keeps its original name and position instead of adding a duplicate.
            MetaDataFileProperty current = this[property.Name];
            if (current == null)
            {
                this._properties.Add(property.Name, property);
                _list.Add(property);
                return property;
            }

            current.Value = property.Value;
            return current;
        }

        /// <summary>
        /// Removes the specified property.
        /// </summary>
        /// <param name="property">The property to remove.</param>
        public void Remove(MetaDataFileProperty property)
        {
            if (property == null)
            {
                throw new ArgumentNullException("property");
            }
            // The dictionary uses current-culture ignore-case while this loop uses ordinal
            // ignore-case; every list entry matching the name is removed.
            this._properties.Remove(property.Name);
            // Matches are collected first because a List cannot be modified while it is being
            // enumerated.
            List<MetaDataFileProperty> toDelete = new List<MetaDataFileProperty>();
            foreach (MetaDataFileProperty p in _list)
            {
                if (string.Compare(p.Name, property.Name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    toDelete.Add(p);
                }
            }
            foreach (MetaDataFileProperty p in toDelete)
            {
                _list.Remove(p);
            }
        }

        /// <summary>
        /// Gets the property with the given name.
        /// </summary>
        /// <param name="name">The name of the property to get.</param>
        /// <returns>The property if it exists; else null.</returns>
        public MetaDataFileProperty this[string name]
        {
            get
            {
                if (name == null)
                {
                    throw new ArgumentNullException("name");
                }

                MetaDataFileProperty property;
                if (this._properties.TryGetValue(name, out property))
                {
                    return property;
                }
                // A missing name yields null rather than an exception, which Add and GetValue rely
                // on.
                return null;
            }
        }

        /// <summary>
        /// Gets the <see cref="MetaDataFileProperty"/> at the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        public MetaDataFileProperty this[int index]
        {
            get
            {
                // Index order is insertion order; an out-of-range index throws
                // ArgumentOutOfRangeException from the list.
                return this._list[index];
            }
        }

        /// <summary>
        /// Gets the value of a property or the default value if it does not exists.
        /// </summary>
        /// <typeparam name="T">The type of the value.</typeparam>
        /// <param name="name">The name of the property.</param>
        /// <param name="defaultValue">The default value.</param>
        public T GetValue<T>(string name, T defaultValue)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            MetaDataFileProperty value = this[name];
            if (value == null)
            {
                return defaultValue;
            }

            // The stored value is converted to T, with defaultValue supplying the fallback for the
            // conversion.
            return GalreTo.Runtime.Utilities.ConvertUtilities.ChangeType<T>(value.Value, defaultValue);
        }

        #region -- IEnumerable Members --

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator"/> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<MetaDataFileProperty> GetEnumerator()
        {
            return this._list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion
    }
}
