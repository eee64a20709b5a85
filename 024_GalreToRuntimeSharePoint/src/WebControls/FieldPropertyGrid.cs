using System;
using System.Web.UI.WebControls;
using System.Web;
using GalreTo.Runtime.Web.UI.WebControls;
using GalreTo.Runtime.Utilities;
using System.Xml.XPath;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.WebControls.WebParts;

using System.Web.UI;
using GalreTo.Runtime.UI;
using System.ComponentModel.Design;
using GalreTo.Runtime.SharePoint.WebControls;
using GalreTo.Runtime.Web.Utilities;
using GalreTo.Runtime.Web;
using GalreTo.Runtime.SharePoint.Resources;
using GalreTo.Runtime.Design;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    /// <summary>
    /// Field property grid control.
    /// </summary>
    public abstract class FieldPropertyGrid : PropertyGridControl
    {
        private EntityPart _entityPart;

        /// <summary>
        /// Initializes a new instance of the <see cref="FieldPropertyGrid"/> class.
        /// </summary>
        public FieldPropertyGrid()
        {
            this.ShowResetButton = false;
        }

        /// <summary>
        /// Start loading.
        /// </summary>
        ///  <param name="e">The event args.</param>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            GalreToField field = LoadField();
            if (field == null)
            {
                return;
            }

            // When no field is found, SelectedObject is not set and the grid has nothing to edit.
            this.SelectedObject = field.Properties;
        }

        /// <summary>
        /// Load Field.
        /// </summary>
        protected abstract GalreToField LoadField();

        /// <summary>
        /// Write script after rendering.
        /// </summary>
        /// <param name="writer">The writer.</param>
        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);

            // The script runs after the grid markup is written, so the element it looks up already
            // exists; window.dialogArguments is the serialized value the opener passed to
            // showModalDialog.
            writer.Write("<script language=\"javascript\" type=\"text/javascript\">cfpgInit(" + this.GetDescriptorClientName() + ",window.dialogArguments,document.getElementById('" + this.GetGridClientId() + "'));</script>");
        }

        /// <summary>
        /// The current storage id.
        /// </summary>
        /// <value>The storage id.</value>
        public string StorageId
        {
            get
            {
                // These values come from the dialog's query string: "s" is the storage id, "fn"
                // the form and "fln" the field.
                return HttpContext.Current.Request["s"];
            }
        }

        /// <summary>
        /// The current form name.
        /// </summary>
        /// <value>The form name.</value>
        public string FormName
        {
            get
            {
                return HttpContext.Current.Request["fn"];
            }
        }

        /// <summary>
        /// The current field name.
        /// </summary>
        /// <value>The field name.</value>
        public string FieldName
        {
            get
            {
                return HttpContext.Current.Request["fln"];
            }
        }

        /// <summary>
        /// The current entity part.
        /// </summary>
        /// <value>The entity part.</value>
        public EntityPart EntityPart
        {
            get
            {
                // With no storage id there is no lookup and this returns null.
                if (this._entityPart == null && !String.IsNullOrEmpty(this.StorageId))
                {
                    this._entityPart = EntityPart.GetEntityPart(this.StorageId);
                }

                return this._entityPart;
            }
        }

        /// <summary>
        /// Assign events.
        /// </summary>
        protected override TableRow CreateHelp()
        {
            TableRow row = base.CreateHelp();

            if (this.CancelButton != null)
            {
                // Cancel closes the window without setting a return value.
                this.CancelButton.OnClientClick = "window.close();return false;";
            }

            if (this.OkButton != null)
            {
                // The grid is serialized on the client into x.value and handed back as the modal
                // dialog's return value; returning false stops the postback, so the server never
                // sees this OK.
                this.OkButton.OnClientClick = "var x={'value':null};cfpgOk(" + this.GetDescriptorClientName() + ",x,document.getElementById('" + this.GetGridClientId() + "'));window.returnValue=x.value;window.close();return false;";
            }

            return row;
        }
    }
}
