using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Design
{
    /// <summary>
    /// Edits an enumeration value in a drop-down list; flags enumerations get a checked list.
    /// </summary>
    public class EnumEditor : UITypeEditor
    {
        private object _initialValue;
        private object _finalValue;

        /// <summary>Gets the context of the current edit.</summary>
        protected ITypeDescriptorContext Context { get; private set; }

        /// <summary>Gets or sets the value being edited.</summary>
        protected virtual object InitialValue
        {
            get { return _initialValue; }
            set { _initialValue = value; }
        }

        /// <summary>Gets or sets the value chosen by the user.</summary>
        protected virtual object FinalValue
        {
            get { return _finalValue; }
            set { _finalValue = value; }
        }

        /// <summary>Gets the enumeration type.</summary>
        protected virtual Type EnumType
        {
            get
            {
                if (Context != null && Context.PropertyDescriptor != null)
                {
                    Type type = Context.PropertyDescriptor.PropertyType;
                    return ConvertUtilities.GetNullableArgument(type) ?? type;
                }
                return InitialValue != null ? InitialValue.GetType() : null;
            }
        }

        /// <summary>Gets the underlying type of the enumeration.</summary>
        protected virtual Type UnderlyingType
        {
            get { return EnumType != null && EnumType.IsEnum ? Enum.GetUnderlyingType(EnumType) : typeof(int); }
        }

        /// <summary>Gets a value indicating whether the enumeration is a set of flags.</summary>
        protected virtual bool IsFlags
        {
            get { return ConvertUtilities.IsFlagsEnum(EnumType); }
        }

        /// <summary>Gets the names of the values.</summary>
        protected virtual string[] Names
        {
            get { return Enum.GetNames(EnumType); }
        }

        /// <summary>Gets the values, in the order of <see cref="Names"/>.</summary>
        protected virtual Array Values
        {
            get { return Enum.GetValues(EnumType); }
        }

        /// <summary>Gets the display names of values, from their <see cref="DescriptionAttribute"/>.</summary>
        protected virtual IDictionary<string, string> DisplayNames
        {
            get
            {
                Dictionary<string, string> names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (FieldInfo fi in EnumType.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    DescriptionAttribute att = (DescriptionAttribute)Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute));
                    if (att != null && !string.IsNullOrEmpty(att.Description))
                    {
                        names[fi.Name] = att.Description;
                    }
                }
                return names;
            }
        }

        /// <summary>Gets a value indicating whether the list shows the values sorted by display name.</summary>
        protected virtual bool IsListBoxSorted
        {
            get { return false; }
        }

        /// <summary>Gets the options used to make display names from value names.</summary>
        protected virtual ConvertUtilities.DecamelizeOptions DecamelizeOptions
        {
            get { return ConvertUtilities.DecamelizeOptions.Default; }
        }

        /// <summary>Converts a numeric value to the enumeration.</summary>
        protected virtual object ToObject(ulong value)
        {
            return Enum.ToObject(EnumType, value);
        }

        /// <summary>Parses a name into a value.</summary>
        protected virtual object Parse(string value, bool ignoreCase)
        {
            return Enum.Parse(EnumType, value, ignoreCase);
        }

        /// <summary>Gets the name of a value.</summary>
        protected virtual string GetName(object value)
        {
            return Enum.GetName(EnumType, value);
        }

        /// <summary>Gets the display text of a name.</summary>
        protected virtual string GetDisplayName(string name)
        {
            string text;
            if (DisplayNames != null && DisplayNames.TryGetValue(name, out text))
                return text;

            return ConvertUtilities.Decamelize(name, DecamelizeOptions);
        }

        /// <inheritdoc/>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        /// <inheritdoc/>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IWindowsFormsEditorService service = provider != null ? (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService)) : null;
            if (service == null)
                return value;

            Context = context;
            InitialValue = value;
            FinalValue = value;

            string[] names = Names;
            Array values = Values;
            ulong current = InitialValue != null ? ConvertUtilities.EnumToUInt64(InitialValue) : 0;
            if (IsFlags)
            {
                CheckedListBox list = new CheckedListBox { BorderStyle = BorderStyle.None, CheckOnClick = true };
                for (int i = 0; i < names.Length; i++)
                {
                    ulong v = ConvertUtilities.EnumToUInt64(values.GetValue(i));
                    list.Items.Add(GetDisplayName(names[i]), v != 0 && (current & v) == v);
                }
                service.DropDownControl(list);
                ulong result = 0;
                foreach (int index in list.CheckedIndices)
                {
                    result |= ConvertUtilities.EnumToUInt64(values.GetValue(index));
                }
                FinalValue = ToObject(result);
            }
            else
            {
                ListBox list = new ListBox { BorderStyle = BorderStyle.None };
                List<int> order = new List<int>();
                for (int i = 0; i < names.Length; i++)
                {
                    order.Add(i);
                }
                if (IsListBoxSorted)
                {
                    order.Sort((a, b) => string.Compare(GetDisplayName(names[a]), GetDisplayName(names[b]), StringComparison.CurrentCultureIgnoreCase));
                }
                foreach (int i in order)
                {
                    list.Items.Add(GetDisplayName(names[i]));
                    if (InitialValue != null && ConvertUtilities.EnumToUInt64(values.GetValue(i)) == current)
                    {
                        list.SelectedIndex = list.Items.Count - 1;
                    }
                }
                list.Click += delegate { service.CloseDropDown(); };
                service.DropDownControl(list);
                if (list.SelectedIndex >= 0)
                {
                    FinalValue = ToObject(ConvertUtilities.EnumToUInt64(values.GetValue(order[list.SelectedIndex])));
                }
            }
            return FinalValue;
        }
    }
}
