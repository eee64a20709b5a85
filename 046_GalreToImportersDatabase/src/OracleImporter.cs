using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using GalreTo.Model;
using GalreTo.Runtime.Database.Management;
using GalreTo.Runtime.Utilities;
using System.Xml;
using GalreTo.Runtime.Database;
using GalreTo.Model.Common;
using GalreTo.Runtime.Database.Management.Oracle;

namespace GalreTo.Importers.Database
{
	/// <summary>
	/// Represents a Oracle database importer.
	/// </summary>
	[DisplayName(@"Oracle 10g or higher database")]
	[Description(@"Requires a valid OCI (Oracle Call Interface) installation.")]
	public class OracleImporter : DatabaseImporter
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="OracleImporter"/> class.
		/// </summary>
		public OracleImporter()
		{
			// The standard Oracle mappers are registered in the constructor, so every new instance
			// starts with them.
			TypeMapper[] typeMappers = GetStandardTypeMappers();
			foreach (TypeMapper mapper in typeMappers)
			{
				AddTypeMapper(mapper);
			}
		}

		///<summary>
		/// Gets standard type mappers.
		///</summary>
		public static TypeMapper[] GetStandardTypeMappers()
		{
			List<TypeMapper> mappers = new List<TypeMapper>();
			mappers.Add(new TypeMapper("BFILE", "file"));
			mappers.Add(new TypeMapper("CLOB", "blob"));
			mappers.Add(new TypeMapper("NCLOB", "blob"));
			mappers.Add(new TypeMapper("BLOB", "blob"));
			mappers.Add(new TypeMapper("LONG RAW", "blob"));
			// RAW(16) maps to guid because a GUID is 16 bytes. Other RAW sizes are not matched
			// here.
			mappers.Add(new TypeMapper("RAW(16)", "guid"));
			return mappers.ToArray();
		}

		/// <summary>
		/// Adds a producer.
		/// </summary>
		protected override void AddProducer()
		{
			// No second producer is added when one named "Oracle Database" exists. A null unique
			// name means none could be made, so nothing is added.
			if (ProducerExists(@"Oracle Database"))
				return;

			string name = GetUniqueProducerName(@"Oracle Database");
			if (name == null)
				return;

			this.Producer = new Producer();
			this.Producer.Name = name;
			this.Producer.TypeName = @"GalreTo.Producers.Database.Oracle.OracleProducer, GalreTo.Producers.Database";
			this.ModelProject.Producers.Add(this.Producer);

			XmlElement element = this.Producer.GetChildConfigurationElement();
			// set the default connection string
			if (string.Compare(this.ConnectionString, this.ModelProject.DefaultConnectionString, StringComparison.OrdinalIgnoreCase) != 0)
			{
				XmlUtilities.SetAttribute(element, @"connectionString", this.ConnectionString);
			}
		}

		/// <summary>
		/// On attributes writing.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The event data.</param>
		protected override void OnModelProjectWritingAttributes(object sender, XmlWriteEventArgs e)
		{
			base.OnModelProjectWritingAttributes(sender, e);

			// xmlns:cfoi
			if (string.IsNullOrEmpty(e.Writer.LookupPrefix(Constants.OracleImporterNamespaceUri)))
				e.Writer.WriteAttributeString(@"xmlns", Constants.OracleImporterNamespacePrefix, null, Constants.OracleImporterNamespaceUri);
		}

		/// <summary>
		/// Adds the property.
		/// </summary>
		/// <param name="column">The column to add.</param>
		/// <param name="newProperty">The new property.</param>
		/// <param name="type">The type of the property.</param>
		protected override void AddProperty(GalreTo.Runtime.Database.Management.Column column, GalreTo.Model.Property newProperty, GalreToMapType type)
		{
			if (column == null)
				return;

			// This cast throws InvalidCastException for a column that is not an Oracle column.
			GalreTo.Runtime.Database.Management.Oracle.Column c = (GalreTo.Runtime.Database.Management.Oracle.Column)column;

			// The raw Oracle type text is kept as a namespaced attribute on the property.
			XmlUtilities.SetAttribute(newProperty.Element, @"dataType", Constants.OracleImporterNamespaceUri, c.GalreToType.DataType);
		}

		/// <summary>
		/// Maps a CodeFluent type.
		/// </summary>
		protected override string MapDataTypeType(GalreToMapType type)
		{
			if (type == null)
				throw new ArgumentNullException(@"type");
			if (type.DataType == null)
				return null;

			// The scale stays -1 when none is given. So NUMBER(8) goes to the fractional branch
			// and gives "double", while NUMBER(8,0) gives "int".
			int scale = -1;
			// The upper-cased copy is used only for matching. Non-NUMBER types return the original
			// text and casing.
			string dType = type.DataType.ToUpperInvariant();
			if (dType.StartsWith("NUMBER"))
			{
				dType = dType.Replace("NUMBER", "").Replace("(", "").Replace(")", "");
				List<int> numbers = ConvertUtilities.SplitToList<int>(dType, ',');
				// If no digits are left, for example plain NUMBER, the original type text is
				// returned unchanged.
				if (numbers.Count == 0)
					return type.DataType;
				int precision = numbers[0];
				if (numbers.Count > 1)
					scale = numbers[1];

				if (scale == 0)
				{
					// Precision limits: under 5 gives short, under 10 int, under 19 long.
					// NUMBER(20,0) falls through to decimal.
					if (precision < 5)
						return "short";
					if (precision < 10)
						return "int";
					if (precision < 19)
						return "long";
				}
				else
				{
					// This branch handles a nonzero or missing scale. Under 7 digits gives float,
					// under 16 double; NUMBER(20,2) gives decimal.
					if (precision < 7)
						return "float";
					if (precision < 16)
						return "double";
				}

				return "decimal";
			}
			return type.DataType;
		}

		/// <summary>
		/// When overriden in a derived class, gets the qualified database .NET type.
		/// </summary>
		/// <value>The assembly qualified type name.</value>
		public override string DatabaseTypeName
		{
			get
			{
				return typeof(GalreTo.Runtime.Database.Management.Oracle.Database).AssemblyQualifiedName;
			}
			set
			{
			}
		}
	}
}
