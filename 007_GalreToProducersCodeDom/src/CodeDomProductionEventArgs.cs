using System;

namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// Defines event data for CodeDom producer.
    /// </summary>
    public class CodeDomProductionEventArgs : EventArgs
    {
        readonly object _argument;
        readonly CodeDomProductionEventType _type;
        /// <summary>
        /// Starts false, and stays false unless the event was created cancelable and a handler set
        /// it.
        /// </summary>
        bool _cancel;
        readonly bool _cancelable;

        /// <summary>
        /// Creates an instance of the CodeDomProductionEventArgs type.
        /// </summary>
        /// <param name="type">The event type.</param>
        /// <param name="argument">The event argument.</param>
        public CodeDomProductionEventArgs(CodeDomProductionEventType type, object argument)
            : this(type, argument, false)
        {
        }

        /// <summary>
        /// Creates an instance of the CodeDomProductionEventArgs type.
        /// </summary>
        /// <param name="type">The event type.</param>
        /// <param name="argument">The event argument.</param>
        /// <param name="cancelable"><c>true</c> if the event is cancelable; otherwise, <c>false</c>.</param>
        public CodeDomProductionEventArgs(CodeDomProductionEventType type, object argument, bool cancelable)
        {
            _argument = argument;
            _type = type;
            // Fixed at construction; nothing in this type changes it afterwards, so whether Cancel
            // may be set is decided by whoever raises the event.
            _cancelable = cancelable;
        }

        /// <summary>
        /// Gets a boolean value indicating if the <see cref="CodeDomProductionEventArgs"/> is Cancelable.
        /// </summary>
        public virtual bool IsCancelable
        {
            get
            {
                return _cancelable;
            }
        }

        /// <summary>
        /// Gets or sets if the event should be canceled.
        /// </summary>
        public virtual bool Cancel
        {
            get
            {
                return _cancel;
            }
            set
            {
                // Setting Cancel on an event raised without cancelable=true throws
                // InvalidOperationException, even when setting it to false, so a handler should
                // check IsCancelable first.
                if (!IsCancelable)
                {
                    throw new InvalidOperationException();
                }

                _cancel = value;
            }
        }

        /// <summary>
        /// Gets the <see cref="CodeDomProductionEventType"/> that caused the event.
        /// </summary>
        public virtual CodeDomProductionEventType EventType
        {
            get
            {
                return _type;
            }
        }

        /// <summary>
        /// Gets the current argument.
        /// </summary>
        public virtual object Argument
        {
            get
            {
                return _argument;
            }
        }
    }
}
