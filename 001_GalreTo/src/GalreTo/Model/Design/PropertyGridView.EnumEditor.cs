/*
 * Adapts an enum type to the GalreTo.Runtime.Design.EnumEditor base by supplying its names,
 * numeric values, underlying type and flags setting. The constructor reads the enum's names and
 * values into Enumeration entries, converting each value to ulong, and Init copies them into the
 * parallel arrays and the display-name map that the overridden properties return. ToObject, Parse
 * and GetName return null when no enum type is held and otherwise defer to the base.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model.Design
{
    partial class PropertyGridView : DataGridView
    {
        private sealed class EnumEditor : GalreTo.Runtime.Design.EnumEditor
        {
            /// <summary>
            /// The enum type being edited, also returned as EnumType.
            /// </summary>
            readonly Type _vType;
            bool _flags;
            Type _underlyingType;
            List<Enumeration> _enumerations;
            string[] _names;
            Array _values;
            Dictionary<string, string> _displayNames;

            /// <summary>
            /// Encapsulates an enumeration value and its display text.
            /// </summary>
            private class Enumeration
            {
                private string _value;
                private string _text;
                /// <summary>
                /// Enum value widened to ulong by ConvertUtilities.EnumToUInt64, so every
                /// underlying type shares one representation.
                /// </summary>
                private ulong _objValue;

                /// <summary>
                /// Ctor that requires a value name.
                /// </summary>
                /// <param name="text"></param>
                public Enumeration(string text)
                {
                    if (text == null)
                        throw new ArgumentNullException("text");

                    // Value holds the member name; Text stays null unless set, and such entries
                    // add nothing to the display-name map.
                    Value = text;
                }

                /// <summary>
                /// Returns the enum value (not text).
                /// </summary>
                public string Value
                {
                    get { return _value; }
                    private set
                    {
                        _value = value;
                    }
                }

                /// <summary>
                /// returns the UI name of the enum.
                /// </summary>
                public string Text
                {
                    get { return _text; }
                    private set { _text = value; }
                }

                public ulong ObjectValue
                {
                    get { return _objValue; }
                    set { _objValue = value; }
                }
            }

            public EnumEditor(Type type)
            {
                _vType = type;

                // GetValues and GetNames are ordered the same way, by value, so index i pairs a
                // name with its value.
                Array values = Enum.GetValues(type);
                string[] names = Enum.GetNames(type);

                List<Enumeration> list = null;
                // An enum with no members leaves the list null; Init then uses an empty list.
                if (names != null && names.Length > 0)
                {
                    list = new List<Enumeration>();

                    for (int i = 0; i < names.Length; i++)
                    {
                        string name = names[i];
                        Enumeration enumeration = new Enumeration(name);

                        enumeration.ObjectValue = ConvertUtilities.EnumToUInt64(values.GetValue(i));
                        list.Add(enumeration);
                    }
                }

                Init(list, Enum.GetUnderlyingType(type), ConvertUtilities.IsFlagsEnum(type));
            }

            /// <summary>
            /// Initializes this instance.
            /// </summary>
            /// <param name="enumerations">The enumerations.</param>
            /// <param name="underlyingType">the enum type</param>
            /// <param name="flags">if set to <c>true</c> [flags].</param>
            private void Init(IEnumerable<Enumeration> enumerations, Type underlyingType, bool flags)
            {
                _flags = flags;

                if (underlyingType == null) // set if null to prevent problems if we don't pass a type
                    underlyingType = typeof(int);
                _underlyingType = underlyingType;

                if (enumerations != null)
                    _enumerations = (enumerations as List<Enumeration>) ?? new List<Enumeration>(enumerations);
                else
                    _enumerations = new List<Enumeration>();

                // _names and _values are parallel: slot i holds the name and the ulong value of
                // entry i, so _values holds boxed ulong values, not enum instances.
                _names = new string[_enumerations.Count];
                _values = new object[_enumerations.Count];
                // Name lookups ignore case.
                _displayNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                for (int i = 0; i < _enumerations.Count; i++)
                {
                    Enumeration enumeration = _enumerations[i];

                    _names[i] = enumeration.Value;
                    _values.SetValue(enumeration.ObjectValue, i);

                    // Only entries with a non-empty Text get a display name.
                    if (!string.IsNullOrEmpty(enumeration.Text))
                        _displayNames[enumeration.Value] = enumeration.Text;
                }
            }

            protected override string[] Names
            {
                get { return _names; }
            }

            protected override Array Values
            {
                get { return _values; }
            }

            protected override IDictionary<string, string> DisplayNames
            {
                get { return _displayNames; }
            }

            protected override ConvertUtilities.DecamelizeOptions DecamelizeOptions
            {
                // Fixed set of decamelize options handed to the base editor.
                get { return ConvertUtilities.DecamelizeOptions.ForceFirstUpper | ConvertUtilities.DecamelizeOptions.UnescapeUnicode | ConvertUtilities.DecamelizeOptions.UnescapeHexadecimal | ConvertUtilities.DecamelizeOptions.KeepFirstUnderscores; }
            }

            protected override Type EnumType
            {
                get { return _vType; }
            }

            protected override object ToObject(UInt64 value)
            {
                if (_vType == null)
                    return null;
                return base.ToObject(value);
            }

            protected override object Parse(string value, bool ignoreCase)
            {
                if (_vType == null)
                    return null;
                return base.Parse(value, ignoreCase);
            }

            protected override string GetName(object value)
            {
                if (_vType == null)
                    return null;
                return base.GetName(value);
            }

            protected override bool IsFlags
            {
                get { return _flags; }
            }

            protected override Type UnderlyingType
            {
                get { return _underlyingType; }
            }
        }
    }
}
