/*
 * Base for view-bound expression nodes that carry an optional sub-expression, child nodes and a
 * combined flag. Combine folds later expressions into the existing one, building a left-nested
 * chain. It also marks the node, so derived display code can tell combined nodes apart.
 */
namespace GalreTo.Model.CodeEditor
{
    internal abstract class ExpressionNodeBase : ViewBoundElement
    {
        private SyntaxNodeCollection _children;
        private BinaryExpression _expression;
        private bool _isCombined;

        protected ExpressionNodeBase(BinaryExpression expression, SyntaxNodeCollection children, bool isBlock, string blockName, string displaySuffix)
            : base(isBlock, blockName, displaySuffix)
        {
            Expression = expression;
            Children = children;
        }

        /// <summary>
        /// Gets the nesting.
        /// </summary>
        /// <value>The nesting.</value>
        public SyntaxNodeCollection Children
        {
            get { return _children; }
            private set { _children = value; }
        }

        /// <summary>
        /// Gets the expression.
        /// </summary>
        /// <value>The expression.</value>
        public BinaryExpression Expression
        {
            get { return _expression; }
            private set { _expression = value; }
        }

        /// <summary>
        /// Gets a value indicating whether [is combined].
        /// </summary>
        /// <value><c>true</c> if [is combined]; otherwise, <c>false</c>.</value>
        public bool IsCombined
        {
            get { return _isCombined; }
            private set { _isCombined = value; }
        }

        /// <summary>
        /// A null argument is ignored and leaves IsCombined unchanged. Starting empty, Combine(a,
        /// T) stores a and leaves T unused. Then Combine(b, U) gives Binary(a, U, b), and
        /// Combine(c, V) gives Binary(Binary(a, U, b), V, c).
        /// </summary>
        public void Combine(BinaryExpression expression, GalreTo.Model.Code.ExpressionType expressionType)
        {
            if (expression == null)
                return;

            if (Expression == null)
                Expression = expression;
            else
                Expression = new BinaryExpression(Expression, expressionType, expression);

            IsCombined = true;
        }
    }
}
