/*
 * Serves as the base editor pane for entity web parts and keeps page lifecycle errors from
 * breaking the page. Each lifecycle override (init, view state, data binding, child creation,
 * sync, apply and prerender) is sealed. Each one calls a virtual Safe* counterpart and stores any
 * exception in a shared list. When that list is not empty, RenderContents draws the errors in
 * place of the controls. SafeCreateChildControls builds the language drop-down, an options table
 * filled through AddOptions, and the toolbar and rights buttons. The AddChildControl helpers wrap
 * each control in section markup. The static helpers add buttons that open modal pages keyed by
 * the part's storage id and then post the page back.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Caching;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using System.Xml.Schema;
using GalreTo.Runtime;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Web;
using GalreTo.Runtime.Web.UI.WebControls;
using GalreTo.Runtime.SharePoint;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    /// <summary>
    /// Defines an entity tool part editor control.
    /// </summary>
    public class EntityEditorPart : EditorPart
    {
        /// <summary>
        /// Created in SafeCreateChildControls and read in SafeApplyChanges, so child controls must
        /// exist before changes are applied.
        /// </summary>
        private LanguageDropDown _languageDropDown;
        /// <summary>
        /// Created only when ShowActionsMenu is true. SafeApplyChanges reads it under the same
        /// condition, so the two must stay in step.
        /// </summary>
        private CheckBox _showActionsCheckBox;
        private Button _rightsButton;
        private Button _toolbarButton;

        /// <summary>
        /// Holds exceptions caught by every sealed lifecycle wrapper. Any entry makes
        /// RenderContents show the errors instead of the editor.
        /// </summary>
        private List<Exception> _exceptions = new List<Exception>();

        /// <summary>
        /// Provides a default parameterless public constructor, used for instantiate the current object via generic late bound helper methods.
        /// </summary>
        public EntityEditorPart()
        {
            // Turns off the part chrome, so only the section markup built here is drawn.
            this.ChromeType = PartChromeType.None;
        }

        /// <summary>
        /// Derived editors hide this with a narrower cast to their own part type.
        /// </summary>
        protected EntityPart EntityPart
        {
            get
            {
                return (EntityPart)this.WebPartToEdit;
            }
        }

        /// <summary>
        /// The button opens the form fields page in an 800x600 dialog, with query
        /// "r=1&amp;s=&lt;storage id&gt;". After the dialog closes, the script always calls
        /// SubmitFormPost with the current raw URL, and its trailing return false cancels the
        /// button's own submit. The button is disabled while the part has no entity.
        /// </summary>
        public static void AddChooseFormButton(EntityEditorPart part)
        {
            if (part == null)
                throw new ArgumentNullException("part");

            Button chooseFormButton = new Button();
            chooseFormButton.CssClass = "UserButton";
            VirtualPagePath chooseFormPagePath = new VirtualPagePath();
            chooseFormPagePath.PageType = VirtualPageType.FormFieldsEdit;

            chooseFormPagePath.Uri.Query = "r=1&s=" + part.EntityPart.StorageId;

            chooseFormButton.Width = Unit.Pixel(120);
            chooseFormButton.UseSubmitBehavior = true;
            chooseFormButton.OnClientClick = "window.showModalDialog('" + chooseFormPagePath.BuildVirtualPath(part.EntityPart.Project) + "','','center:yes;resizable:yes;dialogwidth:800px;dialogheight:600px;');SubmitFormPost('" + HttpUtility.JavaScriptStringEncode(part.Page.Request.RawUrl) + "');return false;";

            chooseFormButton.Text = Resources.SR.GetString("editorPartChangeFields");
            chooseFormButton.Enabled = part.EntityPart.Entity != null;
            part.AddChildControl(chooseFormButton, Resources.SR.GetString("editorPartFields"));

            // Only form editors do this: each time the button is added, the part is saved by
            // storage id through ClearWebPartTempFields.
            if (part is EntityFormEditorPart)
            {
                EntityPart.SaveWebPart(part.EntityPart.StorageId, new EntityPart.WebPartHandler(EntityFormEditorPart.ClearWebPartTempFields));
            }
        }

        /// <summary>
        /// The "mf" query value is the combined ReturnsCollection and NoParameters flags in their
        /// default string form. The page is posted back only when the dialog returns a truthy
        /// value; otherwise return false cancels the click. The created button is returned so
        /// callers can adjust it.
        /// </summary>
        public static Button AddEntityChoiceButton(EntityEditorPart part, string methodName, string viewName)
        {
            if (part == null)
                throw new ArgumentNullException("part");

            VirtualPagePath chooseEntityPagePath = new VirtualPagePath();
            chooseEntityPagePath.PageType = VirtualPageType.GridEntityChoice;

            MethodOptions methodOptions = 0
                | MethodOptions.ReturnsCollection;

            methodOptions |= MethodOptions.NoParameters;

            chooseEntityPagePath.Uri.Query = "s=" + part.EntityPart.StorageId + "&mf=" + methodOptions;

            Button chooseEntityButton = new Button();
            chooseEntityButton.CssClass = "UserButton";
            chooseEntityButton.Width = Unit.Pixel(120);
            chooseEntityButton.UseSubmitBehavior = true;
            chooseEntityButton.OnClientClick = "var ret=window.showModalDialog('" + chooseEntityPagePath.BuildVirtualPath(part.EntityPart.Project) + "','','center:yes;resizable:yes;dialogwidth:600px;dialogheight:500px;');if(ret) SubmitFormPost('" + HttpUtility.JavaScriptStringEncode(part.Page.Request.RawUrl) + "'); else return false;";
            chooseEntityButton.Text = Resources.SR.GetString("editorPartChangeEntity");

            // The tooltip is built from the entity type's full name, plus " - " and the display
            // name of each method or view that is found. For example, type Ns.Customer with method
            // display name "Load All" gives "Ns.Customer - Load All". A name that is not found
            // adds nothing.
            if (part.EntityPart.Entity != null)
            {
                string entityString = part.EntityPart.Entity.EntityType.FullName;

                if (!string.IsNullOrEmpty(methodName))
                {
                    GalreToMethodDescriptor method = part.EntityPart.Entity.GetMethod(methodName);
                    if (method != null)
                        entityString += " - " + method.DisplayName;
                }

                if (!string.IsNullOrEmpty(viewName))
                {
                    GalreToViewDescriptor view = part.EntityPart.Entity.GetView(viewName);
                    if (view != null)
                        entityString += " - " + view.DisplayName;
                }

                chooseEntityButton.ToolTip = Resources.SR.GetString("editorPartCurrentEntity", entityString);
            }

            part.AddChildControl(chooseEntityButton, Resources.SR.GetString("editorPartEntity"));
            return chooseEntityButton;
        }

        /// <summary>
        /// The lifecycle overrides from here on share one pattern: the sealed override delegates to
        /// the virtual Safe* method and records any exception instead of rethrowing it.
        /// </summary>
        protected sealed override void OnInit(EventArgs e)
        {
            try
            {
                SafeOnInit(e);
            }
            catch (Exception ex)
            {
                _exceptions.Add(ex);
            }
        }

        protected virtual void SafeOnInit(EventArgs e)
        {
            base.OnInit(e);
        }

        public sealed override void DataBind()
        {
            try
            {
                SafeDataBind();
            }
            catch (Exception ex)
            {
                _exceptions.Add(ex);
            }
        }

        public virtual void SafeDataBind()
        {
            base.DataBind();
        }

        protected sealed override void LoadViewState(object savedState)
        {
            try
            {
                SafeLoadViewState(savedState);
            }
            catch (Exception ex)
            {
                _exceptions.Add(ex);
            }
        }

        protected virtual void SafeLoadViewState(object savedState)
        {
            base.LoadViewState(savedState);
        }

        /// <summary>
        /// A caught exception makes the apply report failure, so derived SafeApplyChanges overrides
        /// that check the base result stop early.
        /// </summary>
        public sealed override bool ApplyChanges()
        {
            try
            {
                return SafeApplyChanges();
            }
            catch (Exception ex)
            {
                _exceptions.Add(ex);
                return false;
            }
        }

        /// <summary>
        /// This relies on _languageDropDown and, when shown, _showActionsCheckBox having been
        /// created by SafeCreateChildControls.
        /// </summary>
        public virtual bool SafeApplyChanges()
        {
            this.EntityPart.Language = _languageDropDown.Lcid;

            if (ShowActionsMenu)
                this.EntityPart.ShowActionsMenu = _showActionsCheckBox.Checked;

            return true;
        }

        public sealed override void SyncChanges()
        {
            try
            {
                SafeSyncChanges();
            }
            catch (Exception ex)
            {
                _exceptions.Add(ex);
            }
        }

        /// <summary>
        /// Creating child controls here lets derived sync code set values on fields that are built
        /// in SafeCreateChildControls.
        /// </summary>
        public virtual void SafeSyncChanges()
        {
            this.EnsureChildControls();
        }

        protected sealed override void OnPreRender(EventArgs e)
        {
            try
            {
                SafeOnPreRender(e);
            }
            catch (Exception ex)
            {
                _exceptions.Add(ex);
            }
        }

        protected virtual void SafeOnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
        }

        /// <summary>
        /// Returns the value kept in view state. With none stored, it falls back to the current UI
        /// culture's LCID, for example 1033 under en-US.
        /// </summary>
        public int SelectedLanguage
        {
            get
            {
                object lcid = this.ViewState["SelectedLanguage"];
                if (lcid != null)
                    return (int)lcid;
                return CultureInfo.CurrentUICulture.LCID;
            }
            set
            {
                this.ViewState["SelectedLanguage"] = value;
            }
        }

        protected Control AddSectionHead(string title)
        {
            // The title is written as raw HTML, and the section body div is left open for the
            // control that follows. AddDottedLine closes it.
            LiteralControl control = new LiteralControl("<div class='UserSectionHead'>&nbsp;" + title + "</div><div class='UserSectionBody'>&nbsp;");
            this.Controls.Add(control);
            return control;
        }

        /// <summary>
        /// Closes the section body div opened by AddSectionHead or AddSectionLabel, then draws the
        /// separator. Passing true adds two line breaks before the close.
        /// </summary>
        protected void AddDottedLine(bool linefeeds)
        {
            if (linefeeds)
                this.Controls.Add(new LiteralControl("<br /><br /></div><div style='width:100%' class='UserDottedLine'></div>"));
            else
                this.Controls.Add(new LiteralControl("</div><div style='width:100%' class='UserDottedLine'></div>"));
        }

        /// <summary>
        /// Opens a section body div that it does not close, so the caller has to follow it with
        /// AddDottedLine.
        /// </summary>
        protected void AddSectionLabel(string label)
        {
            this.Controls.Add(new LiteralControl("<div class='UserSectionBody'><br/>&nbsp;" + label));
        }

        protected void AddChildControl(Control control, string title)
        {
            AddChildControl(control, title, null);
        }

        /// <summary>
        /// A RadioButtonList gets a zero-height body and no line breaks before the separator; other
        /// controls get the standard head and two breaks. The tooltip is applied only to WebControl
        /// instances and only when it is not empty.
        /// </summary>
        protected void AddChildControl(Control control, string title, string tooltip)
        {
            if (control == null)
                throw new ArgumentNullException("control");

            RadioButtonList radioButtonList = control as RadioButtonList;

            if (radioButtonList != null)
            {
                this.Controls.Add(new LiteralControl("<div class='UserSectionHead'>&nbsp;" + title + "</div><div class='UserSectionBody' height='0px'>&nbsp;"));
                this.Controls.Add(control);
                AddDottedLine(false);
            }
            else
            {
                AddSectionHead(title);
                this.Controls.Add(control);
                AddDottedLine(true);
            }

            WebControl webControl = control as WebControl;

            if (webControl != null && !string.IsNullOrEmpty(tooltip))
                webControl.ToolTip = tooltip;
        }

        protected sealed override void CreateChildControls()
        {
            try
            {
                SafeCreateChildControls();
            }
            catch (Exception ex)
            {
                _exceptions.Add(ex);
            }
        }

        /// <summary>
        /// Derived editors return false to drop the actions menu check box. Both AddOptions and
        /// SafeApplyChanges check this property.
        /// </summary>
        protected virtual bool ShowActionsMenu
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Each control added to the list becomes one padded row in the options table. Overrides
        /// that add their own controls should keep calling the base to keep the actions menu check
        /// box.
        /// </summary>
        protected virtual void AddOptions(IList<Control> optionControls)
        {
            if (ShowActionsMenu)
            {
                _showActionsCheckBox = new CheckBox();
                _showActionsCheckBox.Text = Resources.SR.GetString("editorPartShowActionsMenu");
                _showActionsCheckBox.Checked = EntityPart.ShowActionsMenu;
                optionControls.Add(_showActionsCheckBox);
            }
        }

        protected Button ToolbarButton
        {
            get
            {
                return _toolbarButton;
            }
        }

        protected Button RightsButton
        {
            get
            {
                return _rightsButton;
            }
        }

        /// <summary>
        /// Derived editors can return null to leave out the toolbar row. The dialog posts the page
        /// back only when it returns a truthy value.
        /// </summary>
        protected virtual Button CreateToolbarButton()
        {
            Button startButton = new Button();
            startButton.CssClass = "UserButton";

            VirtualPagePath toolbarPagePath = new VirtualPagePath();
            toolbarPagePath.PageType = VirtualPageType.ToolbarEdit;

            toolbarPagePath.Uri.Query = "s=" + this.EntityPart.StorageId;

            startButton.Width = Unit.Pixel(120);
            startButton.UseSubmitBehavior = true;
            startButton.OnClientClick = "var ret = window.showModalDialog('" + toolbarPagePath.BuildVirtualPath(this.EntityPart.Project) + "','','center:yes;resizable:yes;dialogwidth:600px;dialogheight:500px;');if (ret) SubmitFormPost('" + HttpUtility.JavaScriptStringEncode(this.Page.Request.RawUrl) + "');return false;";
            startButton.Text = Resources.SR.GetString("editorPartChangeToolbar");

            return startButton;
        }

        /// <summary>
        /// Opens the entity rights page for this part's storage id in the same kind of dialog as
        /// the toolbar button. Returning null leaves out the rights row.
        /// </summary>
        protected virtual Button CreateRightsButton()
        {
            Button startButton = new Button();
            startButton.CssClass = "UserButton";

            VirtualPagePath toolbarPagePath = new VirtualPagePath();
            toolbarPagePath.PageType = VirtualPageType.EntityRights;

            toolbarPagePath.Uri.Query = "s=" + this.EntityPart.StorageId;

            startButton.Width = Unit.Pixel(120);
            startButton.UseSubmitBehavior = true;
            startButton.OnClientClick = "var ret = window.showModalDialog('" + toolbarPagePath.BuildVirtualPath(this.EntityPart.Project) + "','','center:yes;resizable:yes;dialogwidth:600px;dialogheight:500px;');if (ret) SubmitFormPost('" + HttpUtility.JavaScriptStringEncode(this.Page.Request.RawUrl) + "');return false;";
            startButton.Text = Resources.SR.GetString("editorPartChangeRights");

            return startButton;
        }

        /// <summary>
        /// Creates child controls within the Safe loop.
        /// </summary>
        protected virtual void SafeCreateChildControls()
        {
            // Clearing first means a repeated creation pass does not add duplicate sections.
            ControlCollection controls = this.Controls;
            controls.Clear();

            _languageDropDown = new LanguageDropDown(this.EntityPart.Project.Cultures);
            // When a global LCID is configured, the drop-down is disabled. Its explanation is
            // copied into the title attribute so it still shows on hover.
            if (this.EntityPart != null && this.EntityPart.Project.Configuration.IsGlobalLcidDefined)
            {
                _languageDropDown.Enabled = false;
                _languageDropDown.ToolTip = Resources.SR.GetString("globalLcid");
                _languageDropDown.Attributes["title"] = _languageDropDown.ToolTip;
            }
            _languageDropDown.SelectLanguage(this.EntityPart.Language);
            AddChildControl(_languageDropDown, Resources.SR.GetString("editorPartLanguage"));

            List<Control> optionControls = new List<Control>();
            AddOptions(optionControls);

            // The options heading and table are added only when AddOptions contributed at least
            // one control.
            if (optionControls.Count > 0)
            {
                // options
                AddSectionHead(Resources.SR.GetString("editorPartOptions"));
                Table optionsTable = new Table();
                optionsTable.BorderWidth = Unit.Pixel(0);
                optionsTable.GridLines = GridLines.None;
                optionsTable.CellPadding = 0;
                optionsTable.CellSpacing = 0;
                optionsTable.Width = Unit.Percentage(100);
                this.Controls.Add(optionsTable);

                foreach (Control optionControl in optionControls)
                {
                    TableRow tr = new TableRow();
                    optionsTable.Rows.Add(tr);
                    TableCell tc = new TableCell();
                    tc.Style["padding-left"] = "10px";
                    tr.Cells.Add(tc);
                    tc.Controls.Add(optionControl);
                }
                AddDottedLine(true);
            }

            _toolbarButton = CreateToolbarButton();
            if (_toolbarButton != null)
                AddChildControl(_toolbarButton, Resources.SR.GetString("editorPartToolbar"));

            _rightsButton = CreateRightsButton();
            if (_rightsButton != null)
                AddChildControl(_rightsButton, Resources.SR.GetString("editorPartRights", System.Web.Security.Roles.Enabled ? "RoleProvider" : "SharePoint"));
        }

        /// <summary>
        /// Collected exceptions replace the normal contents. An exception thrown while rendering is
        /// written out as text, together with its full ToString output.
        /// </summary>
        protected override void RenderContents(HtmlTextWriter writer)
        {
            try
            {
                if (_exceptions.Count > 0)
                {
                    SharePoint.WebControls.EntityPart.RenderExceptions(writer, _exceptions);
                }
                else
                {
                    base.RenderContents(writer);
                }
            }
            catch (Exception ex)
            {
                writer.Write("A fatal error occured:<br/><pre>" + ex.ToString() + "</pre>");
            }
        }
    }
}
