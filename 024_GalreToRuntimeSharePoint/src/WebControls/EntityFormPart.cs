/*
 * A SharePoint web part that shows one entity form. It picks the form descriptor, builds it as
 * child controls, binds it to a row from a connected row provider, and saves or deletes that row
 * from toolbar buttons. Form resolves FormName against the entity's own forms or against custom
 * forms parsed from the CustomForms string, and AddForm expects the generated control to hold the
 * data source at child index 0 and the form control at index 1. When connections activate, the
 * provider's row callback stores the row keys, and DataBindFromKeys chooses the view mode from
 * them, lowered to ReadOnly when the user lacks the matching right. Save and delete run the form
 * control's update, insert or delete, keep any data error in a shared exception field, and while
 * that field is set the part stops rebinding for the rest of the request.
 */
namespace GalreTo.Runtime.SharePoint.WebControls
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Configuration;
    using System.Data;
    using System.Reflection;
    using System.Security;
    using System.Security.Principal;
    using System.Text;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using Microsoft.SharePoint.WebControls;
    using Microsoft.SharePoint.WebPartPages;
    using GalreTo.Runtime.SharePoint.Resources;
    using GalreTo.Runtime.SharePoint.Utilities;
    using GalreTo.Runtime.Utilities;
    using GalreTo.Runtime.UI;

    /// <summary>
    /// Represents an entity part for form editing.
    /// </summary>
    public abstract class EntityFormPart : EntityPart, IFormEntityPart, IRebindable
    {
        /// <summary>
        /// Created in AddEarlyToolbarButtons only when the part has a toolbar, so they stay null
        /// without one. Their visibility and enabled state are set in AddToolbarButtons, not
        /// restored from view state.
        /// </summary>
        private SPLinkButton _saveButton;
        private SPLinkButton _deleteButton;
        /// <summary>
        /// Taken from children 1 and 0 of the generated form control in AddForm. Each stays null
        /// when the generated control has fewer children or a child has another type.
        /// </summary>
        private EntityFormControl _formControl;
        /// <summary>
        /// Set true once DataBindFromKeys has given the form keys and a mode, or when a save starts
        /// an update or insert. It gates whether the save and delete buttons are shown.
        /// </summary>
        private bool _formControlBound;
        /// <summary>
        /// Data error caught by the deleted, updated or inserted handlers, with a
        /// TargetInvocationException replaced by its inner exception. While it is set,
        /// AutoBindRowProvider is false and DataBindFromKeys returns early, so the form keeps what
        /// the failed operation left on screen.
        /// </summary>
        private Exception _formException;
        /// <summary>
        /// Parsed custom forms, filled lazily by GalreToCustomForms from _customForms. _customForms
        /// is the serialized text that is persisted as the shared CustomForms property.
        /// </summary>
        private GalreToForm[] _galreToCustomForms;
        private string _customForms;
        private EntityDataSourceControl _dataSourceControl;
        /// <summary>
        /// Last row keys received through OnRowCallBack. Rebind reuses them, and
        /// OnWebPartManagerConnectionsActivated binds from them.
        /// </summary>
        private IOrderedDictionary _rowData;

        /// <summary>
        /// Occurs when a form is added.
        /// </summary>
        public event EventHandler<EventArgs> FormAdded;

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityFormPart"/> class.
        /// </summary>
        public EntityFormPart()
        {
            // Default commands for the part, given as one comma-separated string.
            // OnWebPartManagerConnectionsActivated hides the form when FilterCommand rejects the
            // current command.
            this.AllowedCommand = "select, edit";
        }

        /// <summary>
        /// Gets the save button.
        /// </summary>
        protected SPLinkButton SaveButton
        {
            get
            {
                return _saveButton;
            }
        }

        /// <summary>
        /// Gets the delete button.
        /// </summary>
        protected SPLinkButton DeleteButton
        {
            get
            {
                return _deleteButton;
            }
        }

        /// <summary>
        /// Creates an entity editor part instance.
        /// </summary>
        /// <returns>The entity editor part instance.</returns>
        protected override EntityEditorPart CreateEntityEditorPart()
        {
            return new EntityFormEditorPart();
        }

        /// <summary>
        /// Adds toolbar buttons.
        /// </summary>
        protected override void AddToolbarButtons()
        {
            base.AddToolbarButtons();

            // Save appears only after the form was bound and when it is not read-only, which means
            // Edit or Insert mode. Delete also hides in Insert mode, because a row being inserted
            // has nothing to delete yet.
            _saveButton.Visible = _formControlBound && (_formControl != null) && (_formControl.CurrentMode != FormViewMode.ReadOnly);
            _deleteButton.Visible = _formControlBound && (_formControl != null) && (_formControl.CurrentMode != FormViewMode.Insert) && (_formControl.CurrentMode != FormViewMode.ReadOnly);

            // The enabled state follows the operation a save will run: create rights for an insert
            // and write rights for an update. For example, a user with write but no create right
            // sees a disabled save button in Insert mode.
            if ((_formControl != null) && (_formControl.CurrentMode == FormViewMode.Insert))
            {                
                _saveButton.Enabled = UserCanCreate;
            }
            else
            {                
                _saveButton.Enabled = UserCanWrite;
            }

            // Delete depends only on delete rights, whatever the mode. Its visibility was already
            // decided above.
            _deleteButton.Enabled = UserCanDelete;
        }

        /// <summary>
        /// Adds the early toolbar buttons.
        /// </summary>
        protected override void AddEarlyToolbarButtons()
        {
            base.AddEarlyToolbarButtons();

            // Without a toolbar no buttons are created and both button fields stay null.
            if (this.Toolbar == null)
            {
                return;
            }

            _saveButton = new SPLinkButton();

            // The resource key is looked up first, and its value is then passed through the
            // project's global resource lookup for the displayed text.
            _saveButton.Text = this.Project.GetGlobalResourceString(SR.GetString("saveToolbarButton"));
            _saveButton.ImageUrl = "/_layouts/images/save.gif";
            _saveButton.EnableViewState = false;
            // Switches the page form to multipart encoding before posting, so file inputs in the
            // entity form are sent along with the save.
            _saveButton.OnClientClick = "document.forms[0].encoding='multipart/form-data';";

            _saveButton.Click += new EventHandler(this.OnSaveButtonClick);

            this.Toolbar.Buttons.Controls.Add(_saveButton);

            _deleteButton = new SPLinkButton();

            _deleteButton.Text = this.Project.GetGlobalResourceString(SR.GetString("deleteToolbarButton"));
            _deleteButton.ImageUrl = "/_layouts/images/delete.gif";
            _deleteButton.EnableViewState = false;
            // Adds a browser confirm prompt that cancels the postback when declined. Single quotes
            // in the localized text are escaped so they cannot end the JavaScript string literal.
            _deleteButton.OnClientClick = string.Format("if (!confirm('{0}')) return false;", SharePointUtilities.EscapeSingleQuotes(SR.GetString("deleteConfirm")));

            _deleteButton.Click += new EventHandler(this.OnDeleteButtonClick);

            this.Toolbar.Buttons.Controls.Add(_deleteButton);
        }

        /// <summary>
        /// Delete button click event handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The instance containing the event data.</param>
        protected virtual void OnDeleteButtonClick(object sender, EventArgs e)
        {
            if (_formControl != null)
            {
                // The handler is attached just before DeleteItem, so any data source error lands
                // in _formException during the call. It is then shown as a validation message
                // instead of propagating.
                _formControl.ItemDeleted += new FormViewDeletedEventHandler(this.OnFormControlItemDeleted);
                _formControl.DeleteItem();
                
                if (_formException != null)
                {
                    this.AddValidationMessage(_formException);
                }
            }
        }

        /// <summary>
        /// Save button click event handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The instance containing the event data.</param>
        protected virtual void OnSaveButtonClick(object sender, EventArgs e)
        {
            // The language is set for the whole save, and the finally block resets it even when a
            // non-security exception escapes.
            this.SetLanguage();

            try
            {
                if (_formControl != null)
                {
                    // Every mode other than Insert is saved as an update. FormView only updates in
                    // Edit mode, so a read-only form is switched to Edit first.
                    if (_formControl.CurrentMode != FormViewMode.Insert)
                    {
                        _formControl.ChangeMode(FormViewMode.Edit);

                        try
                        {
                            _formControl.ItemUpdated += new FormViewUpdatedEventHandler(this.OnFormControlItemUpdated);
                            // Marked bound before the update, so that after a failure keeps the
                            // form in Edit mode AddToolbarButtons still shows the save button.
                            _formControlBound = true;
                            // Passing false means the page validators are not run by this call. A
                            // data error is reported through OnFormControlItemUpdated into
                            // _formException.
                            _formControl.UpdateItem(false);

                            if (_formException != null)
                            {
                                this.AddValidationMessage(_formException);
                            }
                        }
                        catch (SecurityException)
                        {
                            // A security failure is reported as a localized message, with
                            // ShowOpenToolPaneOnMessages turned off for it.
                            AddMessage(SR.GetString("securityException"));
                            this.ShowOpenToolPaneOnMessages = false;
                        }
                    }
                    else
                    {
                        try
                        {
                            // The insert path mirrors the update path: attach the handler, mark
                            // the form bound, insert without validation, then report any captured
                            // error.
                            _formControl.ItemInserted += new FormViewInsertedEventHandler(this.OnFormControlItemInserted);
                            _formControlBound = true;
                            _formControl.InsertItem(false);

                            if (_formException != null)
                            {
                                AddValidationMessage(_formException);
                            }
                        }
                        catch (SecurityException)
                        {
                            AddMessage(SR.GetString("securityException"));
                            this.ShowOpenToolPaneOnMessages = false;
                        }
                    }
                }
            }
            finally
            {
                this.ResetLanguage();
            }
        }

        /// <summary>
        /// Renders a form preview to the specified <see cref="T:System.Web.UI.HtmlTextWriter"/>.
        /// </summary>
        /// <param name="writer">The <see cref="T:System.Web.UI.HtmlTextWriter"/> that receives the form preview.</param>
        /// <param name="form">The form.</param>
        public static void RenderFormPreview(HtmlTextWriter writer, GalreToFormDescriptor form)
        {
            // A missing writer is an error, but a null form just renders nothing, not even the
            // outer table.
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            
            if (form == null)
            {
                return;
            }

            // Layout: one outer row per tab, holding a bordered header cell with the tab name and
            // then a nested table. That nested table has one cell per column, and each cell holds
            // an ms-formtable with one row per field.
            writer.Write("<table cellspacing=\"0\" border=\"0\" style=\"width:100%;border-collapse:collapse;\">");

            foreach (GalreToTabDescriptor tab in form.Tabs)
            {
                writer.Write("<tr><td><table style=\"width:100%;border-collapse:collapse;\">");
                writer.Write("<tr><td style=\"border:1px solid #CCCCCC;border-bottom:none;border-right:none;padding:5px;white-space:nowrap;\">");
                writer.Write("<b>");
                writer.Write(SR.GetString("tab"));
                writer.Write("</b>: ");
                writer.Write(HttpUtility.HtmlEncode(tab.Name));
                writer.Write("</td><td style=\"width:100%;border:1px solid #CCCCCC;border-bottom:none;border-left:none;\">&nbsp;</td></tr>");
                writer.Write("<tr><td colspan=\"2\" style=\"border:1px solid #CCCCCC;border-top:none;\">");
                writer.Write("<table cellspacing=\"0\" border=\"0\" style=\"width:100%;border-collapse:collapse;\"><tr>");

                foreach (GalreToColumnDescriptor column in tab.Columns)
                {
                    writer.Write("<td valign=\"top\" width=\"");
                    // Integer division gives the column width: 3 columns give 33%, 7 give 14%. A
                    // tab with no columns never enters this loop, so no division by zero is
                    // reached.
                    writer.Write(100 / tab.Columns.Length);
                    writer.Write("%\">");
                    writer.Write("<table class=\"ms-formtable\" cellspacing=\"0\" border=\"0\" style=\"width:100%;border-collapse:collapse;margin-top:8px;\">");

                    // This counter only goes from 0 to 1. It marks the first field row of the
                    // column so that both of its cells drop their top border.
                    int nFormTablefield = 0;

                    foreach (GalreToFieldDescriptor field in column.Fields)
                    {
                        writer.Write("<tr><td class=\"ms-formlabel\" style=\"");
                        // The label width comes from the field's column settings and is written as
                        // the CSS width of the label cell.
                        if (!string.IsNullOrEmpty(field.Column.LabelWidth))
                        {
                            writer.Write("width:");
                            writer.Write(field.Column.LabelWidth);
                            writer.Write(";");
                        }
                        if (nFormTablefield == 0)
                        {
                            writer.Write("border-top:none;");
                        }

                        writer.Write("\">");
                        writer.Write(HttpUtility.HtmlEncode(field.Name));
                        writer.Write("</td><td class=\"ms-formbody\" style=\"");

                        if (nFormTablefield == 0)
                        {
                            writer.Write("border-top:none;");
                            // The increment sits in the second check so that the first row's label
                            // cell and body cell both receive border-top:none.
                            nFormTablefield++;
                        }

                        writer.Write("\">");

                        if (!string.IsNullOrEmpty(field.Format))
                        {
                            writer.Write(" <b>" + SR.GetString("format") + "</b>: '" + HttpUtility.HtmlEncode(field.Format) + "'");
                        }

                        // The display label is listed only when it differs from the field name and
                        // the label is actually shown.
                        if ((field.Name != field.DisplayName) && field.ShowLabel)
                        {
                            writer.Write(" <b>" + SR.GetString("label") + "</b>: '" + HttpUtility.HtmlEncode(field.DisplayName) + "'");
                        }

                        // IsLabel takes priority, so a label-only field is never also reported as
                        // not showing its label.
                        if (field.IsLabel)
                        {
                            writer.Write(" <b>" + SR.GetString("doesNotShowData") + "</b>");
                        }
                        else if (!field.ShowLabel)
                        {
                            writer.Write(" <b>" + SR.GetString("doesNotShowLabel") + "</b>");
                        }

                        GalreToRendererDescriptor[] renderers = field.Renderers;

                        // One renderer gets the singular heading and several get the plural, and
                        // each is listed through RenderRendererPreview. With none, the field's web
                        // renderer is named and marked as the default type.
                        if (renderers.Length > 0)
                        {
                            writer.Write(" <b>");
                            
                            if (renderers.Length > 1)
                            {
                                writer.Write(SR.GetString("renderers"));
                            }
                            else
                            {
                                writer.Write(SR.GetString("renderer"));
                            }

                            writer.Write("</b>:");
                            writer.Write(" <br/>");

                            foreach (GalreToRendererDescriptor renderer in renderers)
                            {
                                RenderRendererPreview(writer, renderer);
                            }
                        }
                        else
                        {
                            writer.Write(" <b>" + SR.GetString("renderer") + "</b>: ");
                            writer.Write(HttpUtility.HtmlEncode(field.GetRenderer(RendererType.Web).Name));
                            writer.Write(" [" + SR.GetString("type") + ": " + SR.GetString("defaultType") + "]");
                        }

                        // Custom renderers are listed after the regular ones, and only when there
                        // are any.
                        renderers = field.CustomRenderers;
                        if (renderers.Length > 0)
                        {
                            writer.Write("<br><b>");

                            if (renderers.Length > 1)
                            {
                                writer.Write(SR.GetString("customRenderers"));
                            }
                            else
                            {
                                writer.Write(SR.GetString("customRenderer"));
                            }

                            writer.Write("</b>: <br/>");

                            foreach (GalreToRendererDescriptor renderer in renderers)
                            {
                                RenderRendererPreview(writer, renderer);
                            }
                        }

                        writer.Write("</td></tr>");
                    }

                    // Each column cell is followed by an empty spacer cell.
                    writer.Write("</table></td><td>&nbsp;</td>");
                }

                // Closes the column row, the nested tab tables, and the outer row for this tab.
                writer.Write("</tr></table></td></tr></table></td></tr>");
            }

            writer.Write("</table>");
        }

        /// <summary>
        /// Renders a renderer preview to the specified HTML text writer.
        /// </summary>
        /// <param name="writer">The HTML writer.</param>
        /// <param name="renderer">The renderer.</param>
        public static void RenderRendererPreview(HtmlTextWriter writer, GalreToRendererDescriptor renderer)
        {
            // Both arguments are required here, unlike RenderFormPreview, which quietly accepts a
            // null form.
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            
            if (renderer == null)
            {
                throw new ArgumentNullException("renderer");
            }

            writer.Write(HttpUtility.HtmlEncode(renderer.Name));
            writer.Write(" " + SR.GetString("key") + ": ");
            writer.Write(HttpUtility.HtmlEncode(renderer.Key));
            writer.Write(" [" + SR.GetString("type") + ": ");
            // The renderer type is written as its value text without HTML encoding.
            writer.Write(renderer.RendererType);
            writer.Write("] <a href=\"#\"");

            // A new GUID in "N" format (32 hex digits, no hyphens) gives each tooltip its own id.
            // The same name links the anchor's attributes to the tooltip body, so several previews
            // on one page don't clash.
            string name = Guid.NewGuid().ToString("N");

            EntityGridPart.RenderTooltipAttributes(writer, name);

            writer.Write(">Xml</a>");

            // tooltip text

            List<string> lines = new List<string>();
            // The tooltip holds a single line: the renderer's whole XML document.
            lines.Add(renderer.Document.OuterXml);

            writer.Write("<br/>");

            EntityGridPart.RenderTooltip(writer, name, "Renderer Xml", lines);
        }

        /// <summary>
        /// Renders the preview content to the specified HTML text writer.
        /// </summary>
        /// <param name="writer">The HTML writer.</param>
        protected override void RenderPreview(HtmlTextWriter writer)
        {
            // Previews the form that Form currently resolves to; the output is empty when there is
            // none.
            RenderFormPreview(writer, this.Form);
        }

        /// <summary>
        /// Rised when the form item is deleted.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event argument.</param>
        protected virtual void OnFormControlItemDeleted(object sender, FormViewDeletedEventArgs e)
        {
            // The error is kept for OnDeleteButtonClick, unwrapped from a
            // TargetInvocationException so the message shows the underlying exception. Setting
            // ExceptionHandled stops FormView from throwing it again.
            if (e.Exception != null)
            {
                _formException = e.Exception;
                if (_formException is TargetInvocationException)
                {
                    _formException = (_formException as TargetInvocationException).InnerException;
                }
                
                e.ExceptionHandled = true;
            }
        }

        /// <summary>
        /// Rised when the form item is updated.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event argument.</param>
        protected virtual void OnFormControlItemUpdated(object sender, FormViewUpdatedEventArgs e)
        {
            if (e.Exception != null)
            {
                // Same capture as the delete handler. KeepInEditMode also keeps the form in Edit
                // mode with the user's entered values, instead of returning to read-only after a
                // failed update.
                _formException = e.Exception;
                if (_formException is TargetInvocationException)
                {
                    _formException = (_formException as TargetInvocationException).InnerException;
                }
                
                e.ExceptionHandled = true;
                e.KeepInEditMode = true;
            }
        }

        /// <summary>
        /// Rised when the form item is created.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event argument.</param>
        protected virtual void OnFormControlItemCreated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Rised when the form item is inserted.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event argument.</param>
        protected virtual void OnFormControlItemInserted(object sender, FormViewInsertedEventArgs e)
        {
            if (e.Exception != null)
            {
                // Same capture as the other handlers. KeepInInsertMode keeps the new-row form and
                // its entered values after a failed insert.
                _formException = e.Exception;
                if (_formException is TargetInvocationException)
                {
                    _formException = (_formException as TargetInvocationException).InnerException;
                }
                
                e.ExceptionHandled = true;
                e.KeepInInsertMode = true;
            }
        }

        /// <summary>
        /// Checks the part configuration.
        /// </summary>
        protected override void CheckConfiguration()
        {
            base.CheckConfiguration();
            
            // Form falls back to the entity's default or first form when FormName matches nothing.
            // So Form is null only when there is no entity, or the entity has no default form and
            // no forms. A non-empty FormName then yields unknownFormConfigured even without an
            // entity.
            if (!string.IsNullOrEmpty(this.FormName) && (this.Form == null))
            {
                AddMessage(SR.GetString("unknownFormConfigured", this.FormName));
            }
            else if ((this.Entity != null) && (this.Form == null))
            {
                AddMessage(SR.GetString("noFormConfigured"));
            }
        }

        /// <summary>
        /// Gets or sets the form name.
        /// </summary>
        /// <value>The form name.</value>
        [WebPartStorage(Storage.Shared), Personalizable(PersonalizationScope.Shared)]
        public string FormName
        {
            get
            {
                // Kept in view state and returned as null when never set.
                object o = ViewState["FormName"];

                if (o != null)
                {
                    return (string)o;
                }

                return null;
            }
            set
            {
                ViewState["FormName"] = value;
            }
        }

        /// <summary>
        /// Add debug information.
        /// </summary>
        /// <param name="sb">The <see cref="T:System.Text.StringBuilder"/> that contains the information.</param>
        protected override void AddDebugInfo(StringBuilder sb)
        {
            base.AddDebugInfo(sb);
            sb.AppendLine("TabDisplayMode: " + this.TabDisplayMode);
            sb.AppendLine("FormKey: " + this.FormName);
            // Shows the quoted display name, or nothing after the label when no form resolves,
            // because concatenating null adds no text.
            sb.AppendLine("Form: " + (this.Form != null ? "'" + this.Form.DisplayName + "'" : null));
        }

        /// <summary>
        /// Called by the ASP.NET page framework to notify server controls that use composition-based implementation to create any child controls they contain in preparation for posting back or rendering.
        /// </summary>
        protected override void SafeCreateChildControls()
        {
            base.SafeCreateChildControls();

            // When InEditMode reports true for the page, no form is built here, so _formControl
            // and _dataSourceControl are not assigned by this call.
            if (!InEditMode(this.Page))
            {                
                AddForm();
            }
        }

        /// <summary>
        /// Gets or sets the tab display mode.
        /// </summary>
        /// <value>The tab display mode.</value>
        [WebPartStorage(Storage.Shared), Personalizable(PersonalizationScope.Shared)]
        public virtual TabDisplayMode TabDisplayMode
        {
            get
            {
                object o = ViewState["TabDisplayMode"];

                if (o != null)
                {
                    return (TabDisplayMode)o;
                }

                // Tab is the default when no value was stored.
                return TabDisplayMode.Tab;
            }
            set
            {
                ViewState["TabDisplayMode"] = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the row provider is bound automatically.
        /// </summary>
        /// <value><c>true</c> if the row provider is bound automatically; otherwise, <c>false</c>.</value>
        protected virtual bool AutoBindRowProvider
        {
            get
            {
                // Automatic binding needs no pending form error, plus one of these: this part or
                // its row provider is the event target, or the provider is autobindable.
                return _formException == null && (this.IsRowProviderEventTarget || this.IsEventTarget || this.IsRowProviderAutobindable);
            }
        }

        /// <summary>
        /// <see cref="M:Microsoft.SharePoint.WebPartPages.WebPart.OnWebPartManagerConnectionsActivated(System.EventArgs)"/> is called when the part is initialized.
        /// </summary>
        protected override void OnWebPartManagerConnectionsActivated()
        {
            base.OnWebPartManagerConnectionsActivated();
            
            // A rejected command hides the form and skips all binding for this request.
            if (this.FilterCommand(this.CommandName))
            {
                if (_formControl != null)
                {
                    _formControl.Visible = false;
                }

                return;
            }
            
            // Without a provider there are no row keys, so the form is only shown read-only. With
            // one, the provider is asked for its row, and the callback reaches DataBindFromKeys
            // through OnRowCallBack.
            if (this.RowProvider == null)
            {
                if (_formControl != null)
                {
                    _formControl.ChangeMode(FormViewMode.ReadOnly);
                }
            }
            else if (AutoBindRowProvider)
            {
                this.RowProvider.GetRowData(new RowCallback(OnRowCallBack));
            }

            if (_formControl != null)
            {
                // Visibility is decided in steps. The form starts visible, is hidden unless the
                // provider is the event target, and is shown and rebound again when this part is
                // the target or the provider is autobindable. In edit mode it is always hidden.
                _formControl.Visible = true;

                if (!InEditMode(this.Page))
                {
                    if (!IsRowProviderEventTarget)
                    {
                        _formControl.Visible = false;
                    }

                    if (this.IsEventTarget || this.IsRowProviderAutobindable)
                    {
                        // Binds from the stored row keys. When no callback stored any, this passes
                        // null, which clears _formControlBound unless an error is pending.
                        this.DataBindFromKeys(_rowData);
                        _formControl.Visible = true;

                        // A provider that implements IRebindable is also asked to rebind, so it
                        // refreshes its own data after this part binds.
                        IRebindable rebindable = this.RowProvider as IRebindable;
                        if (rebindable != null)
                        {
                            rebindable.Rebind();
                        }
                    }
                }
                else
                {
                    _formControl.Visible = false;
                }
            }
        }

        /// <summary>
        /// Adds a form.
        /// </summary>
        /// <param name="part">The entity part.</param>
        /// <param name="form">The form.</param>
        /// <param name="rendererType">Type of the renderer.</param>
        /// <param name="dataSourceControl">The data source control.</param>
        /// <param name="formControl">The form control.</param>
        /// <returns>The form control instance.</returns>
        public static Control AddForm(EntityPart part, GalreToFormDescriptor form, RendererType rendererType, out EntityDataSourceControl dataSourceControl, out EntityFormControl formControl)
        {
            // Uses the part itself as the parent.
            return AddForm(part, null, form, rendererType, out dataSourceControl, out formControl);
        }

        /// <summary>
        /// Adds a form.
        /// </summary>
        /// <param name="part">The entity part.</param>
        /// <param name="parentControl">The parent control.</param>
        /// <param name="form">The form.</param>
        /// <param name="rendererType">Type of the renderer.</param>
        /// <param name="dataSourceControl">The data source control.</param>
        /// <param name="formControl">The form control.</param>
        /// <returns>The form control instance.</returns>
        public static Control AddForm(EntityPart part, Control parentControl, GalreToFormDescriptor form, RendererType rendererType, out EntityDataSourceControl dataSourceControl, out EntityFormControl formControl)
        {
            // Uses no extra virtual control options.
            return AddForm(part, parentControl, VirtualControlOptions.None, form, rendererType, out dataSourceControl, out formControl);
        }

        /// <summary>
        /// Adds a form.
        /// </summary>
        /// <param name="part">The entity part.</param>
        /// <param name="parentControl">The parent control.</param>
        /// <param name="options">The options.</param>
        /// <param name="form">The form.</param>
        /// <param name="rendererType">Type of the renderer.</param>
        /// <param name="dataSourceControl">The data source control.</param>
        /// <param name="formControl">The form control.</param>
        /// <returns>The form control instance.</returns>
        public static Control AddForm(EntityPart part, Control parentControl, VirtualControlOptions options, GalreToFormDescriptor form, RendererType rendererType, out EntityDataSourceControl dataSourceControl, out EntityFormControl formControl)
        {
            // Static counterpart of the instance AddForm. It applies no tab display mode, attaches
            // no ItemCreated handler and raises no FormAdded, and it returns the children through
            // out parameters instead of fields.
            if (part == null)
            {
                throw new ArgumentNullException("part");
            }
            
            if (form == null)
            {
                throw new ArgumentNullException("form");
            }
            
            // A null parent means the generated form is added directly under the part.
            if (parentControl == null)
            {
                parentControl = part;
            }

            // Both outputs start as null and keep that value whenever the expected child is
            // missing or has another type.
            formControl = null;
            dataSourceControl = null;

            VirtualControlPath path = new VirtualControlPath(rendererType, part.Language, VirtualControlType.EntityForm);
            path.Options = options;

            Control ret;
            
            // Custom forms are built with the part's StorageId, and regular forms from the
            // descriptor and path alone.
            if (form.IsCustom)
            {
                ret = form.GetCustomForm(part.Page, path, part.StorageId);
            }
            else
            {
                ret = form.GetForm(part.Page, path);
            }

            parentControl.Controls.Add(ret);

            // The generated control is expected to hold the data source at child index 0 and the
            // form control at index 1. The data source learns its part, and the form control is
            // linked to the data source.
            if (ret.Controls.Count > 0)
            {
                dataSourceControl = ret.Controls[0] as EntityDataSourceControl;
                if (dataSourceControl != null)
                {
                    dataSourceControl.EntityPart = part;
                }

                if (ret.Controls.Count > 1)
                {
                    formControl = ret.Controls[1] as EntityFormControl;
                    if (formControl != null)
                    {
                        formControl.EntityDataSourceControl = dataSourceControl;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Adds a form.
        /// </summary>
        protected virtual void AddForm()
        {
            GalreToFormDescriptor form = this.Form;

            if (form != null)
            {
                // The instance form is always built for the SharePoint renderer type and the
                // part's language.
                RendererType rendererType = RendererType.SharePoint;
                VirtualControlPath path = new VirtualControlPath(rendererType, this.Language, VirtualControlType.EntityForm);

                // System follows the project's DisplayTabsAsGroups setting, Group always renders
                // tabs as groups, and Tab or any other value leaves the options unchanged.
                switch (TabDisplayMode)
                {
                    case TabDisplayMode.System:
                        {
                            if (this.Project.Configuration.DisplayTabsAsGroups)
                            {
                                path.Options |= VirtualControlOptions.FormDisplayTabsAsGroups;
                            }
                            break;
                        }
                    case TabDisplayMode.Group:
                        {
                            path.Options |= VirtualControlOptions.FormDisplayTabsAsGroups;
                            break;
                        }
                }

                Control ret;
                
                if (form.IsCustom)
                {
                    ret = form.GetCustomForm(this.Page, path, this.StorageId);
                }
                else
                {
                    ret = form.GetForm(this.Page, path);
                }

                // The generated control is added under this part before its children are read.
                this.Controls.Add(ret);

                if (ret.Controls.Count > 0)
                {
                    _dataSourceControl = ret.Controls[0] as EntityDataSourceControl;
                    if (_dataSourceControl != null)
                    {
                        _dataSourceControl.EntityPart = this;
                    }

                    if (ret.Controls.Count > 1)
                    {
                        _formControl = ret.Controls[1] as EntityFormControl;
                        
                        if (_formControl != null)
                        {
                            _formControl.EntityDataSourceControl = _dataSourceControl;
                            
                            // OnFormControlItemCreated is empty here and exists for derived parts
                            // to override.
                            _formControl.ItemCreated += new EventHandler(this.OnFormControlItemCreated);
                        }
                    }

                    // FormAdded is raised whenever the generated control has at least one child,
                    // even if neither child has the expected type.
                    this.OnFormAdded(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Rised when the form is added.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event argument.</param>
        protected virtual void OnFormAdded(object sender, EventArgs e)
        {
            // With no subscribers this does nothing. Otherwise handlers receive the sender and
            // arguments passed in.
            if (this.FormAdded != null)
            {
                this.FormAdded(sender, e);
            }
        }

        /// <summary>
        /// Rebind the control.
        /// </summary>
        public virtual void Rebind()
        {
            // Does nothing until a row has arrived through OnRowCallBack.
            if (_rowData != null)
            {
                this.DataBindFromKeys(_rowData);
            }
        }

        /// <summary>
        /// Sets the form data source.
        /// </summary>
        /// <param name="dict">The data keys.</param>
        public virtual void DataBindFromKeys(IOrderedDictionary dict)
        {
            // The language is set for the whole bind, and the finally block resets it on every
            // return path and on a rethrow.
            this.SetLanguage();

            try
            {
                // No keys means no row: the form counts as unbound, unless an error is pending, in
                // which case the flag set by the failed save is kept.
                if (dict == null)
                {
                    if (_formException == null)
                    {
                        _formControlBound = false;
                    }
                    return;
                }

                // With a pending error the form is left as the failed operation left it, so a
                // fresh bind does not replace the posted values.
                if (_formException != null)
                {
                    return;
                }

                // Ensures AddForm has run, so the control fields below are set whenever a form
                // could be built.
                this.EnsureChildControls();

                if (_dataSourceControl == null)
                {
                    return;
                }

                if (_formControl == null)
                {
                    return;
                }

                // The mode comes from the special key in the dictionary, defaulting to ReadOnly,
                // and is lowered to ReadOnly when rights are missing. For example, keys asking for
                // Edit from a user without write rights bind read-only.
                FormViewMode formViewMode = GetFormViewMode(dict, FormViewMode.ReadOnly);

                if (formViewMode == FormViewMode.Insert)
                {
                    if (!UserCanCreate)
                    {
                        formViewMode = FormViewMode.ReadOnly;
                    }
                }
                else if (formViewMode == FormViewMode.Edit)
                {
                    if (!UserCanWrite)
                    {
                        formViewMode = FormViewMode.ReadOnly;
                    }
                }

                // The whole key dictionary, including the view mode entry, becomes the data source
                // values, and the method is chosen from the project and those keys.
                _dataSourceControl.Method = EntityMethodPart.GetMethod(Project, dict, false);
                _dataSourceControl.Values = dict;
                _formControl.ChangeMode(formViewMode);
                _formControlBound = true;
                
                try
                {
                    this.DataBindFormControl();
                }
                catch (GalreToRuntimeSharePointException ex)
                {
                    // Outside edit mode every such exception is rethrown. In edit mode only one
                    // with code 5628 is swallowed, and any other code is rethrown.
                    if (!InEditMode(this.Page))
                    {
                        throw;
                    }
                    else if (ex.Code != 5628)
                    {
                        throw;
                    }
                }
            }
            finally
            {
                this.ResetLanguage();
            }
        }

        /// <summary>
        /// Sets the form view mode.
        /// </summary>
        /// <param name="dictionary">The dictionary.</param>
        /// <param name="mode">The mode.</param>
        public static void SetFormViewMode(System.Collections.IDictionary dictionary, FormViewMode mode)
        {
            if (dictionary == null)
            {
                throw new ArgumentNullException("dictionary");
            }

            // The key is ":" plus the enum type name, which gives ":FormViewMode". It sits in the
            // same dictionary as the row's data keys.
            dictionary[":" + typeof(FormViewMode).Name] = mode;
        }

        /// <summary>
        /// Gets the form view mode from the specified dictionary.
        /// </summary>
        /// <param name="dictionary">The dictionary.</param>
        /// <param name="defaultMode">The default mode.</param>
        /// <returns>The form view mode.</returns>
        public static FormViewMode GetFormViewMode(System.Collections.IDictionary dictionary, FormViewMode defaultMode)
        {
            if (dictionary == null)
            {
                throw new ArgumentNullException("dictionary");
            }

            // A missing key or a null value returns defaultMode directly.
            object o = dictionary[":" + typeof(FormViewMode).Name];

            if (o == null)
            {
                return defaultMode;
            }

            // Otherwise the stored value is converted through ConvertUtilities, with defaultMode
            // passed as the fallback.
            return ConvertUtilities.ChangeType<FormViewMode>(o, defaultMode);
        }

        /// <summary>
        /// Databind the form control.
        /// </summary>
        protected virtual void DataBindFormControl()
        {
            // Virtual hook so derived parts can change how the form control is bound.
            _formControl.DataBind();
        }

        /// <summary>
        /// On row call back (event handler).
        /// </summary>
        /// <param name="rowData">The row data.</param>
        protected virtual void OnRowCallBack(object rowData)
        {
            // A null row is ignored and the previous _rowData is kept.
            if (rowData == null)
            {
                return;
            }

            // A row that is not an ordered dictionary leaves _rowData null, so DataBindFromKeys
            // then marks the form unbound.
            _rowData = rowData as IOrderedDictionary;

            this.DataBindFromKeys(_rowData);
        }

        /// <summary>
        /// Gets the <see cref="EntityDataSourceControl"/>.
        /// </summary>
        /// <value>The data source control.</value>
        public EntityDataSourceControl DataSourceControl
        {
            get
            {
                return _dataSourceControl;
            }
        }

        /// <summary>
        /// Gets the form control.
        /// </summary>
        /// <value>The form control.</value>
        public EntityFormControl FormControl
        {
            get
            {
                return _formControl;
            }
        }

        /// <summary>
        /// Gets the form exception.
        /// </summary>
        /// <value>The form exception.</value>
        public Exception FormException
        {
            get
            {
                return _formException;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the form control is bound.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if the form control is bound; otherwise, <c>false</c>.
        /// </value>
        public bool FormControlBound
        {
            get
            {
                return _formControlBound;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the actions menu for the Web Part Chrome.
        /// </summary>
        /// <returns>Always <c>false</c>.</returns>
        /// <remarks>The <see cref="EntityFormPart"/> don't support action menu.</remarks>
        public override bool ShowActionsMenu
        {
            get
            {
                // The actions menu is always off, and the setter ignores any value.
                return false;
            }
            set
            {
            }
        }

        /// <summary>
        /// Gets the form descriptor. If not null it can be a custom form.
        /// </summary>
        /// <value>The form.</value>
        [WebPartStorage(Storage.None)]
        public GalreToFormDescriptor Form
        {
            get
            {
                // Resolution order: a form named by FormName, then the entity's default form, then
                // its first form. For example, if GetCustomFormName gives null for "Orders", the
                // entity form with key "Orders" is used.
                if (this.Entity == null)
                {
                    return null;
                }

                if (!string.IsNullOrEmpty(this.FormName))
                {
                    // A non-null result means FormName refers to a custom form. That form is
                    // looked up by name in GalreToCustomForms and converted into a descriptor for
                    // this entity.
                    string customFormName = GalreToForm.GetCustomFormName(this.FormName);

                    if (customFormName == null)
                    {
                        foreach (GalreToFormDescriptor existingForm in this.Entity.Forms)
                        {
                            if (existingForm.Key == this.FormName)
                            {
                                return existingForm;
                            }
                        }
                    }
                    else
                    {
                        foreach (GalreToForm form in this.GalreToCustomForms)
                        {
                            if (form.Name == customFormName)
                            {
                                return form.ToDescriptor(this.Entity);
                            }
                        }
                    }
                }
                
                if (this.Entity.DefaultForm != null)
                {
                    return this.Entity.DefaultForm;
                }

                if (this.Entity.Forms.Length == 0)
                {
                    return null;
                }

                return this.Entity.Forms[0];
            }
        }

        /// <summary>
        /// Gets or sets the Entity for the control.
        /// </summary>
        /// <returns>The <see cref="GalreToEntityDescriptor"/>.</returns>
        /// <remarks>
        /// When set, <see cref="FormName"/> and <see cref="CustomForms"/> are set to null.
        /// </remarks>
        public override GalreToEntityDescriptor Entity
        {
            get
            {
                return base.Entity;
            }
            set
            {
                // Runs only on an actual change. Outside property loading or saving, and when not
                // security restricted, it clears CustomForms and FormName so they no longer select
                // forms of the previous entity.
                if (value != base.Entity)
                {
                    base.Entity = value;

                    if (!this.IsLoadingProperties && !this.IsSavingProperties)
                    {
                        if (!EntityPart.IsSecurityRestricted)
                        {
                            this.CustomForms = null;
                            this.FormName = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the forms XML descriptor that can be shared with every users.
        /// </summary>
        /// <value>The custom forms.</value>
        [Personalizable(PersonalizationScope.Shared), WebPartStorage(Storage.Shared)]
        public string CustomForms
        {
            get
            {
                return _customForms;
            }
            set
            {
                // Setting this string does not touch the parsed _galreToCustomForms array.
                _customForms = value;
            }
        }

        /// <summary>
        /// Returns an empty array instead of null when no entity is set.
        /// </summary>
        GalreToFormDescriptor[] IFormEntityPart.GalreToForms
        {
            get
            {
                if (this.Entity == null)
                {
                    return new GalreToFormDescriptor[0];
                }

                return this.Entity.Forms;
            }
        }

        /// <summary>
        /// Gets or sets the galreto custom forms.
        /// </summary>
        /// <value>The galreto custom forms.</value>
        [WebPartStorage(Storage.None)]
        public GalreToForm[] GalreToCustomForms
        {
            get
            {
                // Lookup order: the field, then the project's timeout cache keyed by this part and
                // name, then parsing _customForms. A parsed result is cached, and the result stays
                // null when the string is empty.
                if (_galreToCustomForms == null)
                {
                    // check the cache first
                    _galreToCustomForms = this.Project.TimeoutCacheManager.Get(this, "GalreToCustomForms") as GalreToForm[];

                    if (_galreToCustomForms == null && !string.IsNullOrEmpty(_customForms))
                    {
                        _galreToCustomForms = GalreToForm.DeserializeArray(_customForms);
                        if (_galreToCustomForms != null)
                        {
                            this.Project.TimeoutCacheManager.Add(this, "GalreToCustomForms", _galreToCustomForms);
                        }
                    }
                }
                return _galreToCustomForms;
            }
            set
            {
                // The serialized string is rebuilt from the new array, so the persisted
                // CustomForms property follows it.
                _galreToCustomForms = value;
                _customForms = GalreToForm.SerializeArray(_galreToCustomForms);
            }
        }
    }
}
