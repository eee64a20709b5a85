using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    /// <summary>
    /// Represents a <see cref="Control"/>.
    /// </summary>
    public class BinaryControl : WebControl
    {
        private object _value;

        /// <summary>
        /// Initializes a new instance of the <see cref="BinaryControl"/> class.
        /// </summary>
        public BinaryControl()
        {
            MaxLength = 16;
        }


        /// <summary>
        /// Gets or sets a value indicating whether [store value in view state].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [store value in view state]; otherwise, <c>false</c>.
        /// </value>
        public bool StoreValueInViewState
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the length of the max.
        /// </summary>
        /// <value>The length of the max.</value>
        [DefaultValue(16)]
        public int MaxLength
        {
            get
            {
                object o = ViewState["MaxLength"];
                if (o != null)
                {
                    return (int)o;
                }
                // Default of 16 matches the constructor and the DefaultValue attribute.
                return 16;
            }
            set
            {
                ViewState["MaxLength"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the format.
        /// </summary>
        /// <value>The format.</value>
        [DefaultValue("")]
        public string Format
        {
            get
            {
                object o = ViewState["Format"];
                if (o != null)
                {
                    return (string)o;
                }
                return string.Empty;
            }
            set
            {
                ViewState["Format"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public object Value
        {
            get
            {
                if (StoreValueInViewState)
                {
                    return ViewState["Value"];
                }
                return this._value;
            }
            set
            {
                // DBNull from data binding is stored as null, so both render the same.
                if (value == DBNull.Value)
                {
                    value = null;
                }
                if (StoreValueInViewState)
                {
                    ViewState["Value"] = value;
                    return;
                }
                this._value = value;
            }
        }

        /// <summary>
        /// When overridden by a derived class, renders the contents of a server control.
        /// </summary>
        /// <param name="writer">The <see cref="T:System.Web.UI.HtmlTextWriter"/> object that receives the server control content.</param>
        protected override void RenderContents(System.Web.UI.HtmlTextWriter writer)
        {
            // Renders Value, so a value kept in view state is shown as well.
            writer.Write(GalreTo.Runtime.SharePoint.WebControls.BinaryField.Render(Value, Value != null ? Value.ToString() : null, MaxLength, Format));
        }
    }
}
