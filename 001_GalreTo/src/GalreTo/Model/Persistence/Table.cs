/*
 * Builds the relational table model from a project's entities and many-to-many relations: columns,
 * primary key, foreign keys, unique constraints, indexes and bookkeeping columns, plus naming,
 * size estimates and source-location data. CreateFromEntity and CreateFromRelation are the entry
 * points. They share a caller-supplied Hashtable of tables keyed by name and a list of
 * PendingForeignKey entries that creation appends to, and they recurse into each other through
 * referenced entities. Each table is named, registered in the Hashtable, given key and non-key
 * columns, then a primary key and column short names, and only then added to Database.Tables.
 * CreateAscendencyForeignKeys, CreateUniqueConstraints and CreateIndexes are separate steps that
 * read columns and primary keys built earlier. Lookups such as GetForeignKey scan Constraints and
 * walk the base-table chain.
 */
namespace GalreTo.Model.Persistence
{
	using System;
	using SytaRa.License;
	using System.Collections;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;
	using System.Text;
	using System.Xml;
	using System.Globalization;
	using GalreTo.Model.Code;
	using GalreTo.Runtime;
	using GalreTo.Runtime.Utilities;
	using GalreTo.Model.Naming;
	using GalreTo.Model.Common;
	using GalreTo.Model.Common.Design;
	using GalreTo.Model.Common.Naming;
	using System.Diagnostics;
	using System.ComponentModel;

	/// <summary>
	/// A table comes from an entity (with _entity set) or from a many-to-many relation (with
	/// Relation set). That source drives the schema, XML elements and line information the table
	/// reports.
	/// </summary>
	[GalreTo.Model.Design.ModelPropertyTab]
	[TypeConverter(typeof(ModelTypeConverter))]
	[DebuggerDisplay("Name={Name} Entity={Entity.ClrFullTypeName} Schema={Schema}")]
	public class Table : INodeInfo, IDisplayNamedObject, IEditableNamedObject, IFullNamedObject, INamedObject, IShortNamedObject, IKeyable<string>, IEquivalent<Table>, IComparable<Table>, ICompatible, IXmlElementOwner, IComparable, IFormattable, IXmlLineInfo
	{
		/// <summary>
		/// Every collection is created here, so the creation methods and getters can add to them
		/// without null checks. Name keeps Node.UndefinedName until a creation method assigns the
		/// real name.
		/// </summary>
		public Table()
		{
			Indexes = new IndexCollection();
			Columns = new TableColumnCollection(this);
			RelationKeyColumns = new TableColumnCollection(this);
			RelationRelatedKeyColumns = new TableColumnCollection(this);
			Procedures = new ProcedureCollection();
			Constraints = new ConstraintCollection(this);
			Rows = new RowCollection(this);
			Name = Node.UndefinedName;
		}

		#region INotifyKeyChanged Members

		/// <summary>
		/// Backing delegate for KeyChanged. OnKeyChanged reads it to raise the event.
		/// </summary>
		private EventHandler<KeyChangedEventArgs<string>> _keyChanged;

		public event EventHandler<KeyChangedEventArgs<string>> KeyChanged
		{
			// Synchronized makes add and remove take a lock on this instance, so concurrent
			// subscriptions do not lose handlers.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { _keyChanged += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { _keyChanged -= value; }
		}

		#endregion

		#region ICompatible Members

		/// <summary>
		/// Compatibility is decided by the entity. For a relation table, which has no entity, the
		/// owning database's project decides. With neither available the flag counts as disabled.
		/// </summary>
		bool ICompatible.IsCompatibilityFlagEnabled(int code, bool checkAscendency)
		{
			ICompatible compatible = _entity;
			if (compatible == null && this.Database != null)
			{
				compatible = this.Database.Project;
			}
			if (compatible == null)
			{
				return false;
			}
			return compatible.IsCompatibilityFlagEnabled(code, checkAscendency);
		}

		/// <summary>
		/// Intentionally empty: flags are read from the entity or project and cannot be set on a
		/// table.
		/// </summary>
		void ICompatible.SetCompatibilityFlag(int code, bool enabled)
		{
		}

		#endregion

		/// <summary>
		/// Only a many-to-many relation whose property is a set gets its own table; any other
		/// relation gives null. An existing table is looked up first in the shared Hashtable by
		/// relation.PersistenceName, then in Database.Tables.
		/// </summary>
		internal static Table CreateFromRelation(Database database, int depth, System.Collections.Hashtable tables, List<PendingForeignKey> foreignKeys, Relation relation)
		{
			if (database == null)
				throw new ArgumentNullException(Handler.GetValue<string>(640, typeof(Table).Assembly));
			if (tables == null)
				throw new ArgumentNullException(Handler.GetValue<string>(86, typeof(Table).Assembly));
			if (relation == null)
				throw new ArgumentNullException(Handler.GetValue<string>(2577, typeof(Table).Assembly));
			if (relation.RelationType != RelationType.ManyToMany)
				return null;
			if (!relation.Property.IsSet)
				return null;

			Table table = (Table)tables[relation.PersistenceName];
			if (table != null)
			{
				// Finding a table still being built means the creation has looped back on itself.
				// The error goes through Project.Throw, and null is returned if that call returns.
				if (table._isCreating)
				{
					Project.Throw(database.Project, new CodeFluentException(table,
						MessageFormatter.Format(Handler.GetValue<string>(2988, typeof(Table).Assembly), relation.DisplayName)));
					return null;
				}
				return table;
			}

			table = database.Tables[relation];
			if (table != null)
				return table;

			// _isCreating marks the table as in progress for the cycle check above. Database is
			// assigned before Name so the Name setter can apply the project's maximum length.
			table = new Table();
			table._isCreating = true;
			table.Database = database;
			#region name

			// The naming convention receives the relation under the same key that GetName reads as
			// its fallback.
			System.Collections.Hashtable context = new Hashtable();
			context.Add(Handler.GetValue<string>(2577, typeof(Table).Assembly), relation);

			// When the project's naming convention returns null, GetName falls back to
			// relation.PersistenceName.
			table.Name = database.Project.NamingConvention.GetName(table, context) ?? table.GetName(context);

			#endregion

			table.Relation = relation;
			// Hashtable.Add throws ArgumentException if a table is already registered under this
			// name.
			tables.Add(table.Name, table);
			// Columns must exist before CreatePrimaryKey, which collects the columns flagged as
			// primary key. Both calls run before BuildColumnShortNames so that every column gets a
			// short name.
			table.CreateRelationTableColumns(depth, tables, foreignKeys);
			table.CreatePrimaryKey(depth, tables, foreignKeys);
			table.BuildColumnShortNames();
			// Links the relation back to this table, then clears the in-progress flag and
			// publishes the table in the database.
			relation.Table = table;
			table._isCreating = false;
			database.Tables.Add(table);
			return table;
		}

		/// <summary>
		/// Makes sure both end tables exist one level deeper, then copies each end's primary key
		/// columns in as non-nullable primary key columns of this table. Entity-side columns come
		/// first and related-side columns follow under one running sort order. For example, a
		/// one-column entity key and a two-column related key give sort orders 0, 1 and 2.
		/// </summary>
		private void CreateRelationTableColumns(int depth, System.Collections.Hashtable tables, List<PendingForeignKey> foreignKeys)
		{
			Table entityTable = CreateFromEntity(Database, depth + 1, tables, foreignKeys, Relation.Entity);
			Table relatedTable = CreateFromEntity(Database, depth + 1, tables, foreignKeys, Relation.RelatedEntity);

			// keys
			int sortOrder = 0;
			// Each copied column carries this relation plus the relations already on the source
			// key column. CreateForeignKey later uses that set to match the column to its
			// referenced column.
			foreach (Column keyColumn in entityTable.PrimaryKey.Columns)
			{
				RelationCollection relations = new RelationCollection();
				relations.Add(Relation);
				keyColumn.Relations.AddTo(relations);

				// GetUniqueColumnName resolves key columns that share a name on both sides. For
				// example, two "Id" keys give "Id" and then "Id2".
				Column column = new Column(this, keyColumn.Property, relations, GetUniqueColumnName(keyColumn.Name, null), true, false, keyColumn.Size, keyColumn.DbType, keyColumn.DefaultValue);
				column.PersistenceEnforce = Relation.MustPersistenceEnforce;
				column.KeyProperty = keyColumn.KeyProperty;
				column.SortOrder = sortOrder++;
				Columns.Add(column);
				RelationKeyColumns.Add(column);
			}

			// The foreign key to the entity-side table is flagged Entity, and CreateForeignKey
			// pairs each column with the referenced column by KeyProperty.
			CreateForeignKey(depth + 1, foreignKeys, ForeignKeyFlags.Entity, Relation, Relation, entityTable, RelationKeyColumns, entityTable.PrimaryKey.Columns);

			// The related side is built the same way but tagged with the symmetric relation, so
			// its columns and enforcement follow the opposite direction.
			foreach (Column keyColumn in relatedTable.PrimaryKey.Columns)
			{
				RelationCollection relations = new RelationCollection();
				relations.Add(Relation.SymmetricRelation);
				keyColumn.Relations.AddTo(relations);

				Column column = new Column(this, keyColumn.Property, relations, GetUniqueColumnName(keyColumn.Name, null), true, false, keyColumn.Size, keyColumn.DbType, keyColumn.DefaultValue);
				column.PersistenceEnforce = Relation.SymmetricRelation.MustPersistenceEnforce;
				column.KeyProperty = keyColumn.KeyProperty;
				column.SortOrder = sortOrder++;
				Columns.Add(column);
				RelationRelatedKeyColumns.Add(column);
			}

			// The foreign key to the related-side table is flagged RelatedEntity, so lookups can
			// tell it apart from the entity-side key.
			CreateForeignKey(depth + 1, foreignKeys, ForeignKeyFlags.RelatedEntity, Relation, Relation, relatedTable, RelationRelatedKeyColumns, relatedTable.PrimaryKey.Columns);
		}

		/// <summary>
		/// Returns an existing table found first in the shared Hashtable by entity.PersistenceName,
		/// then in Database.Tables. Otherwise it builds a new one, recursing into the root entity
		/// and into referenced entities.
		/// </summary>
		internal static Table CreateFromEntity(Database database, int depth, System.Collections.Hashtable tables, List<PendingForeignKey> foreignKeys, Entity entity)
		{
			if (database == null)
				throw new ArgumentNullException(Handler.GetValue<string>(640, typeof(Table).Assembly));
			if (tables == null)
				throw new ArgumentNullException(Handler.GetValue<string>(86, typeof(Table).Assembly));
			if (entity == null)
				throw new ArgumentNullException(Handler.GetValue<string>(3003, typeof(Table).Assembly));

			Table table = (Table)tables[entity.PersistenceName];
			if (table != null)
			{
				// Only a table still building its key columns counts as a cycle here, because
				// _isCreating is cleared before non-key columns are made.
				if (table._isCreating)
				{
					Project.Throw(database.Project, new CodeFluentException(table,
						MessageFormatter.Format(Handler.GetValue<string>(2988, typeof(Table).Assembly), entity.DisplayName)));
					return null;
				}

				return table;
			}

			table = database.Tables[entity];
			if (table != null)
				return table;

			table = new Table();
			table._isCreating = true;
			table.Database = database;
			System.Collections.Hashtable context = new Hashtable();
			context.Add(Handler.GetValue<string>(3003, typeof(Table).Assembly), entity);
			table.Name = database.Project.NamingConvention.GetName(table, context) ?? table.GetName(context);
			// _entity must be set before column creation, which reads the entity's properties and
			// relations.
			table._entity = entity;
			tables.Add(table.Name, table);
			// For a derived entity the root entity's table is built or fetched first, at the same
			// depth. A non-derived table is its own root.
			if (entity.IsProjectDerived)
				table._rootTable = CreateFromEntity(database, depth, tables, foreignKeys, entity.RootEntity);
			else
				table._rootTable = table;
			table.CreateKeyColumns(depth, tables, foreignKeys);
			// Clearing the flag between key and non-key columns matters. A non-key reference that
			// leads back to this entity gets the partly built table instead of a cycle error,
			// while a loop through key columns is still reported.
			table._isCreating = false;
			table.CreateNonKeyColumns(depth, tables, foreignKeys);
			table.CreatePrimaryKey(depth, tables, foreignKeys);
			table.BuildColumnShortNames();
			entity.Table = table;
			database.Tables.Add(table);
			return table;
		}

		/// <summary>
		/// Resolves the table or view that a method source names. The entity's own name, compared
		/// ignoring case, wins. Then come the entity's views, the database tables and the database
		/// views. Returns null for no sources, or after reporting an error when nothing matches.
		/// </summary>
		/// <summary>
		/// Builds the table a method's result maps to from the persistence columns its body
		/// declares: named after the method, bound to the entity, holding those columns.
		/// </summary>
		internal static Table CreateTable(ColumnPersistenceOptionsCollection columns, Entity entity, Method method)
		{
			// The table built here is not added to the Hashtable or to Database.Tables. Its
			// Database is null when the entity or its project is missing.
			Table table = new Table();
			table._isCreating = true;
			table.Database = entity != null && entity.Project != null ? entity.Project.Database : null;
			table._entity = entity;
			table._rootTable = table;
			// Named after the method, else the entity's persistence name, else null.
			table.Name = method != null ? method.Name : (entity != null ? entity.PersistenceName : null);
			// Columns are added as given, without unique renaming or short-name building.
			foreach (Column column in columns)
				table.Columns.Add(column);
			table._isCreating = false;
			return table;
		}

		/// <summary>
		/// Only the first source is used; an empty source list gives null.
		/// </summary>
		internal static Table CreateFromSources(SyntaxNodeCollection sources, Entity entity, Method method)
		{
			if (sources.Count == 0)
				return null;

			Table table = null;
			SourceNode source = (SourceNode)sources[0];
			// The third argument makes the comparison ignore case, so a source written as "order"
			// resolves to an entity named "Order".
			if (string.Compare(source.Name, entity.Name, true) == 0)
				table = entity.Table;
			else
			{
				GalreTo.Model.View view = entity.Views[source.Name];
				if (view != null)
					table = view.PersistenceView;
			}
			// When neither the entity nor one of its views matches, the database's tables are
			// searched by name, then its views.
			if (table == null)
			{
				// table/view not found in CF? get it from db if that is not a projection.
				table = entity.Project.Database.Tables.Find(source.Name);
				if (table == null)
				{
					table = entity.Project.Database.Views.Find(source.Name);
					if (table == null)
					{
						// The error report carries the source name, the method name and the
						// entity's CLR type name; null is returned if Project.Throw returns.
						Project.Throw(entity.Project, new CodeFluentException(method,
							MessageFormatter.Format(Handler.GetValue<string>(1886, typeof(Table).Assembly), source.Name, method.Name, entity.ClrFullTypeName)));
						return null;
					}
				}
			}
			return table;
		}

		/// <summary>
		/// Reads the entity first and the relation second from the context the creation methods
		/// fill. A context holding neither raises an internal exception.
		/// </summary>
		internal virtual string GetName(IDictionary context)
		{
			Entity entity = context[Handler.GetValue<string>(3003, typeof(Table).Assembly)] as Entity;
			if (entity != null)
				return entity.PersistenceName;

			Relation relation = context[Handler.GetValue<string>(2577, typeof(Table).Assembly)] as Relation;
			if (relation != null)
				return relation.PersistenceName;
			throw new CodeFluentInternalException();
		}

		/// <summary>
		/// Uses this table's own suffix counter, so suffixes keep rising across all columns of the
		/// table.
		/// </summary>
		private string GetUniqueColumnName(string name, string prefix)
		{
			return GetUniqueName(Database.Project, Columns, name, prefix, ref _identifierNamingSuffix);
		}

		/// <summary>
		/// Keeps changing the name until the set no longer holds it. Without a prefix it appends
		/// the counter. For example, with columns {Id} and suffix 2, "Id" becomes "Id2" and suffix
		/// becomes 3. With prefix "P" and separator s, "Id" first becomes "P" + s + "Id", and gets
		/// the counter only if that name is also taken.
		/// </summary>
		internal static string GetUniqueName(Project project, INameSet columns, string name, string prefix, ref int suffix)
		{
			while (columns.Contains(name))
			{
				if (prefix != null)
				{
					name = prefix + project.PersistenceTableIdentifierSeparatorChar + name;
					if (columns.Contains(name))
					{
						// The counter is formatted with the current culture and advanced after
						// each use, so a later clash on a different name in the same table gets
						// the next number.
						name += suffix.ToString(CultureInfo.CurrentCulture);
						suffix++;
					}
				}
				else
				{
					name += suffix.ToString(CultureInfo.CurrentCulture);
					suffix++;
				}
			}
			return name;
		}

		/// <summary>
		/// Starts at 2 so the first duplicate reads as the second occurrence, for example "Name2".
		/// </summary>
		private int _identifierNamingSuffix = 2;

		/// <summary>
		/// Persistent scalar key properties become key columns first. Key properties that are
		/// relations then become referencing columns, which covers keys made of references to other
		/// entities.
		/// </summary>
		private void CreateKeyColumns(int depth, System.Collections.Hashtable tables, List<PendingForeignKey> foreignKeys)
		{
			foreach (Property property in _entity.Properties)
			{
				if (property.IsPersistent && property.Relations.Count <= 0)
				{
					// A scalar property here must be declared by this entity itself; a property
					// from another entity raises an internal exception.
					if (property.Entity != _entity)
						throw new CodeFluentInternalException(); // derived class

					if (property.IsKey)
					{
						Column column = new Column(this, property, (RelationCollection)null, GetUniqueColumnName(property.ProposedPersistenceName, null));
						column.KeyProperty = property;
						Columns.Add(column);
					}
				}
			}

			// Indirect relations made while walking composite keys are collected and linked in a
			// second pass, after the loop over _entity.Relations has finished.
			List<Relation> indirectRelations = new List<Relation>();
			foreach (Relation relation in _entity.Relations)
			{
				if (relation.Property.IsKey)
					CreateRelationColumns(depth + 1, tables, foreignKeys, indirectRelations, relation);
			}
			foreach (Relation relation in indirectRelations)
				relation.CreateSystemRelationAndLink(RelationOrigin.Indirect);
		}

		/// <summary>
		/// Expands a property whose type is a lightweight entity into one column per persistent
		/// property of that type. Sort orders run on from the property's own order; for example,
		/// order 10 and three inner properties give 10, 11 and 12.
		/// </summary>
		private void CreateLightWeightColumns(int depth, Property property)
		{
			int sortOrder = property.PersistenceSortOrder;
			foreach (Property lightWeightProperty in property.ProjectEntity.Properties)
			{
				if (lightWeightProperty.IsPersistent)
				{
					// The default name comes from the project's property-name format, filled with
					// this entity's persistence name and the inner property's proposed name.
					string columnName = string.Format(Database.Project.PersistencePropertyNameFormat, _entity.PersistenceName, lightWeightProperty.ProposedPersistenceName);

					// A custom format is searched on the property's element, then on the
					// lightweight entity's element, then under a different attribute on the
					// project element. The nearest one wins.
					string format = XmlUtilities.GetAttribute<string>(property.Element, Handler.GetValue<string>(3002, typeof(Table).Assembly), null);
					if (format == null)
					{
						format = XmlUtilities.GetAttribute<string>(property.ProjectEntity.Element, Handler.GetValue<string>(3002, typeof(Table).Assembly), null);
						if (format == null)
							format = XmlUtilities.GetAttribute<string>(property.Project.Element, Handler.GetValue<string>(3091, typeof(Table).Assembly), null);
					}
					if (format != null)
					{
						// In a custom format, {0} is the outer property, {1} is the inner property
						// and {2} is the default name built above.
						columnName = string.Format(format, property, lightWeightProperty, columnName);
					}
					else if (Database.Project.PersistencePropertyNameFormat == Handler.GetValue<string>(1149, typeof(Table).Assembly))
					{
						columnName = property.PersistenceName + Database.Project.PersistenceTableIdentifierSeparatorChar + columnName;
						property.PersistenceLightWeightTransposeFormat = property.PersistenceName + Database.Project.PersistenceTableIdentifierSeparatorChar + Handler.GetValue<string>(227, typeof(Table).Assembly);
					}
					else if (Database.Project.PersistencePropertyNameFormat == Handler.GetValue<string>(227, typeof(Table).Assembly)
						 + Database.Project.PersistenceTableIdentifierSeparatorChar
						 + Handler.GetValue<string>(1149, typeof(Table).Assembly))
					{
						columnName = property.PersistenceName + Database.Project.PersistenceTableIdentifierSeparatorChar + columnName;
						property.PersistenceLightWeightTransposeFormat = property.PersistenceName + Database.Project.PersistenceTableIdentifierSeparatorChar 
							+ _entity.PersistenceName + Database.Project.PersistenceTableIdentifierSeparatorChar 
							+ lightWeightProperty.Entity.PersistenceName + Database.Project.PersistenceTableIdentifierSeparatorChar 
							+ Handler.GetValue<string>(227, typeof(Table).Assembly);
					}
					// The transpose format is passed through the project's naming convention
					// whichever branch ran, including when no branch changed it.
					property.PersistenceLightWeightTransposeFormat = BaseNamingConvention.GetName(_entity.Project.NamingConvention, property.PersistenceLightWeightTransposeFormat);

					// Each column links back to the outer property through LightWeightProperty,
					// which ties the expanded columns to the property they came from.
					Column column = new Column(this, lightWeightProperty, (RelationCollection)null, GetUniqueColumnName(columnName, null));
					column.SortOrder = sortOrder++;
					column.LightWeightProperty = property;
					Columns.Add(column);
				}
			}
		}

		/// <summary>
		/// Lightweight-typed properties without a user type are expanded. Other persistent scalar
		/// non-key properties get one column each. Eligible non-key relations become referencing
		/// columns, and bookkeeping columns come last.
		/// </summary>
		private void CreateNonKeyColumns(int depth, System.Collections.Hashtable tables, List<PendingForeignKey> foreignKeys)
		{
			foreach (Property property in _entity.Properties)
			{
				// Properties typed with a lightweight entity are expanded into columns and are not
				// stored as a single column, unless a user type maps them to one column.
				if (property.ProjectEntity != null && property.ProjectEntity.IsLightWeight && property.UserType == null)
				{
					// light weight transpose
					CreateLightWeightColumns(depth + 1, property);
				}
				else if (property.IsPersistent && property.Relations.Count <= 0)
				{
					// Uses equivalence rather than reference identity, unlike the key-column
					// check.
					if (!property.Entity.IsEquivalent(_entity))
						throw new CodeFluentInternalException(); // derived class

					if (!property.IsKey)
					{
						Column column = new Column(this, property, (RelationCollection)null, GetUniqueColumnName(property.ProposedPersistenceName, null));
						Columns.Add(column);
					}
				}
			}

			// A non-key relation gets columns only when it is persistent and neither end entity is
			// marked as existing. Indirect relations are again linked after the loop.
			List<Relation> indirectRelations = new List<Relation>();
			foreach (Relation relation in _entity.Relations)
			{
				if (!relation.Property.IsKey && !relation.Entity.IsExisting && !relation.RelatedEntity.IsExisting && relation.IsPersistent)
					CreateRelationColumns(depth + 1, tables, foreignKeys, indirectRelations, relation);
			}
			foreach (Relation relation in indirectRelations)
				relation.CreateSystemRelationAndLink(RelationOrigin.Indirect);

			// Runs after the model columns, so a model column that already has a bookkeeping name
			// is reused and flagged rather than duplicated.
			CreateSystemColumns();
		}

		/// <summary>
		/// Only one-to-one and many-to-one relations store columns on this side; every other
		/// relation type adds nothing. The collected columns are queued as a pending foreign key
		/// with no flags, one level deeper.
		/// </summary>
		private void CreateRelationColumns(int depth, System.Collections.Hashtable tables, List<PendingForeignKey> foreignKeys, List<Relation> indirectRelations, Relation relation)
		{
			switch (relation.RelationType)
			{
				case RelationType.OneToOne:
				case RelationType.ManyToOne:
					// No columns are made when the relation property is unspecified or the related
					// entity is not persistent.
					if (relation.Property.IsUnspecified)
						return;

					if (!relation.RelatedEntity.IsPersistent)
						return;

					// In a one-to-one whose related property is a key, the related table holds the
					// link, so this side adds no columns.
					if (relation.RelationType == RelationType.OneToOne && relation.RelatedProperty.IsKey)
						break;

					ColumnCollection keyColumns = new TableColumnCollection(this);
					RelationCollection relations = new RelationCollection();
					relations.Add(relation);
					CreateReferencingColumns(depth + 2, tables, foreignKeys, indirectRelations, keyColumns, relations, relation, relation);
					PendingForeignKey foreignKey = new PendingForeignKey(depth + 1, ForeignKeyFlags.None, relation, keyColumns);
					foreignKeys.Add(foreignKey);
					break;
			}
		}

		/// <summary>
		/// Adds one column per key property of the related entity. When a key property is itself a
		/// reference, the method recurses along that reference, so composite keys spread into
		/// several columns. relationPath holds the chain of relations followed so far and is used
		/// for naming and for the columns' relation sets.
		/// </summary>
		private void CreateReferencingColumns(int depth, System.Collections.Hashtable tables, List<PendingForeignKey> foreignKeys, List<Relation> indirectRelations,
			ColumnCollection keyColumns, RelationCollection relationPath, Relation rootRelation, Relation currentRelation)
		{
			// Local to each call; the columns a nested call returns get their sort orders
			// reassigned from this call's counter.
			int sortOrder = 0;
			for (int i = 0; i < currentRelation.RelatedEntity.KeyProperties.Count; i++)
			{
				Property keyProperty = currentRelation.RelatedEntity.KeyProperties[i];
				// This key property is a reference to another entity and needs its own columns.
				if (keyProperty.ProjectEntity != null && keyProperty.ProjectRelation != null)
				{
					// A key that refers to its own entity would recurse without end, so it is
					// reported and this branch stops.
					if (keyProperty.ProjectEntity.IsEquivalent(currentRelation.RelatedEntity))
					{
						Project.Throw(currentRelation.RelatedEntity.Project,
							new CodeFluentException(keyProperty, MessageFormatter.Format(Handler.GetValue<string>(783, typeof(Table).Assembly), keyProperty.DisplayName, currentRelation.RelatedEntity.DisplayName)));
						return;
					}

					CreateFromEntity(Database, depth + 1, tables, foreignKeys, currentRelation.RelatedEntity);
					ColumnCollection subColumns = new TableColumnCollection(this);

					// The indirect relation links the root property to an unspecified property on
					// the referenced entity. It inherits enforcement and XML elements from the
					// current relation, and CreateKeyColumns or CreateNonKeyColumns links it
					// later.
					Relation indirectRelation = new Relation(rootRelation.Property, keyProperty.ProjectEntity.CreateUnspecifiedProperty(),
						RelationType.ManyToOne, currentRelation.MustPersistenceEnforce, currentRelation.Elements);
					indirectRelation.SetOrigin(RelationOrigin.Indirect);
					indirectRelations.Add(indirectRelation);

					// The path is extended only for the nested call and then restored, so sibling
					// key properties see the original chain.
					relationPath.Add(keyProperty.ProjectRelation);
					CreateReferencingColumns(depth + 1, tables, foreignKeys, indirectRelations, subColumns, relationPath, rootRelation, keyProperty.ProjectRelation);
					relationPath.Remove(keyProperty.ProjectRelation);

					foreach (Column column in subColumns)
					{
						keyColumns.Add(column);
						column.SortOrder = rootRelation.Property.PersistenceSortOrder + sortOrder++;
					}

					// The nested columns get their own pending foreign key tied to the indirect
					// relation.
					PendingForeignKey foreignKey = new PendingForeignKey(depth + 1, (ForeignKeyFlags)Handler.GetValue<int>(1557, typeof(Table).Assembly), indirectRelation, subColumns);
					foreignKeys.Add(foreignKey);
				}
				else
				{
					string columnName;
					// Explicit persistence names map to key properties by position. When there are
					// fewer names than keys the last name is reused, and GetUniqueColumnName makes
					// them distinct: names {"Ref"} for two keys give "Ref" and "Ref2".
					if (currentRelation.Property.HasPersistenceName)
					{
						string[] persistenceNames = currentRelation.Property.PersistenceNames;
						if (persistenceNames.Length > i)
							columnName = persistenceNames[i];
						else
							columnName = persistenceNames[persistenceNames.Length - 1];
					}
					else
					{
						// Without explicit names, the name is built from the relation chain and
						// the key property's name.
						columnName = BuildColumnName(relationPath, keyProperty);
					}

					// Primary-key membership and nullability come from the root relation's
					// property rather than from the key property.
					Column column = new Column(this, currentRelation.Property, relationPath, GetUniqueColumnName(columnName, null),
						rootRelation.Property.IsKey,
						rootRelation.Property.IsPersistenceNullable,
						keyProperty.MaxLength, keyProperty.DbType, keyProperty.PersistenceDefaultValue);
					// A key property whose type is a non-existing project entity, or a set, is
					// reported as an error, and its column is never added.
					if ((keyProperty.ProjectEntity != null && !keyProperty.ProjectEntity.IsExisting) || keyProperty.ProjectSet != null)
					{
						Project.Throw(Database.Project,
							new CodeFluentException(this, MessageFormatter.Format(Handler.GetValue<string>(2, typeof(Table).Assembly), keyProperty.Name, keyProperty.Entity.ClrFullTypeName)));
					}
					else
					{
						column.KeyProperty = keyProperty;
						// Sort orders follow on from the root property's persistence sort order,
						// keeping referencing columns next to where that property would sit.
						column.SortOrder = rootRelation.Property.PersistenceSortOrder + sortOrder++;
						column.PersistenceEnforce = currentRelation.MustPersistenceEnforce;
						Columns.Add(column);
						keyColumns.Add(column);
					}
				}
			}
		}

		/// <summary>
		/// Joins each relation property's proposed persistence name on the path, then the property
		/// name, with the project's separator. With separator "_", path [Customer, Country] and
		/// property Id give "Customer_Country_Id"; an empty path gives just "Id".
		/// </summary>
		private string BuildColumnName(RelationCollection relations, Property property)
		{
			StringBuilder builder = new StringBuilder();
			for (int i = 0; i < relations.Count; i++)
			{
				Relation relation = relations[i];
				if (builder.Length > 0)
					builder.Append(_entity.Project.PersistenceTableIdentifierSeparatorChar);
				builder.Append(relation.Property.ProposedPersistenceName);
			}
			if (builder.Length > 0)
				builder.Append(_entity.Project.PersistenceTableIdentifierSeparatorChar);
			builder.Append(property.Name);
			return builder.ToString();
		}

		/// <summary>
		/// Short names are built together for all columns so they stay distinct within the
		/// project's short-name length limit.
		/// </summary>
		private void BuildColumnShortNames()
		{
			ArrayList names = new ArrayList();
			foreach (Column column in Columns)
			{
				names.Add(column.Name);
			}
			// The returned map is keyed by short name with the full column name as value, so each
			// column is found again by its full name.
			Hashtable shortNames = GalreTo.Runtime.Utilities.ShortNameUtilities.BuildShortNames(names, this.Database.Project.PersistenceShortNameLength);
			foreach (DictionaryEntry entry in shortNames)
			{
				String shortName = (string)entry.Key;
				string name = (string)entry.Value;
				Column column = Columns[name];
				column._shortName = shortName;
			}
		}

		/// <summary>
		/// Pairs each local column with the first referenced column that has an equivalent
		/// KeyProperty and whose relations are a subset of the local column's relations. Local
		/// columns with no match are left out. Empty input gives null.
		/// </summary>
		internal Constraint CreateForeignKey(int depth, List<PendingForeignKey> foreignKeys, ForeignKeyFlags flags, Relation relation, Relation constraintRelation, Table referencedTable, ColumnCollection columns, ColumnCollection referencedColumns)
		{
			if (columns.Count == 0)
				return null;

			ColumnCollection localColumns = new ColumnCollection(null), foreignColumns = new ColumnCollection(null);

			// search all referencing columns
			foreach (Column column in columns)
			{
				// Every column passed in must already belong to this table; otherwise an internal
				// exception is raised.
				if (Columns[column.Name] == null)
					throw new CodeFluentInternalException();
				foreach (Column referencedColumn in referencedColumns)
				{
					// The subset test picks the right referenced column when several share a key
					// property but come from different relation chains.
					if (Property.IsEquivalent(column.KeyProperty, referencedColumn.KeyProperty) && referencedColumn.Relations.IsSubsetOf(column.Relations))
					{
						foreignColumns.Add(referencedColumn);
						localColumns.Add(column);
						break;
					}
				}
			}

			// Matching nothing on either side raises an internal exception, because a foreign key
			// needs at least one column pair.
			if (localColumns.Count == 0)
				throw new CodeFluentInternalException();

			if (foreignColumns.Count == 0)
				throw new CodeFluentInternalException();

			// The last argument is true, so the key is marked as not enforced, when there is no
			// constraint relation or that relation does not require enforcement.
			Constraint constraint = new Constraint(this, referencedTable, localColumns, foreignColumns, ConstraintType.ForeignKey, constraintRelation,
				constraintRelation != null ? constraintRelation.Elements : null, (!(constraintRelation == null) ? !constraintRelation.MustPersistenceEnforce : true));
			constraint.ForeignKeyFlags = flags;

			// Adding is skipped when a constraint with the same full name exists. The newly built
			// object is still returned even when it was not added.
			if (Constraints[constraint.FullName] == null)
				Constraints.Add(constraint);

			// A pending foreign key is queued only when the constraint is new to the database, so
			// one constraint is queued once.
			if (Database.Constraints[constraint.FullName] == null)
			{
				Database.Constraints.Add(constraint);
				if (foreignKeys != null)
				{
					PendingForeignKey foreignKey = new PendingForeignKey(constraint);
					foreignKeys.Add(foreignKey);
				}
			}

			return constraint;
		}

		/// <summary>
		/// Adds foreign keys that tie a derived table's primary key to every ascendant table's
		/// primary key. For a relation table, each derived end adds keys from its relation columns
		/// to that end's ascendant tables. End tables are looked up in Database.Tables, so they
		/// must exist already.
		/// </summary>
		internal void CreateAscendencyForeignKeys(int depth)
		{
			// No duplicate check is made here, unlike CreateForeignKey, so this is meant to run
			// once per table.
			if (_entity != null && _entity.IsProjectDerived)
			{
				// additional constraint for child tables
				bool isEnabled = this._entity.RootEntity.BaseConstraintEnforce;
				// The entity's own base-constraint setting overrides the root entity's setting
				// only when the entity defines it explicitly.
				if (this._entity.IsBaseConstraintEnforceDefined)
					isEnabled = this._entity.BaseConstraintEnforce;
				// One constraint per ascendant. For C derived from B derived from A there are two:
				// C to B and C to A.
				foreach (Table ascendantTable in AscendantTables)
				{
					Constraint constraint = new Constraint(this, ascendantTable, PrimaryKey.Columns, ascendantTable.PrimaryKey.Columns, ConstraintType.ForeignKey, null, new XmlElement[] { this._entity.Element }, new bool?(!isEnabled));
					constraint.ForeignKeyFlags |= ForeignKeyFlags.Ascendant;
					Constraints.Add(constraint);
					Database.Constraints.Add(constraint);
				}
			}
			// Relation-table ascendant keys use the relation's enforcement setting and elements
			// and carry the Ascendant flag together with the side's flag.
			if (Relation != null)
			{
				if (Relation.Entity.IsProjectDerived)
				{
					Table entityTable = Database.Tables[Relation.Entity];
					foreach (Table ascendantTable in entityTable.AscendantTables)
					{
						Constraint constraint = new Constraint(this, ascendantTable, RelationKeyColumns, ascendantTable.PrimaryKey.Columns, ConstraintType.ForeignKey, null, Relation.Elements, new bool?(!Relation.MustPersistenceEnforce));
						constraint.ForeignKeyFlags |= ForeignKeyFlags.Ascendant | ForeignKeyFlags.Entity;
						Constraints.Add(constraint);
						Database.Constraints.Add(constraint);
					}
				}
				if (Relation.RelatedEntity.IsProjectDerived)
				{
					Table relatedTable = Database.Tables[Relation.RelatedEntity];
					foreach (Table ascendantTable in relatedTable.AscendantTables)
					{
						Constraint constraint = new Constraint(this, ascendantTable, RelationRelatedKeyColumns, ascendantTable.PrimaryKey.Columns, ConstraintType.ForeignKey, null, Relation.Elements, new bool?(!Relation.MustPersistenceEnforce));
						constraint.ForeignKeyFlags = (ForeignKeyFlags)((int)constraint.ForeignKeyFlags | Handler.GetValue<int>(749, typeof(Table).Assembly));
						Constraints.Add(constraint);
						Database.Constraints.Add(constraint);
					}
				}
			}
		}

		/// <summary>
		/// Derived entities take their key from the root table. Other tables build a primary key
		/// from the columns flagged as primary key.
		/// </summary>
		private void CreatePrimaryKey(int depth, System.Collections.Hashtable tables, List<PendingForeignKey> foreignKeys)
		{
			if (_entity != null && _entity.IsProjectDerived)
			{
				CreateDerivedPrimaryKey(depth, tables, foreignKeys);
				return;
			}

			// The XML elements behind the key are the relation's elements, or the element of each
			// entity key property.
			XmlElement[] elements;
			if (_entity == null)
				elements = Relation.Elements;
			else
			{
				elements = new XmlElement[_entity.KeyProperties.Count];
				for (int i = 0; i < _entity.KeyProperties.Count; i++)
				{
					elements[i] = _entity.KeyProperties[i].Element;
				}
			}

			// A table with no columns cannot have a key. An error is reported and _primaryKey
			// stays null, so the getter falls back to scanning Constraints.
			if (Columns.Count == 0)
			{
				Project.Throw(Database.Project, new CodeFluentException(MessageFormatter.Format(Handler.GetValue<string>(2386, typeof(Table).Assembly), this.Name)));
				return;
			}
			// Created with no columns; they are filled from Columns below.
			_primaryKey = new Constraint(this, this, null, null, ConstraintType.PrimaryKey, null, elements, new Nullable<bool>(false));

			foreach (Column column in Columns)
			{
				if (column.IsPrimaryKey)
				{
					_primaryKey.Columns.Add(column);
					if (_entity != null && _entity.IsProjectDerived)
					{
						column._rootColumn = column;
					}
				}
			}

			// Sorting puts key columns in a stable order that does not depend on the order they
			// were added.
			_primaryKey.Columns.Sort();
			Constraints.Add(_primaryKey);
			Database.Constraints.Add(_primaryKey);
		}

		/// <summary>
		/// A derived table's key copies the root table's key columns with the same names, sizes and
		/// types. Each copy records its root column, so both tables share one key.
		/// </summary>
		private void CreateDerivedPrimaryKey(int depth, System.Collections.Hashtable tables, List<PendingForeignKey> foreignKeys)
		{
			_primaryKey = new Constraint(this, this, null, null, ConstraintType.PrimaryKey, null, new XmlElement[] { _entity.Element }, new Nullable<bool>(false));
			// The root table is fetched or built first because its key columns are copied from it.
			_rootTable = CreateFromEntity(Database, depth, tables, foreignKeys, _entity.RootEntity);

			int sortOrder = 0;
			foreach (Column rootColumn in _rootTable.PrimaryKey.Columns)
			{
				// The copies are numbered from 0 although they are appended after the columns made
				// earlier.
				Column column = new Column(this, rootColumn.Property, rootColumn.Relations, rootColumn.Name, rootColumn.IsPrimaryKey, rootColumn.IsNullable, rootColumn.Size, rootColumn.DbType, rootColumn.DefaultValue);
				column._rootColumn = rootColumn;
				column.KeyProperty = rootColumn.KeyProperty;
				column.SortOrder = sortOrder++;
				Columns.Add(column);
				_primaryKey.Columns.Add(column);
			}

			_primaryKey.Columns.Sort();
			Constraints.Add(_primaryKey);
			Database.Constraints.Add(_primaryKey);
		}

		/// <summary>
		/// Builds one unique constraint per named property group of the entity. A group flagged as
		/// type-unique also includes the type-name column and becomes UniqueMasterDetail.
		/// </summary>
		internal void CreateUniqueConstraints()
		{
			if (_entity == null)
				return;

			foreach (DictionaryEntry entry in _entity._uniqueConstraints)
			{
				string name = (string)entry.Key;
				PropertyCollection properties = (PropertyCollection)entry.Value;

				// Properties are sorted by their declared position, so the constraint's columns
				// follow that order.
				properties.SortByUniqueConstraintPosition();
				ConstraintType constraintType = properties.IsTypeUniqueConstraint ? ConstraintType.UniqueMasterDetail : ConstraintType.Unique;

				XmlElement[] elements = new XmlElement[properties.Count];
				for (int i = 0; i < properties.Count; i++)
				{
					elements[i] = properties[i].Element;
				}

				Constraint constraint = new Constraint(this, this, null, null, constraintType, null, elements, new bool?(false));

				// An explicit persistence name wins. Otherwise the group name is used when the
				// project requires constraint names, and in any other case the constraint keeps
				// the name its constructor gives it.
				if (properties.PersistenceName != null)
				{
					constraint.FullName = properties.PersistenceName;
					constraint.ShortName = properties.PersistenceName;
				}
				else if (Database.Project.MustUseConstraintNames)
				{
					constraint.FullName = name;
					constraint.ShortName = name;
				}

				if (properties.Count == 0)
					throw new CodeFluentInternalException();

				// A type-unique group needs the type-name column that CreateSystemColumns adds
				// only on roots of a hierarchy. Without it an error is reported and the method
				// returns, so later groups are not built either.
				if (properties.IsTypeUniqueConstraint)
				{
					if (TypeNameColumn == null)
					{
						Project.Throw(_entity.Project, new CodeFluentException(this,
							MessageFormatter.Format(Handler.GetValue<string>(1369, typeof(Table).Assembly), properties[0].Entity.ClrFullTypeName)));
						return;
					}
					constraint.Columns.Add(TypeNameColumn);
				}

				foreach (Property property in properties)
				{
					// A property that maps to no column stops the whole method after the error
					// report, not just this group.
					ColumnCollection entityColumns = Columns.GetEntityColumns(property);
					if (entityColumns.Count == 0)
					{
						Project.Throw(_entity.Project, new CodeFluentException(this,
							MessageFormatter.Format(Handler.GetValue<string>(2326, typeof(Table).Assembly), property.Name, property.Entity.ClrFullTypeName, name)));
						return;
					}

					// When the entity declares a unique constraint with this name (compared
					// ignoring case), the primary key columns join it; Contains keeps them from
					// being added twice.
					foreach (UniqueConstraint uniqueConstraint in _entity.UniqueConstraints)
					{
						if (string.Compare(uniqueConstraint.Name, name, true, CultureInfo.CurrentCulture) == 0)
						{
							foreach (Column column in PrimaryKey.Columns)
							{
								if (!constraint.Columns.Contains(column))
									constraint.Columns.Add(column);
							}
						}
					}

					foreach (Column column in entityColumns)
					{
						if (!constraint.Columns.Contains(column))
							constraint.Columns.Add(column);
					}
				}

				// Adding a constraint whose name is already present raises ArgumentException,
				// which is turned into a reported error that also ends the method.
				try
				{
					Constraints.Add(constraint);
					this.Database.Constraints.Add(constraint);
				}
				catch (ArgumentException)
				{
					Project.Throw(_entity.Project, new CodeFluentException(this,
						MessageFormatter.Format(Handler.GetValue<string>(1428, typeof(Table).Assembly), constraint.FullName)));
					return;
				}
			}
		}

		/// <summary>
		/// Builds one index per entry of the entity's index groups, with columns in property
		/// position order. A property that has no columns raises an internal exception.
		/// </summary>
		internal void CreateIndexes()
		{
			if (_entity == null)
				return;

			// No-op for tables without an entity, which covers relation tables.
			foreach (DictionaryEntry entry in _entity.GetIndexes())
			{
				PropertyCollection properties = (PropertyCollection)entry.Value;
				properties.SortByUniqueConstraintPosition();

				Index index = new Index(this);

				if (properties.Count == 0)
					throw new CodeFluentInternalException();

				foreach (Property property in properties)
				{
					ColumnCollection entityColumns = Columns.GetEntityColumns(property);

					if (entityColumns.Count == 0)
						throw new CodeFluentInternalException();

					foreach (Column column in entityColumns)
					{
						index.Columns.Add(column);
					}
				}
				Indexes.Add(index);
			}
		}

		/// <summary>
		/// Adds bookkeeping columns according to the entity's settings: a type column, user and
		/// time tracking columns, and a row version. A column that already exists under the
		/// configured name is reused and flagged rather than duplicated.
		/// </summary>
		private void CreateSystemColumns()
		{
			Column column;

			// Only the root of a hierarchy, meaning a non-derived entity that has descendants,
			// gets the type column.
			if (!_entity.IsProjectDerived && _entity.Descendants.Count > 0)
			{
				// add "__Type" column
				column = Columns[_entity.PersistenceTypeColumnName];
				if (column == null)
				{
					column = new Column(this, null, null,
						_entity.PersistenceTypeColumnName, false, false, _entity.PersistenceTypeColumnLength, (System.Data.DbType)Handler.GetValue<int>(1557, typeof(Table).Assembly), null);
				}
				column.IsTypeName = true;
				Columns.Add(column);
				TypeNameColumn = column;
			}

			// User tracking adds a last-write-user and a creation-user column, both sized by the
			// entity's tracking-user length.
			if ((_entity.TrackingModes & EntityTrackingModes.User) == EntityTrackingModes.User)
			{
				// add "__TrackLastWriteUser" column
				column = Columns[_entity.PersistenceTrackLastWriteUserColumnName];
				if (column == null)
				{
					column = new Column(this, null, null, _entity.PersistenceTrackLastWriteUserColumnName,
						false, false, _entity.PersistenceTrackUserColumnLength, (System.Data.DbType)Handler.GetValue<int>(1557, typeof(Table).Assembly), null);
				}
				column.IsTrackLastWriteUser = true;
				Columns.Add(column);
				TrackLastWriteUserColumn = column;

				// add "__TrackCreationUser" column
				column = Columns[_entity.PersistenceTrackCreationUserColumnName];
				if (column == null)
				{
					column = new Column(this, null, null, _entity.PersistenceTrackCreationUserColumnName,
						false, false, _entity.PersistenceTrackUserColumnLength, (System.Data.DbType)Handler.GetValue<int>(1557, typeof(Table).Assembly), null);
				}
				column.IsTrackCreationUser = true;
				Columns.Add(column);
				TrackCreationUserColumn = column;
			}

			if ((_entity.TrackingModes & EntityTrackingModes.Time) == EntityTrackingModes.Time)
			{
				// add "__TrackLastWriteTime" column
				column = Columns[_entity.PersistenceTrackLastWriteTimeColumnName];
				if (column == null)
				{
					// The default expression for time columns depends on whether the project keeps
					// tracking columns in UTC.
					string DefaultTimeFunction = this._entity.Project.PersistenceTrackingColumnsAreUtc ? Handler.GetValue<string>(154, typeof(Table).Assembly) : Handler.GetValue<string>(1333, typeof(Table).Assembly);
					column = new Column(this, null, null, _entity.PersistenceTrackLastWriteTimeColumnName,
						false, false, Handler.GetValue<int>(1756, typeof(Table).Assembly), System.Data.DbType.DateTime, DefaultTimeFunction);
				}
				column.IsTrackLastWriteTime = true;
				Columns.Add(column);
				TrackLastWriteTimeColumn = column;

				// add "__TrackCreationTime" column
				column = Columns[_entity.PersistenceTrackCreationTimeColumnName];
				if (column == null)
				{
					string DefaultTimeFunction = this._entity.Project.PersistenceTrackingColumnsAreUtc ?
						Handler.GetValue<string>(154, typeof(Table).Assembly) : Handler.GetValue<string>(1333, typeof(Table).Assembly);
					column = new Column(this, null, null, _entity.PersistenceTrackCreationTimeColumnName,
						false, false, Handler.GetValue<int>(1756, typeof(Table).Assembly), System.Data.DbType.DateTime, DefaultTimeFunction);
				}
				column.IsTrackCreationTime = true;
				Columns.Add(column);
				TrackCreationTimeColumn = column;
			}

			// Optimistic concurrency adds a binary row-version column.
			if (_entity.ConcurrencyMode == ConcurrencyMode.Optimistic)
			{
				// add "__RowVersion" column
				column = Columns[_entity.PersistenceRowVersionColumnName];
				if (column == null)
				{
					column = new Column(this, null, null, _entity.PersistenceRowVersionColumnName,
						false, false, Handler.GetValue<int>(1756, typeof(Table).Assembly), System.Data.DbType.Binary, null);
				}
				column.IsRowVersion = true;
				Columns.Add(column);
				RowVersionColumn = column;
			}
		}

		private ConstraintCollection _constraints;

		[Category("Persistence")]
		[DisplayName("Constraints")]
		[ModelLevel(ModelLevel.ProjectCreation)]
		public ConstraintCollection Constraints
		{
			get { return _constraints; }
			private set { _constraints = value; }
		}

		private RowCollection _rows;

		[Category("Persistence")]
		[DisplayName("Rows")]
		[ModelLevel(ModelLevel.ProjectCreation)]
		public RowCollection Rows
		{
			get { return _rows; }
			private set { _rows = value; }
		}

		private IndexCollection _indexes;

		[Category("Persistence")]
		[ModelLevel(ModelLevel.ProjectCreation)]
		[DisplayName("Indices")]
		public IndexCollection Indexes
		{
			get { return _indexes; }
			private set { _indexes = value; }
		}

		string _name;

		[Category("Persistence")]
		[ModelLevel(ModelLevel.ProjectCreation)]
		[DisplayName("Name")]
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				// Names longer than the project maximum are shortened so they still differ from
				// every other table's name. This happens only once Database and its Project are
				// set, which is why the creation methods assign Database before Name.
				if (Database != null && Database.Project != null && value != null && value.Length > Database.Project.MaxTableNameLength)
				{
					List<string> otherNames = new List<string>();
					foreach (Table table in Database.Tables)
					{
						if (table != this)
						{
							otherNames.Add(table.Name);
						}
					}
					_name = ConvertUtilities.TruncateName(value, Database.Project.MaxTableNameLength, otherNames);
				}
				else
				{
					_name = value;
				}
			}
		}

		internal string _shortName;

		private Entity _entity;

		private bool _isCreating;

		Database _database;

		[Category("Persistence")]
		[ModelLevel(ModelLevel.ProjectCreation)]
		[DisplayName("Database")]
		public Database Database
		{
			get { return _database; }
			internal set { _database = value; }
		}

		private Dictionary<string, object> _data;

		[Browsable(false)]
		public IDictionary<string, object> Data
		{
			// Created on first use, with keys compared ignoring case under the current culture.
			get { return _data ?? (_data = new Dictionary<string, object>(StringComparer.CurrentCultureIgnoreCase)); }
		}

		#region Model

		[Category("Model")]
		[ModelLevel(ModelLevel.ProjectCreation)]
		[DisplayName("Entity")]
		public virtual Entity Entity
		{
			get { return _entity; }
		}

		Relation _relation;

		/// <summary>
		/// Gets or sets the relation corresponding to this table.
		/// </summary>
		[Category("Model")]
		[ModelLevel(ModelLevel.ProjectCreation)]
		[DisplayName("Relation")]
		public Relation Relation
		{
			get { return _relation; }
			private set { _relation = value; }
		}

		/// <summary>
		/// A helper for retrieving the <see cref="CodeFluent.Model.Persistence.Procedure"/> from the <see cref="Procedures"/> collection.
		/// </summary>
		/// <param name="type">The procedure type to look for.</param>
		/// <returns>The found <see cref="CodeFluent.Model.Persistence.Procedure"/> or <see langword="null"/>.</returns>
		public Procedure GetRelationProcedure(ProcedureType type)
		{
			// Only save-relation and delete-relation procedures can be asked for, and only on a
			// relation table. The first procedure of that type is returned, or null.
			if (type != ProcedureType.SaveRelation && type != ProcedureType.DeleteRelation)
				throw new ArgumentException(null, Handler.GetValue<string>(2942, typeof(Table).Assembly)); ;

			if (Relation == null)
				throw new InvalidOperationException();

			foreach (Procedure procedure in Procedures)
			{
				if (procedure.ProcedureType == type)
				{
					return procedure;
				}
			}

			return null;
		}

		ProcedureCollection _procedures;

		[Category("Persistence")]
		[DisplayName("Procedures")]
		[ModelLevel(ModelLevel.ProjectCreation)]
		public ProcedureCollection Procedures
		{
			get { return _procedures; }
			private set { _procedures = value; }
		}

		TableColumnCollection _columns;

		[Category("Persistence")]
		[ModelLevel(ModelLevel.ProjectCreation)]
		[DisplayName("Columns")]
		public TableColumnCollection Columns
		{
			get { return _columns; }
			private set { _columns = value; }
		}

		#region relations

		TableColumnCollection _relationKeyColumns;

		/// <summary>
		/// Columns associated with a relation.
		/// </summary>
		[Category("Persistence")]
		[ModelLevel(ModelLevel.ProjectCreation)]
		[DisplayName("Relation Key Columns")]
		public TableColumnCollection RelationKeyColumns
		{
			get { return _relationKeyColumns; }
			private set { _relationKeyColumns = value; }
		}

		TableColumnCollection _relationRelatedKeyColumns;

		/// <summary>
		/// Columns associated with a symmetric relation.
		/// </summary>
		[Category("Persistence")]
		[ModelLevel(ModelLevel.ProjectCreation)]
		[DisplayName("Relation Related Key Columns")]
		public TableColumnCollection RelationRelatedKeyColumns
		{
			get { return _relationRelatedKeyColumns; }
			private set { _relationRelatedKeyColumns = value; }
		}

		[Category("Persistence")]
		[DisplayName("Cross Store")]
		[ModelLevel(ModelLevel.ProjectCreation)]
		public bool IsCrossStore
		{
			get
			{
				return Relation != null && Relation.IsCrossStore;
			}
		}

		#endregion

		TableColumnCollection _identityColumns;

		[Category("Persistence")]
		[DisplayName("Identity Columns")]
		[ModelLevel(ModelLevel.ProjectCreation)]
		public TableColumnCollection IdentityColumns
		{
			get
			{
				// Computed on first read and then cached, so identity columns added after that
				// first read are not included.
				if (_identityColumns == null)
				{
					_identityColumns = new TableColumnCollection(this);
					foreach (Column column in Columns)
					{
						if (column.IsIdentity)
							_identityColumns.Add(column);
					}
				}
				return _identityColumns;
			}
		}

		Constraint _primaryKey;
		[Category("Persistence")]
		[ModelLevel(ModelLevel.ProjectCreation)]
		[DisplayName("Primary Key")]
		public Constraint PrimaryKey
		{
			get
			{
				// With no key set, Constraints is scanned; when several primary keys are present
				// the last one found wins.
				if (_primaryKey == null)
				{
					foreach (Constraint constraint in Constraints)
					{
						if (constraint.ConstraintType == ConstraintType.PrimaryKey)
							_primaryKey = constraint;
					}
				}
				return _primaryKey;
			}
			// Setting a key demotes every other primary-key constraint in the table to Unique and
			// adds the new one to Constraints. Null only clears the field and still demotes the
			// others.
			set
			{
				if (value != null && value.ConstraintType != ConstraintType.PrimaryKey)
				{
					throw new ArgumentException(null, Handler.GetValue<string>(957, typeof(Table).Assembly));
				}
				_primaryKey = value;
				foreach (Constraint constraint in Constraints)
				{
					if (constraint != null && constraint != value && constraint.ConstraintType == ConstraintType.PrimaryKey)
					{
						constraint.ConstraintType = ConstraintType.Unique;
					}
				}
				if (_primaryKey != null)
				{
					_primaryKey.ConstraintType = ConstraintType.PrimaryKey;
					Constraints.Add(_primaryKey);
				}
			}
		}

		/// <summary>
		/// Gets the first foreign key matching the arguments.
		/// </summary>
		/// <param name="referencedTable">The table referenced by the requested foreign key.</param>
		/// <param name="searchAscendency">Indicates is inherited constraints should be taken into account.</param>
		/// <returns>The matching <see cref="Constraint"/> or null if no one is found.</returns>
		public Constraint GetForeignKey(Table referencedTable, bool searchAscendency)
		{
			// Looks up with no relation filter, which accepts a foreign key for any relation.
			if (referencedTable == null)
				throw new ArgumentNullException("referencedTable");
			return GetForeignKey(referencedTable, (Relation)null);
		}

		internal Constraint GetForeignKey(int depth, Table referencedTable, Relation relation)
		{
			return GetForeignKey(depth, referencedTable, relation, ForeignKeyFlags.None);
		}

		/// <summary>
		/// Gets the first foreign key matching the arguments.
		/// </summary>
		/// <param name="referencedTable">The table referenced by the requested foreign key.</param>
		/// <param name="relation">For a table of <see cref="RelationType.ManyToMany"/> type, giving the relation directly is mandatory to get the right foreign key.
		/// <para>This argument can be <see langword="null"/>.</para>
		/// </param>
		/// <returns>The matching <see cref="Constraint"/> or <see langword="null"/> if no one is found.</returns>
		public Constraint GetForeignKey(Table referencedTable, Relation relation)
		{
			return GetForeignKey(referencedTable, relation, ForeignKeyFlags.None);
		}

		public Constraint GetForeignKey(Table referencedTable, Relation relation, ForeignKeyFlags requiredFlags)
		{
			if (referencedTable == null)
				throw new ArgumentNullException("referencedTable");
			return GetForeignKey(0, referencedTable, relation, requiredFlags);
		}

		/// <summary>
		/// Tries the given relation first, then its symmetric relation, then any relation to the
		/// same table. The extra tries run only when a relation was given.
		/// </summary>
		internal Constraint GetForeignKey(int depth, Table referencedTable, Relation relation, ForeignKeyFlags requiredFlags)
		{
			Constraint foreignKey = FindForeignKey(referencedTable, relation, requiredFlags);
			if (foreignKey == null && relation != null)
			{
				if (relation.SymmetricRelation != null)
					foreignKey = FindForeignKey(referencedTable, relation.SymmetricRelation, requiredFlags);
				if (foreignKey == null)
					foreignKey = FindForeignKey(referencedTable, null, requiredFlags);
			}

			return foreignKey;
		}

		/// <summary>
		/// A flags value of None accepts any key; other values need every required bit set. Keys
		/// are compared on referenced tables by IsEquivalent, so matching is by bracketed full
		/// name.
		/// </summary>
		private Constraint FindForeignKey(Table referencedTable, Relation relation, ForeignKeyFlags requiredFlags)
		{
			foreach (Constraint foreignKey in ForeignKeys)
			{
				if (requiredFlags == ForeignKeyFlags.None || (foreignKey.ForeignKeyFlags & requiredFlags) == requiredFlags)
				{
					if (foreignKey.ReferencedTable.IsEquivalent(referencedTable))
					{
						if (relation == null || foreignKey.Relation == relation)
							return foreignKey;
					}
				}
			}
			// When no direct match exists, the search moves up the referenced table's base chain.
			// For example, a key referencing Animal is found when asked for Dog derived from
			// Animal. The loop stops at a table with no base or whose base is itself.
			if (referencedTable.BaseTable != null)
			{
				while (referencedTable.BaseTable != null && !referencedTable.IsEquivalent(referencedTable.BaseTable))
				{
					referencedTable = referencedTable.BaseTable;

					foreach (Constraint foreignKey in ForeignKeys)
					{
						if (requiredFlags == ForeignKeyFlags.None || (foreignKey.ForeignKeyFlags & requiredFlags) == requiredFlags)
						{
							if (foreignKey.ReferencedTable.IsEquivalent(referencedTable))
							{
								if (relation == null || foreignKey.Relation == relation)
									return foreignKey;
							}
						}
					}
				}
			}
			return null;
		}

		[Category("Persistence")]
		[DisplayName("Foreign Keys")]
		[ModelLevel(ModelLevel.ProjectCreation)]
		public ConstraintCollection ForeignKeys
		{
			// Builds a new collection on every read, so changes to it do not reach Constraints.
			get
			{
				ConstraintCollection foreignKeys = new ConstraintCollection(null);
				foreach (Constraint constraint in Constraints)
				{
					if (constraint.ConstraintType == ConstraintType.ForeignKey)
						foreignKeys.Add(constraint);
				}
				return foreignKeys;
			}
		}

		[Category("Persistence")]
		[DisplayName("Short Name")]
		[ModelLevel(ModelLevel.ProjectCreation)]
		public string ShortName
		{
			get
			{
				// Made on first read from the entity's persistence short name, or else from Name,
				// avoiding short names other tables already hold. The result therefore depends on
				// the order tables are first asked.
				if (_shortName == null && Database != null)
				{
					DistinctDictionary<string> existingNames = new DistinctDictionary<string>(StringComparer.CurrentCultureIgnoreCase);
					foreach (Table table in Database.Tables)
					{
						if (table != this && table._shortName != null)
							existingNames.Add(table.ShortName);
					}
					string baseName = Name;
					if (Entity != null && !string.IsNullOrEmpty(Entity.PersistenceShortName))
						baseName = Entity.PersistenceShortName;
					_shortName = ShortNameUtilities.CreateShortName(existingNames, Database.Project.PersistenceShortNameLength, baseName);
				}
				return _shortName;
			}
			internal set
			{
				_shortName = value;
			}
		}

		Column _trackCreationUserColumn;

		[Category("Persistence")]
		[DisplayName("TrackCreationUser Column")]
		[ModelLevel(ModelLevel.ProjectCreation)]
		public Column TrackCreationUserColumn
		{
			get { return _trackCreationUserColumn; }
			internal set { _trackCreationUserColumn = value; }
		}

		Column _trackLastWriteUserColumn;

		[Category("Persistence")]
		[DisplayName("TrackLastWriteUser Column")]
		[ModelLevel(ModelLevel.ProjectCreation)]
		public Column TrackLastWriteUserColumn
		{
			get { return _trackLastWriteUserColumn; }
			internal set { _trackLastWriteUserColumn = value; }
		}

		Column _trackLastWriteTimeColumn;

		[Category("Persistence")]
		[DisplayName("TrackLastWriteTime Column")]
		[ModelLevel(ModelLevel.ProjectCreation)]
		public Column TrackLastWriteTimeColumn
		{
			get { return _trackLastWriteTimeColumn; }
			internal set { _trackLastWriteTimeColumn = value; }
		}

		Column _trackCreationTimeColumn;

		[Category("Persistence")]
		[DisplayName("TrackCreationTime Column")]
		[ModelLevel(ModelLevel.ProjectCreation)]
		public Column TrackCreationTimeColumn
		{
			get { return _trackCreationTimeColumn; }
			internal set { _trackCreationTimeColumn = value; }
		}

		Column _rowVersionColumn;

		[Category("Persistence")]
		[DisplayName("RowVersion Column")]
		[ModelLevel(ModelLevel.ProjectCreation)]
		public Column RowVersionColumn
		{
			get { return _rowVersionColumn; }
			internal set { _rowVersionColumn = value; }
		}

		Column _typeNameColumn;

		[Category("Persistence")]
		[DisplayName("TypeName Column")]
		[ModelLevel(ModelLevel.ProjectCreation)]
		public Column TypeNameColumn
		{
			get { return _typeNameColumn; }
			internal set { _typeNameColumn = value; }
		}

		string _schema;

		/// <summary>
		/// Gets or sets the schema name.
		/// <para>If not explicitly set, the name of the schema associated with the Entity.Schema or Relation.Schema if any.</para>
		/// </summary>
		[Category("Persistence")]
		[DisplayName("Schema")]
		[ModelLevel(ModelLevel.ProjectCreation)]
		public string Schema
		{
			// An explicit schema wins, then the entity's schema, then the relation's. Null when
			// none is set.
			get
			{
				if (_schema != null)
					return _schema;

				if (Entity != null)
					return Entity.Schema;

				if (Relation != null)
					return Relation.Schema;

				return _schema;
			}
			set { _schema = value; }
		}

		Table _baseTable;

		[Category("Persistence")]
		[ModelLevel(ModelLevel.ProjectCreation)]
		[DisplayName("Base Table")]
		public virtual Table BaseTable
		{
			get
			{
				if (_entity == null)
					return null;

				if (_entity.BaseEntity == null)
					return null;

				// Looked up by base entity in Database.Tables and cached after the first
				// successful lookup.
				return _baseTable ?? (_baseTable = Database.Tables[_entity.BaseEntity]);
			}
		}

		Table _rootTable;

		[Category("Persistence")]
		[ModelLevel(ModelLevel.ProjectCreation)]
		[DisplayName("Root Table")]
		public virtual Table RootTable
		{
			get
			{
				if (_entity == null)
					return null;

				// A table with an entity but no root table raises an internal exception; every
				// creation path sets _rootTable before returning.
				if (_rootTable == null)
					throw new CodeFluentInternalException();

				return _rootTable;
			}
		}

		TableCollection _referencingTables;

		[Category("Persistence")]
		[ModelLevel(ModelLevel.ProjectCreation)]
		[DisplayName("Referencing Tables")]
		public TableCollection ReferencingTables
		{
			get { return _referencingTables ?? (_referencingTables = new TableCollection(null)); }
		}

		/// <summary>
		/// Gets, if exists, the <see cref="Constraint"/> relating this table to its ascendant.
		/// Returns null in case of none found.
		/// </summary>
		/// <param name="ascendantTable">The ascendant table.</param>
		/// <returns>The corresponding <see cref="Constraint"/> or <see langword="null"/> if none found.</returns>
		public Constraint GetAscendantConstraint(Table ascendantTable)
		{
			// The argument must be one of this table's ascendants, otherwise ArgumentException.
			// The first foreign key flagged Ascendant that references it is returned.
			if (ascendantTable == null)
				throw new ArgumentNullException(Handler.GetValue<string>(457, typeof(Table).Assembly));

			Table ascendant = AscendantTables[ascendantTable.Key];
			if (ascendant == null)
				throw new ArgumentException(null, Handler.GetValue<string>(457, typeof(Table).Assembly));

			foreach (Constraint constraint in Constraints)
			{
				if (constraint.ConstraintType == ConstraintType.ForeignKey &&
					(constraint.ForeignKeyFlags & ForeignKeyFlags.Ascendant) == ForeignKeyFlags.Ascendant &&
					constraint.ReferencedTable.IsEquivalent(ascendantTable))
				{
					return constraint;
				}
			}

			return null;
		}

		[Category("Persistence")]
		[DisplayName("Ascendant Tables")]
		[ModelLevel(ModelLevel.ProjectCreation)]
		public virtual TableCollection AscendantTables
		{
			get
			{
				// Recursive and nearest first. For C derived from B derived from A, C gives [B,
				// A]. Tables without a project-derived entity give an empty collection.
				TableCollection tables = new TableCollection(null);
				if (_entity != null && _entity.IsProjectDerived && BaseTable != null)
				{
					tables.Add(BaseTable);
					foreach (Table ascendantTable in BaseTable.AscendantTables)
						tables.Add(ascendantTable);
				}
				return tables;
			}
		}

		#endregion

		#region IDisplayNamedObject Members

		[ModelLevel(ModelLevel.ViewHierarchy)]
		[DisplayName("Display Name")]
		[Description("Defines this table display name. Used mostly for debugging purposes.")]
		[Category("Document Object Model")]
		public string DisplayName
		{
			get { return FullName; }
		}

		#endregion

		#region IFullNamedObject Members

		[Category("Persistence")]
		[ModelLevel(ModelLevel.ProjectCreation)]
		[DisplayName("Full Name With Schema")]
		public string FullNameWithSchema
		{
			get
			{
				if (string.IsNullOrEmpty(Schema))
					return FullName;
				// The schema goes between two looked-up strings before the full name. An empty
				// schema gives the plain full name.
				return Handler.GetValue<string>(2347, typeof(Table).Assembly) + Schema + Handler.GetValue<string>(2319, typeof(Table).Assembly) + FullName;
			}
		}

		[Category("Persistence")]
		[ModelLevel(ModelLevel.ProjectCreation)]
		[DisplayName("Full Name")]
		public string FullName
		{
			// The name in square brackets; for example "Order" gives "[Order]".
			get { return "[" + Name + "]"; }
		}

		#endregion

		#region Estimated size

		[Category("Persistence")]
		[ModelLevel(ModelLevel.ProjectCreation)]
		[DisplayName("Estimated Maximum Size")]
		public string EstimatedMaxSize
		{
			get
			{
				// Columns reporting a negative size count as uncomputable and are left out of the
				// sum. Their count is appended with singular or plural text. For example, sizes 4,
				// 8 and -1 give "12" followed by text holding 1.
				int value = 0;
				int uncomputableSized = 0;
				foreach (Column column in Columns)
				{
					if (column.EstimatedMaxSize < 0)
						uncomputableSized++;
					else
						value += column.EstimatedMaxSize;
				}
				if (uncomputableSized == 0)
					return value.ToString(CultureInfo.InvariantCulture);
				else if (uncomputableSized == 1)
					return value.ToString(CultureInfo.InvariantCulture) + Handler.GetValue<string>(2671, typeof(Table).Assembly) + uncomputableSized + Handler.GetValue<string>(1114, typeof(Table).Assembly);
				else
					return value.ToString(CultureInfo.InvariantCulture) + Handler.GetValue<string>(2671, typeof(Table).Assembly) + uncomputableSized + Handler.GetValue<string>(2498, typeof(Table).Assembly);
			}
		}

		[Category("Persistence")]
		[DisplayName("Estimated Minimum Size")]
		[ModelLevel(ModelLevel.ProjectCreation)]
		public string EstimatedMinSize
		{
			get
			{
				// Negative column minimums are skipped, so the total counts only computable
				// columns.
				int value = 0;
				foreach (Column column in Columns)
				{
					if (column.EstimatedMinSize >= 0)
						value += column.EstimatedMinSize;
				}
				return value.ToString(CultureInfo.InvariantCulture);
			}
		}

		#endregion

		#region Equivalence

		/// <summary>
		/// Indicates if the other table is equivalent to this one.
		/// </summary>
		/// <remarks>This test might be insufficient to check some type of entity inheritance.</remarks>
		public bool IsEquivalent(Table obj)
		{
			// Null is never equivalent; the same instance always is.
			if (ReferenceEquals(obj, null))
				return false;

			if (ReferenceEquals(obj, this))
				return true;

			// Only bracketed names are compared, ignoring case with the invariant culture, so
			// "[order]" matches "[Order]" whatever their schemas.
			return string.Compare(FullName, obj.FullName, StringComparison.InvariantCultureIgnoreCase) == 0;
		}

		#endregion

		public virtual String ToString(String format, IFormatProvider formatProvider)
		{
			// An empty format falls back to the default object ToString, which gives the type
			// name.
			if (string.IsNullOrEmpty(format))
				return base.ToString();

			return ConvertUtilities.Format(this, format, formatProvider);
		}

		#region IKeyable<string> Members

		/// <summary>
		/// Raises the KeyChanged event.
		/// </summary>
		protected void OnKeyChanged(string oldKey)
		{
			// The delegate is copied before the null check, so a handler removed between the check
			// and the call cannot cause a null invocation.
			EventHandler<KeyChangedEventArgs<string>> handler = _keyChanged;

			if (handler != null)
				handler(this, new KeyChangedEventArgs<string>(oldKey));
		}


		[Browsable(false)]
		public string Key
		{
			get
			{
				// The key is the bare name without a schema, otherwise the schema, a looked-up
				// separator and the name.
				if (string.IsNullOrEmpty(Schema))
					return Name;
				return Schema + Handler.GetValue<string>(635, typeof(Table).Assembly) + Name;
			}
		}

		#endregion

		#region IComparable<Table> Members

		public virtual int CompareTo(Table other)
		{
			if (ReferenceEquals(other, null))
				throw new ArgumentNullException(Handler.GetValue<string>(3014, typeof(Table).Assembly));
			// Ordering uses Name alone with culture-sensitive string comparison; schema plays no
			// part.
			return Name.CompareTo(other.Name);
		}

		int IComparable.CompareTo(object obj)
		{
			if (ReferenceEquals(obj, null))
				throw new ArgumentNullException(Handler.GetValue<string>(439, typeof(Table).Assembly));
			Table other = obj as Table;
			if (ReferenceEquals(other, null))
				throw new ArgumentException(null, Handler.GetValue<string>(439, typeof(Table).Assembly));
			return CompareTo(other);
		}

		#endregion

		#region IXmlElementOwner Members

		/// <summary>
		/// The entity's element, else the relation's elements, else an empty array, so callers
		/// never get null.
		/// </summary>
		protected virtual XmlElement[] GetElements()
		{
			if (_entity != null)
				return new XmlElement[] { _entity.Element };
			if (Relation != null)
				return Relation.Elements;

			return new XmlElement[0];
		}

		XmlElement[] IXmlElementOwner.Elements
		{
			get { return GetElements(); }
		}

		/// <summary>
		/// The model node a table reports source information from: the entity first, then the
		/// relation.
		/// </summary>
		private INodeInfo SourceNode
		{
			get
			{
				if (Entity != null)
					return Entity;
				if (Relation != null)
					return Relation;

				return null;
			}
		}

		/// <summary>
		/// Each INodeInfo and IXmlLineInfo member forwards to the source node and falls back to
		/// Guid.Empty, null, false or 0 when there is none.
		/// </summary>
		Guid INodeInfo.Id
		{
			get
			{
				INodeInfo node = SourceNode;
				if (node != null)
					return node.Id;

				return Guid.Empty;
			}
		}

		string INodeInfo.FilePath
		{
			get
			{
				INodeInfo node = SourceNode;
				if (node != null)
					return node.FilePath;

				return null;
			}
		}

		public bool HasLineInfo()
		{
			INodeInfo node = SourceNode;
			return node != null && node.HasLineInfo();
		}

		[Browsable(false)]
		public int LineNumber
		{
			get
			{
				INodeInfo node = SourceNode;
				if (node != null)
					return node.LineNumber;

				return 0;
			}
		}

		[Browsable(false)]
		public int LinePosition
		{
			get
			{
				INodeInfo node = SourceNode;
				if (node != null)
					return node.LinePosition;

				return 0;
			}
		}

		#endregion
	}
}
