/*
 * Shows a form for one method of the configured entity and hands the values entered in it to
 * connected web parts as a row. Settings live in ViewState or fields and are resolved only when
 * read: MethodName gives Method, FormName gives Form, and the CustomForms string gives
 * GalreToCustomForms through the project timeout cache. Outside edit mode, child control creation
 * builds the form and then fills it from the options, specified values and parameters prefix. A
 * form Command stores the form values and makes the part an event target, and
 * IWebPartRow.GetRowData passes those values, with the method key and entity type name added, to
 * the callback. Static helpers read page settings and the method back out of such dictionaries.
 */
namespace GalreTo.Runtime.SharePoint.WebControls
{
    using System;
    using System.Collections;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing.Design;
    using System.Xml.Serialization;
    using System.Text;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;

    using Microsoft.SharePoint.WebPartPages;

    using GalreTo.Runtime.Web.UI;
    using GalreTo.Runtime.Web.UI.WebControls;
    using GalreTo.Runtime.SharePoint.Resources;
    using GalreTo.Runtime.Web;
    using GalreTo.Runtime.Utilities;
    using GalreTo.Runtime.UI;
    using GalreTo.Runtime.Design;
    using System.Web.Security;

    using Res = GalreTo.Runtime.SharePoint.Resources.SR;

    /// <summary>
    /// Entity-wide method container part.
    /// </summary>
    public abstract class EntityMethodPart : EntityPart, IWebPartRow, IMethodEntityPart, IFormEntityPart
    {
        #region Fields

        /// <summary>
        /// Keys used in row dictionaries: GetRowData writes MethodToken and EntityToken, GetMethod
        /// reads them back, and GetMethod prefers a descriptor under MethodObjectToken over the
        /// name under MethodToken.
        /// </summary>
        public const string MethodToken = "_method";
        public const string MethodObjectToken = "_methodObject";
        public const string EntityToken = "_entity";
        public const string PageIndexToken = "_pageIndex";
        public const string PageSizeToken = "_pageSize";
        public const string PageOptionsToken = "_pageOptions";

        /// <summary>
        /// Set by the Method getter from Entity and MethodName; set to null when the entity or
        /// method name changes.
        /// </summary>
        private GalreToMethodDescriptor _method;
        /// <summary>
        /// Set by AddForm only when the first child of the built container is a FreeFormView; while
        /// it is null, DataBindFormControl and FormControl have nothing to work with.
        /// </summary>
        private FreeFormView _form;
        /// <summary>
        /// Filled by OnFormCommand, or by GetRowData from the form when no command has run, and
        /// then sent to row consumers.
        /// </summary>
        private IOrderedDictionary _values;
        /// <summary>
        /// Deserialized form of _customForms, kept here and in the project timeout cache.
        /// </summary>
        private GalreToForm[] _galreToCustomForms;
        private string _customForms;
        /// <summary>
        /// Parsed SpecifiedValues; set to null whenever SpecifiedValues changes so the next read
        /// parses it again.
        /// </summary>
        private IOrderedDictionary _specifiedDictionary;
        /// <summary>
        /// Set by OnFormCommand; while true, IsEventTarget reports true without asking the base
        /// class.
        /// </summary>
        private bool _formCommand;

        #endregion

        #region Protected Methods

        /// <summary>
        /// Creates a Part Editor control used to edit the Web Parts control's custom properties.
        /// </summary>
        /// <returns>An EditorPart control used to edit custom properties for the control.</returns>
        protected override EntityEditorPart CreateEntityEditorPart()
        {
            // The property editor for this part is always an EntityMethodEditorPart.
            return new EntityMethodEditorPart();
        }

        /// <summary>
        /// Gets a value indicating whether to show the web part toolbar.
        /// </summary>
        /// <value>
        /// <c>True</c> if show toolbar; otherwise, <c>false</c>.
        /// </value>
        public override bool ShowToolbar
        {
            get
            {
                // The toolbar is always hidden, and AddToolbar below adds nothing.
                return false;
            }
        }

        protected override bool IsEntityConfigurable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Adds the toolbar.
        /// </summary>
        protected override void AddToolbar()
        {
        }

        /// <summary>
        /// Checks the configuration.
        /// </summary>
        protected override void CheckConfiguration()
        {
            // The base checks run first. After them each failed check adds one message and
            // returns, so this method adds at most one message. For example, a MethodName that the
            // entity does not know gives only unknownMethodConfigured, and the form is not
            // checked.
            base.CheckConfiguration();

            if (!string.IsNullOrEmpty(this.MethodName) && this.Method == null)
            {
                this.AddMessage(Res.GetString("unknownMethodConfigured", this.MethodName));
                return;
            }

            // Form falls back to the method's default or first form when FormName matches nothing,
            // so this message appears only when no such fallback exists or Method is null.
            if (!string.IsNullOrEmpty(this.FormName) && this.Form == null)
            {
                this.AddMessage(Res.GetString("unknownFormConfigured", this.FormName));
                return;
            }

            // Checks for a missing method or form apply only once an entity is chosen.
            if (this.Entity != null)
            {
                if (this.Method == null)
                {
                    this.AddMessage(Res.GetString("noMethodConfigured"));
                    return;
                }

                if (this.Form == null)
                {
                    this.AddMessage(Res.GetString("noFormConfigured"));
                    return;
                }
            }
        }

        /// <summary>
        /// Gets/s a value indicating whether to show tabs.
        /// </summary>
        [WebPartStorage(Storage.Shared)]
        [Personalizable(PersonalizationScope.Shared)]
        [DefaultValue(false)]
        public bool AlwaysShowTabs
        {
            // An unset entry reads as false.
            get { object value = ViewState["AlwaysShowTabs"]; return (value != null && (bool)value); }
            set { ViewState["AlwaysShowTabs"] = value; }
        }

        [WebPartStorage(Storage.Shared)]
        [Personalizable(PersonalizationScope.Shared)]
        public virtual TabDisplayMode TabDisplayMode
        {
            // An unset entry reads as TabDisplayMode.Tab.
            get { object mode = ViewState["TabDisplayMode"]; return mode == null ? TabDisplayMode.Tab : (TabDisplayMode)mode; }
            set { ViewState["TabDisplayMode"] = value; }
        }


        /// <summary>
        /// Gets/s the ok button position.
        /// </summary>
        [WebPartStorage(Storage.Shared)]
        [Personalizable(PersonalizationScope.Shared)]
        public FormButtonPosition OkButtonPosition
        {
            // An unset entry reads as FormButtonPosition.Top.
            get { object position = ViewState["OkButtonPosition"]; return position == null ? FormButtonPosition.Top : (FormButtonPosition)position; }
            set { ViewState["OkButtonPosition"] = value; }
        }

        /// <summary>
        /// Gets/s the name of the form.
        /// </summary>
        /// <value>
        /// The name of the form.
        /// </value>
        [WebPartStorage(Storage.Shared)]
        [Personalizable(PersonalizationScope.Shared)]
        public string FormName
        {
            get
            {
                object value = ViewState["FormName"];

                if (value != null)
                    return (string)value;

                return null;
            }
            set
            {
                // The value is written only when it differs, so assigning the same name leaves the
                // state entry alone.
                if ((string)ViewState["FormName"] != value)
                    ViewState["FormName"] = value;
            }
        }

        /// <summary>
        /// Storage.None: this property is not stored with the part's web part storage.
        /// </summary>
        [WebPartStorage(Storage.None)]
        public override GalreToEntityDescriptor Entity
        {
            get
            {
                return base.Entity;
            }
            set
            {
                // The reset below runs only when the entity really changes, so assigning the same
                // descriptor keeps the chosen method and form.
                if (base.Entity != value)
                {
                    base.Entity = value;

                    // reset form and method for historical reasons
                    if (!this.IsLoadingProperties && !this.IsSavingProperties && !IsSecurityRestricted)
                    {
                        this.CustomForms = null;
                        this.Method = null;
                        this.FormName = null;
                    }
                }
            }
        }

        [WebPartStorage(Storage.Shared)]
        [Personalizable(PersonalizationScope.Shared)]
        public string CustomForms
        {
            // Holds the serialized custom forms. GalreToCustomForms deserializes this string, and
            // its setter writes the string back.
            get { return _customForms; }
            set
            {
                _customForms = value;
            }
        }

        /// <summary>
        /// Forms of the selected method, or an empty array when the entity or method is missing, so
        /// callers never receive null from here.
        /// </summary>
        GalreToFormDescriptor[] IFormEntityPart.GalreToForms
        {
            get
            {
                if (this.Entity == null || this.Method == null)
                    return new GalreToFormDescriptor[0];

                return this.Method.Forms;
            }
        }

        /// <summary>
        /// Gets/s all configured forms in this part.
        /// </summary>
        /// <value></value>
        [WebPartStorage(Storage.None)]
        public GalreToForm[] GalreToCustomForms
        {
            get
            {
                // Lookup order: this field, then the timeout cache entry for this part, then
                // deserializing _customForms. The result is cached only when it is not null, and
                // the property returns null when _customForms is empty.
                if (_galreToCustomForms == null)
                {
                    _galreToCustomForms = Project.TimeoutCacheManager.Get(this, "GalreToCustomForms") as GalreToForm[];

                    if (_galreToCustomForms == null && !string.IsNullOrEmpty(_customForms))
                    {
                        _galreToCustomForms = GalreToForm.DeserializeArray(_customForms);

                        if (_galreToCustomForms != null)
                        {
                            Project.TimeoutCacheManager.Add(this, "GalreToCustomForms", _galreToCustomForms);
                        }
                    }
                }

                return _galreToCustomForms;
            }
            set
            {
                // Re-serializing here keeps CustomForms matching the array that was assigned.
                _galreToCustomForms = value;
                _customForms = GalreToForm.SerializeArray(_galreToCustomForms);
            }
        }

        /// <summary>
        /// Gets/s the <see cref="GalreToMethodDescriptor"/> used to extract this data from database.
        /// </summary>
        /// <value></value>
        [WebPartStorage(Storage.None)]
        public GalreToMethodDescriptor Method
        {
            get
            {
                // The lookup runs again on each read while it yields null, and it needs both an
                // entity and a method name.
                if (_method == null && this.Entity != null && this.MethodName != null)
                {
                    _method = this.Entity.GetMethod(this.MethodName);
                }

                return _method;
            }
            set
            {
                // no check (could be cleared by base.Entity = altered entity)
                _method = value;
            }
        }

        /// <summary>
        /// Gets/s the Method configured.
        /// </summary>
        [WebPartStorage(Storage.Shared)]
        [Personalizable(PersonalizationScope.Shared)]
        public string MethodName
        {
            get
            {
                object value = ViewState["MethodName"];

                if (value != null)
                    return (string)value;

                return null;
            }
            set
            {
                // Only a real change to the name clears the dependent settings below.
                if ((string)ViewState["MethodName"] != value)
                {
                    ViewState["MethodName"] = value;

                    // Choosing a different method clears the cached method, form and custom
                    // forms, while the entity is kept.
                    if (!this.IsLoadingProperties && !this.IsSavingProperties && !IsSecurityRestricted)
                    {
                        this.CustomForms = null;
                        this.Method = null;
                        this.FormName = null;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the options.
        /// </summary>
        /// <value>The options.</value>
        [WebPartStorage(Storage.Shared)]
        [Personalizable(PersonalizationScope.Shared)]
        public EntityDataSourcePartOptions Options
        {
            // An unset entry reads as EntityDataSourcePartOptions.None.
            get { object options = ViewState["Options"]; return options == null ? EntityDataSourcePartOptions.None : (EntityDataSourcePartOptions)options; }
            set { ViewState["Options"] = value; }
        }


        /// <summary>
        /// Gets or sets the parameters prefix.
        /// </summary>
        [WebPartStorage(Storage.Shared)]
        [Personalizable(PersonalizationScope.Shared)]
        public string ParametersPrefix
        {
            get
            {
                object value = ViewState["ParametersPrefix"];

                if (value != null)
                    return (string)value;

                return null;
            }
            set
            {
                // Stores the result of Nullify(true), not the raw value, and only when the value
                // differs from the stored entry.
                if ((string)ViewState["ParametersPrefix"] != value)
                    ViewState["ParametersPrefix"] = value.Nullify(true);
            }
        }

        /// <summary>
        /// Gets or sets the specified values.
        /// </summary>
        [WebPartStorage(Storage.Shared)]
        [Personalizable(PersonalizationScope.Shared)]
        public string SpecifiedValues
        {
            get
            {
                object value = ViewState["SpecifiedValues"];

                if (value != null)
                    return (string)value;

                return null;
            }
            set
            {
                if ((string)ViewState["SpecifiedValues"] != value)
                {
                    // The cached dictionary is dropped together with the string, so
                    // SpecifiedDictionary never returns values from an older string.
                    ViewState["SpecifiedValues"] = value.Nullify(true);
                    _specifiedDictionary = null;
                }
            }
        }

        [WebPartStorage(Storage.None)]
        public IOrderedDictionary SpecifiedDictionary
        {
            get
            {
                // Parsed when first read after a change, through
                // NameValueCollectionCollection.ToDictionary.
                if (_specifiedDictionary == null)
                    _specifiedDictionary = new NameValueCollectionCollection(this.SpecifiedValues).ToDictionary();

                return _specifiedDictionary;
            }
        }

        /// <summary>
        /// Adds debug informations to the string builder.
        /// </summary>
        protected override void AddDebugInfo(StringBuilder sb)
        {
            // Adds the button position, tab mode, method key and form key to the base output. The
            // method signature, method options and form display name are added only when they
            // resolve.
            base.AddDebugInfo(sb);

            sb.AppendLine("OkButtonPosition: " + this.OkButtonPosition + ", TabDisplayMode: " + this.TabDisplayMode);

            sb.AppendLine("MethodKey: " + this.MethodName);

            if (this.Method != null)
            {
                sb.AppendLine("Method: '" + this.Method.Signature + "'");
                sb.AppendLine("Method Options: " + this.Method.Options);
            }

            sb.AppendLine("FormKey: " + this.FormName);

            if (this.Form != null)
            {
                sb.AppendLine("Form: " + (this.Form != null ? "'" + this.Form.DisplayName + "'" : null));
            }
        }

        /// <summary>
        /// Creates the child controls.
        /// </summary>
        protected override void SafeCreateChildControls()
        {
            // In edit mode no form is built or bound, so FormControl stays null there.
            base.SafeCreateChildControls();

            if (!EntityPart.InEditMode(this.Page))
            {
                this.AddForm();
                this.DataBindFormControl();
            }
        }

        /// <summary>
        /// Gets the form control.
        /// </summary>
        public FreeFormView FormControl
        {
            // Null until AddForm finds a FreeFormView in the built container.
            get
            {
                return _form;
            }
        }

        /// <summary>
        /// Binds a data source to the invoked server control and all its child controls.
        /// If this form control wasn't instanciated, no databinding is done.
        /// </summary>
        protected virtual void DataBindFormControl()
        {
            // Buffering do not do anything because data Sources are only used when we call GetData()
            if (_form == null)
                return;

            // Keys are compared ignoring case, so names that differ only in case end up as one
            // entry.
            OrderedDictionary result = new OrderedDictionary(StringComparer.OrdinalIgnoreCase);

            string parametersPrefix;

            // The part's own prefix is used unless it is empty and the project has a default. The
            // chosen value is a format string. For example, a default of "{0}_{1}_" on a part in a
            // zone titled "Main" at index 2 becomes "Main_2_".
            if (string.IsNullOrEmpty(this.ParametersPrefix) && !string.IsNullOrEmpty(this.Project.Configuration.DefaultParametersPrefix))
            {
                parametersPrefix = this.Project.Configuration.DefaultParametersPrefix;
            }
            else
            {
                parametersPrefix = this.ParametersPrefix;
            }

            if (parametersPrefix != null)
            {
                // Placeholder {0} receives the zone display title, or null when the part has no
                // zone, and {1} receives ZoneIndex.
                parametersPrefix = string.Format(parametersPrefix, this.Zone != null ? this.Zone.DisplayTitle : null, this.ZoneIndex);
            }

            // EntityDataSourcePart.GetData puts the values selected by Options, the specified
            // values and the prefix into result.
            EntityDataSourcePart.GetData(this.Options, this.SpecifiedDictionary, parametersPrefix, result);

            // Each collected entry overwrites any form value with the same key before binding.
            foreach (DictionaryEntry entry in result)
            {
                _form.Values[entry.Key] = entry.Value;
            }

            // Binding runs after all values are copied, so the form sees them during DataBind.
            _form.DataBind();
        }

        /// <summary>
        /// Renders the preview.
        /// </summary>
        /// <param name="writer">The writer.</param>
        protected override void RenderPreview(HtmlTextWriter writer)
        {
            // The preview shows the resolved form, using the same renderer as EntityFormPart.
            EntityFormPart.RenderFormPreview(writer, this.Form);
        }

        /// <summary>
        /// Adds the form.
        /// </summary>
        protected virtual void AddForm()
        {
            // Read once, because each read of Form searches the form lists again.
            GalreToFormDescriptor form = this.Form;

            if (form != null)
            {
                RendererType type = RendererType.Standard;
                VirtualControlOptions options = VirtualControlOptions.None;

                if (this.AlwaysShowTabs)
                    options |= VirtualControlOptions.FormAlwaysShowTabs;

                switch (this.TabDisplayMode)
                {
                    case TabDisplayMode.System:

                        if (this.Project.Configuration.DisplayTabsAsGroups)
                        {
                            options |= VirtualControlOptions.FormDisplayTabsAsGroups;
                        }

                        break;

                    case TabDisplayMode.Group:
                        options |= VirtualControlOptions.FormDisplayTabsAsGroups;
                        break;
                }

                // The path combines the standard renderer, the part language and the method-form
                // control type. The button flag is added to it next.
                VirtualControlPath path = new VirtualControlPath(type, this.Language, VirtualControlType.MethodForm);

                // Each known position adds its matching button flag to the path. Any other value
                // adds none.
                switch (this.OkButtonPosition)
                {
                    case FormButtonPosition.Top:
                        path.Options |= VirtualControlOptions.FormButtonTop;
                        break;
                    case FormButtonPosition.Bottom:
                        path.Options |= VirtualControlOptions.FormButtonBottom;
                        break;
                    case FormButtonPosition.Left:
                        path.Options |= VirtualControlOptions.FormButtonLeft;
                        break;
                    case FormButtonPosition.Right:
                        path.Options |= VirtualControlOptions.FormButtonRight;
                        break;
                }

                // Custom forms are built with this part's StorageId. Forms from the entity are
                // built from the page and path alone.
                Control container = form.IsCustom ? form.GetCustomForm(this.Page, path, this.StorageId) : form.GetForm(this.Page, path);

                // buffering do not support Bindings: no DataBind
                this.Controls.Add(container);

                if (container.Controls.Count > 0)
                {
                    // Only the first child is checked. If it is not a FreeFormView, no command
                    // handler is attached and no data binding happens.
                    _form = container.Controls[0] as FreeFormView;

                    if (_form != null)
                    {
                        // The handler stores the submitted values for GetRowData.
                        _form.Command += this.OnFormCommand;

                        // The cast expects the form to contain a Button with this ID.
                        Button fb = (Button)_form.FindControl("_cf_fb");

                        // With no connection consumers and no direct consumer, the button gets a
                        // resource text, a width of 300 pixels and is disabled, because there is
                        // no part to pass the values to.
                        if (!this.HasConsumers() && !this.HasDirectConsumer)
                        {
                            fb.Text = this.Project.GetGlobalResourceString(Res.GetString("noConnectionButton"));
                            fb.Width = Unit.Pixel(300);
                            fb.Enabled = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Read by AddForm, so it affects the button only if it is set before child controls are
        /// created.
        /// </summary>
        internal bool HasDirectConsumer { get; set; }

        /// <summary>
        /// Handles the Command event of the form control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Web.UI.WebControls.CommandEventArgs"/> instance containing the event data.</param>
        protected virtual void OnFormCommand(object sender, CommandEventArgs e)
        {
            // The sender's values are kept for GetRowData, and the flag makes IsEventTarget true.
            _values = ((FreeFormView)sender).Values;
            _formCommand = true;
        }

        /// <summary>
        /// Gets a value indicating if this web part is an event target.
        /// </summary>
        /// <value></value>
        public override bool IsEventTarget
        {
            get
            {
                if (_formCommand)
                    return true;

                return base.IsEventTarget;
            }
        }

        public GalreToFormDescriptor Form
        {
            get
            {
                // Resolution order: no method gives null. A plain FormName is matched by Key
                // against the entity's forms, not the method's. A custom name is matched by name
                // against GalreToCustomForms and converted to a descriptor. With no match, the
                // method's default form is used, then its first form, then null.
                if (this.Method == null)
                    return null;

                if (!string.IsNullOrEmpty(this.FormName))
                {
                    // Returns null for a name that is not a custom form name, which selects the
                    // search in the entity's forms.
                    string customFormName = GalreToForm.GetCustomFormName(this.FormName);

                    if (customFormName == null)
                    {
                        foreach (GalreToFormDescriptor form in this.Entity.Forms)
                        {
                            if (form.Key == this.FormName)
                                return form;
                        }
                    }
                    else
                    {
                        // An empty or unparsable custom form list gives no match, because
                        // GalreToCustomForms is then null.
                        foreach (GalreToForm form in this.GalreToCustomForms ?? new GalreToForm[0])
                        {
                            if (form.Name == customFormName)
                                return form.ToDescriptor(this.Entity);
                        }
                    }
                }

                if (this.Method.DefaultForm != null)
                    return this.Method.DefaultForm;

                if (this.Method.Forms.Length == 0)
                    return null;

                return this.Method.Forms[0];
            }
        }

        #endregion

        #region IWebPartRow

        void IWebPartRow.GetRowData(RowCallback callback)
        {
            // if no interconnections, we need to retrieve this info
            if (_values == null && _form != null && _form.HasValues)
            {
                _values = _form.Values;
            }

            // The callback is not invoked when there is no callback, no values or no resolved
            // method.
            if (callback != null && _values != null && this.Method != null)
            {
                // The method key and entity type name written here are the keys that GetMethod
                // later reads to find the method again.
                _values[MethodToken] = this.Method.Key;
                _values[EntityToken] = this.Method.Entity.EntityType.FullName;

                callback(_values);
            }
        }

        /// <summary>
        /// Gets the index of the page.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <param name="defaultValue">The default value.</param>
        public static int GetPageIndex(IOrderedDictionary values, int defaultValue)
        {
            // A missing key gives defaultValue. Any other value is converted by ChangeType, which
            // is also given defaultValue.
            object value = values[PageIndexToken];

            if (value == null)
                return defaultValue;

            return ConvertUtilities.ChangeType(value, defaultValue);
        }

        /// <summary>
        /// Gets the size of the page.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <param name="defaultValue">The default value.</param>
        public static int GetPageSize(IOrderedDictionary values, int defaultValue)
        {
            // Same rule as GetPageIndex, but for the page size entry.
            object value = values[PageSizeToken];

            if (value == null)
                return defaultValue;

            return ConvertUtilities.ChangeType(value, defaultValue);
        }

        public static PageOptions GetPageOptions(IOrderedDictionary values)
        {
            // The as cast returns null when the entry is missing or is not a PageOptions.
            return values[PageOptionsToken] as PageOptions;
        }

        /// <summary>
        /// Gets the method.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="values">The values.</param>
        public static GalreToMethodDescriptor GetMethod(GalreToProjectDescriptor project, IOrderedDictionary values)
        {
            // This overload throws instead of returning null when the dictionary names no entity
            // or method.
            return GetMethod(project, values, true);
        }

        /// <summary>
        /// Gets the method.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="values">The values.</param>
        /// <param name="throwIfNotFound">if set to <c>true</c> [throw if not found].</param>
        public static GalreToMethodDescriptor GetMethod(GalreToProjectDescriptor project, IOrderedDictionary values, bool throwIfNotFound)
        {
            if (project == null)
                throw new ArgumentNullException("project");

            if (values == null)
                throw new ArgumentNullException("values");

            // The entry must be a string or null, because the direct cast throws for any other
            // type.
            string entityName = (string)values[EntityToken];

            if (string.IsNullOrEmpty(entityName))
            {
                if (throwIfNotFound)
                    throw new ArgumentException(Res.GetString("invalidDictionary", EntityToken), "values");

                return null;
            }

            // The entity is looked up before the method object is checked. A descriptor stored
            // under MethodObjectToken is returned without checking which entity it belongs to.
            GalreToEntityDescriptor entity = project.GetEntity(entityName);
            GalreToMethodDescriptor method = (GalreToMethodDescriptor)values[MethodObjectToken];

            if (method != null)
                return method;

            string methodName = (string)values[MethodToken];

            if (string.IsNullOrEmpty(methodName))
            {
                // This exception has a null message and names "method" as its parameter.
                if (throwIfNotFound)
                    throw new ArgumentException(null, "method");

                return null;
            }

            // The method name is looked up on the entity that the entity name resolved to.
            return entity.GetMethod(methodName);
        }

        #endregion

        #region IWebPartRow

        /// <summary>
        /// Gets a value indicating whether or not to show the "ActionsMenu".
        /// </summary>
        /// <value></value>
        public override bool ShowActionsMenu
        {
            get
            {
                // The actions menu is always hidden, and the setter ignores assigned values.
                return false;
            }
            set
            {
            }
        }

        PropertyDescriptorCollection IWebPartRow.Schema
        {
            get
            {
                // The row schema is the selected method's parameter descriptors, or an empty
                // collection when no method resolves.
                if (this.Method == null)
                    return PropertyDescriptorCollection.Empty;

                return this.Method.ParameterDescriptors;
            }
        }

        #endregion
    }
}
