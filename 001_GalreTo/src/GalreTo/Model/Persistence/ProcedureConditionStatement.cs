using GalreTo.Model.Common.Design;
using System;
using System.CodeDom.Compiler;
using System.Reflection;

namespace GalreTo.Model.Persistence
{
    /// <summary>
    /// Represent an expression with an operator.<br/>
    /// To evaluated if a condition is true.
    /// </summary>
    public class ProcedureConditionStatement : ProcedureExpressionStatement
    {
        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="parent">The parent (cannot be null).</param>
        /// <param name="operation">The operation type.</param>
        /// <param name="leftExpression">The left expression.</param>
        /// <param name="rightExpression">The right expression.</param>
        public ProcedureConditionStatement(ProcedureStatement parent, ProcedureOperationType operation, ProcedureExpressionStatement leftExpression, ProcedureExpressionStatement rightExpression)
            : base(parent, operation, leftExpression, rightExpression)
        {
            // A condition holds only comparison operators; And/Or throw. The base constructor has
            // already run by this point.
            if (operation == ProcedureOperationType.And || operation == ProcedureOperationType.Or)
            {
                throw new ArgumentOutOfRangeException("operation");
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="parent">The parent (cannot be null).</param>
        /// <param name="operation">The operation type.</param>
        public ProcedureConditionStatement(ProcedureStatement parent, ProcedureOperationType operation)
            : base(parent, (object)operation)
        {
            // This form carries no operands, only the operator; the And/Or rule still applies.
            if (operation == ProcedureOperationType.And || operation == ProcedureOperationType.Or)
            {
                throw new ArgumentOutOfRangeException(global::SytaRa.License.Handler.GetValue<string>(2236, Assembly.GetExecutingAssembly()));
            }
        }
        
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="view">The view (cannot be null).</param>
        /// <param name="operation">The operation type.</param>
        /// <param name="leftExpression">The left expression.</param>
        /// <param name="rightExpression">The right expression.</param>
        public ProcedureConditionStatement(View view, ProcedureOperationType operation, ProcedureExpressionStatement leftExpression, ProcedureExpressionStatement rightExpression)
            : base(view, operation, leftExpression, rightExpression)
        {
            // Same operator rule as the parent-based constructor.
            if (operation == ProcedureOperationType.And || operation == ProcedureOperationType.Or)
            {
                throw new ArgumentOutOfRangeException("operation");
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="view">The view (cannot be null).</param>
        /// <param name="operation">The operation type.</param>
        public ProcedureConditionStatement(View view, ProcedureOperationType operation)
            : base(view, (object)operation)
        {
            // Same operator rule, with no operands.
            if (operation == ProcedureOperationType.And || operation == ProcedureOperationType.Or)
            {
                throw new ArgumentOutOfRangeException(global::SytaRa.License.Handler.GetValue<string>(2236, Assembly.GetExecutingAssembly()));
            }
        }

        #endregion

        #region Static methods

        /// <summary>
        /// Create an instance of <see cref="ProcedureConditionStatement"/> that compares a parameter with a number.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="parameter">The <see cref="Parameter"/>.</param>
        /// <param name="number">The number.</param>
        /// <returns>An instance of <see cref="ProcedureConditionStatement"/>.</returns>
        public static ProcedureConditionStatement CreateEquals(ProcedureStatement parent, Parameter parameter, int number)
        {
            if (null == parent)
            {
                throw new ArgumentNullException(global::SytaRa.License.Handler.GetValue<string>(1867, Assembly.GetExecutingAssembly()));
            }
            if (null == parameter)
            {
                throw new ArgumentNullException(global::SytaRa.License.Handler.GetValue<string>(2631, Assembly.GetExecutingAssembly()));
            }

            // Both operands are created with parent as their parent, not with the new condition.
            return new ProcedureConditionStatement(parent, ProcedureOperationType.Equals, new ProcedureExpressionStatement(parent, parameter), new ProcedureExpressionStatement(parent, number));
        }

        /// <summary>
        /// Create an instance of <see cref="ProcedureConditionStatement"/> that compares a column with a parameter.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="column">The column.</param>
        /// <param name="parameter">The parameter.</param>
        /// <returns>An instance of <see cref="ProcedureConditionStatement"/>.</returns>
        public static ProcedureConditionStatement CreateEquals(ProcedureStatement parent, TableRefColumn column, Parameter parameter)
        {
            if (null == parent)
            {
                throw new ArgumentNullException(global::SytaRa.License.Handler.GetValue<string>(1867, Assembly.GetExecutingAssembly()));
            }
            if (null == column)
            {
                throw new ArgumentNullException(global::SytaRa.License.Handler.GetValue<string>(1712, Assembly.GetExecutingAssembly()));
            }
            if (null == parameter)
            {
                throw new ArgumentNullException(global::SytaRa.License.Handler.GetValue<string>(2631, Assembly.GetExecutingAssembly()));
            }

            return new ProcedureConditionStatement(parent, ProcedureOperationType.Equals, new ProcedureExpressionStatement(parent, column), new ProcedureExpressionStatement(parent, parameter));
        }

        /// <summary>
        /// Create an instance of <see cref="ProcedureConditionStatement"/> that tests if a parameter is NULL.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="parameter">The parameter.</param>
        /// <returns>An instance of <see cref="ProcedureConditionStatement"/>.</returns>
        public static ProcedureConditionStatement CreateIsNull(ProcedureStatement parent, Parameter parameter)
        {
            if (null == parent)
            {
                throw new ArgumentNullException(global::SytaRa.License.Handler.GetValue<string>(1867, Assembly.GetExecutingAssembly()));
            }
            if (null == parameter)
            {
                throw new ArgumentNullException(global::SytaRa.License.Handler.GetValue<string>(2631, Assembly.GetExecutingAssembly()));
            }

            // Is with the Null function is used instead of Equals, since an SQL equality against
            // NULL is never true.
            return new ProcedureConditionStatement(parent, ProcedureOperationType.Is, new ProcedureExpressionStatement(parent, parameter), new ProcedureExpressionStatement(parent, ProcedureFunctionType.Null));
        }
        
        /// <summary>
        /// Create an instance of <see cref="ProcedureConditionStatement"/> that tests if a column is NULL.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="column">The column.</param>
        /// <returns>An instance of <see cref="ProcedureConditionStatement"/>.</returns>
        public static ProcedureConditionStatement CreateIsNull(ProcedureStatement parent, TableRefColumn column)
        {
            if (null == parent)
            {
                throw new ArgumentNullException(global::SytaRa.License.Handler.GetValue<string>(1867, Assembly.GetExecutingAssembly()));
            }
            if (null == column)
            {
                throw new ArgumentNullException(global::SytaRa.License.Handler.GetValue<string>(1712, Assembly.GetExecutingAssembly()));
            }

            return new ProcedureConditionStatement(parent, ProcedureOperationType.Is, new ProcedureExpressionStatement(parent, column), new ProcedureExpressionStatement(parent, ProcedureFunctionType.Null));
        }

        /// <summary>
        /// Create an instance of <see cref="ProcedureConditionStatement"/> that tests if an expression is not NULL.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="expression">The parameter.</param>
        /// <returns>An instance of <see cref="ProcedureConditionStatement"/>.</returns>
        public static ProcedureConditionStatement CreateIsNotNull(ProcedureStatement parent, ProcedureExpressionStatement expression)
        {
            if (null == parent)
            {
                throw new ArgumentNullException(global::SytaRa.License.Handler.GetValue<string>(1867, Assembly.GetExecutingAssembly()));
            }
            if (null == expression)
            {
                throw new ArgumentNullException(global::SytaRa.License.Handler.GetValue<string>(3411, Assembly.GetExecutingAssembly()));
            }

            // The caller's expression is used as the left operand without copying it.
            return new ProcedureConditionStatement(parent, ProcedureOperationType.IsNot, expression, new ProcedureExpressionStatement(parent, ProcedureFunctionType.Null));
        }

        /// <summary>
        /// Create an instance of <see cref="ProcedureConditionStatement"/> that tests if a parameter is not NULL.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="parameter">The parameter.</param>
        /// <returns>An instance of <see cref="ProcedureConditionStatement"/>.</returns>
        public static ProcedureConditionStatement CreateIsNotNull(ProcedureStatement parent, Parameter parameter)
        {
            if (null == parent)
            {
                throw new ArgumentNullException(global::SytaRa.License.Handler.GetValue<string>(1867, Assembly.GetExecutingAssembly()));
            }
            if (null == parameter)
            {
                throw new ArgumentNullException(global::SytaRa.License.Handler.GetValue<string>(2631, Assembly.GetExecutingAssembly()));
            }

            return new ProcedureConditionStatement(parent, ProcedureOperationType.IsNot, new ProcedureExpressionStatement(parent, parameter), new ProcedureExpressionStatement(parent, ProcedureFunctionType.Null));
        }

        /// <summary>
        /// Create an instance of <see cref="ProcedureConditionStatement"/> that tests if the <see cref="ProcedureFunctionType.RowCount"/> is equal to 0.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <returns>An instance of <see cref="ProcedureConditionStatement"/>.</returns>
        public static ProcedureConditionStatement CreateRowCountTest(ProcedureStatement parent)
        {
            if (null == parent)
            {
                throw new ArgumentNullException(global::SytaRa.License.Handler.GetValue<string>(1867, Assembly.GetExecutingAssembly()));
            }

            // RowCount equal to 0 holds when the preceding statement affected no rows.
            return new ProcedureConditionStatement(parent, ProcedureOperationType.Equals, new ProcedureExpressionStatement(parent, ProcedureFunctionType.RowCount), new ProcedureExpressionStatement(parent, 0));
        }

        /// <summary>
        /// Create an instance of <see cref="ProcedureConditionStatement"/> that tests if the <see cref="ProcedureFunctionType.Error"/> is NOT equal to 0.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <returns>An instance of <see cref="ProcedureConditionStatement"/>.</returns>
        public static ProcedureConditionStatement CreateErrorTest(ProcedureStatement parent)
        {
            if (null == parent)
            {
                throw new ArgumentNullException(global::SytaRa.License.Handler.GetValue<string>(1867, Assembly.GetExecutingAssembly()));
            }

            // The operands are the Error function on the left and 0 on the right. The operator
            // comes from a looked-up integer cast to the enum.
            return new ProcedureConditionStatement(parent, (ProcedureOperationType)global::SytaRa.License.Handler.GetValue<int>(3069, Assembly.GetExecutingAssembly()), new ProcedureExpressionStatement(parent, ProcedureFunctionType.Error), new ProcedureExpressionStatement(parent, 0));
        }

        #endregion

        #region Overrides

        #region CreateNew

        public override ProcedureStatement CreateNew(ProcedureStatement parent)
        {
            if (null == parent)
            {
                throw new ArgumentNullException("parent");
            }

            // Only the operator is carried over; the operands are not copied by CreateNew.
            return new ProcedureConditionStatement(parent, this.Operation);
        }

        public override ProcedureStatement CreateNew(View view)
        {
            if (null == view)
            {
                throw new ArgumentNullException("view");
            }

            return new ProcedureConditionStatement(view, this.Operation);
        }

        #endregion

        #endregion
    }
}
