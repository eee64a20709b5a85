/*
 * Models one join node of a generated procedure as a tree: each join holds one or more foreign-key
 * constraints and an optional collection of child joins. The first constraint fixes the source
 * table and the referenced table, and the referenced table gets a lazily created table reference.
 * Condition, display name, equality, search and mirroring all walk this tree recursively, parent
 * to children. When building a join condition, each node pairs its own table reference with its
 * parent join's table reference. Copies come from CreateNew followed by CopyTo, which fills the
 * empty instance.
 */
using GalreTo.Model.Common;
using GalreTo.Runtime.Utilities;
using SytaRa.License;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using GalreTo.Model.Common.Design;

namespace GalreTo.Model.Persistence
{
	/// <summary>
	/// Describes a join in a <see cref="ProcedureStatement"/>.
	/// </summary>
	public class ProcedureJoinStatement : ProcedureStatement
	{
		private ProcedureJoinType _joinType;
		/// <summary>
		/// Constraints after validation by EnsureConstraints: all foreign keys, with pairwise
		/// distinct referenced table names; element 0 supplies Table and ReferencedTable.
		/// </summary>
		private ConstraintCollection _constraints;
		/// <summary>
		/// Child joins, created on first access to Joins; code that only reads checks for null so
		/// that no empty collection is allocated.
		/// </summary>
		private ProcedureStatementCollection _joins;
		/// <summary>
		/// Cached by the TableRef getter on first read and never rebuilt, even if the constraints
		/// change afterwards.
		/// </summary>
		private TableRef _tableRef;
		private Property _correlateProperty;

		/// <summary>
		/// Left without constraints; used only by CreateNew, so the result is an empty shell until
		/// CopyTo fills it.
		/// </summary>
		private ProcedureJoinStatement(View view)
			: base(view)
		{
		}

		private ProcedureJoinStatement(ProcedureStatement parent)
			: base(parent)
		{
		}

		/// <summary>
		/// Wraps the single constraint in a new collection, so it goes through the same validation
		/// as a multi-constraint join.
		/// </summary>
		public ProcedureJoinStatement(View view, Constraint constraint, ProcedureJoinType joinType)
			: base(view)
		{
			ConstraintCollection constraints = new ConstraintCollection(null);
			constraints.Add(constraint);
			EnsureConstraints(constraints, joinType);
		}

		public ProcedureJoinStatement(ProcedureStatement parent, Constraint constraint, ProcedureJoinType joinType)
			: base(parent)
		{
			ConstraintCollection constraints = new ConstraintCollection(null);
			constraints.Add(constraint);
			EnsureConstraints(constraints, joinType);
		}

		private ProcedureJoinStatement(ProcedureStatement parent, ConstraintCollection constraints, ProcedureJoinType joinType)
			: base(parent)
		{
			EnsureConstraints(constraints, joinType);
		}

		/// <summary>
		/// Returns an empty join of this type under parent, meant as the target of CopyTo.
		/// </summary>
		public override ProcedureStatement CreateNew(ProcedureStatement parent)
		{
			if (parent == null)
			{
				throw new ArgumentNullException("parent");
			}

			return new ProcedureJoinStatement(parent);
		}

		public override ProcedureStatement CreateNew(View view)
		{
			if (view == null)
			{
				throw new ArgumentNullException("view");
			}

			return new ProcedureJoinStatement(view);
		}

		/// <summary>
		/// Clears the correlate property on every join in the tree, depth first; each item in the
		/// collection is cast to ProcedureJoinStatement, so the collection must hold only joins.
		/// </summary>
		internal static void EnsureCorrelateProperty(ProcedureStatementCollection statements)
		{
			if (statements == null)
			{
				return;
			}

			foreach (ProcedureJoinStatement statement in statements)
			{
				statement._correlateProperty = null;
				EnsureCorrelateProperty(statement._joins);
			}
		}

		/// <summary>
		/// Gets or sets the property this join was made to reach (a relation property of the
		/// query); null for joins the builder adds by itself.
		/// </summary>
		public Property Property { get; set; }

		/// <summary>
		/// Field-backed accessor for the correlate property. JoinsEquals compares this value, and
		/// CopyTo carries it over to the copy.
		/// </summary>
		internal Property _CorrelateProperty
		{
			get
			{
				return this._correlateProperty;
			}
			set
			{
				this._correlateProperty = value;
			}
		}

		public override string DisplayName
		{
			get
			{
				return GetDisplayName(0);
			}
		}

		/// <summary>
		/// The parameter named parent is the copy target and must itself be a
		/// ProcedureJoinStatement, normally one made by CreateNew.
		/// </summary>
		public override void CopyTo(ProcedureStatement parent, bool deep)
		{
			if (parent == null)
			{
				throw new ArgumentNullException("parent");
			}

			ProcedureJoinStatement copy = parent as ProcedureJoinStatement;
			if (copy == null)
			{
				throw new ArgumentException(Strings.GetString("NotTypedParent", "ProcedureJoinStatement"), "parent");
			}

			base.CopyTo(parent, deep);

			// Only the reference is assigned, so source and copy share one constraint collection;
			// child joins, by contrast, are cloned with the copy as their new parent.
			copy._constraints = this._constraints;
			copy._joinType = this._joinType;
			copy._CorrelateProperty = this._correlateProperty;

			if (this._joins != null)
			{
				copy._joins = this._joins.Clone(parent, deep);
			}

			copy._tableRef = this._tableRef;
		}

		public override void Visit<T>(Action<T> action)
		{
			base.Visit<T>(action);
			if (_joins != null)
			{
				_joins.Visit<T>(action);
			}
		}

		/// <summary>
		/// Short-circuits: this node's own visit runs first, and if it or any child visit returns
		/// false, traversal stops and false is returned.
		/// </summary>
		public override bool Visit<T>(Predicate<T> action)
		{
			if (!base.Visit<T>(action))
			{
				return false;
			}
			if (_joins != null)
			{
				if (!_joins.Visit<T>(action))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Rejects a null or empty collection, and any non-foreign-key constraint, with its index i
		/// in the message. It also rejects a second constraint to an already seen referenced table,
		/// compared case-insensitively. For example, constraints to Order and order fail on i = 1.
		/// The join type is set only after every constraint passes.
		/// </summary>
		private void EnsureConstraints(ConstraintCollection constraints, ProcedureJoinType joinType)
		{
			if (constraints == null)
			{
				throw new ArgumentNullException(ExceptionResources.ArgumentNull_Generic);
			}
			
			if (constraints.Count == 0)
			{
				throw new ArgumentNullException(ExceptionResources.ArgumentNull_Generic);
			}

			_constraints = new ConstraintCollection(null);

			DistinctDictionary<string> referenceTables = new DistinctDictionary<string>(StringComparer.CurrentCultureIgnoreCase);
			int i = 0;
			foreach (Constraint constraint in constraints)
			{
				if (constraint.ConstraintType != ConstraintType.ForeignKey)
				{
					throw new ArgumentException(Strings.GetString("NonWrapped_StringFormatArgumentOutOfRange", i), ExceptionResources.ArgumentNull_Generic);
				}
				if (referenceTables.Contains(constraint.ReferencedTable.Name))
				{
					throw new ArgumentException(Strings.GetString("NonWrapped_TwoConstraintsWithSameFullName", constraint.ReferencedTable.Name, i), ExceptionResources.ArgumentNull_Generic);
				}
				referenceTables.Add(constraint.ReferencedTable.Name);

				_constraints.Add(constraint);
				i++;
			}
			_joinType = joinType;
		}

		/// <summary>
		/// Looks only at the direct entries of joins, not at nested children; items that are not
		/// joins are skipped. A join matches when its constraint collection holds an entry under
		/// constraint.Key.
		/// </summary>
		public static bool HasConstraint(ProcedureStatementCollection joins, Constraint constraint)
		{
			if (constraint == null)
			{
				throw new ArgumentNullException(ExceptionResources.ArgumentNull_Generic);
			}

			if (joins == null)
			{
				return false;
			}

			foreach (ProcedureStatement statement in joins)
			{
				ProcedureJoinStatement join = statement as ProcedureJoinStatement;

				if (join != null && join.Constraints[constraint.Key] != null)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Adds to parentJoin a join toward the root table of the constraint's referenced table. It
		/// returns null when parentJoin is null or when no such join is needed.
		/// </summary>
		internal static ProcedureJoinStatement CreateReferenceJoin(Constraint constraint, ProcedureJoinStatement parentJoin)
		{
			if (parentJoin == null)
			{
				return null;
			}

			ProcedureJoinStatement joinReferenced = GetReferencedParentJoin(parentJoin, constraint);
			if (joinReferenced == null)
			{
				return null;
			}

			parentJoin.Joins.Add(joinReferenced);

			return joinReferenced;
		}

		private static ProcedureJoinStatement GetReferencedParentJoin(ProcedureStatement parent, Constraint constraint)
		{
			// A join is needed only when the referenced table has a root table that is not
			// equivalent to it. The new join uses the foreign key from the constraint's source
			// table to that root for the same relation, together with that key's join type.
			if (constraint.ReferencedTable.RootTable != null && !constraint.ReferencedTable.RootTable.IsEquivalent(constraint.ReferencedTable))
			{
				// + referenced table and its parents
				Constraint constraintParentReference = constraint.Table.GetForeignKey(constraint.ReferencedTable.RootTable, constraint.Relation);
				return new ProcedureJoinStatement(parent, constraintParentReference, constraintParentReference.JoinType);
			}

			return null;
		}

		/// <summary>
		/// Depth-first search by reference identity on ReferencedTable; returns the first match in
		/// pre-order, starting with this node.
		/// </summary>
		internal ProcedureJoinStatement FindJoinWithTable(Table table)
		{
			if (ReferencedTable == table)
			{
				return this;
			}

			if (_joins == null)
			{
				return null;
			}

			foreach (ProcedureJoinStatement join in _joins)
			{
				ProcedureJoinStatement joinReferenced = join.FindJoinWithTable(table);
				if (joinReferenced != null)
				{
					return joinReferenced;
				}
			}

			return null;
		}

		internal ProcedureJoinStatement FindJoinWithConstraint(Constraint constraint)
		{
			return FindJoinWithConstraint(new Constraint[] { constraint });
		}

		/// <summary>
		/// Each level removes at most one matched constraint, because the scan breaks after the
		/// first hit. Every occurrence of that constraint is then dropped from the list, and the
		/// remainder is passed down to the children. For example, with [A, B], where this join
		/// holds A and a child holds B: A is removed, [B] goes to the child, and the child is
		/// returned.
		/// </summary>
		internal ProcedureJoinStatement FindJoinWithConstraint(IEnumerable<Constraint> constraints)
		{
			// 1) remove direct match
			List<Constraint> removedConstraints = new List<Constraint>();
			List<Constraint> constraintsList = new List<Constraint>(constraints);

			foreach (Constraint constraint in constraintsList)
			{
				if (this.Constraints[constraint.Key] != null)
				{
					removedConstraints.Add(constraint);
					break;
				}
			}

			foreach (Constraint constraint in removedConstraints)
			{
				while (constraintsList.Remove(constraint))
				{
				}
			}

			// Once the list is empty, every requested constraint has been matched along the path
			// that ends at this join.
			if (constraintsList.Count == 0)
			{
				return this;
			}

			// 2) recursion now
			if (_joins == null)
			{
				return null;
			}

			foreach (ProcedureJoinStatement join in _joins)
			{
				ProcedureJoinStatement joinReferenced = join.FindJoinWithConstraint(constraintsList);
				if (joinReferenced != null)
				{
					return joinReferenced;
				}
			}

			return null;
		}

		/// <summary>
		/// Gets or sets the table reference.
		/// </summary>
		[Category("Persistence")]
		[ModelLevel(ModelLevel.Long)]
		[DisplayName("Table Reference")]
		public TableRef TableRef
		{
			// Built lazily from ReferencedTable and cached; stays null while the join has no
			// constraints.
			get
			{
				if (_tableRef == null && ReferencedTable != null)
				{
					_tableRef = new TableRef(this, ReferencedTable);
				}
				return _tableRef;
			}
		}

		/// <summary>
		/// Builds a mirror of this subtree. Each constraint is replaced by its symmetric
		/// constraint, with duplicates removed by FullName. Children are mirrored recursively under
		/// the new join, and the new join is appended to newparentJoins only after its own children
		/// are in place.
		/// </summary>
		internal ProcedureJoinStatement CreateSymmetricJoin(ProcedureStatement newParent, ProcedureStatementCollection newparentJoins)
		{
			// create a correlated constraint collection
			ConstraintCollection newConstraints = new ConstraintCollection(null);
			foreach (Constraint _constraint in _constraints)
			{
				Constraint newConstraint = _constraint.GetSymmetricConstraint();
				if (newConstraints[newConstraint.FullName] == null)
				{
					newConstraints.Add(newConstraint);
				}
			}

			// create the new join
			ProcedureJoinStatement newJoin = new ProcedureJoinStatement(newParent, newConstraints, _joinType);

			// replicate children joins
			if (_joins != null)
			{
				foreach (ProcedureJoinStatement join in _joins)
				{
					// Every mirrored child gets newJoin as its parent and is
					// stored in newJoin's join collection.
					join.CreateSymmetricJoin(newJoin, newJoin.Joins);
				}
			}

			// add the new join
			newparentJoins.Add(newJoin);

			return newJoin;
		}

		/// <summary>
		/// Adds this join's source and referenced tables to the stores, along with the stores of
		/// the child joins.
		/// </summary>
		protected override void PopulateStores()
		{
			base.PopulateStores();

			if (this.Table != null)
			{
				this.Stores.Merge(this.Table);
			}
			if (this.ReferencedTable != null)
			{
				this.Stores.Merge(this.ReferencedTable);
			}
			this.Stores.Merge(_joins);
		}

		#region Relative Properties

		/// <summary>
		/// Gets the join.
		/// </summary>
		[DisplayName("Parent Join")]
		[Category("Persistence")]
		[ModelLevel(ModelLevel.Long)]
		public ProcedureJoinStatement ParentJoin
		{
			get
			{
				return Parent as ProcedureJoinStatement;
			}
		}


		#endregion

		/// <summary>
		/// Gets the source table.
		/// </summary>
		[ModelLevel(ModelLevel.Long)]
		[DisplayName("Table")]
		[Category("Persistence")]
		public Table Table
		{
			get
			{
				if (_constraints == null || _constraints.Count == 0)
				{
					return null;
				}
				return _constraints[0].Table;
			}
		}

		/// <summary>
		/// Gets the referenced table.
		/// </summary>
		[ModelLevel(ModelLevel.Long)]
		[Category("Persistence")]
		[DisplayName("Referenced Table")]
		public Table ReferencedTable
		{
			get
			{
				if (_constraints == null || _constraints.Count == 0)
				{
					return null;
				}
				return _constraints[0].ReferencedTable;
			}
		}

		/// <summary>
		/// Gets the constraints of the join. Constraints can never be empty.
		/// </summary>
		[DisplayName("Constraints")]
		[ModelLevel(ModelLevel.Long)]
		[Category("Persistence")]
		public ConstraintCollection Constraints
		{
			// Every read checks that each constraint touches the join's source or referenced table
			// on at least one side, and throws an internal exception naming the join and the
			// offending constraint if one does not.
			get
			{
				foreach (Constraint _foreignkey in _constraints)
				{
					if (!_foreignkey.Table.IsEquivalent(this.Table) && !_foreignkey.Table.IsEquivalent(this.ReferencedTable) && !_foreignkey.ReferencedTable.IsEquivalent(this.Table) && !_foreignkey.ReferencedTable.IsEquivalent(this.ReferencedTable))
					{
						throw new CodeFluentInternalException(NodeMessages.InvalidJoin + this.DisplayName + NodeMessages.With + _foreignkey.DisplayName);
					}
				}
				return _constraints;
			}
		}

		/// <summary>
		/// Gets the type of join on the source table.
		/// </summary>
		[ModelLevel(ModelLevel.Long)]
		[DisplayName("Join Type")]
		[Category("Persistence")]
		public ProcedureJoinType JoinType
		{
			get
			{
				return this._joinType;
			}
			set
			{
				this._joinType = value;
			}
		}

		/// <summary>
		/// Gets the joins.
		/// </summary>
		/// <value>The joins.</value>
		[ModelLevel(ModelLevel.Long)]
		[DisplayName("Joins")]
		[Category("Persistence")]
		public ProcedureStatementCollection Joins
		{
			get
			{
				if (_joins == null)
				{
					_joins = new ProcedureStatementCollection(this);
				}
				return _joins;
			}
		}

		/// <summary>
		/// Null for a top-level join, because ParentJoin is null when Parent is not a join.
		/// </summary>
		private Table GetParentTable()
		{
			ProcedureJoinStatement join = this.ParentJoin;
			if (join != null)
			{
				return join.ReferencedTable;
			}
			return null;
		}

		private TableRef GetParentTableRef()
		{
			ProcedureJoinStatement join = this.ParentJoin;
			if (join != null)
			{
				return join.TableRef;
			}
			return null;
		}

		/// <summary>
		/// Gets the join condition.
		/// </summary>
		[Category("Persistence")]
		[ModelLevel(ModelLevel.Long)]
		[DisplayName("Condition")]
		public ProcedureExpressionStatement Condition
		{
			// Builds one column-equality expression per constraint and chains them left-deep with
			// And: three constraints give And(And(e1, e2), e3). For each constraint, this join's
			// TableRef goes on whichever side matches ReferencedTable, and the parent's TableRef
			// goes on the other side when that side's table is the parent's referenced table. With
			// no constraints the result is null.
			get
			{
				ProcedureExpressionStatement start = null;

				foreach (Constraint constraint in this._constraints)
				{
					TableRef trleft = null;
					TableRef troright = null;
					Table parentTable = GetParentTable();

					if (constraint.ReferencedTable.IsEquivalent(ReferencedTable))
					{
						// same as parent table in constraint
						troright = this.TableRef;
						if (constraint.Table.IsEquivalent(parentTable))
						{
							trleft = GetParentTableRef();
						}
					}
					else if (constraint.Table.IsEquivalent(ReferencedTable))
					{
						// same as parent table in constraint
						trleft = this.TableRef;
						if (constraint.ReferencedTable.IsEquivalent(parentTable))
						{
							troright = GetParentTableRef();
						}
					}

					ProcedureExpressionStatement expression = ProcedureExpressionStatement.CreateColumnEquals(this, constraint, trleft, troright);
					if (start == null)
					{
						start = expression;
					}
					else
					{
						start = new ProcedureExpressionStatement(this, ProcedureOperationType.And, start, expression);
					}
				}

				if (start != null)
				{
					// Each And wrapper is created with this as its parent, but the final root is
					// set again so that it always points at the join.
					start.Parent = this; // force parent
				}

				return start;
			}
		}

		/// <summary>
		/// Produces text of the form " &lt;JoinType&gt; Join &lt;table&gt; on &lt;condition&gt;",
		/// followed by each child's text. The table's full name is appended only when its TableRef
		/// index is above zero, and the child joins receive indent + 1.
		/// </summary>
		public override string GetDisplayName(int indent)
		{
			StringBuilder builder = new StringBuilder();
			builder.Append(" ");
			builder.Append(this._joinType.ToString());
			builder.Append(" Join ");
			if (this.ReferencedTable != null)
			{
				builder.Append(this.ReferencedTable.DisplayName);
				if (this.TableRef != null && this.TableRef.Index > 0)
				{
					builder.Append(' ');
					builder.Append(this.TableRef.TableFullName);
				}
			}
			else
			{
				builder.Append("EmptyReferenceTable");
			}
			builder.Append(" on ");
			// Condition
			ProcedureExpressionStatement condition = this.Condition;
			if (condition != null)
			{
				builder.Append(condition.GetDisplayName(indent + 1));
			}
			else
			{
				builder.Append("* NoCondition *");
			}
			// Children
			if (_joins != null)
			{
				foreach (ProcedureJoinStatement join in _joins)
				{
					builder.Append(join.GetDisplayName(indent + 1));
				}
			}
			return builder.ToString();
		}

		/// <summary>
		/// Matches by identity or by JoinsEquals with acceptSubSelects set to false, so children
		/// are ignored at each level. The search runs depth first, this node before its children.
		/// </summary>
		internal ProcedureJoinStatement FindJoinWithJoin(ProcedureJoinStatement target)
		{
			// 1) remove direct match
			if (Object.ReferenceEquals(target, null))
			{
				return null;
			}
			if (Object.ReferenceEquals(target, this))
			{
				return this;
			}

			if (JoinsEquals(target, false))
			{
				return this;
			}

			// 2) recursion now
			if (_joins == null)
			{
				return null;
			}

			foreach (ProcedureJoinStatement join in _joins)
			{
				ProcedureJoinStatement joinReferenced = join.FindJoinWithJoin(target);
				if (joinReferenced != null)
				{
					return joinReferenced;
				}
			}

			return null;
		}

		internal bool JoinsEquals(ProcedureJoinStatement join)
		{
			return JoinsEquals(join, true);
		}

		/// <summary>
		/// Compares join type, constraint count, correlate property, table reference full name, and
		/// whether each constraint here has an equivalent in the target. When acceptSubSelects is
		/// true, it also requires the same number of children and an equal target child for each
		/// child here, compared recursively with children included.
		/// </summary>
		internal bool JoinsEquals(ProcedureJoinStatement target, bool acceptSubSelects)
		{
			if (Object.ReferenceEquals(target, null))
			{
				return false;
			}
			if (Object.ReferenceEquals(target, this))
			{
				return true;
			}
			if (target.JoinType != this.JoinType)
			{
				return false;
			}
			if (this._constraints.Count != target._constraints.Count)
			{
				return false;
			}
			if (this._correlateProperty == null)
			{
				if (this._correlateProperty != null)
				{
					return false;
				}
			}
			else if (target._correlateProperty != null && this._correlateProperty != target._correlateProperty)
			{
				return false;
			}
			if (this.TableRef == null)
			{
				if (target.TableRef != null)
				{
					return false;
				}
			}
			else
			{
				if (target.TableRef == null)
				{
					return false;
				}
				if (this.TableRef.TableFullName != target.TableRef.TableFullName)
				{
					return false;
				}
			}
			foreach (Constraint constraint in this._constraints)
			{
				bool found = false;
				foreach (Constraint targetConstraint in target._constraints)
				{
					if (constraint.IsEquivalent(targetConstraint))
					{
						found = true;
						break;
					}
				}
				if (!found)
				{
					return false;
				}
			}
			if (!acceptSubSelects)
			{
				return true;
			}
			if (_joins == null)
			{
				if (target._joins == null)
				{
					return true;
				}
				return false;
			}

			if (target._joins == null)
			{
				return false;
			}

			if (this._joins.Count != target._joins.Count)
			{
				return false;
			}

			foreach (ProcedureJoinStatement join in _joins)
			{
				bool found = false;
				foreach (ProcedureJoinStatement target2 in target._joins)
				{
					if (join.JoinsEquals(target2))
					{
						found = true;
						break;
					}
				}
				if (!found)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Traces the specified writer.
		/// </summary>
		/// <param name="writer">The writer.</param>
		public override void Trace(System.CodeDom.Compiler.IndentedTextWriter writer)
		{
			// Writes this join, its constraints and then its children recursively, each nested
			// level indented by one more step.
			writer.WriteLine("ProcedureJoinOperation " + this.Table.Name + " Referenced " + this.ReferencedTable.Name + " NodeType " + this._joinType);
			writer.Indent++;
			writer.WriteLine("Constraints " + this._constraints.Count);
			foreach (Constraint fk in this._constraints)
			{
				writer.Indent++;
				writer.WriteLine(fk.DisplayName);
				writer.Indent--;
			}
			if (_joins != null)
			{
				writer.WriteLine("ChildrenNodes " + _joins.Count);
				foreach (ProcedureJoinStatement child in _joins)
				{
					writer.Indent++;
					child.Trace(writer);
					writer.Indent--;
				}
			}
			writer.Indent--;
		}
	}
}
