/*
 * Writes .NET values as JSON text and reads JSON text back into plain .NET values. Serialize hands
 * each value to the recursive WriteValue, which picks a form by runtime type: scalars first, then
 * dictionaries, other sequences, and finally any object through its TypeDescriptor properties. A
 * parents list is shared down the recursion and holds the containers on the current path, so a
 * value that refers back to one of them is written as null instead of recursing forever.
 * Deserialize runs a small recursive descent parser over a TextReader: ReadValue dispatches on the
 * first non-blank character, ReadString decodes escapes, and Next turns an early end of input into
 * an error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace GalreTo.Runtime.Utilities
{
    /// <summary>
    /// Defines JSON serialization options.
    /// </summary>
    [Flags]
    public enum JsonSerializationOptions
    {
        /// <summary>Default behavior.</summary>
        Default = 0x0,
        /// <summary>Enumeration values are written as numbers.</summary>
        EnumAsNumber = 0x1,
        /// <summary>Dates are written as "\/Date(ms)\/".</summary>
        DateAsMicrosoftFormat = 0x2,
        /// <summary>Null properties are skipped.</summary>
        SkipNullValues = 0x4,
    }

    /// <summary>
    /// Represents the method called after an object is written.
    /// </summary>
    public delegate void JsonUtilitiesCallback(JsonUtilitiesEventArgs e);

    /// <summary>
    /// Provides data for JSON serialization callbacks.
    /// </summary>
    public class JsonUtilitiesEventArgs : EventArgs
    {
        /// <summary>Initializes a new instance of the <see cref="JsonUtilitiesEventArgs"/> class.</summary>
        public JsonUtilitiesEventArgs(TextWriter writer, object value, JsonUtilitiesOptions options)
        {
            // The writer is the one the object's properties went into, so anything a callback
            // writes lands inside the braces and must bring its own leading comma when properties
            // were written before it.
            Writer = writer;
            Value = value;
            Options = options;
        }

        /// <summary>Gets the writer.</summary>
        public TextWriter Writer { get; private set; }

        /// <summary>Gets the value being written.</summary>
        public object Value { get; private set; }

        /// <summary>Gets the options.</summary>
        public JsonUtilitiesOptions Options { get; private set; }
    }

    /// <summary>
    /// Defines JSON serialization options and callbacks.
    /// </summary>
    public class JsonUtilitiesOptions
    {
        /// <summary>Gets or sets the serialization options.</summary>
        public JsonSerializationOptions SerializationOptions { get; set; }

        /// <summary>Gets or sets the method called after an object's properties are written, before the closing brace.</summary>
        public JsonUtilitiesCallback AfterWriteObjectCallback { get; set; }
    }

    /// <summary>
    /// Provides JSON serialization and deserialization.
    /// </summary>
    public static class JsonUtilities
    {
        /// <summary>Serializes an object into a JSON string.</summary>
        public static string Serialize(object value)
        {
            // The writer's format provider is the invariant culture, matching the invariant
            // formatting WriteValue uses for numbers and dates.
            using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
            {
                // Passing null options here is allowed; the three-argument overload replaces them
                // with a default instance.
                Serialize(writer, value, null);
                return writer.ToString();
            }
        }

        /// <summary>Serializes an object into a writer.</summary>
        public static void Serialize(TextWriter writer, object value)
        {
            Serialize(writer, value, null);
        }

        /// <summary>Serializes an object into a writer.</summary>
        public static void Serialize(TextWriter writer, object value, JsonUtilitiesOptions options)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            // Each call starts with an empty parents list. Default options have no flags and no
            // callback.
            WriteValue(writer, value, options ?? new JsonUtilitiesOptions(), new List<object>());
        }

        /// <summary>Writes a JSON string.</summary>
        public static void WriteString(TextWriter writer, string text, JsonUtilitiesOptions options)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            // A null string becomes the JSON literal null, not an empty string.
            if (text == null)
            {
                writer.Write("null");
                return;
            }

            writer.Write('"');
            foreach (char c in text)
            {
                switch (c)
                {
                    case '"': writer.Write("\\\""); break;
                    case '\\': writer.Write("\\\\"); break;
                    case '\b': writer.Write("\\b"); break;
                    case '\f': writer.Write("\\f"); break;
                    case '\n': writer.Write("\\n"); break;
                    case '\r': writer.Write("\\r"); break;
                    case '\t': writer.Write("\\t"); break;
                    default:
                        if (c < ' ' || c == '\u2028' || c == '\u2029')
                        {
                            writer.Write("\\u");
                            writer.Write(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            // Any other character, non-ASCII included, is written as is, and the
                            // writer's encoding decides its bytes.
                            writer.Write(c);
                        }
                        break;
                }
            }
            writer.Write('"');
        }

        /// <summary>
        /// The order of the type checks matters. String is IEnumerable and byte[] is an array, so
        /// both must be handled before the sequence branch, and IDictionary must be tested before
        /// IEnumerable, or dictionaries would come out as arrays of entries.
        /// </summary>
        private static void WriteValue(TextWriter writer, object value, JsonUtilitiesOptions options, List<object> parents)
        {
            if (value == null || value is DBNull)
            {
                writer.Write("null");
                return;
            }

            // These types become JSON strings through invariant string formatting. A TimeSpan of 1
            // hour, 2 minutes and 3 seconds becomes "01:02:03".
            if (value is string || value is char || value is Guid || value is Uri || value is TimeSpan)
            {
                WriteString(writer, string.Format(CultureInfo.InvariantCulture, "{0}", value), options);
                return;
            }

            if (value is bool)
            {
                writer.Write((bool)value ? "true" : "false");
                return;
            }

            if (value is Enum)
            {
                // With EnumAsNumber the underlying value is written. Otherwise ToString gives the
                // name, a comma-separated list of names for a combination of flags, or digits when
                // no name matches.
                if ((options.SerializationOptions & JsonSerializationOptions.EnumAsNumber) != 0)
                {
                    writer.Write(Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    WriteString(writer, value.ToString(), options);
                }
                return;
            }

            if (value is DateTime)
            {
                DateTime dt = (DateTime)value;
                if ((options.SerializationOptions & JsonSerializationOptions.DateAsMicrosoftFormat) != 0)
                {
                    // Milliseconds since 1970-01-01 UTC, truncated by the cast to long. Local and
                    // Unspecified values are first shifted by ToUniversalTime. One second after
                    // the epoch in UTC gives 1000.
                    long ms = (long)(dt.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
                    // The result is the text "\/Date(1000)\/". Reading it back through ReadString
                    // yields the plain string /Date(1000)/, not a DateTime.
                    writer.Write("\"\\/Date(" + ms.ToString(CultureInfo.InvariantCulture) + ")\\/\"");
                }
                else
                {
                    // The round-trip "o" format keeps the fractional seconds and the kind, for
                    // example a trailing Z for UTC values.
                    WriteString(writer, dt.ToString("o", CultureInfo.InvariantCulture), options);
                }
                return;
            }

            if (value is DateTimeOffset)
            {
                WriteString(writer, ((DateTimeOffset)value).ToString("o", CultureInfo.InvariantCulture), options);
                return;
            }

            // && binds tighter than ||, so this reads as "an IConvertible primitive, or a
            // decimal". Bool and char were caught above. IntPtr is primitive but not IConvertible,
            // so it falls through to the object branch.
            if (value is IConvertible && value.GetType().IsPrimitive || value is decimal)
            {
                // JSON has no form for NaN or infinities, so they are written as null.
                if (value is double && (double.IsNaN((double)value) || double.IsInfinity((double)value)) ||
                    value is float && (float.IsNaN((float)value) || float.IsInfinity((float)value)))
                {
                    writer.Write("null");
                    return;
                }
                // The invariant culture keeps '.' as the decimal separator whatever the thread
                // culture is.
                writer.Write(((IConvertible)value).ToString(CultureInfo.InvariantCulture));
                return;
            }

            if (value is byte[])
            {
                // This is handled before the sequence branch, so a byte array becomes one base64
                // string instead of an array of numbers.
                WriteString(writer, Convert.ToBase64String((byte[])value), options);
                return;
            }

            // Only ancestors on the current path are listed, so the same object appearing twice as
            // siblings is written twice. List.Contains uses Equals, so a value merely equal to an
            // ancestor is also written as null.
            if (parents.Contains(value))
            {
                writer.Write("null");
                return;
            }

            // The finally block removes the value on every exit, including the early returns below
            // and exceptions, so the list never keeps values from finished branches.
            parents.Add(value);
            try
            {
                IDictionary dictionary = value as IDictionary;
                if (dictionary != null)
                {
                    writer.Write('{');
                    bool first = true;
                    foreach (DictionaryEntry entry in dictionary)
                    {
                        // SkipNullValues applies to dictionary entries and object properties only.
                        // Null items inside arrays are always written as null.
                        if (entry.Value == null && (options.SerializationOptions & JsonSerializationOptions.SkipNullValues) != 0)
                            continue;

                        // The flag tracks whether anything has been written yet, so skipped
                        // entries leave no stray comma.
                        if (!first)
                        {
                            writer.Write(',');
                        }
                        first = false;
                        // Keys of any type are turned into strings with invariant formatting. For
                        // example, the integer key 3 is written as "3".
                        WriteString(writer, string.Format(CultureInfo.InvariantCulture, "{0}", entry.Key), options);
                        writer.Write(':');
                        WriteValue(writer, entry.Value, options, parents);
                    }
                    writer.Write('}');
                    return;
                }

                IEnumerable enumerable = value as IEnumerable;
                if (enumerable != null)
                {
                    writer.Write('[');
                    bool first = true;
                    foreach (object item in enumerable)
                    {
                        if (!first)
                        {
                            writer.Write(',');
                        }
                        first = false;
                        WriteValue(writer, item, options, parents);
                    }
                    writer.Write(']');
                    return;
                }

                // Any other object becomes a JSON object built from its TypeDescriptor properties,
                // so custom type descriptors and providers decide which members appear.
                writer.Write('{');
                bool firstProperty = true;
                foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(value))
                {
                    // Properties marked [Browsable(false)] are left out.
                    BrowsableAttribute browsable = (BrowsableAttribute)property.Attributes[typeof(BrowsableAttribute)];
                    if (browsable != null && !browsable.Browsable)
                        continue;

                    object propertyValue;
                    try
                    {
                        // If a getter throws, that property is silently dropped rather than
                        // failing the whole serialization.
                        propertyValue = property.GetValue(value);
                    }
                    catch (Exception)
                    {
                        continue;
                    }

                    if (propertyValue == null && (options.SerializationOptions & JsonSerializationOptions.SkipNullValues) != 0)
                        continue;

                    if (!firstProperty)
                    {
                        writer.Write(',');
                    }
                    firstProperty = false;
                    WriteString(writer, property.Name, options);
                    writer.Write(':');
                    WriteValue(writer, propertyValue, options, parents);
                }

                // The callback runs after the last property and before the closing brace, and it
                // runs even when no property was written.
                if (options.AfterWriteObjectCallback != null)
                {
                    options.AfterWriteObjectCallback(new JsonUtilitiesEventArgs(writer, value, options));
                }
                writer.Write('}');
            }
            finally
            {
                parents.Remove(value);
            }
        }

        /// <summary>
        /// Deserializes a JSON text. Objects become <see cref="Dictionary{TKey,TValue}"/> of string and object, arrays become object arrays.
        /// </summary>
        public static object Deserialize(string text)
        {
            // Null input gives null. An empty string reaches ReadValue and fails with
            // jsonUnexpectedEnd.
            if (text == null)
                return null;

            using (StringReader reader = new StringReader(text))
            {
                return Deserialize(reader, null, JsonSerializationOptions.Default);
            }
        }

        /// <summary>
        /// Deserializes a JSON text from a reader. When a target type is given, the result is converted to it.
        /// </summary>
        public static object Deserialize(TextReader reader, Type targetType, JsonSerializationOptions options)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            // Only whitespace may follow the top-level value. With the input "1 2", the 2 is
            // reported as invalid.
            object value = ReadValue(reader);
            SkipWhiteSpaces(reader);
            if (reader.Peek() >= 0)
                throw new GalreToRuntimeException(Resources.SR.GetString("jsonInvalid", (char)reader.Peek()));

            // Conversion is attempted only when the parsed value is not already of the target
            // type. A null result is returned unchanged.
            if (targetType != null && value != null && !targetType.IsInstanceOfType(value))
                return ConvertUtilities.ChangeType(value, targetType, null, CultureInfo.InvariantCulture);

            return value;
        }

        private static void SkipWhiteSpaces(TextReader reader)
        {
            while (reader.Peek() >= 0 && char.IsWhiteSpace((char)reader.Peek()))
            {
                reader.Read();
            }
        }

        private static char Next(TextReader reader)
        {
            // Every read that needs a character goes through here, so truncated input such as
            // {"a": ends in an error instead of a partial result.
            int i = reader.Read();
            if (i < 0)
                throw new GalreToRuntimeException(Resources.SR.GetString("jsonUnexpectedEnd"));
            return (char)i;
        }

        private static object ReadValue(TextReader reader)
        {
            SkipWhiteSpaces(reader);
            char c = Next(reader);
            switch (c)
            {
                case '{':
                    // Keys are compared ordinally, and a repeated key keeps its last value because
                    // of the indexer assignment.
                    Dictionary<string, object> dictionary = new Dictionary<string, object>();
                    SkipWhiteSpaces(reader);
                    // An empty object is accepted only here. After a comma the loop insists on a
                    // quoted key, so {"a":1,} is rejected.
                    if (reader.Peek() == '}')
                    {
                        reader.Read();
                        return dictionary;
                    }
                    while (true)
                    {
                        SkipWhiteSpaces(reader);
                        if (Next(reader) != '"')
                            throw new GalreToRuntimeException(Resources.SR.GetString("jsonInvalid", '{'));
                        string key = ReadString(reader);
                        SkipWhiteSpaces(reader);
                        if (Next(reader) != ':')
                            throw new GalreToRuntimeException(Resources.SR.GetString("jsonInvalid", key));
                        dictionary[key] = ReadValue(reader);
                        SkipWhiteSpaces(reader);
                        c = Next(reader);
                        if (c == '}')
                            return dictionary;
                        if (c != ',')
                            throw new GalreToRuntimeException(Resources.SR.GetString("jsonInvalid", c));
                    }

                case '[':
                    List<object> list = new List<object>();
                    SkipWhiteSpaces(reader);
                    // As with objects, a trailing comma fails. In [1,] the closing bracket is read
                    // as a bare token that matches no literal or number.
                    if (reader.Peek() == ']')
                    {
                        reader.Read();
                        return list.ToArray();
                    }
                    while (true)
                    {
                        list.Add(ReadValue(reader));
                        SkipWhiteSpaces(reader);
                        c = Next(reader);
                        if (c == ']')
                            return list.ToArray();
                        if (c != ',')
                            throw new GalreToRuntimeException(Resources.SR.GetString("jsonInvalid", c));
                    }

                case '"':
                    return ReadString(reader);

                default:
                    // A bare token runs until a comma, a closing brace or bracket, whitespace, or
                    // the end of input. A colon does not end it.
                    StringBuilder sb = new StringBuilder();
                    sb.Append(c);
                    while (reader.Peek() >= 0)
                    {
                        char p = (char)reader.Peek();
                        if (p == ',' || p == '}' || p == ']' || char.IsWhiteSpace(p))
                            break;
                        sb.Append(p);
                        reader.Read();
                    }
                    string token = sb.ToString();
                    if (token == "null")
                        return null;
                    if (token == "true")
                        return true;
                    if (token == "false")
                        return false;

                    long l;
                    // Whole numbers within long range become long, so "12" gives 12L. "1.5", "1e3"
                    // and "9223372036854775808" fall through to double.
                    if (long.TryParse(token, NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
                        return l;

                    double d;
                    if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                        return d;

                    throw new GalreToRuntimeException(Resources.SR.GetString("jsonInvalid", token));
            }
        }

        /// <summary>
        /// Called after the opening quote has been consumed. It reads up to the next unescaped
        /// quote and leaves the reader just past that quote.
        /// </summary>
        private static string ReadString(TextReader reader)
        {
            StringBuilder sb = new StringBuilder();
            while (true)
            {
                char c = Next(reader);
                if (c == '"')
                    return sb.ToString();

                if (c != '\\')
                {
                    sb.Append(c);
                    continue;
                }

                c = Next(reader);
                switch (c)
                {
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'u':
                        char[] hex = new char[4];
                        for (int i = 0; i < 4; i++)
                        {
                            hex[i] = Next(reader);
                        }
                        sb.Append((char)int.Parse(new string(hex), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                        break;
                    // Any other escaped character is kept as itself, which covers \", \\ and \/.
                    default: sb.Append(c); break;
                }
            }
        }
    }
}
