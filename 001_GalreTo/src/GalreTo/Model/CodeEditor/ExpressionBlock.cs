/*
 * Holds a list of parameter nodes, marked as a block with a name, and renders them as the letter
 * a, the parenthesized item list and then the block name.
 */
using System.Text;

namespace GalreTo.Model.CodeEditor
{
    /// <summary>
    /// Expression block.
    /// </summary>
    internal class ExpressionBlock : ViewBoundElement
    {
        /// <summary>
        /// May be null from the constructor; the Items getter replaces null with an empty
        /// collection on first read.
        /// </summary>
        private SyntaxNodeCollection _items;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExpressionBlock"/> class.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="blockName">The block name.</param>
        internal ExpressionBlock(SyntaxNodeCollection items, string blockName)
            : base(true, blockName, null)
        {
            _items = items;
        }

        /// <summary>
        /// Gets the expressions.
        /// </summary>
        /// <value>The expressions.</value>
        public SyntaxNodeCollection Items
        {
            get
            {
                if (_items == null)
                {
                    _items = new SyntaxNodeCollection();
                }

                return _items;
            }
        }
        public override string DisplayName
        {
            get
            {
                StringBuilder builder = new StringBuilder();

                // (char)97 is the letter a, written first every time, even with no items.
                builder.Append((char)97);

                bool flag = true;
                if (Items.Count > 0)
                {
                    builder.Append((char)40);

                    // Every item must be a ParameterNode or the cast throws InvalidCastException.
                    // Items shown as x and y give a(x,y) followed by the block name.
                    foreach (ParameterNode b in Items)
                    {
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

                AppendBlockName(builder);

                return builder.ToString();
            }
        }
    }
}
