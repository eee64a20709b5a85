/*
 * Wraps one optional expression so that it can stand on its own as a code element.
 */
using SytaRa.License;
namespace GalreTo.Model
{
    internal class ExpressionHolderCodeElement : CodeElement
    {
        private ExpressionCodeElement _expression;

        internal ExpressionHolderCodeElement(ExpressionCodeElement expression)
        {
            Expression = expression;
        }

        public ExpressionCodeElement Expression
        {
            get
            {
                return _expression;
            }
            private set
            {
                _expression = value;
            }
        }

        public override string DisplayName
        {
            get
            {
                // Without an expression the display name is an empty string, not the null returned
                // by the base class.
                if (Expression != null)
                {
                    return Expression.DisplayName;
                }
                return string.Empty;
            }
        }
    }
}
