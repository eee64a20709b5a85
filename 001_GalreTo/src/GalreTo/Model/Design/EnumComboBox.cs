/*
 * Builds a drop-down list of a non-flags enumeration's members, skipping any marked
 * Browsable(false) and showing each member's DescriptionAttribute text or else its name. The
 * constructor checks the type and fills Items with private EnumValueItem records. SelectedValue
 * reads and writes the selection through those records, matching strings by name and then by
 * display text, and matching other values by equality. EnumComboBox<T> fixes the enum type at
 * compile time.
 */
using System;
using System.Windows.Forms;
using GalreTo.Runtime.Utilities;
using System.Reflection;
using System.ComponentModel;

namespace GalreTo.Model.Design
{
    /// <summary>
    /// Represents a windows forms combo box for an enumeration value.
    /// </summary>
    public class EnumComboBox : ComboBox
    {
        private Type _enumType;

        /// <summary>
        /// Initializes a new instance of the <see cref="EnumComboBox"/> class.
        /// </summary>
        /// <param name="enumType">The enum type.</param>
        public EnumComboBox(Type enumType)
        {
            Type type = enumType;
            if (type == null)
            {
                throw new System.ArgumentNullException("enumType");
            }

            if (!type.IsEnum)
            {
                throw new ArgumentException(null, "enumType");
            }

            if (ConvertUtilities.IsFlagsEnum(enumType))
            {
                throw new ArgumentException(null, "enumType");
            }

            // DropDownList stops the user from typing free text, so the selection is one of the
            // items or none. DisplayMember makes the list show each item's Text property.
            DropDownStyle = ComboBoxStyle.DropDownList;
            DisplayMember = "Text";
            EnumType = enumType;

            // Enum.GetValues and Enum.GetNames list members in the same order, so index i pairs
            // each name with its value. Members that share a value each get their own item.
            Array values = Enum.GetValues(enumType);
            string[] names = Enum.GetNames(enumType);
            for (int i = 0; i < names.Length; i++)
            {
                string name = names[i];

                FieldInfo field = enumType.GetField(name);
                BrowsableAttribute browsableAttribute = field.GetAttribute<BrowsableAttribute>();
                // A member without a BrowsableAttribute is listed. One marked Browsable(false) is
                // skipped, so it can never be selected, not even through SelectedValue.
                if (browsableAttribute == null || browsableAttribute.Browsable)
                {
                    string text;
                    DescriptionAttribute descriptionAttribute = field.GetAttribute<DescriptionAttribute>();
                    if (descriptionAttribute != null)
                    {
                        text = descriptionAttribute.Description;
                    }
                    else
                    {
                        text = name;
                    }
                    EnumValueItem item = new EnumValueItem(values.GetValue(i), name, text);
                    Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected value.
        /// </summary>
        /// <value>The selected value.</value>
        public object SelectedValue
        {
            get
            {
                if (this.SelectedItem == null)
                {
                    // With nothing selected the result is the enum's zero value, even when no
                    // member is defined as zero: for enum { A = 1, B = 2 } this returns (E)0, not
                    // A.
                    return Enum.ToObject(this.EnumType, 0);
                }
                return ((EnumValueItem)this.SelectedItem).Value;
            }
            set
            {
                // Strings are matched ignoring case, first against member names and only then
                // against display texts, so a description equal to another member's name loses to
                // that name. A string that matches nothing leaves the selection unchanged.
                if (value is string s)
                {
                    foreach (var item in Items)
                    {
                        var e = (EnumValueItem)item;
                        if (string.Equals(e.Name, s, StringComparison.OrdinalIgnoreCase))
                        {
                            SelectedItem = item;
                            return;
                        }
                    }

                    foreach (var item in Items)
                    {
                        var e = (EnumValueItem)item;
                        if (string.Equals(e.Text, s, StringComparison.OrdinalIgnoreCase))
                        {
                            SelectedItem = item;
                            return;
                        }
                    }
                    return;
                }
                // Other values match through Enum.Equals, which requires the same enum type.
                // Passing the underlying integer or null therefore selects nothing and keeps the
                // current selection.
                foreach (var item in Items)
                {
                    var e = (EnumValueItem)item;
                    if (e.Value.Equals(value))
                    {
                        SelectedItem = item;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the enum type.
        /// </summary>
        /// <value>The enum type.</value>
        public Type EnumType
        {
            get { return _enumType; }
            private set { _enumType = value; }
        }

        /// <summary>
        /// Immutable record of an enum value with its member name and display text. Only Text is
        /// shown, through DisplayMember.
        /// </summary>
        private class EnumValueItem
        {
            public EnumValueItem(object value, string name, string text)
            {
                this.Value = value;
                this.Name = name;
                this.Text = text;
            }

            public object Value
            {
                get;
                private set;
            }

            public string Name
            {
                get;
                private set;
            }

            public string Text
            {
                get;
                private set;
            }
        }
    }

    /// <summary>
    /// T is expected to be an enum type; any other type makes the base constructor throw
    /// ArgumentException.
    /// </summary>
    public class EnumComboBox<T> : EnumComboBox
    {
        public EnumComboBox()
            : base(typeof(T))
        {
        }

        public new T SelectedValue
        {
            get
            {
                // The base getter returns either the zero value of EnumType or an item's value
                // taken from that type, so the cast to T succeeds.
                return (T)base.SelectedValue;
            }
            set
            {
                // Boxing T keeps its enum type, so the base setter's equality match can find the
                // item.
                base.SelectedValue = value;
            }
        }
    }
}
