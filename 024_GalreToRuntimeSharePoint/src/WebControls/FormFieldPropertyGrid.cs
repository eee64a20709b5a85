/*
 * Finds the field named in the request inside a named custom form of the current entity part and
 * hands it to the base property grid. LoadField looks for the form first in a working copy held in
 * the part's temporary store, and otherwise in the part's saved custom forms. Before returning the
 * field it stores default renderer XML for the form group, item, text header and text footer
 * renderer types.
 */
using System;
using System.Web.UI.WebControls;
using System.Web;
using GalreTo.Runtime.Web.UI.WebControls;
using GalreTo.Runtime.Utilities;
using System.Reflection;
using System.ComponentModel;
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
    /// Form field property grid.
    /// </summary>
    public class FormFieldPropertyGrid : FieldPropertyGrid
    {
        private void SetFormFieldRenderers(GalreToField field)
        {
            // The form field properties are added before the descriptor is built against the
            // part's entity, and that descriptor supplies the UI type and property used to pick
            // each default renderer.
            field.AddFormFieldProperties();
            GalreToFieldDescriptor fd = field.ToDescriptor(this.EntityPart.Entity);
            this.SetFormFieldRenderer(field, fd, RendererType.FormGroup);
            this.SetFormFieldRenderer(field, fd, RendererType.FormItem);
            this.SetFormFieldRenderer(field, fd, RendererType.FormTextHeader);
            this.SetFormFieldRenderer(field, fd, RendererType.FormTextFooter);
        }

        private void SetFormFieldRenderer(GalreToField field, GalreToFieldDescriptor fd, RendererType rendererType)
        {
            GalreToRendererDescriptor rd = GalreToRendererDescriptor.GetDefaultRenderer(this.EntityPart.Entity.Project, rendererType, fd.UIType, fd.Object as PropertyDescriptor);
            field.SetRendererXml(rendererType, rd.Document.OuterXml, true);
        }

        /// <summary>
        /// Load field.
        /// </summary>
        protected override GalreToField LoadField()
        {
            if (String.IsNullOrEmpty(this.FormName))
            {
                return null;
            }

            IFormEntityPart formpart = this.EntityPart as IFormEntityPart;
            if (formpart == null)
            {
                return null;
            }

            // A working copy in the part's temporary store takes precedence, and the saved custom
            // forms are used only when the store deserializes to null.
            GalreToForm[] customForms = GalreToForm.DeserializeArray(this.EntityPart.TempStore);
            if (customForms == null)
            {
                customForms = formpart.GalreToCustomForms;
            }

            foreach (GalreToForm form in customForms)
            {
                // Form names match without regard to case, and the first matching form wins.
                if (String.Compare(form.Name, this.FormName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    GalreToField field = form.GetField(this.FieldName);
                    this.SetFormFieldRenderers(field);
                    return field;
                }
            }

            return null;
        }
    }
}
