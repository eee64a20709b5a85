using System;
using System.ComponentModel;
using GalreTo.Runtime;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;
using System.Drawing.Design;

namespace GalreTo.Runtime.Database.Management
{
    /// <summary>
    /// Base class for schema objects; objects sort by SortOrder and are displayed by their
    /// bracketed full name.
    /// </summary>
    [TypeConverter(typeof(NameTypeConverter))]
    public abstract class DataObject : IKeyable, IComparable, IComparable<DataObject>, IFormattable, IDisplayable
    {
        private readonly DataObject _parent;

        protected DataObject(DataObject parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// Calls are removed from non-DEBUG builds, so arguments are not evaluated in those builds.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        internal static void DebugTrace(object value)
        {
        }

        public virtual DataObject Parent
        {
            get
            {
                return _parent;
            }
        }

        [ReadOnly(true)]
        public virtual int SortOrder
        {
            get;
            set;
        }

        [ReadOnly(true)]
        public virtual string Name
        {
            get;
            set;
        }

        public virtual string FullName
        {
            get
            {
                // Brackets are added around the name without escaping, so a name containing ']'
                // gives an invalid identifier.
                return "[" + this.Name + "]";
            }
        }

        public virtual void Delete()
        {
        }

        protected abstract string GetKey();

        string IKeyable.Key
        {
            get { return GetKey(); }
        }

        private NamedCollection<DataProperty> _properties;

        protected virtual DataProperty NewDataProperty(string name, object value)
        {
            return new DataProperty(this, name, value);
        }

        protected virtual NamedCollection<DataProperty> GetProperties()
        {
            NamedCollection<DataProperty> dataProperties = new NamedCollection<DataProperty>(this);
            return dataProperties;
        }

        [Editor(typeof(ReadOnlyCollectionEditor), typeof(UITypeEditor))]
        public virtual NamedCollection<DataProperty> Properties
        {
            // Built lazily on first access and then cached for the object's lifetime.
            get { return _properties ?? (_properties = GetProperties()); }
        }

        /// <summary>
        /// Formats the value of the current instance using the specified format.
        /// </summary>
        /// <param name="format">The format to use.-or- A null reference (Nothing in Visual Basic) to use the default format defined for the type of the <see cref="T:System.IFormattable"></see> implementation.</param>
        /// <param name="formatProvider">The provider to use to format the value.-or- A null reference (Nothing in Visual Basic) to obtain the numeric format information from the current locale setting of the operating system.</param>
        /// <returns>
        /// The value of the current instance in the specified format.
        /// </returns>
        /// <exception cref="T:System.FormatException">The <paramref name="format"></paramref> is invalid.</exception>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            // A null or empty format falls back to object.ToString, which is the type name unless
            // a subclass overrides it.
            if (string.IsNullOrEmpty(format))
            {
                return base.ToString();
            }
            return ConvertUtilities.Format(this, format, formatProvider);
        }

        int IComparable.CompareTo(object obj)
        {
            // A non-DataObject argument becomes null and so throws ArgumentNullException instead
            // of a type-mismatch error.
            return this.CompareTo(obj as DataObject);
        }

        #region IComparable<DataObject> Members

        public virtual int CompareTo(DataObject other)
        {
            if (other == null)
                throw new ArgumentNullException("other");

            // Only SortOrder is compared, so objects with equal order compare as equal even when
            // their names differ.
            return this.SortOrder.CompareTo(other.SortOrder);
        }

        #endregion

        #region IDisplayable Members

        string IDisplayable.DisplayName
        {
            get { return this.FullName; }
        }

        #endregion
    }

}
