/*
 * Carries the data of an action on a binary large object to event handlers: the kind of action,
 * the required context, a free argument and a cancel flag that can be raised only when the action
 * was created as cancelable.
 */
using System;

namespace GalreTo.Runtime.BinaryServices
{
    public class BinaryLargeObjectActionEventArgs : EventArgs
    {
        private bool _cancel;

        public BinaryLargeObjectActionEventArgs(BinaryLargeObjectActionEventType eventType, GalreToContext context, bool isCancelable, object argument)
        {
			this.IsCancelable = false;
            this.EventType = BinaryLargeObjectActionEventType.Undefined;

			if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            this.EventType = eventType;
            this.Context = context;
			this.IsCancelable = isCancelable;
            this.Argument = argument;
        }

        public GalreToContext Context
        {
            get;
            private set;
        }

        public BinaryLargeObjectActionEventType EventType
        {
            get;
            private set;
        }

		public bool IsCancelable
		{
			get;
			private set;
		}

        public bool Cancel
        {
            get { return _cancel; }
            set
            {
				// Only raising the flag is checked, so setting Cancel to false always succeeds,
				// even on a non-cancelable action.
				if (value && !this.IsCancelable)
				{
					throw new GalreToRuntimeException(Resources.SR.GetString("notCancelable"));
				}

                _cancel = value;
            }
        }

        public object Argument
        {
            get;
            set;
        }
    }
}
