using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using GalreTo.Importers.Database.Resources;
using GalreTo.Model;
using GalreTo.Model.Import;
using GalreTo.Model.Packaging;
using GalreTo.Runtime.Database.Management;
using GalreTo.Runtime.Utilities;
using DbDatabase = GalreTo.Runtime.Database.Management.Database;
using ModelEntity = GalreTo.Model.Entity;
using ModelProperty = GalreTo.Model.Property;

namespace GalreTo.Importers.Database
{
	/// <summary>
	/// Base for the importers that read a database schema (or a schema-like model file) through a
	/// GalreTo.Runtime.Database management class and write one entity per table into the target part.
	/// </summary>
	/// <remarks>
	/// Settings are public read/write properties so the importer round-trips through XmlSerializer;
	/// the designer copies its DatabaseImporterDescriptor onto them by name.
	/// </remarks>
	public abstract class DatabaseImporter : Importer
	{
		private readonly List<TypeMapper> _typeMappers = new List<TypeMapper>();
		private readonly Dictionary<string, ModelEntity> _entities = new Dictionary<string, ModelEntity>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, ModelProperty> _columnProperties = new Dictionary<string, ModelProperty>(StringComparer.OrdinalIgnoreCase);
		private readonly List<ModelProperty> _relationProperties = new List<ModelProperty>();
		private readonly List<ProjectPart> _typeParts = new List<ProjectPart>();
		private string _databaseTypeName;
		private CultureInfo _culture;

		/// <summary>
		/// Initializes a new instance of the <see cref="DatabaseImporter"/> class.
		/// </summary>
		protected DatabaseImporter()
		{
			// Same defaults as the designer's DatabaseImporterDescriptor.
			KeyFormat = "{0}Id";
			GeneratedKeyFormat = "{0}Id";
			CreatePrimaryKeyColumn = true;
			SchemaIsNamespace = true;
			EnablePrimaryKeyPromotion = true;
		}

		#region settings

		/// <summary>
		/// Gets or sets the assembly qualified name of the management database class (a
		/// GalreTo.Runtime.Database.Management.Database) or one of its well known short names.
		/// </summary>
		public virtual string DatabaseTypeName
		{
			get { return _databaseTypeName; }
			set { _databaseTypeName = value; }
		}

		public virtual string ConnectionString { get; set; }

		public virtual string KeyFormat { get; set; }

		public virtual string GeneratedKeyFormat { get; set; }

		public virtual bool CreatePrimaryKeyColumn { get; set; }

		public virtual bool EnablePrimaryKeyPromotion { get; set; }

		public virtual bool SchemaIsNamespace { get; set; }

		public virtual string SchemaFilters { get; set; }

		public virtual string TableFullNameFilters { get; set; }

		public virtual string TableFilters { get; set; }

		public virtual string ColumnFilters { get; set; }

		public virtual string RestrictToSchemas { get; set; }

		public virtual string TableNames { get; set; }

		public virtual KeyChooser[] KeyChoosers { get; set; }

		public virtual ColumnTypeMapper[] ColumnTypeMappers { get; set; }

		public virtual NameFormatter[] TableFormatters { get; set; }

		public virtual NameFormatter[] ColumnFormatters { get; set; }

		public virtual NameFormatter[] CommonFormatters { get; set; }

		/// <summary>
		/// Gets or sets the type mappers; the SQL Server and Oracle importers start with their standard ones.
		/// </summary>
		public virtual TypeMapper[] TypeMappers
		{
			get { return _typeMappers.ToArray(); }
			set
			{
				_typeMappers.Clear();
				if (value != null)
				{
					_typeMappers.AddRange(value);
				}
			}
		}

		/// <summary>
		/// Gets or sets the attributes applied to the model project.
		/// </summary>
		public virtual Project Project { get; set; }

		/// <summary>
		/// Gets or sets the attributes applied to every imported entity.
		/// </summary>
		public virtual Entity Entity { get; set; }

		/// <summary>
		/// Gets or sets the attributes applied to every imported property.
		/// </summary>
		public virtual Property Property { get; set; }

		/// <summary>
		/// Gets the model project of the target part.
		/// </summary>
		[XmlIgnore]
		[Browsable(false)]
		public GalreTo.Model.Project ModelProject
		{
			get { return TargetPart != null ? TargetPart.Package.Project : null; }
		}

		/// <summary>
		/// Gets or sets the producer added by <see cref="AddProducer"/>, if any.
		/// </summary>
		[XmlIgnore]
		[Browsable(false)]
		public Producer Producer { get; protected set; }

		#endregion

		/// <summary>
		/// Adds a type mapper; one already there for the same data type (case-insensitive) is replaced.
		/// </summary>
		public void AddTypeMapper(TypeMapper typeMapper)
		{
			if (typeMapper == null)
				throw new ArgumentNullException("typeMapper");

			_typeMappers.RemoveAll(m => string.Compare(m.DataType, typeMapper.DataType, StringComparison.OrdinalIgnoreCase) == 0);
			_typeMappers.Add(typeMapper);
		}

		/// <summary>
		/// Removes quoting brackets and quotes from a table name, e.g. "[dbo].[Orders]" gives "dbo.Orders".
		/// Null, empty or blank names give null.
		/// </summary>
		public static string NormalizeTableName(string name)
		{
			if (name == null)
				return null;

			StringBuilder sb = new StringBuilder(name.Length);
			foreach (char c in name)
			{
				if (c != '[' && c != ']' && c != '"' && c != '`')
				{
					sb.Append(c);
				}
			}
			string normalized = sb.ToString().Trim();
			return normalized.Length == 0 ? null : normalized;
		}

		/// <summary>
		/// Imports the database tables as entities of the target part.
		/// </summary>
		/// <returns><c>false</c> if an Importing handler cancelled the import; otherwise <c>true</c>.</returns>
		public override bool ImportProject()
		{
			if (string.IsNullOrEmpty(ConnectionString))
				throw new CodeFluentDatabaseImporterException(SR.GetString("unspecifiedParameter", "ConnectionString"));
			if (string.IsNullOrEmpty(DatabaseTypeName))
				throw new CodeFluentDatabaseImporterException(SR.GetString("unspecifiedParameter", "DatabaseTypeName"));
			if (TargetPart == null)
				throw new CodeFluentDatabaseImporterException(SR.GetString("unspecifiedParameter", "DefaultNamespace"));

			_entities.Clear();
			_columnProperties.Clear();
			_relationProperties.Clear();
			_typeParts.Clear();
			_culture = new CultureInfo(CultureName);

			if (!OnImporting(VerbosityLevel.High, "Importing from database type '" + DatabaseTypeName + "'"))
				return false;

			DbDatabase database = DbDatabase.Get(DatabaseTypeName, ConnectionString);
			OnDatabaseConnect(database);

			if (Project != null)
			{
				Project.SetAttributes(_culture, ModelProject);
			}

			List<KeyValuePair<Table, ModelEntity>> imported = new List<KeyValuePair<Table, ModelEntity>>();
			foreach (Table table in database.Tables)
			{
				if (MaxEntities > 0 && imported.Count >= MaxEntities)
					break;

				if (!MustImport(table))
				{
					OnImporting(VerbosityLevel.DetailedSchemaDescription, "Table '" + table.FullName + "' is filtered out.");
					continue;
				}

				if (!OnImporting(VerbosityLevel.Normal, "Importing table '" + table.FullName + "'"))
					return false;

				ModelEntity entity = ImportEntity(table);
				_entities[TableKey(table)] = entity;
				imported.Add(new KeyValuePair<Table, ModelEntity>(table, entity));
			}

			// Relations are resolved once every entity exists, since a key can point at a table
			// imported later.
			foreach (KeyValuePair<Table, ModelEntity> pair in imported)
			{
				if (!ImportRelations(pair.Key, pair.Value))
					return false;
			}

			if (MaxInstances > 0)
			{
				foreach (KeyValuePair<Table, ModelEntity> pair in imported)
				{
					if (!ImportInstances(database, pair.Key, pair.Value))
						return false;
				}
			}

			if (AddProducerToProject)
			{
				AddProducer();
			}

			if (SaveParts)
			{
				OnImporting(VerbosityLevel.High, "Saving to target part (" + imported.Count + " entities) at '" + TargetPart.AbsoluteFilePath + "'");
				ModelProject.WritingAttributes += OnModelProjectWritingAttributes;
				XmlUtilities.SetAttribute(ModelProject.Element, "databaseTypeName", Constants.DatabaseImporterNamespaceUri, DatabaseTypeName);
				ProjectSaveOptions saveOptions = Project != null ? Project.SaveOptions : ProjectSaveOptions.Default;
				TargetPart.Save(null, null, saveOptions);
				foreach (ProjectPart part in _typeParts)
				{
					part.Save(null, null, saveOptions);
				}
				if (MaxInstances > 0 && InstancesTargetPart != null)
				{
					InstancesTargetPart.Save(null, null, InstancesTargetPartSaveFree ? saveOptions | ProjectSaveOptions.FreeFormat : saveOptions);
				}
			}
			return true;
		}

		#region overridables

		/// <summary>
		/// Adds the producer matching the database to the model project. The base adds none.
		/// </summary>
		protected virtual void AddProducer()
		{
		}

		/// <summary>
		/// Called once the management database object is created, before its tables are read.
		/// </summary>
		protected virtual void OnDatabaseConnect(DbDatabase database)
		{
			if (database == null)
				throw new ArgumentNullException("database");

			OnImporting(VerbosityLevel.DetailedSchemaDescription, "Database: '" + database.GetType().FullName + "'");
		}

		/// <summary>
		/// Declares the database importer namespace on the saved project element.
		/// </summary>
		protected virtual void OnModelProjectWritingAttributes(object sender, XmlWriteEventArgs e)
		{
			if (string.IsNullOrEmpty(e.Writer.LookupPrefix(Constants.DatabaseImporterNamespaceUri)))
				e.Writer.WriteAttributeString("xmlns", Constants.DatabaseImporterNamespacePrefix, null, Constants.DatabaseImporterNamespaceUri);
		}

		/// <summary>
		/// Determines whether a schema name stands for "no schema"; the base treats null and blank names so.
		/// </summary>
		protected virtual bool IsNullSchema(string schema)
		{
			return schema == null || schema.Trim().Length == 0;
		}

		/// <summary>
		/// Called once a property is complete; the base applies the property concept attributes.
		/// </summary>
		protected virtual void FinishProperty(Column column, ModelProperty property)
		{
			if (Property != null)
			{
				Property.SetAttributes(_culture, property);
			}
		}

		/// <summary>
		/// Called when a property has been created from a column and added to its entity.
		/// </summary>
		protected virtual void AddProperty(Column column, ModelProperty newProperty, GalreToMapType type)
		{
		}

		/// <summary>
		/// Gives the data type name looked up in the type mappers; the base uses the name the database spells.
		/// </summary>
		protected virtual string MapDataTypeType(GalreToMapType type)
		{
			if (type == null)
				throw new ArgumentNullException("type");

			return type.DataType;
		}

		#endregion

		#region producers

		/// <summary>
		/// Determines whether the model project has a producer of that name (case-insensitive).
		/// </summary>
		protected bool ProducerExists(string name)
		{
			foreach (Producer producer in ModelProject.Producers)
			{
				if (string.Compare(producer.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Gets the name itself, or the name followed by a number, that no producer uses yet; null if none is free.
		/// </summary>
		protected string GetUniqueProducerName(string name)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			for (int i = 0; i < 100; i++)
			{
				string candidate = i == 0 ? name : name + " " + i.ToString(CultureInfo.InvariantCulture);
				if (!ProducerExists(candidate))
					return candidate;
			}
			return null;
		}

		#endregion

		#region db -> model mapping

		private static string TableKey(Table table)
		{
			return NormalizeTableName(table.FullName);
		}

		private bool MustImport(Table table)
		{
			string schema = IsNullSchema(table.Schema) ? null : table.Schema;
			if (schema != null && Matches(SchemaFilters, schema))
				return false;

			if (!string.IsNullOrEmpty(RestrictToSchemas) && !ListContains(RestrictToSchemas, schema))
				return false;

			if (Matches(TableFilters, table.Name) || Matches(TableFullNameFilters, TableKey(table)))
				return false;

			if (!string.IsNullOrEmpty(TableNames))
				return ListContains(TableNames, table.Name) || ListContains(TableNames, TableKey(table));

			return true;
		}

		private static bool Matches(string patterns, string input)
		{
			if (string.IsNullOrEmpty(patterns) || input == null)
				return false;

			foreach (string pattern in patterns.Split(','))
			{
				if (pattern.Trim().Length > 0 && Regex.IsMatch(input, pattern.Trim(), RegexOptions.IgnoreCase))
					return true;
			}
			return false;
		}

		private static bool ListContains(string list, string name)
		{
			if (name == null)
				return false;

			foreach (string item in list.Split(','))
			{
				if (string.Compare(NormalizeTableName(item), name, StringComparison.OrdinalIgnoreCase) == 0)
					return true;
			}
			return false;
		}

		private ModelEntity ImportEntity(Table table)
		{
			string schema = IsNullSchema(table.Schema) ? null : table.Schema;

			ModelEntity entity = new ModelEntity();
			entity.Name = FormatName(table.Name, TableFormatters, true);
			if (schema != null)
			{
				entity.Schema = schema;
			}
			entity.Namespace = schema != null && SchemaIsNamespace ? DefaultNamespace + "." + FormatName(schema, null, false) : DefaultNamespace;
			if (entity.Name != table.Name)
			{
				entity.PersistenceName = table.Name;
			}
			ModelProject.Entities.Add(entity);
			SetPart(entity);

			foreach (Column column in table.Columns)
			{
				if (Matches(ColumnFilters, column.Name))
					continue;

				ImportProperty(table, entity, column);
			}

			ChooseKey(table, entity);

			if (Entity != null)
			{
				Entity.SetAttributes(_culture, entity);
			}
			return entity;
		}

		private void SetPart(ModelEntity entity)
		{
			if (!OnePartPerType)
			{
				entity.Part = TargetPart;
				return;
			}

			string format = string.IsNullOrEmpty(PartPerTypeFormat) ? "{0}" : PartPerTypeFormat;
			ProjectPart part = TargetPart.Package.CreatePart(string.Format(CultureInfo.InvariantCulture, format, entity.ClrFullTypeName) + PartsExtension);
			_typeParts.Add(part);
			entity.Part = part;
		}

		private void ImportProperty(Table table, ModelEntity entity, Column column)
		{
			ModelProperty property = new ModelProperty();
			property.Name = GetUniquePropertyName(entity, FormatName(column.Name, ColumnFormatters, false));
			if (property.Name != column.Name)
			{
				property.PersistenceName = column.Name;
			}

			TypeMapper mapper;
			property.TypeName = GetTypeName(table, column, out mapper);
			property.IsNullable = column.IsNullable;
			GalreToMapType type = column.GalreToType;
			if (type != null && type.ClrType == typeof(string) && column.MaxLength > 0 && column.MaxLength != int.MaxValue)
			{
				property.MaxLength = column.MaxLength;
			}
			if (column.IsIdentity)
			{
				property.IsPersistenceIdentity = true;
			}
			if (column.IsInPrimaryKey)
			{
				property.IsKey = true;
			}

			entity.Properties.Add(property);
			_columnProperties[TableKey(table) + "|" + column.Name] = property;
			AddProperty(column, property, type);

			if (mapper != null && mapper.AttributesList.Count > 0)
			{
				// A mapper's attributes are applied the way the property concept applies its own.
				Property mapperAttributes = new Property();
				mapperAttributes.Attributes = mapper.Attributes;
				mapperAttributes.SetAttributes(_culture, property);
			}

			FinishProperty(column, property);
		}

		private string GetTypeName(Table table, Column column, out TypeMapper mapper)
		{
			mapper = null;
			string typeName = GetColumnTypeName(table, column, true);
			if (typeName != null)
				return typeName;

			GalreToMapType type = column.GalreToType;
			if (type != null)
			{
				string dataType = MapDataTypeType(type);
				mapper = _typeMappers.Find(m => m.TypeName != null && string.Compare(m.DataType, dataType, StringComparison.OrdinalIgnoreCase) == 0);
				if (mapper != null)
					return mapper.TypeName;

				typeName = GetColumnTypeName(table, column, false);
				if (typeName != null)
					return typeName;

				// A data type the MapDataTypeType override changed is already a model type name.
				if (dataType != null && dataType != type.DataType)
					return dataType;

				if (type.ClrType != null)
					return type.ClrType.FullName;

				return dataType;
			}
			return GetColumnTypeName(table, column, false);
		}

		private string GetColumnTypeName(Table table, Column column, bool runBeforeTypeMappers)
		{
			if (ColumnTypeMappers == null)
				return null;

			foreach (ColumnTypeMapper mapper in ColumnTypeMappers)
			{
				if (mapper.RunBeforeTypeMappers != runBeforeTypeMappers || mapper.ColumnName == null || mapper.TypeName == null)
					continue;

				if (mapper.TableName != null && string.Compare(mapper.TableName, table.Name, StringComparison.OrdinalIgnoreCase) != 0 && string.Compare(mapper.TableName, TableKey(table), StringComparison.OrdinalIgnoreCase) != 0)
					continue;

				if (Regex.IsMatch(column.Name, mapper.ColumnName, mapper.RegexOptions))
					return mapper.TypeName;
			}
			return null;
		}

		private ModelProperty GetColumnProperty(Table table, Column column)
		{
			ModelProperty property;
			_columnProperties.TryGetValue(TableKey(table) + "|" + column.Name, out property);
			return property;
		}

		/// <summary>
		/// Key choosers win over the database key; without a key, a suitable column is promoted or a
		/// key property is created, as the settings allow.
		/// </summary>
		private void ChooseKey(Table table, ModelEntity entity)
		{
			if (KeyChoosers != null)
			{
				foreach (KeyChooser chooser in KeyChoosers)
				{
					if (chooser.EntityClrFullTypeName == null || chooser.PropertyName == null)
						continue;

					string typeName = string.Format(CultureInfo.InvariantCulture, chooser.EntityClrFullTypeName, DefaultNamespace);
					if (string.Compare(typeName, entity.ClrFullTypeName, StringComparison.OrdinalIgnoreCase) != 0)
						continue;

					ModelProperty chosen = entity.Properties[chooser.PropertyName];
					if (chosen == null)
					{
						OnImporting(VerbosityLevel.Normal, "Key chooser property '" + chooser.PropertyName + "' not found in entity '" + entity.ClrFullTypeName + "'.");
						continue;
					}

					foreach (ModelProperty property in entity.Properties)
					{
						property.IsKey = false;
					}
					chosen.IsKey = true;
					return;
				}
			}

			foreach (ModelProperty property in entity.Properties)
			{
				if (property.IsKey)
					return;
			}

			if (EnablePrimaryKeyPromotion)
			{
				ModelProperty promoted = null;
				foreach (Column column in table.Columns)
				{
					if (column.IsIdentity)
					{
						promoted = GetColumnProperty(table, column);
						break;
					}
				}
				if (promoted == null)
				{
					foreach (Key key in table.Keys)
					{
						if (key.IsUnique && key.Columns.Count == 1 && !key.Columns[0].IsNullable)
						{
							promoted = GetColumnProperty(table, key.Columns[0]);
							if (promoted != null)
								break;
						}
					}
				}
				if (promoted != null)
				{
					OnImporting(VerbosityLevel.Normal, "Property '" + promoted.Name + "' promoted as key of entity '" + entity.ClrFullTypeName + "'.");
					promoted.IsKey = true;
					return;
				}
			}

			if (CreatePrimaryKeyColumn)
			{
				ModelProperty key = new ModelProperty();
				key.Name = GetUniquePropertyName(entity, string.Format(CultureInfo.InvariantCulture, string.IsNullOrEmpty(GeneratedKeyFormat) ? "{0}Id" : GeneratedKeyFormat, entity.Name));
				key.TypeName = "int";
				key.IsKey = true;
				key.IsPersistenceIdentity = true;
				entity.Properties.Add(key);
				OnImporting(VerbosityLevel.Normal, "Key property '" + key.Name + "' created for entity '" + entity.ClrFullTypeName + "'.");
			}
		}

		private bool ImportRelations(Table table, ModelEntity entity)
		{
			if (KeepDeclaredRelations)
			{
				foreach (Key key in table.Keys)
				{
					// Only single-column foreign keys become relations.
					if (!key.IsForeign || key.ReferencedTable == null || key.Columns.Count != 1)
						continue;

					ModelProperty property = GetColumnProperty(table, key.Columns[0]);
					if (property == null || (property.IsKey && !KeepDeclaredKeyRelations))
						continue;

					ModelEntity target;
					if (!_entities.TryGetValue(TableKey(key.ReferencedTable), out target))
					{
						OnImporting(VerbosityLevel.Normal, "Foreign key '" + key.Name + "' references the table '" + key.ReferencedTable.FullName + "' which is not imported.");
						continue;
					}

					if (!OnImporting(VerbosityLevel.DetailedSchemaDescription, "Relation from '" + entity.ClrFullTypeName + "." + property.Name + "' to '" + target.ClrFullTypeName + "'"))
						return false;

					SetRelation(entity, property, target);
				}
			}

			if (GuessUndeclaredRelations && !string.IsNullOrEmpty(KeyFormat))
			{
				foreach (Column column in table.Columns)
				{
					ModelProperty property = GetColumnProperty(table, column);
					if (property == null || property.IsKey || _relationProperties.Contains(property))
						continue;

					// A column named after another entity's key format, e.g. "CustomerId" for the
					// entity "Customer", is taken as a reference to it.
					foreach (ModelEntity target in _entities.Values)
					{
						if (target != entity && string.Compare(column.Name, string.Format(CultureInfo.InvariantCulture, KeyFormat, target.Name), StringComparison.OrdinalIgnoreCase) == 0)
						{
							SetRelation(entity, property, target);
							break;
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Imports at most MaxInstances rows of the table as instances of its entity.
		/// </summary>
		private bool ImportInstances(DbDatabase database, Table table, ModelEntity entity)
		{
			if (!OnImporting(VerbosityLevel.Normal, "Importing instances of table '" + table.FullName + "'"))
				return false;

			// Only identifiers go into this select; the management class quotes the full name.
			DataTable rows = database.ToDataTable("select * from " + table.FullName);
			for (int i = 0; i < rows.Rows.Count && i < MaxInstances; i++)
			{
				Instance instance = entity.AddInstance(this, rows.Rows[i]);
				if (instance != null && InstancesTargetPart != null)
				{
					instance.Part = InstancesTargetPart;
				}
			}
			return true;
		}

		private void SetRelation(ModelEntity entity, ModelProperty property, ModelEntity target)
		{
			_relationProperties.Add(property);
			property.TypeName = target.ClrFullTypeName;
			if (!CreateRelatedProperties || entity.Set == null)
				return;

			ModelProperty related = new ModelProperty();
			related.Name = GetUniquePropertyName(target, Pluralize(entity.Name));
			related.TypeName = entity.Set.ClrFullTypeName;
			target.Properties.Add(related);
			property.SetRelation(related, RelationType.ManyToOne);
		}

		#endregion

		#region names

		private static string GetUniquePropertyName(ModelEntity entity, string name)
		{
			string unique = name;
			for (int i = 1; entity.Properties[unique] != null; i++)
			{
				unique = name + i.ToString(CultureInfo.InvariantCulture);
			}
			return unique;
		}

		/// <summary>
		/// Runs the specific then the common formatters, then camelizes, removes a plural (entities only)
		/// and makes the result a valid identifier.
		/// </summary>
		private string FormatName(string name, NameFormatter[] formatters, bool isEntity)
		{
			string result = ApplyFormatters(ApplyFormatters(name, formatters), CommonFormatters);
			if (CamelizeNames)
			{
				result = Camelize(result);
			}
			if (isEntity && RemovePlural)
			{
				result = RemovePluralSuffix(result);
			}
			return ToIdentifier(result);
		}

		private static string ApplyFormatters(string name, NameFormatter[] formatters)
		{
			if (formatters == null)
				return name;

			foreach (NameFormatter formatter in formatters)
			{
				if (formatter.Search != null && !formatter.Exclude(name))
				{
					name = Regex.Replace(name, formatter.Search, formatter.Replace ?? string.Empty, formatter.RegexOptions);
				}
			}
			return name;
		}

		/// <summary>
		/// "ORDER_DETAIL" and "order detail" give "OrderDetail"; mixed-case words keep their inner capitals.
		/// </summary>
		private static string Camelize(string name)
		{
			StringBuilder sb = new StringBuilder(name.Length);
			foreach (string word in name.Split(new char[] { '_', ' ', '-', '.' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string w = word.ToUpperInvariant() == word ? word.ToLowerInvariant() : word;
				sb.Append(ConvertUtilities.Capitalize(w));
			}
			return sb.Length == 0 ? name : sb.ToString();
		}

		private static string RemovePluralSuffix(string name)
		{
			if (name.EndsWith("ies", StringComparison.OrdinalIgnoreCase) && name.Length > 3)
				return name.Substring(0, name.Length - 3) + (char.IsUpper(name[name.Length - 1]) ? "Y" : "y");
			if (name.EndsWith("sses", StringComparison.OrdinalIgnoreCase) || name.EndsWith("xes", StringComparison.OrdinalIgnoreCase))
				return name.Substring(0, name.Length - 2);
			if (name.EndsWith("s", StringComparison.OrdinalIgnoreCase) && !name.EndsWith("ss", StringComparison.OrdinalIgnoreCase) && name.Length > 1)
				return name.Substring(0, name.Length - 1);
			return name;
		}

		private static string Pluralize(string name)
		{
			if (name.EndsWith("y", StringComparison.OrdinalIgnoreCase) && name.Length > 1 && "aeiouAEIOU".IndexOf(name[name.Length - 2]) < 0)
				return name.Substring(0, name.Length - 1) + "ies";
			if (name.EndsWith("s", StringComparison.OrdinalIgnoreCase) || name.EndsWith("x", StringComparison.OrdinalIgnoreCase) || name.EndsWith("ch", StringComparison.OrdinalIgnoreCase) || name.EndsWith("sh", StringComparison.OrdinalIgnoreCase))
				return name + "es";
			return name + "s";
		}

		private static string ToIdentifier(string name)
		{
			StringBuilder sb = new StringBuilder(name.Length + 1);
			foreach (char c in name)
			{
				sb.Append(char.IsLetterOrDigit(c) || c == '_' ? c : '_');
			}
			if (sb.Length == 0 || char.IsDigit(sb[0]))
			{
				sb.Insert(0, '_');
			}
			return sb.ToString();
		}

		#endregion
	}
}
