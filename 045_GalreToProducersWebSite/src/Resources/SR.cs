namespace GalreTo.Producers.WebSite.Resources
{
    /// <summary>
    ///   Provides strongly-typed Ressources => strings for CodeFluent.Producers.WebSite.dll by digging into the resource data table.
    /// </summary>
    /// <remarks>This class has been generated automatically, do not edit it</remarks>
	internal sealed class SR
	{
		private static SR loader;

		private global::System.Resources.ResourceManager resources;

		private SR()
		{
			resources = new global::System.Resources.ResourceManager(global::System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".Resources.Strings", GetType().Module.Assembly);
		}

		private static SR GetLoader()
		{
			if (loader == null)
			{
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

		/// <summary>
		///   Localizes the text in the specified resource key.
		/// </summary>
		/// <param name="name">Key corresponding to the the resource to localize.</param>
		/// <param name="args">Array that provides value for format arguments to be used in the localized string.</param>
		/// <returns>Returns a localized string.</returns>
		/// <remarks>This function guarantees that the text returned is the value associated with the key only if the key exists in the resource file. If the key
		/// does not exist in the resource file, the value returned from the function is the key."name".</remarks>
		public static string GetString(string name, params object[] args)
		{
			return GetString(null, name, args);
		}
		/// <summary>
		///   Localizes the text in the specified resource key.
		/// </summary>
		/// <param name="name">Key corresponding to the the resource to localize.</param>
		/// <param name="arg0">1st argument of the formatting string.</param>
		/// <returns>Returns a localized string formated with the argument.</returns>
		/// <remarks>This function guarantees that the text returned is the value associated with the key only if the key exists in the resource file. If the key
		/// does not exist in the resource file, the value returned from the function is the key."name".</remarks>
		public static string GetString(string name, object arg0)
		{
			return GetString(null, name, new object[] { arg0 });
		}
		/// <summary>
		///   Localizes the text in the specified resource key.
		/// </summary>
		/// <param name="name">Key corresponding to the the resource to localize.</param>
		/// <param name="arg0">1st argument of the formatting string.</param>
		/// <param name="arg1">2nd argument of the formatting string.</param>
		/// <returns>Returns a localized string formated with the arguments.</returns>
		/// <remarks>This function guarantees that the text returned is the value associated with the key only if the key exists in the resource file. If the key
		/// does not exist in the resource file, the value returned from the function is the key."name".</remarks>
		public static string GetString(string name, object arg0, object arg1)
		{
			return GetString(null, name, new object[] { arg0, arg1 });
		}
		/// <summary>
		///   Localizes the text in the specified resource key.
		/// </summary>
		/// <param name="name">Key corresponding to the the resource to localize.</param>
		/// <param name="arg0">1st argument of the formatting string.</param>
		/// <param name="arg1">2nd argument of the formatting string.</param>
		/// <param name="arg2">3rd argument of the formatting string.</param>
		/// <returns>Returns a localized string formated with the arguments.</returns>
		/// <remarks>This function guarantees that the text returned is the value associated with the key only if the key exists in the resource file. If the key
		/// does not exist in the resource file, the value returned from the function is the key."name".</remarks>
		public static string GetString(string name, object arg0, object arg1, object arg2)
		{
			return GetString(null, name, new object[] { arg0, arg1, arg2 });
		}
		/// <summary>
		///   Localizes the text in the specified resource key.
		/// </summary>
		/// <param name="name">Key corresponding to the the resource to localize.</param>
		/// <param name="arg0">1st argument of the formatting string.</param>
		/// <param name="arg1">2nd argument of the formatting string.</param>
		/// <param name="arg2">3rd argument of the formatting string.</param>
		/// <param name="arg3">4th argument of the formatting string.</param>
		/// <returns>Returns a localized string formated with the arguments.</returns>
		/// <remarks>This function guarantees that the text returned is the value associated with the key only if the key exists in the resource file. If the key
		/// does not exist in the resource file, the value returned from the function is the key."name".</remarks>
		public static string GetString(string name, object arg0, object arg1, object arg2, object arg3)
		{
			return GetString(null, name, new object[] { arg0, arg1, arg2, arg3 });
		}
		/// <summary>
		///   Localizes the text in the specified resource key with a perticular culture.
		/// </summary>
		/// <param name="culture">A specific culture to use.</param>
		/// <param name="name">Key corresponding to the the resource to localize.</param>
		/// <param name="arg0">1st argument of the formatting string.</param>
		/// <returns>Returns a localized string formated with the arguments.</returns>
		/// <remarks>This function guarantees that the text returned is the value associated with the key only if the key exists in the resource file. If the key
		/// does not exist in the resource file, the value returned from the function is the key."name".</remarks>
		public static string GetString(System.Globalization.CultureInfo culture, string name, object arg0)
		{
			return GetString(culture, name, new object[] { arg0 });
		}
		/// <summary>
		///   Localizes the text in the specified resource key with a perticular culture.
		/// </summary>
		/// <param name="culture">A specific culture to use.</param>
		/// <param name="name">Key corresponding to the the resource to localize.</param>
		/// <param name="arg0">1st argument of the formatting string.</param>
		/// <param name="arg1">2nd argument of the formatting string.</param>
		/// <returns>Returns a localized string formated with the arguments.</returns>
		/// <remarks>This function guarantees that the text returned is the value associated with the key only if the key exists in the resource file. If the key
		/// does not exist in the resource file, the value returned from the function is the key."name".</remarks>
		public static string GetString(System.Globalization.CultureInfo culture, string name, object arg0, object arg1)
		{
			return GetString(culture, name, new object[] { arg0, arg1 });
		}
		/// <summary>
		///   Localizes the text in the specified resource key with a perticular culture.
		/// </summary>
		/// <param name="culture">A specific culture to use.</param>
		/// <param name="name">Key corresponding to the the resource to localize.</param>
		/// <param name="arg0">1st argument of the formatting string.</param>
		/// <param name="arg1">2nd argument of the formatting string.</param>
		/// <param name="arg2">3rd argument of the formatting string.</param>
		/// <returns>Returns a localized string formated with the arguments.</returns>
		/// <remarks>This function guarantees that the text returned is the value associated with the key only if the key exists in the resource file. If the key
		/// does not exist in the resource file, the value returned from the function is the key."name".</remarks>
		public static string GetString(System.Globalization.CultureInfo culture, string name, object arg0, object arg1, object arg2)
		{
			return GetString(culture, name, new object[] { arg0, arg1, arg2 });
		}
		/// <summary>
		///   Localizes the text in the specified resource key with a perticular culture.
		/// </summary>
		/// <param name="culture">A specific culture to use.</param>
		/// <param name="name">Key corresponding to the the resource to localize.</param>
		/// <param name="arg0">1st argument of the formatting string.</param>
		/// <param name="arg1">2nd argument of the formatting string.</param>
		/// <param name="arg2">3rd argument of the formatting string.</param>
		/// <param name="arg3">4th argument of the formatting string.</param>
		/// <returns>Returns a localized string formated with the arguments.</returns>
		/// <remarks>This function guarantees that the text returned is the value associated with the key only if the key exists in the resource file. If the key
		/// does not exist in the resource file, the value returned from the function is the key."name".</remarks>
		public static string GetString(System.Globalization.CultureInfo culture, string name, object arg0, object arg1, object arg2, object arg3)
		{
			return GetString(culture, name, new object[] { arg0, arg1, arg2, arg3 });
		}
		/// <summary>
		///   Localizes the text in the specified resource key with a perticular culture.
		/// </summary>
		/// <param name="culture">A specific culture to use.</param>
		/// <param name="name">Key corresponding to the the resource to localize.</param>
		/// <param name="args">Array that provides value for format arguments to be used in the localized string.</param>
		/// <returns>Returns a localized string formated with the arguments.</returns>
		/// <remarks>This function guarantees that the text returned is the value associated with the key only if the key exists in the resource file. If the key
		/// does not exist in the resource file, the value returned from the function is the key."name".</remarks>
		public static string GetString(System.Globalization.CultureInfo culture, string name, params object[] args)
		{
			SR loader = GetLoader();
			if (loader == null)
			{
				return null;
			}

			string value = loader.resources.GetString(name, culture);

			if (string.IsNullOrEmpty(value))
			{
				return name;
			}

			if ((args != null) && (args.Length > 0))
			{
				return string.Format(culture, value, args);
			}

			return value;
		}

		/// <summary>
		///   Localizes the text in the specified resource key.
		/// </summary>
		/// <param name="name">Key corresponding to the the resource to localize.</param>
		/// <returns>Returns localized string.</returns>
		/// <remarks>This function guarantees that the text returned is the value associated with the key only if the key exists in the resource file. If the key
		/// does not exist in the resource file, the value returned from the function is the key."name".</remarks>
		public static string GetString(string name)
		{
			return GetString(null, name);
		}

		/// <summary>
		///   Localizes the text in the specified resource key with a particular culture.
		/// </summary>
		/// <param name="culture">A specifical culture to use.</param>
		/// <param name="name">Key corresponding to the the resource to localize.</param>
		/// <returns>Returns localized string.</returns>
		/// <remarks>This function guarantees that the text returned is the value associated with the key only if the key exists in the resource file. If the key
		/// does not exist in the resource file, the value returned from the function is the key."name".</remarks>
		public static string GetString(System.Globalization.CultureInfo culture, string name)
		{
			SR loader = GetLoader();
			if (loader == null)
			{
				return null;
			}

			string value = loader.resources.GetString(name, culture);

			if (string.IsNullOrEmpty(value))
			{
				return name;
			}

			return value;
		}
	}
}
