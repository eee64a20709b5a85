using System;
using System.ComponentModel;
using GalreTo.Model.Common.Naming;
using GalreTo.Runtime.Design;
using GalreTo.Model.Persistence;
using System.Collections;

namespace GalreTo.Model.Naming
{
	/// <summary>
	/// Implements a basic naming convention (name is based on Project.BaseName directly).
	/// </summary>
	[TypeConverter(typeof(NameTypeConverter))]
	public class BaseNamingConvention : INamingConvention, IProjectNamingConvention
	{
		#region Tokens
		/// <summary>
		/// The context key holding the base name.
		/// </summary>
		public const string BaseNameToken = "baseName";
		
		#endregion

		#region Fields
		/// <summary>
		/// Stays null until a caller sets Project; FormatNamingConvention and
		/// DecamelizeNamingConvention read settings through it, so they need it set before their
		/// first name lookup.
		/// </summary>
		private Project _project;
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the BaseNamingConvention class.
		/// </summary>
		public BaseNamingConvention()
		{
		}
		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the project the naming convention applies to.
		/// </summary>
		public Project Project
		{
			get
			{
				return _project;
			}
			set
			{
				_project = value;
			}
		}

		#endregion

		#region Implementation
		#region INamingConvention

		#region GetName

		/// <summary>
		/// Return the name of a persistence object based on the <see cref="BaseNameToken"/> context value.
		/// </summary>
		/// <param name="namingConvention">A naming convention to user to compute the name.</param>
		/// <param name="baseName">The base name to use (generally Project.BaseName).</param>
		/// <returns>The name.</returns>
		public static string GetName(INamingConvention namingConvention, string baseName)
		{
			// A null convention is rejected up front, while a null baseName is allowed and ends up
			// as a null value under BaseNameToken.
			if (namingConvention == null)
				throw new ArgumentNullException("namingConvention");

			// A fresh table per call holds only BaseNameToken, so the instance overload takes its
			// "no object" path and returns baseName, possibly reshaped by the convention.
			Hashtable ht = new Hashtable();
			ht.Add(BaseNameToken, baseName);
			
			// Passing null as the object makes the convention name the base itself rather than a
			// persistence object.
			return namingConvention.GetName(null, ht);
		}

		/// <summary>
		/// Return the name of a persistence object based on the <see cref="BaseNameToken"/> context value.
		/// </summary>
		/// <param name="obj">The object to name.</param>
		/// <param name="context">The context to use.</param>
		/// <returns>Its name.</returns>
		public virtual string GetName(INamedObject obj, IDictionary context)
		{
			// With no object, the name is just the string stored under BaseNameToken; a missing
			// context or a non-string value yields null.
			if (obj == null)
			{
				if (context == null)
					return null;
				string s = context[BaseNameToken] as string;
				if (s == null)
					return null;
				return s;
			}

			string s2 = null;

			// Only View, Table, Procedure, Column and Parameter are recognised, tested in this
			// order; any other object falls through and the method returns null.
			GalreTo.Model.Persistence.View v = obj as GalreTo.Model.Persistence.View;
			if (v != null)
				s2 = v.GetName(context);
			else
			{
				Table t = obj as Table;
				if (t != null)
					s2 = t.GetName(context);
				else
				{
					Procedure p = obj as Procedure;
					if (p != null)
					{
						string schema;
						string name;
						// Only the returned default name is used; the schema and bare name passed
						// back through the out arguments are dropped.
						s2 = p.GetDefaultName(context, out schema, out name);
					}
					else
					{
						Column c = obj as Column;
						if (c != null)
							s2 = c.GetName(context);
						else
						{
							Parameter pa = obj as Parameter;
							if (pa != null)
								s2 = pa.GetName(context);
						}
					}
				}
			}

			return s2;
		}
		#endregion

		#region GetShortName

		/// <summary>
		/// Return the short name of a persistence object based on the <see cref="BaseNameToken"/> context value.
		/// </summary>
		/// <param name="namingConvention">A naming convention to user to compute the name.</param>
		/// <param name="baseName">The base name to use (generally Project.BaseName).</param>
		/// <returns>The name.</returns>
		public static string GetShortName(INamingConvention namingConvention, string baseName)
		{
			if (namingConvention == null)
				throw new ArgumentNullException("namingConvention");

			// Same pattern as GetName: a one-entry context, so the instance overload returns the
			// base name.
			Hashtable ht = new Hashtable();
			ht.Add(BaseNameToken, baseName);

			return namingConvention.GetShortName(null, ht);
		}

		/// <summary>
		/// Return the short name of a persistence object based on the <see cref="BaseNameToken"/> context value.
		/// </summary>
		/// <param name="obj">The object to name.</param>
		/// <param name="context">The context to use.</param>
		/// <returns>Its short name.</returns>
		public virtual string GetShortName(IShortNamedObject obj, IDictionary context)
		{
			// With no object, the BaseNameToken string is returned, or null when the context is
			// missing or the value is not a string.
			if (obj == null)
			{
				if (context == null)
					return null;
				string s = context[BaseNameToken] as string;
				return s;
			}

			string s2 = null;
			// Only a Constraint has a short name here; every other object yields null.
			Constraint c = obj as Constraint;
			if (c != null)
				s2 = c.BuildShortName();

			return s2;
		}
		#endregion

		#region GetDisplayName

		/// <summary>
		/// Return the display name of a data object based on the <see cref="BaseNameToken"/> context value.
		/// </summary>
		/// <param name="namingConvention">A naming convention to user to compute the name.</param>
		/// <param name="baseName">The base name to use (generally Project.BaseName).</param>
		/// <returns>The name.</returns>
		public static string GetDisplayName(INamingConvention namingConvention, string baseName)
		{
			if (namingConvention == null)
				throw new ArgumentNullException("namingConvention");

			Hashtable ht = new Hashtable();
			ht.Add(BaseNameToken, baseName);

			return namingConvention.GetDisplayName(null, ht);
		}

		/// <summary>
		/// Return the display name of a data object.
		/// </summary>
		/// <param name="obj">The data object to name.</param>
		/// <param name="context">The context to use.</param>
		/// <returns>Its display name.</returns>
		public virtual string GetDisplayName(IDisplayNamedObject obj, IDictionary context)
		{
			// Besides the base-name case this convention never produces a display name, so any
			// real object yields null.
			if (obj == null)
			{
				if (context == null)
					return null;
				string s = context[BaseNameToken] as string;
				return s;
			}

			return null;
		}
		#endregion

		#region GetFullName
		/// <summary>
		/// Return the full name of a data object based on the <see cref="BaseNameToken"/> context value.
		/// </summary>
		/// <param name="namingConvention">A naming convention to user to compute the name.</param>
		/// <param name="baseName">The base name to use (generally Project.BaseName).</param>
		/// <returns>The name.</returns>
		public static string GetFullName(INamingConvention namingConvention, string baseName)
		{
			if (namingConvention == null)
				throw new ArgumentNullException("namingConvention");

			Hashtable ht = new Hashtable();
			ht.Add(BaseNameToken, baseName);

			return namingConvention.GetFullName(null, ht);
		}

		/// <summary>
		/// Return the full name of a data object based on the <see cref="BaseNameToken"/> context value.
		/// </summary>
		/// <param name="obj">The data object to name.</param>
		/// <param name="context">The context to use.</param>
		/// <returns>Its full name.</returns>
		public virtual string GetFullName(IFullNamedObject obj, IDictionary context)
		{
			if (obj == null)
			{
				if (context == null)
					return null;
				return context[BaseNameToken] as string;
			}

			string s = null;
			// Only a Constraint has a full name here; other objects yield null.
			Constraint c = obj as Constraint;
			if (c != null)
				s = c.BuildFullName();

			return s;
		}
		#endregion

		#region GetClrFullTypeName

		/// <summary>
		/// Gets the CLR full type name of a data object based on the <see cref="BaseNameToken"/> context value.
		/// </summary>
		/// <param name="namingConvention">A naming convention to user to compute the name.</param>
		/// <param name="baseName">The base name to use (generally Project.BaseName).</param>
		/// <returns>The name.</returns>
		public static string GetClrFullTypeName(INamingConvention namingConvention, string baseName)
		{
			if (namingConvention == null)
				throw new ArgumentNullException("namingConvention");

			Hashtable ht = new Hashtable();
			ht.Add(BaseNameToken, baseName);

			return namingConvention.GetClrFullTypeName(null, ht);
		}

		/// <summary>
		/// Gets the CLR full type name of a data object based on the <see cref="BaseNameToken"/> context value.
		/// </summary>
		/// <param name="obj">The data object to name.</param>
		/// <param name="context">The context to use.</param>
		/// <returns>Its CLR full type name.</returns>
		public virtual string GetClrFullTypeName(IClrFullTypeNamedObject obj, IDictionary context)
		{
			// Any non-null object yields null; only the base name is resolved.
			if (obj == null)
			{
				if (context == null)
					return null;

				string s = context[BaseNameToken] as string;
				if (s == null)
					return null;

				return s;
			}

			return null;
		}
		#endregion

		#region GetPersistenceName

		/// <summary>
		/// Return the persistence name of a data object based on the <see cref="BaseNameToken"/> context value.
		/// </summary>
		/// <param name="namingConvention">A naming convention to user to compute the name.</param>
		/// <param name="baseName">The base name to use (generally Project.BaseName).</param>
		/// <returns>The name.</returns>
		public static string GetPersistenceName(INamingConvention namingConvention, string baseName)
		{
			if (namingConvention == null)
				throw new ArgumentNullException("namingConvention");

			Hashtable ht = new Hashtable();
			ht.Add(BaseNameToken, baseName);
			
			return namingConvention.GetPersistenceName(null, ht);
		}

		/// <summary>
		/// Return the persistence name of a data object based on the <see cref="BaseNameToken"/> context value.
		/// </summary>
		/// <param name="obj">The data object to name.</param>
		/// <param name="context">The context to use.</param>
		/// <returns>Its persistence name.</returns>
		public virtual string GetPersistenceName(IPersistenceNamedObject obj, IDictionary context)
		{
			// Objects get no persistence name from this convention; only the base-name case
			// returns a value.
			if (obj == null)
			{
				if (context == null)
					return null;
				return context[BaseNameToken] as string;
			}

			return null;
		}
		#endregion

		#region GetPersistenceShortName

		/// <summary>
		/// Return the persistence short name of a data object based on the <see cref="BaseNameToken"/> context value.
		/// </summary>
		/// <param name="namingConvention">A naming convention to user to compute the name.</param>
		/// <param name="baseName">The base name to use (generally Project.BaseName).</param>
		/// <returns>The name.</returns>
		public static string GetPersistenceShortName(INamingConvention namingConvention, string baseName)
		{
			if (namingConvention == null)
				throw new ArgumentNullException("namingConvention");

			Hashtable ht = new Hashtable();
			ht.Add(BaseNameToken, baseName);
			
			return namingConvention.GetPersistenceShortName(null, ht);
		}

		/// <summary>
		/// Return the persistence name of a data object based on the <see cref="BaseNameToken"/> context value.
		/// </summary>
		/// <param name="obj">The data object to name.</param>
		/// <param name="context">The context to use.</param>
		/// <returns>Its persistence name.</returns>
		public virtual string GetPersistenceShortName(IPersistenceShortNamedObject obj, IDictionary context)
		{
			// As with GetPersistenceName, only the null-object base-name case returns a value.
			if (obj == null)
			{
				if (context == null)
					return null;
				return context[BaseNameToken] as string;
			}

			return null;
		}
		#endregion
		#endregion
		#endregion
	}
}
