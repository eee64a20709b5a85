using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace GalreTo.Runtime.Web.UI.WebControls
{
    /// <summary>
    /// Represents a parameter value that is bound to the current Windows or ASP.NET Web form security information.
    /// </summary>
    public class LoginNameParameter : Parameter
    {
        /// <summary>
        /// Retrieves the current parameter value.
        /// </summary>
        /// <param name="context">The HTTP context encapsulating information about the current request and response.</param>
        /// <param name="control">The control to bind to. The control can be used to access addition context and modify the parameter's value.</param>
        /// <returns>The value of the current parameter.</returns>
        protected override object Evaluate(HttpContext context, Control control)
        {
            // A null control is rejected even though the page context could still supply a user.
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            System.Security.Principal.IPrincipal p;
            // The page's user takes priority over the one on the HTTP context.
            if (control.Page != null)
            {
                p = control.Page.User;
            }
            else
            {
                if (context != null)
                {
                    p = context.User;
                }
                else
                {
                    // With no page and no context there is no principal to read, so the result is
                    // null.
                    return null;
                }
            }

            // Both a missing principal and a missing identity yield null rather than an exception.
            if (p != null && p.Identity != null)
            {
                return p.Identity.Name;
            }

            return null;
        }
    }
}
