/*
 * Builds and runs the editor pane for an entity data source web part. SafeCreateChildControls
 * first adds the base controls, then adds the entity choice button, an options check box list, a
 * text box for specified values, a text box for the parameters prefix, a form mode drop-down list
 * and a text box for the form-mode parameter. SafeSyncChanges copies the part's Options and
 * FormViewMode into the two lists. SafeApplyChanges writes every field back to the part, but only
 * after the base apply succeeds. This editor turns off both the actions menu check box and the
 * toolbar button that the base class would otherwise add.
 */
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using System.Web;
using System.Web.Caching;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Web.UI.WebControls.WebParts;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Web.UI.WebControls;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    /// <summary>
    /// Defines an entity data source part editor control.
    /// </summary>
    public class EntityDataSourceEditorPart : EntityEditorPart
    {
        /// <summary>
        /// SafeApplyChanges casts the TypedValue of this list straight to
        /// EntityDataSourcePartOptions, so its EnumTypeName has to stay that enum.
        /// </summary>
        private EnumCheckBoxList _options;
        private EnumDropDownList _formMode;
        private TextBox _specifiedValues;
        private TextBox _parametersPrefix;
        private TextBox _formModeParameter;

        /// <summary>
        /// This runs inside the base CreateChildControls wrapper, so an exception here is collected
        /// and rendered in place of the controls. The base call comes first, so the language,
        /// toolbar and rights sections appear above the controls added here.
        /// </summary>
        protected override void SafeCreateChildControls()
        {
            base.SafeCreateChildControls();

            // The part's method name is passed so the button tooltip can include the method's
            // display name; no view name is shown.
            AddEntityChoiceButton(this, this.EntityPart.MethodName, null);

            _options = new EnumCheckBoxList();
            _options.EnumTypeName = typeof(EntityDataSourcePartOptions).AssemblyQualifiedName;
            EnumCulture enGB = new EnumCulture() { Name = "fr-FR" };
            // The mapping resource is looked up by the enum's full name. When it is not found, no
            // culture entry is added and the list keeps the default enum names.
            string enum_enGB = Resources.SR.GetStringWithDefault(enGB.Culture, typeof(EntityDataSourcePartOptions).FullName, null);
            if (enum_enGB != null)
            {
                enGB.Mappings = enum_enGB;
                _options.Cultures.Add(enGB);
            }
            AddChildControl(_options, Resources.SR.GetString("editorPartOptionsButton"));

            _specifiedValues = new TextBox();
            _specifiedValues.CssClass = "UserInput";
            _specifiedValues.Columns = 20;
            _specifiedValues.Width = new Unit(176, UnitType.Pixel);
            _specifiedValues.Attributes["ms-TlPnWiden"] = "true";
            // The stored dictionary is shown as a single string, joined with "=" and "; " as the
            // separators given to Concatenate.
            _specifiedValues.Text = this.EntityPart.SpecifiedDictionary.Concatenate("=", "; ");
            AddChildControl(_specifiedValues, Resources.SR.GetString("editorPartSpecifiedValues"), Resources.SR.GetString("editorPartSpecifiedValuesTooltip"));

            _parametersPrefix = new TextBox();
            _parametersPrefix.CssClass = "UserInput";
            _parametersPrefix.Columns = 20;
            _parametersPrefix.Width = new Unit(176, UnitType.Pixel);
            _parametersPrefix.Attributes["ms-TlPnWiden"] = "true";
            _parametersPrefix.Text = this.EntityPart.ParametersPrefix;
            AddChildControl(_parametersPrefix, Resources.SR.GetString("editorPartParametersPrefix"));

            _formMode = new EnumDropDownList();
            _formMode.EnumTypeName = typeof(System.Web.UI.WebControls.FormViewMode).AssemblyQualifiedName;
            EnumCulture enGBMode = new EnumCulture() { Name = "fr-FR" };
            string enGBMode_enGB = Resources.SR.GetStringWithDefault(enGB.Culture, typeof(System.Web.UI.WebControls.FormViewMode).FullName, null);
            if (enGBMode_enGB != null)
            {
                enGBMode.Mappings = enGBMode_enGB;
                _formMode.Cultures.Add(enGBMode);
            }
            AddChildControl(_formMode, Resources.SR.GetString("editorPartFormMode"));

            _formModeParameter = new TextBox();
            _formModeParameter.CssClass = "UserInput";
            _formModeParameter.Columns = 20;
            _formModeParameter.Width = new Unit(176, UnitType.Pixel);
            _formModeParameter.Attributes["ms-TlPnWiden"] = "true";
            _formModeParameter.Text = this.EntityPart.FormViewModeParameter;
            AddChildControl(_formModeParameter, Resources.SR.GetString("editorPartTargetFormModeParam"));
        }

        /// <summary>
        /// Returning false means the base AddOptions adds no check box. With no option controls,
        /// the base also skips the options section and never reads the missing check box on apply.
        /// </summary>
        protected override bool ShowActionsMenu
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Returning null makes the base SafeCreateChildControls skip the toolbar row.
        /// </summary>
        protected override Button CreateToolbarButton()
        {
            return null;
        }

        /// <summary>
        /// This hides the base EntityPart with the more specific type. The cast throws if the
        /// edited web part is another kind of part, and the base wrappers catch that.
        /// </summary>
        protected EntityDataSourcePart EntityPart
        {
            get
            {
                return (EntityDataSourcePart)this.WebPartToEdit;
            }
        }

        /// <summary>
        /// The base call runs EnsureChildControls, so both lists exist before their values are set
        /// here. Each value is the enum's string form, and DataBind then applies it as the
        /// selection.
        /// </summary>
        public override void SafeSyncChanges()
        {
            base.SafeSyncChanges();

            _options.Value = this.EntityPart.Options.ToString();
            _options.DataBind();

            _formMode.Value = this.EntityPart.FormViewMode.ToString();
            _formMode.DataBind();
        }

        /// <summary>
        /// When the base apply fails, this returns false before writing anything. SpecifiedValues
        /// stores the raw text, while the two parameter boxes go through Nullify(true).
        /// </summary>
        public override bool SafeApplyChanges()
        {
            if (!base.SafeApplyChanges())
                return false;

            EntityDataSourcePartOptions options = (EntityDataSourcePartOptions)_options.TypedValue;
            this.EntityPart.Options = options;
            this.EntityPart.SpecifiedValues = _specifiedValues.Text;

            FormViewMode formViewMode = (FormViewMode)_formMode.TypedValue;
            this.EntityPart.FormViewMode = formViewMode;
            this.EntityPart.FormViewModeParameter = _formModeParameter.Text.Nullify(true);

            this.EntityPart.ParametersPrefix = _parametersPrefix.Text.Nullify(true);

            return true;
        }
    }
}
