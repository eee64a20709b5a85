/*
 * Looks up localized strings through one lazily created ResourceManager that all calls share.
 * Every overload ends in one of the two culture-taking GetString methods, and the fixed-argument
 * overloads only pack their arguments into an array. A missing or empty resource yields the
 * requested name itself, so callers still get text to show.
 */
using System.Reflection;
using System.Globalization;
using System.Resources;

namespace GalreTo.Importers.Model.Resources
{
	// Simple resource manager.
	internal sealed class SR
	{
		private static SR loader;
		private ResourceManager resources;

		private SR()
		{
			// The resource base name is built from the executing assembly's name, so the embedded
			// resources must be named after that assembly.
			this.resources = new System.Resources.ResourceManager(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".Resources.Strings", this.GetType().Module.Assembly);
		}

		private static SR GetLoader()
		{
			if (loader == null)
			{
				// The second null check inside the lock stops two threads that both saw null from
				// creating two instances.
				lock (typeof(SR))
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
			return SR.GetString(null, name, args);
		}

		public static string GetString(string name, object arg0)
		{
			return SR.GetString(null, name, arg0);
		}

		public static string GetString(string name, object arg0, object arg1)
		{
			return SR.GetString(null, name, arg0, arg1);
		}

		public static string GetString(string name, object arg0, object arg1, object arg2)
		{
			return SR.GetString(null, name, arg0, arg1, arg2);
		}

		public static string GetString(string name, object arg0, object arg1, object arg2, object arg3)
		{
			return SR.GetString(null, name, arg0, arg1, arg2, arg3);
		}

		public static string GetString(CultureInfo culture, string name, object arg0)
		{
			return SR.GetString(culture, name, new object[] { arg0 });
		}

		public static string GetString(CultureInfo culture, string name, object arg0, object arg1)
		{
			return SR.GetString(culture, name, new object[] { arg0, arg1 });
		}

		public static string GetString(CultureInfo culture, string name, object arg0, object arg1, object arg2)
		{
			return SR.GetString(culture, name, new object[] { arg0, arg1, arg2 });
		}

		public static string GetString(CultureInfo culture, string name, object arg0, object arg1, object arg2, object arg3)
		{
			return SR.GetString(culture, name, new object[] { arg0, arg1, arg2, arg3 });
		}

		public static string GetString(CultureInfo culture, string name, params object[] args)
		{
			SR resourceManager = SR.GetLoader();
			if (resourceManager == null)
			{
				return null;
			}
			// A null culture makes the ResourceManager use the current UI culture.
			string resource = resourceManager.resources.GetString(name, culture);
			if (string.IsNullOrEmpty(resource))
			{
				return name;
			}
			// Formatting only when arguments are given leaves braces in a resource without
			// arguments untouched. When arguments are given, a null culture makes string.Format
			// use the current culture.
			if ((args != null) && (args.Length > 0))
			{
				return string.Format(culture, resource, args);
			}
			return resource;
		}

		public static string GetString(string name)
		{
			return SR.GetString(null, name);
		}

		public static string GetString(CultureInfo culture, string name)
		{
			SR resourceManager = SR.GetLoader();
			if (resourceManager == null)
			{
				return null;
			}
			string resource = resourceManager.resources.GetString(name, culture);
			if (string.IsNullOrEmpty(resource))
			{
				return name;
			}
			return resource;
		}
	}
}
