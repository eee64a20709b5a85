using System;
using System.Collections;
using System.ComponentModel;
using System.Web.UI;

using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Web.UI.WebControls
{
    /// <summary>
    /// A &lt;case&gt; or &lt;default&gt; branch of a <see cref="FormControl"/>: the child controls shown for one command name (none for the default).
    /// </summary>
    [ParseChildren(false)]
    public class FormCaseControl : Control, INamingContainer
    {
        private string _actionIdList;
        private ArrayList _actionIds;

        /// <summary>
        /// Initializes a new instance of the <see cref="FormCaseControl"/> class.
        /// </summary>
        public FormCaseControl()
        {
            AutoBind = true;
            AutoHide = true;
        }

        /// <summary>
        /// Gets or sets the command name this branch answers; null for the default branch.
        /// </summary>
        [DefaultValue(null)]
        public string CommandName { get; set; }

        /// <summary>
        /// Gets or sets whether the form binds its data automatically in this branch.
        /// </summary>
        [DefaultValue(true)]
        public bool AutoBind { get; set; }

        /// <summary>
        /// Gets or sets whether the form hides itself when it has nothing to show in this branch.
        /// </summary>
        [DefaultValue(true)]
        public bool AutoHide { get; set; }

        /// <summary>
        /// Gets or sets whether the form binds to its action controls in this branch.
        /// </summary>
        [DefaultValue(false)]
        public bool BindToAction { get; set; }

        /// <summary>
        /// Gets or sets a comma-separated list of the IDs of the action controls.
        /// </summary>
        [DefaultValue(null)]
        public string ActionIdList
        {
            get
            {
                return _actionIdList;
            }
            set
            {
                _actionIdList = value.Nullify(true);
                _actionIds = null;
            }
        }

        /// <summary>
        /// Gets the IDs of the action controls.
        /// </summary>
        [Browsable(false)]
        public IList ActionIds
        {
            get
            {
                if (_actionIds == null)
                {
                    _actionIds = ConvertUtilities.SplitToList(_actionIdList, ',');
                }
                return _actionIds;
            }
        }
    }
}
