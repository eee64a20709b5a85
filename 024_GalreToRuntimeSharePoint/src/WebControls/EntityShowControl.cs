/*
 * Dialog control that shows a single entity through an EntityFormPart obtained from the project at
 * construction. The entity type and form name come from view state, or, when that holds none, from
 * the current URI's "et" and "fn" parameters. Both setters push the value on to the form part.
 * Building the control hierarchy adds the form part and binds it to the entity key parsed from the
 * request context. The dialog's OK button is hidden, and the title becomes the entity type's name.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    using Microsoft.SharePoint.WebControls;
    using Runtime.SharePoint.Utilities;
    using Runtime.Utilities;

    /// <summary>
    /// Represents a control that shows an entity.
    /// </summary>
    public abstract class EntityShowControl : EntityDialogControl, IProjectObject
    {
        /// <summary>
        /// _entityTypeName and _formName keep the values read from the URI when view state holds
        /// none.
        /// </summary>
        private EntityFormPart _form;
        private string _entityTypeName;
        private string _formName;

        /// <summary>
        /// Gets the associated <see cref="GalreToProjectDescriptor"/> base definitions.
        /// </summary>
        /// <value>A <see cref="GalreToProjectDescriptor"/> instance.</value>
        public abstract GalreToProjectDescriptor Project { get; }

        public EntityShowControl()
        {
            _form = Project.CreateProjectObject<EntityFormPart>();
        }

        private void SetEntityTypeName(string value)
        {
            // The value is passed through ConvertUtilities.Nullify before it goes to view state
            // and the form part, so both hold the same value.
            string temp = ConvertUtilities.Nullify(value, true);
            ViewState["EntityTypeName"] = temp;
            _form.EntityClrFullTypeName = temp;

            // ensure we got a default form.

            if (string.IsNullOrEmpty(FormName))
            {
                // Reading FormName above may itself pull "fn" from the URI. Only when that is
                // empty too is the entity's default form key used, so the part still has a form to
                // render.
                if (_form.Entity != null && _form.Entity.DefaultForm != null)
                    _form.FormName = _form.Entity.DefaultForm.Key;
            }
        }

        /// <summary>
        /// Gets or sets the type of the current entity.
        /// </summary>
        /// <value>A <see cref="String"/> object.</value>
        [DefaultValue("")]
        public string EntityTypeName
        {
            get
            {
                object o = ViewState["EntityTypeName"];
                if (o != null)
                    return (string)o;

                if (_entityTypeName == null)
                {
                    // Falls back to the "et" query parameter and routes it through
                    // SetEntityTypeName, so the form part and its default form are set up as well.
                    _entityTypeName = SharePointUtilities.CurrentUri.Parameters.GetValue<string>("et", null);
                    SetEntityTypeName(_entityTypeName);
                }

                return _entityTypeName;
            }
            set
            {
                SetEntityTypeName(value);
            }
        }

        /// <summary>
        /// Gets or sets the name of the form.
        /// </summary>
        /// <value>A <see cref="String"/> object.</value>
        [DefaultValue("")]
        public string FormName
        {
            get
            {
                object o = ViewState["FormName"];
                if (o != null)
                    return (string)o;

                if (_formName == null)
                {
                    _formName = SharePointUtilities.CurrentUri.Parameters.GetValue<string>("fn", null);
                    // The URI value is stored in view state and given to the form part, keeping
                    // both in step with the getter's result.
                    ViewState["FormName"] = _formName;
                    _form.FormName = _formName;
                }

                return _formName;
            }
            set
            {
                string temp = ConvertUtilities.Nullify(value, true);
                ViewState["FormName"] = temp;
                _form.FormName = temp;
            }
        }

        protected override void OnInitDialog(DialogMaster master)
        {
            master.OkButton.Visible = false;
        }

        protected override bool OnChangeTitle(string title, out string newTitle)
        {
            newTitle = _form.Entity.EntityType.Name;
            return true;
        }

        protected override void CreateControlHierarchy(bool useDataSource)
        {
            base.CreateControlHierarchy(useDataSource);

            // Without an entity type the form part has no entity, so a localized exception naming
            // the missing attribute and this control's type is thrown.
            if (string.IsNullOrEmpty(EntityTypeName))
                throw new GalreToRuntimeSharePointException(Resources.SR.GetString("attributeNotSet", "EntityTypeName", GetType().Name));

            Controls.Add(_form);
            // The key parsed from the request context selects which entity the form part displays.
            _form.DataBindFromKeys(_form.Entity.ParseEntityKeyFromContext(true));
        }
    }
}
