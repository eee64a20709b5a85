namespace GalreTo.Model.Persistence
{
	using GalreTo.Runtime;
	using System;
	using System.Collections.Generic;
	using System.Xml;
	using GalreTo.Model.Common.Design;
	using System.Reflection;
	using GalreTo.Model.Common;
	using System.Text;	using GalreTo.Runtime.Utilities;
	using SytaRa.License;
	using 			GalreTo.Model.Design;using System.Text.RegularExpressions;
	using GalreTo.Model.Common.Naming;
	using System.ComponentModel;
	
	/// <summary>
	/// Represents an index. 
	/// </summary>
	[TypeConverter(typeof(ModelTypeConverter))]
	[ModelPropertyTab]
	public sealed class Index : IDisplayNamedObject, IFullNamedObject, IShortNamedObject, IKeyable<string>, IFormattable
	{
		/// <summary>
		/// Represents the identifier prefix for an index.
		/// </summary>
		private const string IdenfierPattern = "ID";

		///<summary>
		///Full name
		///</summary>
		[NonSerialized()]
		private string fullName;

		///<summary>
		///Short name
		///</summary>
		[NonSerialized()]
		private string shortName;

		///<summary>
		///Document element.
		///</summary>
		[NonSerialized()]
		private XmlElement[] elements;

		///<summary>
		///Table.
		///</summary>
		private Table table;

		///<summary>
		///Columns.
		///</summary>
		private ColumnCollection columns;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="Index"/> class.
		/// </summary>
		/// <param name="table">The table.</param>
		internal Index(Table table)
		{
			this.Table = table;
			this.Columns = new ColumnCollection(null);
		}

		/// <summary>
		/// Gets or sets the table.
		/// </summary>
		/// <value>The table.</value>
		[DisplayName("Table"), Category("Persistence"), ModelLevel(ModelLevel.Required)]
		public Table Table
		{
			get
			{
				return this.table;
			}

			private set
			{
				this.table = value;
			}
		}

		/// <summary>
		/// Gets or sets the full name.
		/// </summary>
		/// <value>The full name.</value>
		[DisplayName("Full Name"), Category("Persistence"), ModelLevel(ModelLevel.Required)]
		public string FullName
		{
			get
			{
				// The naming convention is asked first; the built-in GetFullName is the fallback
				// only when it returns null. The result is cached, so later changes to the table
				// or columns are not reflected.
				return this.fullName ?? (this.fullName = this.Table.Database.Project.NamingConvention.GetFullName((IFullNamedObject)this, null) ?? GetFullName());
			}

			// Assignments are ignored; the full name is always derived and cached by the getter.
			set
			{
			}
		}

		/// <summary>
		/// Builds the prefix, then the table name, then each column name in collection order, each
		/// preceded by the project's separator character. With columns A and B on table T the
		/// result is prefix, separator, T, separator, A, separator, B.
		/// </summary>
		internal string GetFullName()
		{
			string result = Handler.GetValue<string>(2247, Assembly.GetExecutingAssembly());

			// An index without columns has no name to build, so this is treated as an internal
			// error rather than returning a bare table name.
			if (this.Columns.Count == 0)
			{
				throw new CodeFluentInternalException();
			}
			result += this.Table.Database.Project.PersistenceTableIdentifierSeparatorChar + this.Table.Name;
			foreach (Column c in this.Columns)
				result += this.Table.Database.Project.PersistenceTableIdentifierSeparatorChar + c.Name;
			return result;
		}

		/// <summary>
		/// Gets the display name, only used for debugging purpose.
		/// </summary>
		/// <value>The display name.</value>
		[Description("Defines this index display name. Used mostly for debugging purposes."), DisplayName("Display Name"), Category("Document Object Model"), ModelLevel(ModelLevel.Needed)]
		public string DisplayName
		{
			get
			{
				// The display name is rebuilt on every call and never cached, unlike the full and
				// short names.
				StringBuilder sb = new StringBuilder(Handler.GetValue<string>(344, Assembly.GetExecutingAssembly()));
				sb.Append(this.Table.DisplayName);
				sb.Append(Handler.GetValue<string>(381, Assembly.GetExecutingAssembly()));
				bool bFirst = true;
				foreach (Column c in this.Columns)
				{
					// The separator goes between column names only, never before the first one.
					if (!bFirst)
					{
						sb.Append(Handler.GetValue<string>(1597, Assembly.GetExecutingAssembly()));
					}
					else
					{
						bFirst = false;
					}
					sb.Append(c.DisplayName);
				}
				return sb.ToString();
			}
		}

		/// <summary>
		/// Same layout as GetFullName but with short names. Here the table part is appended before
		/// the empty-columns check, which still throws before anything is returned.
		/// </summary>
		internal string GetShortName()
		{
			string result = Handler.GetValue<string>(2247, Assembly.GetExecutingAssembly());

			result += this.Table.Database.Project.PersistenceTableIdentifierSeparatorChar + this.Table.ShortName;
			if (this.Columns.Count == 0)
			{
				throw new CodeFluentInternalException();
			}
			foreach (Column c in this.Columns)
				result += this.Table.Database.Project.PersistenceTableIdentifierSeparatorChar + c.ShortName;
			return result;
		}

		/// <summary>
		/// Gets or sets the short name.
		/// </summary>
		/// <value>The short name.</value>
		[DisplayName("Short Name"), Category("Persistence"), ModelLevel(ModelLevel.Required)]
		public string ShortName
		{
			get
			{
				// Cached after the first call, with the naming convention taking precedence over
				// GetShortName.
				return this.shortName ?? (this.shortName = this.Table.Database.Project.NamingConvention.GetShortName((IShortNamedObject)this, null) ?? GetShortName());
			}
		}

		/// <summary>
		/// Gets the columns.
		/// </summary>
		/// <value>The columns.</value>
		[DisplayName("Columns"), Category("Persistence"), ModelLevel(ModelLevel.Required)]
		public ColumnCollection Columns
		{
			get
			{
				return this.columns;
			}
			private set
			{
				this.columns = value;
			}
		}

		/// <summary>
		/// Gets the elements.
		/// </summary>
		/// <value>The elements.</value>
		[Browsable(false)]
		public XmlElement[] Elements
		{
			get
			{
				// Built once and cached; columns added afterwards are not picked up. Columns
				// without a property contribute nothing, so the array can be shorter than Columns
				// or empty.
				if (this.elements == null)
				{
					List<XmlElement> result = new List<XmlElement>();
					foreach (Column c in this.Columns)
					{
						if (c.Property != null)
						{
							result.Add(c.Property.Element);
						}
					}
					this.elements = result.ToArray();
				}
				return this.elements;
			}
		}

		#region IFormattable Members

		/// <summary>
		/// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
		/// </summary>
		/// <param name="format">The format.</param>
		/// <param name="formatProvider">The format provider.</param>
		/// <returns>
		/// A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
		/// </returns>
		public string ToString(string format, IFormatProvider formatProvider)
		{
			if (String.IsNullOrEmpty(format))
				return this.ToString();

			return ConvertUtilities.Format(this, format, formatProvider);
		}
		#endregion

		#region IKeyable<string> Membres

		/// <summary>
		/// The collection key is the full name, so reading it fixes the cached name.
		/// </summary>
		string IKeyable<string>.Key
		{
			get
			{
				return this.FullName;
			}
		}

		event EventHandler<KeyChangedEventArgs<string>> IKeyable<string>.KeyChanged
		{
			// The key is never reported as changed, so the collection does not re-key an index.
			add { }
			remove { }
		}

		#endregion
	}
}
