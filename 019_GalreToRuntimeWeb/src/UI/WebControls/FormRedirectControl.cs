using System;
using System.ComponentModel;
using System.Web.UI;

namespace GalreTo.Runtime.Web.UI.WebControls
{
    /// <summary>
    /// A &lt;redirect&gt; or &lt;defaultRedirect&gt; of a <see cref="FormControl"/>: where the form goes after a command (any command for the default).
    /// </summary>
    public class FormRedirectControl : Control
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FormRedirectControl"/> class.
        /// </summary>
        public FormRedirectControl()
        {
            EndResponse = true;
        }

        /// <summary>
        /// Gets or sets the command name this redirect answers; null for the default redirect.
        /// </summary>
        [DefaultValue(null)]
        public string CommandName { get; set; }

        /// <summary>
        /// Gets or sets the URL to go to.
        /// </summary>
        [DefaultValue(null)]
        public string Url { get; set; }

        /// <summary>
        /// Gets or sets whether the browser is redirected or the request is transferred on the server.
        /// </summary>
        [DefaultValue(RedirectMode.Redirect)]
        public RedirectMode Mode { get; set; }

        /// <summary>
        /// Gets or sets whether a redirect ends the response.
        /// </summary>
        [DefaultValue(true)]
        public bool EndResponse { get; set; }

        /// <summary>
        /// Gets or sets whether a transfer keeps the form and query string values.
        /// </summary>
        [DefaultValue(PreserveFormType.Undefined)]
        public PreserveFormType PreserveForm { get; set; }
    }
}
