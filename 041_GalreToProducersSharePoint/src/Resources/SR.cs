using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Threading;
using GalreTo.Runtime.BinaryServices;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Producers.SharePoint.Resources
{
	/// <summary>
	/// internal class, provides access to the STRing resource
	/// </summary>
	internal sealed class SR
	{
		private static SR loader;
		private readonly ResourceManager resources;
		private static object _syncObject;

		/// <summary>
		/// Initializes a new instance of SR.
		/// </summary>
		private SR()
		{
			// The base name is the executing assembly's simple name plus ".Resources.Strings". For
			// an assembly named "X" this gives "X.Resources.Strings", looked up in the assembly
			// that defines SR.
			resources = new ResourceManager(Assembly.GetExecutingAssembly().GetName().Name + ".Resources.Strings", GetType().Module.Assembly);
		}

		private static object SyncObject
		{
			get
			{
				if (_syncObject == null)
				{
					object o = new object();
					// Only the first object created is published. Threads racing here may each
					// allocate one, but all of them then return and lock on the same instance.
					Interlocked.CompareExchange(ref _syncObject, o, null);
				}

				return _syncObject;
			}
		}

		private static SR GetLoader()
		{
			// Double-checked creation. The outer test skips the lock once the loader exists, and
			// the inner test stops a second waiting thread from building another SR.
			if (loader == null)
			{
				lock (SyncObject)
				{
					if (loader == null)
					{
						loader = new SR();
					}
				}
			}
			return loader;
		}

		/// <summary>
		/// GetString method, returns the error with the corressponding name in the resource
		/// </summary>
		public static string GetString(string name, params object[] args)
		{
			return GetString(null, name, args);
		}

		/// <summary>
		/// GetString method, returns the error with the corressponding name in the resource
		/// </summary>
		public static string GetString(string name, object arg0)
		{
			// Wrapping the single argument in an array keeps args at length 1 even when arg0 is
			// null, so formatting still happens.
			return GetString(null, name, new object[] { arg0 });
		}

		/// <summary>
		/// GetString method, returns the error with the corressponding name in the resource
		/// </summary>
		public static string GetString(string name, object arg0, object arg1)
		{
			return GetString(null, name, new object[] { arg0, arg1 });
		}

		/// <summary>
		/// GetString method, returns the error with the corressponding name in the resource
		/// </summary>
		public static string GetString(string name, object arg0, object arg1, object arg2)
		{
			return GetString(null, name, new object[] { arg0, arg1, arg2 });
		}

		/// <summary>
		/// GetString method, returns the error with the corressponding name in the resource
		/// </summary>
		public static string GetString(string name, object arg0, object arg1, object arg2, object arg3)
		{
			return GetString(null, name, new object[] { arg0, arg1, arg2, arg3 });
		}

		/// <summary>
		/// GetString method, returns the error with the corressponding name in the resource
		/// </summary>
		public static string GetString(CultureInfo culture, string name, object arg0)
		{
			return GetString(culture, name, new object[] { arg0 });
		}

		/// <summary>
		/// GetString method, returns the error with the corressponding name in the resource
		/// </summary>
		public static string GetString(CultureInfo culture, string name, object arg0, object arg1)
		{
			return GetString(culture, name, new object[] { arg0, arg1 });
		}

		/// <summary>
		/// GetString method, returns the error with the corressponding name in the resource
		/// </summary>
		public static string GetString(CultureInfo culture, string name, object arg0, object arg1, object arg2)
		{
			return GetString(culture, name, new object[] { arg0, arg1, arg2 });
		}

		/// <summary>
		/// GetString method, returns the error with the corressponding name in the resource
		/// </summary>
		public static string GetString(CultureInfo culture, string name, object arg0, object arg1, object arg2, object arg3)
		{
			return GetString(culture, name, new object[] { arg0, arg1, arg2, arg3 });
		}

		/// <summary>
		/// GetString method, returns the error with the corressponding name in the resource
		/// </summary>
		public static string GetString(CultureInfo culture, string name, params object[] args)
		{
			SR resources = GetLoader();
			if (resources == null) return null;
			string res = resources.resources.GetString(name, culture);
			// A missing or empty resource yields the key itself, so callers get readable text
			// instead of null.
			if ((res == null) || (res.Length == 0)) return name;
			// Formatting runs only when arguments are given, so a resource holding literal braces
			// can be read without arguments and is never passed to string.Format. A null culture
			// makes the lookup use the current UI culture and the formatting use the current
			// culture.
			if ((args != null) && (args.Length > 0)) return string.Format(culture, res, args);
			return res;
		}

		/// <summary>
		/// GetString method, returns the error with the corressponding name in the resource
		/// </summary>
		public static string GetString(string name)
		{
			return GetString(null, name);
		}

		/// <summary>
		/// GetString method, returns the error with the corressponding name in the resource
		/// </summary>
		public static string GetString(CultureInfo culture, string name)
		{
			SR resources = GetLoader();
			if (resources == null) return null;
			string res = resources.resources.GetString(name, culture);
			if ((res == null) || (res.Length == 0)) return name;
			return res;
		}

		/// <summary>
		/// GetBoolean method, returns the boolean with the corressponding name in the resource
		/// </summary>
		public static bool GetBoolean(string name)
		{
			return GetBoolean(null, name);
		}

		/// <summary>
		/// GetBoolean method, returns the boolean with the corressponding name in the resource
		/// </summary>
		public static bool GetBoolean(CultureInfo culture, string name)
		{
			// Each typed getter returns the type's default (false, '\0' or 0) when the resource is
			// missing or has another type. No conversion is tried, so an int resource read through
			// GetInt64 yields 0.
			bool res = false;
			SR resources = GetLoader();
			if (resources != null)
			{
				Object tmp = resources.resources.GetObject(name, culture);
				if (tmp is bool)
					res = (bool)tmp;
			}
			return res;
		}

		/// <summary>
		/// GetChar method, returns the char with the corressponding name in the resource
		/// </summary>
		public static char GetChar(string name)
		{
			return GetChar(null, name);
		}

		/// <summary>
		/// GetChar method, returns the char with the corressponding name in the resource
		/// </summary>
		public static char GetChar(CultureInfo culture, string name)
		{
			char res = '\0';
			SR resources = GetLoader();
			if (resources != null)
			{
				Object tmp = resources.resources.GetObject(name, culture);
				if (tmp is char)
					res = (char)tmp;
			}
			return res;
		}

		/// <summary>
		/// GetByte method, returns the byte with the corressponding name in the resource
		/// </summary>
		public static byte GetByte(string name)
		{
			return GetByte(null, name);
		}

		/// <summary>
		/// GetByte method, returns the byte with the corressponding name in the resource
		/// </summary>
		public static byte GetByte(CultureInfo culture, string name)
		{
			byte res = 0;
			SR resources = GetLoader();
			if (resources != null)
			{
				Object tmp = resources.resources.GetObject(name, culture);
				if (tmp is byte)
					res = (byte)tmp;
			}
			return res;
		}

		/// <summary>
		/// GetInt16 method, returns the short with the corressponding name in the resource
		/// </summary>
		public static short GetInt16(string name)
		{
			return GetInt16(null, name);
		}

		/// <summary>
		/// GetInt16 method, returns the short with the corressponding name in the resource
		/// </summary>
		public static short GetInt16(CultureInfo culture, string name)
		{
			short res = 0;
			SR resources = GetLoader();
			if (resources != null)
			{
				Object tmp = resources.resources.GetObject(name, culture);
				if (tmp is short)
					res = (short)tmp;
			}
			return res;
		}

		/// <summary>
		/// GetInt32 method, returns the integer with the corressponding name in the resource
		/// </summary>
		public static int GetInt32(string name)
		{
			return GetInt32(null, name);
		}

		/// <summary>
		/// GetInt32 method, returns the integer with the corressponding name in the resource
		/// </summary>
		public static int GetInt32(CultureInfo culture, string name)
		{
			int res = 0;
			SR resources = GetLoader();
			if (resources != null)
			{
				Object tmp = resources.resources.GetObject(name, culture);
				if (tmp is int)
					res = (int)tmp;
			}
			return res;
		}

		/// <summary>
		/// GetInt64 method, returns the long with the corressponding name in the resource
		/// </summary>
		public static long GetInt64(string name)
		{
			return GetInt64(null, name);
		}

		/// <summary>
		/// GetInt64 method, returns the long with the corressponding name in the resource
		/// </summary>
		public static long GetInt64(CultureInfo culture, string name)
		{
			long res = 0;
			SR resources = GetLoader();
			if (resources != null)
			{
				Object tmp = resources.resources.GetObject(name, culture);
				if (tmp is long)
					res = (long)tmp;
			}
			return res;
		}

		/// <summary>
		/// GetSingle method, returns the float with the corressponding name in the resource
		/// </summary>
		public static float GetSingle(string name)
		{
			return GetSingle(null, name);
		}

		/// <summary>
		/// GetSingle method, returns the float with the corressponding name in the resource
		/// </summary>
		public static float GetSingle(CultureInfo culture, string name)
		{
			float res = 0;
			SR resources = GetLoader();
			if (resources != null)
			{
				Object tmp = resources.resources.GetObject(name, culture);
				if (tmp is float)
					res = (float)tmp;
			}
			return res;
		}

		/// <summary>
		/// GetDouble method, returns the double with the corressponding name in the resource
		/// </summary>
		public static double GetDouble(string name)
		{
			return GetDouble(null, name);
		}

		/// <summary>
		/// GetDouble method, returns the double with the corressponding name in the resource
		/// </summary>
		public static double GetDouble(CultureInfo culture, string name)
		{
			double res = 0;
			SR resources = GetLoader();
			if (resources != null)
			{
				Object tmp = resources.resources.GetObject(name, culture);
				if (tmp is double)
					res = (double)tmp;
			}
			return res;
		}

		/// <summary>
		/// GetObject method, returns the object with the corressponding name in the resource
		/// </summary>
		public static object GetObject(string name)
		{
			return GetObject(null, name);
		}

		/// <summary>
		/// GetObject method, returns the object with the corressponding name in the resource
		/// </summary>
		public static object GetObject(CultureInfo culture, string name)
		{
			SR resources = GetLoader();
			if (resources == null) return null;
			return resources.resources.GetObject(name, culture);
		}

		/// <summary>
		/// SaveObject method, saves the embedded resource with the corressponding name to a file
		/// </summary>
		public static void SaveObject(string name, string filePath)
		{
			if (filePath == null) throw new ArgumentNullException("filePath");
			IOUtilities.PathUnprotect(filePath);
			// FileMode.Create overwrites any existing file, and FileShare.None keeps it exclusive
			// while writing.
			using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
			{
				// Unlike the ResourceManager base name, this manifest name has a fixed prefix,
				// with the name appended as given. The copy uses a 65536-byte (64 KiB) buffer.
				BinaryServicesConfiguration.Copy(typeof(SR).Assembly.GetManifestResourceStream("GalreTo.Producers.SharePoint.Resources." + name), fs, 65536);
			}
		}
	}
}
