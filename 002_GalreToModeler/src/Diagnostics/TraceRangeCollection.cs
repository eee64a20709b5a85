namespace GalreTo.Modeler.Diagnostics;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using GalreTo.Runtime.Utilities;

/// <summary>
/// Represents a collection of <see cref="TraceRange"/>.
/// </summary>
public class TraceRangeCollection : IEnumerable
{
    private const char _separatorToken = ';';
    private readonly List<TraceRange> _list;
    private readonly Dictionary<long, bool> _levels;
    private readonly List<string> _removePrefixes;
    private static TraceRangeCollection _current;

    /// <summary>
    /// Starts enabled with thread ids traced and no ranges; ParseTraceRanges then applies settings
    /// and ranges from the text.
    /// </summary>
    internal TraceRangeCollection(string text)
    {
        IsEnabled = true;
        Text = text;
        _list = new List<TraceRange>();
        _levels = new Dictionary<long, bool>();
        _removePrefixes = new List<string>();
        // Prefixes are stripped from traced method names, so only the first prefix that matches is
        // removed.
        _removePrefixes.Add("Microsoft.VisualStudio.Shell.Interop.");
        MustTraceThreadId = true;
    }

    /// <summary>
    /// Gets the current stack trace.
    /// </summary>
    /// <returns>The stack trace string.</returns>
    public static string GetStackTrace()
    {
        // Skipping one frame leaves this method out, so the trace begins at the caller.
        StackTrace t = new StackTrace(1, true);
        return t.ToString();
    }

    /// <summary>
    /// Gets the current stack trace, limited to a number of lines.
    /// </summary>
    /// <returns>The stack trace string.</returns>
    public static string GetStackTrace(int maxLines)
    {
        // A limit of zero or less would give an empty trace, so it is rejected.
        if (maxLines <= 0)
        {
            throw new ArgumentException(null, "maxLines");
        }

        StackTrace t = new StackTrace(1, true);
        StringBuilder sb = new StringBuilder();
        int n = 0;
        using (StringReader sr = new StringReader(t.ToString()))
        {
            while (true)
            {
                string s = sr.ReadLine();
                if (s == null)
                {
                    break;
                }
                // A line break goes between lines only, so the result has no trailing newline.
                if (sb.Length > 0)
                {
                    sb.AppendLine();
                }
                sb.Append(s);
                n++;
                // Counting after appending means exactly maxLines lines are kept when the trace is
                // long enough.
                if (n >= maxLines)
                {
                    break;
                }
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// Gets the current trace collection.
    /// </summary>
    /// <value>The current trace collection or null if tracing is disable.</value>
    public static TraceRangeCollection Current
    {
        get
        {
            // The collection is parsed once from app settings and cached; later changes to the
            // setting are not seen. It is never null here, because ParseTraceRanges always returns
            // an instance.
            return TraceRangeCollection._current ?? (TraceRangeCollection._current = ParseConfigurationTraceRanges("CodeFluent.Modeler.TraceRanges"));
        }
    }

    /// <summary>
    /// Creates a TraceRangeCollection instance from a configuraiton element.
    /// </summary>
    /// <param name="name">The configuration element name.</param>
    /// <returns>A tracing instance or null if tracing is disable.</returns>
    public static TraceRangeCollection ParseConfigurationTraceRanges(string name)
    {
        return TraceRangeCollection.ParseTraceRanges(ConfigurationManager.AppSettings[name]);
    }

    /// <summary>
    /// Creates a TraceRangeCollection instance from a string.
    /// </summary>
    /// <param name="text">The trace range formated string.</param>
    /// <returns>A tracing instance or null if tracing is disable.</returns>
    public static TraceRangeCollection ParseTraceRanges(string text)
    {
        TraceRangeCollection t = new TraceRangeCollection(text);

        // A missing setting gives an empty, enabled collection, and an empty collection traces no
        // level.
        if (text == null)
        {
            return t;
        }

        // Tokens are separated by ';', so "tracelevels=true;1-5;!3" sets an option, includes
        // levels 1 to 5, then excludes level 3.
        string[] tokens = text.Split(new char[] { TraceRangeCollection._separatorToken });
        foreach (string token in tokens)
        {
            string s = token.Trim();
            if (s.Length == 0)
            {
                continue;
            }

            // "*" and "!*" are checked before the '-' split, so they never reach the number
            // parsing.
            if (s == "*")
            {
                t.Add(TraceRange.All);
                continue;
            }

            if (s == "!*")
            {
                t.Add(TraceRange.None);
                continue;
            }

            // global settings?
            string[] settings = s.Split(new char[] { '=' }, 2);
            // Only a known option name consumes a "name=value" token. Any other token with '='
            // falls through and is parsed as a range, which throws.
            if (settings.Length == 2)
            {
                string name = settings[0].ToLower(CultureInfo.CurrentCulture).Trim();
                if (name.Length > 0)
                {
                    if (name == "tracelevels")
                    {
                        // ConvertUtilities.ToBoolean is passed true as its default, which it
                        // presumably uses when the value does not convert.
                        t.MustTraceLevels = ConvertUtilities.ToBoolean(settings[1], true);
                        continue;
                    }
                    if (name == "tracethreadid")
                    {
                        t.MustTraceThreadId = ConvertUtilities.ToBoolean(settings[1], true);
                        continue;
                    }
                    if (name == "tracemethodname")
                    {
                        t.MustTraceMethodName = ConvertUtilities.ToBoolean(settings[1], true);
                        continue;
                    }
                    if (name == "tracetypename")
                    {
                        t.MustTraceTypeName = ConvertUtilities.ToBoolean(settings[1], true);
                        continue;
                    }
                    if (name == "enabled")
                    {
                        t.IsEnabled = ConvertUtilities.ToBoolean(settings[1], true);
                        continue;
                    }
                }
            }

            TraceRangeMode mode = TraceRangeMode.Include;
            int index = 0;

            // "!" = not this one
            if (s[0] == '!')
            {
                mode = TraceRangeMode.Exclude;
                index++;

                // A lone "!" means the same as "!*".
                if (s.Length == 1)
                {
                    t.Add(TraceRange.None);
                    continue;
                }
            }

            // "a-b" => from a to b
            string[] ab = s.Substring(index).Split(new char[] { '-' }, 2);
            // An empty lower bound means 0, so "-10" covers 0 to 10.
            int min = 0;
            if (ab.Length >= 1)
            {
                string ss = ab[0].Trim();
                if (ss.Length > 0)
                {
                    try
                    {
                        min = Convert.ToInt32(ss);
                    }
                    catch
                    {
                        throw new GalreTo.Runtime.GalreToRuntimeException("Invalid trace range min defined in '" + s + "'.");
                    }
                }
            }

            // A token without '-' is a single level, so "7" gives the range 7-7.
            if (ab.Length == 1)
            {
                t.Add(new TraceRange(min, min, mode));
                continue;
            }

            // An empty upper bound means Int32.MaxValue, so "5-" covers 5 and every level above
            // it.
            int max = Int32.MaxValue;
            string maxText = ab[1].Trim();
            if (maxText.Length > 0)
            {
                try
                {
                    max = Convert.ToInt32(maxText);
                }
                catch
                {
                    throw new GalreTo.Runtime.GalreToRuntimeException("Invalid trace range max defined in '" + s + "'.");
                }
            }

            t.Add(new TraceRange(min, max, mode));
        }

        return t;
    }

    /// <summary>
    /// Gets or sets a value indicating whether to trace the executing thread identifier.
    /// </summary>
    /// <value>true if the thread identifier must be traced; false otherwise. Default is true.</value>
    public bool MustTraceThreadId
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets a value indicating whether to trace the level name.
    /// </summary>
    /// <value>true if the level name must be traced; false otherwise. Default is false.</value>
    public bool MustTraceLevels
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets a value indicating whether to trace the executing method name. Works only with debug information.
    /// </summary>
    /// <value>true if the method name must be traced; false otherwise. Default is false.</value>
    public bool MustTraceMethodName
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets a value indicating whether to trace the executing type name. Works only with debug information.
    /// </summary>
    /// <value>true if the type name must be traced; false otherwise. Default is false.</value>
    public bool MustTraceTypeName
    {
        get;
        set;
    }

    /// <summary>
    /// Gets the trace expression associated to this instance.
    /// </summary>
    public string Text
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets a string that represents the current trace collection.
    /// </summary>
    public string DisplayName
    {
        get
        {
            StringBuilder sb = new StringBuilder();
            foreach (TraceRange t in this)
            {
                // The separator goes only between items, so the result joins ranges with ';' and
                // has no leading separator.
                if (sb.ToString().Length != 0)
                {
                    sb.Append(TraceRangeCollection._separatorToken);
                }

                // All and None are written back as "*" and "!*" so that the text parses again to
                // the same ranges.
                if (t.Equals(TraceRange.All))
                {
                    sb.Append('*');
                    continue;
                }

                if (t.Equals(TraceRange.None))
                {
                    sb.Append("!*");
                    continue;
                }

                if (t.Mode == TraceRangeMode.Exclude)
                {
                    sb.Append('!');
                }

                if (t.Maximum == t.Mininum)
                {
                    sb.Append(t.Maximum);
                }
                else
                {
                    sb.Append(t.Mininum);
                    sb.Append('-');
                    sb.Append(t.Maximum);
                }
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// Adds a new range to the collection.
    /// </summary>
    /// <param name="range">The range to add.</param>
    public void Add(TraceRange range)
    {
        if (range == null)
        {
            throw new ArgumentNullException("range");
        }
        _list.Add(range);
        // A new range can change the result for any level, so cached decisions are dropped.
        lock (_levels)
        {
            _levels.Clear();
        }
    }

    /// <summary>
    /// Gets a value indicating whether a trace level must be traced.
    /// </summary>
    /// <param name="traceLevel">The trace level to check.</param>
    /// <returns>True if <paramref name="traceLevel"/> must be traced; false otherwise.</returns>
    public bool MustTrace(long traceLevel)
    {
        // Checking IsEnabled first means the cache never decides anything while tracing is
        // disabled.
        if (!this.IsEnabled)
        {
            return false;
        }

        // The default is false, so a level that no range covers is not traced.
        bool mode;

        lock (_levels)
        {
            if (_levels.TryGetValue(traceLevel, out mode))
            {
                return mode;
            }
        }

        // Every range is checked and the last match wins, so order matters: with "1-10;!5", level
        // 5 is off, but with "!5;1-10" it is on.
        foreach (TraceRange t in this)
        {
            if (traceLevel >= t.Mininum && traceLevel <= t.Maximum)
            {
                mode = (t.Mode == TraceRangeMode.Include);
            }
        }

        // Each distinct level asked for is cached until the next Add, so the cache grows by one
        // entry per level.
        lock (_levels)
        {
            _levels[traceLevel] = mode;
        }
        return mode;
    }

    /// <summary>
    /// Gets or sets a value indicating whether tracing is enabled.
    /// </summary>
    public bool IsEnabled
    {
        get;
        set;
    }

    /// <summary>
    /// Gets the count of trace ranges.
    /// </summary>
    public int Count
    {
        get
        {
            return _list.Count;
        }
    }

    /// <summary>
    /// Gets the trace ranges enumerator.
    /// </summary>
    /// <returns>Enumerator of <see cref="TraceRange"/>.</returns>
    public IEnumerator GetEnumerator()
    {
        return _list.GetEnumerator();
    }

    /// <summary>
    /// Dumps values to the listener.
    /// </summary>
    /// <param name="level">The associated trace level.</param>
    /// <param name="dictionary">The dictionnary to trace.</param>
    /// <param name="prefix">A string prefix to prepend to each alias.</param>
    [Conditional("TRACE")]
    public void Trace(int level, IDictionary dictionary, string prefix)
    {
        if (!this.MustTrace(level))
        {
            return;
        }

        string s;
        // Frame 2 skips GetCurrentMethodName and this method, so it names the caller of Trace.
        this.GetCurrentMethodName(2, out s);

        if (this.MustTraceLevels)
        {
            s += "(" + level + ")";
        }

        if (this.MustTraceThreadId)
        {
            s += "(" + Thread.CurrentThread.ManagedThreadId + ")";
        }
    }

    /// <summary>
    /// Gets a string that represents the dictionary values.
    /// </summary>
    /// <param name="dictionary">The dictionary to trace.</param>
    /// <returns>The formated string.</returns>
    public static string Trace(IDictionary dictionary)
    {
        if (dictionary == null)
        {
            return null;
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
            sb.Append(de.Value);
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
    /// Dumps a value to the listener.
    /// </summary>
    /// <param name="level">The associated trace level.</param>
    /// <param name="value">The value to dump.</param>
    [Conditional("TRACE")]
    public void Trace(int level, object value)
    {
        if (!this.MustTrace(level))
        {
            return;
        }

        string s;
        this.GetCurrentMethodName(2, out s);

        if (this.MustTraceLevels)
        {
            s += "(" + level + ")";
        }

        if (this.MustTraceThreadId)
        {
            s += "(" + Thread.CurrentThread.ManagedThreadId + ")";
        }
    }

    /// <summary>
    /// Dumps a value to the listener.
    /// </summary>
    /// <param name="level">The associated trace level.</param>
    /// <param name="value">The value to dump.</param>
    /// <param name="skipFrames">The number of frames to skip when retrieving the calling method.</param>
    [Conditional("TRACE")]
    public void Trace(Enum level, int skipFrames, object value)
    {
        // The enum is converted to its underlying numeric value, so enum levels and int levels
        // share the same ranges.
        if (!this.MustTrace(Convert.ToInt64(level)))
        {
            return;
        }

        string name;
        // The caller chooses how many frames to skip, which lets wrappers around this overload
        // report their own caller.
        this.GetCurrentMethodName(skipFrames, out name);

        if (this.MustTraceLevels)
        {
        }

        if (this.MustTraceThreadId)
        {
        }
    }

    /// <summary>
    /// Traces the calling method alone.
    /// </summary>
    /// <param name="level">The associated trace level.</param>
    [Conditional("TRACE")]
    public void Trace(Enum level)
    {
        this.Trace(level, 3, (object)null);
    }

    /// <summary>
    /// Dumps a value to the listener.
    /// </summary>
    /// <param name="level">The associated trace level.</param>
    /// <param name="value">The value to dump.</param>
    [Conditional("TRACE")]
    public void Trace(Enum level, object value)
    {
        if (!this.MustTrace(Convert.ToInt64(level)))
        {
            return;
        }

        string name;
        this.GetCurrentMethodName(2, out name);

        if (this.MustTraceLevels)
        {
        }

        if (this.MustTraceThreadId)
        {
        }
    }

    /// <summary>
    /// Dumps values to the listener.
    /// </summary>
    /// <param name="level">The associated trace level.</param>
    /// <param name="value">The value to dump.</param>
    /// <param name="parameters">An array of parameter names and values pairs.</param>
    [Conditional("TRACE")]
    public void Trace(int level, object value, params object[] parameters)
    {
        if (!this.MustTrace(level))
        {
            return;
        }

        string settings = GetParameters(parameters);

        string name;
        GetCurrentMethodName(2, out name);

        if (this.MustTraceLevels)
        {
            if (settings == null)
            {
                return;
            }
        }
        else
        {
        }
    }

    /// <summary>
    /// Dumps values to the listener.
    /// </summary>
    /// <param name="level">The associated trace level.</param>
    /// <param name="value">The value to dump.</param>
    /// <param name="parameters">An array of parameter names and values pairs.</param>
    [Conditional("TRACE")]
    public void Trace(Enum level, object value, params object[] parameters)
    {
        if (!this.MustTrace(Convert.ToInt64(level)))
        {
            return;
        }

        string settings = TraceRangeCollection.GetParameters(parameters);

        string name;
        GetCurrentMethodName(2, out name);

        if (this.MustTraceLevels)
        {
            if (settings == null)
            {
                return;
            }
        }
        else
        {
        }
    }

    private static string GetParameters(params object[] parameters)
    {
        // Parameters come in name/value pairs; with fewer than two items the result is null, not
        // an empty string.
        if (parameters == null || (parameters.Length < 2))
        {
            return null;
        }

        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < parameters.Length; i += 2)
        {
            // A trailing name without a value is ignored.
            if (i + 1 >= parameters.Length)
            {
                break;
            }

            // A pair with a null name is skipped entirely, and a null value prints as an empty
            // quoted string.
            if (parameters[i] != null)
            {
                string name = parameters[i].ToString();
                object value = parameters[i + 1];
                if (value != null)
                {
                    value = value.ToString();
                }

                if (sb.ToString().Length > 0)
                {
                    sb.Append(' ');
                }
                sb.Append(name);
                sb.Append("='");
                sb.Append(value);
                sb.Append('\'');
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// Dumps a value to the listener.
    /// </summary>
    /// <param name="value">The value to dump.</param>
    [Conditional("TRACE")]
    public void TraceAlways(object value)
    {
        string name;
        this.GetCurrentMethodName(2, out name);
    }

    /// <summary>
    /// The name stays null when no stack frame or method is available, or when neither the type
    /// name nor the method name option is on.
    /// </summary>
    private void GetCurrentMethodName(int skipFrames, out string name)
    {
        name = null;

        // skip this method
        StackFrame s = new StackFrame(skipFrames, true);
        MethodBase method = s.GetMethod();
        if (method == null)
        {
            return;
        }

        if (this.MustTraceTypeName && method.DeclaringType != null)
        {
            name += method.DeclaringType.Name;
        }

        if (this.MustTraceMethodName)
        {
            if (name != null)
            {
                name += '.';
            }
            name += method.Name;
        }

        if (String.IsNullOrEmpty(name))
        {
            return;
        }

        foreach (string prefix in _removePrefixes)
        {
            // The match ignores case and is culture-sensitive.
            if (name.StartsWith(prefix, StringComparison.CurrentCultureIgnoreCase))
            {
                name = name.Substring(prefix.Length);
                break;
            }
        }
    }
}
