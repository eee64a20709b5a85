/*
 * Models a SELECT statement inside a generated procedure. On top of the tables and joins kept by
 * the base class, it holds the selected set statements, an optional where expression, order-by
 * columns, a row limit that may be a percentage, and a distinct flag. Static factories build the
 * SELECT statements that read back row-version, identity and read-on-save values of one table
 * after a write, filtered by a primary-key where, or that assign the current user to a parameter.
 * IsDistinct is computed on every read, so the stored flag can be overridden to false by the
 * owning method, by selected columns or by order-by columns. Setters that really change a value
 * set base.DisplayName to null, and GetDisplayName and Trace render the statement as text built
 * mostly from values fetched by numeric id through GetStoredValue.
 */
using System;
using System.Data;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Reflection;
using System.Text;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model.Persistence
{
    /// <summary>
    /// Contains SELECT procedure informations.
    /// </summary>
    public class ProcedureSelectStatement : ProcedureWithJoinsStatement
    {
        /// <summary>
        /// Indicates the unspecified max row count value.
        /// </summary>
        public const long UnspecifiedMaxRows = long.MaxValue;

        /// <summary>
        /// Read and written through IsMaxRowsPercentage, copied by CopyTo, and shown by
        /// GetDisplayName only when a row limit is shown at all.
        /// </summary>
        private bool _isMaxRowsPercentage;
        /// <summary>
        /// Separate from the where passed to the base constructor: CopyTo clones this field and
        /// both Visit overloads walk it when not null, while GetDisplayName and Trace print the
        /// inherited Where.
        /// </summary>
        private ProcedureExpressionStatement _where;
        private ProcedureStatementCollection _set;
        private OrderByColumnCollection _orderByColumns;
        /// <summary>
        /// Starts at the value stored under id 2681; GetDisplayName compares _maxRows with that
        /// same stored value, so a statement left at its initial limit prints no limit clause.
        /// </summary>
        private long _maxRows = GetStoredValue<long>(2681);
        /// <summary>
        /// Starts true, matching the DefaultValue(true) on IsDistinct, but the getter can still
        /// report false when any of its constraints fails.
        /// </summary>
        private bool _isDistinct = true;

        #region Ctors

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcedureSelectStatement"/> class.
        /// </summary>
        /// <param name="view">The view.</param>
        protected ProcedureSelectStatement(View view)
            : base(view)
        {
            // Both constructor paths create Set and OrderByColumns with this statement as owner,
            // so neither is null after construction and the display and trace code reads them
            // directly.
            _set = new ProcedureStatementCollection(this);
            OrderByColumns = new OrderByColumnCollection(this);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcedureSelectStatement"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        public ProcedureSelectStatement(ProcedureStatement parent)
            : this(parent, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcedureSelectStatement"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="where">The where.</param>
        public ProcedureSelectStatement(ProcedureStatement parent, ProcedureExpressionStatement where)
            : base(parent, where)
        {
            // Same setup as the view constructor, so a statement built under a parent starts with
            // empty, owned collections.
            _set = new ProcedureStatementCollection(this);
            OrderByColumns = new OrderByColumnCollection(this);
        }

        #endregion

        /// <summary>
        /// Looks up a value of type T by numeric id through SytaRa.License.Handler, passing the
        /// executing assembly; most exception parameter names and display or trace texts in this
        /// class come from here.
        /// </summary>
        private static T GetStoredValue<T>(int id)
        {
            return SytaRa.License.Handler.GetValue<T>(id, Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// Fetches the value as an int and casts it to char; GetDisplayName uses id 775 to build
        /// its indentation and to pad continuation lines.
        /// </summary>
        private static char GetStoredChar(int id)
        {
            return (char)GetStoredValue<int>(id);
        }

        /// <summary>
        /// Clones the statement by creating a new instance of <see cref="ProcedureSelectStatement"/>.
        /// </summary>
        /// <param name="parent">Procedure parent.</param>
        /// <returns></returns>
        public override ProcedureStatement CreateNew(ProcedureStatement parent)
        {
            // Produces an empty statement under the given parent without copying any content;
            // CopyTo is the method that transfers this statement's state.
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }
            return new ProcedureSelectStatement(parent);
        }

        /// <summary>
        /// Clones the statement by creating a new instance of <see cref="ProcedureSelectStatement"/>.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <returns></returns>
        public override ProcedureStatement CreateNew(View view)
        {
            // Uses the protected view constructor, so the new statement belongs to a view rather
            // than to a parent statement.
            if (view == null)
            {
                throw new ArgumentNullException("view");
            }
            return new ProcedureSelectStatement(view);
        }

        /// <summary>
        /// Copies this instance to another object.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="deep">if set to <c>true</c> to make a deep copy.</param>
        public override void CopyTo(ProcedureStatement parent, bool deep)
        {
            // The target is named parent but receives the copy; base.CopyTo must run first so the
            // inherited state is copied before the select-specific fields.
            if (parent == null)
            {
                throw new ArgumentNullException(GetStoredValue<string>(1867));
            }
            base.CopyTo(parent, deep);
            // The direct cast throws InvalidCastException when the target is not a
            // ProcedureSelectStatement, so callers must pass an instance such as one made by
            // CreateNew.
            ProcedureSelectStatement pss = (ProcedureSelectStatement)parent;
            pss._isMaxRowsPercentage = _isMaxRowsPercentage;
            pss._maxRows = _maxRows;
            if (_where != null)
            {
                // The where is cloned with the target as owner and only when this statement has
                // one; a null here leaves the target's own _where as it was.
                pss._where = (ProcedureExpressionStatement)_where.Clone(parent, deep);
            }
            // The same OrderByColumn objects are passed to the target's Add rather than cloned
            // here, unlike Set and the where.
            foreach (OrderByColumn obc in OrderByColumns)
            {
                pss.OrderByColumns.Add(obc);
            }
            // The target's Set, created empty by its constructor, is replaced as a whole by a
            // clone owned by the target, using the same deep flag.
            pss.Set = Set.Clone(parent, deep);
            pss._isDistinct = _isDistinct;
        }

        /// <summary>
        /// Visits the children of this statement.
        /// </summary>
        /// <param name="action">The action to execute.</param>
        public override void Visit<T>(Action<T> action)
        {
            // Visit order is base children first, then each set statement, then the where when
            // present.
            base.Visit(action);
            Set.Visit(action);
            if (_where != null)
            {
                _where.Visit(action);
            }
        }

        /// <summary>
        /// Visits the children of this statement until the action returns true.
        /// </summary>
        /// <param name="action">The action to execute.</param>
        /// <returns></returns>
        public override bool Visit<T>(Predicate<T> action)
        {
            // Stops at the first part whose visit returns false and reports false; true comes back
            // only when the base, Set and where all returned true.
            if (!base.Visit(action))
            {
                return false;
            }
            if (!Set.Visit(action))
            {
                return false;
            }
            if (_where != null && !_where.Visit(action))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates the SELECT statement for identities from procedure parameters.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="procedure">The procedure.</param>
        /// <returns></returns>
        public static ProcedureSelectStatement CreateSelectIdentitiesFromParameters(ProcedureStatement parent, Procedure procedure)
        {
            if (parent == null)
            {
                // Only parent is checked; a null procedure fails later when its Parameters are
                // read.
                throw new ArgumentNullException(GetStoredValue<string>(1867));
            }
            // The statement gets no tables or where: each set statement pairs a procedure
            // parameter with the Identity function expression.
            ProcedureSelectStatement s = new ProcedureSelectStatement(parent);
            foreach (Parameter p in procedure.Parameters)
            {
                // Only parameters bound to an identity column qualify; for example two such
                // parameters give two set statements and none gives an empty Set.
                if (p.Column != null && p.Column.IsIdentity)
                {
                    s.Set.Add(new ProcedureSetStatement(parent, new ProcedureExpressionStatement(parent, p), new ProcedureExpressionStatement(parent, ProcedureFunctionType.Identity)));
                }
            }
            // An empty Set means there is nothing to select, so the factory returns null and the
            // caller must handle that.
            if (s.Set.Count == 0)
            {
                return null;
            }
            return s;
        }

        /// <summary>
        /// Creates the SELECT statement for RowVersion and identity columns.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="table">The table.</param>
        /// <param name="tableRef">The table ref or null.</param>
        /// <param name="procedure">The procedure.</param>
        /// <returns></returns>
        public static ProcedureSelectStatement CreateSelectRowVersionAndIdentityColumns(ProcedureStatement parent, Table table, TableRef tableRef, Procedure procedure)
        {
            if (parent == null)
            {
                throw new ArgumentNullException(GetStoredValue<string>(1867));
            }
            if (table == null)
            {
                throw new ArgumentNullException(GetStoredValue<string>(2209));
            }
            if (procedure == null)
            {
                throw new ArgumentNullException(GetStoredValue<string>(2610));
            }
            // The where restricts the select to the entity's primary key, built with false as the
            // last argument, and the table becomes the only FROM table.
            ProcedureSelectStatement s = new ProcedureSelectStatement(parent, ProcedureExpressionStatement.CreateEntityPrimaryKeyWhere(parent, table, tableRef, procedure, false));
            s.Tables.Add(table);
            // this is the RowVersion
            if (table.RowVersionColumn != null)
            {
                // The row-version column, when present, is always the first entry of Set, ahead of
                // any identity column.
                s.Set.Add(new ProcedureSetStatement(s, new TableRefColumn(table.RowVersionColumn)));
            }
            // now add the identities
            foreach (Column c in table.IdentityColumns)
            {
                s.Set.Add(new ProcedureSetStatement(s, new TableRefColumn(c)));
            }
            // Null comes back only when the table has neither a row-version column nor any
            // identity column.
            if (s.Set.Count == 0)
            {
                return null;
            }
            return s;
        }

        /// <summary>
        /// Creates the SELECT statement for RowVersion and identity columns and read on save columns.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="table">The table.</param>
        /// <param name="tableRef">The table ref or null.</param>
        /// <param name="procedure">The procedure.</param>
        /// <returns></returns>
        public static ProcedureSelectStatement CreateSelectRowVersionAndIdentityAndReadOnSaveColumns(ProcedureStatement parent, Table table, TableRef tableRef, Procedure procedure)
        {
            if (parent == null)
            {
                throw new ArgumentNullException(GetStoredValue<string>(1867));
            }
            if (table == null)
            {
                throw new ArgumentNullException(GetStoredValue<string>(2209));
            }
            if (procedure == null)
            {
                throw new ArgumentNullException(GetStoredValue<string>(2610));
            }
            ProcedureSelectStatement s = new ProcedureSelectStatement(parent, ProcedureExpressionStatement.CreateEntityPrimaryKeyWhere(parent, table, tableRef, procedure, false));
            s.Tables.Add(table);
            // this is the RowVersion
            if (table.RowVersionColumn != null)
            {
                s.Set.Add(new ProcedureSetStatement(s, new TableRefColumn(table.RowVersionColumn)));
            }
            // now add the identities or the ReadOnSave
            foreach (Column c in table.Columns)
            {
                // Identity columns are picked up by this same pass, so they appear in
                // table.Columns order mixed with read-on-save columns.
                if (c.IsIdentity || (c.Property != null && c.Property.MustReadOnSave))
                {
                    // A column is added when it is an identity or when its property must be
                    // read on save.
                    s.Set.Add(new ProcedureSetStatement(s, new TableRefColumn(c)));
                }
            }
            // Null only when the table has no row-version, identity or read-on-save column.
            if (s.Set.Count == 0)
            {
                return null;
            }
            return s;
        }

        /// <summary>
        /// Creates the SELECT statement for identity columns.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="table">The table.</param>
        /// <param name="tableRef">The table ref or null.</param>
        /// <param name="procedure">The procedure.</param>
        /// <returns></returns>
        public static ProcedureSelectStatement CreateSelectRowVersionAndIdentities(ProcedureStatement parent, Table table, TableRef tableRef, Procedure procedure)
        {
            if (parent == null)
            {
                throw new ArgumentNullException(GetStoredValue<string>(1867));
            }
            if (table == null)
            {
                throw new ArgumentNullException(GetStoredValue<string>(2209));
            }
            if (procedure == null)
            {
                throw new ArgumentNullException(GetStoredValue<string>(2610));
            }
            ProcedureSelectStatement s = new ProcedureSelectStatement(parent, ProcedureExpressionStatement.CreateEntityPrimaryKeyWhere(parent, table, tableRef, procedure, false));
            s.Tables.Add(table);
            // this is the RowVersion
            if (table.RowVersionColumn != null)
            {
                s.Set.Add(new ProcedureSetStatement(s, new TableRefColumn(table.RowVersionColumn)));
            }
            // now add the identities
            foreach (Column c in table.IdentityColumns)
            {
                // For each identity column the parameter search starts again over all parameters
                // and keeps the first whose column is an identity, whatever c is.
                Parameter p = null;
                foreach (Parameter pp in procedure.Parameters)
                {
                    if (pp.Column != null && pp.Column.IsIdentity)
                    {
                        p = pp;
                        break;
                    }
                }
                // With such a parameter the set statement takes the parameter expression with a
                // null middle argument and c.Name as the last expression; these entries take
                // parent as owner while the row-version entry takes s.
                if (p != null)
                {
                    s.Set.Add(new ProcedureSetStatement(parent, new ProcedureExpressionStatement(parent, p), null, new ProcedureExpressionStatement(parent, c.Name)));
                }
                else
                {
                    // Without an identity parameter, the Identity function expression takes the
                    // parameter's place, still paired with c.Name.
                    s.Set.Add(new ProcedureSetStatement(parent, new ProcedureExpressionStatement(parent, ProcedureFunctionType.Identity), null, new ProcedureExpressionStatement(parent, c.Name)));
                }
            }
            // Null only when the table has no row-version column and no identity column.
            if (s.Set.Count == 0)
            {
                return null;
            }
            return s;
        }

        /// <summary>
        /// Creates the SELECT statement for identity columns and read on save columns.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="table">The table.</param>
        /// <param name="tableRef">The table ref or null.</param>
        /// <param name="procedure">The procedure.</param>
        /// <returns></returns>
        public static ProcedureSelectStatement CreateSelectRowVersionAndIdentitiesAndReadOnSave(ProcedureStatement parent, Table table, TableRef tableRef, Procedure procedure)
        {
            if (parent == null)
            {
                throw new ArgumentNullException(GetStoredValue<string>(1867));
            }
            if (table == null)
            {
                throw new ArgumentNullException(GetStoredValue<string>(2209));
            }
            if (procedure == null)
            {
                throw new ArgumentNullException(GetStoredValue<string>(2610));
            }
            ProcedureSelectStatement s = new ProcedureSelectStatement(parent, ProcedureExpressionStatement.CreateEntityPrimaryKeyWhere(parent, table, tableRef, procedure, false));
            s.Tables.Add(table);
            // this is the RowVersion
            if (table.RowVersionColumn != null)
            {
                s.Set.Add(new ProcedureSetStatement(s, new TableRefColumn(table.RowVersionColumn)));
            }
            // now add the identities
            foreach (Column c in table.IdentityColumns)
            {
                Parameter p = null;
                foreach (Parameter pp in procedure.Parameters)
                {
                    if (pp.Column != null && pp.Column.IsIdentity)
                    {
                        p = pp;
                        break;
                    }
                }
                // Same parameter-or-Identity-function choice as
                // CreateSelectRowVersionAndIdentities, paired with c.Name.
                if (p != null)
                {
                    s.Set.Add(new ProcedureSetStatement(parent, new ProcedureExpressionStatement(parent, p), null, new ProcedureExpressionStatement(parent, c.Name)));
                }
                else
                {
                    s.Set.Add(new ProcedureSetStatement(parent, new ProcedureExpressionStatement(parent, ProcedureFunctionType.Identity), null, new ProcedureExpressionStatement(parent, c.Name)));
                }
            }
            // now add the readonsave columns
            foreach (Column c in table.Columns)
            {
                // Identity columns are skipped in this pass because the loop above has already
                // added one entry for each of them.
                if (!c.IsIdentity)
                {
                    if (c.Property != null && c.Property.MustReadOnSave)
                    {
                        s.Set.Add(new ProcedureSetStatement(s, new TableRefColumn(c)));
                    }
                }
            }
            // Null only when the table has no row-version, identity or read-on-save column.
            if (s.Set.Count == 0)
            {
                return null;
            }
            return s;
        }

        /// <summary>
        /// Creates the SELECT statement for RowVersion and identity columns as parameters.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="table">The table.</param>
        /// <param name="tableRef">The table ref or null.</param>
        /// <param name="procedure">The procedure.</param>
        /// <returns></returns>
        public static ProcedureSelectStatement CreateSelectRowVersionAndIdentityParameters(ProcedureStatement parent, Table table, TableRef tableRef, Procedure procedure)
        {
            if (parent == null)
            {
                throw new ArgumentNullException(GetStoredValue<string>(1867));
            }
            if (table == null)
            {
                throw new ArgumentNullException(GetStoredValue<string>(2209));
            }
            if (procedure == null)
            {
                throw new ArgumentNullException(GetStoredValue<string>(2610));
            }
            // This factory requires a row-version column and throws a message-less
            // InvalidOperationException without one, so it never returns null.
            if (table.RowVersionColumn == null)
            {
                throw new InvalidOperationException();
            }
            ProcedureSelectStatement s = new ProcedureSelectStatement(parent, ProcedureExpressionStatement.CreateEntityPrimaryKeyWhere(parent, table, tableRef, procedure, false));
            s.Tables.Add(table);
            // this is the RowVersion
            s.Set.Add(new ProcedureSetStatement(s, new TableRefColumn(table.RowVersionColumn)));
            // now add the parameters
            foreach (Parameter p in procedure.Parameters)
            {
                // Unlike the column-based factories, this loop walks the parameters: each identity
                // parameter is paired with its own column's name, with no Identity-function
                // fallback.
                if (p.Column != null && p.Column.IsIdentity)
                {
                    s.Set.Add(new ProcedureSetStatement(parent, new ProcedureExpressionStatement(parent, p), null, new ProcedureExpressionStatement(parent, p.Column.Name)));
                }
            }
            // Always returns s, holding at least the row-version entry even when no parameter is
            // an identity.
            return s;
        }

        /// <summary>
        /// Creates the SELECT statement for RowVersion and identity columns and optimisation computed columns.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="table">The table.</param>
        /// <param name="tableRef">The table ref or null.</param>
        /// <param name="procedure">The procedure.</param>
        /// <returns></returns>
        public static ProcedureSelectStatement CreateSelectRowVersionAndReadOnSaveColumnsAndIdentityParameters(ProcedureStatement parent, Table table, TableRef tableRef, Procedure procedure)
        {
            if (parent == null)
            {
                throw new ArgumentNullException(GetStoredValue<string>(1867));
            }
            if (table == null)
            {
                throw new ArgumentNullException(GetStoredValue<string>(2209));
            }
            if (procedure == null)
            {
                throw new ArgumentNullException(GetStoredValue<string>(2610));
            }
            // Same precondition as CreateSelectRowVersionAndIdentityParameters: without a
            // row-version column the method throws instead of returning null.
            if (table.RowVersionColumn == null)
            {
                throw new InvalidOperationException();
            }
            ProcedureSelectStatement s = new ProcedureSelectStatement(parent, ProcedureExpressionStatement.CreateEntityPrimaryKeyWhere(parent, table, tableRef, procedure, false));
            s.Tables.Add(table);
            // this is the RowVersion
            s.Set.Add(new ProcedureSetStatement(s, new TableRefColumn(table.RowVersionColumn)));
            foreach (Column c in table.IdentityColumns)
            {
                Parameter p = null;
                foreach (Parameter pp in procedure.Parameters)
                {
                    if (pp.Column != null && pp.Column.IsIdentity)
                    {
                        p = pp;
                        break;
                    }
                }
                // The identity parameter, when found, is paired with c.Name as in the other
                // identity factories.
                if (p != null)
                {
                    s.Set.Add(new ProcedureSetStatement(parent, new ProcedureExpressionStatement(parent, p), null, new ProcedureExpressionStatement(parent, c.Name)));
                }
                else
                {
                    // add the identities for returning changes
                    s.Set.Add(new ProcedureSetStatement(s, new TableRefColumn(c)));
                }
            }
            // now add the computed columns
            foreach (Column c in table.Columns)
            {
                // Non-identity read-on-save columns follow; identity columns are excluded because
                // the loop above already added them.
                if (!c.IsIdentity)
                {
                    if (c.Property != null && c.Property.MustReadOnSave)
                    {
                        s.Set.Add(new ProcedureSetStatement(s, new TableRefColumn(c)));
                    }
                }
            }
            // Always non-null, with at least the row-version entry in Set.
            return s;
        }

        /// <summary>
        /// Creates the select statement to set LastWriteUser with procedure overload.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="trackLastWriteUserParameter">The track last write user parameter.</param>
        /// <returns></returns>
        public static ProcedureSelectStatement CreateLastWriteUserSet(ProcedureStatement parent, Parameter trackLastWriteUserParameter)
        {
            if (parent == null)
            {
                throw new ArgumentNullException(GetStoredValue<string>(1867));
            }
            // The parameter must be supplied because it is the target of the only set statement.
            if (trackLastWriteUserParameter == null)
            {
                throw new ArgumentNullException(GetStoredValue<string>(556));
            }
            // No tables or where are added: the single set statement assigns the User function
            // value to the given parameter.
            ProcedureSelectStatement result = new ProcedureSelectStatement(parent);
            // now set the user
            result.Set.Add(new ProcedureSetStatement(parent, trackLastWriteUserParameter, ProcedureFunctionType.User));
            return result;
        }

        /// <summary>
        /// Null-tolerant wrapper: a null reference column yields false, otherwise the answer comes
        /// from its Column.
        /// </summary>
        internal static bool PreventsMethodDistinct(TableRefColumn refColumn)
        {
            if (refColumn == null)
            {
                return false;
            }
            return PreventsMethodDistinct(refColumn.Column);
        }

        /// <summary>
        /// False when there is no column or the column has no property; otherwise the property's
        /// PreventsMethodDistinct flag decides.
        /// </summary>
        internal static bool PreventsMethodDistinct(Column column)
        {
            if (column == null)
            {
                return false;
            }
            if (column.Property == null)
            {
                return false;
            }
            return column.Property.PreventsMethodDistinct;
        }

        /// <summary>
        /// Gets the set statements.
        /// </summary>
        /// <value>The set statements.</value>
        [Category("Persistence")]
        [DisplayName("Set")]
        [ModelLevel(ModelLevel.Default)]
        public ProcedureStatementCollection Set
        {
            get
            {
                return _set;
            }
            // Private so that, after construction, only code in this class such as CopyTo can
            // replace the collection.
            private set
            {
                _set = value;
            }
        }

        /// <summary>
        /// Gets the order by columns.
        /// </summary>
        /// <value>The order by columns.</value>
        [Category("Persistence")]
        [DisplayName("Order By Columns")]
        [ModelLevel(ModelLevel.Default)]
        public OrderByColumnCollection OrderByColumns
        {
            get
            {
                return _orderByColumns;
            }
            // Private for the same reason as Set; the constructors assign it once.
            private set
            {
                _orderByColumns = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ProcedureSelectStatement"/> is distinct.
        /// </summary>
        /// <value><c>true</c> if is distinct; otherwise, <c>false</c>.</value>
        [Category("Persistence")]
        /// <summary>
        /// Returns whether a column can't be part of a DISTINCT select (XML and large object
        /// columns can't be compared).
        /// </summary>
        internal static bool IsNonDistinctColumn(Column column)
        {
            // Null yields false; Xml and Object database types yield true before the property is
            // consulted, and otherwise a column without a property yields false.
            if (column == null)
                return false;
            if (column.DbType == DbType.Xml || column.DbType == DbType.Object)
                return true;
            return column.Property != null && column.Property.IsBinaryLargeObject;
        }

        [DisplayName("Is Distinct")]
        [DefaultValue(true)]
        [ModelLevel(ModelLevel.Default)]
        public virtual bool IsDistinct
        {
            // The getter can only narrow the stored flag: when _isDistinct is false it returns
            // false at once, and when true every check below must pass.
            get
            {
                // update constraints
                if (_isDistinct)
                {
                    // An explicitly specified IsDistinct of false on the owning procedure's method
                    // forces false; an unspecified setting leaves the decision to the later
                    // checks.
                    if (Procedure != null && Procedure.Method != null && Procedure.Method.IsDistinctSpecified)
                    {
                        if (!Procedure.Method.IsDistinct)
                        {
                            return false;
                        }
                    }

                    if (Set != null)
                    {
                        // Each Set entry is cast to ProcedureSetStatement by the foreach, and any
                        // selected column whose property prevents distinct makes the whole select
                        // non-distinct.
                        foreach (ProcedureSetStatement pss in Set)
                        {
                            if (PreventsMethodDistinct(pss.LeftExpression.RefColumn))
                            {
                                return false;
                            }
                        }
                    }
                    if (OrderByColumns != null)
                    {
                        if (OrderByColumns.Count > 0)
                        {
                            // need to check that all order by columns fields are included in the result set
                            DistinctDictionary<Table> tables = GetNeededTables();
                            foreach (OrderByColumn obc in OrderByColumns)
                            {
                                // Order-by columns given only by name have no RefColumn and are
                                // not checked here.
                                if (obc.RefColumn != null)
                                {
                                    if (obc.RefColumn.Column.Table == null)
                                    {
                                        return false;
                                    }
                                    if (!tables.Contains(obc.RefColumn.Column.Table))
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                }
                return _isDistinct;
            }
            // The setter stores the raw flag only; the getter's constraints still apply on every
            // later read.
            set
            {
                // DisplayName is set to null only on an actual change; assigning the current value
                // leaves it untouched.
                if (_isDistinct != value)
                {
                    _isDistinct = value;
                    base.DisplayName = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the maximum number of rows.
        /// </summary>
        /// <value>The maximum number of rows.</value>
        [Category("Persistence")]
        [DisplayName("Maximum Rows")]
        [DefaultValue(UnspecifiedMaxRows)]
        [ModelLevel(ModelLevel.Default)]
        public long MaxRows
        {
            get
            {
                return _maxRows;
            }
            set
            {
                // Same change check as IsDistinct: only a different value is stored and resets
                // base.DisplayName.
                if (_maxRows != value)
                {
                    _maxRows = value;
                    base.DisplayName = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the maximum row value is a percentage.
        /// </summary>
        /// <value>
        /// <c>true</c> if the maximum row value is a percentage; otherwise, <c>false</c>.
        /// </value>
        [Category("Persistence")]
        [DisplayName("Is Maximum Rows a Percentage")]
        [DefaultValue(false)]
        [ModelLevel(ModelLevel.Default)]
        public bool IsMaxRowsPercentage
        {
            get
            {
                return _isMaxRowsPercentage;
            }
            set
            {
                // Same pattern as MaxRows: an equal value is ignored, a new one is stored and
                // resets base.DisplayName.
                if (_isMaxRowsPercentage != value)
                {
                    _isMaxRowsPercentage = value;
                    base.DisplayName = null;
                }
            }
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <param name="indent">The indent.</param>
        /// <returns></returns>
        public override string GetDisplayName(int indent)
        {
            int count;
            // The indentation is indent copies of the character stored under id 775; an indent of
            // 0 gives an empty prefix.
            string spaces = new string(GetStoredChar(775), indent);
            StringBuilder r = new StringBuilder();
            r.Append(spaces);
            // Count procedures start with the text stored under id 2805, every other procedure
            // with the text under id 965.
            if (Procedure != null && Procedure.ProcedureType == ProcedureType.Count)
            {
                r.Append(GetStoredValue<string>(2805));
            }
            else
            {
                r.Append(GetStoredValue<string>(965));
            }
            // Uses the computed IsDistinct, so the display reflects the method, column and
            // order-by overrides rather than the raw flag.
            if (IsDistinct)
            {
                r.Append(GetStoredValue<string>(2471));
            }
            // The limit is printed only when it differs from the initial stored value, and the
            // percentage text only inside that branch.
            if (_maxRows != GetStoredValue<long>(2681))
            {
                r.Append(GetStoredValue<string>(2732));
                r.Append(_maxRows);
                r.Append(" ");
                if (_isMaxRowsPercentage)
                {
                    r.Append(GetStoredValue<string>(2168));
                }
            }
            if (Set != null && Set.Count > 0)
            {
                count = 0;
                foreach (ProcedureSetStatement set in Set)
                {
                    // A separator goes before every entry but the first; for example three set
                    // statements give two separators.
                    if (count > 0)
                    {
                        r.Append(GetStoredValue<string>(1597));
                    }
                    ++count;
                    // Each set statement renders itself with indent 0, so nested parts do not
                    // repeat this statement's indentation.
                    r.Append(set.GetDisplayName(0));
                }
                r.Append(" ");
            }
            else
            {
                // An empty or null Set is shown with the placeholder text stored under id 1468.
                r.Append(GetStoredValue<string>(1468));
            }
            #region from
            // The FROM part starts on a new line, indented by one extra indent character plus the
            // caller's indentation.
            if (Tables.Count > 0)
            {
                r.Append(Environment.NewLine);
                r.Append(GetStoredChar(775));
                r.Append(spaces);
                r.Append(GetStoredValue<string>(3240));
                count = 0;
                // Tables after the first are separated and placed on their own indented line, and
                // each table is followed by its joins through AddJoins.
                foreach (Table t in Tables)
                {
                    // write the join
                    if (count > 0)
                    {
                        r.Append(GetStoredValue<string>(1597));
                        r.Append(Environment.NewLine);
                        r.Append(GetStoredChar(775));
                        r.Append(spaces);
                    }
                    ++count;
                    r.Append(t.DisplayName);
                    AddJoins(indent, t, r);
                }
            }
            #endregion
            // The inherited Where is printed on a new line at the caller's indentation.
            if (Where != null)
            {
                r.Append(Environment.NewLine);
                r.Append(spaces);
                r.Append(GetStoredValue<string>(132));
                r.Append(Where.GetDisplayName(0));
            }
            if (OrderByColumns != null)
            {
                if (OrderByColumns.Count > 0)
                {
                    r.Append(Environment.NewLine);
                    r.Append(spaces);
                    r.Append(GetStoredValue<string>(3350));
                    count = 0;
                    foreach (OrderByColumn obc in OrderByColumns)
                    {
                        // Later order-by entries get a separator, a new line and an extra indent
                        // character before the common indentation.
                        if (count > 0)
                        {
                            r.Append(GetStoredValue<string>(1597));
                            r.Append(Environment.NewLine);
                            r.Append(GetStoredChar(775));
                        }
                        ++count;
                        r.Append(spaces);
                        r.Append(GetStoredChar(775));
                        // Snippet columns are wrapped between the texts stored under ids 678 and
                        // 3114.
                        if (obc.IsSnippet)
                        {
                            r.Append(GetStoredValue<string>(678));
                        }
                        // Name-only columns are wrapped in the texts stored under ids 2536 and
                        // 626, while bound columns print their column's display name.
                        if (obc.RefColumn == null)
                        {
                            r.Append(GetStoredValue<string>(2536));
                            r.Append(obc.Name);
                            r.Append(GetStoredValue<string>(626));
                        }
                        else
                        {
                            r.Append(obc.RefColumn.Column.DisplayName);
                        }
                        // Three-way choice: descending and ascending each have their own text, and
                        // any other direction gets a third.
                        if (obc.Direction == OrderByDirection.Descending)
                        {
                            r.Append(GetStoredValue<string>(2257));
                        }
                        else if (obc.Direction == OrderByDirection.Ascending)
                        {
                            r.Append(GetStoredValue<string>(1119));
                        }
                        else
                        {
                            r.Append(GetStoredValue<string>(3047));
                        }
                        if (obc.IsSnippet)
                        {
                            r.Append(GetStoredValue<string>(3114));
                        }
                    }
                }
            }
            // The result always ends with a newline, even when only the select clause was written.
            r.Append(Environment.NewLine);
            return r.ToString();
        }

        /// <summary>
        /// Traces this instance.
        /// </summary>
        /// <param name="writer">The writer to trace to.</param>
        public override void Trace(IndentedTextWriter writer)
        {
            // Writes one header line with the row limit and percentage flag, then indents once for
            // all the sections that follow.
            writer.WriteLine(GetStoredValue<string>(1602) + _maxRows + GetStoredValue<string>(866) + _isMaxRowsPercentage);
            writer.Indent++;
            // Each section prints a count line and then its items one level deeper; every Indent++
            // is matched by an Indent-- so the writer returns to its starting level.
            writer.WriteLine(GetStoredValue<string>(2889) + Set.Count);
            foreach (ProcedureSetStatement ss in Set)
            {
                writer.Indent++;
                ss.Trace(writer);
                writer.Indent--;
            }
            // Tables show only their display names, while joins and set statements trace
            // themselves.
            writer.WriteLine(GetStoredValue<string>(2043) + Tables.Count);
            foreach (Table tt in Tables)
            {
                writer.Indent++;
                writer.WriteLine(tt.DisplayName);
                writer.Indent--;
            }
            writer.WriteLine(GetStoredValue<string>(905) + Joins.Count);
            foreach (ProcedureJoinStatement js in Joins)
            {
                writer.Indent++;
                js.Trace(writer);
                writer.Indent--;
            }
            // The where section appears only when the inherited Where is set, with no count line.
            if (Where != null)
            {
                writer.WriteLine(GetStoredValue<string>(2244));
                writer.Indent++;
                Where.Trace(writer);
                writer.Indent--;
            }
            // Order-by items print like GetDisplayName without snippet markers, and the direction
            // text ends each item's line.
            writer.WriteLine(GetStoredValue<string>(219) + OrderByColumns.Count);
            foreach (OrderByColumn orderBy in OrderByColumns)
            {
                writer.Indent++;
                if (orderBy.RefColumn == null)
                {
                    writer.Write(GetStoredValue<string>(2536) + orderBy.Name + GetStoredValue<string>(626));
                }
                else
                {
                    writer.Write(orderBy.RefColumn.Column.DisplayName);
                }
                if (orderBy.Direction == OrderByDirection.Descending)
                {
                    writer.WriteLine(GetStoredValue<string>(2257));
                }
                else if (orderBy.Direction == OrderByDirection.Ascending)
                {
                    writer.WriteLine(GetStoredValue<string>(1119));
                }
                else
                {
                    writer.WriteLine(GetStoredValue<string>(3047));
                }
                writer.Indent--;
            }
            // Undoes the indent added after the header, leaving the writer at the level the caller
            // passed in.
            writer.Indent--;
        }
    }
}
