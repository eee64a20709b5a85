/*
 * Represents one field inside a visual form designer. Each control shows either a bound model
 * field, a typed object docked in a fields container, or an empty drop-target cell in a column.
 * Mouse handlers capture the mouse and pass drag moves and drag ends to the owning form control.
 * On focus, the control builds a wrapper object and assigns it as the form control's selected
 * object, so its attributed properties appear in a property grid. The wrapper type is chosen by
 * whether the field is unbound, whether a Field node exists, and what kind of typed object backs
 * it. UnboundTypedObject and its marker subclass TargetTypedObject stand in where no real typed
 * object exists.
 */
namespace GalreTo.Modeler.Design
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using GalreTo.Model;
    using System.Windows.Forms;
    using System.Text;
    using GalreTo.Model.Common;
    using GalreTo.Model.Common.Naming;
    using GalreTo.Model.Design;
    using GalreTo.Model.UI;
    using GalreTo.Model.Common.Design;
    using System.ComponentModel;
    using GalreTo.Modeler.Utilities;

    /// <summary>
    /// Exactly one of FieldsControl and ColumnControl is set, depending on which constructor
    /// created the control. Field is set only by the constructor that takes a Field.
    /// </summary>
    public class FormsEditorFieldControl : FormsEditorFieldControlBase
    {
        /// <summary>
        /// Created in InitializeComponent and disposed in Dispose. Both column constructors reach
        /// InitializeComponent through Construct, and the fields-container constructor calls it
        /// directly.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// Creates a field docked in a fields container. ColumnControl stays null here, so
        /// FormControl resolves through FieldsControl. The null check runs only after the base
        /// constructor has already received typedObject.
        /// </summary>
        public FormsEditorFieldControl(FormsEditorFieldsControl fieldsControl, ITypedObject typedObject)
            : base(typedObject)
        {
            if (fieldsControl == null)
            {
                throw new ArgumentNullException("fieldsControl");
            }

            FieldsControl = fieldsControl;
            this.InitializeComponent();

            // This is true for an UnboundTypedObject that is not a TargetTypedObject. Such a field
            // gets a lightened blue front color and the unlink image so it stands out from bound
            // fields.
            if (IsUnboundDockedField)
            {
                FrontColor = ControlPaint.Light(System.Drawing.Color.FromArgb(215, 228, 242));
                Image = Modeler.Resources.SR.FormsEditorImages.Images[FormsEditor.ImageIndexUnlink];
            }

            UpdateToolTip();
        }

        /// <summary>
        /// Creates an empty drop-target cell in a column. The base receives a fresh
        /// TargetTypedObject, so IsDropTarget is true whatever is passed. The typedObject argument
        /// only supplies the caption and may be null.
        /// </summary>
        public FormsEditorFieldControl(FormsEditorColumnControl columnControl, ITypedObject typedObject)
            : base(new TargetTypedObject())
        {
            Construct(columnControl);

            if (typedObject != null)
            {
                Text = typedObject.Name;
            }

            // Front and back colors both copy the column's background, so the empty cell blends
            // into the column.
            BackColor = FrontColor = columnControl.BackColor;
            UpdateToolTip();
        }

        /// <summary>
        /// Creates a control for a model Field in a column. field must not be null, because
        /// field.TypedObject is read in the base call before any check runs. A field whose
        /// TypedObject is null becomes unbound.
        /// </summary>
        public FormsEditorFieldControl(FormsEditorColumnControl columnControl, Field field)
            : base(field.TypedObject)
        {
            Construct(columnControl);

            // Field is assigned before Text and UpdateToolTip, both of which depend on it.
            Field = field;

            Text = field.Name;

            if (IsUnbound)
            {
                Image = Modeler.Resources.SR.FormsEditorImages.Images[FormsEditor.ImageIndexUnlink];
            }

            UpdateToolTip();
        }

        /// <summary>
        /// Starts from the tooltip the base builds, then adds one line per field renderer. An
        /// unbound field replaces the whole text with an "Unbound field" header followed by the
        /// renderer lines. A bound field appends the renderer lines to the base text. For example,
        /// renderers A and B on a bound field add two lines after the base text.
        /// </summary>
        public override void UpdateToolTip()
        {
            base.UpdateToolTip();

            if (Field != null)
            {
                StringBuilder text = new StringBuilder();
                
                foreach (Renderer renderer in Field.Renderers)
                {
                    text.AppendLine("Field renderer '" + renderer.Name + "' Type: " + renderer.RendererType);
                }

                if (IsUnbound)
                {
                    ToolTipText = "Unbound field '" + FieldName + "'" + Environment.NewLine + text.ToString();
                }
                else
                {
                    ToolTipText += text.ToString();
                }
            }
        }

        /// <summary>
        /// Shared setup for both column constructors. It rejects a null column, records it, and
        /// docks the control to fill its column cell. FieldsControl is left null.
        /// </summary>
        protected virtual void Construct(FormsEditorColumnControl columnControl)
        {
            if (columnControl == null)
            {
                throw new ArgumentNullException("columnControl");
            }

            ColumnControl = columnControl;
            this.InitializeComponent();
            Dock = DockStyle.Fill;
        }

        /// <summary>
        /// Adds the field's own renderers to the base count. For example, with 2 field renderers
        /// and a base count of 3, the result is 5. Without a Field, only the base count is
        /// returned.
        /// </summary>
        public override int NumberOfRenderers
        {
            get
            {
                if (Field == null)
                {
                    return base.NumberOfRenderers;
                }

                return Field.Renderers.Count + base.NumberOfRenderers;
            }
        }

        /// <summary>
        /// Returns this control's position among the FormsEditorFieldControl children of its
        /// parent, in the order FormUtilities enumerates them. Children of other types are not
        /// counted. Returns -1 when there is no parent or the control is not found among the
        /// enumerated children.
        /// </summary>
        internal int ControlIndex
        {
            get
            {
                if (Parent == null)
                {
                    return -1;
                }

                int index = 0;

                foreach (FormsEditorFieldControl fieldControl in FormUtilities.EnumerateChildControls<FormsEditorFieldControl>(Parent))
                {
                    if (Equals(fieldControl))
                    {
                        return index;
                    }

                    index++;
                }

                return -1;
            }
        }

        /// <summary>
        /// Uses the Field's name first, then the typed object's name, and returns null when neither
        /// exists.
        /// </summary>
        public string FieldName
        {
            get
            {
                if (Field != null)
                {
                    return Field.Name;
                }

                if (TypedObject != null)
                {
                    return TypedObject.Name;
                }

                return null;
            }
        }

        /// <summary>
        /// One of the two containers is always set by the constructors. A control built for a
        /// fields container therefore goes through FieldsControl, and a column control goes through
        /// ColumnControl.
        /// </summary>
        public FormsEditorControl FormControl
        {
            get
            {
                if (FieldsControl != null)
                {
                    return FieldsControl.FormControl;
                }

                return ColumnControl.FormControl;
            }
        }

        /// <summary>
        /// Any change of mouse capture ends a drag. This covers capture lost to another window, but
        /// it also fires when OnMouseDown takes capture and when OnMouseUp releases it.
        /// </summary>
        protected override void OnMouseCaptureChanged(EventArgs e)
        {
            base.OnMouseCaptureChanged(e);

            FormControl.StopDragField();
        }

        /// <summary>
        /// Only the left button starts an interaction. Focusing first makes OnGotFocus publish the
        /// selection object. Capturing the mouse keeps move and up events coming to this control
        /// even after the pointer leaves its bounds.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            this.Focus();
            this.Capture = true;
        }

        /// <summary>
        /// Dragging happens only while the left button is held and this control still holds
        /// capture. DragField is called again on every move event, not once per drag.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            if (this.Capture)
            {
                this.FormControl.DragField(this);
            }
        }
			
        /// <summary>
        /// Ends the drag before releasing capture. Releasing capture raises OnMouseCaptureChanged,
        /// which calls StopDragField a second time.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            this.FormControl.StopDragField();
            this.Capture = false;
        }

        /// <summary>
        /// Builds the property-grid wrapper, testing cases in order with the first match winning. A
        /// null typed object gives the unbound wrapper. A present Field is matched by the kind of
        /// its typed object: Property, then ViewProperty, then MethodParameter, and otherwise the
        /// plain FieldObject. Without a Field, the same kinds are tested on the control's own typed
        /// object to choose a docked wrapper. Each call creates a new wrapper.
        /// </summary>
        private object GetSelectionObject()
        {
            if (IsUnbound)
            {
                return new UnboundFieldObject(this);
            }

            if (Field != null)
            {
                if (Field.TypedObject is Model.Property)
                {
                    return new PropertyFieldObject(this);
                }

                if (Field.TypedObject is ViewProperty)
                {
                    return new ViewPropertyFieldObject(this);
                }

                if (Field.TypedObject is Model.Code.MethodParameter)
                {
                    return new MethodParameterFieldObject(this);
                }

                return new FieldObject(this);
            }

            if (TypedObject is Model.Property)
            {
                return new PropertyDockedFieldObject(this);
            }

            if (TypedObject is ViewProperty)
            {
                return new ViewPropertyDockedFieldObject(this);
            }

            if (TypedObject is Model.Code.MethodParameter)
            {
                return new MethodParameterDockedFieldObject(this);
            }

            return new DockedFieldObject(this);
        }

        /// <summary>
        /// Each time focus arrives, a new selection object replaces the form control's selection.
        /// The invalidate repaints the control so its drawing can reflect the focus change.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);

            if (FormControl != null)
            {
                FormControl.SelectedObject = GetSelectionObject();
            }

            this.Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            this.Invalidate();
        }      

        /// <summary>
        /// Drop-target cells are recognized only by the type of their placeholder typed object.
        /// </summary>
        public override bool IsDropTarget
        {
            get
            {
                return TypedObject is TargetTypedObject;
            }
        }

        /// <summary>
        /// TargetTypedObject derives from UnboundTypedObject, so the drop-target check must come
        /// first. Without it, empty drop cells would also count as unbound docked fields.
        /// </summary>
        public override bool IsUnboundDockedField
        {
            get
            {
                if (IsDropTarget)
                {
                    return false;
                }

                return TypedObject is UnboundTypedObject;
            }
        }

        /// <summary>
        /// Unbound means no typed object at all, which differs from holding an UnboundTypedObject
        /// placeholder.
        /// </summary>
        public override bool IsUnbound
        {
            get
            {
                return TypedObject == null;
            }
        }

        /// <summary>
        /// Null for docked fields and drop targets, because only the Field constructor assigns it.
        /// </summary>
        public Field Field { get; private set; }

        public FormsEditorFieldsControl FieldsControl { get; private set; }

        public FormsEditorColumnControl ColumnControl { get; private set; }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }

        /// <summary>
        /// Wraps a field control for a property grid and for the name, node and XML interfaces.
        /// Every typed-object property reads through FieldControl.TypedObject and returns null or a
        /// default when there is none. Subclasses mostly override only to change attributes such as
        /// category or visibility. PropertyChanged starts with an empty delegate, so raising it
        /// never needs a null check.
        /// </summary>
        internal class DockedFieldObject : IClassNameObject, IComponentNameObject, INodeDesigner, INotifyPropertyChanged, IXmlElementOwner
        {
            public event PropertyChangedEventHandler PropertyChanged = delegate { };

            public DockedFieldObject(FormsEditorFieldControl fieldControl)
            {
                FieldControl = fieldControl;
            }

            /// <summary>
            /// Lazily yields a new selection object for each other field in the same fields
            /// container. It skips fields with the same name as this one, unbound fields and drop
            /// targets. For a column-hosted control FieldsControl is null, so nothing is yielded.
            /// </summary>
            internal IEnumerable<object> GetSelectableObjects()
            {
                if (FieldControl.FieldsControl != null)
                {
                    foreach (FormsEditorFieldControl fieldControl in FieldControl.FieldsControl.FieldControls)
                    {
                        if (FieldControl.FieldName == fieldControl.FieldName || fieldControl.IsUnbound || fieldControl.IsDropTarget)
                        {
                            continue;
                        }

                        yield return fieldControl.GetSelectionObject();
                    }
                }
            }

            /// <summary>
            /// Read-only in the grid. The empty setter exists so subclasses can override the
            /// property with a working setter.
            /// </summary>
            [DisplayName("Name")]
            [Description("Defines the field name.")]
            [Category("Field")]
            [ReadOnly(true)]
            [DefaultValue(null)]
            [ModelLevel(ModelLevel.Beginner)]
            public virtual string Name
            {
                get
                {
                    if (FieldControl.TypedObject == null)
                    {
                        return null;
                    }

                    return FieldControl.TypedObject.Name;
                }
                set
                {
                }
            }

            [ModelLevel(ModelLevel.Beginner)]
            [Category("Typed Object")]
            [Description("Defines the field's associated object type name.")]
            [DisplayName("Type Name")]
            public virtual string TypeName
            {
                get 
                {
                    if (FieldControl.TypedObject == null)
                    {
                        return null;
                    }

                    return FieldControl.TypedObject.ClrFullTypeName;
                }
            }

            [DisplayName("UI Type")]
            [ModelLevel(ModelLevel.Beginner)]
            [Description("Defines the field's associated object UI type.")]
            [Category("Typed Object")]
            public virtual GalreTo.Runtime.UI.UIType UIType
            {
                get 
                {
                    if (FieldControl.TypedObject == null)
                    {
                        // Returns the enum's default value when there is no typed object, because
                        // the value type cannot be null.
                        return default(GalreTo.Runtime.UI.UIType);
                    }

                    return FieldControl.TypedObject.UIType;
                }
            }

            [ModelLevel(ModelLevel.Beginner)]
            [Category("Typed Object")]
            [Editor(typeof(Runtime.Design.ReadOnlyCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
            [Description("Defines the field's associated object messages.")]
            public virtual MessageCollection Messages
            {
                get
                {
                    if (FieldControl.TypedObject == null)
                    {
                        return null;
                    }
                    
                    return FieldControl.TypedObject.Messages;
                }
            }

            [Editor(typeof(Runtime.Design.ReadOnlyCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
            [ModelLevel(ModelLevel.Beginner)]
            [Category("Typed Object")]
            [Description("Defines the field's associated object rules.")]
            public virtual RuleCollection Rules
            {
                get 
                {
                    if (FieldControl.TypedObject == null)
                    {
                        return null;
                    }

                    return FieldControl.TypedObject.Rules;
                }
            }

            [Description("Defines the field's associated object renderers (inherited renderers).")]
            [ModelLevel(ModelLevel.Beginner)]
            [Editor(typeof(Runtime.Design.ReadOnlyCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
            [Category("Typed Object")]
            public virtual RendererCollection Renderers
            {
                get
                {
                    if (FieldControl.TypedObject == null)
                    {
                        return null;
                    }

                    return FieldControl.TypedObject.Renderers;
                }
            }

            [Description("Defines the field's associated object.")]
            [Category("Typed Object")]
            [DisplayName("Typed Object")]
            [ModelLevel(ModelLevel.Advanced)]
            public virtual ITypedObject TypedObject
            {
                get
                {
                    return FieldControl.TypedObject;
                }
            }

            /// <summary>
            /// Called by the setters only after a value has actually changed, so listeners are not
            /// told about no-op assignments.
            /// </summary>
            protected virtual void OnPropertyChanged(string name)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }

            internal FormsEditorFieldControl FieldControl { get; private set; }

            /// <summary>
            /// Defaults to the typed-object origin text from the base control. Wrappers for bound
            /// fields override it with fixed labels.
            /// </summary>
            protected virtual string ClassName
            {
                get
                {
                    return FieldControl.TypedObjectOrigin;
                }
            }

            protected virtual string ComponentName
            {
                get
                {
                    return this.Name;
                }
            }

            /// <summary>
            /// The explicit interface members forward to the protected virtual properties, so
            /// overrides in subclasses also change what the interfaces report.
            /// </summary>
            string IClassNameObject.ClassName
            {
                get { return ClassName; }
            }

            string IComponentNameObject.ComponentName
            {
                get { return ComponentName; }
            }

            /// <summary>
            /// Null for docked fields, since only a Field is a node here.
            /// </summary>
            Node INodeDesigner.Node
            {
                get { return FieldControl.Field; }
            }

            /// <summary>
            /// Returns an empty array rather than null when no Field exists, so callers can always
            /// iterate the result.
            /// </summary>
            System.Xml.XmlElement[] IXmlElementOwner.Elements
            {
                get { return FieldControl.Field == null ? new System.Xml.XmlElement[0] : new[] { FieldControl.Field.Element }; }
            }
        }

        /// <summary>
        /// Wrapper for a control that has a model Field; its constructor dereferences Field, so one
        /// must exist. The constructor subscribes to the field's renderer list and Dispose
        /// unsubscribes. Because the subscription keeps this wrapper referenced from the renderer
        /// collection, whoever replaces the selection must dispose it.
        /// </summary>
        private class FieldObject : DockedFieldObject, IDisposable
        {
            public FieldObject(FormsEditorFieldControl fieldControl)
                : base(fieldControl)
            {
                fieldControl.Field.Renderers.ListChanged += OnRenderersListChanged;
            }

            /// <summary>
            /// Finds the control for this Field through ColumnControl, so this path assumes a
            /// column-hosted field. The tooltip is rebuilt to list the current renderers, and the
            /// control is repainted so the changed renderer count shows.
            /// </summary>
            private void OnRenderersListChanged(object sender, ListChangedEventArgs e)
            {
                var fieldControl = FieldControl.ColumnControl.FindFieldControl(FieldControl.Field);
                fieldControl.UpdateToolTip();
                fieldControl.Invalidate();
            }

            public void Dispose()
            {
                FieldControl.Field.Renderers.ListChanged -= OnRenderersListChanged;
            }

            protected override string ClassName
            {
                get
                {
                    return "Field";
                }
            }

            [ReadOnly(false)]
            public override string Name
            {
                get
                {
                    return FieldControl.Field.Name;
                }

                // Skips equal values so no change event is raised needlessly. Otherwise it renames
                // the model Field and updates the control's caption so both stay in step.
                set
                {
                    if (Name == value)
                    {
                        return;
                    }

                    FieldControl.Field.Name = value;
                    FieldControl.Text = value;

                    OnPropertyChanged("Name");
                }
            }

            [DisplayName("Renderers")]
            [Description("Defines the field renderers.")]
            [Category("Field")]
            [ModelLevel(ModelLevel.Beginner)]
            public virtual RendererCollection FieldRenderers
            {
                get
                {
                    return FieldControl.Field.Renderers;
                }
            }

            [ModelLevel(ModelLevel.Beginner)]
            [Description("Defines the field messages.")]
            [DisplayName("Messages")]
            [Category("Field")]
            public virtual MessageCollection FieldMessages
            {
                get
                {
                    return FieldControl.Field.Messages;
                }
            }

            [DefaultValue(true)]
            [DisplayName("Show Label")]
            [ModelLevel(ModelLevel.Beginner)]
            [Description("Determines if the label will be shown.")]
            [Category("Field")]
            public virtual bool ShowLabel
            {
                get
                {
                    return FieldControl.Field.MustShowLabel;
                }

                // Same pattern as Name: compare, write through to the Field, then raise the change
                // event.
                set
                {
                    if (ShowLabel == value)
                    {
                        return;
                    }

                    FieldControl.Field.MustShowLabel = value;
                    OnPropertyChanged("ShowLabel");
                }
            }

            [DefaultValue(false)]
            [Category("Field")]
            [ModelLevel(ModelLevel.Beginner)]
            [DisplayName("Read Only")]
            [Description("Determines if the field will be read-only when displayed in user interfaces.")]
            public virtual bool ReadOnly
            {
                get
                {
                    return FieldControl.Field.IsReadOnly;
                }

                // Writes straight to the Field's read-only flag; equal values are ignored.
                set
                {
                    if (ReadOnly == value)
                    {
                        return;
                    }

                    FieldControl.Field.IsReadOnly = value;
                    OnPropertyChanged("ReadOnly");
                }
            }

            [DefaultValue(false)]
            [DisplayName("Required")]
            [ModelLevel(ModelLevel.Beginner)]
            [Description("Determines if the field will be mandatory when displayed in user interfaces.")]
            [Category("Field")]
            public virtual bool Required
            {
                get
                {
                    return FieldControl.Field.IsRequired;
                }

                // Writes straight to the Field's required flag; equal values are ignored.
                set
                {
                    if (Required == value)
                    {
                        return;
                    }

                    FieldControl.Field.IsRequired = value;
                    OnPropertyChanged("Required");
                }
            }
        }

        /// <summary>
        /// Used when the control has no typed object. Every typed-object property is re-declared
        /// only to add Browsable(false), hiding entries that would otherwise all show null or
        /// default values. The field-level properties from FieldObject stay visible.
        /// </summary>
        private class UnboundFieldObject : FieldObject
        {
            public UnboundFieldObject(FormsEditorFieldControl fieldControl)
                : base(fieldControl)
            {
            }

            protected override string ClassName
            {
                get
                {
                    return "Unbound Field";
                }
            }

            /// <summary>
            /// Returns the Field's name through the overridden Name property.
            /// </summary>
            protected override string ComponentName
            {
                get
                {
                    return Name;
                }
            }

            [Browsable(false)]
            public override bool ReadOnly
            {
                get
                {
                    return base.ReadOnly;
                }
                set
                {
                    base.ReadOnly = value;
                }
            }

            [Browsable(false)]
            public override bool Required
            {
                get
                {
                    return base.Required;
                }
                set
                {
                    base.Required = value;
                }
            }

            [Browsable(false)]
            public override GalreTo.Runtime.UI.UIType UIType
            {
                get
                {
                    return base.UIType;
                }
            }

            [Browsable(false)]
            public override string TypeName
            {
                get
                {
                    return base.TypeName;
                }
            }

            [Browsable(false)]
            public override ITypedObject TypedObject
            {
                get
                {
                    return base.TypedObject;
                }
            }

            [Browsable(false)]
            public override RuleCollection Rules
            {
                get
                {
                    return base.Rules;
                }
            }

            [Browsable(false)]
            public override RendererCollection Renderers
            {
                get
                {
                    return base.Renderers;
                }
            }

            [Browsable(false)]
            public override MessageCollection Messages
            {
                get
                {
                    return base.Messages;
                }
            }
        }

        /// <summary>
        /// Groups the typed-object properties under one bound-property category and shows the name
        /// as read-only. The ReadOnly attribute affects only the grid, so the inherited setter
        /// still renames the Field when called in code.
        /// </summary>
        private class PropertyFieldObject : FieldObject
        {
            /// <summary>
            /// Used both as the category attribute value and as the reported class name.
            /// </summary>
            private const string Category = "Bound Property";

            public PropertyFieldObject(FormsEditorFieldControl fieldControl)
                : base(fieldControl)
            {
            }

            [ReadOnly(true)]
            public override string Name
            {
                get
                {
                    return base.Name;
                }
                set
                {
                    base.Name = value;
                }
            }

            protected override string ClassName
            {
                get
                {
                    return Category;
                }
            }

            [Category(Category)]
            public override MessageCollection Messages
            {
                get
                {
                    return base.Messages;
                }
            }

            [Category(Category)]
            public override RendererCollection Renderers
            {
                get
                {
                    return base.Renderers;
                }
            }

            [Category(Category)]
            public override RuleCollection Rules
            {
                get
                {
                    return base.Rules;
                }
            }

            [Category(Category)]
            public override string TypeName
            {
                get
                {
                    return base.TypeName;
                }
            }

            [Category(Category)]
            public override GalreTo.Runtime.UI.UIType UIType
            {
                get
                {
                    return base.UIType;
                }
            }
        }

        /// <summary>
        /// Docked counterpart of PropertyFieldObject. ClassName is not overridden, so it still
        /// reports the typed-object origin.
        /// </summary>
        private class PropertyDockedFieldObject : DockedFieldObject
        {
            private const string Category = "Bound Property";

            public PropertyDockedFieldObject(FormsEditorFieldControl fieldControl)
                : base(fieldControl)
            {
            }

            [Category(Category)]
            public override MessageCollection Messages
            {
                get
                {
                    return base.Messages;
                }
            }

            [Category(Category)]
            public override RendererCollection Renderers
            {
                get
                {
                    return base.Renderers;
                }
            }

            [Category(Category)]
            public override RuleCollection Rules
            {
                get
                {
                    return base.Rules;
                }
            }

            [Category(Category)]
            public override string TypeName
            {
                get
                {
                    return base.TypeName;
                }
            }

            [Category(Category)]
            public override GalreTo.Runtime.UI.UIType UIType
            {
                get
                {
                    return base.UIType;
                }
            }
        }

        /// <summary>
        /// Same role as PropertyFieldObject, for fields bound to a view property.
        /// </summary>
        private class ViewPropertyFieldObject : FieldObject
        {
            private const string Category = "Bound View Property";

            public ViewPropertyFieldObject(FormsEditorFieldControl fieldControl)
                : base(fieldControl)
            {
            }

            [ReadOnly(true)]
            public override string Name
            {
                get
                {
                    return base.Name;
                }
                set
                {
                    base.Name = value;
                }
            }

            protected override string ClassName
            {
                get
                {
                    return Category;
                }
            }

            [Category(Category)]
            public override MessageCollection Messages
            {
                get
                {
                    return base.Messages;
                }
            }

            [Category(Category)]
            public override RendererCollection Renderers
            {
                get
                {
                    return base.Renderers;
                }
            }

            [Category(Category)]
            public override RuleCollection Rules
            {
                get
                {
                    return base.Rules;
                }
            }

            [Category(Category)]
            public override string TypeName
            {
                get
                {
                    return base.TypeName;
                }
            }

            [Category(Category)]
            public override GalreTo.Runtime.UI.UIType UIType
            {
                get
                {
                    return base.UIType;
                }
            }
        }

        /// <summary>
        /// Docked view-property wrapper; only the category of the typed-object properties changes.
        /// </summary>
        private class ViewPropertyDockedFieldObject : DockedFieldObject
        {
            private const string Category = "Bound View Property";

            public ViewPropertyDockedFieldObject(FormsEditorFieldControl fieldControl)
                : base(fieldControl)
            {
            }

            [Category(Category)]
            public override MessageCollection Messages
            {
                get
                {
                    return base.Messages;
                }
            }

            [Category(Category)]
            public override RendererCollection Renderers
            {
                get
                {
                    return base.Renderers;
                }
            }

            [Category(Category)]
            public override RuleCollection Rules
            {
                get
                {
                    return base.Rules;
                }
            }

            [Category(Category)]
            public override string TypeName
            {
                get
                {
                    return base.TypeName;
                }
            }

            [Category(Category)]
            public override GalreTo.Runtime.UI.UIType UIType
            {
                get
                {
                    return base.UIType;
                }
            }
        }

        /// <summary>
        /// Docked method-parameter wrapper; only the category of the typed-object properties
        /// changes.
        /// </summary>
        private class MethodParameterDockedFieldObject : DockedFieldObject
        {
            private const string Category = "Bound Parameter";

            public MethodParameterDockedFieldObject(FormsEditorFieldControl fieldControl)
                : base(fieldControl)
            {
            }

            [Category(Category)]
            public override MessageCollection Messages
            {
                get
                {
                    return base.Messages;
                }
            }

            [Category(Category)]
            public override RendererCollection Renderers
            {
                get
                {
                    return base.Renderers;
                }
            }

            [Category(Category)]
            public override RuleCollection Rules
            {
                get
                {
                    return base.Rules;
                }
            }

            [Category(Category)]
            public override string TypeName
            {
                get
                {
                    return base.TypeName;
                }
            }

            [Category(Category)]
            public override GalreTo.Runtime.UI.UIType UIType
            {
                get
                {
                    return base.UIType;
                }
            }
        }

        /// <summary>
        /// Same role as PropertyFieldObject, for fields bound to a method parameter. The name is
        /// read-only in the grid and the class name is the category text.
        /// </summary>
        private class MethodParameterFieldObject : FieldObject
        {
            private const string Category = "Bound Parameter";

            public MethodParameterFieldObject(FormsEditorFieldControl fieldControl)
                : base(fieldControl)
            {
            }

            protected override string ClassName
            {
                get
                {
                    return Category;
                }
            }

            [ReadOnly(true)]
            public override string Name
            {
                get
                {
                    return base.Name;
                }
                set
                {
                    base.Name = value;
                }
            }

            [Category(Category)]
            public override MessageCollection Messages
            {
                get
                {
                    return base.Messages;
                }
            }

            [Category(Category)]
            public override RendererCollection Renderers
            {
                get
                {
                    return base.Renderers;
                }
            }

            [Category(Category)]
            public override RuleCollection Rules
            {
                get
                {
                    return base.Rules;
                }
            }

            [Category(Category)]
            public override string TypeName
            {
                get
                {
                    return base.TypeName;
                }
            }

            [Category(Category)]
            public override GalreTo.Runtime.UI.UIType UIType
            {
                get
                {
                    return base.UIType;
                }
            }
        }

        /// <summary>
        /// Placeholder typed object that answers every member with a fixed value. It reports a
        /// string database type, the largest int as maximum length, read-only and nullable. Its
        /// collections, element, project and type names are null. Only Name can be changed, and
        /// DisplayName and UniqueName follow it.
        /// </summary>
        internal class UnboundTypedObject : ITypedObject, IPartTypedObject, IClrFullTypeNamedObject, INamedObject, IClrAssemblyName, IDisplayNamedObject, IUniqueNamedObject, IRuleCollectionNode, IRendererCollectionNode, IProjectNode
        {
            /// <summary>
            /// Starts as "Unbound" until a caller assigns another name through the Name setter.
            /// </summary>
            private string _name = "Unbound";

            public Entity Entity
            {
                get { return null; }
            }

            public DbType DbType
            {
                get
                {
                    return DbType.String;
                }
            }

            public string Format
            {
                get { return null; }
            }       

            /// <summary>
            /// int.MaxValue is returned as the length, so no smaller limit comes from this object.
            /// </summary>
            public int MaxLength
            {
                get
                {
                    return int.MaxValue;
                }
            }

            public string DefaultValue
            {
                get
                {
                    return null;
                }
            }

            public string ContentType
            {
                get
                {
                    return null;
                }
            }

            public object TypedDefaultValue
            {
                get { return null; }
            }

            public bool IsKey
            {
                get { return false; }
            }

            public bool IsReadOnly
            {
                get { return true; }
            }

            public bool IsNullable
            {
                get { return true; }
            }

            public bool IsModelNullable
            {
                get { return false; }
            }

            public bool IsSortable
            {
                get { return false; }
            }

            public bool IsGenerated
            {
                get { return false; }
            }

            public System.Xml.XmlElement Element
            {
                get { return null; }
            }

            public UserType UserType
            {
                get { return null; }
            }

            public MessageCollection Messages
            {
                get { return null; }
            }      

            public FieldCollection Fields
            {
                get
                {
                    return null;
                }
            }

            public Model.Code.Method ChoiceMethod
            {
                get { return null; }
            }

            public Model.View TypeView
            {
                get { return null; }
            }

            public bool UIEnabled
            {
                get { return true; }
            }

            /// <summary>
            /// Returns the enum's default value rather than choosing true or false.
            /// </summary>
            public GalreTo.Runtime.UnknownBoolean IsValueType
            {
                get { return default(GalreTo.Runtime.UnknownBoolean); }
            }

            public Model.Packaging.ProjectPart Part
            {
                get { return null; }
            }

            public bool IsEntity
            {
                get { return false; }
            }

            public bool IsSet
            {
                get { return false; }
            }

            public bool IsEnumeration
            {
                get { return false; }
            }

            public GalreTo.Runtime.UI.UIType UIType
            {
                get { return default(GalreTo.Runtime.UI.UIType); }
            }

            public string ClrFullTypeName
            {
                get { return null; }
            }

            public Project Project
            {
                get { return null; }
            }

            public string Name
            {
                get
                {
                    return this._name;
                }
                set
                {
                    this._name = value;
                }
            }

            public string ClrAssemblyName
            {
                get { return null; }
            }

            public string DisplayName
            {
                get { return Name; }
            }

            public string UniqueName
            {
                get { return Name; }
            }

            public RuleCollection Rules
            {
                get { return null; }
            }

            public RendererCollection Renderers
            {
                get { return null; }
            }
        }

        /// <summary>
        /// Adds nothing to its base; it exists only so the IsDropTarget type test can tell empty
        /// drop cells apart from unbound docked fields.
        /// </summary>
        internal class TargetTypedObject : UnboundTypedObject
        {
        }
    }
}
