/*
 * Describes one field of a form, grid or method call, backed by a property descriptor, a parameter
 * descriptor or only a name. Constructors set that backing object, and SetView, SetEntity and
 * SetMethod attach the context and can look up the backing property or parameter by the field's
 * name. Derived values such as DisplayName, UIType, FieldType and IsRequired check the property
 * first, then the parameter, then fall back to defaults. Renderer keys are resolved into renderers
 * on first use under a project-wide lock. GetRenderer and GetColumnField then pick a renderer or
 * grid column, and each result passes through a project hook that may substitute it. Project is
 * found through Entity, or else through Column, so one of them must be set before anything that
 * needs the project is used.
 */
using System;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using GalreTo.Runtime.UI;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.SharePoint.WebControls;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.SharePoint.Resources;
using Microsoft.SharePoint.WebControls;

namespace GalreTo.Runtime.SharePoint
{
    /// <summary>
    /// Descriptor for GalreTo fields.
    /// </summary>
    public class GalreToFieldDescriptor : IFormattable, IDisplayable, INamed, IProjectObject
    {
        /// <summary>
        /// Custom renderers keyed by renderer type; adding a second renderer of the same type
        /// replaces the first, and GetRenderer checks this map before the resolved renderers.
        /// </summary>
        internal Dictionary<RendererType, GalreToRendererDescriptor> _customRenderers = new Dictionary<RendererType, GalreToRendererDescriptor>();
        GalreToPropertyDescriptor _property;
        GalreToParameterDescriptor _parameter;
        GalreToMethodDescriptor _method;
        string _name;
        /// <summary>
        /// Keys resolved into _renderers by ResolveRenderers; cleared to null when a key cannot be
        /// resolved.
        /// </summary>
        string[] _rendererKeys;
        string _textResourceKey;
        string _defaultText;
        string _displayName;
        /// <summary>
        /// Null means the text is derived in RequiredText; "~" means the project's configured text;
        /// text that trims to empty yields null from the getter.
        /// </summary>
        string _requiredText;

        GalreToViewDescriptor _view;
        GalreToEntityDescriptor _entity;
        /// <summary>
        /// Stays null until ResolveRenderers builds it; a non-null list means resolution already
        /// ran.
        /// </summary>
        List<GalreToRendererDescriptor> _renderers;

        /// <summary>
        /// Constructs a GalreToFieldDescriptor.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="textResourceKey"></param>
        public GalreToFieldDescriptor(string name, string textResourceKey) : this(name, textResourceKey, null)
        {
        }

        /// <summary>
        /// Constructs a GalreToFieldDescriptor.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="textResourceKey"></param>
        /// <param name="rendererKeys"></param>
        public GalreToFieldDescriptor(string name, string textResourceKey, params string[] rendererKeys)
        {
            // Only this constructor rejects a null name; the property, parameter and
            // name-with-options constructors do not check it.
            if (name == null) throw new ArgumentNullException("name");

            _name = name;
            _textResourceKey = textResourceKey;
            // The decamelized name is the base display text used by DisplayName when the field has
            // neither a property nor a parameter.
            _defaultText = ConvertUtilities.Decamelize(name);
            _rendererKeys = rendererKeys;
        }

        /// <summary>
        /// Constructs a GalreToFieldDescriptor.
        /// </summary>
        /// <param name="property"></param>
        internal GalreToFieldDescriptor(GalreToPropertyDescriptor property) : this(property, FieldOptions.None)
        {
        }

        /// <summary>
        /// Constructs a GalreToFieldDescriptor.
        /// </summary>
        /// <param name="property"></param>
        internal GalreToFieldDescriptor(GalreToPropertyDescriptor property, FieldOptions options, params string[] rendererKeys)
        {
            // This constructor leaves _name and _textResourceKey null, so later SetView or
            // SetEntity calls skip the name lookup unless a name is assigned afterwards.
            _property = property;
            this.Options = options;
            _rendererKeys = rendererKeys;

            if (_property != null)
            {
                // Format is copied once at construction; GetPropertyGridField later overwrites it
                // with the grid field's format.
                this.Format = _property.Format;
            }
        }

        /// <summary>
        /// Passing a null property means Format is not copied; the name then serves as both name
        /// and resource key, while _defaultText stays null.
        /// </summary>
        internal GalreToFieldDescriptor(string name, FieldOptions options) : this((GalreToPropertyDescriptor)null, options)
        {
            _name = name;
            _textResourceKey = _name;
        }

        /// <summary>
        /// Constructs a GalreToFieldDescriptor.
        /// </summary>
        /// <param name="parameter"></param>
        protected GalreToFieldDescriptor(GalreToParameterDescriptor parameter) : this(parameter, FieldOptions.None)
        {
        }

        /// <summary>
        /// Constructs a GalreToFieldDescriptor.
        /// </summary>
        /// <param name="parameter"></param>
        protected GalreToFieldDescriptor(GalreToParameterDescriptor parameter, FieldOptions options)
        {
            // No renderer keys are set here, so fields built from a parameter resolve an empty
            // renderer list and rely on custom or default renderers.
            _parameter = parameter;
            this.Options = options;
        }

        /// <summary>
        /// Gets the Property grid field.
        /// </summary>
        /// <param name="view"></param>
        /// <param name="gridField"></param>
        /// <returns></returns>
        public static GalreToFieldDescriptor GetPropertyGridField(GalreToViewDescriptor view, GalreToField gridField)
        {
            // Builds a descriptor for one grid column: an actions column, a row-version column, or
            // a column bound to a view property or a bare name.
            if (view == null) throw new ArgumentNullException("view");
            if (gridField == null) throw new ArgumentNullException("gridField");

            GalreToFieldDescriptor field;
            FieldOptions o;

            // For action columns only the delete, edit and select flags are carried over; any
            // other option on the grid field is dropped.
            if ((gridField.Options & FieldOptions.Action) != 0)
            {
                o = FieldOptions.None;

                if ((gridField.Options & FieldOptions.ActionDelete) != 0)
                    o |= FieldOptions.ActionDelete;

                if ((gridField.Options & FieldOptions.ActionEdit) != 0)
                    o |= FieldOptions.ActionEdit;

                if ((gridField.Options & FieldOptions.ActionSelect) != 0)
                    o |= FieldOptions.ActionSelect;

                // Action and row-version fields take a localized name and call SetView with false,
                // so no property is looked up for them.
                field = new GalreToFieldDescriptor(SR.GetString("partActions"), o);
                field.SetView(view, false);
            }
            else if ((gridField.Options & FieldOptions.RowVersion) != 0)
            {
                field = new GalreToFieldDescriptor(SR.GetString("rowVersion"), FieldOptions.RowVersion);
                field.SetView(view, false);
            }
            else
            {
                GalreToPropertyDescriptor lp = view.GetProperty(gridField.Name);
                if (lp == null)
                {
                    // No matching property: the field is name-only, with the grid name also used
                    // as resource key and no renderer keys.
                    field = new GalreToFieldDescriptor(gridField.Name, gridField.Name);
                }
                else
                {
                    field = new GalreToFieldDescriptor(lp, FieldOptions.None, lp.RendererKeys);

                    // The grid field's tri-state Sortable setting overrides the property's
                    // Sortable option only when it is not Unknown.
                    UnknownBoolean b = gridField.Properties.GetPropertyValue<UnknownBoolean>("Sortable", UnknownBoolean.Unknown);

                    if (b != UnknownBoolean.Unknown)
                    {
                        field.IsSortable = (b == UnknownBoolean.True ? true : false);
                    }
                    else
                    {
                        field.IsSortable = ((lp.Options & PropertyOptions.Sortable) != 0);
                    }
                }


                // For the property branch _name is still null, so SetView skips its lookup and
                // keeps lp; for the name-only branch the static path lookup runs against the view.
                field.SetView(view, true);
            }

            // Always overwrites Format, even with a null or empty grid format.
            field.Format = gridField.Format;
            // Only a ColumnWeb renderer from the grid definition is registered as custom; other
            // renderer types are not read here.
            string ruleXml = gridField.GetCustomRendererXml(RendererType.ColumnWeb);

            if (string.IsNullOrEmpty(ruleXml) == false)
            {
                field.AddCustomRenderer(new GalreToRendererDescriptor(RendererType.ColumnWeb, ruleXml));
            }

            // Property-backed fields get their name here, after SetView, so the earlier SetView
            // call did not search with this name.
            if (string.IsNullOrEmpty(field.Name))
            {
                field._name = gridField.Name;
            }

            if (string.IsNullOrEmpty(gridField.DisplayName) == false)
            {
                field.DisplayName = gridField.DisplayName;
            }

            return field;
        }

        /// <summary>
        /// Gets the GalreTo property.
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static GalreToPropertyDescriptor GetProperty(GalreToEntityDescriptor entity, string path)
        {
            // Resolves a dotted path segment by segment with exact, case-sensitive name matches,
            // taking the first match. For "Customer.City", "Customer" is found in
            // entity.Properties and "City" is then searched in that property's ProjectEntity.
            // Returns null if any segment is missing or a non-final segment has no ProjectEntity.
            if (string.IsNullOrEmpty(path)) return null;
            int i = path.IndexOf('.');

            if (i < 0)
            {
                foreach (GalreToPropertyDescriptor p in entity.Properties)
                {
                    if (p.Name == path)
                        return p;
                }

                return null;
            }
            else
            {
                string sub = path.Substring(0, i);
                GalreToPropertyDescriptor be = GetProperty(entity, sub);

                if (be == null)
                    return null;

                if (be.ProjectEntity == null)
                    return null;

                return GetProperty(be.ProjectEntity, path.Substring(i + 1));
            }
        }

        /// <summary>
        /// Gets the GalreTo property.
        /// </summary>
        /// <param name="view"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static GalreToPropertyDescriptor GetProperty(GalreToViewDescriptor view, string path)
        {
            // A single segment is matched against the view's own properties, but the first segment
            // of a dotted path is resolved against view.Entity. For "Order.Total", "Order" is
            // looked up among the entity's properties, not the view's.
            if (string.IsNullOrEmpty(path)) return null;
            int i = path.IndexOf('.');

            if (i < 0)
            {
                foreach (GalreToPropertyDescriptor p in view.Properties)
                {
                    if (p.Name == path)
                        return p;
                }

                return null;
            }
            else
            {
                string sub = path.Substring(0, i);
                GalreToPropertyDescriptor be = GetProperty(view.Entity, sub);

                if (be == null)
                    return null;

                if (be.ProjectEntity == null)
                    return null;

                return GetProperty(be.ProjectEntity, path.Substring(i + 1));
            }
        }

        /// <summary>
        /// Lookup runs only when a name exists and searchProperty is true; the result replaces
        /// _property even when it is null.
        /// </summary>
        internal void SetEntity(GalreToEntityDescriptor entity, bool searchProperty)
        {
            if (entity == null) throw new ArgumentNullException("entity");

            _entity = entity;

            if (_name != null)
            {
                if (searchProperty)
                {
                    _property = GetProperty(entity, _name);
                }
            }
        }

        /// <summary>
        /// Same as SetEntity but searches the view by path; a failed lookup sets _property to null.
        /// </summary>
        internal void SetView(GalreToViewDescriptor view, bool searchProperty)
        {
            if (view == null) throw new ArgumentNullException("view");

            _view = view;

            if (_name != null)
            {
                if (searchProperty)
                {
                    _property = GetProperty(view, _name);
                }
            }
        }

        /// <summary>
        /// Unlike SetView, a failed parameter search leaves _parameter unchanged; the first
        /// parameter whose name matches exactly wins.
        /// </summary>
        internal void SetMethod(GalreToMethodDescriptor method, bool searchParameter)
        {
            if (method == null) throw new ArgumentNullException("method");

            _method = method;

            if (_name != null)
            {
                if (searchParameter)
                {
                    foreach (GalreToParameterDescriptor p in method.Parameters)
                    {
                        if (p.Name == _name)
                        {
                            _parameter = p;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the label is shown or not.
        /// </summary>
        public bool ShowLabel
        {
            // ShowLabel is the inverse of the DontShowLabel flag, so the default options show the
            // label.
            get { return (this.Options & FieldOptions.DontShowLabel) != FieldOptions.DontShowLabel; }
            set
            {
                if (value)
                {
                    this.Options &= ~FieldOptions.DontShowLabel;
                }
                else
                {
                    this.Options |= FieldOptions.DontShowLabel;
                }
            }
        }

        /// <summary>
        /// Gets the field type.
        /// </summary>
        public Type FieldType
        {
            get 
            {
                // The property type takes precedence; null is returned for name-only fields.
                if (_property != null)
                    return _property.PropertyType;

                if (_parameter != null)
                    return _parameter.PropertyType;

                return null;
            }
        }


        /// <summary>
        /// Gets whether the field is required.
        /// </summary>
        public virtual bool IsRequired
        {
            get
            {
                // An explicit Required flag on the field wins; otherwise the property's flag, then
                // the parameter's flag, decides.
                if ((this.Options & FieldOptions.Required) == FieldOptions.Required) return true;

                if (_property != null)
                    return (_property.Options & PropertyOptions.Required) == PropertyOptions.Required;

                if (_parameter != null)
                    return (_parameter.Options & ParameterOptions.Required) == ParameterOptions.Required;

                return false;
            }
        }

        /// <summary>
        /// Gets or sets text indicating the field is required.
        /// </summary>
        public string RequiredText
        {
            // An explicit value is used first. Otherwise the text is null for fields that are not
            // required, for non-nullable value types (an int can never be left empty), and for
            // Label UI types. In every other case the project's configured required-field text is
            // returned.
            get 
            {
                if (_requiredText != null)
                {
                    if (_requiredText == "~")
                    {
                        // "~" gives the configured text even when the field is not required.
                        return this.Project.Configuration.RequiredFieldText;
                    }

                    if (_requiredText.Trim().Length == 0) return null;

                    return _requiredText;
                }

                if (IsRequired == false)
                    return null;

                if (this.FieldType != null)
                {
                    if (FieldType.IsValueType && ConvertUtilities.IsNullable(FieldType) == false)
                        return null;

                    if (this.UIType == UIType.Label)
                        return null;
                }

                return this.Project.Configuration.RequiredFieldText;
            }
            set
            {
                _requiredText = ConvertUtilities.Nullify(value, true);
            }
        }

        public GalreToMethodDescriptor Method
        {
            get { return _method; }
        }

        public GalreToViewDescriptor View
        {
            get { return _view; }
        }

        /// <summary>
        /// The view's entity takes precedence over an entity set through SetEntity.
        /// </summary>
        public GalreToEntityDescriptor Entity
        {
            get
            {
                if (_view != null)
                {
                    return _view.Entity;
                }

                return _entity;
            }
        }

        public virtual GalreToColumnDescriptor Column
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the display name of the field.
        /// </summary>
        public virtual string DisplayName
        {
            // An explicitly set name wins. Otherwise the base text comes from the property, then
            // the parameter, then the default text, and is used as the fallback for a resource
            // lookup by _textResourceKey. Without an entity the raw _name is returned, so a
            // property-backed field with no name and no view or entity returns null.
            get
            {
                if (_displayName != null) return _displayName;

                string name = _defaultText;

                if (_property != null)
                {
                    name = _property.DisplayName;
                }
                else if (_parameter != null)
                {
                    name = _parameter.DisplayName;
                }
                else
                {
                    // Name-only fields whose name starts with "-" fall back to an HTML
                    // non-breaking space instead of the default text.
                    if (_name.StartsWith("-"))
                        name = "&nbsp;";
                }

                if (Entity == null)
                    return _name;

                string s = this.Entity.Project.GetResourceString(_textResourceKey, name);

                // An empty resource result falls back to the raw name, not to the computed base
                // text.
                if (string.IsNullOrEmpty(s))
                    return _name;

                return s;
            }
            set
            {
                _displayName = value;
            }
        }

        /// <summary>
        /// Gets the resource text key.
        /// </summary>
        public string Key
        {
            get
            {
                return _textResourceKey;
            }
        }

        /// <summary>
        /// Gets the logical name of the field.
        /// </summary>
        public virtual string Name
        {
            get { return _name; }
            internal set { _name = value; }
        }

        /// <summary>
        /// Gets he object type of the field.
        /// </summary>
        public virtual UIType UIType
        {
            get
            {
                if (_property != null)
                {
                    return _property.UIType;
                }
                if (_parameter != null)
                {
                    return _parameter.UIType;
                }

                return UIType.Text;
            }
        }

        public virtual object Object
        {
            get
            {
                if (_property != null)
                {
                    return _property;
                }

                if (_parameter != null)
                {
                    return _parameter;
                }

                return null;
            }
        }

        


        /// <summary>
        /// For a property "Customer" whose entity has the display expression "Name", this returns
        /// "Customer.Name"; an empty expression returns just "Customer". It is null when the
        /// property does not reference an entity.
        /// </summary>
        public virtual string ProjectEntityDisplayExpression
        {
            get
            {
                if (_property == null) return null;
                if (_property.ProjectEntity == null) return null;

                if (string.IsNullOrEmpty(_property.ProjectEntity.DisplayExpression))
                    return _property.Name;

                return _property.Name + "." + _property.ProjectEntity.DisplayExpression;
            }
        }

        public virtual string Format
        {
            get;
            set;
        }

        public virtual bool IsSortable
        {
            get;
            set;
        }

        public virtual string BindObjectName
        {
            get
            {
                // Escapes ObjectName so it can be used inside a data-binding expression.
                return BaseUserControl.EscapeBindExpression(ObjectName);
            }
        }

        public virtual string ObjectName
        {
            get
            {
                // A dotted name is taken as an explicit binding path and returned unchanged.
                if (_name != null && _name.IndexOf('.') >= 0)
                {
                    return _name;
                }

                if (_property != null)
                {
                    // A reference to a non-lightweight entity binds through that entity's display
                    // expression, while a lightweight entity binds to the property itself.
                    if (_property.ProjectEntity != null && (_property.ProjectEntity.Options & EntityOptions.LightWeight) != EntityOptions.LightWeight)
                        return ProjectEntityDisplayExpression;

                    return _property.Name;
                }

                if (_parameter != null)
                {
                    return _parameter.Name;
                }

                return _name;
            }
        }

        public bool IsLabel
        {
            // IsLabel reads and toggles the IsLabel flag only, leaving the other option bits
            // untouched.
            get { return (this.Options & FieldOptions.IsLabel) == FieldOptions.IsLabel; }
            set
            {
                if (value)
                {
                    this.Options |= FieldOptions.IsLabel;
                }
                else
                {
                    this.Options &= ~FieldOptions.IsLabel;
                }
            }
        }

        public virtual GalreToParameterDescriptor Parameter
        {
            get { return _parameter; }
        }

        public virtual GalreToPropertyDescriptor Property
        {
            get
            {
                return _property;
            }
        }

        public virtual FieldOptions Options
        {
            get;
            set;
        }

        /// <summary>
        /// Requires a backing property, since its name is used for text and sorting and its display
        /// name for the header.
        /// </summary>
        public virtual SPMenuField GetMenuField(MenuTemplate menu)
        {
            SPMenuField field = new SPMenuField();
            field.TextFields = _property.Name;
            field.HeaderText = _property.DisplayName;
            field.SortExpression = _property.Name;
            // The menu template is cast to a Control to read the ID that links the column to the
            // menu.
            field.MenuTemplateId = ((System.Web.UI.Control)menu).ID;
            return field;
        }


        /// <summary>
        /// Marks the renderer as custom and replaces any custom renderer already registered for its
        /// type.
        /// </summary>
        public virtual void AddCustomRenderer(GalreToRendererDescriptor renderer)
        {
            if (renderer == null) throw new ArgumentNullException("renderer");

            _customRenderers[renderer.RendererType] = renderer;
            renderer.IsCustom = true;
        }


        /// <summary>
        /// Double-checked locking on the project-wide sync object ensures the keys are resolved at
        /// most once. Resolving requires Entity to be set whenever keys exist, because renderers
        /// are looked up through Entity.Project.
        /// </summary>
        protected virtual void ResolveRenderers()
        {
            if (_renderers == null)
            {
                lock (GalreToProjectDescriptor.SyncObject)
                {
                    if (_renderers == null)
                    {
                        _renderers = new List<GalreToRendererDescriptor>();

                        if (_rendererKeys != null)
                        {
                            GalreToRendererDescriptor r;

                            foreach (string m in _rendererKeys)
                            {
                                r = this.Entity.Project.GetRenderer(m);
                                if (r == null)
                                {
                                    // On an unknown key the keys are cleared and an exception is
                                    // thrown. Later calls then find _renderers non-null and keep
                                    // the renderers added before the failing key without throwing
                                    // again.
                                    _rendererKeys = null;
                                    throw new GalreToRuntimeSharePointException(SR.GetString("invalidRendererKey", m, DisplayName));
                                }

                                _renderers.Add(r);
                            }
                        }
                    }
                }
            }
        }

        public virtual GalreToRendererDescriptor[] Renderers
        {
            get
            {
                ResolveRenderers();
                // Returns a copy, so callers cannot change the resolved list.
                return _renderers.ToArray();
            }
        }

        public virtual GalreToRendererDescriptor[] CustomRenderers
        {
            get
            {
                return ConvertUtilities.ToArray<GalreToRendererDescriptor>(_customRenderers.Values);
            }
        }


        /// <summary>
        /// Without an entity, Column and its Tab and Form chain must be set, or this getter throws.
        /// </summary>
        public GalreToProjectDescriptor Project
        {
            get 
            {
                if (this.Entity != null)
                    return Entity.Project;

                return this.Column.Tab.Form.Project;
            }
        }

        /// <summary>
        /// A ReadOnly field is never updatable. The property checks are skipped for ColumnWeb. Key
        /// properties are blocked only for EditWeb, so they can still be entered on insert.
        /// Collection drop-downs are blocked on insert.
        /// </summary>
        public virtual bool CanBeUpdated(RendererType rendererType)
        {
            if ((this.Options & FieldOptions.ReadOnly) == FieldOptions.ReadOnly) return false;

            if (_property != null && rendererType != RendererType.ColumnWeb)
            {
                if ((_property.Options & PropertyOptions.AutoGenerated) != 0 || (_property.Options & PropertyOptions.ReadOnly) != 0)
                {
                    return false;
                }

                if ((_property.Options & PropertyOptions.Key) != 0)
                {
                    if (rendererType == RendererType.EditWeb)
                        return false;
                }

                if (_property.UIType == UIType.DropDownList)
                {
                    if ((_property.Options & PropertyOptions.IsCollection) == PropertyOptions.IsCollection && rendererType == RendererType.InsertWeb)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Selection order: a custom renderer of the requested type, then a resolved renderer of
        /// the effective type, then the first Default renderer, then the project default for the
        /// property, the parameter or plain text. Every result goes through the project hook with
        /// the originally requested type.
        /// </summary>
        public virtual GalreToRendererDescriptor GetRenderer(RendererType rendererType)
        {
            RendererType originalRendererType = rendererType;
            this.ResolveRenderers();

            GalreToRendererDescriptor r;
            // Custom renderers are matched on the requested type, before any downgrade for
            // non-updatable fields.
            if (this._customRenderers.TryGetValue(rendererType, out r))
            {
                return this.GetCustomRenderer(r, originalRendererType);
            }

            if (CanBeUpdated(rendererType) == false)
            {
                // Non-updatable fields fall back to display; for example, a key property requested
                // for EditWeb is searched as DisplayWeb.
                rendererType = RendererType.DisplayWeb;
            }

            GalreToRendererDescriptor temp = null;

            foreach (GalreToRendererDescriptor cr in _renderers)
            {
                if (cr.RendererType == rendererType)
                {
                    return this.GetCustomRenderer(cr, originalRendererType);
                }

                // A matching type anywhere in the list beats a Default renderer, even one that
                // appears earlier in the list.
                if (temp == null && cr.RendererType == RendererType.Default) //default
                    temp = cr;
            }

            if (temp != null)
                return this.GetCustomRenderer(temp, originalRendererType);

            if (_property != null)
            {
                return this.GetCustomRenderer(GalreToRendererDescriptor.GetDefaultRenderer(
                    this.Project, rendererType, _property.UIType, _property), originalRendererType);
            }

            if (_parameter != null)
            {
                return this.GetCustomRenderer(GalreToRendererDescriptor.GetDefaultRenderer(
                    this.Project, rendererType, _parameter.UIType, _parameter), originalRendererType);
            }

            return this.GetCustomRenderer(GalreToRendererDescriptor.GetDefaultRenderer(
                this.Project, rendererType, UIType.Text, null), originalRendererType);
        }

        /// <summary>
        /// The project may substitute a renderer for this field and type; a null result keeps the
        /// original.
        /// </summary>
        private GalreToRendererDescriptor GetCustomRenderer(GalreToRendererDescriptor originalRenderer, RendererType rendererType)
        {
            GalreToRendererDescriptor temp = this.Project.GetCustomRenderer(this, rendererType, originalRenderer);

            if (temp != null)
                return temp;

            return originalRenderer;
        }

        /// <summary>
        /// Action fields become one image-button command column. Select and edit buttons appear
        /// only when there are consumers, while delete depends only on its flag. Row-version fields
        /// get a fixed column, and every other field gets its column from the chosen renderer.
        /// </summary>
        public virtual DataControlField GetColumnField(RendererType rendererType, bool hasConsumers, bool hasProviders)
        {
            if ((this.Options & FieldOptions.Action) != 0)
            {
                ConfirmDeleteCommandField deleteField = new ConfirmDeleteCommandField();
                deleteField.ButtonType = ButtonType.Image;
                deleteField.HeaderText = SR.GetString("partActions");

                if ((this.Options & FieldOptions.ActionSelect) == FieldOptions.ActionSelect)
                {
                    if (hasConsumers)
                    {
                        deleteField.SelectText = SR.GetString("partSelectItem");
                        deleteField.SelectImageUrl = EntityPart.GetWebResourceUrl(null, "select.gif");
                        deleteField.ShowSelectButton = true;
                    }
                }

                if ((this.Options & FieldOptions.ActionEdit) == FieldOptions.ActionEdit)
                {
                    if (hasConsumers)
                    {
                        deleteField.EditText = SR.GetString("partEditItem");
                        deleteField.EditImageUrl = "/_layouts/images/edititem.gif";
                        deleteField.ShowEditButton = true;
                    }
                }

                if ((this.Options & FieldOptions.ActionDelete) == FieldOptions.ActionDelete)
                {
                    deleteField.DeleteText = SR.GetString("partDeleteItem");
                    deleteField.DeleteImageUrl = "/_layouts/images/delitem.gif";
                    deleteField.ShowDeleteButton = true;
                }

                return deleteField;
            }

            if ((this.Options & FieldOptions.RowVersion) != 0)
            {
                RowVersionField rvf = new RowVersionField();
                // The row-version column binds to a data field named "RowVersion" and uses the
                // same text as its header.
                rvf.DataField = "RowVersion";
                rvf.HeaderText = rvf.DataField;
                return rvf;
            }

            return this.GetRenderer(rendererType).GetColumnField(this);
        }

        /// <summary>
        /// The project may substitute the data control field for this field, renderer type and
        /// connection state; a null result keeps the original.
        /// </summary>
        private DataControlField GetCustomDataControlField(DataControlField originalField, RendererType rendererType, bool hasConsumers, bool hasProviders)
        {
            DataControlField temp = this.Project.GetCustomDataControlField(this, rendererType, hasConsumers, hasProviders, originalField);

            if (temp != null)
                return temp;

            return originalField;
        }

        public virtual string ToString(string format, IFormatProvider formatProvider)
        {
            // With an empty format the default object string is returned; any other format is
            // applied to this object by ConvertUtilities.Format.
            if (string.IsNullOrEmpty(format))
            {
                return base.ToString();
            }

            return ConvertUtilities.Format(this, format, formatProvider);
        }
    }
}
