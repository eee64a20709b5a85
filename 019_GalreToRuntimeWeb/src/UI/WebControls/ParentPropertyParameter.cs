/*
 * Supplies a data source parameter whose value is read, through data binding, from the parent of
 * the control being evaluated. It binds with Expression when that is set and with the parameter's
 * Name otherwise, and keeps Expression in view state.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace GalreTo.Runtime.Web.UI.WebControls
{
    public class ParentPropertyParameter : Parameter
    {
        protected override object Evaluate(System.Web.HttpContext context, System.Web.UI.Control control)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            Control c = control.Parent;
            // With no parent there is nothing to bind against, so DefaultValue is returned
            // instead.
            if (c == null)
            {
                return this.DefaultValue;
            }

            string expression = this.Expression;
            return (String.IsNullOrEmpty(expression)) ? DataBinder.Eval(c, this.Name) : DataBinder.Eval(c, expression);
        }

        [WebCategory("Parameter"), DefaultValue("")]
        public string Expression
        {
            get
            {
                object o = this.ViewState["Expression"];
                if (o == null)
                {
                    return String.Empty;
                }

                return (string)o;
            }
            set
            {
                // An unset Expression reads as empty, so assigning "" to it is skipped;
                // OnParameterChanged fires only on a real change.
                if (this.Expression != value)
                {
                    this.ViewState["Expression"] = value;
                    this.OnParameterChanged();
                }
            }
        }

    }
}
