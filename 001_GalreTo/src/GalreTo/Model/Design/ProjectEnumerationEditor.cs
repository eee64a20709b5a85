using System;
using System.Drawing.Design;
using System.ComponentModel;
using GalreTo.Model.Common;
using GalreTo.Runtime.Utilities;
using System.ComponentModel.Design;
using System.Collections.Generic;
using GalreTo.Model.Common.Design;
using GalreTo.Runtime;
using GalreTo.Runtime.Design;
using GalreTo.Model.Common.Naming;
using System.Reflection;
using SytaRa.License;

namespace GalreTo.Model.Design
{
    /// <summary>
    /// Provides an editor for a <see cref="ProjectEnumeration"/> usable with a <see cref="PropertyGrid"/>.
    /// </summary>
    public class ProjectEnumerationEditor : EnumEditor
    {
        /// <summary>
        /// Drop-down entry pairing a model enumeration value's name with its value widened to
        /// ulong.
        /// </summary>
        private class EnumerationItem : IComparable<EnumerationItem>, IComparable
        {
            private string _name;
            private ulong _value;

            public EnumerationItem(string name, ulong value)
            {
                Name = name;
                Value = value;
            }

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

            public ulong Value
            {
                get
                {
                    return _value;
                }
                private set
                {
                    _value = value;
                }
            }

            int IComparable.CompareTo(object obj)
            {
                return CompareTo(obj as EnumerationItem);
            }

            public int CompareTo(EnumerationItem other)
            {
                if (other == null)
                    throw new ArgumentNullException("other");

                return Name.CompareTo(other.Name);
            }
        }

        private List<EnumerationItem> _items;
        private Enumeration _enumeration;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectEnumerationEditor"/> class.
        /// </summary>
        public ProjectEnumerationEditor()
        {
        }

        /// <summary>
        /// Gets a value indicating whether the list of values in the drop-down user interface (UI) is sorted.
        /// </summary>
        protected override bool IsListBoxSorted
        {
            // Items keep the model's declaration order rather than alphabetical order.
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the type to use as a value.
        /// </summary>
        protected override Type UnderlyingType
        {
            get
            {
                return typeof(int);
            }
        }

        /// <summary>
        /// Gets the values of the enumeration.
        /// </summary>
        protected override Array Values
        {
            get
            {
                // Until LoadItems has run, the base editor's values and names are used.
                if (_items == null)
                    return base.Values;

                object[] values = new object[_items.Count];

                for (int i = 0; i < _items.Count; i++)
                {
                    values[i] = _items[i].Value;
                }

                return values;
            }
        }

        /// <summary>
        /// Gets the names of the enumeration.
        /// </summary>
        protected override string[] Names
        {
            get
            {
                if (_items == null)
                    return base.Names;

                string[] names = new string[_items.Count];

                for (int i = 0; i < _items.Count; ++i)
                {
                    names[i] = _items[i].Name;
                }

                return names;
            }
        }

        /// <summary>
        /// Gets or sets the initial value.
        /// </summary>
        protected override object InitialValue
        {
            get
            {
                return base.InitialValue;
            }
            set
            {
                // A null initial value is treated as zero before loading items.
                if (value == null) 
                    value = 0;

                base.InitialValue = value;
                // Items are reloaded each time an edit starts so they follow the property
                // currently being edited.
                LoadItems();
            }
        }

        /// <summary>
        /// Gets whether the enumeration is flags.
        /// </summary>
        protected override bool IsFlags
        {
            get
            {
                if (_enumeration == null)
                    return false;

                return _enumeration.IsFlags;
            }
        }

        /// <summary>
        /// Converts the value to an object.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The object.</returns>
        [CLSCompliant(false)]
        protected override object ToObject(ulong value)
        {
            // Values stay as ulong, matching the values built in LoadItems, rather than being
            // converted to the underlying type.
            return value;
        }

        /// <summary>
        /// Parses a value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="ignoreCase">Whether to ignore the case.</param>
        /// <returns>The value resolved.</returns>
        protected override object Parse(string value, bool ignoreCase)
        {
            // Names compare ordinally ignoring case whatever ignoreCase says; an unknown name, or
            // any name before the items are loaded, is returned unchanged as a string.
            if (_items == null)
                return value;

            foreach (EnumerationItem tag in _items)
            {
                if (String.Compare(tag.Name, value, StringComparison.OrdinalIgnoreCase) == 0)
                    return tag.Value;
            }

            return value;
        }

        private void LoadItems()
        {
            // Without a context or property descriptor the previous items and enumeration are
            // kept.
            if (Context == null || Context.PropertyDescriptor == null)
                return;

            Property property = GalreTo.Model.Common.PropertyAttribute.FindProperty(Context);
            if (property == null)
                return;

            if (property.ProjectEnumeration == null)
                return;

            _enumeration = property.ProjectEnumeration;

            _items = new List<EnumerationItem>();

            foreach (EnumerationValue value in property.ProjectEnumeration.Values)
            {
                // Each value is widened to ulong so flag values of any underlying size compare the
                // same way.
                ulong uValue = ConvertUtilities.EnumToUInt64(value.TypedValue);
                _items.Add(new EnumerationItem(value.Name, uValue));
            }
        }
    }
}
