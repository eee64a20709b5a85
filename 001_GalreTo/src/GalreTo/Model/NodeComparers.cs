using System;
using System.Collections.Generic;

namespace GalreTo.Model
{
    /// <summary>
    /// Compares a node with another one for writing: 0 when the writer may take one for the other
    /// (the same or an equivalent node).
    /// </summary>
    public interface IWriteComparable
    {
        /// <summary>
        /// Returns 0 when the node and the other one are the same for writing, another value
        /// otherwise (not an order).
        /// </summary>
        int CompareTo(Node other);
    }

    /// <summary>
    /// Orders sibling nodes as they were read (their <see cref="Node.ModelIndex"/>), nodes of
    /// one kind together in the order of their kind; used to write child nodes in a stable order.
    /// </summary>
    internal sealed class PreOrderComparer : IComparer<Node>
    {
        public int Compare(Node x, Node y)
        {
            if (ReferenceEquals(x, y))
                return 0;

            if (x == null)
                return -1;

            if (y == null)
                return 1;

            int result = ((int)x.NodeType).CompareTo((int)y.NodeType);
            if (result != 0)
                return result;

            return x.ModelIndex.CompareTo(y.ModelIndex);
        }
    }
}
