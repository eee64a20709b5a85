/*
 * Holds a control's child controls and passes change notifications up the tree. Each inserted
 * control's own collection is subscribed, so its Changed events are raised again here with the
 * original sender and reach every ancestor; removing the control unsubscribes it.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using GalreTo.Runtime.Design;


namespace GalreTo.Model.UI
{
    [TypeConverter(typeof(CollectionTypeConverter))]
    public sealed class ControlCollection : ChildNodeList<Control>
    {
        internal ControlCollection(Node parentNode)
            : base(parentNode)
        {
        }

        /// <summary>
        /// Event raised when controls are added to this collection or to a child control collection.
        /// </summary>
        public event CollectionChangeEventHandler Changed;

        /// <summary>
        /// The Add notification is raised after the item is stored and subscribed, with this
        /// collection as the sender.
        /// </summary>
        protected override void InsertItem(int index, Control item)
        {
            base.InsertItem(index, item);
            item.Controls.Changed += new CollectionChangeEventHandler(OnChanged);
            OnChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, item));
        }

        /// <summary>
        /// The control is read before the base removal, while the index still points at it. An
        /// index at or past Count is left to the base method. Removal raises no Changed event, and
        /// unsubscribing with a new delegate works because delegates with the same target and
        /// method compare equal.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            Control control = null;
            if (index < Count)
            {
                control = this[index];
            }
            base.RemoveItem(index);
            if (control != null)
            {
                control.Controls.Changed -= new CollectionChangeEventHandler(OnChanged);
            }
        }

        private void OnChanged(object sender, CollectionChangeEventArgs e)
        {
            CollectionChangeEventHandler handler = Changed;
            if (handler != null)
            {
                handler(sender, e);
            }
        }
    }
}
