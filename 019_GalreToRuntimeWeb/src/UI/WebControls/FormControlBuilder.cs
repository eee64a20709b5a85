using System;
using System.Collections;
using System.Web.UI;

namespace GalreTo.Runtime.Web.UI.WebControls
{
    /// <summary>
    /// Specialized control builder to manage child controls (like &lt;case&gt;, &lt;default&gt;, &lt;redirect&gt; and &lt;defaultRedirect&gt;).
    /// </summary>
    public class FormControlBuilder : ControlBuilder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FormControlBuilder"/> class.
        /// </summary>
        public FormControlBuilder()
            : base()
        {
        }

        /// <summary>
        /// Allows a control builder to evaluate a tag and return the most accurate type of child to associate with the tag.
        /// </summary>
        /// <param name="tagName">The name of the tag.</param>
        /// <param name="attributes">The attributes of the tag.</param>
        /// <returns>
        /// The type of child to associate with the enclosing tag.
        /// </returns>
        public override Type GetChildControlType(string tagName, IDictionary attributes)
        {
            // Tag names match case-insensitively under the current culture, so "Case" and "CASE"
            // both resolve here.
            if (string.Compare(tagName, "case", true, System.Globalization.CultureInfo.CurrentCulture) == 0)
            {
                return typeof(FormCaseControl);
            }

            // A default branch uses the same control type as a case; only the tag name tells them
            // apart.
            if (string.Compare(tagName, "default", true, System.Globalization.CultureInfo.CurrentCulture) == 0)
            {
                return typeof(FormCaseControl);
            }

            if (string.Compare(tagName, "redirect", true, System.Globalization.CultureInfo.CurrentCulture) == 0)
            {
                return typeof(FormRedirectControl);
            }

            // As with case and default, the redirect and defaultRedirect tags share one control
            // type.
            if (string.Compare(tagName, "defaultRedirect", true, System.Globalization.CultureInfo.CurrentCulture) == 0)
            {
                return typeof(FormRedirectControl);
            }

            // Any other tag returns null, which leaves the type choice to the base parsing logic.
            return null;
        }
    }
}
