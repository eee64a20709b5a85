using System;
using System.ComponentModel;
using System.Reflection;
using System.Text;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;

namespace GalreTo.Model.Persistence
{
	/// <summary>
	/// A stored procedure SET statement.
	/// </summary>
	public class ProcedureSetStatement : ProcedureExpressionStatement
	{
		#region Members
		private ProcedureStatementCollection _case;
		private ProcedureExpressionStatement _as;

		#endregion

		#region Cons

		/// <summary>
		/// Used only by CreateNew(View) to get a blank instance that CopyTo then fills; As and Case
		/// stay unset until then.
		/// </summary>
		private ProcedureSetStatement(View view) : base(view) {}

		/// <summary>
		/// Used only by CreateNew(ProcedureStatement) as the blank target of Clone; the operation
		/// and expressions come from CopyTo.
		/// </summary>
		private ProcedureSetStatement(ProcedureStatement parent) : base(parent)	{}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcedureSetStatement"/> class.
		/// </summary>
		/// <param name="view">The view owning the procedure.</param>
		/// <param name="leftExpression">The left expression.</param>
		/// <param name="rightExpression">The right expression.</param>
		/// <param name="as">The variable assignment.</param>
		public ProcedureSetStatement(View view, ProcedureExpressionStatement leftExpression, ProcedureExpressionStatement rightExpression, ProcedureExpressionStatement @as) :
			base(view, ProcedureOperationType.Set, leftExpression, rightExpression)
		{
			// As gets this statement as its parent only when it is given, so a null As leaves the
			// statement a plain SET.
			As = @as;
			if (As != null)
				As.Parent = this;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcedureSetStatement"/> class.
		/// </summary>
		/// <param name="parent">The parent procedure statement.</param>
		/// <param name="leftExpression">The left expression.</param>
		/// <param name="rightExpression">The right expression.</param>
		/// <param name="as">The variable assignment.</param>
		public ProcedureSetStatement(ProcedureStatement parent, ProcedureExpressionStatement leftExpression, ProcedureExpressionStatement rightExpression, ProcedureExpressionStatement @as) :
			base(parent, ProcedureOperationType.Set, leftExpression, rightExpression)
		{
			As = @as;
			if (As != null)
				As.Parent = this;
		}
		
		/// <summary>
		/// Creates a case expression given an <paramref name="asName"/> and a given 
		/// <paramref name="when"/> and <paramref name="else"/>.
		/// </summary>
		/// <param name="parent">The parent procedure statement.</param>
		/// <param name="asName">The name the case expression is assigned to.</param>
		/// <param name="when">The <c>WHEN</c> condition.</param>
		/// <param name="else">The <c>ELSE</c> condition.</param>
		/// <param name="whens">Optional other <c>WHEN</c> conditions.</param>
		public ProcedureSetStatement(ProcedureStatement parent, string asName, ProcedureIfStatement when, ProcedureExpressionStatement @else, params ProcedureIfStatement[] whens) :
			base(parent, ProcedureOperationType.Case, new ProcedureExpressionStatement(parent, asName), null)
		{
			// asName is checked only after the base constructor has already built the left
			// expression from it, so a null name fails here and not earlier.
			if (asName == null)
				throw new ArgumentNullException(SytaRa.License.Handler.GetValue<string>(3343, Assembly.GetExecutingAssembly()));
			if (when == null)
				throw new ArgumentNullException(SytaRa.License.Handler.GetValue<string>(333, Assembly.GetExecutingAssembly()));

			// The order of Case is the order the text is built in: the first WHEN, then the extra
			// WHENs, and the ELSE last. The display and trace code treat every item that is not a
			// ProcedureIfStatement as the ELSE.
			Case.Add(when);

			// A params array is empty when no extra WHENs are passed, but a caller can still pass
			// null on purpose, so null is skipped.
			if (whens != null)
			{
				foreach (ProcedureIfStatement ifstatement in whens)
				{
					Case.Add(ifstatement);
				}
			}
			// When no ELSE is given, the CASE has only WHEN branches.
			if (@else != null)
			{
				Case.Add(@else);
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcedureSetStatement"/> class.
		/// </summary>
		/// <param name="parent">The parent procedure statement.</param>
		/// <param name="leftExpression">The left expression.</param>
		/// <param name="rightExpression">The right expression.</param>
		public ProcedureSetStatement(ProcedureStatement parent, ProcedureExpressionStatement leftExpression, ProcedureExpressionStatement rightExpression) :
			this(parent, leftExpression, rightExpression, null) {}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcedureSetStatement"/> class.
		/// </summary>
		/// <param name="parent">The parent procedure statement.</param>
		/// <param name="parameter">The parameter being set.</param>
		/// <param name="function">The function providing the value.</param>
		public ProcedureSetStatement(ProcedureStatement parent, Parameter parameter, ProcedureFunctionType function) :
			this(parent, new ProcedureExpressionStatement(parent, parameter), new ProcedureExpressionStatement(parent, function)) {}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcedureSetStatement"/> class.
		/// </summary>
		/// <param name="parent">The parent procedure statement.</param>
		/// <param name="parameter">The parameter being set.</param>
		/// <param name="column">The column providing the value.</param>
		public ProcedureSetStatement(ProcedureStatement parent, Parameter parameter, TableRefColumn column) :
			this(parent, new ProcedureExpressionStatement(parent, parameter), new ProcedureExpressionStatement(parent, column)) {}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcedureSetStatement"/> class.
		/// </summary>
		/// <param name="parent">The parent procedure statement.</param>
		/// <param name="parameter">The parameter being set.</param>
		/// <param name="column">The column providing the value.</param>
		/// <param name="as">The variable assignment.</param>
		public ProcedureSetStatement(ProcedureStatement parent, Parameter parameter, TableRefColumn column, string @as) :
			this(parent, new ProcedureExpressionStatement(parent, parameter), new ProcedureExpressionStatement(parent, column), new ProcedureExpressionStatement(parent, @as)) { }


		/// <summary>
		/// Initializes a new instance of the <see cref="ProcedureSetStatement"/> class.
		/// </summary>
		/// <param name="parent">The parent procedure statement.</param>
		/// <param name="column">The column being set.</param>
		/// <param name="parameter">The parameter providing the value.</param>
		public ProcedureSetStatement(ProcedureStatement parent, TableRefColumn column, Parameter parameter) :
			this(parent, new ProcedureExpressionStatement(parent, column), new ProcedureExpressionStatement(parent, parameter)) {}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcedureSetStatement"/> class.
		/// </summary>
		/// <param name="parent">The parent procedure statement.</param>
		/// <param name="column">The column being set.</param>
		/// <param name="function">The function providing the value.</param>
		public ProcedureSetStatement(ProcedureStatement parent, TableRefColumn column, ProcedureFunctionType function) :
			this(parent, new ProcedureExpressionStatement(parent, column), new ProcedureExpressionStatement(parent, function)) {}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcedureSetStatement"/> class.
		/// </summary>
		/// <param name="parent">The parent procedure statement.</param>
		/// <param name="column">The column being set.</param>
		/// <param name="number">The number providing the value.</param>
		public ProcedureSetStatement(ProcedureStatement parent, TableRefColumn column, int number) :
			this(parent, new ProcedureExpressionStatement(parent, column), new ProcedureExpressionStatement(parent, number)) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcedureSetStatement"/> class.
		/// </summary>
		/// <param name="parent">The parent procedure statement.</param>
		/// <param name="column">The column being set.</param>
		/// <param name="literal">The literal providing the value.</param>
		public ProcedureSetStatement(ProcedureStatement parent, TableRefColumn column, object literal) :
			this(parent, new ProcedureExpressionStatement(parent, column), new ProcedureExpressionStatement(parent, literal)) {}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcedureSetStatement"/> class.
		/// </summary>
		/// <param name="parent">The parent procedure statement.</param>
		/// <param name="column">The column being set.</param>
		public ProcedureSetStatement(ProcedureStatement parent, TableRefColumn column) :
			this(parent, new ProcedureExpressionStatement(parent, column), null) {}

		#endregion
		#region Methods

		/// <summary>
		/// Creates a new <see cref="ProcedureStatement"/> instance.
		/// </summary>
		public override ProcedureStatement CreateNew(ProcedureStatement parent)
		{
			if (parent == null)
				throw new ArgumentNullException("parent");
			return new ProcedureSetStatement(parent);
		}

		/// <summary>
		/// Creates a new <see cref="ProcedureStatement"/> instance.
		/// </summary>
		public override ProcedureStatement CreateNew(View view)
		{
			if (view == null)
				throw new ArgumentNullException("view");
			return new ProcedureSetStatement(view);
		}

		/// <summary>
		/// The parent argument is the clone that receives the copy, and it must be a
		/// ProcedureSetStatement, or the cast below throws InvalidCastException.
		/// </summary>
		public override void CopyTo(ProcedureStatement parent, bool deep)
		{
			if (parent == null)
				throw new ArgumentNullException(SytaRa.License.Handler.GetValue<string>(1867, Assembly.GetExecutingAssembly()));

			// The base copy runs first, so the operation and expressions are set before As and the
			// CASE list are copied onto the same target.
			base.CopyTo(parent, deep);

			ProcedureSetStatement statement = (ProcedureSetStatement) parent;
			if (As != null)
				statement.As = (ProcedureExpressionStatement) As.Clone(parent, deep);
			// The private field is read here, not Case, so copying a statement with no CASE does
			// not create an empty list on either side.
			if (_case != null)
				statement._case = _case.Clone(parent, deep);
		}

		/// <summary>
		/// Visit order is this statement and its expressions through the base, then As, then every
		/// CASE branch.
		/// </summary>
		public override void Visit<T>(Action<T> action)
		{
			base.Visit<T>(action);

			if (As != null)
				As.Visit<T>(action);

			// The field is checked, not the Case property, so visiting does not create an empty
			// collection.
			if (_case != null)
				_case.Visit<T>(action);
		}

		/// <summary>
		/// The walk stops at the first false, and later branches are not visited.
		/// </summary>
		public override bool Visit<T>(Predicate<T> action)
		{
			if (!base.Visit<T>(action))
				return false;

			if ((As != null) && !As.Visit<T>(action))
				return false;

			if ((_case != null) && !_case.Visit<T>(action))
				return false;

			return true;
		}

		#endregion
		#region Properties

		/// <summary>
		/// Gets the <c>CASE</c> expression list.
		/// </summary>
		[Category("Persistence")]
		[ModelLevel(ModelLevel.Medium)]
		[DisplayName("Case")]
		public ProcedureStatementCollection Case
		{
			// The list is created on first read and owned by this statement, so a plain SET only
			// has a CASE list once something reads Case.
			get
			{
				if (_case == null)
					_case = new ProcedureStatementCollection(this);

				return _case;
			}
		}

		/// <summary>
		/// Gets the <c>AS</c> expression.
		/// </summary>
		[Category("Persistence")]
		[ModelLevel(ModelLevel.Medium)]
		[DisplayName("As")]
		public ProcedureExpressionStatement As
		{
			get { return _as; }
			set { _as = value; }
		}
		
		#endregion

		#region ProcedureStatement Members

		public override string GetDisplayName(int indent)
		{
			// A CASE renders as "name SET WHEN c THEN v ... ELSE e END". With two WHENs and an
			// ELSE that is WHEN c1 THEN v1WHEN c2 THEN v2ELSE e, with no spaces between branches.
			if (Operation == ProcedureOperationType.Case)
			{
				StringBuilder sb = new StringBuilder();

				sb.Append(LeftExpression.DisplayName);
				sb.Append(" SET ");

				// This reads _case directly; a CASE statement always has one, because its
				// constructor adds at least the first WHEN.
				foreach (ProcedureStatement st in _case)
				{
					ProcedureIfStatement ifst = st as ProcedureIfStatement;
					if (ifst != null)
					{
						// A WHEN branch without a condition or a result cannot be rendered, so the
						// model is treated as broken and an exception is thrown.
						if (ifst.ConditionStatement == null)
							throw new CodeFluentInternalException();
						if (ifst.TrueStatement == null)
							throw new CodeFluentInternalException();

						sb.Append("WHEN ");
						sb.Append(ifst.ConditionStatement.DisplayName);
						sb.Append(" THEN ");
						sb.Append(ifst.TrueStatement.DisplayName);
					}
					else
					{
						sb.Append("ELSE ");
						sb.Append(st.DisplayName);
					}
				}

				sb.Append(" END");

				return sb.ToString();
			}

			// Outside CASE, the text is the base rendering plus an optional " AS x", and As is
			// rendered with no indent.
			if (As == null)
				return base.GetDisplayName(indent);

			return base.GetDisplayName(indent) + " AS " + As.GetDisplayName(0);
		}

		public override void Trace(System.CodeDom.Compiler.IndentedTextWriter writer)
		{
			if (Operation == ProcedureOperationType.Case)
			{
				LeftExpression.Trace(writer);
				writer.Write(" SET ");
				// The indent is raised for the branches and lowered before " END", so the writer
				// is back at its old level when this returns.
				writer.Indent++;

				foreach (ProcedureStatement st in _case)
				{
					ProcedureIfStatement ifst = st as ProcedureIfStatement;
					if (ifst != null)
					{
						if (ifst.ConditionStatement == null)
							throw new CodeFluentInternalException();
						if (ifst.TrueStatement == null)
							throw new CodeFluentInternalException();

						writer.Write("WHEN ");
						ifst.ConditionStatement.Trace(writer);
						writer.Write(" THEN ");
						ifst.TrueStatement.Trace(writer);
					}
					else
					{
						writer.Write("ELSE ");
						st.Trace(writer);
					}
				}

				writer.Indent--;
				writer.Write(" END");

				// A CASE statement never traces As; it returns before the plain SET path.
				return;
			}

			base.Trace(writer);

			if (As != null)
			{
				// Two indent levels are raised for the AS line and its expression and then lowered
				// again, so the indent is balanced for the caller.
				writer.Indent++;
				writer.WriteLine(" AS");
				writer.Indent++;
				As.Trace(writer);
				writer.Indent--;
				writer.Indent--;
			}
		}

		#endregion
	}
}
