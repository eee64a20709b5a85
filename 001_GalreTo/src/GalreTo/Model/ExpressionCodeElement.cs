/*
 * Represents an expression as an operator type with optional left and right operands, each itself
 * an expression, and renders that tree recursively into one display string.
 */
using System.Text;
using GalreTo.Model.Code;
using SytaRa.License;
namespace GalreTo.Model
{
    internal class ExpressionCodeElement : CodeElement
    {
        private ExpressionCodeElement _right;
        private ExpressionCodeElement _left;
        private ExpressionType _expressionType;

        internal ExpressionCodeElement(ExpressionCodeElement left, ExpressionType expressionType, ExpressionCodeElement right)
        {
            ExpressionType = expressionType;
            Left = left;
            Right = right;
        }

        public ExpressionCodeElement Right
        {
            get
            {
                return _right;
            }
            private set
            {
                _right = value;
            }
        }

        public ExpressionCodeElement Left
        {
            get
            {
                return _left;
            }
            private set
            {
                _left = value;
            }
        }

        public ExpressionType ExpressionType
        {
            get
            {
                return _expressionType;
            }
            private set
            {
                _expressionType = value;
            }
        }

        /// <summary>
        /// Each expression is wrapped in the same opening and closing texts, fetched through
        /// Handler, that BlockCodeElement puts around parameters. The type is appended as its enum
        /// text. Example: left a, type T, right b gives open, a, space, T, space, b, close. With no
        /// left operand the result is open, T, space, b, close. Nested operands add their own
        /// wrapping.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                StringBuilder builder = new StringBuilder();
                builder.Append(Handler.GetValue<string>(962, System.Reflection.Assembly.GetExecutingAssembly()));
                if (Left != null)
                {
                    builder.Append(Left.DisplayName);
                    builder.Append(" ");
                }
                builder.Append(ExpressionType);
                if (Right != null)
                {
                    builder.Append(" ");
                    builder.Append(Right.DisplayName);
                }
                builder.Append(Handler.GetValue<string>(3114, System.Reflection.Assembly.GetExecutingAssembly()));
                return builder.ToString();
            }
        }
    }
}
