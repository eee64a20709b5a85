using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace GalreTo.Runtime.Web.UI.WebControls
{
    /// <summary>
    /// A <see cref="FreeForm"/> whose buttons raise <see cref="Command"/> with the form's values read at the click.
    /// </summary>
    public class FreeFormView : FreeForm
    {
        private OrderedDictionary _values;

        /// <summary>
        /// Occurs when a button of the form is clicked.
        /// </summary>
        public event CommandEventHandler Command;

        /// <summary>
        /// Gets the values read at the last button click, or now when no button was clicked.
        /// </summary>
        [Browsable(false)]
        public IOrderedDictionary Values
        {
            get
            {
                if (_values == null)
                {
                    EnsureChildControls();
                    _values = ExtractValues();
                }
                return _values;
            }
        }

        /// <summary>
        /// Gets whether the values were read at a button click.
        /// </summary>
        [Browsable(false)]
        public bool HasValues { get; private set; }

        protected override bool OnBubbleEvent(object source, EventArgs args)
        {
            bool handled = base.OnBubbleEvent(source, args);
            CommandEventArgs commandArgs = args as CommandEventArgs;
            if (source is IButtonControl)
            {
                _values = ExtractValues();
                HasValues = true;
                OnCommand(commandArgs ?? new CommandEventArgs(string.Empty, null));
                return true;
            }
            return handled;
        }

        protected virtual void OnCommand(CommandEventArgs e)
        {
            CommandEventHandler handler = Command;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
