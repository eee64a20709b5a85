/*
 * Turns an object's properties into property-grid lines, fills them with string values and writes
 * them out as JavaScript object literals, and also parses posted text back into lines keyed by
 * property path. The public Reflect reads the object's property descriptors through
 * TypeDescriptor, and the private Reflect builds one line from each descriptor's component-model
 * attributes. The lines are grouped into sections by category. Evaluate then reads each line's
 * value from an instance. Render writes every non-null public property of a line, and RenderValue
 * turns each value into JavaScript text. The static members are shared by all instances: the lock
 * object, the property list used by Render, and the dictionary of sections keyed by type name.
 */
using System;
using System.Reflection;
using System.Security.Permissions;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Collections.Generic;
using System.Collections;
using System.Web.UI.WebControls;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using System.ComponentModel;
using System.Drawing;

namespace GalreTo.Runtime.Web.UI.WebControls
{
    /// <summary>Represents a property grid line.</summary>
    public class PropertyGridLine
    {
        /// <summary>The synchronization object.</summary>
        private static object _syncObject;

        /// <summary>The property descriptor.</summary>
        private PropertyDescriptor _pd;

        /// <summary>The raw default value.</summary>
        private object _defaultValue;

        /// <summary>
        /// Collects the public properties of this class once, and the TypeInfo field initializer
        /// stores them; Render writes them in whatever order reflection returns them, and the
        /// internal SyncObject is left out.
        /// </summary>
        static List<PropertyInfo> BuildTypeInfo()
        {
            List<PropertyInfo> properties = new List<PropertyInfo>();
            foreach (PropertyInfo info in typeof(PropertyGridLine).GetProperties())
            {
                properties.Add(info);
            }
            return properties;
        }

        /// <summary>Gets the sync object.</summary>
        /// <value>The sync object.</value>
        internal static object SyncObject
        {
            get
            {
                // The lazy creation is guarded by CompareExchange, so when threads race only the
                // first new object is published, and every caller then returns that same instance.
                if (_syncObject == null)
                {
                    Interlocked.CompareExchange(ref _syncObject, new object(), null);
                }
                return _syncObject;
            }
        }

        /// <summary>Gets or sets the property path.</summary>
        /// <value>The property path.</value>
        public string PropertyPath { get; set; }

        /// <summary>Gets or sets the display name.</summary>
        /// <value>The display name.</value>
        public string DisplayName { get; set; }

        /// <summary>Gets or sets the category.</summary>
        /// <value>The category.</value>
        public string Category { get; set; }

        /// <summary>Gets or sets the description.</summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        /// <summary>Gets or sets the value.</summary>
        /// <value>The value.</value>
        public string Value { get; set; }

        /// <summary>Gets or sets the default value.</summary>
        /// <value>The default value.</value>
        public string DefaultValue { get; set; }

        /// <summary>Gets or sets the options.</summary>
        /// <value>The options.</value>
        public PropertyGridLineOptions Options { get; set; }

        /// <summary>The type info.</summary>
        public static IList<PropertyInfo> TypeInfo = BuildTypeInfo();

        /// <summary>The valid values.</summary>
        private List<string> _validValues = new List<string>();

        /// <summary>Adds the valid value.</summary>
        /// <param name="value">The value.</param>
        /// <exception cref="System.ArgumentNullException">value</exception>
        public void AddValidValue(string value)
        {
            // Null is refused so that ValidValues never holds a null entry and RenderValue never
            // gets a null element to quote.
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            this._validValues.Add(value);
        }

        /// <summary>Gets the valid values.</summary>
        /// <value>The valid values.</value>
        public string[] ValidValues
        {
            get
            {
                // A copy is returned, so callers cannot change the internal list; only
                // AddValidValue adds to it.
                return this._validValues.ToArray();
            }
        }

        /// <summary>Evaluates the given object.</summary>
        /// <param name="obj">The object.</param>
        public void Evaluate(object obj)
        {
            // The raw DefaultValueAttribute value is turned into a string first, so every branch
            // below can fall back to it; lines that had no such attribute use whatever ChangeType
            // returns for null.
            this.DefaultValue = (string)ConvertUtilities.ChangeType(this._defaultValue, typeof(string));
            if (obj == null)
            {
                this.Value = this.DefaultValue;
            }
            else if (this._pd != null)
            {
                try
                {
                    object o = this._pd.GetValue(obj);
                    this.Value = (string)ConvertUtilities.ChangeType(o, typeof(string), this.DefaultValue);
                }
                catch
                {
                    // Any exception thrown by the property getter or by the conversion is caught,
                    // and the line shows the default value instead.
                    this.Value = this.DefaultValue;
                }
            }
            else
            {
                // The dotted or named PropertyPath is resolved against obj, and DefaultValue is
                // used when the path does not resolve.
                this.Value = (string)ConvertUtilities.Evaluate(obj, this.PropertyPath, typeof(string), this.DefaultValue);
            }
        }

        /// <summary>Deserializes the specified text.</summary>
        /// <param name="text">The text.</param>
        public static IDictionary<string, PropertyGridLine> Deserialize(string text)
        {
            // Keys are compared case-insensitively, so "Name" and "name" count as the same
            // property path.
            Dictionary<string, PropertyGridLine> lines = new Dictionary<string, PropertyGridLine>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(text))
            {
                return lines;
            }
            int start = 0;
            while (true)
            {
                // The text is read as name\value pairs separated by backslashes. For
                // "Name\Bob\Size\10": i=4 gives name "Name", end=8 gives value "Bob" and start=9;
                // then i=13 gives "Size", end=-1 gives value "10", and the loop stops.
                int i = text.IndexOf('\\', start);
                if (i < 0)
                {
                    // Text left over after the last value that has no backslash is a name without
                    // a value, and it is dropped.
                    break;
                }
                PropertyGridLine line = new PropertyGridLine();
                string name = text.Substring(start, i - start);
                line.PropertyPath = name;
                int end = text.IndexOf('\\', i + 1);
                string value;
                if (end < 0)
                {
                    value = text.Substring(i + 1);
                }
                else
                {
                    value = text.Substring(i + 1, end - i - 1);
                }
                // Only values are URL-decoded, as UTF-8, so a backslash inside a value must arrive
                // encoded as %5C; names are used exactly as they appear.
                line.Value = HttpUtility.UrlDecode(value, System.Text.Encoding.UTF8);
                // Because Add is used, a repeated path, including one that differs only in case,
                // throws ArgumentException.
                lines.Add(line.PropertyPath, line);
                if (end < 0)
                {
                    break;
                }
                // A trailing backslash moves start to the end of the text, so the next IndexOf
                // returns -1 and the loop ends.
                start = end + 1;
            }
            return lines;
        }

        /// <summary>Renders the specified writer.</summary>
        /// <param name="writer">The writer.</param>
        public void Render(HtmlTextWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            writer.Write("{");
            for (int i = 0; i < TypeInfo.Count; i++)
            {
                PropertyInfo info = TypeInfo[i];
                // Properties whose value is null are skipped, so unset DisplayName or Description
                // fields do not appear in the literal.
                object o = info.GetValue(this, null);
                if (o != null)
                {
                    if (i > 0)
                    {
                        writer.Write(',');
                    }
                    writer.Write('\'');
                    // Property names are written in single quotes with their quotes escaped, for
                    // example {'PropertyPath':'Size','Value':'10',...}.
                    writer.Write(ConvertUtilities.EscapeSingleQuotes(info.Name));
                    writer.Write("':");
                    RenderValue(writer, o);
                }
            }
            writer.Write("}");
        }

        /// <summary>Renders the value.</summary>
        /// <param name="writer">The writer.</param>
        /// <param name="value">The value.</param>
        private static void RenderValue(HtmlTextWriter writer, object value)
        {
            if (value is Enum)
            {
                // Enums are unboxed to int, so Options is written as its numeric flag value and
                // not as a name.
                value = (int)value;
            }
            TypeCode c = Type.GetTypeCode(value.GetType());
            bool flag;
            switch (c)
            {
                case TypeCode.Boolean:
                    {
                        flag = (bool)value;
                        writer.Write(flag ? "true" : "false");
                        break;
                    }
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                // Numbers and DateTime values are written unquoted, as their ToString output.
                case TypeCode.DateTime:
                    {
                        writer.Write(value);
                        break;
                    }
                // Strings have TypeCode.String, so they take the quoted branch below and are not
                // split into characters by the IEnumerable path; ValidValues arrives here as a
                // string array and becomes new Array('True','False').
                case TypeCode.Object:
                    {
                        IEnumerable e = value as IEnumerable;
                        if (e != null)
                        {
                            writer.Write("new Array(");
                            int index = 0;
                            foreach (object v2 in e)
                            {
                                if (index > 0)
                                {
                                    writer.Write(',');
                                }
                                index++;
                                // Each element is rendered by a recursive call, so nested
                                // collections become nested Array constructors.
                                RenderValue(writer, v2);
                            }
                            writer.Write(")");
                        }
                        break;
                    }
                case TypeCode.String:
                default:
                    {
                        writer.Write('\'');
                        writer.Write(ConvertUtilities.EscapeSingleQuotes(value.ToString()));
                        writer.Write('\'');
                        break;
                    }
            }
        }

        /// <summary>The types infos.</summary>
        private static Dictionary<string, Dictionary<string, List<PropertyGridLine>>> _clientInfos = new Dictionary<string, Dictionary<string, List<PropertyGridLine>>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Reflects the specified object.</summary>
        /// <param name="obj">The object.</param>
        /// <exception cref="System.ArgumentNullException">obj</exception>
        public static Dictionary<string, List<PropertyGridLine>> Reflect(object obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            // The lock serializes every use of the shared _clientInfos dictionary across requests.
            lock (SyncObject)
            {
                Dictionary<string, List<PropertyGridLine>> sections;
                // Sections are looked up by the type's full name, so two instances of the same
                // type map to the same key.
                if (!_clientInfos.TryGetValue(obj.GetType().FullName, out sections))
                {
                    sections = new Dictionary<string, List<PropertyGridLine>>(StringComparer.OrdinalIgnoreCase);
                    foreach (PropertyDescriptor pd in TypeDescriptor.GetProperties(obj))
                    {
                        PropertyGridLine line = Reflect(pd);
                        if (line == null)
                        {
                            continue;
                        }
                        List<PropertyGridLine> lines;
                        // Reflect(PropertyDescriptor) always sets a non-empty Category, so the
                        // category key used here is never null; within a category, lines keep the
                        // order TypeDescriptor returns.
                        if (!sections.TryGetValue(line.Category, out lines))
                        {
                            lines = new List<PropertyGridLine>();
                            sections.Add(line.Category, lines);
                        }
                        lines.Add(line);
                    }
                }
                return sections;
            }
        }

        private static PropertyGridLine Reflect(PropertyDescriptor pd)
        {
            PropertyGridLine line = new PropertyGridLine();
            line._pd = pd;
            line.PropertyPath = pd.Name;
            // Each attribute is matched against the known kinds and then the loop moves on.
            // PropertyGridAttribute options and a true ReadOnlyAttribute are OR'ed into Options,
            // while the description, display name, category and default value are simply
            // overwritten.
            foreach (Attribute a in pd.Attributes)
            {
                PropertyGridAttribute p = a as PropertyGridAttribute;
                if (p != null)
                {
                    line.Options |= p.Options;
                    continue;
                }
                BrowsableAttribute b = a as BrowsableAttribute;
                if (b != null)
                {
                    if (!b.Browsable)
                    {
                        // A Browsable(false) attribute drops the property completely. The loop
                        // stops at once, so attributes that come after it are never read.
                        line = null;
                        break;
                    }
                    continue;
                }
                DescriptionAttribute d = a as DescriptionAttribute;
                if (d != null)
                {
                    line.Description = d.Description;
                    continue;
                }
                DisplayNameAttribute dn = a as DisplayNameAttribute;
                if (dn != null)
                {
                    line.DisplayName = dn.DisplayName;
                    continue;
                }
                CategoryAttribute c = a as CategoryAttribute;
                if (c != null)
                {
                    line.Category = c.Category;
                    continue;
                }
                DefaultValueAttribute v = a as DefaultValueAttribute;
                if (v != null)
                {
                    line._defaultValue = v.Value;
                    continue;
                }
                ReadOnlyAttribute r = a as ReadOnlyAttribute;
                if (r != null && r.IsReadOnly)
                {
                    line.Options |= PropertyGridLineOptions.IsReadOnly;
                }
            }
            if (line == null)
            {
                return null;
            }
            if (pd.PropertyType == typeof(bool))
            {
                // These strings match what bool.ToString produces, so a value converted by
                // Evaluate appears among the choices.
                line.AddValidValue("True");
                line.AddValidValue("False");
            }
            if (pd.PropertyType == typeof(Color))
            {
                line.Options |= PropertyGridLineOptions.Color;
            }
            if (pd.PropertyType.IsEnum)
            {
                // A flags enum is marked MultiValued, so a client can combine several of the names
                // listed below.
                if (ConvertUtilities.IsFlagsEnum(pd.PropertyType))
                {
                    line.Options |= PropertyGridLineOptions.MultiValued;
                }
                string[] names = Enum.GetNames(pd.PropertyType);
                foreach (string name in names)
                {
                    line.AddValidValue(name);
                }
            }
            if (string.IsNullOrEmpty(line.Category))
            {
                // Properties with no category are placed in the "Miscellaneous" section.
                line.Category = "Miscellaneous";
            }

            return line;
        }
    }
}
