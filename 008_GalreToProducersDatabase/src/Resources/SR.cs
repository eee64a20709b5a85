/*
 * Reads localized values from the assembly's "Resources.Strings" resource set through one shared
 * instance created on first use. Every static getter fetches that instance, asks its
 * ResourceManager for the named entry in the given culture (a null culture falls back to the
 * current UI culture), and converts the result. String getters return the key itself when the
 * entry is missing or empty, and apply format arguments only when some are passed. Typed getters
 * return the type's default value unless the stored object is exactly that type.
 */
using System;
using System.Reflection;
using System.Resources;
using System.Globalization;

namespace GalreTo.Producers.Database.Resources
{
	/// <summary>
	/// Strongly typed resources.
	///
	/// For example, to get a localized string for "MyString", simply call: "SR.GetString("MyString")".
	/// </summary>
	internal sealed class SR
	{
		/// <summary>
		/// Resource key names for GetString; each value equals its identifier, so a missing entry
		/// comes back as this same text.
		/// </summary>
		public const string noKeyCell = "noKeyCell";
		public const string unsupportedInstanceValueType = "unsupportedInstanceValueType";
		public const string unsupportedInstanceValueType2 = "unsupportedInstanceValueType2";

		/// <summary>
		/// Shared instance, created by GetLoader and reused by every getter afterwards.
		/// </summary>
		private static SR loader = null;
		private ResourceManager resources;

		private SR()
		{
			// The base name is the assembly's simple name followed by ".Resources.Strings", and
			// the lookup is made in this class's own assembly.
			resources = new ResourceManager(Assembly.GetExecutingAssembly().GetName().Name + ".Resources.Strings", GetType().Module.Assembly);		
		}

		/// <summary>
		/// The first check skips the lock once the instance exists; the second check, inside the
		/// lock, keeps two racing first callers from each building a ResourceManager.
		/// </summary>
		private static SR GetLoader()
		{
			if (loader == null)
			{
				lock(typeof(SR))
				{
					if (loader == null)
					{
						loader = new SR();
					}
				}
			}

			return loader;
		}

		public static string GetString(string name, params object[] args)
		{
			return GetString(null, name, args);
		}

		/// <summary>
		/// Fixed-arity overloads pack their arguments into an array and pass a null culture, so
		/// they all end in the params version below.
		/// </summary>
		public static string GetString(string name, object arg0)
		{
			return GetString(null, name, new object[] { arg0 });
		}

		public static string GetString(string name, object arg0, object arg1)
		{
			return GetString(null, name, new object[] { arg0, arg1});
		}

		public static string GetString(string name, object arg0, object arg1, object arg2)
		{
			return GetString(null, name, new object[] { arg0, arg1, arg2 });
		}

		public static string GetString(string name, object arg0, object arg1, object arg2, object arg3)
		{
			return GetString(null, name, new object[] { arg0, arg1, arg2, arg3 });
		}

		/// <summary>
		/// Same packing as above, but with the caller's culture, which is used both for the lookup
		/// and for formatting.
		/// </summary>
		public static string GetString(CultureInfo culture, string name, object arg0)
		{
			return GetString(culture, name, new object[] { arg0 });
		}

		public static string GetString(CultureInfo culture, string name, object arg0, object arg1)
		{
			return GetString(culture, name, new object[] { arg0, arg1});
		}

		public static string GetString(CultureInfo culture, string name, object arg0, object arg1, object arg2)
		{
			return GetString(culture, name, new object[] { arg0, arg1, arg2});
		}

		public static string GetString(CultureInfo culture, string name, object arg0, object arg1, object arg2, object arg3)
		{
			return GetString(culture, name, new object[] { arg0, arg1, arg2, arg3});
		}

		public static string GetString(CultureInfo culture, string name, params object[] args)
		{
			SR sys = GetLoader();

		    if (sys == null)
		        return null;

		    string res = sys.resources.GetString(name, culture);

		    // A missing or empty entry returns the key unformatted: GetString("noKeyCell", x) with
		    // no entry gives "noKeyCell" and ignores x.
		    if (res == null || res.Length == 0)
		        return name;

		    // Formatting happens only with arguments, so a stored text containing braces comes
		    // back as is when none are passed.
		    if (args != null && args.Length > 0)
		        return String.Format(culture, res, args);

		    return res;
		}

		public static string GetString(string name)
		{
			return GetString(null, name);
		}

		/// <summary>
		/// Like the params version but never formats, so placeholders such as "{0}" stay in the
		/// returned text.
		/// </summary>
		public static string GetString(CultureInfo culture, string name)
		{
			SR sys = GetLoader();

			if (sys == null)
				return null;

			string res = sys.resources.GetString(name, culture);

			if (res == null || res.Length == 0)
				return name;

			return res;
		}

		public static bool GetBoolean(string name)
		{
			return GetBoolean(null, name);
		}

		public static bool GetBoolean(CultureInfo culture, string name)
		{
			// Starts as false, the value returned when the entry is missing or not a boolean.
			bool result = false;
			SR sys = GetLoader();

		    if (sys == null)
		        return result;

		    object obj = sys.resources.GetObject(name, culture);

		    // The is test needs the exact boxed type: an entry stored as the string "true" yields
		    // false.
		    if (obj is bool)
		        result = (bool)obj;

		    return result;
		}

		public static char GetChar(string name)
		{
			return GetChar(null, name);
		}

		public static char GetChar(CultureInfo culture, string name)
		{
			// Null character, returned when the entry is missing or is not a char.
			char result = '\x0000';
			SR sys = GetLoader();

			if (sys == null)
				return result;

			object obj = sys.resources.GetObject(name, culture);

			if (obj is char)
				result = (char)obj;

			return result;
		}

		public static byte GetByte(string name)
		{
			return GetByte(null, name);
		}

		public static byte GetByte(CultureInfo culture, string name)
		{
			byte result = 0;
			SR sys = GetLoader();

			if (sys == null)
				return result;

			object obj = sys.resources.GetObject(name, culture);

			if (obj is byte)
				result = (byte)obj;

			return result;
		}

		public static short GetInt16(string name)
		{
			return GetInt16(null, name);
		}

		public static short GetInt16(CultureInfo culture, string name)
		{
			short result = 0;
			SR sys = GetLoader();

			if (sys == null)
				return result;

			object obj = sys.resources.GetObject(name, culture);

			if (obj is short)
				result = (short)obj;

			return result;
		}

		public static int GetInt32(string name)
		{
			return GetInt32(null, name);
		}

		public static int GetInt32(CultureInfo culture, string name)
		{
			int result = 0;
			SR sys = GetLoader();

			if (sys == null)
				return result;

			object obj = sys.resources.GetObject(name, culture);

			// A boxed long entry fails this test, so GetInt32 returns 0 for it; every numeric
			// getter follows the same rule.
			if (obj is int)
				result = (int)obj;

			return result;
		}


		public static long GetInt64(string name)
		{
			return GetInt64(null, name);
		}

		public static long GetInt64(CultureInfo culture, string name)
		{
			long result = 0;
			SR sys = GetLoader();

			if (sys == null)
				return result;

			object obj = sys.resources.GetObject(name, culture);

			// Likewise an int entry asked for through GetInt64 gives 0, because a boxed int is not
			// a long.
			if (obj is long)
				result = (long)obj;

			return result;
		}

		public static float GetSingle(string name)
		{
			return GetSingle(null, name);
		}

		public static float GetSingle(CultureInfo culture, string name)
		{
			float result = 0;
			SR sys = GetLoader();

			if (sys == null)
				return result;

			object obj = sys.resources.GetObject(name, culture);

			if (obj is float)
				result = (float)obj;

			return result;
		}

		public static double GetDouble(string name)
		{
			return GetDouble(null, name);
		}

		public static double GetDouble(CultureInfo culture, string name)
		{
			double result = 0;
			SR sys = GetLoader();

			if (sys == null)
				return result;

			object obj = sys.resources.GetObject(name, culture);

			if (obj is double)
				result = (double)obj;

			return result;
		}

		public static object GetObject(string name)
		{
			return GetObject(null, name);
		}
		
		/// <summary>
		/// Returns the raw entry with no conversion, or null when the key is absent.
		/// </summary>
		public static object GetObject(CultureInfo culture, string name)
		{
			SR sys = GetLoader();

			if (sys == null)
				return null;

			return sys.resources.GetObject(name, culture);
		}
	}
}
