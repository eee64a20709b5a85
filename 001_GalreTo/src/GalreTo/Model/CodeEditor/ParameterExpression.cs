/*
 * Represents a reference to a named parameter: an operand-free expression of type
 * ParameterReference whose display text is @ followed by the wrapped literal's text.
 */
namespace GalreTo.Model.CodeEditor
{
    internal class ParameterExpression : BinaryExpression
    {
        private StringLiteralExpression _parameter;

        internal ParameterExpression(StringLiteralExpression parameter)
            : base(null, GalreTo.Model.Code.ExpressionType.ParameterReference, null)
        {
            Parameter = parameter;
        }

        /// <summary>
        /// Gets the parameter.
        /// </summary>
        /// <value>The parameter.</value>
        public StringLiteralExpression Parameter
        {
            get { return _parameter; }
            private set { _parameter = value; }
        }
        public override string DisplayName
        {
            // Parameter must be non-null here, or reading Text throws.
            get { return "@" + Parameter.Text; }
        }
    }
}
