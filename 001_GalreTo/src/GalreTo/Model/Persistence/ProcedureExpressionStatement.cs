/*
 * Builds and holds one node of a condition tree that generated procedures and views use in WHERE
 * and join clauses. A node is either a leaf (a column reference, a parameter, a literal or a
 * function marker such as a snippet) or an operation whose left and right operands are themselves
 * nodes. The combining constructors attach the operands, check the operation against column and
 * parameter types through ValidateOperation, and then replace a literal or Default-function
 * operand with a value converted to the type of the opposite column or parameter. Static factories
 * build key, constraint and relation equalities, folding each pair into a left-deep And chain.
 * Display, tracing, visiting, table collection and parameter lookup all recurse through the same
 * two operand fields.
 */
using System;
using System.Data;
using System.CodeDom;
using System.ComponentModel;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using GalreTo.Model.Code;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Resources;


namespace GalreTo.Model.Persistence
{
	#region ProcedureExpressionStatement

	/// <summary>
	/// Every constructor comes in two forms, one rooted in a parent statement and one rooted
	/// directly in a View. The two forms differ only in which base constructor and which conversion
	/// overload they call. A node acts as a leaf when it holds a column, parameter, literal or
	/// function, and as a composite when it holds operands. The code does not enforce that these
	/// two roles are exclusive.
	/// </summary>
	public class ProcedureExpressionStatement : ProcedureStatement
	{
        /// <summary>
        /// Operator applied between the operands. It matters only for composite nodes. Assigning it
        /// through Operation runs validation again.
        /// </summary>
        private ProcedureOperationType _operation;
        private Parameter _parameter;
        private TableRefColumn _refColumn;
        /// <summary>
        /// Required by the combining constructors, which throw ArgumentNullException when it is
        /// null. Display code prints unary operations such as IsNull from this operand alone.
        /// </summary>
        private ProcedureExpressionStatement _leftExpression;
        /// <summary>
        /// May be null. With a null right operand, the combining constructors skip both the
        /// pairwise checks and the literal conversion.
        /// </summary>
        private ProcedureExpressionStatement _rightExpression;
        /// <summary>
        /// Explicit search flag. IsSearchExpression can still return true from its operands or from
        /// a nullable function parameter, whatever value is stored here.
        /// </summary>
        private bool _isSearchExpression;
        /// <summary>
        /// Null means "derive from Operation" in IsSticky. A stored value overrides that
        /// derivation.
        /// </summary>
        private bool? _isSticky;
        /// <summary>
        /// IsLiteral is simply a non-null test on this field. Snippet nodes also keep their text
        /// here.
        /// </summary>
        private object _literal;
        private ProcedureFunctionType _function;
        /// <summary>
        /// Explicit override that GetSearchExpressionParameter returns before looking at anything
        /// else.
        /// </summary>
        private Parameter _searchExpressionParameter;
        /// <summary>
        /// Explicit override that GetExpressionParameter returns before looking at anything else.
        /// </summary>
        private Parameter _expressionParameter;

		#region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcedureExpressionStatement"/> class.
        /// </summary>
        /// <param name="view">The parent <see cref="View"/> of the <see cref="ProcedureStatement"/>.</param>
        public ProcedureExpressionStatement(View view) : base(view)
		{
            // Every constructor sets Function explicitly. Code throughout the class detects
            // function nodes by comparing against Undefined.
            this.Function = ProcedureFunctionType.Undefined;
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcedureExpressionStatement"/> class.
        /// </summary>
        /// <param name="view">The parent <see cref="View"/> of the <see cref="ProcedureStatement"/>.</param>
        /// <param name="function">The <see cref="ProcedureFunctionType"/>.</param>
        public ProcedureExpressionStatement(View view, ProcedureFunctionType function) : base(view)
        {
            // A node built this way carries only the function marker. The snippet factories later
            // add the text as a literal.
            this.Function = function;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcedureExpressionStatement"/> class.
        /// </summary>
        /// <param name="parent">The parent <see cref="ProcedureStatement"/>.</param>
        protected ProcedureExpressionStatement(ProcedureStatement parent) : base(parent)
        {
            // Protected base for Copy and CreateNew. It yields an empty node whose fields are then
            // filled by assignment.
            this.Function = ProcedureFunctionType.Undefined;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcedureExpressionStatement"/> class.
        /// </summary>
        /// <param name="parent">The parent <see cref="ProcedureStatement"/>.</param>
        /// <param name="function">The <see cref="ProcedureFunctionType"/>.</param>
        public ProcedureExpressionStatement(ProcedureStatement parent, ProcedureFunctionType function) : base(parent)
        {
            // Public counterpart of the function constructor for nodes rooted in a parent
            // statement.
            this.Function = function;
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcedureExpressionStatement"/> class.
		/// </summary>
		/// <param name="parent">The parent <see cref="ProcedureStatement"/>.</param>
		/// <param name="leftExpression">The left <see cref="ProcedureExpressionStatement"/>.</param>
		/// <param name="rightExpression">The right <see cref="ProcedureExpressionStatement"/>.</param>
		public ProcedureExpressionStatement(ProcedureStatement parent, ProcedureExpressionStatement leftExpression, ProcedureExpressionStatement rightExpression) : this(parent, ProcedureOperationType.Equals, leftExpression, rightExpression)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcedureExpressionStatement"/> class.
		/// </summary>
		/// <param name="view">The parent <see cref="View"/>.</param>
		/// <param name="leftExpression">The left <see cref="ProcedureExpressionStatement"/>.</param>
		/// <param name="rightExpression">The right <see cref="ProcedureExpressionStatement"/>.</param>
		public ProcedureExpressionStatement(View view, ProcedureExpressionStatement leftExpression, ProcedureExpressionStatement rightExpression) : this(view, ProcedureOperationType.Equals, leftExpression, rightExpression)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcedureExpressionStatement"/> class.
		/// </summary>
		/// <param name="parent">The parent <see cref="ProcedureStatement"/>.</param>
        /// <param name="operation">The <see cref="ProcedureOperationType"/>.</param>
        /// <param name="column">The <see cref="TableRefColumn"/>.</param>
        /// <param name="parameter">The <see cref="Parameter" />.</param>
        public ProcedureExpressionStatement(ProcedureStatement parent, ProcedureOperationType operation, TableRefColumn column, Parameter parameter) : this(parent, operation, new ProcedureExpressionStatement(parent, column), new ProcedureExpressionStatement(parent, parameter))
        {
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcedureExpressionStatement"/> class.
		/// </summary>
		/// <param name="view">The parent <see cref="View"/>.</param>
        /// <param name="operation">The <see cref="ProcedureOperationType"/>.</param>
        /// <param name="column">The <see cref="TableRefColumn"/>.</param>
        /// <param name="parameter">The <see cref="Parameter" />.</param>
		public ProcedureExpressionStatement(View view, ProcedureOperationType operation, TableRefColumn column, Parameter parameter) : this(view, operation, new ProcedureExpressionStatement(view, column), new ProcedureExpressionStatement(view, parameter))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcedureExpressionStatement"/> class.
		/// </summary>
		/// <param name="parent">The parent <see cref="ProcedureStatement"/>.</param>
		/// <param name="operation">The <see cref="ProcedureOperationType"/>.</param>
		/// <param name="leftExpression">The left <see cref="ProcedureExpressionStatement"/>.</param>
		/// <param name="rightExpression">The right <see cref="ProcedureExpressionStatement"/>.</param>
		public ProcedureExpressionStatement(ProcedureStatement parent, ProcedureOperationType operation, ProcedureExpressionStatement leftExpression, ProcedureExpressionStatement rightExpression) : base(parent)
		{
            // Combining constructor rooted in a parent statement. The steps run in a fixed order:
            // attach the operands, validate, then convert.
            Function = ProcedureFunctionType.Undefined;
            // Only the left operand is mandatory. A null right operand gives a unary node such as
            // IsNull(left).
            if (leftExpression == null)
			{
                throw new ArgumentNullException(nameof(leftExpression));
			}

			this._operation = operation;
			this._leftExpression = leftExpression;
			// The operands are re-parented to this node before validation. ValidateOperation falls
			// back to _leftExpression.Parent when the passed parent has no procedure, and the
			// upward revalidation walk also follows Parent links.
			this._leftExpression.Parent = this;
			this._rightExpression = rightExpression;
			if (this._rightExpression != null)
			{
                this._rightExpression.Parent = this;
            }

			// Validation sees the operands exactly as they were passed, before any literal or
			// default conversion. Only column/parameter and column/column pairings are
			// type-checked there.
			this.ValidateOperation(parent, operation);

			// At most one rewrite applies, because the branches are an else-if chain checked in
			// order. Column-versus-function is tested before column-versus-literal. Example: a
			// column with an Int32 DbType on the left and the string literal "42" on the right. If
			// ConvertUtilities.TryChangeType accepts the string, the right operand becomes a new
			// node holding the converted value. Otherwise the original node is kept.
			if (this._rightExpression != null)
			{
				// Column on the left, function on the right. ConvertDefaultFunction replaces a
				// Default function with the column's default value and leaves any other function
				// unchanged.
				if (this._leftExpression.RefColumn != null && this._rightExpression.Function != ProcedureFunctionType.Undefined)
				{
					this._rightExpression = ConvertDefaultFunction(parent, this._leftExpression, this._rightExpression);
				}
				else if (this._leftExpression.Function != ProcedureFunctionType.Undefined && this._rightExpression.RefColumn != null)
				{
					// Mirror case: the function is on the left and the column on the right. The
					// column is still passed first, so the default value comes from the right-hand
					// column.
					this._leftExpression = ConvertDefaultFunction(parent, this._rightExpression, this._leftExpression);
				}
				else if (this._leftExpression.RefColumn != null && this._rightExpression.IsLiteral)
				{
					// The column's DbType, or ticks for a TimeSpan-typed property, decides how the
					// literal is converted.
					this._rightExpression = ConvertLiteral(parent, this._leftExpression, this._rightExpression);
				}
				else if (this._leftExpression.IsLiteral && this._rightExpression.RefColumn != null)
				{
					// Mirror of the previous branch. The column is passed first, whichever side it
					// sits on.
					this._leftExpression = ConvertLiteral(parent, this._rightExpression, this._leftExpression);
				}
				else if (this._leftExpression.IsLiteral && this._rightExpression.Parameter != null)
				{
					// Literal compared to a parameter. The parameter overload of ConvertLiteral
					// takes the literal node first and converts it to the parameter's DbType.
					this._leftExpression = ConvertLiteral(parent, this._leftExpression, this._rightExpression.Parameter);
				}
				else if (this._leftExpression.Parameter != null && this._rightExpression.IsLiteral)
				{
					// Mirror case: the parameter is on the left and the literal on the right. The
					// replacement goes back into the right operand.
					this._rightExpression = ConvertLiteral(parent, this._rightExpression, this._leftExpression.Parameter);
				}
			}
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcedureExpressionStatement"/> class.
        /// </summary>
        /// <param name="view">The parent <see cref="View"/>.</param>
        /// <param name="operation">The <see cref="ProcedureOperationType"/>.</param>
        /// <param name="leftExpression">The left <see cref="ProcedureExpressionStatement"/>.</param>
        /// <param name="rightExpression">The right <see cref="ProcedureExpressionStatement"/>.</param>
		public ProcedureExpressionStatement(View view, ProcedureOperationType operation, ProcedureExpressionStatement leftExpression, ProcedureExpressionStatement rightExpression) : base(view)
		{
            // View-rooted twin of the constructor above. It follows the same order of attaching,
            // validating and converting, but uses the View overloads for the replacement nodes.
            this.Function = ProcedureFunctionType.Undefined;
            if (leftExpression == null)
            {
                throw new ArgumentNullException(nameof(leftExpression));
            }

            this._operation = operation;
            this._leftExpression = leftExpression;
            this._leftExpression.Parent = this;
            this._rightExpression = rightExpression;
            if (this._rightExpression != null)
            {
                this._rightExpression.Parent = this;
            }

            // This.Parent is passed here. If it is null and View is set, ValidateOperation returns
            // without checking anything.
            this.ValidateOperation(this.Parent, operation);

            // The same ordered else-if chain as the parent-rooted constructor. Only the first
            // matching pairing is rewritten.
            if (this._rightExpression != null)
            {
                if (this._leftExpression.RefColumn != null && this._rightExpression.Function != ProcedureFunctionType.Undefined)
                {
                    this._rightExpression = ConvertDefaultFunction(view, this._leftExpression, this._rightExpression);
                }
                else if (this._leftExpression.Function != ProcedureFunctionType.Undefined && this._rightExpression.RefColumn != null)
                {
                    this._leftExpression = ConvertDefaultFunction(view, this._rightExpression, this._leftExpression);
                }
                else if (this._leftExpression.RefColumn != null && this._rightExpression.IsLiteral)
                {
                    this._rightExpression = ConvertLiteral(view, this._leftExpression, this._rightExpression);
                }
                else if (this._leftExpression.IsLiteral && this._rightExpression.RefColumn != null)
                {
                    this._leftExpression = ConvertLiteral(view, this._rightExpression, this._leftExpression);
                }
                else if (this._leftExpression.IsLiteral && this._rightExpression.Parameter != null)
                {
                    this._leftExpression = ConvertLiteral(view, this._leftExpression, this._rightExpression.Parameter);
                }
                else if (this._leftExpression.Parameter != null && this._rightExpression.IsLiteral)
                {
                    this._rightExpression = ConvertLiteral(view, this._rightExpression, this._leftExpression.Parameter);
                }
            }
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcedureExpressionStatement"/> class.
        /// </summary>
        /// <param name="parent">The parent <see cref="ProcedureStatement"/>.</param>
        /// <param name="literal">The literal.</param>
        public ProcedureExpressionStatement(ProcedureStatement parent, string literal) : base(parent)
        {
            // A null string is rejected. A null literal would make IsLiteral false, and the node
            // would no longer read as a literal.
            Function = ProcedureFunctionType.Undefined;
            if (literal == null)
			{
                throw new ArgumentNullException(nameof(literal));
			}

			Literal = literal;
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcedureExpressionStatement"/> class.
        /// </summary>
        /// <param name="parent">The parent <see cref="ProcedureStatement"/>.</param>
        /// <param name="literal">The literal.</param>
		public ProcedureExpressionStatement(ProcedureStatement parent, int literal) : base(parent)
        {
            Function = ProcedureFunctionType.Undefined;
            // The int is boxed into Literal. Display then falls to the default ToString branch and
            // prints it unquoted.
            Literal = literal;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcedureExpressionStatement"/> class.
		/// </summary>
		/// <param name="parent">The parent <see cref="ProcedureStatement"/>.</param>
		/// <param name="literal">The literal.</param>
		/// <exception cref="ArgumentException"><paramref name="literal"/> is a <see cref="Column"/>.</exception>
		public ProcedureExpressionStatement(ProcedureStatement parent, object literal) : base(parent)
        {
            Function = ProcedureFunctionType.Undefined;
            // Columns must enter through the TableRefColumn constructor, not as literal values. A
            // null object is not rejected here and simply leaves IsLiteral false.
            if (literal is Column)
			{
				throw new ArgumentException();
			}

			Literal = literal;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcedureExpressionStatement"/> class.
		/// </summary>
		/// <param name="parent">The parent <see cref="ProcedureStatement"/>.</param>
		/// <param name="parameter">The <see cref="Parameter"/>.</param>
        public ProcedureExpressionStatement(ProcedureStatement parent, Parameter parameter) : base(parent)
        {
            Function = ProcedureFunctionType.Undefined;
            if (parameter == null)
			{
                throw new ArgumentNullException(nameof(parameter));
			}

			// Parameter leaf. Null is rejected, because validation and display treat a non-null
			// _parameter as the mark of a parameter node.
			this._parameter = parameter;
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcedureExpressionStatement"/> class.
        /// </summary>
        /// <param name="view">The parent <see cref="View"/>.</param>
        /// <param name="literal">The literal.</param>
		public ProcedureExpressionStatement(View view, string literal) : base(view)
        {
            // View-rooted string literal. It applies the same null rejection as the parent-rooted
            // form.
            Function = ProcedureFunctionType.Undefined;
            if (literal == null)
			{
                throw new ArgumentNullException(nameof(literal));
			}

			this.Literal = literal;
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcedureExpressionStatement"/> class.
        /// </summary>
        /// <param name="view">The parent <see cref="View"/>.</param>
        /// <param name="literal">The literal.</param>
		public ProcedureExpressionStatement(View view, int literal) : base(view)
        {
            Function = ProcedureFunctionType.Undefined;
            // View-rooted int literal, stored boxed.
            this.Literal = literal;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcedureExpressionStatement"/> class.
		/// </summary>
		/// <param name="view">The parent <see cref="View"/>.</param>
		/// <param name="literal">The literal.</param>
		/// <exception cref="ArgumentException"><paramref name="literal"/> is a <see cref="Column"/>.</exception>
		public ProcedureExpressionStatement(View view, object literal) : base(view)
		{
            Function = ProcedureFunctionType.Undefined;
            // View-rooted object literal. Column values are rejected here too, and null still
            // passes through.
            if (literal is Column)
			{
				throw new ArgumentException();
			}

			this.Literal = literal;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcedureExpressionStatement"/> class.
		/// </summary>
		/// <param name="view">The parent <see cref="View"/>.</param>
		/// <param name="parameter">The <see cref="Parameter"/>.</param>
        public ProcedureExpressionStatement(View view, Parameter parameter) : base(view)
        {
            Function = ProcedureFunctionType.Undefined;
            if (parameter == null)
			{
                throw new ArgumentNullException(nameof(parameter));
			}

			// View-rooted parameter leaf.
			this._parameter = parameter;
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcedureExpressionStatement"/> class.
        /// </summary>
        /// <param name="parent">The parent <see cref="ProcedureStatement"/>.</param>
        /// <param name="column">The <see cref="TableRefColumn"/>.</param>
        public ProcedureExpressionStatement(ProcedureStatement parent, TableRefColumn column) : base(parent)
        {
            // Column leaf. Passing a TableRefColumn whose Column is null ends in a
            // NullReferenceException on the next check rather than in an argument exception.
            Function = ProcedureFunctionType.Undefined;
            if (column == null)
			{
                throw new ArgumentNullException(nameof(column));
			}

			// A table is required because PopulateStores, CollectReferencedTables and
			// GetNeededTables all read Column.Table from column leaves.
			if (column.Column.Table == null)
			{
				throw new ArgumentException(null, nameof(column));
			}

			this._refColumn = column;
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcedureExpressionStatement"/> class.
        /// </summary>
        /// <param name="view">The parent <see cref="View"/>.</param>
        /// <param name="column">The <see cref="TableRefColumn"/>.</param>
		public ProcedureExpressionStatement(View view, TableRefColumn column) : base(view)
        {
            Function = ProcedureFunctionType.Undefined;
            if (column == null)
			{
                throw new ArgumentNullException(nameof(column));
			}

            // View-rooted column leaf. It carries the same requirement that the column belongs to
            // a table.
            if (column.Column.Table == null)
			{
				throw new ArgumentException(null, nameof(column));
			}

			this._refColumn = column;
		}

		#endregion // Constructors

        #region Methods

        /// <summary>
        /// Creates the literal object that will truncate string representation.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>A <see cref="System.Object"/> that represents the literal object.</returns>
        public static object CreateLiteral(string text)
        {
            // LiteralObject's ToString returns the text unchanged. Its type code is Object, so
            // GetExpressionDisplayName prints it raw, whereas a plain string literal is wrapped in
            // quotes. Example: CreateLiteral("a + 1") displays as a + 1, while the string "a + 1"
            // displays as 'a + 1'.
            return new LiteralObject(text);
        }

        /// <summary>
        /// Verifies that the operation is valid between the left and right expressions.
        /// </summary>
        /// <param name="parent">The parent statement.</param>
        /// <param name="operation">The operation.</param>
		private void ValidateOperation(ProcedureStatement parent, ProcedureOperationType operation)
		{
			// An explicit parent argument wins. Setters pass null so that the stored Parent is
			// used.
			if (parent == null)
			{
				parent = this.Parent;
			}

			// With no parent, a node under a View skips validation entirely. Any other node raises
			// a model exception naming its display text.
			if (parent == null)
			{
                if (this.View != null)
                {
                    return;
                }

                throw new CodeFluentException(this, SR.Key_ExpressionParentRequired(this.GetDisplayName(0)));
			}

			// Ancestors are revalidated first. Each parent expression calls this method on its own
			// parent in turn, so an operand change is checked upward until the walk reaches a
			// parent that is not an expression.
			ProcedureExpressionStatement exprParent = parent as ProcedureExpressionStatement;
			if (exprParent != null)
			{
				exprParent.ValidateOperation(exprParent.Parent, exprParent.Operation);
			}

			// Leaves and unary nodes have no pair to check, so they stop here once the ancestors
			// have been validated.
			if (this._leftExpression == null || this._rightExpression == null)
			{
				return;
			}

            // The procedure is looked up in this order: the parent statement, then the left
            // operand's parent, then the right operand's parent. When none of them has one, the
            // checks below use the left operand's View instead.
            Procedure parentProcedure = null;
            if (parent.Procedure != null)
            {
                parentProcedure = parent.Procedure;
            }
            else if (_leftExpression.Parent != null)
            {
                parentProcedure = _leftExpression.Parent.Procedure;
            }
            else if (_rightExpression.Parent != null)
            {
                parentProcedure = _rightExpression.Parent.Procedure;
            }

			// Three pairings are checked: column with parameter (either side) and column with
			// column. The column's CheckOperation does the work. For two columns, the right column
			// checks against the left one. Literals, functions and parameter-to-parameter pairs
			// are never checked here.
			if (this._leftExpression.RefColumn != null && this._rightExpression.Parameter != null)
			{
                if (parentProcedure == null)
				    this._leftExpression.RefColumn.Column.CheckOperation(_leftExpression.View, operation, _rightExpression.Parameter);
                else
                    this._leftExpression.RefColumn.Column.CheckOperation(parentProcedure, operation, _rightExpression.Parameter);
            }
			else if (this._leftExpression.Parameter != null && this._rightExpression.RefColumn != null)
			{
                if (parentProcedure == null)
                    this._rightExpression.RefColumn.Column.CheckOperation(_leftExpression.View, operation, this._leftExpression.Parameter);
                else
                    this._rightExpression.RefColumn.Column.CheckOperation(parentProcedure, operation, this._leftExpression.Parameter);
            }
			else if (this._leftExpression.RefColumn != null && this._rightExpression.RefColumn != null)
			{
                if (parentProcedure == null)
                    this._rightExpression.RefColumn.Column.CheckOperation(_leftExpression.View, operation, this._leftExpression.RefColumn.Column);
                else
                    this._rightExpression.RefColumn.Column.CheckOperation(parentProcedure, operation, this._leftExpression.RefColumn.Column);
            }
		}

        /// <summary>
        /// Converts a literal expression to the type of a parameter.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="literalExpression">The literal expression.</param>
        /// <param name="parameter">The parameter.</param>
        /// <returns>A <see cref="CodeFluent.Model.Persistence.ProcedureExpressionStatement"/> instance.</returns>
		private static ProcedureExpressionStatement ConvertLiteral(View view, ProcedureExpressionStatement literalExpression, Parameter parameter)
		{
            // Conversion failure is not an error. The original node is returned, so construction
            // still succeeds and the unconverted value is kept.
            object literal;
            if (ConvertUtilities.TryChangeType(literalExpression.Literal, parameter.DbType, out literal))
            {
                return new ProcedureExpressionStatement(view, literal);
            }

            return literalExpression;
		}

        /// <summary>
        /// Converts a literal expression to the type of a parameter.
        /// </summary>
        /// <param name="parent">The parent statement.</param>
        /// <param name="literalExpression">The literal expression.</param>
        /// <param name="parameter">The parameter.</param>
        /// <returns>A <see cref="CodeFluent.Model.Persistence.ProcedureExpressionStatement"/> instance.</returns>
		private static ProcedureExpressionStatement ConvertLiteral(ProcedureStatement parent, ProcedureExpressionStatement literalExpression, Parameter parameter)
		{
            // Parent-rooted twin of the previous overload. The replacement node is built against
            // the given parent.
            object literal;
            if (ConvertUtilities.TryChangeType(literalExpression.Literal, parameter.DbType, out literal))
            {
                return new ProcedureExpressionStatement(parent, literal);
            }

            return literalExpression;
		}

        /// <summary>
        /// Converts a literal expression to the type of a column.
        /// </summary>
        /// <param name="parent">The parent statement.</param>
        /// <param name="columnExpression">The column expression.</param>
        /// <param name="literalExpression">The literal expression.</param>
        /// <returns>A <see cref="CodeFluent.Model.Persistence.ProcedureExpressionStatement"/> instance.</returns>
		private static ProcedureExpressionStatement ConvertLiteral(ProcedureStatement parent, ProcedureExpressionStatement columnExpression, ProcedureExpressionStatement literalExpression)
		{
			// A column whose property's CLR type is exactly System.TimeSpan, compared by ordinal
			// full-name match, takes ticks. If ConvertUtilities reads "01:00:00" as one hour, the
			// literal becomes 36000000000 (3600 seconds times 10,000,000 ticks per second). If
			// that conversion fails, the DbType conversion below runs instead.
			if (columnExpression.RefColumn.Column.Property != null &&
				string.Compare(columnExpression.RefColumn.Column.Property.ClrFullTypeName, typeof(TimeSpan).FullName, StringComparison.Ordinal) == 0)
			{
                TimeSpan ts;
				if (ConvertUtilities.TryChangeType<TimeSpan>(literalExpression.Literal, out ts))
				{
					return new ProcedureExpressionStatement(parent, ts.Ticks);
				}
			}
            object literal;
            // General case: convert to the column's DbType. If that fails too, the original
            // literal node is returned untouched.
            if (ConvertUtilities.TryChangeType(literalExpression.Literal, columnExpression.RefColumn.Column.DbType, out literal))
            {
                return new ProcedureExpressionStatement(parent, literal);
            }

			return literalExpression;
		}

        /// <summary>
        /// Converts a literal expression to the type of a column.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="columnExpression">The column expression.</param>
        /// <param name="literalExpression">The literal expression.</param>
        /// <returns>A <see cref="CodeFluent.Model.Persistence.ProcedureExpressionStatement"/> instance.</returns>
		private static ProcedureExpressionStatement ConvertLiteral(View view, ProcedureExpressionStatement columnExpression, ProcedureExpressionStatement literalExpression)
		{
			// View-rooted twin. The TimeSpan property is stored as ticks here as well.
			if (columnExpression.RefColumn.Column.Property != null &&
				string.Compare(columnExpression.RefColumn.Column.Property.ClrFullTypeName, typeof(TimeSpan).FullName, StringComparison.Ordinal) == 0)
			{
                TimeSpan ts;
				if (ConvertUtilities.TryChangeType<TimeSpan>(literalExpression.Literal, out ts))
				{
					return new ProcedureExpressionStatement(view, ts.Ticks);
				}
			}
            
            // Fallback conversion to the column's DbType. The original node is kept when this
            // conversion fails.
            object literal;
            if (ConvertUtilities.TryChangeType(literalExpression.Literal, columnExpression.RefColumn.Column.DbType, out literal))
            {
                return new ProcedureExpressionStatement(view, literal);
            }

			return literalExpression;
		}

        /// <summary>
        /// Replaces a default function expression by the default value of a column.
        /// </summary>
        /// <param name="parent">The parent statement.</param>
        /// <param name="columnExpression">The column expression.</param>
        /// <param name="functionExpression">The function expression.</param>
        /// <returns>A <see cref="CodeFluent.Model.Persistence.ProcedureExpressionStatement"/> instance.</returns>
		private static ProcedureExpressionStatement ConvertDefaultFunction(ProcedureStatement parent, ProcedureExpressionStatement columnExpression, ProcedureExpressionStatement functionExpression)
		{
			// Only the Default function is replaced. Null, Snippet and any other function nodes
			// come back unchanged. The default value is converted to the column's DbType and
			// wrapped through the object-literal constructor, so a null result gives a node whose
			// IsLiteral is false.
			if (functionExpression.Function == ProcedureFunctionType.Default)
			{
				return new ProcedureExpressionStatement(parent, ConvertUtilities.ChangeType(columnExpression.RefColumn.Column.DefaultValue, columnExpression.RefColumn.Column.DbType));
			}

			return functionExpression;
		}

        /// <summary>
        /// Replaces a default function expression by the default value of a column.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="columnExpression">The column expression.</param>
        /// <param name="functionExpression">The function expression.</param>
        /// <returns>A <see cref="CodeFluent.Model.Persistence.ProcedureExpressionStatement"/> instance.</returns>
		private static ProcedureExpressionStatement ConvertDefaultFunction(View view, ProcedureExpressionStatement columnExpression, ProcedureExpressionStatement functionExpression)
		{
			// View-rooted twin of the Default replacement.
			if (functionExpression.Function == ProcedureFunctionType.Default)
			{
				return new ProcedureExpressionStatement(view, ConvertUtilities.ChangeType(columnExpression.RefColumn.Column.DefaultValue, columnExpression.RefColumn.Column.DbType));
			}

			return functionExpression;
		}

        /// <summary>
        /// Gets the referenced tables.
        /// </summary>
        /// <returns>A <see cref="CodeFluent.Model.Persistence.TableCollection"/> instance.</returns>
		public TableCollection GetReferencedTables()
		{
			// A fresh collection is filled by walking this node and then every operand below it.
			TableCollection tcTables = new TableCollection(null);
            this.CollectReferencedTables(tcTables);

			return tcTables;
		}

        /// <summary>
        /// Populates the stores.
        /// </summary>
		protected override void PopulateStores()
		{
			// The base stores are merged first. Then come the operands' stores, the table of a
			// parameter bound to a column, and the table of a referenced column.
			base.PopulateStores();

			if (this._leftExpression != null)
			{
				Stores.Merge(this._leftExpression);
			}

			if (this._rightExpression != null)
			{
				Stores.Merge(this._rightExpression);
			}

			if (this._parameter != null && this._parameter.Column != null)
			{
				Stores.Merge(this._parameter.Column.Table);
			}

			if (this._refColumn != null)
			{
				Stores.Merge(this._refColumn.Column.Table);
			}
		}

        /// <summary>
        /// Copies this instance.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <returns>A <see cref="CodeFluent.Model.Persistence.ProcedureExpressionStatement"/> instance.</returns>
		public ProcedureExpressionStatement Copy(ProcedureStatement parent)
		{
			// The default copy is shallow. It keeps leaf data but does not copy the operands.
			return this.Copy(parent, false);
		}

        /// <summary>
        /// Copies this instance.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="deep">if set to <c>true</c> [deep].</param>
        /// <returns>A <see cref="CodeFluent.Model.Persistence.ProcedureExpressionStatement"/> instance.</returns>
		public ProcedureExpressionStatement Copy(ProcedureStatement parent, bool deep)
		{
			// Fields are assigned directly, bypassing the property setters, so no validation runs
			// during the copy. The search flag, stickiness and both parameter overrides are not
			// copied.
			ProcedureExpressionStatement esNew = new ProcedureExpressionStatement(parent);

			esNew._refColumn = this._refColumn;
            esNew.Function = this.Function;

			// With deep false, the copy's operand fields stay null. Column, function, literal,
			// operation and parameter are still carried over.
			if (deep)
			{
				if (this._leftExpression != null)
				{
					// Child copies are deep as well, so the whole operand tree is reproduced.
					esNew._leftExpression = this._leftExpression.Copy(esNew, true);
				}

				if (this._rightExpression != null)
				{
					// The right subtree is copied with the new node as parent, like the left.
					esNew._rightExpression = this._rightExpression.Copy(esNew, true);
				}
			}

			esNew.Literal = this.Literal;
			esNew._operation = this._operation;
			esNew._parameter = this._parameter;

			return esNew;
		}

		/// <summary>
		/// Adds the tables referenced by this expression and its sub-expressions.
		/// </summary>
		/// <param name="tables">The table collection to fill.</param>
		private void CollectReferencedTables(TableCollection tables)
		{
			// Pre-order walk: this node's own table first, then the left subtree, then the right
			// subtree.
			if (this._refColumn != null)
			{
				// be careful: add table, not schema (ex. iduser.getuserinfos)
				tables.Add(this._refColumn.Column.Table);
			}

			if (this._leftExpression != null)
			{
				this._leftExpression.CollectReferencedTables(tables);
			}

			if (this._rightExpression != null)
			{
				this._rightExpression.CollectReferencedTables(tables);
			}
		}

        /// <summary>
        /// Gets the needed tables.
        /// </summary>
        /// <param name="tables">The <see cref="DistinctDictionary{Table}"/> that contains needed <see cref="Table"/>.</param>
		protected override void GetNeededTables(DistinctDictionary<Table> tables)
		{
            // This override looks only at this node's own column. Leaves without a column
            // contribute nothing here.
            if (this._refColumn == null)
                return;

            if (this._refColumn.Column.Table != null)
			    tables.Add(this._refColumn.Column.Table);

            // For view nodes whose column is a ViewColumn, the underlying table is also needed.
            // The entity column's table is preferred. Otherwise the table of the column referenced
            // by the view column's own expression is used, and each link in that chain is
            // null-checked.
            if (View != null)
            {
                var vc = _refColumn.Column as ViewColumn;
                if (vc != null)
                {
                    if (vc.EntityColumn != null && vc.EntityColumn.Table != null)
                    {
                        tables.Add(vc.EntityColumn.Table);
                    }
                    else if (vc.Expression != null && vc.Expression.RefColumn != null && vc.Expression.RefColumn.Column != null && vc.Expression.RefColumn.Column.Table != null)
                    {
                        tables.Add(vc.Expression.RefColumn.Column.Table);
                    }
                }
            }
		}

		#region Factory methods

        /// <summary>
        /// Creates the snippet.
        /// </summary>
        /// <param name="view">The <see cref="View"/>.</param>
        /// <param name="text">The text.</param>
        /// <param name="rawMethod">if set to <c>true</c> [raw method].</param>
        /// <param name="language">The language.</param>
        /// <returns>A <see cref="CodeFluent.Model.Persistence.ProcedureExpressionStatement"/> instance.</returns>
		public static ProcedureExpressionStatement CreateSnippet(View view, string text, bool rawMethod, string language)
		{
			// The snippet text has carriage returns removed and raw names transformed before the
			// permission check. The rejection message therefore shows the transformed text.
			if (view == null)
			{
                throw new ArgumentNullException(nameof(view));
			}

            text = Body.TransformRawNames(view.Database.Project, view.ModelView, Body.RemoveCr(text), language);

            // The && operators bind tighter than ||, so there are two independent cases. A non-raw
            // snippet is refused when TreatPersistenceSnippetsAsError is set. A raw method is
            // refused when DisallowRawMethods is set.
            if (!rawMethod && ((view.ModelView.CheckLevel & CheckLevel.TreatPersistenceSnippetsAsError) != 0) ||
                rawMethod && ((view.ModelView.CheckLevel & CheckLevel.DisallowRawMethods) != 0))
            {
                throw new CodeFluentSnippetException(view, SR.Key_SnippetIsNotAllowed(text, view.ModelView.CheckLevel.ToString(), view.Name));
            }

			// A snippet node carries its text as a Literal. IsLiteral is therefore true, but
			// display checks Function first and shows it as $(text).
			ProcedureExpressionStatement esNew = new ProcedureExpressionStatement(view, ProcedureFunctionType.Snippet);
			// An empty string replaces a null result, so the snippet node always reads as a
			// literal.
			esNew.Literal = text ?? string.Empty;

			return esNew;
		}

		/// <summary>
		/// Creates the snippet.
		/// </summary>
		/// <param name="parent">The parent.</param>
		/// <param name="text">The text.</param>
		/// <param name="rawMethod">if set to <c>true</c> [raw method].</param>
		/// <param name="language">The language.</param>
		/// <returns>A <see cref="CodeFluent.Model.Persistence.ProcedureExpressionStatement"/> instance.</returns>
		public static ProcedureExpressionStatement CreateSnippet(ProcedureStatement parent, string text, bool rawMethod, string language)
		{
			if (parent == null)
			{
				throw new ArgumentNullException(nameof(parent));
			}

            Project project;
            Node pLocation;
            // The project and error location come from the parent's View when it has one, and
            // otherwise from its procedure's method. A parent with neither one fails with a
            // NullReferenceException.
            if (parent.View != null)
            {
                project = parent.View.Database.Project;
                pLocation = parent.View.ModelView;
            }
            else
            {
                project = parent.Procedure.Database.Project;
                pLocation = parent.Procedure.Method;
            }

            text = Body.TransformRawNames(project, pLocation, Body.RemoveCr(text), language);

            // Same two-case rule as the View form, but it reads the parent statement's CheckLevel.
            if (!rawMethod && ((parent.CheckLevel & CheckLevel.TreatPersistenceSnippetsAsError) != 0) ||
                rawMethod && ((parent.CheckLevel & CheckLevel.DisallowRawMethods) != 0))
            {
                throw new CodeFluentSnippetException(pLocation, SR.Key_SnippetIsNotAllowed(text, parent.CheckLevel.ToString(), parent.Name));
            }

			ProcedureExpressionStatement esNew = new ProcedureExpressionStatement(parent, ProcedureFunctionType.Snippet);
			esNew.Literal = text ?? string.Empty;

			return esNew;
		}

		#region Next Gen Methods

		internal static ProcedureExpressionStatement CreateFromMultipleLeft(ProcedureStatement parent, ProcedureOperationType operation, ProcedureMultipleExpressionStatement leftExpressions, ProcedureExpressionStatement rightExpression, QueryConfiguration binding)
		{
			// A Null function on either side makes the whole condition collapse to null, and the
			// caller receives null instead of a node.
			if (rightExpression.Function == ProcedureFunctionType.Null)
			{
				// always null
				return null;
			}

			// The left list must hold exactly one expression. The error text depends on whether
			// the binding targets an item property or a collection property.
			if (leftExpressions.Expressions.Count != 1)
			{
				if (binding.ItemProperty != null)
				{
					throw new CodeFluentException(parent, SR.Key_ParametersNotMatchingParameterType(binding.ItemProperty.Entity.ClrFullTypeName, operation.ToString(), binding.DisplayName, binding.ItemProperty.Name));
				}

				throw new CodeFluentException(parent, SR.Key_ParametersNotMatchingParameterCollectionType(binding.CollectionProperty.Entity.ClrFullTypeName, operation.ToString(), binding.DisplayName, binding.CollectionProperty.Name));
			}

			ProcedureExpressionStatement expReturned = null;

			foreach (ProcedureExpressionStatement prstExpression in leftExpressions.Expressions)
			{
				// The same null collapse applies to a Null function in the left list.
				if (prstExpression.Function == ProcedureFunctionType.Null)
				{
					// always null
					return null;
				}

				if (expReturned == null)
				{
					// Each comparison uses the requested operation. Successive comparisons are
					// folded into an And chain.
					expReturned = new ProcedureExpressionStatement(parent, operation, prstExpression, rightExpression);
				}
				else
				{
					expReturned = new ProcedureExpressionStatement(parent, ProcedureOperationType.And, expReturned, new ProcedureExpressionStatement(parent, operation, prstExpression, rightExpression));
				}
			}

			return expReturned;
		}

		internal static ProcedureExpressionStatement CreateFromMultipleBoth(ProcedureStatement parent, ProcedureOperationType operation, ProcedureMultipleExpressionStatement leftExpressions, ProcedureMultipleExpressionStatement rightExpressions, QueryConfiguration binding)
		{
			// Project.Throw reports the mismatch. The return null applies when that call returns
			// instead of throwing.
			if (leftExpressions.Expressions.Count == 0)
			{
				Project.Throw(parent.Project, new CodeFluentException(parent, SR.Key_ParametersNotMatchingParameterType(binding.ItemProperty.Entity.ClrFullTypeName, operation.ToString(), binding.DisplayName, binding.ItemProperty.Name)));
				return null;
			}

			if (rightExpressions.Expressions.Count == 0)
			{
				Project.Throw(parent.Project, new CodeFluentException(parent, SR.Key_ParametersNotMatchingParameterType(binding.ItemProperty.Entity.ClrFullTypeName, operation.ToString(), binding.DisplayName, binding.ItemProperty.Name)));
				return null;
			}

			// Both lists have been checked as non-empty. Differing lengths are treated as an
			// internal inconsistency.
			if (leftExpressions.Expressions.Count != rightExpressions.Expressions.Count)
			{
				throw new CodeFluentInternalException();
			}

			ProcedureExpressionStatement null_stat = null;

			// Items are paired by index only as a starting point. When the left item is a column,
			// its partner is searched for in the whole right list. Example: left [A.Id, A.Code]
			// and right [@Code, @Id], with each parameter bound to its column, gives A.Id = @Id
			// And A.Code = @Code despite the order.
			for (int i = 0; i < leftExpressions.Expressions.Count; i++)
			{
				ProcedureExpressionStatement exp1 = (ProcedureExpressionStatement)leftExpressions.Expressions[i];
				ProcedureExpressionStatement exp2 = (ProcedureExpressionStatement)rightExpressions.Expressions[i];

				if (exp1.Function == ProcedureFunctionType.Null || exp2.Function == ProcedureFunctionType.Null)
				{
					// always null
					return null;
				}

				// The column side drives the search. When the left item is not a column, a column
				// on the right is used to choose the left partner instead.
				TableRefColumn c = exp1.RefColumn;
				if (c != null)
				{
					// FindMatchingExpression can return null. Here that is reported as a model
					// error; on the other side, a null left operand makes the constructor throw.
					exp2 = FindMatchingExpression(c, rightExpressions);
					if (exp2 == null)
					{
						Project.Throw(parent.Project, new CodeFluentException(parent, SR.Key_ParametersNotMatchingParameterType(binding.ItemProperty.Entity.ClrFullTypeName, operation.ToString(), binding.DisplayName, binding.ItemProperty.Name)));
						return null;
					}
				}
				else
				{
					c = exp2.RefColumn;
					if (c != null)
					{
						exp1 = FindMatchingExpression(c, leftExpressions);
					}
				}

				// The first pair becomes the root. Each later pair is added as And(previous,
				// pair), giving a left-deep chain.
				if (null_stat == null)
				{
					null_stat = new ProcedureExpressionStatement(parent, operation, exp1, exp2);
				}
				else
				{
					null_stat = new ProcedureExpressionStatement(parent, ProcedureOperationType.And, null_stat, new ProcedureExpressionStatement(parent, operation, exp1, exp2));
				}
			}

			return null_stat;
		}

		/// <summary>
		/// Four passes run in decreasing strictness. Pass one looks for the same TableRefColumn, or
		/// a parameter bound to the same column. Pass two looks for an equivalent property, pass
		/// three for an equivalent key property, and pass four for the same DbType. Within the
		/// first pass that finds anything, the earliest candidate in the list wins.
		/// </summary>
		private static ProcedureExpressionStatement FindMatchingExpression(TableRefColumn column, ProcedureMultipleExpressionStatement expressions)
		{
			foreach (ProcedureExpressionStatement prst_c in expressions.Expressions)
			{
				if (prst_c.RefColumn != null)
				{
					// TableRefColumn values are compared with the != operator, so a column from
					// another table reference does not match in this pass.
					if (prst_c.RefColumn != column)
						continue;

					return prst_c;
				}
				else if (prst_c.Parameter != null && prst_c.Parameter.Column != null && prst_c.Parameter.Column == column.Column)
				{
					return prst_c;
				}
			}

			foreach (ProcedureExpressionStatement prst_c in expressions.Expressions)
			{
				if (prst_c.RefColumn != null)
				{
					// Candidates without a property are skipped in this pass.
					if (prst_c.RefColumn.Column.Property == null || !prst_c.RefColumn.Column.Property.IsEquivalent(column.Column.Property))
						continue;

					return prst_c;
				}
				else if (prst_c.Parameter != null && prst_c.Parameter.Column != null && prst_c.Parameter.Column.Property != null && prst_c.Parameter.Column.Property.IsEquivalent(column.Column.Property))
				{
					return prst_c;
				}
			}

			foreach (ProcedureExpressionStatement prst_c in expressions.Expressions)
			{
				if (prst_c.RefColumn != null)
				{
					// Key-property pass. It lets a foreign-key column match the parameter or
					// column of the key it refers to.
					if (prst_c.RefColumn.Column.KeyProperty == null || !prst_c.RefColumn.Column.KeyProperty.IsEquivalent(column.Column.KeyProperty))
						continue;

					return prst_c;
				}
				else if (prst_c.Parameter != null && prst_c.Parameter.Column != null && prst_c.Parameter.Column.KeyProperty != null && prst_c.Parameter.Column.KeyProperty.IsEquivalent(column.Column.KeyProperty))
				{
					return prst_c;
				}
			}

			foreach (ProcedureExpressionStatement prst_c in expressions.Expressions)
			{
				if (prst_c.RefColumn != null)
				{
					// Last resort: the first candidate with the same DbType wins. Example: with
					// two Int32 candidates, the one listed first is returned.
					if (prst_c.RefColumn.Column.DbType != column.Column.DbType)
						continue;

					return prst_c;
				}
				else if (prst_c.Parameter != null && prst_c.Parameter.DbType == column.Column.DbType)
				{
					return prst_c;
				}
			}

			// No candidate in any pass gives null. The caller checks for it on the right side only.
			return null;
		}

		internal static ProcedureExpressionStatement CreateFromMultipleRight(ProcedureStatement parent, ProcedureOperationType operation, ProcedureExpressionStatement leftExpression, ProcedureMultipleExpressionStatement rightExpressions, QueryConfiguration binding)
		{
			// The right-side mirror of CreateFromMultipleLeft. A Null function on the single left
			// operand makes the whole condition null.
			if (leftExpression.Function == ProcedureFunctionType.Null)
			{
				// always null
				return null;
			}

			// A wrong right-hand count is thrown immediately as ViewColumnException when the left
			// column is a view column. Otherwise it is reported through Project.Throw, and null is
			// returned if that call returns.
			if (rightExpressions.Expressions.Count != 1)
			{
				ViewColumn vc = null;
				if (leftExpression._refColumn != null)
				{
					vc = leftExpression._refColumn.Column as ViewColumn;
				}

				if (vc != null)
				{
					throw new ViewColumnException(parent, SR.Key_ParametersNotMatchingParameterType(binding.ItemProperty.Entity.ClrFullTypeName, operation.ToString(), binding.DisplayName, binding.ItemProperty.Name));
				}

				Project.Throw(parent.Project, new CodeFluentException(parent, SR.Key_ParametersNotMatchingParameterType(binding.ItemProperty.Entity.ClrFullTypeName, operation.ToString(), binding.DisplayName, binding.ItemProperty.Name)));
				return null;
			}

			ProcedureExpressionStatement expReturned = null;

			foreach (ProcedureExpressionStatement prstExpression in rightExpressions.Expressions)
			{
				// Any Null function in the right list collapses the result to null.
				if (prstExpression.Function == ProcedureFunctionType.Null)
				{
					// always null
					return null;
				}

				if (expReturned == null)
				{
					// Each comparison reuses the same left operand node. Every construction
					// re-parents that node to the newest comparison.
					expReturned = new ProcedureExpressionStatement(parent, operation, leftExpression, prstExpression);
				}
				else
				{
					expReturned = new ProcedureExpressionStatement(parent, ProcedureOperationType.And, expReturned, new ProcedureExpressionStatement(parent, operation, leftExpression, prstExpression));
				}
			}

			return expReturned;
		}

		#endregion // #endregion Next Gen Methods

		
		public static ProcedureExpressionStatement CreateColumnEquals(ProcedureStatement parent, Constraint constraint, TableRef columnsTableRef, TableRef referencedColumnsTableRef)
		{
            // Unpacks the constraint's column and referenced-column collections, together with
            // their table references, and delegates to the overload below.
            if (constraint == null)
            {
                throw new ArgumentNullException(SR.Key_ConstraintIsNull());
            }

            return CreateColumnEquals(parent, constraint.Columns, columnsTableRef, constraint.ReferencedColumns, referencedColumnsTableRef);
		}

        /// <summary>
        /// Pairs columns[i] with referencedColumns[i] by position. Example: columns (X, Y) and
        /// referenced columns (X2, Y2) give And(X = X2, Y = Y2). With three pairs the result is
        /// And(And(eq1, eq2), eq3). Empty collections return null.
        /// </summary>
        public static ProcedureExpressionStatement CreateColumnEquals(ProcedureStatement parent, ColumnCollection columns, TableRef columnsTableRef, ColumnCollection referencedColumns, TableRef referencedColumnsTableRef)
        {
			if (parent == null)
			{
                throw new ArgumentNullException(nameof(parent));
			}

            if (columns == null)
            {
                throw new ArgumentNullException(SR.Key_ColumnCollectionIsNull());
            }

            if (referencedColumns == null)
            {
                throw new ArgumentNullException(SR.Key_ReferencedColumnCollectionIsNull());
            }

			// Positional pairing needs equal counts, so a mismatch is rejected before any node is
			// built.
			if (columns.Count != referencedColumns.Count)
			{
				throw new ArgumentException(SR.Key_ColumnCollectionsMismatch(), SR.Key_ReferencedColumnCollectionIsNull());
			}

            ProcedureExpressionStatement expRet = null;

			for (int i = 0; i < columns.Count; i++)
			{ // couldn't be in join clause because of potential multiple same name table joins

                // The two-operand constructor fixes the operation to Equals. Each column is
                // wrapped with its own table reference, so two joins of the same table stay
                // distinct.
                ProcedureExpressionStatement expEquals = new ProcedureExpressionStatement(
                                                parent,
                                                new ProcedureExpressionStatement(parent, new TableRefColumn(columns[i], columnsTableRef)),
                                                new ProcedureExpressionStatement(parent, new TableRefColumn(referencedColumns[i], referencedColumnsTableRef))
                                                );

                if (expRet == null)
                {
                    expRet = expEquals;
                }
                else
                {
                    expRet = new ProcedureExpressionStatement(
												parent,
                                                ProcedureOperationType.And,
                                                expRet,
                                                expEquals
                                                );
                }
			}

			return expRet;
        }

		/// <summary>
		/// For each parameter, a matching column is looked up through the column bound to that
		/// parameter. Each parameter must have a non-null Column. Empty parameters return null.
		/// </summary>
		public static ProcedureExpressionStatement CreateColumnEquals(ProcedureStatement parent, ColumnCollection columns, ParameterCollection parameters)
		{
			if (parent == null)
			{
                throw new ArgumentNullException(nameof(parent));
			}

			if (columns == null)
			{
				throw new ArgumentNullException(SR.Key_ColumnCollectionIsNull());
			}

			if (parameters == null)
			{
				throw new ArgumentNullException(SR.Key_ParametersIsNull());
			}

			ProcedureExpressionStatement expRet = null;

			foreach (Parameter pParameter in parameters)
			{
				Column cColumn = null;

				foreach (Column c1 in columns)
				{
					// First pass: both the key property and the property must be equivalent and
					// non-null.
					if (Property.IsEquivalent(c1.KeyProperty, pParameter.Column.KeyProperty) &&
						c1.KeyProperty != null &&
						Property.IsEquivalent(c1.Property, pParameter.Column.Property) &&
						c1.Property != null)
					{
						cColumn = c1;
						break;
					}
				}

				if (cColumn == null)
				{
					// Second pass relaxes the match to the key property only. The first hit in
					// column order wins.
					foreach (Column c1 in columns)
					{
						if (Property.IsEquivalent(c1.KeyProperty, pParameter.Column.KeyProperty) &&
							c1.KeyProperty != null)
						{
							cColumn = c1;
							break;
						}
					}
				}

				// A parameter with no matching column in either pass is treated as an internal
				// error.
				if (cColumn == null)
				{
					throw new CodeFluentInternalException();
				}

				// The column is wrapped without a table reference.
				ProcedureExpressionStatement expEquals = new ProcedureExpressionStatement(
												parent,
												new ProcedureExpressionStatement(parent, new TableRefColumn(cColumn)),
												new ProcedureExpressionStatement(parent, pParameter)
												);

				if (expRet == null)
				{
					expRet = expEquals;
				}
				else
				{
					expRet = new ProcedureExpressionStatement(
                                                parent,
                                                ProcedureOperationType.And,
												expRet,
                                                expEquals
                                                );
				}
			}

			return expRet;
		}

		/// <exception cref="ArgumentNullException"><paramref name="parent"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="table"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="procedure"/> is <c>null</c>.</exception>
		/// <exception cref="CodeFluentInternalException">An internal error has been detected.</exception>
		internal static ProcedureExpressionStatement CreateRelationKeyWhere(int indent, ProcedureStatement parent, Table table, TableRef tableRef, Procedure procedure)
		{
			if (parent == null)
			{
				throw new ArgumentNullException(nameof(parent));
			}

			if (table == null)
			{
				throw new ArgumentNullException(SR.Key_TableIsNull());
			}

			if (procedure == null)
			{
				throw new ArgumentNullException(SR.Key_ProcedureIsNull());
			}

			ProcedureExpressionStatement expRet = null;

			// Only relation-key columns that have a key parameter produce an equality. Columns
			// without one are skipped, but if none produce one at all, an internal error is
			// raised.
			for (int i = 0; i < table.RelationKeyColumns.Count; i++)
			{
				Column cColumn = (Column)table.RelationKeyColumns[i];
				Parameter pParameter = procedure.Parameters.GetKeyParameter(cColumn, true);

				if (pParameter != null)
				{
					ProcedureExpressionStatement expEquals = new ProcedureExpressionStatement(
													parent,
													new ProcedureExpressionStatement(parent, new TableRefColumn(cColumn, tableRef)),
													new ProcedureExpressionStatement(parent, pParameter)
													);

					if (expRet == null)
					{
						expRet = expEquals;
					}
					else
					{
						expRet = new ProcedureExpressionStatement(
                                                    parent,
                                                    ProcedureOperationType.And,
													expRet,
														expEquals
														);
					}
				}
			}

			if (expRet == null)
			{
				throw new CodeFluentInternalException();
			}

			return expRet;
		}

		public static ProcedureExpressionStatement CreateRelatedEntityRelationPrimaryKeyWhere(ProcedureStatement parent, Table table, TableRef tableRef, Procedure procedure)
		{
			if (parent == null)
			{
				throw new ArgumentNullException(nameof(parent));
			}

			if (table == null)
			{
				throw new ArgumentNullException(SR.Key_TableIsNull());
			}

			if (procedure == null)
			{
				throw new ArgumentNullException(SR.Key_ProcedureIsNull());
			}

			// This factory requires the table to belong to a relation.
			if (table.Relation == null)
			{
				throw new ArgumentException(null, SR.Key_TableIsNull());
			}

            ProcedureExpressionStatement expRet = null;
			// Iterates the related-key columns rather than the relation-key columns. Skipped
			// columns and the empty-result error follow the same rules as CreateRelationKeyWhere.
			for (int i = 0; i < table.RelationRelatedKeyColumns.Count; i++)
			{
				Column cColumn = (Column)table.RelationRelatedKeyColumns[i];
				Parameter pParameter = procedure.Parameters.GetKeyParameter(cColumn, true);

                if (pParameter != null)
                {
                    ProcedureExpressionStatement expEquals = new ProcedureExpressionStatement(
                                                    parent,
                                                    new ProcedureExpressionStatement(parent, new TableRefColumn(cColumn, tableRef)),
                                                    new ProcedureExpressionStatement(parent, pParameter)
                                                    );

                    if (expRet == null)
                    {
                        expRet = expEquals;
                    }
                    else
                    {
                        expRet = new ProcedureExpressionStatement(
                                                    parent,
                                                    ProcedureOperationType.And,
                                                    expRet,
                                                        expEquals
                                                        );
                    }
                }
			}

            if (expRet == null)
            {
                throw new CodeFluentInternalException();
            }

			return expRet;
		}

		public static ProcedureExpressionStatement CreateRelationPrimaryKeyWhere(ProcedureStatement parent, Table table, TableRef tableRef, Procedure procedure)
		{
			if (parent == null)
			{
				throw new ArgumentNullException(nameof(parent));
			}

			if (table == null)
			{
				throw new ArgumentNullException(SR.Key_TableIsNull());
			}

			if (procedure == null)
			{
				throw new ArgumentNullException(SR.Key_ProcedureIsNull());
			}

            ProcedureExpressionStatement expRet = null;

			// Columns and parameters are paired by index with RelationRelatedKeyParameters, so
			// that parameter list must be at least as long as the column list.
			for (int i = 0; i < table.RelationRelatedKeyColumns.Count; i++)
			{
				Column cColumn = (Column)table.RelationRelatedKeyColumns[i];
				Parameter pParameter = (Parameter)procedure.RelationRelatedKeyParameters[i];

				ProcedureExpressionStatement expEquals = new ProcedureExpressionStatement(
												parent,
												new ProcedureExpressionStatement(parent, new TableRefColumn(cColumn, tableRef)),
												new ProcedureExpressionStatement(parent, pParameter)
												);

				if (expRet == null)
				{
					expRet = expEquals;
				}
				else
				{
					expRet = new ProcedureExpressionStatement(
                                                    parent,
                                                    ProcedureOperationType.And,
													expRet,
                                                    expEquals
                                                    );
				}
			}

			// Relation-key equalities are appended to the same And chain after the related-key
			// ones. The result is null only if both loops add nothing, and no exception is raised
			// for that case.
			for (int i = 0; i < table.RelationKeyColumns.Count; i++)
			{
				Column cColumn = (Column)table.RelationKeyColumns[i];
				// Indexed pairing here too, against RelationKeyParameters.
				Parameter pParameter = (Parameter)procedure.RelationKeyParameters[i];

				// A nullable key parameter (the relation delete's) is left out here; the delete adds
				// its equality only where the parameter is set.
				if (pParameter.IsNullable)
				{
					continue;
				}

				ProcedureExpressionStatement expEquals = new ProcedureExpressionStatement(
												parent,
												new ProcedureExpressionStatement(parent, new TableRefColumn(cColumn, tableRef)),
												new ProcedureExpressionStatement(parent, pParameter)
												);

				if (expRet == null)
				{
					expRet = expEquals;
				}
				else
				{
					expRet = new ProcedureExpressionStatement(
                                                    parent,
                                                    ProcedureOperationType.And,
													expRet,
                                                    expEquals
                                                    );
				}
			}

			return expRet;
		}

		public static ProcedureExpressionStatement CreatePrimaryKeyWhere(ProcedureStatement parent, Table table, TableRef tableRef, Procedure procedure, bool partial)
		{
			// Relation tables use the relation key form. Any other table uses the entity primary
			// key form, which honours partial.
			if (table.Relation != null)
			{
				return CreateRelationPrimaryKeyWhere(parent, table, tableRef, procedure);
			}

			return CreateEntityPrimaryKeyWhere(parent, table, tableRef, procedure, partial);
		}

		#region CreateEntityRelationPrimaryKeyWhere

		/// <exception cref="CodeFluentInternalException">An internal error has been detected.</exception>
		internal static ProcedureExpressionStatement CreateEntityRelationPrimaryKeyWhere(int indent, ProcedureStatement parent, Relation relation, Entity entity, TableRef tableRef, Procedure procedure)
		{
			// Equalities come from the constraints on the related entity's table that match the
			// symmetric relation. Every column of every matching constraint is paired with its key
			// parameter, skipping columns that have none.
			ProcedureExpressionStatement expRet = null;
			Relation reSymmetric = relation.SymmetricRelation;
			ConstraintCollection conCol = relation.RelatedEntity.Table.Constraints.SearchConstraints(reSymmetric);

			// Finding no matching constraint is an internal error, as is ending with no equality
			// at all.
			if (conCol.Count == 0)
			{
				throw new CodeFluentInternalException();
			}

			foreach (Constraint conConstraint in conCol)
			{
				for (int i = 0; i < conConstraint.Columns.Count; i++)
				{
					Column cColumn = (Column)conConstraint.Columns[i];
					Parameter pParameter = procedure.Parameters.GetKeyParameter(cColumn, true);

					if (pParameter != null)
					{
						ProcedureExpressionStatement expEquals = new ProcedureExpressionStatement(
														parent,
														new ProcedureExpressionStatement(parent, new TableRefColumn(cColumn, tableRef)),
														new ProcedureExpressionStatement(parent, pParameter)
														);

						if (expRet == null)
						{
							expRet = expEquals;
						}
						else
						{
							expRet = new ProcedureExpressionStatement(
                                                        parent,
                                                        ProcedureOperationType.And,
														expRet,
                                                            expEquals
                                                            );
						}
					}
				}

			}

			if (expRet == null)
			{
				throw new CodeFluentInternalException();
			}

			return expRet;
		}

		internal static ProcedureExpressionStatement CreateRelatedPropertyWhere(ProcedureWithJoinsStatement statement, Relation relation, Procedure procedure)
		{
			// Public entry point. It throws an internal error when no condition can be built.
			return CreateRelatedPropertyWhere(statement, relation, procedure, true);
		}

        private static ProcedureExpressionStatement CreateRelatedPropertyWhere(ProcedureWithJoinsStatement statement, Relation relation, Procedure procedure, bool throwOnFailure)
        {
            // An unspecified related property cannot give any columns. It throws or returns null
            // depending on throwOnFailure.
            if (relation.RelatedProperty.IsUnspecified)
            {
                if (throwOnFailure)
                {
                    throw new CodeFluentInternalException();
                }

                return null;
            }

            ProcedureExpressionStatement expRet = null;

            foreach (Column c in relation.RelatedProperty.Columns)
            {
                // Each related-property column with a key parameter adds column = parameter. The
                // column is wrapped without a table reference.
                Parameter prmParameter = procedure.Parameters.GetKeyParameter(c, false);

                if (prmParameter != null)
                {
                    ProcedureExpressionStatement expEquals = new ProcedureExpressionStatement(
                                                    statement,
                                                    new ProcedureExpressionStatement(statement, new TableRefColumn(c, null)),
                                                    new ProcedureExpressionStatement(statement, prmParameter)
                                                    );

                    if (expRet == null)
                    {
                        expRet = expEquals;
                    }
                    else
                    {
                        expRet = new ProcedureExpressionStatement(
                                                    statement,
                                                    ProcedureOperationType.And,
                                                    expRet,
                                                        expEquals
                                                        );
                    }
                }
            }

            // When no column has a parameter, the method falls back to equalities against a joined
            // table, taken from the statement's joins.
            if (expRet == null)
            {
                // try to get equals to foreign table instead:
                expRet = CreateJoinedRelatedPropertyWhere(statement, statement.Joins, relation);
            }

            // A self relation whose symmetric relation has a different full name is retried once
            // with that symmetric relation. The retry passes throwOnFailure false, so only this
            // call decides whether to throw.
            if (expRet == null && relation.IsSelf && relation.SymmetricRelation != null && relation.SymmetricRelation.FullName != relation.FullName)
            {
                expRet = CreateRelatedPropertyWhere(statement, relation.SymmetricRelation, procedure, false);
            }

            if (expRet == null)
            {
                if (throwOnFailure)
                {
                    throw new CodeFluentInternalException();
                }
            }

            return expRet;
        }
		
		private static ProcedureExpressionStatement CreateJoinedRelatedPropertyWhere(ProcedureStatement parent, ProcedureStatementCollection joins, Relation relation)
        {
			ProcedureExpressionStatement expWhere = null;

			// Each join is searched for one carrying the symmetric relation's constraints.
			// Related-property columns are matched by name in that join's referenced table.
			foreach (ProcedureJoinStatement pjs in joins)
			{
				ProcedureJoinStatement pjsEntity = pjs.FindJoinWithConstraint(relation.SymmetricRelation.Constraints);
				if (pjsEntity != null)
				{
					foreach (Column cColumn in relation.RelatedProperty.Columns)
					{
                        Column cEntityColumn = pjsEntity.ReferencedTable.Columns[cColumn.Name];
						if (cEntityColumn != null)
						{
							// The joined table's column, qualified by the join's table reference,
							// is compared with the base column, which has no table reference.
							ProcedureExpressionStatement expEquals = new ProcedureExpressionStatement(
								parent,
								new ProcedureExpressionStatement(parent, new TableRefColumn(cEntityColumn, pjsEntity.TableRef)),
								new ProcedureExpressionStatement(parent, new TableRefColumn(cColumn))
								);

							if (expWhere == null)
							{
								expWhere = expEquals;
							}
							else
							{
								expWhere = new ProcedureExpressionStatement(
									parent,
									ProcedureOperationType.And,
									expWhere,
									expEquals
									);
							}
						}
					}

					// The first join that produces any equality wins, and later joins are ignored.
					if (expWhere != null)
					{
						break;
					}
				}
			}
			return expWhere;
		}

		#endregion

		/// <exception cref="ArgumentNullException"><paramref name="parent"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="table"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="parameters"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="parameters"/> is empty.</exception>
		public static ProcedureExpressionStatement CreateEntityPrimaryKeyWhere(ProcedureStatement parent, Table table, TableRef tableRef, ParameterCollection parameters, bool partial)
		{
			// A null table reference is allowed here. The other three inputs are checked, and an
			// empty parameter collection is rejected as well.
			if (parent == null)
			{
				throw new ArgumentNullException(nameof(parent));
			}

			if (table == null)
			{
				throw new ArgumentNullException(SR.Key_TableIsNull());
			}

			if (parameters == null)
			{
				throw new ArgumentNullException(SR.Key_ParametersIsNull());
			}

			if (parameters.Count == 0)
			{
				throw new ArgumentException(null, SR.Key_ParametersIsNull());
			}

            ProcedureExpressionStatement expRet = null;

			// Walks the primary key columns in order. With partial true, GetKeyParameter receives
			// false. Key columns without a parameter are skipped, and the result is null if none
			// match. Example: key (Id, Version) where only Id has a parameter gives just Id = @Id.
			for (int i = 0; i < table.PrimaryKey.Columns.Count; i++)
			{
				Column cColumn = (Column)table.PrimaryKey.Columns[i];
                Parameter pParameter = parameters.GetKeyParameter(cColumn, !partial);

                if (pParameter != null)
                {
                    ProcedureExpressionStatement expEquals = new ProcedureExpressionStatement(
                                                    parent,
                                                    new ProcedureExpressionStatement(parent, new TableRefColumn(cColumn, tableRef)),
                                                    new ProcedureExpressionStatement(parent, pParameter)
                                                    );

                    if (expRet == null)
                    {
                        expRet = expEquals;
                    }
                    else
                    {
                        expRet = new ProcedureExpressionStatement(
												parent,
                                                ProcedureOperationType.And,
												expRet,
                                                expEquals
                                                );
                    }
                }
			}

			return expRet;
		}

		public static ProcedureExpressionStatement CreateConstraintWhere(ProcedureStatement parent, Table table, TableRef tableRef, ParameterCollection parameters, Constraint constraint, bool partial)
		{
			if (parent == null)
			{
				throw new ArgumentNullException(nameof(parent));
			}

			if (table == null)
			{
				throw new ArgumentNullException(SR.Key_TableIsNull());
			}

			if (parameters == null)
			{
				throw new ArgumentNullException(SR.Key_ParametersIsNull());
			}

			if (parameters.Count == 0)
			{
				throw new ArgumentException(null, SR.Key_ParametersIsNull());
			}

			if (constraint == null)
			{
				throw new ArgumentNullException(SR.Key_ConstraintIsNull());
			}

			ProcedureExpressionStatement expRet = null;

			// The same pattern as the primary key factory, but over the given constraint's
			// columns.
			for (int i = 0; i < constraint.Columns.Count; i++)
			{
				Column cColumn = (Column)constraint.Columns[i];
                Parameter pParameter = parameters.GetKeyParameter(cColumn, !partial);

                if (pParameter != null)
                {
                    ProcedureExpressionStatement expEquals = new ProcedureExpressionStatement(
                                                    parent,
                                                    new ProcedureExpressionStatement(parent, new TableRefColumn(cColumn, tableRef)),
                                                    new ProcedureExpressionStatement(parent, pParameter)
                                                    );

                    if (expRet == null)
                    {
                        expRet = expEquals;
                    }
                    else
                    {
                        expRet = new ProcedureExpressionStatement(
                                                    parent,
                                                    ProcedureOperationType.And,
                                                    expRet,
                                                        expEquals
                                                        );
                    }
                }
			}

            return expRet;
		}

		/// <exception cref="ArgumentNullException"><paramref name="parent"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="procedure"/> is <c>null</c>.</exception>
		public static ProcedureExpressionStatement CreateEntityPrimaryKeyWhere(ProcedureStatement parent, Table table, TableRef tableRef, Procedure procedure, bool partial)
		{
			if (parent == null)
			{
				throw new ArgumentNullException(nameof(parent));
			}

			if (procedure == null)
			{
				throw new ArgumentNullException(SR.Key_ProcedureIsNull());
			}

			// Delegates with the procedure's entity primary key parameters. A null table is caught
			// by the overload it calls.
			return ProcedureExpressionStatement.CreateEntityPrimaryKeyWhere(parent, table, tableRef, procedure.EntityPrimaryKeyParameters, partial);
		}

        #endregion // #endregion Factory methods

        #endregion // #endregion Methods

        #region Properties

        #region Operation

        /// <summary>
        /// Gets or sets the <see cref="ProcedureOperationType"/> of the expression.
        /// </summary>
        /// <value>The <see cref="ProcedureOperationType"/> of the expression.</value>
        [ModelLevel(ModelLevel.Standard)]
        [Category("Persistence")]
		[DisplayName("Operation")]
		public ProcedureOperationType Operation
		{
			get
			{
				return this._operation;
			}

			set
			{
				// Runs only when the value actually changes. Validation then uses the stored
				// Parent and walks up through the ancestors.
				if (this._operation != value)
				{
					this._operation = value;
					this.ValidateOperation(null, this.Operation);
				}
			}
		}

        #endregion

		#region LeftExpression

        /// <summary>
        /// Gets or sets the left <see cref="ProcedureExpressionStatement"/>.
        /// </summary>
        /// <value>The left <see cref="ProcedureExpressionStatement"/>.</value>
        [ModelLevel(ModelLevel.Standard)]
        [Category("Persistence")]
		[DisplayName("Left Expression")]
		public ProcedureExpressionStatement LeftExpression
		{
			get
			{
				return this._leftExpression;
			}

			set
			{
				// Unlike the constructors, this setter neither re-parents the new operand nor
				// converts literals or default functions. It only revalidates.
				if (this._leftExpression != value)
				{
					this._leftExpression = value;
					this.ValidateOperation(null, this.Operation);
				}
			}
		}

		#endregion

		#region RightExpression

        /// <summary>
        /// Gets or sets the right <see cref="ProcedureExpressionStatement"/>.
        /// </summary>
        /// <value>The right <see cref="ProcedureExpressionStatement"/>.</value>
        [ModelLevel(ModelLevel.Standard)]
        [Category("Persistence")]
		[DisplayName("Right Expression")]
		public ProcedureExpressionStatement RightExpression
		{
			get
			{
				return this._rightExpression;
			}

			set
			{
				// Same behaviour as LeftExpression: it revalidates, without re-parenting or
				// converting.
				if (this._rightExpression != value)
				{
					this._rightExpression = value;
					this.ValidateOperation(null, this.Operation);
				}
			}
		}

		#endregion

		#region Column

        /// <summary>
        /// Gets or sets the <see cref="TableRefColumn"/> for this <see cref="ProcedureExpressionStatement"/>.
        /// </summary>
        /// <value>The <see cref="TableRefColumn"/> for this <see cref="ProcedureExpressionStatement"/>.</value>
        [ModelLevel(ModelLevel.Standard)]
        [Category("Persistence")]
		[DisplayName("Column")]
		public TableRefColumn RefColumn
		{
			get
			{
				return this._refColumn;
			}

			set
			{
				// Changing the column of a leaf revalidates this node and its ancestors. This
				// leaf's own check then stops early because it has no operand pair.
				if (this._refColumn != value)
				{
					this._refColumn = value;
					this.ValidateOperation(null, this.Operation);
				}
			}
		}

		#endregion

		#region Parameter

        /// <summary>
        /// Gets or sets the <see cref="Parameter"/> for this <see cref="ProcedureExpressionStatement"/>.
        /// </summary>
        /// <value>The <see cref="Parameter"/> for this <see cref="ProcedureExpressionStatement"/>.</value>
        [ModelLevel(ModelLevel.Standard)]
        [Category("Persistence")]
		[DisplayName("Parameter")]
		public Parameter Parameter
		{
			get
			{
				return this._parameter;
			}

			set
			{
				// Revalidates on change, like the other operand-related setters.
				if (this._parameter != value)
				{
					this._parameter = value;
					this.ValidateOperation(null, this.Operation);
				}
			}
		}
		
		#endregion

		#region IsLiteral

        /// <summary>
        /// Gets a value indicating whether the <see cref="ProcedureExpressionStatement"/> is a literal.
        /// </summary>
        /// <value><c>true</c> if <see cref="ProcedureExpressionStatement"/> is a litral; otherwise, <c>false</c>.</value>
        [ModelLevel(ModelLevel.Standard)]
        [Category("Persistence")]
		[DisplayName("Is Literal")]
		public bool IsLiteral
		{
			get
			{
				// Snippet nodes also count as literals, because their text is stored in Literal.
				return this.Literal != null;
			}
		}

		#endregion

		#region Literal

        /// <summary>
        /// Gets or sets the literal value.
        /// </summary>
        /// <value>The literal.</value>
        [ModelLevel(ModelLevel.Standard)]
        [Category("Persistence")]
		[DisplayName("Literal Value")]
		public object Literal
		{
			get
			{
				return this._literal;
			}

			set
			{
				// Assigned without validation or conversion. Setting null turns the node into a
				// non-literal.
				this._literal = value;
			}
		}

		#endregion

        #region Function

        /// <summary>
        /// Plain storage for the function marker. Undefined means the node is not a function node.
        /// Default is replaced by the column default during construction. Null collapses the
        /// multiple-expression factories to null. Snippet makes display show the literal as
        /// $(text).
        /// </summary>
        [ModelLevel(ModelLevel.Standard)]
        [Category("Persistence")]
        [DisplayName("Function")]
        public ProcedureFunctionType Function
        {
            get
            {
                return this._function;
            }

            set
            {
                this._function = value;
            }
        }

        #endregion

        #region IsSearchExpression

        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <param name="indent">The indent.</param>
        public override string GetDisplayName(int indent)
		{
			// Search expressions are wrapped so that the text shows the controlling parameter.
			// Example: for parameter P over the comparison (C Equals P), the result is with (P
			// Condition: (C Equals P)). Without a resolvable parameter it is with ((C Equals P)).
			string strReturn = this.GetExpressionDisplayName(indent);

			if (this.IsSearchExpression)
			{
				Parameter parameter = this.GetSearchExpressionParameter();

				if (parameter != null)
				{
					strReturn = "with (" + parameter.DisplayName + " Condition: " + strReturn + ")";
				}
				else
				{
					strReturn = "with (" + strReturn + ")";
				}
			}

			return strReturn;
		}

        /// <summary>
        /// Gets the display name of the expression itself.
        /// </summary>
        /// <param name="indent">The indent.</param>
        /// <returns>A <see cref="System.String"/> instance.</returns>
		private string GetExpressionDisplayName(int indent)
		{
			// The node's kind is tested in a fixed order: parameter, column, snippet, other
			// functions, null-check operations, literal, and finally composite. A parameter node
			// with a right operand shows name=literal using that operand's Literal.
			if (this._parameter != null)
			{
                if (_rightExpression == null)
                {
				    return this._parameter.DisplayName;
                }
                else
                {
                    return this._parameter.DisplayName + "=" + _rightExpression.Literal;
                }
			}
			else if (this._refColumn != null)
			{
				return this._refColumn.DisplayName;
			}
			else if (Function == ProcedureFunctionType.Snippet)
			{
				return "$(" + Literal + ")";
			}
            else if (Function != ProcedureFunctionType.Undefined)
            {
                return "Function=" + Function;
            }

			string strReturn;

			// Null and empty checks display as Op(left). With no left operand, only the operation
			// name is shown.
			if (_operation == ProcedureOperationType.IsNull ||
				_operation == ProcedureOperationType.IsNotNull ||
				_operation == ProcedureOperationType.IsNullOrEmpty ||
				_operation == ProcedureOperationType.IsNotNullOrEmpty ||
				_operation == ProcedureOperationType.IsEmpty ||
				_operation == ProcedureOperationType.IsNotEmpty)
			{
				if (_leftExpression == null)
					return Operation.ToString();

				return Operation + "(" + _leftExpression.GetDisplayName(indent) + ")";
			}
			else if (this.IsLiteral)
			{
				// Literal formatting depends on the runtime type code. Strings and chars are
				// quoted, DateTime goes between # signs, byte arrays are printed as hex after 0x,
				// and everything else, including LiteralObject, uses ToString.
				TypeCode tcType = Type.GetTypeCode(Literal.GetType());
				switch (tcType)
				{
					case TypeCode.String:
					case TypeCode.Char:
						return "'" + Literal + "'";
					case TypeCode.DateTime:
						return "#" + Literal + "#";
					case TypeCode.Object:
						if (Literal.GetType() == typeof(byte[]))
						{
							return "0x" + ConvertUtilities.ToHexa((byte[])Literal);
						}

						return Literal.ToString();
					default:
						return Literal.ToString();
				}
			}

            // Composite form is (left Op right). With no right operand only the left text is
            // returned, without parentheses. With neither operand the result is null.
            strReturn = null;

            if (_rightExpression != null)
            {
                strReturn = "(";
            }
				
			if (this._leftExpression != null)
			{
				strReturn += this._leftExpression.GetDisplayName(indent);
			}

            if (_rightExpression != null)
            {
                strReturn = strReturn + " " + Operation;
            }
				
			if (this._rightExpression != null)
			{
                strReturn = strReturn + " " + this._rightExpression.GetDisplayName(indent) + ")";
			}

            return strReturn;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is sticky.
        /// </summary>
        /// <value><c>true</c> if this instance is sticky; otherwise, <c>false</c>.</value>
        public virtual bool IsSticky
        {
            get
            {
                // An explicit value wins. Otherwise every operation except And is sticky. Sticky
                // nodes pass their operands' parameters and search flags upward, and an And node
                // does not.
                return (_isSticky != null ? (bool)_isSticky : (Operation != ProcedureOperationType.And));
            }

            set
            {
                _isSticky = value;
            }
        }

        /// <summary>
        /// Gets the expression parameter.
        /// </summary>
        /// <returns>A <see cref="CodeFluent.Model.Persistence.Parameter"/> instance.</returns>
        public virtual Parameter GetExpressionParameter()
        {
            // The lookup order is the explicit override, then this node's own parameter, then, for
            // sticky nodes only, the operands' common parameter. Example: (C = @p) Or (D = @p)
            // gives @p, while (C = @p) Or (D = @q) gives null. A non-sticky And node gives null
            // unless one of the first two applies.
            if (ExpressionParameter != null)
            {
                return ExpressionParameter;
            }

            if (Parameter != null)
            {
                return Parameter;
            }
            
            if (IsSticky)
            {
                Parameter p1 = null;
                if (this._leftExpression != null)
                {
                    p1 = _leftExpression.GetExpressionParameter();
                }

                Parameter p2 = null;
                if (this._rightExpression != null)
                {
                    p2 = _rightExpression.GetExpressionParameter();
                }

                // Two different parameters from the two sides make the result ambiguous, so null
                // is returned.
                if (p2 != null && p1 != null && p2 != p1)
                {
                    return null;
                }

                if (p1 != null)
                {
                    return p1;
                }

                if (p2 != null)
                {
                    return p2;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the search expression parameter.
        /// </summary>
        /// <returns>A <see cref="CodeFluent.Model.Persistence.Parameter"/> instance.</returns>
        public virtual Parameter GetSearchExpressionParameter()
        {
            // Same resolution as GetExpressionParameter, but after the override it returns null
            // unless this node is a search expression. Operands are queried with the search
            // variant, so each must itself qualify.
            if (SearchExpressionParameter != null)
            {
                return SearchExpressionParameter;
            }

            if (!IsSearchExpression)
            {
                return null;
            }

            if (Parameter != null)
            {
                return Parameter;
            }
            
            if (IsSticky)
            {
                Parameter p1 = null;
                if (this._leftExpression != null)
                {
                    p1 = _leftExpression.GetSearchExpressionParameter();
                }

                Parameter p2 = null;
                if (this._rightExpression != null)
                {
                    p2 = _rightExpression.GetSearchExpressionParameter();
                }

                // Conflicting parameters from the two sides give null here as well.
                if (p2 != null && p1 != null && p2 != p1)
                {
                    return null;
                }

                if (p1 != null)
                {
                    return p1;
                }

                if (p2 != null)
                {
                    return p2;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets or sets the search expression parameter.
        /// </summary>
        /// <value>The search expression parameter.</value>
        public Parameter SearchExpressionParameter
        {
            get
            {
                return this._searchExpressionParameter;
            }

            set
            {
                this._searchExpressionParameter = value;
            }
        }

        /// <summary>
        /// Gets or sets the expression parameter.
        /// </summary>
        /// <value>The expression parameter.</value>
        public Parameter ExpressionParameter
        {
            get
            {
                return this._expressionParameter;
            }

            set
            {
                this._expressionParameter = value;
            }
        }

        /// <summary>
        /// Gets or sets the search operation.
        /// </summary>
        /// <value>The search operation.</value>
        public ProcedureOperationType SearchOperation
        {
            get
            {
                return this._searchOperation;
            }

            set
            {
                this._searchOperation = value;
            }
        }

        private ProcedureOperationType _searchOperation;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is search expression.
        /// </summary>
        /// <value><c>true</c> if this instance is search expression; otherwise, <c>false</c>.</value>
        public virtual bool IsSearchExpression
		{
			get
			{
                // A sticky node is a search expression if either operand is one. A node holding a
                // nullable function parameter always is one. Only then does the stored flag
                // decide, so the setter cannot switch off either derived case.
                if (this.IsSticky)
                {
                    if (this._leftExpression != null && _leftExpression.IsSearchExpression)
                    {
                        return true;
                    }

                    if (this._rightExpression != null && _rightExpression.IsSearchExpression)
                    {
                        return true;
                    }
                }

			    // This test runs for every node, sticky or not, so a nullable function parameter
			    // leaf always reports as a search expression.
			    if (this._parameter != null && _parameter.IsFunctionParameter && _parameter.IsNullable)
			    {
				    return true;
                }

				return this._isSearchExpression;
			}

			set
			{
				this._isSearchExpression = value;
			}
		}
			
		#endregion

		#endregion // #endregion Properties

		#region Visitor

        /// <summary>
        /// Visits the specified action.
        /// </summary>
        /// <param name="action">The action.</param>
		public override void Visit<T>(Action<T> action)
		{
			// Pre-order traversal: the base visit comes first, then the whole left subtree, then
			// the right subtree.
			base.Visit<T>(action);

			if (this._leftExpression != null)
			{
				this._leftExpression.Visit<T>(action);
			}

			if (this._rightExpression != null)
			{
				this._rightExpression.Visit<T>(action);
			}
		}

        /// <summary>
        /// Visits the specified action.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <returns>A <see cref="System.Boolean"/> instance.</returns>
		public override bool Visit<T>(Predicate<T> action)
		{
			// Stops at the first false. Later operands are not visited, and false propagates up to
			// the caller.
			if (!base.Visit<T>(action))
			{
				return false;
			}

			if (this._leftExpression != null && !this._leftExpression.Visit<T>(action))
			{
				return false;
			}

			if (this._rightExpression != null && !this._rightExpression.Visit<T>(action))
			{
				return false;
			}

			return true;
		}
		
		#endregion

		#region ProcedureStatement Overrides

        /// <summary>
        /// Creates the new procedure statement.
        /// </summary>
        /// <param name="parent">The parent <see cref="ProcedureStatement"/>.</param>
        /// <returns>A <see cref="CodeFluent.Model.Persistence.ProcedureExpressionStatement"/> instance.</returns>
		public override ProcedureStatement CreateNew(ProcedureStatement parent)
		{
            // Produces an empty node of this type under the given parent, for use by the base
            // cloning logic.
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            return new ProcedureExpressionStatement(parent);
        }

        /// <summary>
        /// Creates the new procedure statement.
        /// </summary>
        /// <param name="view">The parent <see cref="View"/>.</param>
        /// <returns>A <see cref="CodeFluent.Model.Persistence.ProcedureExpressionStatement"/> instance.</returns>
        public override ProcedureStatement CreateNew(View view)
        {
            // View-rooted counterpart, producing an empty node attached to the view.
            if (view == null)
            {
                throw new ArgumentNullException("view");
            }

            return new ProcedureExpressionStatement(view);
        }

        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="deep">if set to <c>true</c> [deep].</param>
		public override void CopyTo(ProcedureStatement parent, bool deep)
		{
			// The argument is the destination node, not its parent. It is cast to this type, so
			// passing any other statement type throws InvalidCastException. Operands are cloned
			// with the destination as their parent.
			if (parent == null)
			{
				throw new ArgumentNullException(nameof(parent));
			}

			base.CopyTo(parent, deep);

			ProcedureExpressionStatement pesDest = (ProcedureExpressionStatement)parent;

			pesDest._refColumn = this._refColumn;
            pesDest.Function = this.Function;
            
			if (this._leftExpression != null)
			{
				pesDest._leftExpression = (ProcedureExpressionStatement)this._leftExpression.Clone(parent, deep);
			}

			pesDest.Literal = this.Literal;
			pesDest._operation = this._operation;
			pesDest._parameter = this._parameter;
            // Unlike Copy, this also carries the stored search flag. Stickiness and the two
            // parameter overrides are still not copied.
            pesDest._isSearchExpression = this._isSearchExpression;

			if (this._rightExpression != null)
			{
				pesDest._rightExpression = (ProcedureExpressionStatement)this._rightExpression.Clone(parent, deep);
			}
		}

        #endregion //  #endregion ProcedureStatement Overrides

        #region DOM Overrides

        /// <summary>
        /// Traces the specified writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void Trace(IndentedTextWriter writer)
        {
            // The header line names the type and adds Operation and Function only when they are
            // not Undefined. Details and operands follow, one indent deeper. Every Indent
            // increment is paired with a decrement, so the writer ends at its starting level.
            writer.Write("Statement ");
            writer.Write(GetType().Name);

            if (_operation != ProcedureOperationType.Undefined)
            {
                writer.Write(" Operation=" + _operation);
            }

            if (Function != ProcedureFunctionType.Undefined)
            {
                writer.Write(" Function=" + Function);
            }

            writer.WriteLine();

            writer.Indent++;

            if (Literal != null)
            {
                // The literal's CLR type is printed alongside its value, which distinguishes, for
                // example, the string '5' from the int 5.
                writer.WriteLine("Literal (" + Literal.GetType().FullName + ")='" + Literal + "'");
            }
            
            if (_refColumn != null)
            {
                writer.WriteLine("Column=" + _refColumn.DisplayName);
            }

            if (_parameter != null)
            {
                writer.WriteLine("Parameter=" + _parameter.DisplayName);
            }

            if (this._leftExpression != null)
            {
                writer.WriteLine("Left Expression");

                // Operand subtrees get an extra indent under their label, so nested expressions
                // trace as a tree.
                writer.Indent++;
                this._leftExpression.Trace(writer);
                writer.Indent--;
            }

            if (this._rightExpression != null)
            {
                writer.WriteLine("Right Expression");

                writer.Indent++;
                this._rightExpression.Trace(writer);
                writer.Indent--;
            }

            writer.Indent--;
        }

        #endregion // #endregion DOM Overrides

        #region LiteralObject

        /// <summary>
        /// A private wrapper whose ToString returns the text unchanged. Because its type code is
        /// Object, display prints it raw instead of quoting it. Only CreateLiteral creates it.
        /// </summary>
        private class LiteralObject
        {
            private readonly string _text;

            public LiteralObject(string text)
            {
                _text = text;
            }

            public override string ToString()
            {
                return _text;
            }
        }

        #endregion // #endregion LiteralObject
    }

	#endregion // #endregion ProcedureExpressionStatement
}
