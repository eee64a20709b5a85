/*
 * Provides the editor part for an EntityMethodPart, which sets the part's entity and method, form
 * fields, OK button position, tab display, options, specified values and parameters prefix.
 * SafeCreateChildControls builds the editing controls and fills them from the part, and AddOptions
 * appends a tab display mode list to the base options. SafeSyncChanges refreshes the enum lists
 * and the tab checkbox from the part. SafeApplyChanges writes every control back to the part only
 * when the base apply succeeds. Both sync and apply use the control fields directly, so the child
 * controls must exist before either of them runs.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;

using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Web.UI.WebControls;
using GalreTo.Runtime.SharePoint.Resources;
using System.CodeDom;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    public class EntityMethodEditorPart : EntityEditorPart
    {
        /// <summary>
        /// Gets or sets a value which indicates whether tabs are always shown even if there is only one tab.
        /// </summary>
        [DefaultValue(false)]
        public bool AlwaysShowTabs
        {
            get
            {
                // The value lives in view state, so an unset value reads as false and a set value
                // survives postbacks.
                object o = ViewState["AlwaysShowTabs"];
                return o != null && (bool)o;
            }
            set
            {
                ViewState["AlwaysShowTabs"] = value;
            }
        }

        protected override void SafeCreateChildControls()
        {
            base.SafeCreateChildControls();

            _entityChoiceButton = new Button();
            _entityChoiceButton.CssClass = "UserButton";
            VirtualPagePath path = new VirtualPagePath();
            path.PageType = VirtualPageType.GridEntityChoice;
            // The dialog URL carries the part's StorageId in the "s" query parameter.
            path.Uri.Query = "s=" + EntityPart.StorageId;
            _entityChoiceButton.Width = Unit.Pixel(120);
            _entityChoiceButton.UseSubmitBehavior = true;
            // The modal dialog blocks the script until it closes. SubmitFormPost then runs with
            // the request's raw URL, encoded as a script string literal so quotes in the URL
            // cannot end the string. The final "return false" cancels the button's own submit.
            _entityChoiceButton.OnClientClick = @"window.showModalDialog('" + path.BuildVirtualPath(EntityPart.Project) + "','','center:yes;resizable:yes;dialogwidth:600px;dialogheight:500px;');SubmitFormPost('" + SPHttpUtility.EcmaScriptStringLiteralEncode(Page.Request.RawUrl) + "');return false;";
            _entityChoiceButton.Text = SR.GetString("editorPartChangeEntity");
            // The tooltip is set only when an entity is chosen. It shows the entity type's full
            // name and, when the method name resolves, " - " and the method's display name, for
            // example "Ns.Customer - Load". An unknown method name leaves just the type name.
            if (EntityPart.Entity != null)
            {
                string currentEntity = EntityPart.Entity.EntityType.FullName;
                if (!string.IsNullOrEmpty(EntityPart.MethodName))
                {
                    GalreToMethodDescriptor m = EntityPart.Entity.GetMethod(EntityPart.MethodName);
                    if (m != null)
                    {
                        currentEntity += " - " + m.DisplayName;
                    }
                }
                _entityChoiceButton.ToolTip = SR.GetString("editorPartCurrentEntity", currentEntity);
            }
            AddChildControl(_entityChoiceButton, SR.GetString("editorPartEntity"));

            _okButtonPosition = new EnumDropDownList();
            _okButtonPosition.EnumTypeName = typeof(FormButtonPosition).AssemblyQualifiedName;
            AddChildControl(_okButtonPosition, SR.GetString("editorPartOkButtonPosition"));
            // The list is selected by the enum's numeric value as text, so a position whose value
            // is 1 is selected as "1".
            _okButtonPosition.SelectedValue = ((int)EntityPart.OkButtonPosition).ToString();

            _alwaysShowTabStrip = new CheckBox();
            // The checkbox starts from this editor's view-state flag, and SafeSyncChanges later
            // overwrites both from the part.
            _alwaysShowTabStrip.Checked = AlwaysShowTabs;

            // The checkbox and its label go straight into Controls under a section label with no
            // text, not through AddChildControl.
            AddSectionLabel(null);
            Controls.Add(_alwaysShowTabStrip);
            Controls.Add(new LiteralControl("&nbsp;" + SR.GetString("editorPartAlwaysShowTabs")));
            AddDottedLine(true);

            _fieldsButton = new Button();
            _fieldsButton.CssClass = "UserButton";
            path = new VirtualPagePath();
            path.PageType = VirtualPageType.FormFieldsEdit;
            // Beside the storage id, this dialog URL also passes r=1.
            path.Uri.Query = "r=1&s=" + EntityPart.StorageId;
            _fieldsButton.Width = Unit.Pixel(120);
            _fieldsButton.UseSubmitBehavior = true;
            _fieldsButton.OnClientClick = @"window.showModalDialog('" + path.BuildVirtualPath(EntityPart.Project) + "','','center:yes;resizable:yes;dialogwidth:800px;dialogheight:600px;');SubmitFormPost('" + SPHttpUtility.EcmaScriptStringLiteralEncode(Page.Request.RawUrl) + "');return false;";
            _fieldsButton.Text = SR.GetString("editorPartChangeFields");
            // Editing fields needs a chosen entity, so the button stays disabled until the part
            // has one.
            _fieldsButton.Enabled = !(EntityPart.Entity == null);
            AddChildControl(_fieldsButton, SR.GetString("editorPartFields"));

            // The part is saved each time the controls are built, and the callback copies its
            // CustomForms into TempStore first.
            GalreTo.Runtime.SharePoint.WebControls.EntityPart.SaveWebPart(EntityPart.StorageId, ClearWebPartTempFields);

            _options = new EnumCheckBoxList();
            _options.EnumTypeName = typeof(EntityDataSourcePartOptions).AssemblyQualifiedName;
            EnumCulture optionsCulture = new EnumCulture();
            optionsCulture.Name = "fr-FR";
            // French display mappings for the options are attached only when a resource string
            // keyed by the enum's full name exists for fr-FR. Otherwise the list keeps its default
            // texts.
            string optionsMappings = SR.GetStringWithDefault(optionsCulture.Culture, typeof(EntityDataSourcePartOptions).FullName, null, new object[0]);
            if (optionsMappings != null)
            {
                optionsCulture.Mappings = optionsMappings;
                _options.Cultures.Add(optionsCulture);
            }
            AddChildControl(_options, SR.GetString("editorPartOptionsButton"));

            _specifiedValues = new TextBox();
            _specifiedValues.CssClass = "UserInput";
            _specifiedValues.Columns = 20;
            _specifiedValues.Width = new Unit(176, UnitType.Pixel);
            _specifiedValues.Attributes["ms-TlPnWiden"] = "true";
            // The dictionary is shown as "key=value; key=value", for example "a=1; b=2".
            _specifiedValues.Text = ConvertUtilities.Concatenate(EntityPart.SpecifiedDictionary, "=", "; ");
            AddChildControl(_specifiedValues, SR.GetString("editorPartSpecifiedValues"), SR.GetString("editorPartSpecifiedValuesTooltip"));

            _parametersPrefix = new TextBox();
            _parametersPrefix.CssClass = "UserInput";
            _parametersPrefix.Columns = 20;
            _parametersPrefix.Width = new Unit(176, UnitType.Pixel);
            _parametersPrefix.Attributes["ms-TlPnWiden"] = "true";
            _parametersPrefix.Text = EntityPart.ParametersPrefix;
            AddChildControl(_parametersPrefix, SR.GetString("editorPartParametersPrefix"));
        }

        private void ClearWebPartTempFields(WebPart wp)
        {
            // The cast throws if the saved part is not an EntityMethodPart.
            EntityMethodPart newced = (EntityMethodPart)wp;
            newced.TempStore = newced.CustomForms;
        }

        protected EntityMethodPart EntityPart
        {
            get
            {
                // The edited web part must be an EntityMethodPart, otherwise this cast throws.
                return (EntityMethodPart)WebPartToEdit;
            }
        }

        protected override bool ShowActionsMenu
        {
            get
            {
                return false;
            }
        }

        protected override void AddOptions(IList<Control> optionControls)
        {
            // The base options are added first, so the tab display mode list comes last.
            base.AddOptions(optionControls);
            _tabsAsGroups = new EnumDropDownList();
            _tabsAsGroups.EnumTypeName = typeof(TabDisplayMode).AssemblyQualifiedName;
            EnumCulture culture = new EnumCulture();
            culture.Name = "fr-FR";
            string mappings = SR.GetStringWithDefault(culture.Culture, typeof(TabDisplayMode).FullName, null, new object[0]);
            if (mappings != null)
            {
                culture.Mappings = mappings;
                _tabsAsGroups.Cultures.Add(culture);
            }
            optionControls.Add(_tabsAsGroups);
        }

        // Controls
        private EnumDropDownList _okButtonPosition;
        private EnumDropDownList _tabsAsGroups;
        private CheckBox _alwaysShowTabStrip;

        private Button _entityChoiceButton;
        private Button _fieldsButton;
        private EnumCheckBoxList _options;
        private TextBox _specifiedValues;
        private TextBox _parametersPrefix;

        public override void SafeSyncChanges()
        {
            base.SafeSyncChanges();
            // The list takes the enum's name as text and only shows it after DataBind.
            _tabsAsGroups.Value = EntityPart.TabDisplayMode.ToString();
            _tabsAsGroups.DataBind();

            _options.Value = EntityPart.Options.ToString();
            _options.DataBind();

            // The property and the checkbox both take the part's current value.
            AlwaysShowTabs = EntityPart.AlwaysShowTabs;
            _alwaysShowTabStrip.Checked = AlwaysShowTabs;
        }

        public override bool SafeApplyChanges()
        {
            // When the base apply fails, the method returns without writing any value to the part.
            if (!base.SafeApplyChanges())
            {
                return false;
            }
            EntityDataSourcePartOptions o = (EntityDataSourcePartOptions)_options.TypedValue;
            EntityPart.Options = o;

            // The text, written for display as "key=value; key=value", goes back to
            // SpecifiedValues as one string after Nullify.
            EntityPart.SpecifiedValues = ConvertUtilities.Nullify(_specifiedValues.Text, true);
            EntityPart.AlwaysShowTabs = _alwaysShowTabStrip.Checked;
            // A selection that cannot convert to FormButtonPosition falls back to Top.
            EntityPart.OkButtonPosition = ConvertUtilities.ChangeType<FormButtonPosition>(_okButtonPosition.SelectedValue, FormButtonPosition.Top);
            EntityPart.ParametersPrefix = ConvertUtilities.Nullify(_parametersPrefix.Text, true);

            // The typed value is cast directly to TabDisplayMode, so the list must hold a value of
            // that enum.
            TabDisplayMode t = (TabDisplayMode)_tabsAsGroups.TypedValue;
            EntityPart.TabDisplayMode = t;

            return true;
        }
    }
}
