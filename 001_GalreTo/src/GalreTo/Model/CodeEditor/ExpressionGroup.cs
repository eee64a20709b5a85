namespace GalreTo.Model.CodeEditor
{
    /// <summary>
    /// Expression group.
    /// </summary>
    internal class ExpressionGroup
    {
        /// <summary>
        /// Stored as given and never checked against either array's length.
        /// </summary>
        private int _count;
        private SyntaxToken[] _primaryItems;
        internal SyntaxToken[] SecondaryItems;

        public ExpressionGroup(int count, SyntaxToken[] primaryItems, SyntaxToken[] secondaryItems)
        {
            _count = count;
            _primaryItems = primaryItems;
            SecondaryItems = secondaryItems;
        }

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <value>The count.</value>
        public int Count
        {
            get { return _count; }
        }

        /// <summary>
        /// Gets the length.
        /// </summary>
        /// <value>The length.</value>
        public int PrimaryCount
        {
            // Throws if the group was built with a null primary array.
            get { return _primaryItems.Length; }
        }

        /// <summary>
        /// Gets the item at the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        public SyntaxToken GetPrimaryItem(int index)
        {
            // No bounds check, so an out-of-range index throws from the array access.
            return _primaryItems[index];
        }

        /// <summary>
        /// Gets the secondary item at the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        public SyntaxToken GetSecondaryItem(int index)
        {
            // Reads the internal field, so it returns whatever array was last assigned to it.
            return SecondaryItems[index];
        }
    }
}
