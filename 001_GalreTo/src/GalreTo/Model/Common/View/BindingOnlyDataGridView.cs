/*
 * Types shared by the grid views in this namespace. They are a callback for importing clipboard
 * rows, two small interfaces, and two read-only holders: one carries attribute changes at a depth,
 * the other pairs an index with an entry value and its owner.
 */
namespace GalreTo.Model.Common.View
{
    /// <summary>
    /// The handler receives the parser plus a start line and a line count, so one import can cover
    /// a slice of the clipboard text.
    /// </summary>
    internal delegate void ImportFromClipBoardHandler(ClipboardParser parser, int lineStart, int lineLength);

    interface IRequireOrderBy { OrderByArguments OrderByArguments { get; } }
    interface IContains { bool Contains(string name); }

    /// <summary>
    /// Holds the attributes to take off and put on at one depth; the values are fixed once the
    /// constructor runs.
    /// </summary>
    class AttributeChangeArguments
    {
        private int _depth;
        private ApproximatePercentageCultureIdentifierElementId[] _attributesToRemove;
        internal ApproximatePercentageCultureIdentifierElementId[] _attributesToAdd;

        public AttributeChangeArguments(int depth, ApproximatePercentageCultureIdentifierElementId[] attributeToRemove, ApproximatePercentageCultureIdentifierElementId[] attributeToAdd)
        {
            this._depth = depth;
            this._attributesToRemove = attributeToRemove;
            this._attributesToAdd = attributeToAdd;
        }

        public int Depth
        {
            get { return this._depth; }
        }

        /// <summary>
        /// Counts only the remove array, and the array must be non-null; there is no matching count
        /// for the add array, so callers read its length through the internal field.
        /// </summary>
        public int RemoveCount
        {
            get { return this._attributesToRemove.Length; }
        }

        /// <summary>
        /// Index must lie in 0..RemoveCount-1, or the array access throws.
        /// </summary>
        public ApproximatePercentageCultureIdentifierElementId GetAttributeTotRemove(int index)
        {
            return this._attributesToRemove[index];
        }

        public ApproximatePercentageCultureIdentifierElementId GetAttributeTotAdd(int index)
        {
            return this._attributesToAdd[index];
        }
    }

    /// <summary>
    /// The owner has no public getter and is reachable only through the internal field inside this
    /// assembly.
    /// </summary>
    class IndexedEntry
    {
        private int _index;
        internal EntryValue _value;
        internal EntryOwner _owner;

        public IndexedEntry(int index, EntryValue value, EntryOwner owner)
        {
            this._index = index;
            this._value = value;
            this._owner = owner;
        }

        public int Index
        {
            get { return this._index; }
        }

        public EntryValue Value
        {
            get { return this._value; }
        }
    }
}
