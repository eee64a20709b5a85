using System;
using System.ComponentModel;

namespace GalreTo.Runtime.Design
{
    /// <summary>
    /// Provides data for DockItemEvent.
    /// </summary>
    public class DockItemEventArgs : CancelEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DockItemEventArgs"/> class.
        /// </summary>
        /// <param name="item">The item.</param>
        public DockItemEventArgs(DockItem item)
        {
            // Item is never null. Cancel, inherited from CancelEventArgs, lets handlers veto the
            // action.
            if (item == null)
                throw new ArgumentNullException("item");

            Item = item;
        }

        /// <summary>
        /// Gets the item.
        /// </summary>
        public DockItem Item
        {
            get;
            private set;
        }
    }
}
