using System;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using Microsoft.SharePoint.WebPartPages;
using WebPart=System.Web.UI.WebControls.WebParts.WebPart;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    /// <summary>
    /// Represents user controls.
    /// </summary>
    public class BaseUserControl : UserControl
    {
        /// <summary>
        /// Defines the default replacement for the dots in the fields names.
        /// </summary>
        public const string BindDotToken = "_x_";

        /// <summary>
        /// Escapes the binding expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns></returns>
        public static string EscapeBindExpression(string expression)
        {
            if (expression == null)
            {
                return null;
            }
            // Dots are replaced, e.g. "Order.Id" becomes "Order_x_Id", so the name can be used
            // where a dot would be read as a property path. A name that already contains "_x_"
            // does not come back unchanged.
            return expression.Replace(".", BindDotToken);
        }

        /// <summary>
        /// Unescapes the binding expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns></returns>
        public static string UnescapeBindExpression(string expression)
        {
            if (expression == null)
            {
                return null;
            }

            return expression.Replace(BindDotToken, ".");
        }

        /// <summary>
        /// Evals from dictionary.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private bool EvalFromDictionary(string expression, out object value)
        {
            value = null;

            // Outside a page nothing is looked up, and the caller falls back to normal binding.
            if (this.Page == null)
            {
                return false;
            }

            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }

            object d = null;
            try
            {
                // GetDataItem throws when there is no current binding context, so that case is
                // treated as no dictionary.
                d = this.Page.GetDataItem();
            }
            catch
            {
                return false;
            }

            IDictionary dictionary = d as IDictionary;
            if (dictionary == null)
            {
                return false;
            }

            // A key that is absent still counts as found, with a null value, so base.Eval is not
            // tried for it.
            value = dictionary[expression];
            return true;
        }

        /// <summary>
        /// Evaluates the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <param name="format">The format.</param>
        /// <returns></returns>
        public string Eval(string expression, string format)
        {
            object value;
            if (this.EvalFromDictionary(expression, out value))
            {
                if (format == null)
                {
                    // A found null value gives an empty string.
                    return value == null ? string.Empty : value.ToString();
                }
                return string.Format(format, value);
            }

            // The fallback is given the unescaped name, so "_x_" turns back into a property path.
            return base.Eval(UnescapeBindExpression(expression), format);
        }

        /// <summary>
        /// Evaluates the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns></returns>
        public object Eval(string expression)
        {
            object value;
            if (this.EvalFromDictionary(expression, out value))
            {
                return value;
            }

            return base.Eval(UnescapeBindExpression(expression));
        }
    }
}
