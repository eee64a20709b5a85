/*
 * Implements a dialog that creates or edits one instance of a model entity. The entity's
 * properties are turned into typed, annotated dynamic properties that a PropertyGrid edits, and
 * lightweight-entity properties are flattened into dotted sub-properties. On OK, Commit writes the
 * grid values back into the instance's key array and value list, folding each dotted group into
 * one XML value. Stored values that no longer map to a model property appear on a separate tab,
 * where the user can queue them for removal. Editor controls declared by project patterns get
 * their own tabs and are committed after the instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using GalreTo.Runtime;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime.Utilities;
using SytaRa.License;
using GalreTo.Model.Common;

namespace GalreTo.Model.Design
{
    /// <summary>
    /// Represents the new instance dialog.
    /// </summary>
    public class NewInstance : Form, IEditorForm
    {
        /// <summary>
        /// Each pair links a grid property to the model property it was built from;
        /// AddBrowsableObjectProperty fills it.
        /// </summary>
        private readonly List<Pair<DynamicObjectProperty, Property>> _properties = new List<Pair<DynamicObjectProperty, Property>>();
        private Entity _entity;
        /// <summary>
        /// Values the user removed from the Unknown tab; they are only taken off their instance in
        /// CommitOnClosing, so Cancel discards the removals.
        /// </summary>
        private readonly List<InstanceValue> _removedValues = new List<InstanceValue>();
        /// <summary>
        /// Form size and button locations captured in NewInstance_Load; NewInstance_Resize measures
        /// its changes against them.
        /// </summary>
        private Size _size;
        private Point _ocLocation;
        private Point _ccLocation;
        /// <summary>
        /// Tab control size as laid out by the designer, captured in the constructor before any
        /// saved layout is restored.
        /// </summary>
        private readonly Size _tcSize;
        /// <summary>
        /// Object shown in the property grid; Commit reads the edited values back from it.
        /// </summary>
        private InstanceDynamicObject _pg;
        private Instance _instance;
        private ITypeDescriptorContext _context;
        private IServiceProvider _provider;
        /// <summary>
        /// Input supplied through IEditorForm; IEditorForm.Initialize decides from its runtime type
        /// whether to add a new instance or edit an existing one.
        /// </summary>
        private object _value;
        private IContainer components;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage tabPageProperties;
        private System.Windows.Forms.TabPage tabPageAttributes;
        private System.Windows.Forms.PropertyGrid propertyGridProperties;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
        private System.Windows.Forms.ListView listViewAttributes;
        private System.Windows.Forms.ColumnHeader columnHeaderName;
        private System.Windows.Forms.ColumnHeader columnHeaderValue;
        private System.Windows.Forms.Button buttonRemoveAttribute;

        /// <summary>
        /// Initializes a new instance of the <see cref="NewInstance"/> class.
        /// </summary>
        public NewInstance()
            : this(null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NewInstance"/> class.
        /// </summary>
        public NewInstance(Entity entity, Instance instance)
        {
            // Designer controls must exist before _tcSize is read and before Initialize fills the
            // grid and list view.
            this.InitializeComponent();
            this.Icon = ImageLibrary.CodeFluentIcon;
            this._tcSize = this.tabControl.Size;
            // With no entity the form stays empty until IEditorForm.Initialize supplies one
            // through Value.
            if (entity != null)
                this.Initialize(entity, instance);
        }

        /// <summary>
        /// Fills the form for an entity, with a null instance meaning a new one is being added. It
        /// builds one grid property per entity property, lists stored values that match no model
        /// property, sorts the grid and then adds the pattern editor tabs.
        /// </summary>
        private void Initialize(Entity entity, Instance instance)
        {
            this._entity = entity;
            this.Instance = instance;

            if (instance != null)
                this.Text = "Edit " + entity.Name + " Instance";
            else
                this.Text = "Add a New " + entity.Name + " Instance";

            this._pg = new InstanceDynamicObject(instance);

            foreach (Property property in this._entity.AllProperties)
            {
                AddBrowsableObjectProperty(this._properties, this._entity, this._pg, property, property.Name, ConvertUtilities.Decamelize(property.Name), property.SortOrder);
            }

            if (instance != null)
            {
                // Set only when editing an existing instance, just before the unmatched stored
                // values are listed.
                this._pg.StopListenEvents();

                foreach (InstanceValue value in instance.Values)
                {
                    // Values bound to a model property are already shown in the grid; only the
                    // rest go to the Unknown tab.
                    if (value.Property != null)
                        continue;

                    ListViewItem item = this.listViewAttributes.Items.Add(value.Name);
                    item.Tag = value;
                    item.SubItems.Add(value.Value);
                }
            }

            // The Unknown tab is disabled when there is nothing to show or remove.
            this.tabPageAttributes.Enabled = this.listViewAttributes.Items.Count > 0;

            // Sorting must happen before the object is handed to the grid, which displays
            // properties in the order given because the grid has PropertySort set to NoSort.
            this._pg.SortProperties(new PropertyDescriptorComparer());

            this.propertyGridProperties.SelectedObject = this._pg;

            this.InitializeEditors();
        }

        /// <summary>
        /// Adds one tab for each pattern descriptor that targets entities and names an editor type.
        /// The type must resolve, implement IEditorControl and have a public parameterless
        /// constructor. The project comes from the entity first and from the instance otherwise;
        /// with neither, no tabs are added.
        /// </summary>
        private void InitializeEditors()
        {
            Project project = null;

            if (this._entity != null)
                project = this._entity.Project;

            if (project == null && this.Instance != null)
                project = this.Instance.Project;

            if (project == null)
                return;

            foreach (Pattern pattern in project.Patterns)
            {
                foreach (Descriptor descriptor in pattern.Descriptors)
                {
                    if (descriptor.IsTarget(NodeType.Entity) && !string.IsNullOrEmpty(descriptor.EditorTypeName))
                    {
                        Type type = AssemblyUtilities.GetType(descriptor.EditorTypeName, false);
                        if (type == null)
                            continue;
                        if (!typeof(IEditorControl).IsAssignableFrom(type))
                            continue;

                        IEditorControl control = (IEditorControl)Activator.CreateInstance(type);
                        VirtualTypeDescriptorContext host;
                        // A new instance does not exist yet, so its editors get a context whose
                        // Instance is the entity; when editing, Instance is the instance itself.
                        if (this.Instance == null)
                            host = new VirtualTypeDescriptorContext(this._entity);
                        else
                            host = new VirtualTypeDescriptorContext(this.Instance);
                        control.Context = host;

                        // A control with no Child is created but gets no tab, so CommitOnClosing
                        // never calls its Commit.
                        if (control.Child != null)
                        {
                            control.Child.Dock = DockStyle.Fill;

                            string title = control.HostTitle;
                            // An editor with no title is labelled with its type's simple name.
                            if (string.IsNullOrEmpty(title))
                                title = type.Name;

                            TabPage page = new TabPage(title);
                            page.AccessibleName = title;
                            page.Padding = new Padding(0); // default is 3, need to be 0.
                            page.Name = title;
                            page.Text = title;
                            // CommitOnClosing finds hosted editors through this Tag.
                            page.Tag = control;

                            if (!string.IsNullOrEmpty(control.HostTooltip))
                                page.ToolTipText = control.HostTooltip;

                            this.tabControl.TabPages.Add(page);

                            page.UseVisualStyleBackColor = true;
                            page.Controls.Add(control.Child);

                            control.Child.BackColor = Color.White;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the same set of annotated properties as Initialize, but on a plain DynamicObject
        /// and into a fresh list returned through the out parameter.
        /// </summary>
        internal static DynamicObject CreateBrowsableObject(Entity entity, out List<Pair<DynamicObjectProperty, Property>> properties)
        {
            properties = new List<Pair<DynamicObjectProperty, Property>>();

            DynamicObject realPg = new DynamicObject();

            foreach (Property property in entity.AllProperties)
            {
                AddBrowsableObjectProperty(properties, entity, realPg, property, property.Name, ConvertUtilities.Decamelize(property.Name), property.SortOrder);
            }

            return realPg;
        }

        /// <summary>
        /// Adds one grid property for a model property, or recurses when the property refers to a
        /// lightweight entity. namespacePrefix becomes the grid property name and namespacePostfix
        /// its display name. Every property added here carries a PropertyAttribute, which the
        /// comparer and Commit use to get back to the model property.
        /// </summary>
        private static void AddBrowsableObjectProperty(List<Pair<DynamicObjectProperty, Property>> properties, Entity parentEntity, DynamicObject pg, Property property, string namespacePrefix, string namespacePostfix, int sortOrder)
        {
            if (property.IsMetaData)
                return;

            // One-to-many relations are shown only as a read-only "(collection)" placeholder
            // further down.
            bool relProp = property.ProjectRelation != null && property.ProjectRelation.RelationType == RelationType.OneToMany;

            CategoryAttribute category = new CategoryAttribute("Data");
            BrowsableAttribute browsable = new BrowsableAttribute(true);
            // Properties without a setter are shown read-only.
            ReadOnlyAttribute readOnly = new ReadOnlyAttribute(!property.HasSet);
            StringBuilder desc = new StringBuilder("Type: ");
            if (property.IsBinaryLargeObject)
            {
                desc.Append(property.OriginalTypeName);
            }
            else
            {
                desc.Append(property.ClrFullTypeName);
            }

            desc.Append(Environment.NewLine);
            desc.Append("Entity: " + property.Entity.ClrFullTypeName);
            if (relProp)
            {
                // For a relation, the type and entity text is replaced entirely by a description
                // of the related property.
                desc = new StringBuilder("relation to " + property.ProjectRelation.RelatedProperty.Name + " in " + property.ProjectRelation.RelatedEntity.Name + " relation");
            }

            DescriptionAttribute description = new DescriptionAttribute(desc.ToString());

            List<System.Attribute> attributes = new List<System.Attribute>();
            attributes.Add(category);
            attributes.Add(browsable);
            attributes.Add(readOnly);
            attributes.Add(description);

            DisplayNameAttribute displayNameAttribute = new DisplayNameAttribute(namespacePostfix);
            attributes.Add(displayNameAttribute);

            // A lightweight entity reference is flattened: each child gets a dotted name such as
            // "Address.City", and the parent itself is never added. Sort orders run on from the
            // parent's own SortOrder, so a parent at 5 with three children yields 5, 6 and 7.
            // Commit later regroups these dotted names.
            if (property.ProjectEntity != null && property.ProjectEntity.IsLightWeight)
            {
                int nCount = 0;
                foreach (Property childProp in property.ProjectEntity.Properties)
                {
                    AddBrowsableObjectProperty(properties, property.ProjectEntity, pg, childProp, namespacePrefix + "." + childProp.Name, displayNameAttribute.DisplayName + "." + ConvertUtilities.Decamelize(childProp.Name), property.SortOrder + nCount++);
                }

                return;
            }

            object value;
            // A declared default wins, except for keys; a generated Guid key gets a fresh Guid;
            // anything else gets ConvertUtilities' conversion of null to the property's CLR type,
            // or null if the type cannot be resolved.
            if (property.IsDefaultValueSpecified && !property.IsKey)
            {
                value = property.TypedDefaultValue;
            }
            else if (property.ClrFullTypeName == typeof(Guid).FullName && property.IsGeneratedKey)
            {
                value = Guid.NewGuid();
            }
            else
            {
                Type t = ConvertUtilities.GetType(property.ClrFullTypeName);

                if (t == null)
                    value = null;
                else
                    value = ConvertUtilities.ChangeType(null, t);
            }

            // For keys of a non-lightweight entity, the value chosen above is replaced by the next
            // key from the parent entity. Children of a lightweight entity skip this because their
            // Entity is lightweight.
            if (property.IsKey && !property.Entity.IsLightWeight)
            {
                value = parentEntity.GetNextEntityKey(property, null);
            }

            bool readonlyProps = false;
            Type typeOverride = null;
            // Picks a specialised editor and converter. Entity references and sets also force the
            // grid type to Instance or InstanceCollection, overriding their CLR type name.
            if (property.IsBinaryLargeObject)
            {
                EditorAttribute typeEditor = new EditorAttribute(BinaryLargeObjectEditor.GetBinaryLargeObjectEditorType(property.UIType), typeof(UITypeEditor));
                attributes.Add(typeEditor);
                TypeConverterAttribute refreshTP = new TypeConverterAttribute(typeof(ProjectBlobTypeConverter));
                attributes.Add(refreshTP);
            }
            else if (property.ProjectEnumeration != null)
            {
                EditorAttribute typeEditor = new EditorAttribute(typeof(ProjectEnumerationEditor), typeof(UITypeEditor));
                attributes.Add(typeEditor);
                TypeConverterAttribute refreshTP = new TypeConverterAttribute(typeof(ProjectEnumerationTypeConverter));
                attributes.Add(refreshTP);
            }
            else if (property.ProjectEntity != null)
            {
                EditorAttribute typeEditor = new EditorAttribute(typeof(ProjectEntityEditor), typeof(UITypeEditor));
                attributes.Add(typeEditor);
                TypeConverterAttribute refreshTP = new TypeConverterAttribute(typeof(ProjectEntityTypeConverter));
                attributes.Add(refreshTP);
                typeOverride = typeof(Instance);
            }
            else if (property.ProjectSet != null)
            {
                EditorAttribute typeEditor = new EditorAttribute(typeof(ProjectEntityEditor), typeof(UITypeEditor));
                attributes.Add(typeEditor);
                TypeConverterAttribute refreshTP = new TypeConverterAttribute(typeof(ProjectEntityTypeConverter));
                attributes.Add(refreshTP);
                typeOverride = typeof(InstanceCollection);
            }
            else if (property.ClrFullTypeName == typeof(Guid).FullName)
            {
                EditorAttribute typeEditor = new EditorAttribute(typeof(GuidEditor), typeof(UITypeEditor));
                attributes.Add(typeEditor);
            }

            // Any other property uses its CLR type when AssemblyUtilities can load it, and is
            // edited as a string otherwise.
            if (typeOverride == null)
            {
                typeOverride = AssemblyUtilities.GetType(property.ClrFullTypeName, false);

                if (typeOverride == null)
                    typeOverride = typeof(string);
            }

            // Relation placeholders are marked design-only; Commit skips properties whose
            // DesignTimeOnly is set, so "(collection)" is never written.
            if (relProp)
            {
                readonlyProps = true;
                value = "(collection)";
                DesignOnlyAttribute designOnlyAttribute = new DesignOnlyAttribute(true);
                attributes.Add(designOnlyAttribute);
            }

            PropertyAttribute instanceAttribute = new PropertyAttribute(property);
            attributes.Add(instanceAttribute);
            DynamicObjectProperty dynamicProperty = pg.AddProperty(namespacePrefix, typeOverride, value, readonlyProps, sortOrder, attributes.ToArray());
            properties.Add(new Pair<DynamicObjectProperty, Property>(dynamicProperty, property));
        }

        /// <summary>
        /// Gets or sets instance.
        /// </summary>
        /// <value>The instance.</value>
        public Instance Instance
        {
            // Null while adding until a commit succeeds; after a failed commit of a new instance,
            // CommitOnClosing also leaves it null.
            get { return this._instance; }
            private set { this._instance = value; }
        }

        /// <summary>
        /// Turns an edited grid value into the text stored in keys and instance values. Null stays
        /// null. Enumeration values are parsed and joined by member Name with ", ". Entity
        /// references become their key, sets their keys string, and blobs a path normalised against
        /// the project. Everything else, including a set value that is not an InstanceCollection,
        /// falls through to ToString.
        /// </summary>
        private static string ToEntityKey(object value, Property property)
        {
            if (value == null)
                return null;

            if (property.ProjectEnumeration != null)
                return ConvertUtilities.ConcatenateCollection(property.ProjectEnumeration.Parse(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)), "Name", ", ");

            if (property.ProjectEntity != null)
                return ProjectEntityTypeConverter.GetKey(value);

            if (property.ProjectSet != null)
            {
                InstanceCollection instances = value as InstanceCollection;
                if (instances != null)
                    return instances.ToKeysString();
            }

            if (property.IsBinaryLargeObject)
                return ProjectBlobTypeConverter.NormalizeBlobPath(property.Project, value);

            return value.ToString();
        }

        /// <summary>
        /// Returns a boolean value indicating whether or not a user interface is available to edit the instance.
        /// </summary>
        public static bool CanEditInstance(Entity entity, Instance instance)
        {
            // Lightweight entities are always editable. Otherwise a throwaway grid object is built
            // just to check whether any resulting property, flattened lightweight children
            // included, is a key.
            if (entity == null)
                throw new ArgumentNullException("entity");
            if (entity.IsLightWeight)
                return true;

            List<Pair<DynamicObjectProperty, Property>> properties = new List<Pair<DynamicObjectProperty, Property>>();
            InstanceDynamicObject pg = new InstanceDynamicObject(instance);
            foreach (Property property in entity.AllProperties)
            {
                AddBrowsableObjectProperty(properties, entity, pg, property, property.Name, ConvertUtilities.Decamelize(property.Name), property.SortOrder);
            }

            pg.StopListenEvents();

            foreach (Pair<DynamicObjectProperty, Property> p in properties)
            {
                if (p.Second.IsKey)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Commit runs before the layout is saved. Any exception is reported against this form
        /// instead of propagating. e.Cancel is never set, so the dialog closes even when Commit
        /// returns false.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                this.CommitOnClosing(e);
                LayoutOptions.Current.SaveForm(this, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Writes the grid values into instance, creating it and adding it to entity.Instances when
        /// it is null. It returns false only in that creation path, when a non-lightweight entity
        /// ends up with no keys. Dotted lightweight sub-properties are collected on the way and
        /// written last, as one XML value per group.
        /// </summary>
        internal static bool Commit(IWin32Window owner, InstanceDynamicObject pg, Entity entity, ref Instance instance)
        {
            Dictionary<string, List<DynamicObjectProperty>> specialLiProperties = new Dictionary<string, List<DynamicObjectProperty>>();

            if (instance == null)
            {
                instance = new Instance();

                // Key texts are gathered in grid property order, so that order decides the order
                // of the key array.
                List<object> keys = new List<object>();
                foreach (DynamicObjectProperty property in pg.Properties)
                {
                    Property p = PropertyAttribute.GetProperty(property);

                    if (p.IsKey)
                        keys.Add(ToEntityKey(property.GetValue(pg), p));
                }

                instance.Keys = keys.ToArray();

                // The message box appears only when an owner window is given, so callers without
                // an owner get a silent false.
                if (instance.Keys == null || (instance.Keys.Length == 0 && !entity.IsLightWeight))
                {
                    if (owner != null)
                        MessageBox.Show(owner, "The instance has no keys. Please enter a valid key for this entity.", "Save Instance", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    return false;
                }

                // Lightweight instances always get a single new Guid as key, whatever was
                // collected above.
                if (entity.IsLightWeight)
                    instance.Keys = new object[] { Guid.NewGuid() };

                // The instance is added to the entity before its values are filled in.
                entity.Instances.Add(instance);

                foreach (DynamicObjectProperty property in pg.Properties)
                {
                    // Sub-properties of a lightweight reference are only gathered here when the
                    // entity itself is not lightweight; HandleSpecialLiProperty writes them.
                    if (!entity.IsLightWeight && TryPopulateSpecialLitProperty(property, specialLiProperties))
                        continue;

                    if (property.DesignTimeOnly)
                        continue;

                    Property p = PropertyAttribute.GetProperty(property);

                    if (p == null)
                        continue;

                    // For a new instance, a value is stored only when IsDefaultValueTypedValue
                    // says it must be.
                    if (!IsDefaultValueTypedValue(pg, property, p))
                        continue;

                    InstanceValue value = new InstanceValue();
                    value.Name = p.Name;
                    InitializeValue(pg, value, property, p);
                    instance.Values.Add(value);
                    value.SetPropertyValueFromValueText();
                }
            }
            else
            {

                foreach (DynamicObjectProperty property in pg.Properties)
                {
                    if (!entity.IsLightWeight && TryPopulateSpecialLitProperty(property, specialLiProperties))
                        continue;

                    if (property.DesignTimeOnly)
                        continue;

                    Property p = PropertyAttribute.GetProperty(property);

                    if (p == null)
                        continue;

                    bool defaultType = IsDefaultValueTypedValue(pg, property, p);

                    // For an existing instance, each property ends in one of four states: no
                    // stored value and nothing needed leaves it alone, no stored value but one
                    // needed adds it, stored and needed updates it, and stored but not needed
                    // removes it.
                    InstanceValue value = instance.Values[p];
                    if (value == null)
                    {
                        if (!defaultType)
                            continue;

                        value = new InstanceValue();
                        value.Name = p.Name;
                        InitializeValue(pg, value, property, p);

                        instance.Values.Add(value);
                        value.SetPropertyValueFromValueText();
                        continue;
                    }

                    if (defaultType)
                    {
                        InitializeValue(pg, value, property, p);
                        continue;
                    }

                    instance.Values.Remove(value);
                }
            }

            // Also runs when editing, replacing each group's previous XML value.
            HandleSpecialLiProperty(pg, instance, specialLiProperties);

            return true;
        }

        /// <summary>
        /// Commits only for a user close or an unspecified reason, and only when the dialog result
        /// is OK. Queued attribute removals and hosted editors are applied only after the instance
        /// commit succeeds, so a failed new instance touches nothing else.
        /// </summary>
        private void CommitOnClosing(FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing || e.CloseReason == CloseReason.None)
            {
                if (this.DialogResult == DialogResult.OK)
                {
                    Instance instance = this.Instance;
                    if (!Commit(this, this._pg, this._entity, ref instance))
                    {
                        this.Instance = null;
                        return;
                    }

                    // Only a newly created instance replaces the property; an edited one is the
                    // same object.
                    if (this.Instance == null)
                        this.Instance = instance;

                    foreach (InstanceValue removedValue in this._removedValues)
                    {
                        removedValue.Instance.Values.Remove(removedValue);
                    }

                    // Every hosted editor receives the final instance before its own Commit.
                    foreach (TabPage tab in this.tabControl.TabPages)
                    {
                        IEditorControl child = tab.Tag as IEditorControl;
                        if (child != null)
                        {
                            child.Value = this.Instance;
                            child.Commit();
                        }
                    }

                    // Raised last, once the instance and every hosted editor are committed.
                    this._entity.OnPropertyChanged("Instance");
                }
            }
        }

        /// <summary>
        /// Returns true when the value must be stored, despite the name. Null is stored only when
        /// the property is non-nullable in all three senses. A non-null value equal to the typed
        /// default or to the persistence default for its CLR type is left out only when the
        /// property is nullable or persistence-nullable. For example, a nullable int at 0, when the
        /// persistence default for int is 0, returns false, while a non-nullable int at 0 returns
        /// true.
        /// </summary>
        private static bool IsDefaultValueTypedValue(InstanceDynamicObject pg, DynamicObjectProperty property, Property p)
        {
            object value = property.GetValue(pg);
            if (value == null)
                return !p.IsPersistenceNullable && !p.IsNullable && !p.IsModelNullable;

            object typedDefaultValue = p.TypedDefaultValue;
            if (value.Equals(typedDefaultValue))
            {
                if (p.IsNullable || p.IsPersistenceNullable)
                    return false;
            }

            object defaultValue;
            if (GalreToPersistence.TryGetDefaultValue(p.ClrFullTypeName, out defaultValue))
            {
                if (value.Equals(defaultValue))
                {
                    if (p.IsNullable || p.IsPersistenceNullable)
                        return false;
                }
            }

            return true;
        }

        private static void InitializeValue(InstanceDynamicObject pg, InstanceValue value, DynamicObjectProperty property, Property p)
        {
            // Value text is produced by ToEntityKey; blobs also record their original type name.
            value.Value = ToEntityKey(property.GetValue(pg), p);

            if (p.IsBinaryLargeObject)
                value.TypeName = p.OriginalTypeName;
        }

        /// <summary>
        /// Returns the text before the first dot, so "Address.City" gives "Address". A name without
        /// a dot makes Substring throw ArgumentOutOfRangeException.
        /// </summary>
        private static string GetPropertyName(DynamicObjectProperty property)
        {
            return property.Name.Substring(0, property.Name.IndexOf('.'));
        }

        /// <summary>
        /// Returns true and files the property under its base name only when its model property
        /// belongs to a lightweight entity. Such names were made dotted by
        /// AddBrowsableObjectProperty's recursion, which GetPropertyName relies on.
        /// </summary>
        private static bool TryPopulateSpecialLitProperty(DynamicObjectProperty property, Dictionary<string, List<DynamicObjectProperty>> properties)
        {
            if (!PropertyAttribute.GetProperty(property).Entity.IsLightWeight)
                return false;

            string baseName = GetPropertyName(property);
            List<DynamicObjectProperty> scope;
            if (!properties.TryGetValue(baseName, out scope))
            {
                scope = new List<DynamicObjectProperty>();
                properties.Add(baseName, scope);
            }

            scope.Add(property);

            return true;
        }

        /// <summary>
        /// Replaces the stored value named after each base name with XML built from its
        /// sub-properties. Each element is named after the child model property, not the dotted
        /// grid name, and holds the value in CDATA. Only the inner XML of the wrapper element is
        /// kept, so Street and City yield
        /// "&lt;Street&gt;&lt;![CDATA[…]]&gt;&lt;/Street&gt;&lt;City&gt;&lt;![CDATA[…]]&gt;&lt;/City&gt;".
        /// A null value gives an empty CDATA section.
        /// </summary>
        private static void HandleSpecialLiProperty(InstanceDynamicObject pg, Instance instance, Dictionary<string, List<DynamicObjectProperty>> properties)
        {
            foreach (KeyValuePair<string, List<DynamicObjectProperty>> pair in properties)
            {
                instance.Values.RemoveKey(pair.Key);

                InstanceValue value = new InstanceValue();
                value.Name = pair.Key;

                XmlDocument document = new XmlDocument();
                document.LoadXml("<value/>");

                // build the xml string
                foreach (DynamicObjectProperty property in pair.Value)
                {
                    XmlElement element = document.CreateElement(PropertyAttribute.GetProperty(property).Name);
                    element.InnerXml = string.Format("<![CDATA[{0}]]>", property.GetValue(pg));
                    document.FirstChild.AppendChild(element);
                }

                value.Value = document.FirstChild.InnerXml;

                instance.Values.Add(value);
                value.SetPropertyValueFromValueText();
            }
        }


        #region Design

        #region IEditorForm Members

        /// <summary>
        /// Gets or sets context.
        /// </summary>
        /// <value>The context.</value>
        public ITypeDescriptorContext Context
        {
            get { return this._context; }
            set { this._context = value; }
        }

        /// <summary>
        /// Gets or sets provider.
        /// </summary>
        /// <value>The provider.</value>
        public IServiceProvider Provider
        {
            get { return this._provider; }
            set { this._provider = value; }
        }

        /// <summary>
        /// Gets or sets value.
        /// </summary>
        /// <value>The value.</value>
        public object Value
        {
            get { return this._value; }
            set { this._value = value; }
        }

        /// <summary>
        /// Picks the mode from the runtime type of Value: an Entity adds, an Instance edits, and an
        /// IChildNode whose parent is an Entity or Instance does the same for that parent. Any
        /// other value throws NotSupportedException.
        /// </summary>
        void IEditorForm.Initialize()
        {
            Entity entity = this.Value as Entity;
            if (entity != null)
            {
                this.Initialize(entity, null);
                return;
            }

            Instance instance = this.Value as Instance;
            if (instance != null)
            {
                this.Initialize(instance.Entity, instance);
                return;
            }

            IChildNode child = this.Value as IChildNode;
            if (child != null)
            {
                entity = child.Parent as Entity;
                if (entity != null)
                {
                    this.Initialize(entity, null);
                    return;
                }

                instance = child.Parent as Instance;
                if (instance != null)
                {
                    this.Initialize(instance.Entity, instance);
                    return;
                }

            }

            throw new NotSupportedException();
        }

        #endregion

        #endregion

        /// <summary>
        /// Context given to hosted editor controls. Only Instance is implemented; every other
        /// member, including GetService, throws NotSupportedException, so editors may only read the
        /// object they were given.
        /// </summary>
        private class VirtualTypeDescriptorContext : ITypeDescriptorContext, IServiceProvider
        {
            private readonly object _instance;

            /// <summary>
            /// Initializes a new instance of the <see cref="VirtualTypeDescriptorContext"/> class.
            /// </summary>
            public VirtualTypeDescriptorContext(object instance)
            {
                this._instance = instance;
            }

            #region ITypeDescriptorContext Members

            IContainer ITypeDescriptorContext.Container
            {
                get { throw new NotSupportedException(); }
            }

            object ITypeDescriptorContext.Instance
            {
                get { return this._instance; }
            }

            void ITypeDescriptorContext.OnComponentChanged()
            {
                throw new NotSupportedException();
            }

            bool ITypeDescriptorContext.OnComponentChanging()
            {
                throw new NotSupportedException();
            }

            PropertyDescriptor ITypeDescriptorContext.PropertyDescriptor
            {
                get { throw new NotSupportedException(); }
            }

            #endregion

            #region IServiceProvider Members

            object IServiceProvider.GetService(Type serviceType)
            {
                throw new NotSupportedException();
            }

            #endregion
        }

        /// <summary>
        /// Orders grid properties by the model property carried in each descriptor's
        /// PropertyAttribute, through VisualPropertyComparer. Every descriptor must carry that
        /// attribute, as those built by AddBrowsableObjectProperty do.
        /// </summary>
        private class PropertyDescriptorComparer : IComparer<PropertyDescriptor>
        {
            int IComparer<PropertyDescriptor>.Compare(PropertyDescriptor x, PropertyDescriptor y)
            {
                Property xProperty = AssemblyUtilities.GetAttribute<PropertyAttribute>(x.Attributes).Property;
                Property yProperty = AssemblyUtilities.GetAttribute<PropertyAttribute>(y.Attributes).Property;
                return VisualPropertyComparer.Compare(xProperty, yProperty);
            }
        }

        private void listViewAttributes_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.buttonRemoveAttribute.Enabled = this.listViewAttributes.SelectedItems.Count > 0;
        }

        /// <summary>
        /// The selection is copied first because removing items changes SelectedItems while it is
        /// being enumerated. Values are only queued here and removed from the instance on commit.
        /// </summary>
        private void buttonRemoveAttribute_Click(object sender, EventArgs e)
        {
            List<ListViewItem> localItems = new List<ListViewItem>(ConvertUtilities.ToEnumerable<ListViewItem>(this.listViewAttributes.SelectedItems));
            foreach (ListViewItem item in localItems)
            {
                InstanceValue value = (InstanceValue)item.Tag;
                this._removedValues.Add(value);
                this.listViewAttributes.Items.Remove(item);
            }
        }

        #region Dispose & InitializeComponents

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// OK and Cancel set DialogResult and are the accept and cancel buttons, so Enter and
        /// Escape close the form through FormClosing, which performs the commit.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPageProperties = new System.Windows.Forms.TabPage();
            this.propertyGridProperties = new System.Windows.Forms.PropertyGrid();
            this.tabPageAttributes = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.listViewAttributes = new System.Windows.Forms.ListView();
            this.columnHeaderName = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderValue = new System.Windows.Forms.ColumnHeader();
            this.buttonRemoveAttribute = new System.Windows.Forms.Button();
            this.tabControl.SuspendLayout();
            this.tabPageProperties.SuspendLayout();
            this.tabPageAttributes.SuspendLayout();
            this.tableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.buttonOK.AccessibleName = "OK";
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(3, 402);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(104, 31);
            this.buttonOK.TabIndex = 1;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.AccessibleName = "Cancel";
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(378, 402);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(104, 31);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // tabControl
            // 
            this.tabControl.AccessibleName = "Instance";
            this.tabControl.Controls.Add(this.tabPageProperties);
            this.tabControl.Controls.Add(this.tabPageAttributes);
            this.tabControl.Location = new System.Drawing.Point(9, 9);
            this.tabControl.Margin = new System.Windows.Forms.Padding(0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(484, 380);
            this.tabControl.TabIndex = 0;
            // 
            // tabPageProperties
            // 
            this.tabPageProperties.AccessibleName = "Properties";
            this.tabPageProperties.Controls.Add(this.propertyGridProperties);
            this.tabPageProperties.Location = new System.Drawing.Point(4, 23);
            this.tabPageProperties.Name = "tabPageProperties";
            this.tabPageProperties.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageProperties.Size = new System.Drawing.Size(476, 353);
            this.tabPageProperties.TabIndex = 0;
            this.tabPageProperties.Text = "Instance";
            this.tabPageProperties.UseVisualStyleBackColor = true;
            // 
            // propertyGridProperties
            // 
            this.propertyGridProperties.AccessibleName = "PropertyGrid";
            this.propertyGridProperties.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGridProperties.Location = new System.Drawing.Point(3, 3);
            this.propertyGridProperties.Name = "propertyGridProperties";
            this.propertyGridProperties.PropertySort = System.Windows.Forms.PropertySort.NoSort;
            this.propertyGridProperties.Size = new System.Drawing.Size(470, 347);
            this.propertyGridProperties.TabIndex = 1;
            this.propertyGridProperties.ToolbarVisible = false;
            // 
            // tabPageAttributes
            // 
            this.tabPageAttributes.AccessibleName = "Attributes";
            this.tabPageAttributes.Controls.Add(this.tableLayoutPanel);
            this.tabPageAttributes.Location = new System.Drawing.Point(4, 23);
            this.tabPageAttributes.Margin = new System.Windows.Forms.Padding(0);
            this.tabPageAttributes.Name = "tabPageAttributes";
            this.tabPageAttributes.Size = new System.Drawing.Size(476, 353);
            this.tabPageAttributes.TabIndex = 1;
            this.tabPageAttributes.Text = "Unknown";
            this.tabPageAttributes.ToolTipText = "These attributes do not exist in the current model.";
            this.tabPageAttributes.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel
            // 
            this.tableLayoutPanel.ColumnCount = 1;
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel.Controls.Add(this.listViewAttributes, 0, 0);
            this.tableLayoutPanel.Controls.Add(this.buttonRemoveAttribute, 0, 1);
            this.tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel.Margin = new System.Windows.Forms.Padding(1);
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            this.tableLayoutPanel.RowCount = 2;
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutPanel.Size = new System.Drawing.Size(476, 353);
            this.tableLayoutPanel.TabIndex = 6;
            // 
            // listViewAttributes
            // 
            this.listViewAttributes.AccessibleName = "Unknown";
            this.listViewAttributes.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderName,
            this.columnHeaderValue});
            this.listViewAttributes.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewAttributes.FullRowSelect = true;
            this.listViewAttributes.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listViewAttributes.Location = new System.Drawing.Point(3, 3);
            this.listViewAttributes.Name = "listViewAttributes";
            this.listViewAttributes.Size = new System.Drawing.Size(470, 305);
            this.listViewAttributes.TabIndex = 7;
            this.listViewAttributes.UseCompatibleStateImageBehavior = false;
            this.listViewAttributes.View = System.Windows.Forms.View.Details;
            this.listViewAttributes.SelectedIndexChanged += new System.EventHandler(this.listViewAttributes_SelectedIndexChanged);
            // 
            // columnHeaderName
            // 
            this.columnHeaderName.Text = "Name";
            this.columnHeaderName.Width = 229;
            // 
            // columnHeaderValue
            // 
            this.columnHeaderValue.Text = "Value";
            this.columnHeaderValue.Width = 232;
            // 
            // buttonRemoveAttribute
            // 
            this.buttonRemoveAttribute.AccessibleName = "-";
            this.buttonRemoveAttribute.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.buttonRemoveAttribute.Enabled = false;
            this.buttonRemoveAttribute.Location = new System.Drawing.Point(369, 319);
            this.buttonRemoveAttribute.Name = "buttonRemoveAttribute";
            this.buttonRemoveAttribute.Size = new System.Drawing.Size(104, 31);
            this.buttonRemoveAttribute.TabIndex = 6;
            this.buttonRemoveAttribute.Text = "&Remove";
            this.buttonRemoveAttribute.UseVisualStyleBackColor = true;
            this.buttonRemoveAttribute.Click += new System.EventHandler(this.buttonRemoveAttribute_Click);
            // 
            // NewInstance
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(494, 445);
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NewInstance";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Instance";
            this.Load += new System.EventHandler(this.NewInstance_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Resize += new System.EventHandler(this.NewInstance_Resize);
            this.tabControl.ResumeLayout(false);
            this.tabPageProperties.ResumeLayout(false);
            this.tabPageAttributes.ResumeLayout(false);
            this.tableLayoutPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        #endregion

        /// <summary>
        /// Does nothing until Load has captured the baseline. The tab control grows by the full
        /// size change, while both buttons move down by the full height change but across by only
        /// half the width change. For example, widening by 100 and heightening by 40 grows the tab
        /// control by 100 by 40 and moves both buttons 50 right and 40 down.
        /// </summary>
        private void NewInstance_Resize(object sender, EventArgs e)
        {
            if (this._ocLocation.IsEmpty)
                return;

            Size diff = this.Size - this._size;
            this.tabControl.Size = this._tcSize + diff;

            diff = new Size(diff.Width / 2, diff.Height);
            this.buttonOK.Location = this._ocLocation + diff;
            this.buttonCancel.Location = this._ccLocation + diff;
        }

        /// <summary>
        /// The baseline is captured before the saved layout is restored, so the resize that
        /// LoadForm may cause is measured against the designed size. The designed size also becomes
        /// the minimum size.
        /// </summary>
        private void NewInstance_Load(object sender, EventArgs e)
        {
            this._size = this.Size;
            this.MinimumSize = this._size;

            this._ocLocation = this.buttonOK.Location;
            this._ccLocation = this.buttonCancel.Location;

            LayoutOptions.Current.LoadForm(this, null);
        }
    }
}
