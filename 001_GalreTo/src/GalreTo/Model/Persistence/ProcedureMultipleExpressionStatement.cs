/*
 * Represents an expression node whose value is an ordered list of child statements, tagged with
 * the Multiple operation type. The node owns its list, which each constructor creates with the
 * node as its parent. Copying clones the list under the target node, and visiting and display both
 * go through this node first and then its children.
 */
using GalreTo.Model.Common.Design;
using System;
using System.ComponentModel;

namespace GalreTo.Model.Persistence
{
	public class ProcedureMultipleExpressionStatement : ProcedureExpressionStatement
	{
		private ProcedureStatementCollection _expressions;

		/// <summary>
		/// Used by CreateNew(View) to produce an empty target for CopyTo.
		/// </summary>
		private ProcedureMultipleExpressionStatement(View view)
			: base(view, ProcedureOperationType.Multiple)
		{
			this.Expressions = new ProcedureStatementCollection(this);
		}
		#region ctors
		/// <summary>
		/// Initializes a new instance of the <see cref="ProcedureMultipleExpressionStatement"/> class.
		/// </summary>
		/// <param name="parent">The parent.</param>
		public ProcedureMultipleExpressionStatement(ProcedureStatement parent)
			: base(parent, ProcedureOperationType.Multiple)
		{
			this.Expressions = new ProcedureStatementCollection(this);
		}
		#endregion
		#region properties

		[ModelLevel(ModelLevel.Long)]
		[Category("Persistence")]
		[DisplayName("Expressions")]
		public ProcedureStatementCollection Expressions
		{
			get
			{
				return _expressions;
			}
			private set
			{
				_expressions = value;
			}
		}

		#endregion

		public override ProcedureStatement CreateNew(ProcedureStatement parent)
		{
			if (parent == null)
			{
				throw new ArgumentNullException("parent");
			}

			return new ProcedureMultipleExpressionStatement(parent);
		}

		public override ProcedureStatement CreateNew(View view)
		{
			if (view == null)
			{
				throw new ArgumentNullException("view");
			}

			return new ProcedureMultipleExpressionStatement(view);
		}

		public override void CopyTo(ProcedureStatement parent, bool deep)
		{
			if (parent == null)
			{
				throw new ArgumentNullException("parent");
			}
			base.CopyTo(parent, deep);
			// The cast throws InvalidCastException unless the target is also a multiple
			// expression; the target's list is replaced by a clone whose parent is the target.
			ProcedureMultipleExpressionStatement multipleParent = (ProcedureMultipleExpressionStatement)parent;
			multipleParent.Expressions = Expressions.Clone(parent, deep);
		}

		public override void Visit<T>(Action<T> action)
		{
			base.Visit<T>(action);
			Expressions.Visit<T>(action);
		}

		/// <summary>
		/// Returns false as soon as this node's own visit returns false, without visiting the
		/// children.
		/// </summary>
		public override bool Visit<T>(Predicate<T> action)
		{
			if (!base.Visit<T>(action))
			{
				return false;
			}
			return Expressions.Visit<T>(action);
		}

		/// <summary>
		/// Prints the count, then each child's text, with the children at indent + 1; two children
		/// give "Expressions 2 &lt;first&gt; &lt;second&gt;".
		/// </summary>
		public override string GetDisplayName(int indent)
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			builder.Append("Expressions " + this.Expressions.Count);
			foreach (ProcedureStatement statement in this.Expressions)
			{
				builder.Append(" ");
				builder.Append(statement.GetDisplayName(indent + 1));
			}
			return builder.ToString();
		}
	}
}
