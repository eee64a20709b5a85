using System;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using System.Reflection;
using SytaRa.License;
using System.Collections.Generic;
using GalreTo.Model;
namespace GalreTo.Model.Design
{
    /// <summary>
    /// Allow the PropertyGrid to display a combobox with specific predefined values.
    /// </summary>
    public class LookupValuesAttribute  : System.Attribute
    {
        private Type valuesType;
        private object[] values;
        private string[] names;
        private bool isFlags;
        /// <summary>
        /// Attribute for lookup table.
        /// </summary>
        /// <param name="values">list of values, separated by assembly engine separator. Each values are name separated from values by assembly engine value separator.</param>
        public LookupValuesAttribute(string values)
            : this(values, false)
        {
        }
        /// <summary>
        /// Attribute for lookup table.
        /// </summary>
        /// <param name="values">list of values, separated by assembly engine separator. Each values are name separated from values by assembly engine value separator.</param>
        /// <param name="isFlags">true if has flag.</param>
        public LookupValuesAttribute(string values, bool isFlags)
            : this(null, isFlags, values)
        {
        }
        /// <summary>
        /// Attribute for lookup table.
        /// </summary>
        /// <param name="type">value's type.</param>
        /// <param name="text">list of values, separated by assembly engine separator. Each values are name separated from values by assembly engine value separator.</param>
        public LookupValuesAttribute(Type type, string text)
            : this(type, false, text)
        {
        }
        /// <summary>
        /// Attribute for lookup table.
        /// </summary>
        /// <param name="type">value's type.</param>
        /// <param name="isFlags">true if has flag.</param>
        /// <param name="text">list of values, separated by assembly engine separator. Each values are name separated from values by assembly engine value separator.</param>
        public LookupValuesAttribute(Type type, bool isFlags, string text)
            : this(type, isFlags, (object[])null)
        {
            // The chained constructor has already run with a null array, so ValuesType is set
            // (string when type is null) and Values is empty; this body then replaces it. The
            // entry and name/value separator characters are read at run time from the executing
            // assembly rather than written here.
            NameValueCollectionCollection values = new NameValueCollectionCollection(text, (char)Handler.GetValue<int>(2903, Assembly.GetExecutingAssembly()), (char)Handler.GetValue<int>(1330, Assembly.GetExecutingAssembly()), (char)Handler.GetValue<int>(345, Assembly.GetExecutingAssembly()), true, false);
            List<object> valuesList = new List<object>();
            List<string> namesList = new List<string>();
            foreach (NameValueCollection nameValue in values)
            {
                // Names and Values are filled in the same loop, so index i of one matches index i
                // of the other.
                namesList.Add(nameValue.Name);
                // An entry with no value uses its name as the value, which keeps both arrays the
                // same length. These parsed values are stored as read, without the conversion to
                // ValuesType done by the array constructor.
                valuesList.Add(nameValue.FirstValue ?? nameValue.Name);
            }
            // Names is only assigned here; the array constructors leave it null.
            Names = namesList.ToArray();
            Values = valuesList.ToArray();
        }
        /// <summary>
        /// Attribute for lookup table.
        /// </summary>
        /// <param name="type">value's type.</param>
        /// <param name="values">list of values.</param>
        public LookupValuesAttribute(Type type, params object[] values)
            : this(type, false, values)
        {
        }
        /// <summary>
        /// Attribute for lookup table.
        /// </summary>
        /// <param name="type">value's type.</param>
        /// <param name="values">list of values.</param>
        /// <param name="isFlags">true if has flag.</param>
        public LookupValuesAttribute(Type type, bool isFlags, params object[] values)
        {
            // A null type falls back to string.
            if (type == null)
                type = typeof(string);
            IsFlags = isFlags;
            ValuesType = type;
            List<object> valuesList = new List<object>();
            // A null array, as passed by the text constructor, gives an empty Values array, never
            // null.
            if (values != null)
            {
                foreach (object value in values)
                    valuesList.Add(ConvertUtilities.ChangeType(value, type));
            }
            Values = valuesList.ToArray();
        }
        /// <summary>
        /// Gets the value's type.
        /// </summary>
        public Type ValuesType { get => valuesType; private set => valuesType = value; }
        /// <summary>
        /// Gets the value array.
        /// </summary>
        public object[] Values { get => values; private set => values = value; }
        /// <summary>
        /// Gets the name array.
        /// </summary>
        public string[] Names { get => names; private set => names = value; }
        /// <summary>
        /// Indicates if the value has flags.
        /// </summary>
        public bool IsFlags { get => isFlags; private set => isFlags = value; }
    }
}
