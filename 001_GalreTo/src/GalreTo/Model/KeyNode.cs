/*
 * Abstract base for nodes that expose a key of type T and announce when it changes. A subclass
 * supplies Key and calls OnKeyChanged with the previous value after the change, which raises
 * KeyChanged with the old key and the current Key.
 */
using System;
using System.ComponentModel;
using System.Xml;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using SytaRa.License;

namespace GalreTo.Model
{
    /// <summary>
    /// A <see cref="Node"/> that can change its key value.
    /// </summary>
    public abstract class KeyNode<T> : Node, IKeyable<T>
    {
        /// <summary>
        /// Backing delegate for KeyChanged.
        /// </summary>
        private EventHandler<KeyChangedEventArgs<T>> keyChanged;

        internal KeyNode(Node parent, int index, XmlElement element) : base(parent, index, element)
        {
        }

        internal KeyNode(Node parent, int index, XmlElement element, bool saveInDictionary) : base(parent, index, element, saveInDictionary)
        {
        }

        protected KeyNode()
        {
        }

        #region Public events

        /// <summary>
        /// Occurs when the key property changes.
        /// </summary>
        public event EventHandler<KeyChangedEventArgs<T>> KeyChanged
        {
            // Synchronized makes add and remove lock on this instance, so concurrent subscribers
            // do not lose each other's handlers.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { this.keyChanged += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { this.keyChanged -= value; }
        }

        #endregion

        /// <summary>
        /// Raises <see cref="KeyChanged"/> after the key changed from the given value.
        /// </summary>
        protected void OnKeyChanged(T oldKey)
        {
            // Copying to a local keeps the null check and the call on the same delegate even if a
            // handler is removed in between.
            EventHandler<KeyChangedEventArgs<T>> handler = this.keyChanged;
            if (handler != null)
            {
                // The new key is read from Key when the event is raised, so this must be called
                // after the key has changed.
                handler(this, new KeyChangedEventArgs<T>(oldKey, Key));
            }
        }

        /// <summary>
        /// Hidden from property browsing and editor listings.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public abstract T Key { get; }
    }
}
