using System;
using System.Collections;
using System.Data;
using System.ComponentModel;
using System.Diagnostics;
using System.Collections.Generic;

using GalreTo.Model.Common;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Design;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model.Persistence
{
    /// <summary>
    /// Defines a column.
    /// </summary>
    [DebuggerDisplay("{DisplayName}")]
    [ModelPropertyTab]
    [TypeConverter(typeof(ModelTypeConverter))]
    public class Column : IEditableNamedObject, INamedObject, IShortNamedObject, IFullNamedObject, IDisplayNamedObject, IKeyable<string>, IComparable<Column>, ICloneable, IComparable, IFormattable
    {
        #region Fields

        /// <summary>
        /// Size sentinel meaning no explicit length; EstimatedMaxSize ignores Size when it equals
        /// this value, so a column left at int.MaxValue yields no size-based estimate.
        /// </summary>
        public const int UnspecifiedSize = int.MaxValue;

        /// <summary>
        /// System columns sort last: CompareTo orders by SortOrder, and these constants sit at the
        /// top of the int range so ordinary columns come first. Row version is last at
        /// int.MaxValue, type name earliest at int.MaxValue - 6.
        /// </summary>
        public const int RowVersionSortOrder = int.MaxValue;
        /// <summary>
        /// Offset 1 is unused, so no system column takes int.MaxValue - 1; keep the offsets
        /// distinct so the relative order of system columns stays fixed.
        /// </summary>
        public const int TrackCreationUserSortOrder = RowVersionSortOrder - 2;
        public const int TrackLastWriteUserSortOrder = RowVersionSortOrder - 3;
        public const int TrackCreationTimeSortOrder = RowVersionSortOrder - 4;
        public const int TrackLastWriteTimeSortOrder = RowVersionSortOrder - 5;
        public const int TypeNameSortOrder = RowVersionSortOrder - 6;

        private Dictionary<string, object> _customData;
        private string _defaultName;
        private string _name;
        private bool? _isIdentity;
        private int _sortOrder;
        internal string _shortName;
        internal bool _isProjectType;
        private Property _property;
        private Property _keyProperty;
        private RelationCollection _relations;
        private string _uniqueShortName;
        internal Column _rootColumn;

        /// <summary>
        /// Gets or sets a value indicating whether the database enforces the relation the column
        /// stands for (taken from the relation when the column is built).
        /// </summary>
        internal bool PersistenceEnforce { get; set; }
        private bool _isRowVersion;
        private bool _isTrackCreationUser;
        private bool _isTrackCreationTime;
        private bool _isTrackLastWriteUser;
        private bool _isTrackLastWriteTime;
        private bool _isTypeName;
        private bool? _isSearchable;
        private Table _table;
        private bool _isSortable;
        private int _sortIndex;
        private bool _isPrimaryKey;
        private bool _isNullable;
        private string _defaultValue;
        private int _size;
        private DbType _dbType;
        private Property _lightWeightProperty;
        private Procedure _binaryLargeObjectLoadProcedure;
        private Procedure _binaryLargeObjectLoadChunkProcedure;
        private Procedure _binaryLargeObjectSaveProcedure;
        private Procedure _binaryLargeObjectSaveChunkProcedure;

        #endregion

        #region Ctors

        /// <summary>
        /// Initializes a new instance of the <see cref="Column"/> class.
        /// </summary>
        public Column()
        {
            _relations = new RelationCollection();
        }

        /// <summary>
        /// Convenience overload that pulls key, nullability, length, DbType and default value from
        /// the property, so property must not be null here.
        /// </summary>
        internal Column(Table table, Property property, RelationCollection relations, string name) : this(table, property, relations, name, property.IsKey, property.IsPersistenceNullable, property.MaxLength, property.DbType, property.PersistenceDefaultValue)
        {

        }

        /// <summary>
        /// A null name throws even when the naming convention would supply one, because GetName
        /// falls back to this value when the convention returns null.
        /// </summary>
        internal Column(Table table, Property property, IEnumerable<Relation> relations, string name, bool isPrimaryKey, bool isNullable, int size, DbType dbType, String defaultValue)
        {
            if (name == null)
            {
                throw new CodeFluentInternalException();
            }

            _relations = new RelationCollection();

            // Table is set first because the Name setter and the naming convention below read
            // Table.Database.Project; assigning Name before Table would skip truncation and break
            // the convention call.
            Table = table;
            IsPrimaryKey = isPrimaryKey;
            IsNullable = isNullable;
            Size = size;
            DbType = dbType;
            DefaultValue = defaultValue;

            _property = property;

            if (relations != null)
            {
                foreach (Relation r in relations)
                {
                    _relations.Add(r);
                }
            }

            // -1 marks no sort index when there is no property; a property overrides it with its
            // own SortIndex.
            _sortIndex = -1;

            if (_property != null)
            {
                _sortOrder = _property.PersistenceSortOrder;
                _isSortable = _property.IsSortable;
                _sortIndex = _property.SortIndex;

                // The property's persistence default wins over the defaultValue argument, but only
                // when it is non-null, so a null property default leaves the argument in place.
                if (_property.PersistenceDefaultValue != null)
                {
                    DefaultValue = property.PersistenceDefaultValue;
                }
            }

            // Bag of every constructor input handed to the naming convention, which may compute
            // the column name from any of them.
            IDictionary options = new Hashtable();
            options.Add("name", name);
            options.Add("prop", property);
            options.Add("relations", relations);
            options.Add("table", table);
            options.Add("type", dbType);
            options.Add("null", isNullable);
            options.Add("key", isPrimaryKey);
            options.Add("size", size);
            options.Add("default", defaultValue);

            // A property with an explicit persistence name skips the convention, so Name stays
            // null here and the raw name is used below.
            if (property == null || !property.HasPersistenceName)
            {
                // Table must be non-null on this path; a null table throws here.
                this.Name = this.Table.Database.Project.NamingConvention.GetName(this, options);
            }

			// Fallback when the convention returns null or was skipped: GetName returns the "name"
			// entry, which the earlier check guarantees is non-null.
			if (this.Name == null)
			{
                this.Name = GetName(options);
			}
        }

        /// <summary>
        /// Copies this column's type, size, default and nullability onto non-ambient function
        /// parameters, then, under DisallowLooseTyping, rejects a parameter type that AreCompatible
        /// does not accept. The copy runs first, so a copied parameter always passes the check.
        /// </summary>
        internal void CheckOperation(Procedure procedure, ProcedureOperationType type, Parameter parameter)
        {
            #region Setting Column Informations in Parameter

            if (parameter.IsFunctionParameter && !parameter.IsAmbient)
            {
                parameter.DbType = this.DbType;
                parameter.Size = this.Size;
                parameter.DefaultValue = this.DefaultValue;
                parameter.IsNullable = this.IsNullable;
                parameter.Column = this;
            }

            #endregion


            // DisallowLooseTyping
            if ((procedure.CheckLevel & CheckLevel.DisallowLooseTyping) == CheckLevel.DisallowLooseTyping)
            {
                if (!AreCompatible(this.DbType, parameter.DbType))
                {
                    // The richer message needs the method parameter's CLR type name, so it is used
                    // only when a method parameter exists.
                    if (parameter.MethodParameter != null)
                    {
                        throw new CodeFluentException(procedure, ModelMessages.Format(ModelMessages.DataTypeMismatch, type.ToString(), this.DisplayName, parameter.DisplayName, procedure.CheckLevel.ToString(), this.DbType, parameter.DbType, parameter.MethodParameter.ClrFullTypeName, procedure.Name));
                    }
                    else
                    {
                        throw new CodeFluentException(procedure, ModelMessages.Format(ModelMessages.DataTypeMismatch2, type.ToString(), this.DisplayName, parameter.DisplayName, procedure.CheckLevel.ToString(), this.DbType, parameter.DbType, procedure.Name));
                    }
                }
            }
        }

        /// <summary>
        /// Loose type-family match: any two string types match, any two date/time types match, and
        /// every other type must be equal. For example, AnsiString with StringFixedLength gives
        /// true, Int32 with Int64 gives false.
        /// </summary>
        internal static bool AreCompatible(DbType dbType, DbType parameterDbType)
        {
            switch (dbType)
            {
                case DbType.AnsiString:
                case DbType.AnsiStringFixedLength:
                case DbType.String:
                case DbType.StringFixedLength:
                {
                    if (parameterDbType == DbType.AnsiString ||
                        parameterDbType == DbType.AnsiStringFixedLength ||
                        parameterDbType == DbType.String ||
                        parameterDbType == DbType.StringFixedLength)
                    {
                        return true;
                    }

                    // A string column with a non-string parameter falls through to the equality
                    // test below, which also fails.
                    break;
                }

                case DbType.Date:
                case DbType.DateTime:
                case DbType.Time:
                case DbType.DateTime2:
                case DbType.DateTimeOffset:
                {
                    if (parameterDbType == DbType.Date ||
                        parameterDbType == DbType.DateTime ||
                        parameterDbType == DbType.Time ||
                        parameterDbType == DbType.DateTime2 ||
                        parameterDbType == DbType.DateTimeOffset)
                    {
                        return true;
                    }

                    break;
                }
            }

            return (parameterDbType == dbType);
        }

        /// <summary>
        /// Column-to-column variant of the check. It copies nothing and only throws under
        /// DisallowLooseTyping.
        /// </summary>
        internal void CheckOperation(Procedure procedure, ProcedureOperationType operationType, Column column)
        {
            // DisallowLooseTyping
            if ((procedure.CheckLevel & CheckLevel.DisallowLooseTyping) == CheckLevel.DisallowLooseTyping)
            {
                if (!AreCompatible(this.DbType, column.DbType))
                {
                    throw new CodeFluentException(procedure, ModelMessages.Format(ModelMessages.DataTypeMismatch2, operationType.ToString(), this.DisplayName, column.DisplayName, procedure.CheckLevel.ToString(), this.DbType, column.DbType, procedure.Name));
                }
            }
        }

        /// <summary>
        /// Same check for views; the check level comes from the view's ModelView, so ModelView must
        /// be non-null.
        /// </summary>
        internal void CheckOperation(View view, ProcedureOperationType operationType, Column column)
        {
            // DisallowLooseTyping
            if ((view.ModelView.CheckLevel & CheckLevel.DisallowLooseTyping) == CheckLevel.DisallowLooseTyping)
            {
                if (!AreCompatible(this.DbType, column.DbType))
                {
                    throw new CodeFluentException(view, ModelMessages.Format(ModelMessages.DataTypeMismatch2, operationType.ToString(), this.DisplayName, column.DisplayName, view.ModelView.CheckLevel.ToString(), this.DbType, column.DbType, view.Name));
                }
            }
        }

        /// <summary>
        /// View counterpart of the procedure-parameter overload: it copies column settings onto
        /// non-ambient function parameters and then checks types against the view's ModelView check
        /// level.
        /// </summary>
        internal void CheckOperation(View view, ProcedureOperationType operationType, Parameter parameter)
        {
            #region Setting Column Informations in Parameter

            if (parameter.IsFunctionParameter && !parameter.IsAmbient)
            {
                parameter.DbType = DbType;
                parameter.Size = Size;
                parameter.DefaultValue = DefaultValue;
                parameter.IsNullable = IsNullable;
                parameter.Column = this;
            }

            #endregion


            // DisallowLooseTyping
            if ((view.ModelView.CheckLevel & CheckLevel.DisallowLooseTyping) == CheckLevel.DisallowLooseTyping)
            {
                if (!AreCompatible(DbType, parameter.DbType))
                {
                    if (parameter.MethodParameter != null)
                    {
                        throw new CodeFluentException(view, ModelMessages.Format(ModelMessages.DataTypeMismatch, operationType.ToString(), DisplayName, parameter.DisplayName, view.ModelView.CheckLevel.ToString(), DbType, parameter.DbType, parameter.MethodParameter.ClrFullTypeName, view.Name));
                    }
                    else
                    {
                        throw new CodeFluentException(view, ModelMessages.Format(ModelMessages.DataTypeMismatch2, operationType.ToString(), DisplayName, parameter.DisplayName, view.ModelView.CheckLevel.ToString(), DbType, parameter.DbType, view.Name));
                    }
                }
            }
        }

        /// <summary>
        /// Returns the "name" option as a string; a missing or null entry throws an internal
        /// exception, so the constructor never leaves Name null.
        /// </summary>
        internal string GetName(IDictionary options)
        {
            object name = options["name"];
            if (name != null)
            {
                return name.ToString();
            }

            throw new CodeFluentInternalException();
        }

        #endregion

        #region IComparable Members

        /// <summary>
        /// Non-generic comparison: null throws ArgumentNullException and a non-Column throws
        /// ArgumentException, so mixed collections fail instead of sorting.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            if (Object.ReferenceEquals(obj, null))
            {
                throw new ArgumentNullException("obj");
            }

            Column o = (obj as Column);
            if (Object.ReferenceEquals(o, null))
            {
                throw new ArgumentException(null, "obj");
            }

            return CompareTo(o);
        }

        /// <summary>
        /// Compares the current instance with another property of the same type.
        /// </summary>
        /// <param name="c">The property to compare.</param>
        /// <returns>A 32-bit signed integer that indicates the relative order of the objects being compared.</returns>
        public int CompareTo(Column c)
        {
            if (c == null)
            {
                throw new ArgumentNullException("c");
            }

            // Ordering depends on SortOrder alone, so system columns sort after ordinary ones and
            // equal sort orders compare as 0 regardless of name.
            return SortOrder.CompareTo(c.SortOrder);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a custom data object.
        /// </summary>
        [Browsable(false)]
        public IDictionary<string, object> Data
        {
            get
            {
                // Created lazily, with culture-sensitive case-insensitive keys, so "Foo" and "foo"
                // refer to the same entry.
                return _customData ?? (_customData = new Dictionary<string, object>(StringComparer.CurrentCultureIgnoreCase));
            }
        }

        /// <summary>
        /// Gets the root column.
        /// </summary>
        /// <value>The root column.</value>
        [ModelLevel(ModelLevel.CustomCode)]
        [DisplayName("Root Column")]
        [Category("Persistence")]
        public virtual Column RootColumn
        {
            get { return _rootColumn; }
        }

        /// <summary>
        /// Gets the relation collection.
        /// </summary>
        /// <value>The relation collection.</value>
        [ModelLevel(ModelLevel.CustomCode)]
        [Category("Model")]
        [DisplayName("Relations")]
        public virtual RelationCollection Relations
        {
            get { return _relations; }
        }

        /// <summary>
        /// Gets or sets the property.
        /// </summary>
        /// <value>The property.</value>
        [ModelLevel(ModelLevel.CustomCode)]
        [Category("Model")]
        [DisplayName("Property")]
        public virtual Property Property
        {
            get { return _property; }
            set { _property = value; }
        }

        /// <summary>
        /// Gets the table.
        /// </summary>
        /// <value>The table.</value>
        [ModelLevel(ModelLevel.CustomCode)]
        [DisplayName("Table")]
        [Category("Persistence")]
        public Table Table
        {
            get { return _table; }
            internal set { _table = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this column is the type name column. Only one column can be marked with true for an owner table.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this column is a type name column; otherwise, <c>false</c>.
        /// </value>
        [DisplayName("Is TypeName")]
        [ModelLevel(ModelLevel.CustomCode)]
        [Category("Persistence")]
        public bool IsTypeName
        {
            get { return _isTypeName; }
            set
            {
                _isTypeName = value;
                // Enforces one type-name column per table: turning this flag on clears it on every
                // sibling and registers this column on the table. Turning it off leaves
                // Table.TypeNameColumn unchanged. With no table, no exclusivity is applied.
                if (_isTypeName && this.Table != null)
                {
                    foreach (Column c in Table.Columns)
                    {
                        if (c != this)
                        {
                            // Writes the field directly so sibling setters do not run and
                            // re-register themselves on the table.
                            c._isTypeName = false;
                        }
                    }

                    this.Table.TypeNameColumn = this;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this column is the last write user column. Only one column can be marked with true for an owner table.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this column is a last update user column; otherwise, <c>false</c>.
        /// </value>
        [Category("Persistence")]
        [ModelLevel(ModelLevel.CustomCode)]
        [DisplayName("Is TrackLastWriteUser")]
        public bool IsTrackLastWriteUser
        {
            get { return _isTrackLastWriteUser; }
            set
            {
                _isTrackLastWriteUser = value;
                // Same single-owner rule as IsTypeName: setting true clears siblings and updates
                // Table.TrackLastWriteUserColumn; setting false does not clear the table
                // reference.
                if (_isTrackLastWriteUser && this.Table != null)
                {
                    foreach (Column c in Table.Columns)
                    {
                        if (c != this)
                        {
                            c._isTrackLastWriteUser = false;
                        }
                    }

                    this.Table.TrackLastWriteUserColumn = this;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this column is the creation user one. Only one column can be marked with true for an owner table.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this column is a creation user column; otherwise, <c>false</c>.
        /// </value>
        [DisplayName("Is TrackCreationUser")]
        [ModelLevel(ModelLevel.CustomCode)]
        [Category("Persistence")]
        public bool IsTrackCreationUser
        {
            get { return _isTrackCreationUser; }
            set
            {
                _isTrackCreationUser = value;
                // Single-owner rule: true clears siblings and updates
                // Table.TrackCreationUserColumn.
                if (_isTrackCreationUser && this.Table != null)
                {
                    foreach (Column c in Table.Columns)
                    {
                        if (c != this)
                        {
                            c._isTrackCreationUser = false;
                        }
                    }

                    this.Table.TrackCreationUserColumn = this;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this column is the creation time column. Only one column can be marked with true for an owner table.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this column is the creation time column; otherwise, <c>false</c>.
        /// </value>
        [DisplayName("Is TrackCreationTime")]
        [Category("Persistence")]
        [ModelLevel(ModelLevel.CustomCode)]
        public bool IsTrackCreationTime
        {
            get { return _isTrackCreationTime; }
            set
            {
                _isTrackCreationTime = value;
                // Single-owner rule: true clears siblings and updates
                // Table.TrackCreationTimeColumn.
                if (_isTrackCreationTime && this.Table != null)
                {
                    foreach (Column c in Table.Columns)
                    {
                        if (c != this)
                        {
                            c._isTrackCreationTime = false;
                        }
                    }

                    this.Table.TrackCreationTimeColumn = this;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this column is the last update time column. Only one column can be marked with true for an owner table.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this column is a last update time column; otherwise, <c>false</c>.
        /// </value>
        [DisplayName("Is TrackLastWriteTime")]
        [ModelLevel(ModelLevel.CustomCode)]
        [Category("Persistence")]
        public bool IsTrackLastWriteTime
        {
            get { return _isTrackLastWriteTime; }
            set
            {
                _isTrackLastWriteTime = value;
                // Single-owner rule: true clears siblings and updates
                // Table.TrackLastWriteTimeColumn.
                if (_isTrackLastWriteTime && this.Table != null)
                {
                    foreach (Column c in Table.Columns)
                    {
                        if (c != this)
                        {
                            c._isTrackLastWriteTime = false;
                        }
                    }

                    this.Table.TrackLastWriteTimeColumn = this;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is a RowVersion. Only one column can be marked with true for an owner table.
        /// </summary>
        /// <value><c>true</c> if this instance is a RowVersion; otherwise, <c>false</c>.</value>
        [ModelLevel(ModelLevel.CustomCode)]
        [Category("Persistence")]
        [DisplayName("Is RowVersion")]
        public bool IsRowVersion
        {
            get { return _isRowVersion; }
            set
            {
                _isRowVersion = value;
                // Single-owner rule: true clears siblings and updates Table.RowVersionColumn.
                if (_isRowVersion && this.Table != null)
                {
                    foreach (Column c in Table.Columns)
                    {
                        if (c != this)
                        {
                            c._isRowVersion = false;
                        }
                    }

                    this.Table.RowVersionColumn = this;
                }
            }
        }

        /// <summary>
        /// Gets the index of the current column in the container table.
        /// </summary>
        /// <value>The index of the current column in the container table.</value>
        [Browsable(false)]
        public int Index
        {
            // Linear scan by reference; returns -1 when there is no table or the column is not in
            // its Columns collection.
            get
            {
                if (this.Table != null)
                {
                    for (int i = 0; i < this.Table.Columns.Count; i++)
                    {
                        if (this.Table.Columns[i] == this)
                        {
                            return i;
                        }
                    }
                }
                return -1;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this column is searchable.
        /// </summary>
        /// <value><c>true</c> if this column is searchable; otherwise, <c>false</c>.</value>
        [Category("Persistence")]
        [DisplayName("Is Searchable")]
        [ModelLevel(ModelLevel.CustomCode)]
        public bool IsSearchable
        {
            // Precedence: explicit value first, then the linked property, then system columns
            // (never searchable), then a DbType default.
            get
            {
                if (this._isSearchable.HasValue)
                {
                    return _isSearchable.Value;
                }

                if (this.Property != null)
                {
                    return this.Property.IsSearchable;
                }

                if (IsSystem)
                {
                    return false;
                }

                // Without an explicit setting or a property, AnsiString, Boolean and Binary
                // columns are not searchable, but String and other types are.
                switch (this.DbType)
                {
                    case DbType.AnsiString:
                    case DbType.Boolean:
                    case DbType.Binary:
                    {
                        return false;
                    }
                }

                return true;
            }
            set
            {
                _isSearchable = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is sortable.
        /// </summary>
        /// <value><c>true</c> if this instance is sortable; otherwise, <c>false</c>.</value>
        [Category("Persistence")]
        [DisplayName("Is Sortable")]
        [ModelLevel(ModelLevel.CustomCode)]
        public bool IsSortable
        {
            get { return _isSortable; }
            set { _isSortable = value; }
        }

        /// <summary>
        /// Gets or sets the sort index.
        /// </summary>
        /// <value>The sort index.</value>
        [Category("Persistence")]
        [ModelLevel(ModelLevel.CustomCode)]
        [DisplayName("Sort Index")]
        public int SortIndex
        {
            get { return _sortIndex; }
            set { _sortIndex = value; }
        }

        /// <summary>
        /// Gets a value indicating whether this column is a system one; one of IsTrackCreationUser, IsTrackCreationTime, IsTrackLastWriteUser, IsTrackLastWriteTime, IsTypeName or IsRowVersion equals true.
        /// </summary>
        /// <value><c>true</c> if this instance is a system one; otherwise, <c>false</c>.</value>
        [DisplayName("Is System")]
        [Category("Persistence")]
        [ModelLevel(ModelLevel.CustomCode)]
        public bool IsSystem
        {
            get
            {
                // Reads the fields rather than the properties, so the result depends only on the
                // six flags.
                return (_isRowVersion || _isTrackCreationTime || _isTrackCreationUser || _isTrackLastWriteTime || _isTrackLastWriteUser || _isTypeName);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this column is part of the primary key.
        /// </summary>
        /// <value><c>true</c> if this column is part of the primary key; otherwise, <c>false</c>.</value>
        [Category("Persistence")]
        [DisplayName("Is Part Of Primary Key")]
        [ModelLevel(ModelLevel.CustomCode)]
        public bool IsPrimaryKey
        {
            get { return _isPrimaryKey; }
            internal set { _isPrimaryKey = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this column is nullable.
        /// </summary>
        /// <value><c>true</c> if this column is nullable; otherwise, <c>false</c>.</value>
        [Category("Persistence")]
        [ModelLevel(ModelLevel.CustomCode)]
        [DisplayName("Is Nullable")]
        public bool IsNullable
        {
            get { return _isNullable; }
            set { _isNullable = value; }
        }

        /// <summary>
        /// Gets or sets the default value. See also <see cref="IsNullable"/>.
        /// </summary>
        /// <value>The default value.</value>
        [Category("Persistence")]
        [ModelLevel(ModelLevel.CustomCode)]
        [DisplayName("Default Value")]
        public string DefaultValue
        {
            get { return _defaultValue; }
            set { _defaultValue = value; }
        }

        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        /// <value>The size.</value>
        [Category("Persistence")]
        [DisplayName("Size")]
        [ModelLevel(ModelLevel.CustomCode)]
        public int Size
        {
            get { return _size; }
            set { _size = value; }
        }

        /// <summary>
        /// Gets the Column short name.
        /// </summary>
        /// <value>The Column short name.</value>
        [DisplayName("Short Name")]
        [Category("Persistence")]
        [ModelLevel(ModelLevel.CustomCode)]
        public string ShortName
        {
            get
            {
                // Computed once and cached; returns null until both Table and Name are set, and
                // nothing recomputes it after later renames.
                if (_shortName == null && Table != null && Name != null)
                {
                    DistinctDictionary<string> names = new DistinctDictionary<string>(StringComparer.CurrentCultureIgnoreCase);
                    foreach (Column c in Table.Columns)
                    {
                        // Only siblings whose short name is already computed are collected, so
                        // uniqueness is checked against names assigned so far, not ones computed
                        // later.
                        if (c != this && c._shortName != null)
                        {
                            names.Add(c.ShortName);
                        }
                    }

                    // Builds a short name of at most the project's configured length that differs,
                    // case-insensitively, from the collected sibling names; the convention may
                    // replace it.
                    string defaultName = ShortNameUtilities.CreateShortName(names, Table.Database.Project.PersistenceShortNameLength, Name);
                    IDictionary options = new Hashtable();
                    options.Add("name", defaultName);
                    options.Add("column", this);
                    // uniqueName=false tells the convention this is the per-table short name, not
                    // the table-qualified UniqueShortName.
                    options.Add("uniqueName", false);

                    this._shortName = (this.Table.Database.Project.NamingConvention.GetShortName(this, options) ?? defaultName);
                }

                return _shortName;
            }
        }

        /// <summary>
        /// Gets or sets the Column name.
        /// </summary>
        /// <value>The Column name.</value>
        [Category("Model")]
        [ModelLevel(ModelLevel.CustomCode)]
        [DisplayName("Name")]
        public string Name
        {
            get { return _name; }
            set
            {
                // Names longer than the project maximum are truncated while avoiding sibling
                // names. If Table, Database or Project is unset, the value is stored as given, so
                // setting Name before Table skips truncation.
                if (this.Table != null && this.Table.Database != null && this.Table.Database.Project != null && value != null && value.Length > this.Table.Database.Project.MaxColumnNameLength)
                {
                    List<string> usedColumnNames = new List<string>();
                    foreach (Column c in Table.Columns)
                    {
                        if (c != this)
                        {
                            usedColumnNames.Add(c.Name);
                        }
                    }

                    this._name = ConvertUtilities.TruncateName(value, Table.Database.Project.MaxColumnNameLength, usedColumnNames);
                    return;
                }

                this._name = value;
            }
        }

        /// <summary>
        /// Gets or sets the column default name.
        /// </summary>
        /// <value>The column default name.</value>
        [ModelLevel(ModelLevel.Model)]
        [Category("Persistence")]
        [DisplayName("Default Name")]
        public string DefaultName
        {
            get
            {
                // Lazily cached once a table exists; an explicit set replaces it permanently.
                if (this._defaultName == null && this.Table != null)
                {
                    // Fallback built from UniqueShortName, which also caches and needs the table's
                    // short name.
                    string defaultName = "Column" + UniqueShortName;
                    if (this.Property != null)
                    {
                        // An explicit "column" attribute on the property's XML element overrides
                        // the generated fallback.
                        defaultName = XmlUtilities.GetAttribute(this.Property.Element, "column", defaultName);
                    }

                    IDictionary options = new Hashtable();
                    options.Add("name", defaultName);
                    options.Add("column", this);

                    _defaultName = (this.Table.Database.Project.NamingConvention.GetName(this, options) ?? defaultName);
                }

                return _defaultName;
            }
            set { this._defaultName = value; }
        }

        /// <summary>
        /// Gets the column unique short name.
        /// </summary>
        /// <value>The column unique Column name.</value>
        [Category("Persistence")]
        [ModelLevel(ModelLevel.CustomCode)]
        [DisplayName("Unique Short Name")]
        public string UniqueShortName
        {
            get
            {
                // Table short name, project separator and column short name, e.g. table "CUS",
                // separator '_', column "NAM" gives "CUS_NAM", unless the convention overrides it.
                // Cached after the first read.
                if (this._uniqueShortName == null && this.Table != null)
                {
                    string defaultName = this.Table.ShortName + this.Table.Database.Project.PersistenceTableIdentifierSeparatorChar + this.ShortName;
                    IDictionary options = new Hashtable();
                    options.Add("name", defaultName);
                    options.Add("column", this);
                    options.Add("uniqueName", true);

                    this._uniqueShortName = (this.Table.Database.Project.NamingConvention.GetShortName(this, options) ?? defaultName);
                }

                return _uniqueShortName;
            }
        }

        /// <summary>
        /// Gets or sets the DbType.
        /// </summary>
        /// <value>The DbType.</value>
        [DisplayName("DbType")]
        [Category("Persistence")]
        [ModelLevel(ModelLevel.CustomCode)]
        public DbType DbType
        {
            get { return _dbType; }
            set { _dbType = value; }
        }

        /// <summary>
        /// Gets the column full name.
        /// </summary>
        /// <name>Full Name</name>
        /// <category>Model</category>
        /// <value>The column full name.</value>
        [ModelLevel(ModelLevel.CustomCode)]
        [DisplayName("Full Name")]
        [Category("Model")]
        public virtual string FullName
        {
            // The ".[]" suffix is always appended; "[?]" stands in for the table when it is unset.
            get
            {
                if (Table == null)
                {
                    return "[?]." + Name + ".[]";
                }

                return Table.FullName + "." + Name + ".[]";
            }
        }

        /// <summary>
        /// Gets the column display name.
        /// </summary>
        /// <value>The column display name.</value>
        [DisplayName("Display Name")]
        [Description("Defines this column display name. Used mostly for debugging purposes.")]
        [Category("Document Object Model")]
        [ModelLevel(ModelLevel.Documentation)]
        public virtual string DisplayName
        {
            get
            {
                if (Table == null)
                {
                    return Name;
                }

                // The format depends on project load options: the full form includes the cached
                // _shortName field, which may still be null, so reading it never triggers
                // short-name generation.
                if ((Table.Database.Project.LoadOptions & ProjectLoadOptions.ShowFullNamesWithTypes) == ProjectLoadOptions.ShowFullNamesWithTypes)
                {
                    return Table.FullName + "." + Name + " (" + _shortName + " -> " + DbType + ").[]";
                }
                else if ((Table.Database.Project.LoadOptions & ProjectLoadOptions.ShowFullNames) == ProjectLoadOptions.ShowFullNames)
                {
                    return FullName;
                }
                else
                {
                    return "[?]." + Name + ".[]";
                }
            }
        }

        /// <summary>
        /// Gets the key property this column is linked with.
        /// </summary>
        /// <value>The key property this column is linked with.</value>
        [Category("Model")]
        [ModelLevel(ModelLevel.CustomCode)]
        [DisplayName("Key Property")]
        public virtual Property KeyProperty
        {
            get { return _keyProperty; }
            set
            {
                // Rejects a property whose entity is not marked existing, or one that belongs to a
                // set; null is accepted and clears the key property.
                if (value != null && ((value.ProjectEntity != null && !value.ProjectEntity.IsExisting) || value.ProjectSet != null))
                {
                    throw new ArgumentException(null, "value");
                }

                _keyProperty = value;
            }
        }

        /// <summary>
        /// Gets the lightweight property.
        /// </summary>
        /// <value>The lightweight property.</value>
        [Category("Model")]
        [ModelLevel(ModelLevel.CustomCode)]
        [DisplayName("Lightweight Property")]
        public virtual Property LightWeightProperty
        {
            get { return _lightWeightProperty; }
            internal set { _lightWeightProperty = value; }
        }

        /// <summary>
        /// Gets the binary large object load procedure.
        /// </summary>
        /// <value>The binary large object load procedure.</value>
        [ModelLevel(ModelLevel.CustomCode)]
        [Category("Persistence")]
        [DisplayName("Blob Load Procedure")]
        public Procedure BinaryLargeObjectLoadProcedure
        {
            get { return _binaryLargeObjectLoadProcedure; }
            internal set { _binaryLargeObjectLoadProcedure = value; }
        }

        /// <summary>
        /// Gets the binary large object load chunk procedure.
        /// </summary>
        /// <value>The binary large object load chunk procedure.</value>
        [DisplayName("Blob LoadChunk Procedure")]
        [Category("Persistence")]
        [ModelLevel(ModelLevel.CustomCode)]
        public Procedure BinaryLargeObjectLoadChunkProcedure
        {
            get { return _binaryLargeObjectLoadChunkProcedure; }
            internal set { _binaryLargeObjectLoadChunkProcedure = value; }
        }

        /// <summary>
        /// Gets the binary large object save procedure.
        /// </summary>
        /// <value>The binary large object save procedure.</value>
        [Category("Persistence")]
        [ModelLevel(ModelLevel.CustomCode)]
        [DisplayName("Blob Save Procedure")]
        public Procedure BinaryLargeObjectSaveProcedure
        {
            get { return _binaryLargeObjectSaveProcedure; }
            internal set { _binaryLargeObjectSaveProcedure = value; }
        }

        /// <summary>
        /// Gets the binary large object save chunk procedure.
        /// </summary>
        /// <value>The binary large object save chunk procedure.</value>
        [ModelLevel(ModelLevel.CustomCode)]
        [Category("Persistence")]
        [DisplayName("Blob SaveChunk Procedure")]
        public Procedure BinaryLargeObjectSaveChunkProcedure
        {
            get { return _binaryLargeObjectSaveChunkProcedure; }
            internal set { _binaryLargeObjectSaveChunkProcedure = value; }
        }

        /// <summary>
        /// Gets a value indicating whether the related property is an identifier one.
        /// </summary>
        /// <value><c>true</c> if this column is an identity column; otherwise, <c>false</c>.</value>
        [Category("Persistence")]
        [ModelLevel(ModelLevel.CustomCode)]
        [DisplayName("Is Identity")]
        public bool IsIdentity
        {
            get
            {
                if (this._isIdentity.HasValue)
                {
                    return _isIdentity.Value;
                }

                // A column carrying relations is never an identity unless one is explicitly set.
                if (Relations.Count > 0)
                {
                    return false;
                }

                if (this.Property == null)
                {
                    return false;
                }

                // A primary-key column derived from a root column is not an identity, even if its
                // property is.
                if (IsPrimaryKey && RootColumn != null)
                {
                    return false;
                }

                return this.Property.IsPersistenceIdentity;
            }
            set
            {
                _isIdentity = value;
            }
        }

        /// <summary>
        /// Gets or sets the sort order.
        /// </summary>
        /// <value>The sort order.</value>
        [ModelLevel(ModelLevel.CustomCode)]
        [Category("Model")]
        [DisplayName("Sort Order")]
        [Description("Defines this column sort order in the declaring collection.")]
        public int SortOrder
        {
            // The system-flag checks run in priority order, so a column with several flags takes
            // the first match; the stored _sortOrder applies only to non-system columns and is not
            // overwritten by them.
            get
            {
                if (IsRowVersion)
                {
                    return RowVersionSortOrder;
                }

                if (IsTrackCreationTime)
                {
                    return TrackCreationTimeSortOrder;
                }

                if (IsTrackCreationUser)
                {
                    return TrackCreationUserSortOrder;
                }

                if (IsTrackLastWriteTime)
                {
                    return TrackLastWriteTimeSortOrder;
                }

                if (IsTrackLastWriteUser)
                {
                    return TrackLastWriteUserSortOrder;
                }

                if (IsTypeName)
                {
                    return TypeNameSortOrder;
                }

                return _sortOrder;
            }
            // Stored even for system columns, but ignored while any system flag is set.
            set { _sortOrder = value; }
        }

        /// <summary>
        /// Gets the estimate size of the specified DbType.
        /// </summary>
        /// <param name="dbType">Type of the db.</param>
        /// <returns>The estimate size or -1.</returns>
        public static int GetEstimateSize(DbType dbType)
        {
            // Fixed byte estimates for fixed-width types; variable-length types such as strings
            // and binary return -1 so callers can fall back to the declared size.
            switch (dbType)
            {
                case DbType.Boolean:
                    return 1;
                case DbType.Byte:
                    return 1;
                case DbType.Currency:
                    return 16;
                case DbType.Date:
                    return 8;
                case DbType.DateTime:
                case DbType.DateTime2:
                    return 8;
                case DbType.Decimal:
                    return 16;
                case DbType.Double:
                    return 8;
                case DbType.Guid:
                    return 16;
                case DbType.Int16:
                    return 2;
                case DbType.Int32:
                    return 4;
                case DbType.Int64:
                    return 8;
                case DbType.SByte:
                    return 1;
                case DbType.Single:
                    return 4;
                case DbType.Time:
                    return 8;
                case DbType.UInt16:
                    return 2;
                case DbType.UInt32:
                    return 4;
                case DbType.UInt64:
                    return 8;
                case DbType.DateTimeOffset:
                    return 16;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Gets the estimated max size in memory.
        /// </summary>
        /// <value>The estimated size.</value>
        [DisplayName("Estimated Maximum Size")]
        [ModelLevel(ModelLevel.CustomCode)]
        [Category("Model")]
        public int EstimatedMaxSize
        {
            get
            {
                // Row version is estimated at 8 bytes whatever its DbType.
                if (IsRowVersion)
                {
                    return 8;
                }

                if (_property != null)
                {
                    // Project types without a relation and "other" types have no estimable size,
                    // so -1 is returned rather than a DbType guess.
                    if ((_property.IsProjectType && _property.ProjectRelation == null) || _property.IsOtherType)
                    {
                        return -1;
                    }

                    if (_property.EstimatedMaxSize > 0)
                    {
                        return _property.EstimatedMaxSize;
                    }
                }

                int size = GetEstimateSize(this.DbType);

                // Declared size is used only for types without a fixed estimate and only when a
                // size was specified, e.g. String with Size 50 gives 50, and String left at
                // UnspecifiedSize gives -1.
                if (size < 0 && this.Size != int.MaxValue && this.Size != UnspecifiedSize && this.Size != int.MaxValue)
                {
                    size = this.Size;
                }

                return size;
            }
        }

        /// <summary>
        /// Gets the estimated min size in memory.
        /// </summary>
        /// <value>The estimated size.</value>
        [DisplayName("Estimated Minimum Size")]
        [ModelLevel(ModelLevel.CustomCode)]
        [Category("Model")]
        public int EstimatedMinSize
        {
            get
            {
                // The property's estimate wins when positive; otherwise the fixed-width estimate
                // applies, which is -1 for variable-length types. Size is never consulted here.
                if (_property != null && _property.EstimatedMinSize > 0)
                {
                    return _property.EstimatedMinSize;
                }

                return GetEstimateSize(this.DbType);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns a <see cref="T:System.String" /> that represents the current <see cref="T:System.Object" />.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="formatProvider">The format provider.</param>
        /// <returns>A <see cref="T:System.String" /> that represents the current <see cref="T:System.Object" />.</returns>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            // An empty or null format falls back to the default ToString.
            if (string.IsNullOrEmpty(format))
            {
                return ToString();
            }

            return ConvertUtilities.Format(this, format, formatProvider);
        }

        #endregion

        #region IKeyable<string> Members

        string IKeyable<string>.Key { get { return Name; } }

        /// <summary>
        /// The key never raises change notifications, so a collection keyed on Name will not see
        /// renames.
        /// </summary>
        event EventHandler<KeyChangedEventArgs<string>> IKeyable<string>.KeyChanged { add { } remove { } }

        #endregion

        #region IClonable

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>A new object that is a copy of this instance.</returns>
        public Column Clone()
        {
            return Clone(null);
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <param name="newName">The new name.</param>
        /// <returns>The column.</returns>
        public Column Clone(string newName)
        {
            // A shallow, detached copy: no table, property, relations, system flags or key flag
            // are carried over. Since Table is null, the Name setter does no truncation.
            Column column = new Column();
            column.Name = (newName ?? Name);
            // Identity is forced off instead of copied, so the clone is never an identity column
            // even if the source was.
            column._isIdentity = false;
            column.IsNullable = this.IsNullable;
            // The raw field is copied, so a system column's clone gets its stored order, not the
            // system sort order.
            column._sortOrder = this._sortOrder;
            column.Size = this.Size;
            column.DefaultValue = this.DefaultValue;
            column.DbType = this.DbType;
            column.IsSortable = this.IsSortable;
            column.SortIndex = this.SortIndex;

            return column;
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        #endregion
    }
}
