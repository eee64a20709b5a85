/*
 * Represents a call node whose display text is its argument list, then either its block name or a
 * dotted sub-expression, then an optional bracketed suffix. One constructor builds a block-form
 * call that has only a block name. The other builds an inline call with a sub-expression, child
 * nodes and a suffix. The combined flag, set through the base class's Combine, decides which
 * middle part DisplayName writes.
 */
using System.Text;

namespace GalreTo.Model.CodeEditor
{
    /// <summary>
    /// Invocation.
    /// </summary>
    internal class CallExpression : ExpressionNodeBase
    {
        /// <summary>
        /// Stays null when a constructor is given null; the Arguments getter creates an empty
        /// collection on first read, so callers never see null.
        /// </summary>
        private SyntaxNodeCollection _arguments;

        /// <summary>
        /// Initializes a new instance of the <see cref="CallExpression"/> class.
        /// </summary>
        /// <param name="arguments">The arguments.</param>
        /// <param name="blockName">The block name.</param>
        internal CallExpression(SyntaxNodeCollection arguments, string blockName)
            : base(null, null, true, blockName, null)
        {
            _arguments = arguments;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="CallExpression"/> class.
        /// </summary>
        /// <param name="arguments">The arguments.</param>
        /// <param name="children">The children.</param>
        /// <param name="expression">The expression.</param>
        /// <param name="displaySuffix">The display suffix.</param>
        internal CallExpression(SyntaxNodeCollection arguments, SyntaxNodeCollection children, BinaryExpression expression, string displaySuffix)
            : base(expression, children, false, null, displaySuffix)
        {
            _arguments = arguments;
        }

        /// <summary>
        /// Gets the arguments.
        /// </summary>
        /// <value>The arguments.</value>
        public SyntaxNodeCollection Arguments
        {
            get
            {
                if (_arguments == null)
                {
                    _arguments = new SyntaxNodeCollection();
                }

                return _arguments;
            }
        }
        public override string DisplayName
        {
            get
            {
                // Worked case: arguments shown as x and y, not combined, Expression shown as z and
                // suffix 0 give (x,y).z[0]. With no arguments the parentheses are left out
                // entirely.
                StringBuilder builder = new StringBuilder();

                bool flag = true;
                if (Arguments.Count > 0)
                {
                    builder.Append((char)40);

                    // The cast means every argument must be a ParameterNode, or enumeration throws
                    // InvalidCastException.
                    foreach (ParameterNode b in Arguments)
                    {
                        // flag is true only for the first argument, so commas go between arguments
                        // and never before the first.
                        if (!flag)
                        {
                            builder.Append((char)44);
                        }
                        else
                        {
                            flag = false;
                        }

                        builder.Append(b.DisplayName);
                    }

                    builder.Append((char)41);
                }
                // A combined call writes an opening parenthesis and the block name instead of the
                // dotted expression, even when Expression is set.
                if(IsCombined)
                {
                    builder.Append((char)40);
                    AppendBlockName(builder);

                }
                else if (Expression != null)
                {
                    builder.Append((char)46);
                    builder.Append(Expression.DisplayName);
                }

                if (!string.IsNullOrEmpty(DisplaySuffix))
                {
                    builder.Append((char)91);
                    builder.Append(DisplaySuffix);
                    builder.Append((char)93);
                }

                return builder.ToString();
            }
        }
    }
}
