using System;
using System.CodeDom.Compiler;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;
using System.Xml;
using GalreTo.Model.Common.Naming;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Modeler.Diagnostics
{
    /// <summary>
    /// Tracing utility.
    /// </summary>
    public sealed class Tracer
	{
        private static TraceRangeCollection _traceRanges;

        /// <summary>
        /// Gets the trace ranges.
        /// </summary>
        /// <value>
        /// The trace ranges.
        /// </value>
        public static TraceRangeCollection TraceRanges
        {
            get
            {
                // Ranges are parsed from configuration on first use and then cached. This lazy set
                // is not guarded between threads.
                if (_traceRanges == null)
                {
                    _traceRanges = TraceRangeCollection.ParseConfigurationTraceRanges("CodeFluent.Modeler.TraceRanges");
                }
                return _traceRanges;
            }
        }

		#region Type name

		/// <summary>
		/// Gets the name of an object's type (this call is safe in case the object is a COM object, the method call could be expensive if the object is really one).
		/// </summary>
		/// <param name="obj">The object.</param>
		/// <returns>Returns full of the type of the object.</returns>
		public static string GetTypeName(object obj)
		{
			if (obj == null)
			{
				return null;
			}

			// COM wrappers all report the same runtime type name, so the real name has to come
			// from the COM type information.
			if (obj.GetType().ToString() == "System.__ComObject")
			{
				return GetComObjectTypeName(obj);
			}
			else
			{
				return obj.GetType().FullName;
			}
		}

		#endregion

		#region Tracing

		/// <summary>
		/// Traces an object.
		/// </summary>
		/// <param name="obj">The object to trace.</param>
		/// <returns>Returns the trace.</returns>
		public static string TraceObject(object obj)
		{
			return TraceObject(obj, null);
		}

		/// <summary>
		/// Traces an object.
		/// </summary>
		/// <param name="obj">The object to trace.</param>
		/// <param name="options">The trace options.</param>
		/// <returns>Returns the trace.</returns>
		public static string TraceObject(object obj, TraceOptions options)
		{
			if (options == null)
				options = new TraceOptions();

			using (StringWriter sw = new StringWriter())
			{
				using (IndentedTextWriter itw = new IndentedTextWriter(sw, options.TabString))
				{
					itw.Indent = options.InitialIndent;
					TraceObject(0, itw, options, obj);
					return sw.ToString();
				}
			}
		}

        /// <summary>
        /// Writes obj at the writer's current indent. Primitives and the listed value-like types go
        /// on one line; other objects are written property by property, recursing down to
        /// options.MaxDepth.
        /// </summary>
        private static void TraceObject(int depth, IndentedTextWriter itw, TraceOptions options, object obj)
        {
            if (obj == null)
            {
                itw.Write("<null>");
                return;
            }

            Type type = obj.GetType();
            TypeCode type_code = Type.GetTypeCode(type);

            // Guid and TimeSpan have TypeCode.Object but are written inline like primitives.
            if (type_code != TypeCode.Object || type == typeof(Guid) || type == typeof(TimeSpan))
            {
                if (type_code == TypeCode.String)
                {
                    itw.Write(string.Format(options.Culture, "\"{0}\"", obj));
                    return;
                }
                if (type_code == TypeCode.Char)
                {
                    itw.Write(string.Format(options.Culture, "'{0}'", obj));
                    return;
                }
                if (type_code == TypeCode.DateTime)
                {
                    itw.Write(string.Format(options.Culture, "#{0}", obj));
                    return;
                }
                // Types with a TypeCode other than these, such as Double or Int64, fall through to
                // the format with the type name.
                if (type_code == TypeCode.Boolean || type_code == TypeCode.Int32)
                {
                    itw.Write(string.Format(options.Culture, "{0}", obj));
                    return;
                }
                // guids, timespans
                itw.Write(string.Format(options.Culture, "{0} ({1})", obj, type));
                return;
            }

            // These types are written with their ToString form instead of being expanded, since
            // walking their properties would be noisy or could recurse deeply.
            if (type == typeof(CultureInfo) || type == typeof(IntPtr) || type == typeof(XmlNode) ||
                typeof(Size).IsAssignableFrom(type) || typeof(SizeF).IsAssignableFrom(type) ||
                typeof(Font).IsAssignableFrom(type) || typeof(Color).IsAssignableFrom(type) ||
                typeof(Point).IsAssignableFrom(type) || typeof(PointF).IsAssignableFrom(type) ||
                typeof(Rectangle).IsAssignableFrom(type) || typeof(RectangleF).IsAssignableFrom(type) ||
                typeof(Cursor).IsAssignableFrom(type) || typeof(ScrollProperties).IsAssignableFrom(type) ||
                typeof(ScrollableControl.DockPaddingEdges).IsAssignableFrom(type) || typeof(Padding).IsAssignableFrom(type) ||
                typeof(AccessibleObject).IsAssignableFrom(type) || typeof(Type).IsAssignableFrom(type))
            {
                itw.Write(string.Format(options.Culture, "{0} ({1})", obj, type));
                return;
            }

            if (options.UseDisplayName)
            {
                IDisplayNamedObject dn = obj as IDisplayNamedObject;
                if (dn != null)
                {
                    itw.Write(string.Format(options.Culture, "{0} ({1})", dn.DisplayName, type));
                    return;
                }
            }

            if (type == typeof(byte[]))
            {
                byte[] buffer = (byte[])obj;

                string s;
                if (options.ByteArrayDump)
                {
                    // Only the first MaxByteArrayTrace bytes are shown, but the full length is
                    // written before them.
                    s = ConvertUtilities.ToHexaDump(buffer, 0, options.MaxByteArrayTrace, null, false);
                }
                else
                {
                    s = ConvertUtilities.ToHexa(buffer, 0, options.MaxByteArrayTrace);
                }

                itw.Write("length:");
                itw.Write(buffer.Length);
                itw.Write(" data:");
                itw.Write(s);
                return;
            }

            itw.Write("(");
            itw.Write(type);
            itw.Write(")");

            // ObjectGraph lives on the options, so cycle detection spans the whole trace. A repeat
            // visit to an object, even one that isn't part of a cycle, prints "<cycle>". Reusing
            // one options instance across calls would mark objects from earlier traces as cycles.
            if (options.ObjectGraph.Contains(obj))
            {
                itw.Write("<cycle>");
                return;
            }
            options.ObjectGraph.Add(obj);

            itw.Indent++;
            itw.WriteLine();

            foreach (PropertyInfo prop in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy))
            {
                // Indexers need arguments and unreadable properties have no getter, so both are
                // skipped.
                if (prop.GetIndexParameters().Length > 0)
                    continue;
                if (!prop.CanRead)
                    continue;

                itw.Write(prop.Name);
                itw.Write("=");

                object value;
                try
                {
                    value = prop.GetValue(obj, null);
                }
                catch (Exception ex)
                {
                    // A throwing getter must not end the trace, so its message is written as the
                    // value.
                    value = "exception:" + ex.Message;
                }

                // Past MaxDepth only the property name and "=" are written.
                if (depth < options.MaxDepth)
                {
                    TraceObject(depth + 1, itw, options, value);
                }

                itw.WriteLine();
            }
            itw.Indent--;
        }

	    /// <summary>
        /// Gets the name of a COM object name useing some patterns.
		/// </summary>
		/// <param name="obj">The object.</param>
		/// <returns>Returns full of the type of the object.</returns>
		public static string GetComObjectTypeName(object obj)
		{
			if (obj == null)
			{
				return null;
			}

			string typename = obj.GetType().FullName;

			// Any COM failure falls back to the managed type name.
			try
			{
				if (!obj.GetType().IsCOMObject)
				{
					return typename;
				}

                ITypeInfo ti;
                string aname;
                string dname;
                string fname;
                int context;

				IProvideClassInfo provideClassInfo = obj as IProvideClassInfo;
				if (provideClassInfo != null)
				{
					ti = provideClassInfo.GetClassInfo();
					// Index -1 asks for the documentation of the type itself; aname receives its
					// name.
					ti.GetDocumentation(-1, out aname, out dname, out context, out fname);
					if (!string.IsNullOrEmpty(aname))
					{
						typename = typename + "+" + aname;
					}
				}

				IDispatch dispatch = obj as IDispatch;
				if (dispatch != null)
				{
					// A negative HRESULT means no type info is available, so the name is left
					// unchanged.
					if (dispatch.GetTypeInfo(0, CultureInfo.InvariantCulture.LCID, out ti) >= 0)
					{
						ti.GetDocumentation(-1, out aname, out dname, out context, out fname);
						if (!string.IsNullOrEmpty(aname))
						{
							typename = typename + "+" + aname;
						}
					}
				}

				return typename;
			}
			catch
			{
				return typename;
			}
		}

        private const string BadSig = "This method has a bad signature. You cannot use it.";

        /// <summary>
        /// The method order must match the COM vtable slots.
        /// </summary>
        [ComImport, Guid("B196B283-BAB4-101A-B69C-00AA00341D07"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IProvideClassInfo
        {
            // IMPORTANT: Declare the methods in the declared order!

            ITypeInfo GetClassInfo();
        }

        /// <summary>
        /// Only GetTypeInfo is called; the reserved placeholders hold the vtable slots of the other
        /// IDispatch methods. Their Obsolete(error) attribute stops them from being called.
        /// </summary>
        [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IDispatch
        {
	        // IMPORTANT: Declare the methods in the declared order!

            [PreserveSig, Obsolete(BadSig, true)]
            int Reserved0();

            [PreserveSig]
	        int GetTypeInfo(int index, int lcid, out ITypeInfo pTypeInfo);

            [PreserveSig, Obsolete(BadSig, true)]
            int Reserved1();

            [PreserveSig, Obsolete(BadSig, true)]
            int Reserved2();
        }

		#endregion

        #region TraceOptions

        /// <summary>
        /// Trace options
        /// </summary>
        public class TraceOptions
        {
            // Fields
            private string _tabString;
            private CultureInfo _culture;
            private int _maxByteArrayTrace;
            private readonly DistinctDictionary<object> _objectGraph = new DistinctDictionary<object>();

            // Methods
            /// <summary>
            /// Initializes a new instance of the <see cref="TraceOptions"/> class.
            /// </summary>
            public TraceOptions()
            {
                // By default depth is unbounded; only cycle detection stops recursion.
                MaxDepth = int.MaxValue;
            }

            // Properties
            /// <summary>
            /// Gets or sets the initial indent.
            /// </summary>
            /// <value>
            /// The initial indent.
            /// </value>
            public virtual int InitialIndent
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the display names.
            /// </summary>
            /// <value>
            /// The display names.
            /// </value>
            public virtual bool UseDisplayName
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the max depth.
            /// </summary>
            /// <value>
            /// The max depth.
            /// </value>
            public virtual int MaxDepth
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the culture.
            /// </summary>
            /// <value>
            /// The culture.
            /// </value>
            public virtual CultureInfo Culture
            {
                get
                {
                    if (_culture == null)
                    { 
                        // With no culture set, each read returns the current UI culture.
                        return CultureInfo.CurrentUICulture;
                    }
                    return _culture;
                }
                set
                {
                    _culture = value;
                }
            }

            /// <summary>
            /// Gets or sets the byte array dump.
            /// </summary>
            /// <value>
            /// The byte array dump.
            /// </value>
            public virtual bool ByteArrayDump
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the max byte array trace.
            /// </summary>
            /// <value>
            /// The max byte array trace.
            /// </value>
            public virtual int MaxByteArrayTrace
            {
                get
                {
                    if (_maxByteArrayTrace <= 0)
                    {
                        // Zero or a negative value means "use the default": 1024 bytes for a hex
                        // dump, 64 for plain hex.
                        return (ByteArrayDump) ? 1024 : 64;
                    } 

                    return _maxByteArrayTrace;
                }
                set
                {
                    _maxByteArrayTrace = value;
                }
            }

            /// <summary>
            /// Gets or sets the tab string.
            /// </summary>
            /// <value>
            /// The tab string.
            /// </value>
            public virtual string TabString
            {
                get
                {
                    if (_tabString == null)
                    {
                        // With no tab string set, the indent is four spaces.
                        return "    ";
                    }
                    return _tabString;
                }
                set
                {
                    _tabString = value;
                }
            }

            /// <summary>
            /// Gets the object graph.
            /// </summary>
            /// <value>
            /// The object graph.
            /// </value>
            public virtual DistinctDictionary<object> ObjectGraph
            {
                get
                {
                    return _objectGraph;
                }
            }
        }

        #endregion
    }

    #region TraceRange

    /// <summary>
    /// Trace range, it contains the values to trace: the minimum and maximum
    /// </summary>
    public class TraceRange
    {
        /// <summary>
        /// All the values
        /// </summary>
        public static readonly TraceRange All = new TraceRange(0, int.MaxValue, TraceRangeMode.Include);

        /// <summary>
        /// None of the values
        /// </summary>
        public static readonly TraceRange None = new TraceRange(0, int.MaxValue, TraceRangeMode.Exclude);
		
		/// <summary>
        /// Gets the mininum value.
        /// </summary>
        /// <value>
        /// The mininum value.
        /// </value>
        public int Mininum
		{
			get;
			private set;
		}
		
		/// <summary>
        /// Gets the maximum value.
        /// </summary>
        /// <value>
        /// The maximum value.
        /// </value>
        public int Maximum
		{
			get;
			private set;
		}
		
		/// <summary>
        /// Gets the trace range mode.
        /// </summary>
        /// <value>
        /// The trace range mode.
        /// </value>
        public TraceRangeMode Mode
		{
			get;
			private set;
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="TraceRange"/> class.
        /// </summary>
        /// <param name="minimum">The minimum value.</param>
        /// <param name="maximum">The maximum value.</param>
        /// <param name="mode">The trace range mode.</param>
        /// <exception cref="System.ArgumentException">min must be a positive value;
        /// or
        /// max must be a positive value</exception>
        public TraceRange(int minimum, int maximum, TraceRangeMode mode)
        {
            // Both bounds must be zero or more. Bounds given in reverse order are swapped, so
            // Mininum ≤ Maximum always holds.
            if (minimum < 0)
                throw new ArgumentException("min must be a positive value", "minimum");
            if (maximum < 0)
                throw new ArgumentException("max must be a positive value", "maximum");

            if (minimum > maximum)
            {
                Mininum = maximum;
                Maximum = minimum;
            }
            else
            {
                Mininum = minimum;
                Maximum = maximum;
            }

            Mode = mode;
        }
    }
    #endregion
}
