using System;
using System.Text;
using System.Globalization;
using GalreTo.Runtime.Resources;

namespace GalreTo.Runtime {
    /// <summary>
    /// Represents an entity action event argument.
    /// </summary>
    public class GalreToEntityActionEventArgs : EventArgs {
        private readonly IGalreToEntity _entity;
        private readonly GalreToEntityAction _action;
        private object _argument;
        private readonly bool _isCancelable;
        private bool _cancel;
        private CultureInfo _culture;

        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToEntityActionEventArgs"/> class.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="action">The action.</param>
        public GalreToEntityActionEventArgs(IGalreToEntity entity, GalreToEntityAction action)
            : this(entity, action, false) {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToEntityActionEventArgs"/> class.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="action">The action.</param>
        /// <param name="isCancelable">If <see langword="true"/>, can be cancelled.</param>
        public GalreToEntityActionEventArgs(IGalreToEntity entity, GalreToEntityAction action, bool isCancelable)
            : this(entity, action, isCancelable, null) {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToEntityActionEventArgs"/> class.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="action">The action.</param>
        /// <param name="isCancelable">If <see langword="true"/>, can be cancelled.</param>
        /// <param name="argument">The parameter (for example, for the <c>Fetch</c> action).</param>
        public GalreToEntityActionEventArgs(IGalreToEntity entity, GalreToEntityAction action, bool isCancelable, object argument) {
            // Only the entity is required; the argument and culture may be null.
            if (entity == null) {
                throw new ArgumentNullException("entity");
            }
            _entity = entity;
            _isCancelable = isCancelable;
            _action = action;
            _argument = argument;
        }

        /// <summary>
        /// Gets the entity.
        /// </summary>
        /// <value>The entity.</value>
        public IGalreToEntity Entity {
            get {
                return _entity;
            }
        }

        /// <summary>
        /// Gets the action.
        /// </summary>
        /// <value>The action.</value>
        public GalreToEntityAction Action {
            get {
                return _action;
            }
        }

        /// <summary>
        /// Gets or sets the culture.
        /// </summary>
        /// <value>The culture.</value>
        public CultureInfo Culture {
            get {
                return _culture;
            }
            set {
                _culture = value;
            }
        }

        /// <summary>
        /// Gets or sets the argument.
        /// </summary>
        /// <value>The argument.</value>
        public object Argument {
            get {
                return _argument;
            }
            set {
                _argument = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the entity action event is cancellable.
        /// </summary>
        /// <value>The is cancellable value.</value>
        public bool IsCancelable {
            get {
                return _isCancelable;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the event is cancelled.
        /// </summary>
        /// <value>The cancel value.</value>
        public bool Cancel {
            get {
                return _cancel;
            }
            set {
                // Setting Cancel to true on a non-cancelable event throws, while setting false is
                // always allowed.
                if (value && !IsCancelable) {
                    throw new GalreToRuntimeException(SR.GetString("notCancelable"));
                }

                _cancel = value;
            }
        }
    }
}
