/*
 * Holds a clause's expression tree and its item collection, as set by the constructor.
 * AddExpression grows the tree: the current root becomes the left child of a new node that joins
 * it to the added node with the given ExpressionType. Any such change raises IsExpressionModified.
 */
namespace GalreTo.Model.Code
{
    internal abstract class QueryClause : QueryItem
    {
        protected QueryClause(QuerySyntaxNode expression, ExpressionItemCollection items, bool option, string name, string text)
            : base(option, name, text)
        {
            Expression = expression;
            Items = items;
        }

        public ExpressionItemCollection Items
        {
            get { return _items; }
            private set { _items = value; }
        }

        public QuerySyntaxNode Expression
        {
            get { return _expression; }
            private set { _expression = value; }
        }

        public bool IsExpressionModified
        {
            get { return _isExpressionModified; }
            private set { _isExpressionModified = value; }
        }

        /// <summary>
        /// Adding A, then B, then C with the same type builds ((A type B) type C), so earlier
        /// expressions sit deeper on the left.
        /// </summary>
        public void AddExpression(QuerySyntaxNode node, ExpressionType type)
        {
            // A null node leaves the tree unchanged and does not set the modified flag.
            if (node == null)
                return;

            if (Expression == null)
                Expression = node;
            else
                Expression = new QuerySyntaxNode(Expression, type, node);

            // Once set, the flag stays true, since nothing in the class clears it.
            IsExpressionModified = true;
        }

        private ExpressionItemCollection _items;
        private QuerySyntaxNode _expression;
        private bool _isExpressionModified;
    }
}
