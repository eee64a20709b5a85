using System;
using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Web.UI;
using System.ComponentModel;

namespace GalreTo.Runtime.Web.UI.WebControls
{
    /// <summary>
    /// Defines a URL command control.
    /// </summary>
    public class UrlCommandControl : Control, ICommandControl, IDictionaryValuesControl
    {
        private CommandEventHandler _commandHandlers;
        private string _commandName;
        private Hashtable _values;

        /// <summary>
        /// Occurs on the commands.
        /// </summary>
        public event CommandEventHandler Command
        {
            add
            {
                _commandHandlers += value;
            }
            remove
            {
                _commandHandlers -= value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UrlCommandControl"/> class.
        /// </summary>
        public UrlCommandControl()
        {
        }

        /// <summary>
        /// Handles the <see cref="UrlCommandControl"/> PreRender event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // The command is raised on every PreRender, postback or not, with no argument.
            // Handlers are expected to read Values for the URL data.
            if (_commandHandlers != null)
            {
                _commandHandlers(this, new CommandEventArgs(CommandName, null));
            }
        }

        /// <summary>Gets or sets the command name.</summary>
        /// <value>The command name.</value>
        [WebDescription("attributeDescriptionCommandName"), WebCategory("attributeCategoryGalreToBinding"), DefaultValue(null)]
        public string CommandName
        {
            get
            {
                return _commandName;
            }
            set
            {
                _commandName = ConvertUtilities.Nullify(value, true);
            }
        }

        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <value>The values.</value>
        public IDictionary Values
        {
            get
            {
                if (_values == null)
                {
                    // Keys are matched ignoring case under the current culture. The URL values are
                    // read once, on first access, and then cached for the control's lifetime.
                    _values = new Hashtable(StringComparer.CurrentCultureIgnoreCase);
                    FormControl.GetCurrentUrlValues(_values);
                }
                return _values;
            }
        }
    }
}
