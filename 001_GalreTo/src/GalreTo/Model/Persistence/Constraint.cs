/*
 * Models one database constraint of a table (primary key, foreign key, unique, type-unique,
 * default or undefined) with its columns, referenced table and columns, optional relation and the
 * XML elements it came from. There are two ways to build one. The public parameterless constructor
 * sets m_readOnlyConstraint and gives the instance a GUID name until a Table is set. The internal
 * constructor checks both column sets against their tables, registers the constraint with its
 * relation by FullName, and reads a save-procedure attribute. ShortName and FullName are computed
 * on first read and cached: the project's naming convention is asked first, then BuildShortName or
 * BuildFullName join a type prefix and table and column names with the project's separator. Key,
 * IsEquivalent and CompareTo rest on these names, and line and node information fall back to the
 * owning Table.
 */
namespace GalreTo.Model.Persistence
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Text;
    using System.Xml;

    using GalreTo.Runtime;
    using GalreTo.Runtime.Utilities;

    using GalreTo.Model.Common;
    using GalreTo.Model.Common.Design;
    using GalreTo.Model.Common.Naming;
    using GalreTo.Model.Design;
    using SytaRa.License;

    /// <summary>
    /// Defines a database constraint of a <see cref="Table"/>.
    /// </summary>
    [TypeConverter(typeof(ModelTypeConverter))]
    [ModelPropertyTab()]
    [System.Diagnostics.DebuggerDisplay("{DisplayName}")]
    public sealed class Constraint : INodeInfo, IDisplayNamedObject, IFullNamedObject, IShortNamedObject, IKeyable<string>, IComparable<Constraint>, IEquivalent<Constraint>, IXmlElementOwner, IComparable, IFormattable, IXmlLineInfo
    {
        /// <summary>
        /// Backing store for Data, created on first access.
        /// </summary>
        Dictionary<string, object> m_data;
        /// <summary>
        /// Source XML elements; Elements substitutes an empty array when this is null, and the
        /// internal constructor reads the save-procedure attribute from the first entry.
        /// </summary>
        XmlElement[] m_elements;
        /// <summary>
        /// Cached or explicitly set short name; null means the ShortName getter will compute it on
        /// next read.
        /// </summary>
        string m_shortName;
        /// <summary>
        /// Cached or explicitly set full name; null means the FullName getter will compute it on
        /// next read. Because it is cached, later column changes do not alter an already computed
        /// name.
        /// </summary>
        string m_fullName;
        /// <summary>
        /// Null means "inherit": MustNotCheck then falls back to the entity or project default.
        /// </summary>
        bool? m_mustNotCheck;
        /// <summary>
        /// Explicit referenced table; when null on a primary key, ReferencedTable returns Table
        /// instead.
        /// </summary>
        Table m_referencedTable;
        ConstraintType m_constraintType;
        /// <summary>
        /// True only for instances made by the public constructor; while Table is null such
        /// instances report the GUID as their names and skip table-dependent parts of DisplayName
        /// and BuildFullName.
        /// </summary>
        readonly bool m_readOnlyConstraint;
        /// <summary>
        /// Per-instance GUID text used as both ShortName and FullName while a constructor-default
        /// instance has no Table, so two such instances never share a key.
        /// </summary>
        readonly string m_readOnlyConstraintGuid;
        bool m_mustCreateSaveProcedure;
        /// <summary>
        /// Null means JoinType is derived from the relation property's nullability.
        /// </summary>
        ProcedureJoinType? m_procedureJoinType;
        ForeignKeyFlags m_foreignKeyFlags;
        /// <summary>
        /// Defines the parent table of this constraint.
        /// </summary>
        private Table m_table;
        /// <summary>
        /// Defines the relation if constraint is a relation.
        /// </summary>
        private Relation m_relation;
        /// <summary>
        /// Defines columns to retrieve.
        /// </summary>
        private ColumnCollection m_columns;
        /// <summary>
        /// Defines the referenced columns to retrieve.
        /// </summary>
        private ColumnCollection m_referencedColumns;

        /// <summary>
        /// Initializes a new instance of the <see cref="Constraint"/> class.
        /// </summary>
        public Constraint()
        {
            // Marks this instance as the table-less kind, which makes the name getters return
            // m_readOnlyConstraintGuid until Table is assigned.
            this.m_readOnlyConstraint = true;
            // A fresh GUID formatted with the format string Handler.GetValue returns; each
            // parameterless construction gets a different value.
            this.m_readOnlyConstraintGuid = Guid.NewGuid().ToString(Handler.GetValue<string>(2525, System.Reflection.Assembly.GetExecutingAssembly()));
            // Columns is owned by this constraint, while ReferencedColumns is created with a null
            // owner.
            this.Columns = new ColumnCollection(this);
            this.ReferencedColumns = new ColumnCollection(null);
        }

        /// <summary>
        /// Requires table whenever columns is given and referencedTable whenever referencedColumns
        /// is given, because each column's Table is checked against them; a passed collection must
        /// not be empty, and a foreign key must end up with both sides non-empty, otherwise an
        /// internal exception is thrown.
        /// </summary>
        internal Constraint(Table table, Table referencedTable, ColumnCollection columns, ColumnCollection referencedColumns, ConstraintType constraintType, Relation relation, XmlElement[] elements, bool? mustNotCheck)
        {
            // Elements are stored first so that the save-procedure flag can be read from them at
            // the end.
            this.m_elements = elements;
            this.Table = table;
            this.m_referencedTable = referencedTable;
            this.m_constraintType = constraintType;
            this.Relation = relation;
            this.m_mustNotCheck = mustNotCheck;
            this.Columns = new ColumnCollection(this);
            if (columns != null)
            {
                // An empty but non-null collection is rejected, whereas a null one just leaves
                // Columns empty, which is still allowed for every type except ForeignKey.
                if (columns.Count == 0)
                    throw new CodeFluentInternalException();
                // The entries are passed through CopyTo into this constraint's own collection
                // instead of keeping the caller's collection.
                columns.CopyTo(this.Columns);
                foreach (Column column in columns)
                {
                    // Every column must belong to a table equivalent to the constraint's table;
                    // one foreign column aborts construction.
                    if (!table.IsEquivalent(column.Table))
                    {
                        throw new CodeFluentInternalException();
                    }
                }
            }
            // Checked after copying so a foreign key built with columns == null also fails here.
            if ((constraintType == ConstraintType.ForeignKey) && (this.Columns.Count == 0))
                throw new CodeFluentInternalException();

            this.ReferencedColumns = new ColumnCollection(null);
            if (referencedColumns != null)
            {
                if (referencedColumns.Count == 0)
                    throw new CodeFluentInternalException();
                // Same copying rule as for Columns, but into the owner-less referenced collection.
                referencedColumns.CopyTo(this.ReferencedColumns);
                foreach (Column column in referencedColumns)
                {
                    // Referenced columns must all belong to a table equivalent to referencedTable.
                    if (!referencedTable.IsEquivalent(column.Table))
                    {
                        throw new CodeFluentInternalException();
                    }
                }
            }
            if ((constraintType == ConstraintType.ForeignKey) && (this.ReferencedColumns.Count == 0))
                throw new CodeFluentInternalException();

            // Registration must come after both column sets are filled, because reading FullName
            // here computes and caches the name from those columns, table names and the naming
            // convention.
            if (this.Relation != null)
            {
                // The lookup by FullName keeps a relation from holding two constraints with the
                // same full name; an existing entry wins and this instance is not added.
                if (this.Relation.Constraints[this.FullName] == null)
                    this.Relation.Constraints.Add(this);
                // For a many-to-many relation the same constraint instance is also registered in
                // the linked relation, under the same duplicate check.
                if ((this.Relation.RelationType == RelationType.ManyToMany) && (this.Relation.LinkedRelation != null))
                {
                    if (this.Relation.LinkedRelation.Constraints[this.FullName] == null)
                        this.Relation.LinkedRelation.Constraints.Add(this);
                }
            }

            if (this.m_elements != null)
            {
                // Only the first element is consulted, the attribute name comes from
                // Handler.GetValue, and a missing attribute yields false; an empty array also
                // yields false.
                this.m_mustCreateSaveProcedure = this.m_elements.Length > 0 && XmlUtilities.GetAttribute(this.m_elements[0], Handler.GetValue<string>(259, System.Reflection.Assembly.GetExecutingAssembly()), false);
            }
        }

        /// <summary>
        /// Builds the mirror of this constraint: tables and column sets are swapped, the relation
        /// becomes Relation.SymmetricRelation (or null), and elements and the no-enforce override
        /// are shared. The new constraint registers itself with that relation through the internal
        /// constructor, so it is subject to the same validation.
        /// </summary>
        private Constraint CreateSymmetricConstraint()
        {
            Constraint constraint;

            if (this.Relation == null)
                constraint = new Constraint(this.ReferencedTable, this.Table, this.ReferencedColumns, this.Columns, this.m_constraintType, null, this.m_elements, this.m_mustNotCheck);
            else
                constraint = new Constraint(this.ReferencedTable, this.Table, this.ReferencedColumns, this.Columns, this.m_constraintType, this.Relation.SymmetricRelation, this.m_elements, this.m_mustNotCheck);

            // The new constraint starts with default ForeignKeyFlags; only the bits of the mask
            // returned by Handler.GetValue are carried over, and only when all of them are set on
            // this constraint.
            if (((int)this.ForeignKeyFlags & Handler.GetValue<int>(775, System.Reflection.Assembly.GetExecutingAssembly())) == Handler.GetValue<int>(775, System.Reflection.Assembly.GetExecutingAssembly()))
                constraint.ForeignKeyFlags = (ForeignKeyFlags)((int)constraint.ForeignKeyFlags | Handler.GetValue<int>(775, System.Reflection.Assembly.GetExecutingAssembly()));

            return constraint;
        }

        /// <summary>
        /// Builds the fallback short name from short names: prefix, table, each column, each
        /// referenced column, then referenced table, all joined by the project's separator. For a
        /// prefix P, separator '_', table "Ord", column "CustId", referenced column "Id" and
        /// referenced table "Cust" the result is P_Ord_CustId_Id_Cust.
        /// </summary>
        internal string BuildShortName()
        {
            string prefix = GetPrefix(this.ConstraintType);

            // Instances from the internal constructor always take this branch; a
            // constructor-default instance without Table gets the bare prefix.
            if ((!m_readOnlyConstraint) || (this.Table != null))
            {
                prefix = prefix + this.Table.Database.Project.PersistenceTableIdentifierSeparatorChar + this.Table.ShortName;
                // With no columns the error goes to Project.Throw with the type and both table
                // names, and null is returned if that call returns.
                if (this.Columns.Count == 0)
                {
                    Project.Throw(this.Table.Database.Project, new CodeFluentException(this, MessageFormatter.Format(Handler.GetValue<string>(1608, System.Reflection.Assembly.GetExecutingAssembly()), this.ConstraintType, this.Table.Name, this.ReferencedTable.Name)));
                    return null;
                }
                foreach (Column column in this.Columns)
                {
                    prefix = prefix + this.Table.Database.Project.PersistenceTableIdentifierSeparatorChar + column.ShortName;
                }
                // Referenced columns are appended after the constrained columns, so their order in
                // each collection shapes the name.
                foreach (Column column in this.ReferencedColumns)
                {
                    prefix = prefix + this.Table.Database.Project.PersistenceTableIdentifierSeparatorChar + column.ShortName;
                }
                prefix = prefix + this.Table.Database.Project.PersistenceTableIdentifierSeparatorChar + this.ReferencedTable.ShortName;
            }

            return prefix;
        }

        /// <summary>
        /// Gets or sets the ShortName constraint name.
        /// </summary>
        /// <value>The ShortName constraint name.</value>
        [Category("Persistence")]
        [ModelLevel(GalreTo.Model.Common.Design.ModelLevel.Default)]
        [DisplayName("Short Name")]
        public string ShortName
        {
            // Lookup order: GUID for a table-less constructor-default instance, then the cached
            // value, then the relation's ConstraintShortName, then a per-property attribute for
            // primary keys, then the naming convention, and finally BuildShortName.
            get
            {
                if (m_readOnlyConstraint)
                {
                    if (this.Table == null)
                        return this.m_readOnlyConstraintGuid;
                }

                if (this.m_shortName == null)
                {
                    // The relation's name is returned directly and not stored in m_shortName, so a
                    // later change to the relation's ConstraintShortName is seen on the next read.
                    if (this.Relation != null && this.Relation.ConstraintShortName != null)
                        return this.Relation.ConstraintShortName;

                    // For a primary key of an entity-backed table, the first key property that
                    // carries the short-name attribute, fetched by the key from Handler.GetValue,
                    // supplies the name.
                    if (this.m_constraintType == ConstraintType.PrimaryKey && this.Table.Entity != null)
                    {
                        foreach (Property property in this.Table.Entity.KeyProperties)
                        {
                            // A key property declared on another entity is looked up among this
                            // entity's derived properties, and only the derived property's element
                            // is read.
                            if (!property.Entity.IsEquivalent(this.Table.Entity))
                            {
                                DerivedProperty derivedProperty = this.Table.Entity.DerivedProperties[property.Name];
                                // With no matching derived property, or no attribute on it, the
                                // loop moves to the next key property without reading the
                                // inherited property's own element.
                                if (derivedProperty == null)
                                    continue;
                                this.m_shortName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(derivedProperty.Element, Handler.GetValue<string>(3275, System.Reflection.Assembly.GetExecutingAssembly()), (string)null), true);
                                if (this.m_shortName == null)
                                    continue;
                                break;
                            }
                            // Reached only for key properties declared on the table's own entity.
                            this.m_shortName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(property.Element, Handler.GetValue<string>(3275, System.Reflection.Assembly.GetExecutingAssembly()), (string)null), true);
                            if (this.m_shortName != null)
                            {
                                break;
                            }
                        }
                    }

                    if (this.m_shortName == null)
                    {
                        // The naming convention may return null, in which case BuildShortName
                        // decides; either result is cached, including a null from BuildShortName.
                        this.m_shortName = this.Table.Database.Project.NamingConvention.GetShortName(this, null) ?? BuildShortName();
                    }
                }
                return this.m_shortName;
            }
            set
            {
                // Truncation applies only when the table, database and project are all known and
                // the value is longer than MaxConstraintNameLength; otherwise the value is stored
                // as given, including null, which makes the getter recompute on next read.
                if (this.Table != null && this.Table.Database != null && this.Table.Database.Project != null && value != null && value.Length > this.Table.Database.Project.MaxConstraintNameLength)
                {
                    List<string> referencedNames = new List<string>();
                    // Names of every other constraint in the database are collected so that
                    // TruncateName can avoid producing one of them; reading them may compute and
                    // cache those constraints' own short names.
                    foreach (Constraint constraint in this.Table.Database.Constraints)
                    {
                        // Excluding this instance by reference keeps the constraint's current name
                        // out of the set it must avoid.
                        if (!object.ReferenceEquals(constraint, this))
                        {
                            referencedNames.Add(constraint.ShortName);
                        }
                    }
                    this.m_shortName = ConvertUtilities.TruncateName(value, this.Table.Database.Project.MaxConstraintNameLength, referencedNames);
                }
                else
                {
                    this.m_shortName = value;
                }
            }
        }

        /// <summary>
        /// Gets the symmetric constraint (only for foreign keys).
        /// </summary>
        /// <returns>The symmetric constraint.</returns>
        public Constraint GetSymmetricConstraint()
        {
            // Only foreign keys have a mirror; every other type returns null, and each call for a
            // foreign key creates a new instance that registers itself with the symmetric
            // relation.
            if (this.m_constraintType != ConstraintType.ForeignKey)
            {
                return null;
            }
            return this.CreateSymmetricConstraint();
        }

        /// <summary>
        /// Gets a data container for storing user information associated with the model.
        /// </summary>
        [Browsable(false)]
        public IDictionary<string, object> Data
        {
            get
            {
                // Keys compare case-insensitively under the current culture, so "Key" and "key"
                // address the same entry.
                return this.m_data ?? (this.m_data = new Dictionary<string, object>(StringComparer.CurrentCultureIgnoreCase));
            }
        }

        /// <summary>
        /// Gets or sets the join type.
        /// </summary>
        /// <value>The join type.</value>
        [Category("Persistence")]
        [ModelLevel(GalreTo.Model.Common.Design.ModelLevel.Default)]
        [DisplayName("Join Type")]
        public ProcedureJoinType JoinType
        {
            get
            {
                // Without an explicit value, a relation whose property is persistence-nullable
                // joins LEFT OUTER and everything else joins INNER, so a nullable reference does
                // not drop rows.
                if (this.m_procedureJoinType == null)
                {
                    if (this.Relation != null && this.Relation.Property.IsPersistenceNullable)
                        return ProcedureJoinType.LeftOuter;
                    return ProcedureJoinType.Inner;
                }
                else
                    return this.m_procedureJoinType.Value;
            }
            set
            {
                // Setting any value, including Inner, fixes the join type and stops the derivation
                // from the relation.
                this.m_procedureJoinType = value;
            }
        }

        /// <summary>
        /// Gets or sets the ForeignKey flags.
        /// </summary>
        /// <value>The flags.</value>
        [ModelLevel(GalreTo.Model.Common.Design.ModelLevel.Default)]
        [Category("Persistence")]
        [DisplayName("ForeignKey Flags")]
        public ForeignKeyFlags ForeignKeyFlags
        {
            get { return this.m_foreignKeyFlags; }
            set { this.m_foreignKeyFlags = value; }
        }

        /// <summary>
        /// Gets the Table constraint defined in.
        /// </summary>
        /// <value>The Table Property.</value>
        [ModelLevel(GalreTo.Model.Common.Design.ModelLevel.Default)]
        [DisplayName("Table")]
        [Category("Persistence")]
        public Table Table
        {
            get { return this.m_table; }
            // Internal so that only this assembly can move a constraint to another table; setting
            // it on a constructor-default instance switches the name getters away from the GUID.
            internal set
            {
                this.m_table = value;
            }
        }

        /// <summary>
        /// Gets the relation if this constraint is used for a relation.
        /// </summary>
        /// <value>The relation if relation constraint, otherwise <b>null</b>.</value>
        [ModelLevel(GalreTo.Model.Common.Design.ModelLevel.Default)]
        [DisplayName("Relation")]
        [Category("Model")]
        public Relation Relation
        {
            get { return this.m_relation; }
            set { this.m_relation = value; }
        }

        /// <summary>
        /// Gets the columns to retrieve.
        /// </summary>
        /// <value>The columns to retrieve.</value>
        [DisplayName("Columns")]
        [ModelLevel(GalreTo.Model.Common.Design.ModelLevel.Default)]
        [Category("Persistence")]
        public ColumnCollection Columns
        {
            get { return this.m_columns; }
            private set { this.m_columns = value; }
        }

        /// <summary>
        /// Gets the columns to retrieve in referenced table.
        /// </summary>
        /// <value>The referenced columns to retrieve.</value>
        [ModelLevel(GalreTo.Model.Common.Design.ModelLevel.Default)]
        [DisplayName("Referenced Columns")]
        [Category("Persistence")]
        public ColumnCollection ReferencedColumns
        {
            get { return this.m_referencedColumns; }
            private set { this.m_referencedColumns = value; }
        }

        /// <summary>
        /// Gets the referenced table (see <see cref="P:GalreTo.Model.Persistence.Constraint.ReferencedColumns"/>).
        /// </summary>
        /// <value>The referenced table.</value>
        [DisplayName("Referenced Table")]
        [Category("Persistence")]
        [ModelLevel(GalreTo.Model.Common.Design.ModelLevel.Default)]
        public Table ReferencedTable
        {
            get
            {
                // A primary key with no explicit referenced table points at its own table, which
                // lets naming and CompareTo treat it like a self reference.
                if (this.m_referencedTable == null)
                    if (this.m_constraintType == ConstraintType.PrimaryKey)
                        return this.Table;
                return this.m_referencedTable;
            }
            // Assigning null restores the primary-key fallback to Table.
            set { this.m_referencedTable = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the database constraint must not be enforced.
        /// </summary>
        /// <value><b>true</b> if not enforced; otherwise, <b>false</b>.</value>
        /// <summary>
        /// The annotation (attribute of the elements the constraint comes from) that sets
        /// <see cref="MustNotCheck"/> for one constraint.
        /// </summary>
        internal const string MustNotCheckAnnotationName = "noEnforce";

        [Category("Persistence")]
        [ModelLevel(GalreTo.Model.Common.Design.ModelLevel.Default)]
        [DisplayName("No Enforce")]
        public bool MustNotCheck
        {
            // Precedence: explicit value, then true when there is no Table, then the negation of
            // the entity's DefaultPersistenceEnforce, then true when there is no Database, then
            // the negation of the project's DefaultPersistenceEnforce.
            get
            {
                if (this.m_mustNotCheck != null)
                    return this.m_mustNotCheck.Value;
                if (this.Table == null)
                    return true;
                if (this.Table.Entity != null)
                    return !this.Table.Entity.DefaultPersistenceEnforce;
                if (this.Table.Database == null)
                    return true;
                return !this.Table.Database.Project.DefaultPersistenceEnforce;
            }
            set
            {
                this.m_mustNotCheck = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to create save procedure.
        /// It applies only to Unique constraint.
        /// </summary>
        /// <value><b>true</b> to create save procedure; otherwise, <b>false</b>.</value>
        [ModelLevel(GalreTo.Model.Common.Design.ModelLevel.Advanced)]
        [Category("Persistence")]
        [DisplayName("Create Save Procedure")]
        public bool MustCreateSaveProcedure
        {
            // The stored flag survives a type change; it reads false for non-unique types and
            // reappears if ConstraintType is set back to Unique.
            get { return (this.m_constraintType != ConstraintType.Unique) ? false : this.m_mustCreateSaveProcedure; }
            set { this.m_mustCreateSaveProcedure = value; }
        }

        /// <summary>
        /// Gets or sets the type of the constraint.
        /// </summary>
        /// <value>The type of the constraint.</value>
        [ModelLevel(GalreTo.Model.Common.Design.ModelLevel.Default)]
        [Category("Persistence")]
        [DisplayName("Constraint Type")]
        public ConstraintType ConstraintType
        {
            get
            {
                return this.m_constraintType;
            }
            // Changing the type rewrites IsPrimaryKey on every column in Columns: true only for
            // PrimaryKey, so switching a primary key to another type clears the flag on all of
            // them.
            set
            {
                this.m_constraintType = value;
                foreach (Column column in this.Columns)
                {
                    column.IsPrimaryKey = (this.m_constraintType == ConstraintType.PrimaryKey);
                }
            }
        }

        #region IXmlElementOwner Members

        [Browsable(false)]
        [Category("Document Object Model")]
        public XmlElement[] Elements
        {
            // Never returns null; a constraint without source elements gets an empty array that is
            // then kept.
            get { return this.m_elements ?? (this.m_elements = new XmlElement[0]); }
        }

        [Category("Document Object Model")]
        public string ElementsOuterXml
        {
            // Concatenates each element's outer XML followed by a space, so the result has a
            // trailing space; with no elements it returns null rather than an empty string.
            get
            {
                string xml = null;
                foreach (XmlElement element in this.Elements)
                {
                    xml += element.OuterXml + " ";
                }
                return xml;
            }
        }

        #endregion

        /// <summary>
        /// Gets the text unique constraint names start with (the prefix of
        /// <see cref="ConstraintType.Unique"/>).
        /// </summary>
        public static string UniqueConstraintPrefix
        {
            // Same text GetPrefix returns for ConstraintType.Unique, so callers can recognize
            // unique constraint names.
            get { return GetPrefix(ConstraintType.Unique); }
        }

        /// <summary>
        /// Gets the text unique constraint names end with (none).
        /// </summary>
        public static string UniqueConstraintSuffix
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Gets the name of the unique constraint a single property declares: the unique (or
        /// type-unique) prefix, the entity's persistence name, the project's table identifier
        /// separator and the property's persistence name.
        /// </summary>
        internal static string GetDefaultNameFromProperty(Property property, bool typeUnique)
        {
            // Example: with entity persistence name "Customer", property "Email" and separator
            // '_', the result is the prefix followed by Customer_Email; without an entity name it
            // is the prefix followed by Email.
            if (property == null)
                throw new ArgumentNullException("property");

            string prefix = GetPrefix(typeUnique ? ConstraintType.TypeUnique : ConstraintType.Unique);
            string entityName = property.Entity == null ? null : property.Entity.PersistenceName;
            if (string.IsNullOrEmpty(entityName))
                return prefix + property.PersistenceName + UniqueConstraintSuffix;

            // A property without a project falls back to '_' as the separator.
            char separator = property.Project == null ? '_' : property.Project.PersistenceTableIdentifierSeparatorChar;
            return prefix + entityName + separator + property.PersistenceName + UniqueConstraintSuffix;
        }

        /// <summary>
        /// Gets the prefix of an object name depending on the type of the constraint.
        /// </summary>
        /// <param name="constraintType">Type of the constraint.</param>
        /// <returns>The prefix.</returns>
        public static string GetPrefix(ConstraintType constraintType)
        {
            // Each defined constraint type maps to its own prefix string from Handler.GetValue; a
            // value outside the enum, such as a cast integer, throws ArgumentException.
            switch (constraintType)
            {
                case ConstraintType.ForeignKey:
                    return Handler.GetValue<string>(1250, System.Reflection.Assembly.GetExecutingAssembly());
                case ConstraintType.Default:
                    return Handler.GetValue<string>(2337, System.Reflection.Assembly.GetExecutingAssembly());
                case ConstraintType.PrimaryKey:
                    return Handler.GetValue<string>(1042, System.Reflection.Assembly.GetExecutingAssembly());
                case ConstraintType.Unique:
                    return Handler.GetValue<string>(1129, System.Reflection.Assembly.GetExecutingAssembly());
                case ConstraintType.TypeUnique:
                    return Handler.GetValue<string>(1449, System.Reflection.Assembly.GetExecutingAssembly());
                case ConstraintType.Undefined:
                    return Handler.GetValue<string>(1080, System.Reflection.Assembly.GetExecutingAssembly());
                default:
                    throw new ArgumentException(null, Handler.GetValue<string>(40, System.Reflection.Assembly.GetExecutingAssembly()));
            }
        }

        /// <summary>
        /// Builds the fallback full name like BuildShortName but from the full Name of tables and
        /// columns; before that it rejects an empty column set and a repeated referenced column
        /// name.
        /// </summary>
        internal string BuildFullName()
        {
            string fullName = GetPrefix(this.ConstraintType);
            Project project = null;

            // project stays null when the table or database is missing; it is only used for error
            // reporting before the name-building branch.
            if (this.Table != null && this.Table.Database != null)
                project = this.Table.Database.Project;

            if (this.Columns.Count == 0)
            {
                // Missing tables are replaced by a placeholder from Handler.GetValue in the
                // message, so this error report works even for a constructor-default instance.
                Project.Throw(project, new CodeFluentException(this, MessageFormatter.Format(Handler.GetValue<string>(1608, System.Reflection.Assembly.GetExecutingAssembly()), this.ConstraintType, this.Table != null ? this.Table.Name : Handler.GetValue<string>(1657, System.Reflection.Assembly.GetExecutingAssembly()), this.ReferencedTable != null ? this.ReferencedTable.Name : Handler.GetValue<string>(1657, System.Reflection.Assembly.GetExecutingAssembly()))));
                return null;
            }

            // Referenced column names are tracked in a Hashtable, whose keys compare
            // case-sensitively; the second occurrence of a name reports an error naming that
            // column and this constraint.
            Hashtable names = new Hashtable();
            foreach (Column column in this.ReferencedColumns)
            {
                if (names.ContainsKey(column.Name))
                {
                    Project.Throw(project, new CodeFluentException(this, MessageFormatter.Format(Handler.GetValue<string>(3035, System.Reflection.Assembly.GetExecutingAssembly()), column.DisplayName, this.DisplayName, this.ShortName)));
                    return null;
                }
                else
                    names.Add(column.Name, null);
            }

            // Same branching as BuildShortName: constructor-default instances without Table keep
            // only the prefix.
            if ((!m_readOnlyConstraint) || (this.Table != null))
            {
                fullName = fullName + this.Table.Database.Project.PersistenceTableIdentifierSeparatorChar + this.Table.Name;
                foreach (Column column in this.Columns)
                {
                    fullName = fullName + this.Table.Database.Project.PersistenceTableIdentifierSeparatorChar + column.Name;
                }
                foreach (Column column in this.ReferencedColumns)
                {
                    fullName = fullName + this.Table.Database.Project.PersistenceTableIdentifierSeparatorChar + column.Name;
                }
                // For a constructor-default instance the referenced table name is appended only
                // when both tables are known; other instances always append it.
                if ((!m_readOnlyConstraint) || ((this.Table != null) && (this.ReferencedTable != null)))
                    fullName = fullName + this.Table.Database.Project.PersistenceTableIdentifierSeparatorChar + this.ReferencedTable.Name;
            }

            return fullName;
        }

        #region IFullNamedObject Members

        /// <summary>
        /// Gets or sets the full name constraint name.
        /// </summary>
        /// <value>The full name constraint name.</value>
        [Category("Model")]
        [DisplayName("Full Name")]
        [ModelLevel(GalreTo.Model.Common.Design.ModelLevel.Default)]
        public string FullName
        {
            get
            {
                // A constructor-default instance without Table always reports its GUID, so Key and
                // IsEquivalent stay distinct per instance.
                if (m_readOnlyConstraint)
                {
                    if (this.Table == null)
                        return this.m_readOnlyConstraintGuid;
                }

                if (this.m_fullName == null)
                {
                    // The naming convention is asked first and BuildFullName is the fallback; the
                    // outcome, which may be null, is cached until the setter replaces it.
                    this.m_fullName = this.Table.Database.Project.NamingConvention.GetFullName(this, null) ?? BuildFullName();
                }

                return this.m_fullName;
            }
            set
            {
                // Overrides the computed name; because Key returns FullName, this also changes the
                // key used for relation and equivalence lookups.
                this.m_fullName = value;
            }
        }

        #endregion

        #region IDisplayNamedObject Members

        /// <summary>
        /// Gets the display name object.
        /// </summary>
        /// <value>The display name.</value>
        [Category("Document Object Model")]
        [Description("Defines this constraint display name. Used mostly for debugging purposes.")]
        [DisplayName("Display Name")]
        [ModelLevel(GalreTo.Model.Common.Design.ModelLevel.Advanced)]
        public string DisplayName
        {
            // Built as a type label, table display name, for foreign keys a separator and the
            // referenced table, for keys a space and column count, for foreign keys the flags,
            // then the column display names joined by a separator; every fixed piece comes from
            // Handler.GetValue.
            get
            {
                StringBuilder result = new StringBuilder();

                switch (this.ConstraintType)
                {
                    case ConstraintType.ForeignKey:
                        result.Append(Handler.GetValue<string>(1815, System.Reflection.Assembly.GetExecutingAssembly()));
                        break;

                    case ConstraintType.Default:
                        result.Append(Handler.GetValue<string>(3153, System.Reflection.Assembly.GetExecutingAssembly()));
                        break;

                    case ConstraintType.PrimaryKey:
                        result.Append(Handler.GetValue<string>(2111, System.Reflection.Assembly.GetExecutingAssembly()));
                        break;

                    case ConstraintType.Unique:
                        result.Append(Handler.GetValue<string>(1808, System.Reflection.Assembly.GetExecutingAssembly()));
                        break;

                    case ConstraintType.TypeUnique:
                        result.Append(Handler.GetValue<string>(431, System.Reflection.Assembly.GetExecutingAssembly()));
                        break;

                    case ConstraintType.Undefined:
                        result.Append(Handler.GetValue<string>(2310, System.Reflection.Assembly.GetExecutingAssembly()));
                        break;

                    default:
                        throw new CodeFluentInternalException();
                }

                // Table parts are skipped only for a constructor-default instance that has no
                // table yet.
                if (!m_readOnlyConstraint || this.Table != null)
                    result.Append(this.Table.DisplayName);
                if (this.ConstraintType == ConstraintType.ForeignKey)
                {
                    result.Append(Handler.GetValue<string>(2979, System.Reflection.Assembly.GetExecutingAssembly()));
                    if (!m_readOnlyConstraint || this.ReferencedTable != null)
                        result.Append(this.ReferencedTable.DisplayName);
                }
                // Only primary and foreign keys show the column count, e.g. " 2" for a two-column
                // key.
                if (this.ConstraintType == ConstraintType.ForeignKey || this.ConstraintType == ConstraintType.PrimaryKey)
                {
                    result.Append(" ");
                    result.Append(this.Columns.Count);
                }

                if (this.ConstraintType == ConstraintType.ForeignKey)
                {
                    result.Append(Handler.GetValue<string>(398, System.Reflection.Assembly.GetExecutingAssembly()));
                    result.Append(this.ForeignKeyFlags.ToString());
                }

                result.Append(Handler.GetValue<string>(381, System.Reflection.Assembly.GetExecutingAssembly()));

                // The first column is written without a leading separator; every later one is
                // preceded by it.
                bool first = true;
                foreach (Column column in this.Columns)
                {
                    if (!first)
                    {
                        result.Append(Handler.GetValue<string>(1597, System.Reflection.Assembly.GetExecutingAssembly()));
                    }
                    else
                        first = false;
                    result.Append(column.DisplayName);
                }
                return result.ToString();
            }
        }

        #endregion

        #region IComparable Members

        /// <summary>
        /// Non-generic entry point: null throws ArgumentNullException, a non-Constraint throws
        /// ArgumentException, and anything else uses the typed comparison.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            if (object.ReferenceEquals(obj, null))
                throw new ArgumentNullException(Handler.GetValue<string>(439, System.Reflection.Assembly.GetExecutingAssembly()));
            Constraint constraint = obj as Constraint;
            if (object.ReferenceEquals(constraint, null))
                throw new ArgumentException(null, Handler.GetValue<string>(439, System.Reflection.Assembly.GetExecutingAssembly()));
            return this.CompareTo(constraint);
        }

        #endregion

        #region IComparable<Constraint> Members

        /// <summary>
        /// Compares to another constraint.
        /// </summary>
        /// <param name="constraint">The other constraint to compare to.</param>
        public int CompareTo(Constraint constraint)
        {
            // Orders by table name, then by the numeric value of ConstraintType, then by
            // referenced table name; constraints that differ only in columns compare as equal.
            // Every table involved must be set.
            if (constraint == null)
                throw new ArgumentNullException(Handler.GetValue<string>(3131, System.Reflection.Assembly.GetExecutingAssembly()));
            if (this.Table.Name != constraint.Table.Name)
                return this.Table.Name.CompareTo(constraint.Table.Name);
            if (constraint.ConstraintType != this.ConstraintType)
                return ((int)this.ConstraintType).CompareTo((int)constraint.ConstraintType);
            return this.ReferencedTable.Name.CompareTo(constraint.ReferencedTable.Name);
        }

        #endregion

        #region IKeyable<string> Members

        /// <summary>
        /// Handlers are accepted and dropped, so this constraint never raises KeyChanged even when
        /// FullName is reassigned.
        /// </summary>
        event EventHandler<KeyChangedEventArgs<string>> IKeyable<string>.KeyChanged
        {
            add { }
            remove { }
        }

        [Browsable(false)]
        public string Key
        {
            // The key is FullName, so it follows FullName's caching and its GUID rule for
            // constructor-default instances.
            get { return this.FullName; }
        }

        #endregion

        #region IEquivalent<Constraint> Members

        /// <summary>
        /// Returns true if the constraints have the same full name, false otherwise.
        /// </summary>
        /// <param name="obj">A constraint to compare with this constraint.</param>
        /// <returns>True if the constraints have the same full name, false otherwise.</returns>
        public bool IsEquivalent(Constraint obj)
        {
            // Null is never equivalent; the same reference always is, even before any name can be
            // computed.
            if (object.ReferenceEquals(obj, null))
                return false;
            if (object.ReferenceEquals(obj, this))
                return true;
            // Keys compare ignoring case under the invariant culture, so names differing only in
            // letter case count as the same constraint.
            return (String.Compare(this.Key, obj.Key, StringComparison.InvariantCultureIgnoreCase) == 0);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Produces the entity's CLR full type name and the property name joined by a separator
        /// from Handler.GetValue, with a further prefix from Handler.GetValue when the property is
        /// in a relation table.
        /// </summary>
        internal static string GetEntityPropertyRelationName(Property property, bool inRelationTableProperty)
        {
            if (inRelationTableProperty)
                return Handler.GetValue<string>(753, System.Reflection.Assembly.GetExecutingAssembly()) + property.Entity.ClrFullTypeName + Handler.GetValue<string>(1737, System.Reflection.Assembly.GetExecutingAssembly()) + property.Name;
            else
                return property.Entity.ClrFullTypeName + Handler.GetValue<string>(1737, System.Reflection.Assembly.GetExecutingAssembly()) + property.Name;
        }

        #endregion

        #region IFormattable Members

        /// <summary>
        /// Formats the value of the current instance using the specified format.
        /// </summary>
        /// <param name="format">A <see cref="T:System.String"/> containing the specified format.</param>
        /// <param name="formatProvider">The provider to use to format the value.
        /// -or-
        /// null to obtain the numeric format information from the current locale setting of the operating system.</param>
        /// <filterpriority>2</filterpriority>
        /// <returns>
        /// A <see cref="T:System.String"/> containing the value of the current instance in the specified format.
        /// </returns>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            // A null or empty format falls back to the parameterless ToString; any other format
            // goes through ConvertUtilities.Format.
            if (string.IsNullOrEmpty(format))
            {
                return this.ToString();
            }
            return ConvertUtilities.Format(this, format, formatProvider);
        }

        #endregion

        #region INodeInfo Members

        /// <summary>
        /// A constraint has no node identity of its own: it reports its table's Id, or Guid.Empty
        /// when there is no table.
        /// </summary>
        Guid INodeInfo.Id
        {
            get
            {
                if (this.Table != null)
                    return ((INodeInfo)this.Table).Id;
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Reports the file of the owning table, or null without one.
        /// </summary>
        string INodeInfo.FilePath
        {
            get
            {
                if (this.Table != null)
                    return ((INodeInfo)this.Table).FilePath;
                return null;
            }
        }

        #endregion

        #region IXmlLineInfo Members

        /// <summary>
        /// Returns a value indicating whether the class can return line information.
        /// </summary>
        /// <returns><b>true</b> if XmlReader is positioned on a node that contains line information; otherwise, <b>false</b>.</returns>
        public bool HasLineInfo()
        {
            // Line information stored for this constraint through Node.GetNodeInfo wins; otherwise
            // the owning table's line information is used.
            INodeInfo info = Node.GetNodeInfo(this);
            if (info != null && ((IXmlLineInfo)info).HasLineInfo())
                return true;
            return (this.Table != null && ((IXmlLineInfo)this.Table).HasLineInfo());
        }

        /// <summary>
        /// Gets the current line number.
        /// </summary>
        /// <value>The current line number or 0 if no line information is available (for example, HasLineInfo returns false).</value>
        public int LineNumber
        {
            get
            {
                // Falls back to the table only when this constraint's own node lacks line
                // information; with neither, 0 is returned.
                INodeInfo info = Node.GetNodeInfo(this);
                if (info != null && ((IXmlLineInfo)info).HasLineInfo())
                    return ((IXmlLineInfo)info).LineNumber;
                else if (this.Table != null)
                    return ((IXmlLineInfo)this.Table).LineNumber;
                return 0;
            }
        }

        /// <summary>
        /// Gets the current line position.
        /// </summary>
        /// <value>The current line position or 0 if no line information is available (for example, HasLineInfo returns false).</value>
        public int LinePosition
        {
            get
            {
                // Same fallback order as LineNumber, so both values always come from the same
                // source.
                INodeInfo info = Node.GetNodeInfo(this);
                if (info != null && ((IXmlLineInfo)info).HasLineInfo())
                    return ((IXmlLineInfo)info).LinePosition;
                else if (this.Table != null)
                    return ((IXmlLineInfo)this.Table).LinePosition;
                return 0;
            }
        }

        #endregion
    }
}
