namespace GalreTo.Model.Production
{
    using System;

    /// <summary>
    /// Provides a meta data file property.
    /// </summary>
    public sealed class MetaDataFileProperty
    {
        private string _name;
        private object _value;

        /// <summary>
        /// Initializes a new instance of the <see cref="MetaDataFileProperty"/> class.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        public MetaDataFileProperty(string name, object value)
        {
            // Name is not checked for null here; the collection's Add rejects a null name before
            // building a property.
            this.Name = name;
            this.Value = value;
        }

        /// <summary>
        /// Gets the name of the property.
        /// </summary>
        /// <value>The name of the property.</value>
        public string Name
        {
            get
            {
                return _name;
            }
            private set
            {
                _name = value;
            }
        }

        /// <summary>
        /// Gets or sets the value of the property.
        /// </summary>
        public object Value
        {
            get
            {
                return this._value;
            }
            set
            {
                // Value stays settable so that adding a property under an existing name can
                // overwrite the stored value in place.
                _value = value;
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // A null value yields "name=" because string concatenation treats null as empty.
            return this.Name + "=" + this.Value;
        }
    }
}
