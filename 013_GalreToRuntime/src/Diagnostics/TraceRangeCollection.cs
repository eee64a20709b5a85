/*
 * Trace helpers in two parts. Static methods turn objects, dictionaries, stack traces and control
 * trees into text. A parsed set of level ranges decides which trace calls are written. Text from
 * the "TraceRanges" app setting (or any string) is parsed into TraceRange items and option flags.
 * MustTrace checks a level against them, caching each answer until Add changes the list. Instance
 * Trace overloads call MustTrace first, then build a category label from the caller's stack frame
 * and write to System.Diagnostics.Trace and, for controls, to the page trace.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web.UI;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Resources;

namespace GalreTo.Runtime.Diagnostics
{
    public class TraceRangeCollection : IEnumerable
    {
        public static string GetStackTrace()
        {
            // Frame 1 skips GetStackTrace itself, so the trace starts at its caller. The true
            // argument asks for file and line information where it is available.
            var st = new StackTrace(1, true);
            return st.ToString();
        }

        public static string GetStackTrace(int maxLines)
        {
            if (maxLines <= 0)
            {
                throw new ArgumentException(null, "maxLines");
            }

            StackTrace st = new StackTrace(1, true);
            StringBuilder sb = new StringBuilder();

            int i = 0;
            using (StringReader sr = new StringReader(st.ToString()))
            {
                // Each pass takes one line of the stack text, until maxLines lines are taken or
                // the text runs out. Lines are joined with newlines, with no trailing newline.
                // Example: maxLines 3 on a 10-frame trace keeps the first 3 lines.
                do
                {
                    string line = sr.ReadLine();
                    if (line == null)
                    {
                        break;
                    }

                    if (sb.Length > 0)
                    {
                        sb.AppendLine();
                    }

                    sb.Append(line);

                    i++;
                } while (i < maxLines);
            }

            return sb.ToString();
        }

        public static string Trace(IGalreToObject obj)
        {
            StringBuilder sb = new StringBuilder();
            Trace(sb, obj);
            return sb.ToString();
        }

        public static string Trace(ITraceable obj)
        {
            StringBuilder sb = new StringBuilder();
            Trace(sb, obj);
            return sb.ToString();
        }

        public static void Trace(StringBuilder sb, IGalreToObject obj)
        {
            if (sb == null)
            {
                throw new ArgumentNullException("sb");
            }
            if (obj == null)
            {
                return;
            }

            // The IndentedTextWriter writes through a StringWriter over sb, so the object's own
            // Trace output is appended to the caller's builder. Disposing it at the end of the
            // using block flushes the writers.
            using (IndentedTextWriter itw = new IndentedTextWriter(new StringWriter(sb, CultureInfo.CurrentCulture)))
            {
                obj.Trace(itw);
            }
        }

        public static void Trace(StringBuilder sb, ITraceable obj)
        {
            if (sb == null)
            {
                throw new ArgumentNullException("sb");
            }
            if (obj == null)
            {
                return;
            }

            using (IndentedTextWriter itw = new IndentedTextWriter(new StringWriter(sb, CultureInfo.CurrentCulture)))
            {
                obj.Trace(itw);
            }
        }

        public static string Trace(object obj)
        {
            StringBuilder sb = new StringBuilder();
            Trace(sb, obj);
            return sb.ToString();
        }

        /// <summary>
        /// The order of checks matters. Null prints "&lt;null&gt;". Library objects trace
        /// themselves. byte[] is tested before IList because arrays implement IList. IList comes
        /// before the type-code test. The type-code test comes before IEnumerable, so a string
        /// prints whole and not char by char.
        /// </summary>
        public static void Trace(StringBuilder sb, object obj)
        {
            if (sb == null)
            {
                throw new ArgumentNullException("sb");
            }
            if (obj == null)
            {
                sb.Append("<null>");
                return;
            }

            IGalreToObject codeFluentObject = obj as IGalreToObject;
            if (codeFluentObject != null)
            {
                Trace(sb, codeFluentObject);
                return;
            }


            ITraceable tracebleObject = obj as ITraceable;
            if (tracebleObject != null)
            {
                Trace(sb, tracebleObject);
                return;
            }

            // Short arrays print in full as hex with a 0x prefix. For 16 bytes or more, only the
            // first 16 bytes are printed, followed by "...".
            byte[] buffer = obj as byte[];
            if (buffer != null)
            {
                string value;
                if (buffer.Length < 16)
                {
                    value = "0x" + ConvertUtilities.ToHexa(buffer);
                }
                else
                {
                    value = "0x" + ConvertUtilities.ToHexa(buffer, 0, 16) + "...";
                }

                sb.Append(value);

                return;
            }

            IList ilist = obj as IList;
            if (ilist != null)
            {
                try
                {
                    int i = 0;
                    // Elements are separated by commas and each one is traced recursively into the
                    // same builder. Nested lists therefore flatten: a list holding 1 and a list of
                    // 2 and 3 prints "1,2,3".
                    foreach (object o in ilist)
                    {
                        if (i > 0)
                        {
                            sb.Append(',');
                        }
                        else
                        {
                            i++;
                        }

                        Trace(sb, o);
                    }
                }
                catch (InvalidOperationException)
                {
                    sb.Append(obj);
                }
                return;
            }

            // Primitives, string, decimal, DateTime and DBNull have a type code other than Object.
            // They are appended as they are.
            TypeCode typeCode = Type.GetTypeCode(obj.GetType());
            if (typeCode != TypeCode.Object)
            {
                sb.Append(obj);
                return;
            }

            IEnumerable ienumerable = obj as IEnumerable;
            if (ienumerable != null)
            {
                try
                {
                    int i = 0;

                    foreach (object o in ienumerable)
                    {
                        if (i > 0)
                        {
                            sb.Append(',');
                        }
                        else
                        {
                            i++;
                        }

                        Trace(sb, o);
                    }
                }
                catch (InvalidOperationException)
                {
                    sb.Append(obj);
                }
                return;
            }

            // Any other object falls back to its ToString through Append.
            sb.Append(obj);
        }

        public static TraceRangeCollection Current
        {
            get
            {
                // Built on first read from the "TraceRanges" app setting, then kept in the static
                // field for later reads. A missing setting gives null text and so a collection
                // with no ranges.
                if (_current == null)
                {
                    _current = ParseConfigurationTraceRanges("TraceRanges");
                }

                return _current;
            }
        }

        public static TraceRangeCollection ParseConfigurationTraceRanges(string name)
        {
            return ParseTraceRanges(ConfigurationManager.AppSettings[name]);
        }

        /// <summary>
        /// Building goes through the Text setter, which parses the string at once.
        /// </summary>
        public static TraceRangeCollection ParseTraceRanges(string text)
        {
            TraceRangeCollection range = new TraceRangeCollection();
            range.Text = text;
            return range;
        }

        private TraceRangeCollection()
        {
        }

        internal TraceRangeCollection(string text)
        {
            Text = text;
        }

        /// <summary>
        /// Tokens are separated by ';' and trimmed, and empty tokens are skipped. "*" adds All and
        /// "!*" adds None. name=value tokens set options. Anything else is a number or a range,
        /// optionally prefixed by '!'. Example: "enabled=true;*;!10-20" turns tracing on, includes
        /// every level, then excludes 10 to 20.
        /// </summary>
        private void ParseTraceRanges()
        {
            if (string.IsNullOrEmpty(_text))
            {
                return;
            }

            string text = _text;
            string[] tokens = text.Split(_separatorToken);

            foreach (string bt in tokens)
            {
                string token = bt.Trim();
                if (token.Length == 0)
                {
                    continue;
                }

                if (token == "*")
                {
                    Add(TraceRange.All);
                    continue;
                }

                if (token == "!*")
                {
                    Add(TraceRange.None);
                    continue;
                }

                // Only four option names are recognized, case-insensitively. A token with '=' and
                // any other name falls through to range parsing, where it fails as a number and
                // throws.
                string[] pair = token.Split(new char[] { '=' }, 2);
                if (pair.Length == 2)
                {
                    string name = pair[0].ToLower(CultureInfo.CurrentCulture).Trim();

                    if (name.Length > 0)
                    {
                        if (name == "tracelevels")
                        {
                            MustTraceLevels = ConvertUtilities.ToBoolean(pair[1], true);
                            continue;
                        }

                        if (name == "tracemethodname")
                        {
                            MustTraceMethodName = ConvertUtilities.ToBoolean(pair[1], true);
                            continue;
                        }

                        if (name == "tracetypename")
                        {
                            MustTraceTypeName = ConvertUtilities.ToBoolean(pair[1], true);
                            continue;
                        }

                        if (name == "enabled")
                        {
                            IsEnabled = ConvertUtilities.ToBoolean(pair[1], true);
                            continue;
                        }
                    }
                }

                TraceRangeMode tm = TraceRangeMode.Include;

                int i = 0;

                // A leading '!' switches the range to Exclude. A lone "!" means the same as "!*".
                if (token[0] == '!')
                {
                    tm = TraceRangeMode.Exclude;
                    i++;

                    if (token.Length == 1)
                    {
                        Add(TraceRange.None);
                        continue;
                    }
                }

                // The split is on the first '-' only. "15" gives one part. "15-18" gives two. "-7"
                // gives an empty minimum, so 0 to 7. "3-" gives an empty maximum, so 3 to
                // int.MaxValue.
                string[] splitted = token.Substring(i).Split(new char[] { '-' }, 2);

                int min = 0;

                if (splitted.Length >= 1)
                {
                    string minToken = splitted[0].Trim();
                    if (minToken.Length > 0)
                    {
                        try
                        {
                            min = Convert.ToInt32(minToken);
                        }
                        catch
                        {
                            // Non-numeric or overflowing bounds are reported as a
                            // GalreToRuntimeException naming the whole token.
                            throw new GalreToRuntimeException(SR.GetString("invalidTraceRangeMin", token));
                        }
                    }
                }

                if (splitted.Length == 1)
                {
                    // A single number is a range of one level, for example "15" is 15 to 15.
                    Add(new TraceRange(min, min, tm));
                    continue;
                }

                int max = Int32.MaxValue;

                string maxToken = splitted[1].Trim();
                if (maxToken.Length > 0)
                {
                    try
                    {
                        max = Convert.ToInt32(maxToken);
                    }
                    catch
                    {
                        throw new GalreToRuntimeException(SR.GetString("invalidTraceRangeMax", token));
                    }
                }

                // TraceRange swaps reversed bounds, so "20-10" stores the same range as "10-20".
                Add(new TraceRange(min, max, tm));
            }
        }

        /// <summary>
        /// When true, the level is added to each trace category label.
        /// </summary>
        public bool MustTraceLevels { get; set; }

        public bool MustTraceMethodName { get; set; }

        public bool MustTraceTypeName { get; set; }

        /// <summary>
        /// Ranges are kept in the order they were added. MustTrace depends on that order because
        /// the last matching range decides.
        /// </summary>
        private readonly List<TraceRange> _list = new List<TraceRange>();
        /// <summary>
        /// Cache of level to bool answers from MustTrace. Add clears it because any new range can
        /// change earlier answers.
        /// </summary>
        private readonly Hashtable _levels = new Hashtable(StringComparer.CurrentCultureIgnoreCase);
        private string _text;
        private const char _separatorToken = ';';
        private static TraceRangeCollection _current;

        ///<summary>
        /// Gets or sets the text.
        ///</summary>
        ///<seealso cref="TraceRangeCollection"/>
        ///<seealso cref="TraceRange"/>
        public string Text
        {
            get { return _text; }
            set
            {
                // Setting the same text again does nothing. Any other value is parsed straight
                // away.
                if (value == _text)
                {
                    return;
                }

                _text = value;
                ParseTraceRanges();
            }
        }

        /// <summary>
        /// Rebuilds a ';'-separated text from the ranges. TraceRange does not override Equals, so
        /// only the shared All and None instances print as "*" and "!*". Example: Include 10..20
        /// and Exclude 5..5 print "10-20;!5", and a parsed "0-" prints "0-2147483647".
        /// </summary>
        public string DisplayName
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                foreach (TraceRange traceRange in this)
                {
                    if (sb.ToString().Length > 0)
                    {
                        sb.Append(';');
                    }
                    if (traceRange.Equals(TraceRange.All))
                    {
                        sb.Append('*');
                    }
                    else if (traceRange.Equals(TraceRange.None))
                    {
                        sb.Append("!*");
                    }
                    else
                    {
                        if (traceRange.Mode == TraceRangeMode.Exclude)
                        {
                            sb.Append('!');
                        }
                        if (traceRange.Maximum == traceRange.Mininum)
                        {
                            sb.Append(traceRange.Maximum);
                        }
                        else
                        {
                            sb.Append(traceRange.Mininum);
                            sb.Append("-");
                            sb.Append(traceRange.Maximum);
                        }
                    }
                }

                return sb.ToString();
            }
        }

        public void Add(TraceRange range)
        {
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }

            // A range added in code after parsing also invalidates every cached answer.
            _list.Add(range);

            lock (_levels.SyncRoot)
            {
                _levels.Clear();
            }
        }

        ///<remarks>
        /// Determine if the specified trace level must be trace.
        ///</remarks>
        public bool MustTrace(long traceLevel)
        {
            // MustTraceAlways is checked before IsEnabled. IsEnabled starts false and is set only
            // by an "enabled=" token or its setter, so a collection without it writes nothing.
            if (MustTraceAlways)
            {
                return true;
            }

            if (!IsEnabled)
            {
                return false;
            }

            object o = _levels[traceLevel];
            if (o != null)
            {
                return Convert.ToBoolean(o);
            }

            bool ok = false;
            // Every range is checked and the last one that contains the level wins. With
            // "*;!10-20", level 15 matches both and is excluded, while level 5 matches only "*"
            // and is traced. A level no range covers is not traced.
            foreach (TraceRange traceRange in this)
            {
                if (traceLevel >= traceRange.Mininum && traceLevel <= traceRange.Maximum)
                {
                    ok = (traceRange.Mode == TraceRangeMode.Include);
                }
            }

            // A Hashtable takes many readers but one writer at a time.
            lock (_levels.SyncRoot)
            {
                // The answer is cached whether it is true or false, so later calls for the same
                // level skip the range scan.
                _levels[traceLevel] = ok;
            }

            return ok;
        }

        public bool MustTraceAlways { get; set; }

        public bool IsEnabled { get; set; }

        public int Count
        {
            get { return _list.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        /// <summary>
        /// The category label is the caller's type and method name, plus "(level)" when
        /// MustTraceLevels is set. The message is the prefix, a space, then the dictionary text.
        /// </summary>
        public void Trace(int level, IDictionary dictionary, string prefix)
        {
            if (!MustTrace(level))
            {
                return;
            }

            string name;
            // Frame 0 is GetCurrentMethodName, frame 1 is this Trace method and frame 2 is the
            // code that called it, which is the name shown.
            GetCurrentMethodName(2, out name);

            if (MustTraceLevels)
            {
                name = name + "(" + level + ")";
            }

            string value = (prefix + " " + Trace(dictionary));

            System.Diagnostics.Trace.WriteLine(value, name);
        }

        public static string Trace(Control control)
        {
            return Trace(control, true);
        }

        /// <summary>
        /// Dumps a control tree, one line per control. Returns null for a null control, and the
        /// result ends with a newline.
        /// </summary>
        public static string Trace(Control control, bool withIDOnly)
        {
            if (control == null)
            {
                return null;
            }

            StringBuilder sb = new StringBuilder();
            AddTrace(sb, 0, control, withIDOnly);

            sb.Append(Environment.NewLine);

            return sb.ToString();
        }

        private static void AddTrace(StringBuilder sb, int indent, Control control, bool withIDOnly)
        {
            // With withIDOnly, a control without an ID writes no line, but its children are still
            // visited at the deeper indent. Each depth adds one space, so a grandchild with ID "b"
            // is written as "  Type=...,ID=b".
            if (!string.IsNullOrEmpty(control.ID) || !withIDOnly)
            {
                sb.Append(Environment.NewLine);

                sb.Append(new string(' ', indent));

                sb.Append("Type=" + control.GetType().FullName);
                if (!string.IsNullOrEmpty(control.ID))
                {
                    sb.Append(",ID=" + control.ID);
                }
            }
            foreach (Control child in control.Controls)
            {
                AddTrace(sb, indent + 1, child, withIDOnly);
            }
        }

        /// <summary>
        /// The label gets the control's UniqueID and a colon in front, and "[level]" in brackets
        /// after it. The same name and value go to both System.Diagnostics.Trace and the page's
        /// trace when the control has a Page.
        /// </summary>
        public void Trace(Control control, int level, IDictionary dictionary, string prefix)
        {
            if (!MustTrace(level))
            {
                return;
            }

            string name;
            GetCurrentMethodName(2, out name);

            if (control != null && !string.IsNullOrEmpty(control.UniqueID))
            {
                name = control.UniqueID + ":" + name;
            }

            string value;

            if (MustTraceLevels)
            {
                name = name + "[" + level + "]";
            }

            // Without a prefix, the message is only the dictionary text, with no leading space.
            if (prefix != null)
            {
                value = (prefix + " " + Trace(dictionary));
            }
            else
            {
                value = (Trace(dictionary));
            }

            System.Diagnostics.Trace.WriteLine(value, name);

            if (control != null && control.Page != null)
            {
                control.Page.Trace.Write(name, value);
            }
        }

        /// <summary>
        /// Convert.ToInt64 gives the enum's numeric value, for both the range check and the label.
        /// A member whose value is 4 shows as "[Member/4]".
        /// </summary>
        public void Trace(Control control, Enum level, object value)
        {
            if (!MustTrace(Convert.ToInt64(level)))
            {
                return;
            }

            string name;
            GetCurrentMethodName(2, out name);

            if (control != null && !string.IsNullOrEmpty(control.UniqueID))
            {
                name = control.UniqueID + ":" + name;
            }

            if (MustTraceLevels)
            {
                System.Diagnostics.Trace.WriteLine(value, name + "[" + level + "/" + Convert.ToInt64(level) + "]");

                if (control != null && control.Page != null)
                {
                    // The page trace receives an empty string for a null value instead of null.
                    if (value == null)
                    {
                        control.Page.Trace.Write(name + "[" + level + "/" + Convert.ToInt64(level) + "]", string.Empty);
                    }
                    else
                    {
                        control.Page.Trace.Write(name + "[" + level + "/" + Convert.ToInt64(level) + "]", value.ToString());
                    }
                }
            }
            else
            {
                System.Diagnostics.Trace.WriteLine(value, name);

                if (control != null && control.Page != null)
                {
                    if (value == null)
                    {
                        control.Page.Trace.Write(name, string.Empty);
                    }
                    else
                    {
                        control.Page.Trace.Write(name, value.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Same as the enum overload but with a plain int level, shown as "[level]".
        /// </summary>
        public void Trace(Control control, int level, object value)
        {
            if (!MustTrace(level))
            {
                return;
            }

            string name;
            GetCurrentMethodName(2, out name);

            if (control != null && control.UniqueID != null && control.UniqueID.Length > 0)
            {
                name = control.UniqueID + ":" + name;
            }

            if (MustTraceLevels)
            {
                System.Diagnostics.Trace.WriteLine(value, name + "[" + level + "]");

                if (control != null && control.Page != null)
                {
                    if (value == null)
                    {
                        control.Page.Trace.Write(name + "[" + level + "]", string.Empty);
                    }
                    else
                    {
                        control.Page.Trace.Write(name + "[" + level + "]", value.ToString());
                    }
                }
            }
            else
            {
                System.Diagnostics.Trace.WriteLine(value, name);

                if (control != null && control.Page != null)
                {
                    if (value == null)
                    {
                        control.Page.Trace.Write(name, string.Empty);
                    }
                    else
                    {
                        control.Page.Trace.Write(name, value.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Each entry is written as "[key (KeyType)=value (ValueType)]", and entries are separated
        /// by commas. Example: "a" mapped to 1 gives "[a (System.String)=1 (System.Int32)]". A null
        /// key or value has no type suffix.
        /// </summary>
        public static string Trace(IDictionary dictionary)
        {
            if (dictionary == null)
            {
                return "<null>";
            }

            StringBuilder sb = new StringBuilder();
            foreach (DictionaryEntry de in dictionary)
            {
                if (sb.Length > 0)
                {
                    sb.Append(',');
                }
                sb.Append('[');

                sb.Append(de.Key);
                if (de.Key != null)
                {
                    sb.Append(" (");
                    sb.Append(de.Key.GetType().FullName);
                    sb.Append(')');
                }

                sb.Append('=');

                // byte[] values are shortened the same way as in Trace(object): hex, cut after 16
                // bytes with "...".
                byte[] buffer = de.Value as byte[];
                if (buffer != null)
                {
                    string value;
                    if (buffer.Length < 16)
                    {
                        value = "0x" + ConvertUtilities.ToHexa(buffer);
                    }
                    else
                    {
                        value = "0x" + ConvertUtilities.ToHexa(buffer, 0, 16) + "...";
                    }

                    sb.Append(value);
                }
                else
                {
                    sb.Append(de.Value);
                }

                if (de.Value != null)
                {
                    sb.Append(" (");
                    sb.Append(de.Value.GetType().FullName);
                    sb.Append(')');
                }

                sb.Append(']');
            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes the value as it is under the caller's name, plus "(level)" when MustTraceLevels
        /// is set.
        /// </summary>
        public void Trace(int level, object value)
        {
            if (!MustTrace(level))
            {
                return;
            }

            string name;
            GetCurrentMethodName(2, out name);

            if (MustTraceLevels)
            {
                name = name + "(" + level + ")";
            }

            System.Diagnostics.Trace.WriteLine(value, name);
        }

        /// <summary>
        /// Enum variant whose label shows both the member name and its number, as "(Member/4)".
        /// </summary>
        public void Trace(Enum level, object value)
        {
            if (!MustTrace(Convert.ToInt64(level)))
            {
                return;
            }

            string name;
            GetCurrentMethodName(2, out name);

            if (MustTraceLevels)
            {
                System.Diagnostics.Trace.WriteLine(value, name + "(" + level + "/" + Convert.ToInt64(level) + ")");
            }
            else
            {
                System.Diagnostics.Trace.WriteLine(value, name);
            }
        }

        /// <summary>
        /// parameters are read as key and value pairs. When they give any text, it is appended to
        /// the value after a space.
        /// </summary>
        public void Trace(int level, object value, params object[] parameters)
        {
            if (!MustTrace(level))
            {
                return;
            }

            string parameterText = GetParameters(parameters);

            string name;
            GetCurrentMethodName(2, out name);

            if (MustTraceLevels)
            {
                if (parameterText == null)
                {
                    System.Diagnostics.Trace.WriteLine(value, name + "(" + level + ")");
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine(value + " " + parameterText, name + "(" + level + ")");
                }
            }
            else
            {
                if (parameterText == null)
                {
                    System.Diagnostics.Trace.WriteLine(value, name);
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine(value + " " + parameterText, name);
                }
            }
        }

        public void Trace(Enum level, object value, params object[] parameters)
        {
            // Passes 3 frames instead of 2 because this extra overload sits between the caller and
            // GetCurrentMethodName.
            Trace(3, level, value, parameters);
        }

        /// <summary>
        /// skipFrames lets wrappers choose which frame names the trace; it is counted from inside
        /// GetCurrentMethodName.
        /// </summary>
        public void Trace(int skipFrames, Enum level, object value, params object[] parameters)
        {
            if (!MustTrace(Convert.ToInt64(level)))
            {
                return;
            }

            string parameterText = GetParameters(parameters);

            string name;
            GetCurrentMethodName(skipFrames, out name);

            if (MustTraceLevels)
            {
                if (parameterText == null)
                {
                    System.Diagnostics.Trace.WriteLine(value, name + "(" + level + "/" + Convert.ToInt64(level) + ")");
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine(value + " " + parameterText, name + "(" + level + "/" + Convert.ToInt64(level) + ")");
                }
            }
            else
            {
                if (parameterText == null)
                {
                    System.Diagnostics.Trace.WriteLine(value, name);
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine(value + " " + parameterText, name);
                }
            }
        }

        /// <summary>
        /// Builds "key:'value'" items separated by spaces. Example: ("id", 5, "name", null) gives
        /// "id:'5' name:''". Fewer than two items gives null, so callers print the value alone.
        /// </summary>
        private static string GetParameters(params object[] parameters)
        {
            if (parameters == null || parameters.Length < 2)
            {
                return null;
            }

            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < parameters.Length; i += 2)
            {
                // A trailing key with no value is ignored, so ("id", 5, "x") gives "id:'5'".
                if ((i + 1) >= parameters.Length)
                {
                    break;
                }

                // A null key skips its pair. If every key is null, the result is an empty string,
                // not null.
                if (parameters[i] == null)
                {
                    continue;
                }

                string key = parameters[i].ToString();
                object o = parameters[i + 1];

                if (o != null)
                {
                    o = o.ToString();
                }

                if (sb.ToString().Length > 0)
                {
                    sb.Append(' ');
                }
                sb.Append(key);
                sb.Append(":'");
                sb.Append(o);
                sb.Append("'");
            }

            return sb.ToString();
        }

        ///<summary>
        /// Trace always the specified message
        ///</summary>
        public void TraceAlways(object value)
        {
            // Skips MustTrace, so IsEnabled, MustTraceAlways and the ranges have no effect here.
            string name;
            GetCurrentMethodName(2, out name);

            System.Diagnostics.Trace.WriteLine(value, name);
        }

        /// <summary>
        /// The name is "Type.Method" when both flags are set, only one part when one is set, and
        /// stays null when neither is set.
        /// </summary>
        private void GetCurrentMethodName(int skipFrames, out string name)
        {
            name = null;

            // Frames are counted from this method, so skipFrames 2 reaches the caller of the
            // public Trace method.
            StackFrame sf = new StackFrame(skipFrames, true);
            if (MustTraceTypeName)
            {
                // Nom de la classe
                name = name + sf.GetMethod().DeclaringType.Name;
            }

            if (MustTraceMethodName)
            {
                if (name != null)
                {
                    name = name + ".";
                }

                // Nom de la méthode
                name = name + sf.GetMethod().Name;
            }
        }
    }
}
