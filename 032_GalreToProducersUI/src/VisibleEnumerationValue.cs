namespace GalreTo.Producers.UI
{
    using System;
    using System.Globalization;
    using GalreTo.Model.Common.Naming;
    using GalreTo.Model;
    using GalreTo.Runtime.Utilities;

    /// <summary>
    /// Represents a visible value of an enumeration: a value of a CLR enumeration type or of a
    /// project enumeration.
    /// </summary>
    public class VisibleEnumerationValue : IComparable, IComparable<VisibleEnumerationValue>, INamedObject, IDisplayNamedObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VisibleEnumerationValue"/> class for a value
        /// of a CLR enumeration type.
        /// </summary>
        /// <param name="enumType">The enumeration type.</param>
        /// <param name="name">The value name.</param>
        /// <param name="value">The value.</param>
        /// <param name="index">The position of the value in the type's declaration.</param>
        public VisibleEnumerationValue(Type enumType, string name, object value, int index) {
            if (enumType == null) {
                throw new ArgumentNullException("enumType");
            }
            if (name == null) {
                throw new ArgumentNullException("name");
            }
            this.EnumType = enumType;
            this.Name = name;
            this.Value = value;
            this.Index = index;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VisibleEnumerationValue"/> class for a value
        /// of a project enumeration.
        /// </summary>
        /// <param name="enumerationValue">The enumeration value.</param>
        public VisibleEnumerationValue(EnumerationValue enumerationValue) {
            if (enumerationValue == null) {
                throw new ArgumentNullException("enumerationValue");
            }
            this.EnumerationValue = enumerationValue;
            this.Name = enumerationValue.Name;
            this.Value = enumerationValue.TypedValue;
            this.Index = -1;
        }

        #region Properties

        /// <summary>
        /// Gets the CLR enumeration type, or null for a project enumeration value.
        /// </summary>
        public Type EnumType {
            get;
            private set;
        }

        /// <summary>
        /// Gets the project enumeration value, or null for a CLR enumeration value.
        /// </summary>
        public EnumerationValue EnumerationValue {
            get;
            private set;
        }

        /// <summary>
        /// Gets the name of the value.
        /// </summary>
        public virtual string Name {
            get;
            private set;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        public virtual object Value {
            get;
            private set;
        }

        /// <summary>
        /// Gets the position of a CLR value in its type's declaration; -1 for a project value.
        /// </summary>
        public int Index {
            get;
            private set;
        }

        /// <summary>
        /// Gets the display name of the value: the project value's display name, else the
        /// decamelized name.
        /// </summary>
        public virtual string DisplayName {
            get {
                if (this.EnumerationValue != null) {
                    return this.EnumerationValue.DisplayName;
                }
                return this.Name.Decamelize();
            }
        }

        #endregion

        #region IComparable Members

        /// <summary>
        /// Any object that is not a VisibleEnumerationValue arrives as null and throws in the
        /// generic CompareTo.
        /// </summary>
        int IComparable.CompareTo(object obj) {
            return this.CompareTo(obj as VisibleEnumerationValue);
        }

        #endregion

        /// <summary>
        /// Compares to another visible value. CLR values keep their declaration order; project
        /// values sort by value, then by name.
        /// </summary>
        /// <param name="other">A <see cref="VisibleEnumerationValue"/> object.</param>
        /// <returns>An integer.</returns>
        public virtual int CompareTo(VisibleEnumerationValue other) {
            if (other == null) {
                throw new ArgumentNullException("other");
            }

            if (this.Index >= 0 && other.Index >= 0) {
                return this.Index.CompareTo(other.Index);
            }

            if (this.EnumerationValue != null && other.EnumerationValue != null) {
                int result = this.EnumerationValue.Value.CompareTo(other.EnumerationValue.Value);
                if (result != 0) {
                    return result;
                }
            }
            return string.Compare(this.Name, other.Name, StringComparison.Ordinal);
        }
    }
}
