/*
 * Models a procedure statement that owns a set of selected tables, a tree of join statements and
 * an optional where expression, and builds that join tree from foreign-key constraints. Callers
 * add constraints or relations through AddConstraint, AddConstraints, TryAddConstraint or AddJoin.
 * These look for an existing join to reuse or attach to, descend into nested joins, and otherwise
 * start a new top-level join from a selected table. Finish must run once the tree is built: it
 * merges duplicate joins, numbers table references, adds joins to ascendant tables and throws when
 * a needed table is still unreachable. CopyTo, Visit and PopulateStores carry the tables, joins
 * and where expression along with the base statement's own data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Runtime.Utilities;
using SytaRa.License;
using System.Reflection;

namespace GalreTo.Model.Persistence
{
	/// <summary>
	/// Base <see cref="ProcedureStatement"/> class that handles joins.
	/// </summary>
	public abstract class ProcedureWithJoinsStatement : ProcedureStatement
	{
		/// <summary>
		/// Tables selected directly by the statement; they are the roots that joins hang from and
		/// the first place that table lookups check.
		/// </summary>
		private readonly TableCollection _tables;
		/// <summary>
		/// Filter expression; the constructor and the Where setter reparent a non-null value to
		/// this statement.
		/// </summary>
		private ProcedureExpressionStatement _where;
		/// <summary>
		/// Top-level joins; each may hold nested joins in its own Joins collection, forming the
		/// tree that the recursive helpers below walk.
		/// </summary>
		private ProcedureStatementCollection _joins;
		
		/// <summary>
		/// Both constructors create empty collections, so Tables and Joins are not null after
		/// construction; only CopyTo replaces _joins afterwards.
		/// </summary>
		protected ProcedureWithJoinsStatement(View view)
			: base(view)
		{
			_joins = new ProcedureStatementCollection(this);	
			_tables = new TableCollection(null);
		}

		protected ProcedureWithJoinsStatement(ProcedureStatement parent) : base(parent)
		{
			_joins = new ProcedureStatementCollection(this);
			_tables = new TableCollection(null);
		}

		/// <summary>
		/// Chains to the parent constructor so the collections exist before the where expression is
		/// attached.
		/// </summary>
		protected ProcedureWithJoinsStatement(ProcedureStatement parent, ProcedureExpressionStatement where) : this(parent)
		{
			_where = where;

			if (_where != null)
			{
				// Reparents the expression so it belongs to this statement rather than to whatever
				// built it.
				_where.Parent = this;
			}
		}

		#region ProcedureStatement Members

		/// <summary>
		/// Copies the node into this node.
		/// </summary>
		/// <param name="parent">The parent that owns the new copied node.</param>
		/// <param name="deep">If <c>true</c>, sub-nodes must be copied; otherwise, only immediate properties.</param>
		/// <exception cref="ArgumentNullException">node</exception>
		public override void CopyTo(ProcedureStatement parent, bool deep)
		{
			if (parent == null)
			{
				throw new ArgumentNullException(Handler.GetValue<string>(1867, Assembly.GetExecutingAssembly()));
			}

			base.CopyTo(parent, deep);

			// The target must be a ProcedureWithJoinsStatement; any other type makes this cast
			// throw InvalidCastException.
			ProcedureWithJoinsStatement node = (ProcedureWithJoinsStatement) parent;

			// Tables are appended to the target's existing collection, so a target that already
			// holds tables keeps them alongside these.
			foreach (Table table in _tables)
			{
				node._tables.Add(table);
			}

			if (_where != null)
			{
				node._where = (ProcedureExpressionStatement) _where.Clone(parent, deep);
			}

			// The join tree is cloned against the target and replaces the target's joins, unlike
			// the tables, which are appended.
			node._joins = _joins.Clone(parent, deep);
		}

		/// <summary>
		/// Visits the specified node.
		/// </summary>
		/// <param name="action">The visit action.</param>
		public override void Visit<T>(Action<T> action)
		{
			// Order is base statement, then joins, then where, so callbacks see the join nodes
			// before any filter expression.
			base.Visit(action);

			if (_joins != null)
			{
				_joins.Visit(action);
			}

			if (_where != null)
			{
				_where.Visit(action);
			}
		}

		/// <summary>
		/// Visits the specified node.
		/// </summary>
		/// <param name="action">The visit action.</param>
		public override bool Visit<T>(Predicate<T> action)
		{
			// Stops at the first part whose visit returns false, so one false ends the whole
			// traversal; true means every part was visited.
			if (!base.Visit(action))
			{
				return false;
			}
			if (_joins != null && !_joins.Visit(action))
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
		/// Populates the referencers and stores.
		/// </summary>
		protected override void PopulateStores()
		{
			// Adds the selected tables, the join tree and the where expression to the stores
			// gathered by the base statement.
			base.PopulateStores();

			Stores.Merge(Tables);
			Stores.Merge(Joins);

			if (_where != null)
			{
				Stores.Merge(_where);
			}
		}

		#endregion

		/// <summary>
		/// Gets the table collection. 
		/// </summary>
		[Category("Persistence")]
		[ModelLevel(ModelLevel.Two)]
		[DisplayName("Tables")]
		public virtual TableCollection Tables
		{
			get
			{
				return _tables;
			}
		}

		/// <summary>
		/// Gets the joins.
		/// </summary>
		/// <value>The joins.</value>
		[DisplayName("Joins")]
		[ModelLevel(ModelLevel.Two)]
		[Category("Persistence")]
		public virtual ProcedureStatementCollection Joins
		{
			get
			{
				return _joins;
			}
		}

		/// <summary>
		/// Looks in the listed tables first, then recursively through every join's referenced
		/// table.
		/// </summary>
		/// <summary>
		/// Gets the tables the statement reads: its own tables, then the tables its joins (and their
		/// nested joins) reach, each once.
		/// </summary>
		internal DistinctDictionary<Table> GetTables()
		{
			// Own tables come first, then join tables in depth-first order; the Contains checks
			// keep each table once. Example: Tables {A} plus a join to B with a nested join back
			// to A gives A, B.
			DistinctDictionary<Table> tables = new DistinctDictionary<Table>();
			foreach (Table table in Tables)
			{
				if (!tables.Contains(table))
					tables.Add(table);
			}
			_AddJoinTables(tables, null, _joins);
			return tables;
		}

		/// <summary>
		/// Gets the table references of the statement's joins (and their nested joins), each once.
		/// </summary>
		internal DistinctDictionary<TableRef> GetTableRefs()
		{
			DistinctDictionary<TableRef> tableRefs = new DistinctDictionary<TableRef>();
			// Passing null for the table set makes the shared walker collect only table
			// references.
			_AddJoinTables(null, tableRefs, _joins);
			return tableRefs;
		}

		/// <summary>
		/// Walks the join tree depth-first; either target may be null to skip that kind, and a null
		/// join collection ends the branch.
		/// </summary>
		private static void _AddJoinTables(DistinctDictionary<Table> tables, DistinctDictionary<TableRef> tableRefs, System.Collections.IEnumerable joins)
		{
			if (joins == null)
				return;

			foreach (ProcedureJoinStatement join in joins)
			{
				if (tables != null && join.Table != null && !tables.Contains(join.Table))
					tables.Add(join.Table);
				if (tableRefs != null && join.TableRef != null && !tableRefs.Contains(join.TableRef))
					tableRefs.Add(join.TableRef);
				_AddJoinTables(tables, tableRefs, join.Joins);
			}
		}

		internal bool ContainsTable(Table table)
		{
			// Checks the selected tables by key first, then every join at any depth whose
			// referenced table is the same object.
			return Tables[table.Key] != null || _ContainsTable(table, _joins);
		}

		private static bool _ContainsTable(Table table, System.Collections.IEnumerable joins)
		{
			if(joins == null)
			{
				return false;
			}

			foreach (ProcedureJoinStatement join in joins)
			{
				if(join.ReferencedTable == table)
				{
					return true;
				}

				if(_ContainsTable(table, join.Joins))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Each constraint is added from the current start join after the view constraints of any
		/// selected views; every join placed becomes the start for the next constraint, so the
		/// constraints form a chain.
		/// </summary>
		internal void AddAscendantsConstraints(IEnumerable<Constraint> constraints, ProcedureJoinStatement startJoin)
		{
			foreach (Constraint constraint in constraints)
			{
				AddConstraintOptions options = (AddConstraintOptions)Handler.GetValue<int>(2314, Assembly.GetExecutingAssembly());
				AddViewConstraints(startJoin, options);
				// NoThrow is added after the view constraints are placed, so they use the stored
				// options unchanged; it applies only when the first selected table is a view.
				if(Tables.Count > 0 && Tables[0] is View)
					options |= AddConstraintOptions.NoThrow;

				ProcedureJoinStatement join = AddConstraint(constraint, startJoin, options);

				// When a constraint cannot be placed, the previous start join stays in use for the
				// next one.
				if (join != null)
				{
					startJoin = join;
				}
			}
		}

		internal ProcedureExpressionStatement GetExpression(ProcedureStatement owner, string propertyName)
		{
			return _GetExpression(owner, _joins, propertyName);
		}

		/// <summary>
		/// Searches joins depth-first: for each join, every column of each constraint's table is
		/// checked for a relation whose related property name matches, ignoring case. The first hit
		/// becomes a column expression using the table reference of the join under this one that
		/// holds the column's table, or no reference when there is none. Nested joins are searched
		/// only after the current join's own constraints fail.
		/// </summary>
		private static ProcedureExpressionStatement _GetExpression(ProcedureStatement owner, ProcedureStatementCollection joins, string propertyName)
		{
			if(joins == null)
			{
				return null;
			}

			foreach (ProcedureJoinStatement join in joins)
			{
				foreach (Constraint constraint in join.Constraints)
				{
					foreach (Column column in constraint.Table.Columns)
					{
						foreach (Relation relation in column.Relations)
						{
							if (string.Compare(relation.RelatedProperty.Name, propertyName, StringComparison.OrdinalIgnoreCase) == 0)
							{
								TableRef tableRef = null;
								ProcedureJoinStatement joinStatement = join.FindJoinWithTable(column.Table);
								if (joinStatement != null)
								{
									tableRef = joinStatement.TableRef;
								}
								return new ProcedureExpressionStatement(owner, new TableRefColumn(column, tableRef));
							}
						}
					}
				}

				ProcedureExpressionStatement expression = _GetExpression(owner, join.Joins, propertyName);
				if (expression != null)
				{
					return expression;
				}
			}
			return null;
		}

		#region GetJoin methods

		internal ProcedureJoinStatement GetJoin(Table table, Constraint constraint)
		{
			// Wraps the single constraint so both overloads share one search.
			return GetJoin(table, new Constraint[] {constraint});
		}

		internal ProcedureJoinStatement GetJoin(Table table, IEnumerable<Constraint> constraints)
		{
			if (constraints == null || _joins == null)
			{
				return null;
			}

			foreach (ProcedureJoinStatement join in _joins)
			{
				// Within each top-level join, the join carrying the constraints is located first;
				// if it does not point at the table, the same top-level branch is searched for any
				// join on that table. Branches without the constraints are skipped.
				ProcedureJoinStatement j = join.FindJoinWithConstraint(constraints);
				if( j != null)
				{
					if(j.ReferencedTable == table)
						return j;

					j = join.FindJoinWithTable(table);
					if (j != null)
					{
						return j;
					}
				}
			}
			return null;
		}

		#endregion

		/// <summary>
		/// Gets the non custom constraints.
		/// </summary>
		/// <value>The non custom constraints.</value>
		[Category("Persistence")]
		[ModelLevel(ModelLevel.Two)]
		[DisplayName("Constraints")]
		public ConstraintCollection Constraints
		{
			get
			{
				// Builds a new collection on every read, flattening the join tree in pre-order: a
				// join's own constraints come before those of its nested joins.
				ConstraintCollection result = new ConstraintCollection((Table)null);

				foreach (ProcedureJoinStatement join in _joins)
				{
					_AddConstraints(result, join);
				}

				return result;
			}
		}

		#region GetOrAdd methods

		/// <summary>
		/// Joins along a relation in up to two steps: first the foreign key towards the entity's
		/// table, then, unless the relation is a self relation, the foreign key towards the related
		/// entity's table. Each placed join is tagged with its property. Returns the second join if
		/// placed, else the first, or null when the first foreign key is missing.
		/// </summary>
		internal ProcedureJoinStatement AddJoin(int index, Relation relation, ProcedureJoinStatement startJoin, AddConstraintOptions options, bool withRelated)
		{
			ForeignKeyFlags flags = ForeignKeyFlags.None;

			// withRelated adds RelatedEntity to the flags passed to the first foreign-key lookup
			// only.
			if ( withRelated )
			{
				flags |= ForeignKeyFlags.RelatedEntity;
			}

			Constraint constraint1 = relation.Table.GetForeignKey(index, relation.Entity.Table, relation, flags);
			if (constraint1 == null)
			{
				return null;
			}

			// View constraints touching either end of the foreign key are added with the caller's
			// options, before Deep and AllowReverse are turned on.
			AddViewConstraints(constraint1, startJoin, options);


			options |= AddConstraintOptions.Deep | AddConstraintOptions.AllowReverse;
			ProcedureJoinStatement j1 = AddConstraint(constraint1, startJoin, options);
			if (j1 != null)
			{
				j1.Property = relation.Property;
			}

			ProcedureJoinStatement j2 = null;

			if (!relation.IsSelf)
			{
				Constraint constraint2 = relation.Table.GetForeignKey(index, relation.RelatedEntity.Table, relation);
				// Chaining from j1 places the second join next to the first rather than back at
				// the original start.
				ProcedureJoinStatement start = j1 ?? startJoin;

				j2 = constraint2 != null ? AddConstraint(constraint2, start, options) : null;
				if (j2 != null)
				{
					j2.Property = relation.RelatedProperty;
				}
			}

			return j2 ?? j1;
		}

		/// <summary>
		/// Pre-order flattening used by the Constraints property.
		/// </summary>
		private static void _AddConstraints(ConstraintCollection result, ProcedureJoinStatement join)
		{
			result.AddRange(join.Constraints);

			foreach (ProcedureJoinStatement j in join.Joins)
			{
				_AddConstraints(result, j);
			}
		}

		#endregion

		/// <summary>
		/// Adds a binary expression to where.
		/// </summary>
		/// <param name="expression">The expression.</param>
		/// <param name="operation">The operation.</param>
		public void AddExpressionToWhere(ProcedureExpressionStatement expression, ProcedureOperationType operation)
		{
			if (expression == null)
			{
				throw new ArgumentNullException(Handler.GetValue<string>(3411, Assembly.GetExecutingAssembly()));
			}

			// The first expression becomes the filter as is; later ones wrap the current filter as
			// the left operand. Example: filter A, then adding B gives (A op B), then C gives ((A
			// op B) op C).
			if (_where == null)
			{
				_where = expression;
			}
			else
			{
				_where = new ProcedureExpressionStatement(this, operation, _where, expression);
			}
		}

		/// <summary>
		/// Gets or sets the where statement.
		/// </summary>
		/// <value>The where statement.</value>
		[Category("Persistence")]
		[ModelLevel(ModelLevel.Two)]
		[DisplayName("Where")]
		public ProcedureExpressionStatement Where
		{
			get
			{
				return _where;
			}
			set
			{
				// Accepts null to clear the filter; a non-null value is reparented to this
				// statement.
				_where = value;

				if (_where != null)
				{
					_where.Parent = this;
				}
			}
		}

		/// <summary>
		/// Adds constraints to joins, creating missing joins.
		/// </summary>
		/// <param name="constraints">The constraints.</param>
		public void AddConstraints(IEnumerable<Constraint> constraints, ProcedureJoinStatement startJoin, AddConstraintOptions options)
		{
			if (constraints == null)
			{
				throw new ArgumentNullException(Handler.GetValue<string>(1005, Assembly.GetExecutingAssembly()));
			}

			// Every constraint is placed from the same start join and results are discarded, so
			// failures surface only as exceptions unless NoThrow is set.
			foreach (Constraint constraint in constraints)
			{
				AddConstraint(constraint, startJoin, options);
			}
		}

		public void AddConstraints(IEnumerable<Constraint> constraints)
		{
			// These defaults search the whole tree, allow attaching reversed, and reuse joins tied
			// to a property.
			AddConstraints(constraints, null, AddConstraintOptions.Deep | AddConstraintOptions.AllowReverse | AddConstraintOptions.Reuse);
		}

		public ProcedureJoinStatement AddConstraint(Constraint constraint, ProcedureJoinStatement startJoin, AddConstraintOptions options)
		{
			if (constraint == null)
			{
				throw new ArgumentNullException("constraint");
			}

			return AddConstraint(0, constraint, startJoin, options);
		}

		/// <summary>
		/// For each selected view, adds only those view constraints whose foreign-key flags contain
		/// every bit of a stored mask.
		/// </summary>
		private void AddViewConstraints(ProcedureJoinStatement startJoin, AddConstraintOptions options)
		{
			foreach (Table table in Tables)
			{
				View viewTable = table as View;

				if (viewTable != null)
				{
					foreach (Constraint constraint in viewTable.Constraints)
					{
						if (((int)constraint.ForeignKeyFlags & Handler.GetValue<int>(1938, Assembly.GetExecutingAssembly())) == Handler.GetValue<int>(1938, Assembly.GetExecutingAssembly()))
						{
							AddConstraint(constraint, startJoin, options);
						}
					}
				}
			}
		}

		/// <summary>
		/// Utility method that combine same constraints in joins.
		/// </summary>
		public void Finish()
		{
			Finish(0);
		}

		/// <summary>
		/// Order matters: duplicate joins are merged before table references are numbered,
		/// ascendant joins are added after that, and the reachability check runs last so it sees
		/// those added joins.
		/// </summary>
		internal void Finish(int indent)
		{
			RemoveInvalidJoins(_joins);
			ComputeTableRefIndex();
			AddNecessaryJoins(indent);
			AddJoinsForNeededTables();
		}

		private void AddNecessaryJoins(int indent)
		{
			string sp = new string((char)Handler.GetValue<int>(775, Assembly.GetExecutingAssembly()), indent);
			DistinctDictionary<Table> neededTables = GetNeededTables();
			// Handles only needed tables that are neither selected nor joined and whose entity is
			// project-derived. The first ascendant whose table is selected gets a top-level join;
			// otherwise the first ascendant whose table is already joined gets a nested join under
			// that join.
			foreach (Table table in neededTables)
			{
				// table is not selected in this query, so we are looking for a join
				// if not joined, we should also search for ascendant other entities

				if (this.Tables[table.Key] == null && GetTableJoin(table, this.Joins) == null
					&& table.Entity != null && table.Entity.IsProjectDerived)
				{
					foreach (Entity ascendantEntity in table.Entity.Ascendants)
					{
						if (ascendantEntity.Table != null)
						{
							// add ascendant

							Constraint parentConstraint = table.GetAscendantConstraint(ascendantEntity.Table);
							// Uses the reversed ascendant constraint with the constraint's own
							// join type; it is built for each ascendant tried but added only once
							// a place is found.
							ProcedureJoinStatement join = new ProcedureJoinStatement(this, parentConstraint.GetSymmetricConstraint(), parentConstraint.JoinType);
							
							// search join table in this first join list
							if (this.Tables[ascendantEntity.Table.Key] != null)
							{
								Joins.Add(join);
								// break stops after the first ascendant that is attached.
								break;
							}

							// search join table in first-level joins
							ProcedureJoinStatement j = GetTableJoin(ascendantEntity.Table, this.Joins);
							if (j != null)
							{
								j.Joins.Add(join);
								break;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Try adds a constraint to this procedure's statement.
		/// </summary>
		/// <param name="constraint">The constraint to add.</param>
		/// <param name="startJoin">Add constraint from here.</param>
		/// <param name="options">The options used to add the constraint.</param>
		/// <returns></returns>
		public ProcedureJoinStatement TryAddConstraint(Constraint constraint, ProcedureJoinStatement startJoin, AddConstraintOptions options)
		{
			// Same as AddConstraint except that failure returns null instead of throwing.
			options |= AddConstraintOptions.NoThrow;
			return AddConstraint(0, constraint, startJoin, options);
		}

		internal ProcedureJoinStatement AddConstraint(int indent, Constraint constraint, ProcedureJoinStatement startJoin, AddConstraintOptions options)
		{
			string sp = new string((char)Handler.GetValue<int>(775, Assembly.GetExecutingAssembly()), indent);

			// A null start join searches all top-level joins; otherwise only the start join and,
			// with Deep, what lies below it.
			System.Collections.IEnumerable join = startJoin == null ? _joins : new ProcedureJoinStatement[] {startJoin};
			bool throws = (options & AddConstraintOptions.NoThrow) != AddConstraintOptions.NoThrow;
			// Without Reuse, _AddConstraint would skip the start join itself because it carries a
			// property.
			if(startJoin != null && startJoin.Property != null)
			{
				options |= AddConstraintOptions.Reuse;
			}
			// The candidate is created up front; _AddConstraint attaches it, returns an existing
			// equal join, or returns a symmetric join instead.
			ProcedureJoinStatement joinStatement = new ProcedureJoinStatement(this, constraint, constraint.JoinType);
			ProcedureJoinStatement temp = _AddConstraint(indent + 1, this, joinStatement, join, options);
			if (temp != null)
			{
				return temp;
			}

			if(!throws)
				return null;

			// search for constraint table
			foreach (Table table in this._tables)
			{
				// Fallback: a selected table named like the constraint's table starts a new
				// top-level join. One named like the referenced table reuses any join already
				// carrying the reversed constraint, or adds one. Names are compared
				// case-sensitively in table order, so the first table matching either side
				// decides.
				if (table.Name == constraint.Table.Name)
				{
					ProcedureJoinStatement j = new ProcedureJoinStatement(this, constraint, constraint.JoinType);
					this._joins.Add(j);
					return j;
				}

				if (table.Name == constraint.ReferencedTable.Name)
				{
					Constraint symmetricConstraint = constraint.GetSymmetricConstraint();
					ProcedureJoinStatement existingJoin = null;

					foreach (ProcedureJoinStatement j in this._joins)
					{
						existingJoin = j.FindJoinWithConstraint(symmetricConstraint);
						if (existingJoin != null)
						{
							break;
						}
					}

					if (existingJoin == null)
					{
						existingJoin = new ProcedureJoinStatement(this, symmetricConstraint, symmetricConstraint.JoinType);
						this._joins.Add(existingJoin);
					}

					return existingJoin;
				}
			}

			// The message differs when the statement belongs to a view.
			if(throws)
			{
				// throw exception if we should
				
				if(View != null)
				{
					throw new CodeFluentException(MessageFormatter.Format(Handler.GetValue<string>(2912, Assembly.GetExecutingAssembly()), constraint.DisplayName, this.Name, this.DisplayName));
				}
				else
				{
					throw new CodeFluentException(MessageFormatter.Format(Handler.GetValue<string>(1902, Assembly.GetExecutingAssembly()), constraint.DisplayName, this.Name, this.DisplayName));
				}
			}

			return null;
		}

		private void ComputeTableRefIndex()
		{
			// Selected tables start at 0, keyed by full name, ignoring case; two selected tables
			// with the same full name make Add throw ArgumentException.
			Dictionary<string, int> counts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
			foreach (Table table in Tables)
			{
				counts.Add(table.FullName, 0);
			}
			_ComputeTableRefIndex(counts, _joins);
		}
		/// <summary>
		/// Delegates to GetDisplayName at indent level 0.
		/// </summary>
		public override string DisplayName
		{
			get
			{
				return GetDisplayName(0);
			}
		}
		/// <summary>
		/// Numbers joins depth-first per referenced table name, and each further join to a name
		/// already counted gets the next number. Example: with Orders selected, two joins to Orders
		/// and then one to Customer get indexes 1, 2 and 0. A join lacking a referenced table or a
		/// table reference is skipped along with its nested joins.
		/// </summary>
		private static void _ComputeTableRefIndex(Dictionary<string,int> count, System.Collections.IEnumerable nodes)
		{
			if (nodes == null)
			{
				return;
			}

			foreach (ProcedureJoinStatement node in nodes)
			{
				if (node.ReferencedTable != null && node.TableRef != null)
				{
					// nb is 0 when the name is not yet counted, because TryGetValue sets it to the
					// default.
					int nb;
					if (count.TryGetValue(node.ReferencedTable.FullName, out nb))
					{
						nb++;
						count[node.ReferencedTable.FullName] = nb;
					}
					else
					{
						count.Add(node.ReferencedTable.FullName, 0);
					}
					node.TableRef.Index = nb;

					_ComputeTableRefIndex(count, node.Joins);
				}
			}
		}

		/// <summary>
		/// Returns true for an empty collection; otherwise false when the given constraint or any
		/// constraint in the collection carries the Ascendant flag.
		/// </summary>
		private static bool _IsFirstLevelAscendant(ConstraintCollection constraints, Constraint constraint)
		{
			if(constraints.Count == 0)
			{
				return true;
			}
			if ((constraint.ForeignKeyFlags & ForeignKeyFlags.Ascendant) == ForeignKeyFlags.Ascendant)
			{
				return false;
			}
			foreach (Constraint ascendantConstraint in constraints)
			{
				if ((ascendantConstraint.ForeignKeyFlags & ForeignKeyFlags.Ascendant) == ForeignKeyFlags.Ascendant)
				{
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Throws CSTargetUnreachable for the first needed table that is neither selected nor found
		/// anywhere in the join tree.
		/// </summary>
		private void AddJoinsForNeededTables()
		{
			DistinctDictionary<Table> tables = this.GetNeededTables();
			foreach (Table table in tables)
			{
				if (this.Tables[table.Key] == null && GetTableJoin(table, this.Joins) == null)
				{
					if(View != null)
					{
						throw new CSTargetUnreachable(this, MessageFormatter.Format(Handler.GetValue<string>(1812, Assembly.GetExecutingAssembly()), Name, table.Name, DisplayName));
					}
					else
					{
						throw new CSTargetUnreachable(this, MessageFormatter.Format(Handler.GetValue<string>(1134, Assembly.GetExecutingAssembly()), Name, table.Name, DisplayName));
					}
				}
			}
		}

		#region Remove Joins

		/// <summary>
		/// Merges duplicate joins in one collection and, recursively, below it, redirecting column
		/// table references from each removed join to the join kept in its place.
		/// </summary>
		private void RemoveInvalidJoins(ProcedureStatementCollection joins)
		{
			if (joins == null || joins.Count == 0)
			{
				return;
			}

			// Removals of sibling leaves are deferred to phase 2 so the collection is not changed
			// while it is being enumerated.
			List<RemovedJoin> removedJoins = new List<RemovedJoin>();
			// Holds the previous join in this collection, against which each leaf join is
			// compared.
			ProcedureJoinStatement ancestorJoin = null;

			// phase 1: remove true joins

			foreach (ProcedureJoinStatement join in joins)
			{
				// A leaf join equal to the join just before it is marked for removal, with that
				// earlier join as its replacement.
				if (join.Joins.Count == 0)
				{
					// recursion exit

					if (join.JoinsEquals(ancestorJoin))
					{
						RemovedJoin toReplace = new RemovedJoin();
						toReplace.Remove = join;
						toReplace.Equivalent = ancestorJoin;
						removedJoins.Add(toReplace);
					}

					ancestorJoin = join;
					continue;
				}

				// try remove all embedded joins concerning this table

				ancestorJoin = join;

				// Only the first child's own joins are cleaned here; the other children are
				// cleaned in the loop below.
				ProcedureJoinStatement childJoin = (ProcedureJoinStatement)join.Joins[0];
				RemoveInvalidJoins(childJoin.Joins);

				// When the first child is a leaf equal to its parent, references to every child
				// are redirected to the parent and all children are dropped.
				if (childJoin.Joins.Count == 0 && childJoin.JoinsEquals(join))
				{
					// same constraint

					// keep child joins and set them to parent
					foreach (ProcedureJoinStatement grandChild in join.Joins)
					{
						RemovedJoin.UpdateJoin(this, grandChild, join);
					}

					// remove all grand children
					join.Joins.Clear();
				}

				List<ProcedureJoinStatement> existingChildren = new List<ProcedureJoinStatement>();

				// Children are copied first so merged duplicates can be removed from join.Joins
				// inside the next loop.
				List<ProcedureJoinStatement> children = new List<ProcedureJoinStatement>();
				foreach (ProcedureJoinStatement child in join.Joins)
				{
					RemoveInvalidJoins(child.Joins);
					children.Add(child);
				}

				foreach (ProcedureJoinStatement join1 in children)
				{
					// check for all other siblings

					int index = existingChildren.FindIndex(delegate(ProcedureJoinStatement cjoin) { return cjoin.JoinsEquals(join1); });
					if (index >= 0)
					{
						// update joins: merge

						RemovedJoin.UpdateJoin(this, join1, existingChildren[index]);
						join.Joins.Remove(join1);
					}
					else
					{
						// add to future sibling checks

						existingChildren.Add(join1);
					}
				}
			}

			// phase 2: remove fake joins

			foreach (RemovedJoin remove in removedJoins)
			{
				// Each marked join's references are moved to its replacement, then the join is
				// taken out of the collection.
				remove.Update(this);
				joins.Remove(remove.Remove);
			}
		}

		#endregion

		#region GetTableJoin

		/// <summary>
		/// Depth-first search matching either end of each join by name; a join is returned before
		/// its nested joins are checked.
		/// </summary>
		protected static ProcedureJoinStatement GetTableJoin(Table table, ProcedureStatementCollection joins)
		{
			foreach (ProcedureJoinStatement join in joins)
			{
				if (join.Table.Name == table.Name)
				{
					return join;
				}

				if (join.ReferencedTable.Name == table.Name)
				{
					return join;
				}

				ProcedureJoinStatement childJoin = GetTableJoin(table, join.Joins);
				if (childJoin != null)
				{
					return childJoin;
				}
			}

			return null;
		}

		#endregion

		#region AddViewConstraints

		/// <summary>
		/// Adds each constraint of a selected view whose referenced table is equivalent to either
		/// end of the given constraint, placing it from the given join.
		/// </summary>
		internal void AddViewConstraints(Constraint constraint, ProcedureJoinStatement join, AddConstraintOptions options)
		{
			foreach (Table table in Tables)
			{
				View viewTable = table as View;

				if (viewTable != null)
				{
					foreach (Constraint c in viewTable.Constraints)
					{
						if (c.ReferencedTable.IsEquivalent(constraint.Table) || c.ReferencedTable.IsEquivalent(constraint.ReferencedTable))
						{
							AddConstraint(0, c, join, options);
						}
					}
				}
			}
		}

		#endregion

		#region _AddConstraint

		/// <summary>
		/// Three passes over the same joins. The first looks for an equal join or one the candidate
		/// can hang from; the second, with AllowReverse, looks for a join sharing the candidate's
		/// table or referenced table. The third, with Deep, repeats the search inside each join's
		/// nested joins. Returns null when no pass places the candidate.
		/// </summary>
		private static ProcedureJoinStatement _AddConstraint(int indent, ProcedureStatement parent, ProcedureJoinStatement joinStatement, System.Collections.IEnumerable joins, AddConstraintOptions options)
		{
			string sp = new string((char)Handler.GetValue<int>(775, Assembly.GetExecutingAssembly()), indent);
			bool reuse = (options & AddConstraintOptions.Reuse) == AddConstraintOptions.Reuse;

			foreach (ProcedureJoinStatement join in joins)
			{
				// Joins tied to a property are only shared when Reuse is set.
				if (join.Property != null && !reuse)
				{
					continue;
				}

				// An equal join is reused when it has no property or the same property, or when
				// the candidate's single constraint comes from a relation whose property or
				// related property is the join's property.
				if (join.JoinsEquals(joinStatement, false))
				{
					if (join.Property == null)
					{
						return join;
					}
					
					else if (joinStatement.Property == join.Property)
					{
						return join;
					}

					else if (joinStatement.Property == null && joinStatement.Constraints.Count == 1 && joinStatement.Constraints[0].Relation != null)
					{
						if (joinStatement.Constraints[0].Relation.Property == join.Property || joinStatement.Constraints[0].Relation.RelatedProperty == join.Property)
						{
							return join;
						}
					}
				}

				// The candidate starts where this join ends, so it becomes a nested join and is
				// returned itself.
				if (join.ReferencedTable.IsEquivalent(joinStatement.Table))
				{
					// found with reversed tables => referenced table is a direct child table

					join.Joins.Add(joinStatement);
					
					return joinStatement;
				}

				// The candidate ends where this join starts, so a symmetric join is created
				// against this join's nested joins and returned instead of the candidate.
				if (join.Table.IsEquivalent(joinStatement.ReferencedTable))
				{
					// found with reversed tables => referenced table is a direct child table

					ProcedureJoinStatement j = joinStatement.CreateSymmetricJoin(parent, join.Joins);
					return j;
				}
			}

			if ((options & AddConstraintOptions.AllowReverse) == AddConstraintOptions.AllowReverse)
			{
				foreach (ProcedureJoinStatement join in joins)
				{
					// found in new last level, create one

					if (join.Property != null && !reuse)
					{
						continue;
					}

					// Both joins leave from the same table, so the candidate is nested under this
					// one.
					if (join.Table.IsEquivalent(joinStatement.Table))
					{
						join.Joins.Add(joinStatement);

						return joinStatement;
					}

					if (join.ReferencedTable.IsEquivalent(joinStatement.ReferencedTable))
					{
						ProcedureJoinStatement j = joinStatement.CreateSymmetricJoin(parent, join.Joins);
						return j;
					}
				}
			}

			// Recursion passes the same options, so Reuse and AllowReverse apply at every level.
			if ((options & AddConstraintOptions.Deep) == AddConstraintOptions.Deep)
			{
				foreach (ProcedureJoinStatement join in joins)
				{
					ProcedureJoinStatement statement = _AddConstraint(indent + 1, parent, joinStatement, join.Joins, options);
					if (statement != null)
					{
						return statement;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Depth-first search for a join with exactly one constraint equivalent to the given one.
		/// </summary>
		private static ProcedureJoinStatement _FindJoin(int indent, Constraint constraint, System.Collections.IEnumerable joins)
		{
			string sp = new string((char)Handler.GetValue<int>(775, Assembly.GetExecutingAssembly()), indent);
			foreach (ProcedureJoinStatement join in joins)
			{
				if (join.Constraints.Count == 1 && constraint.IsEquivalent(join.Constraints[0]))
				{
					return join;
				}
				ProcedureJoinStatement result = _FindJoin(indent + 1, constraint, join.Joins);
				if (result != null)
				{
					return result;
				}
			}

			return null;
		}

		#endregion

		#region ToStringInternal

		/// <summary>
		/// Appends one line per top-level join: a line break, one fixed character, indent copies of
		/// that character, then the join's display name at the next indent level.
		/// </summary>
		protected void AddJoins(int indent, Table table, StringBuilder sb)
		{
			string sp = new string((char)Handler.GetValue<int>(775, Assembly.GetExecutingAssembly()), indent);
			foreach (ProcedureJoinStatement join in this.Joins)
			{
				sb.Append(Environment.NewLine);
				sb.Append((char)Handler.GetValue<int>(775, Assembly.GetExecutingAssembly()));
				sb.Append(sp);
				sb.Append(join.GetDisplayName(indent + 1));
			}
		}

		#endregion

		/// <summary>
		/// Pairs a join marked for removal with the equivalent join kept in its place.
		/// </summary>
		[DebuggerDisplay("Remove={Remove}/{Remove.TableRef} -> Equivalent={Equivalent}/{Equivalent.TableRef}")]
		private class RemovedJoin
		{
			public ProcedureJoinStatement Remove;
			public ProcedureJoinStatement Equivalent;
			
			public void Update(ProcedureWithJoinsStatement statement)
			{
				UpdateJoin(statement, Remove, Equivalent);
			}

			/// <summary>
			/// Only select statements with set clauses are updated. For every expression node in
			/// each set statement, when FindJoinWithJoin on the kept join returns a join for the
			/// owner of the column's table reference, that reference is replaced with the found
			/// join's table reference. The same is done for the expression behind a view column.
			/// </summary>
			public static void UpdateJoin(ProcedureWithJoinsStatement statement, ProcedureJoinStatement removed, ProcedureJoinStatement equivalent)
			{
				ProcedureSelectStatement procedureSelect = statement as ProcedureSelectStatement;

				if(procedureSelect != null && procedureSelect.Set != null)
				{
					foreach (ProcedureSetStatement set in procedureSelect.Set)
					{
						set.Visit<ProcedureStatement>(delegate(ProcedureStatement node)
						{
							ProcedureExpressionStatement expression = node as ProcedureExpressionStatement;
							if (expression != null && expression.RefColumn != null)
							{
								if (expression.RefColumn.TableRef != null)
								{
									ProcedureJoinStatement j = equivalent.FindJoinWithJoin(expression.RefColumn.TableRef.OwnerStatement);
									if (j != null)
									{
										expression.RefColumn.TableRef = j.TableRef;
									}
								}

								ViewColumn viewColumn = expression.RefColumn.Column as ViewColumn;
								if (viewColumn != null && viewColumn.Expression != null && viewColumn.Expression.RefColumn != null && viewColumn.Expression.RefColumn.TableRef != null)
								{
									ProcedureJoinStatement j = equivalent.FindJoinWithJoin(viewColumn.Expression.RefColumn.TableRef.OwnerStatement);
									if (j != null)
									{
										viewColumn.Expression.RefColumn.TableRef = j.TableRef;
									}
								}
							}
						});
					}
				}
			}
		}
	}
}
