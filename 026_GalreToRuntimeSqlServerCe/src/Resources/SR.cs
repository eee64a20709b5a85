using System;
using System.Resources;
using System.Reflection;
using System.Threading;
using System.Globalization;

namespace GalreTo.Runtime.SqlServerCe.Resources
{
	/// <summary>
	/// Manages resource strings that are loaded from the assembly.
	/// </summary>
    internal sealed class SR
	{
		private static SR loader;
		private ResourceManager resources;
		
		private SR()
		{
			// The resources are looked up under the executing assembly's name plus
			// ".Resources.Strings". For an assembly named A, the base name is
			// "A.Resources.Strings".
			resources = new ResourceManager(Assembly.GetExecutingAssembly().GetName().Name + ".Resources.Strings", this.GetType().Module.Assembly);
		}

        private static object _syncObject;

        private static object SyncObject
        {
            get
            {
                // CompareExchange publishes only the first object. Threads that lose the race
                // discard theirs, so all callers lock on the same instance.
                if (_syncObject == null)
                {
                    object o = new object();
                    Interlocked.CompareExchange(ref _syncObject, o, null);
                }
                return _syncObject;
            }
        }

		private static SR GetLoader()
		{
			if (loader == null)
			{
                lock (SyncObject)
                {
                    // The second test inside the lock keeps racing threads from creating more than
                    // one SR.
                    if (loader == null)
                    {
                        loader = new SR();
                    }
                }
			}
			return loader;
		}
		
		/// <summary>
		/// Gets the specified resource string.
		/// </summary>
		/// <param name="name">The resource string name.</param>
		/// <param name="args">The optional arguments.</param>
		/// <returns>The resource string.</returns>
        public static string GetString(string name, params object[] args)
        {
            // The cast selects the culture overload, so the call does not bind back to a
            // string-first overload.
            return GetString((CultureInfo)null, name, args);
        }

		/// <summary>
		/// Gets the specified resource string.
		/// </summary>
		/// <param name="name">The resource string name.</param>
        /// <param name="arg0">The first argument.</param>
		/// <returns>The resource string.</returns>
		public static string GetString(string name, object arg0)
		{
            return GetString((CultureInfo)null, name, new object[] { arg0 });
		}

		/// <summary>
		/// Gets the specified resource string.
		/// </summary>
		/// <param name="name">The resource string name.</param>
        /// <param name="arg0">The first argument.</param>
        /// <param name="arg1">The second argument.</param>
		/// <returns>The resource string.</returns>
		public static string GetString(string name, object arg0, object arg1)
		{
            return GetString((CultureInfo)null, name, new object[] { arg0, arg1 });
		}

		/// <summary>
		/// Gets the specified resource string.
		/// </summary>
		/// <param name="name">The resource string name.</param>
        /// <param name="arg0">The first argument.</param>
        /// <param name="arg1">The second argument.</param>
        /// <param name="arg2">The third argument.</param>
		/// <returns>The resource string.</returns>
		public static string GetString(string name, object arg0, object arg1, object arg2)
		{
            return GetString((CultureInfo)null, name, new object[] { arg0, arg1, arg2 });
		}

		/// <summary>
		/// Gets the specified resource string.
		/// </summary>
		/// <param name="name">The resource string name.</param>
        /// <param name="arg0">The first argument.</param>
        /// <param name="arg1">The second argument.</param>
        /// <param name="arg2">The third argument.</param>
        /// <param name="arg3">The fourth argument.</param>
		/// <returns>The resource string.</returns>
		public static string GetString(string name, object arg0, object arg1, object arg2, object arg3)
		{
            return GetString((CultureInfo)null, name, new object[] { arg0, arg1, arg2, arg3 });
		}
		
		/// <summary>
		/// Gets the specified resource string.
		/// </summary>
        /// <param name="culture">The culture.</param>
		/// <param name="name">The resource string name.</param>
        /// <param name="arg0">The first argument.</param>
		/// <returns>The resource string.</returns>
        public static string GetString(CultureInfo culture, string name, object arg0)
		{
            return GetString(culture, name, new object[] { arg0 });
		}

		/// <summary>
		/// Gets the specified resource string.
		/// </summary>
        /// <param name="culture">The culture.</param>
		/// <param name="name">The resource string name.</param>
        /// <param name="arg0">The first argument.</param>
        /// <param name="arg1">The second argument.</param>
		/// <returns>The resource string.</returns>
		public static string GetString(CultureInfo culture, string name, object arg0, object arg1)
		{
            return GetString(culture, name, new object[] { arg0, arg1 });
		}

		/// <summary>
		/// Gets the specified resource string.
		/// </summary>
        /// <param name="culture">The culture.</param>
		/// <param name="name">The resource string name.</param>
        /// <param name="arg0">The first argument.</param>
        /// <param name="arg1">The second argument.</param>
        /// <param name="arg2">The third argument.</param>
		/// <returns>The resource string.</returns>
		public static string GetString(CultureInfo culture, string name, object arg0, object arg1, object arg2)
		{
            return GetString(culture, name, new object[] { arg0, arg1, arg2 });
		}

		/// <summary>
		/// Gets the specified resource string.
		/// </summary>
        /// <param name="culture">The culture.</param>
		/// <param name="name">The resource string name.</param>
        /// <param name="arg0">The first argument.</param>
        /// <param name="arg1">The second argument.</param>
        /// <param name="arg2">The third argument.</param>
        /// <param name="arg3">The fourth argument.</param>
		/// <returns>The resource string.</returns>
		public static string GetString(CultureInfo culture, string name, object arg0, object arg1, object arg2, object arg3)
		{
            return GetString(culture, name, new object[] { arg0, arg1, arg2, arg3 });
		}
		
		/// <summary>
		/// Gets the specified resource string.
		/// </summary>
        /// <param name="culture">The culture.</param>
		/// <param name="name">The resource string name.</param>
		/// <param name="args">The optional arguments.</param>
		/// <returns>The resource string.</returns>
		public static string GetString(CultureInfo culture, string name, params object[] args)
		{
			SR s = SR.GetLoader();
			if (s == null)
			{
				return null;
			}

            // A null culture makes ResourceManager use the current UI culture.
            string str = s.resources.GetString(name, culture);

            // A missing or empty resource returns the name itself, unformatted. A missing
            // "objectAlreadyExists1" yields "objectAlreadyExists1", never null.
            if (string.IsNullOrEmpty(str))
            {
                return name;
            }

			// Formatting happens only when arguments are given. Without them, placeholders such as
			// {0} are returned as stored.
			if ((args != null) && (args.Length > 0))
			{
				return String.Format(culture, str, args);
			}
			return str;
		}

		
		/// <summary>
		/// Gets the specified resource string.
		/// </summary>
		/// <param name="name">The resource string name.</param>
		/// <returns>The resource string.</returns>
		public static string GetString(string name)
		{
			// No formatting is applied; the stored text, or the name when it is missing, is
			// returned as is.
			return SR.GetString((CultureInfo)null, name);
		}

		/// <summary>
		/// Gets the specified resource string.
		/// </summary>
        /// <param name="culture">The culture.</param>
		/// <param name="name">The resource string name.</param>
		/// <returns>The resource string.</returns>
        public static string GetString(CultureInfo culture, string name)
		{
			SR s = SR.GetLoader();
			if (s == null)
			{
				return null;
			}

            string str = s.resources.GetString(name, culture);

            if (string.IsNullOrEmpty(str))
            {
                return name;
            }
            return str;
		}
	
	}
}
