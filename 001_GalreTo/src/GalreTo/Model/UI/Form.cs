using System;
using System.IO;
using System.Diagnostics;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

using GalreTo.Runtime;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Naming;
using GalreTo.Runtime.Utilities;

using GalreTo.Model.Code;

namespace GalreTo.Model.UI
{
    /// <summary>
    /// Represents a form associated with an entity or a view.
    /// </summary>
    [DebuggerDisplay("{DisplayName}")]
    [System.ComponentModel.Category("UI")]
    [System.ComponentModel.Editor("CodeFluent.Modeler.Design.FormComponentEditor, CodeFluent.Modeler", typeof(System.ComponentModel.ComponentEditor))]
    public sealed class Form : KeyNode<string>, IDisplayNamedObject, IEditableNamedObject, INamedObject, ICommandCollectionNode, ITabCollectionNode
    {
        #region Constants

        internal const string FormElementName = "form";

        /// <summary>
        /// Defines the default form name.
        /// See also ref <see cref="Form.IsDefault"/>.
        /// </summary>
        public const string DefaultFormName = "default";

        /// <summary>
        /// Defines the create entity form.
        /// </summary>
        public const string CreateFormName = "create";

        #endregion

        #region Fields

        private string _name;
        private Tab _defaultTab;
        private int _childIndex;
        /// <summary>
        /// Tab indexes start at 1 while commands and other children start at 0.
        /// </summary>
        private int _tabIndex = 1;
        private int _commandIndex;
        private TabCollection _tabs;
        private CommandCollection _commands;

        #endregion

        #region Constructors

        internal Form(Entity parentEntity, int index, XmlElement element)
            : base(parentEntity, index, element)
        {
            // Each constructor rebuilds tabs and commands from the XML element, so a form is never
            // left without collections.
            this.RefreshNodes();
        }

        internal Form(Code.Method method, int index, XmlElement element)
            : base(method, index, element)
        {
            this.RefreshNodes();
        }

        internal Form(View view, int index, XmlElement element)
            : base(view, index, element)
        {
            this.RefreshNodes();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Form"/> class.
        /// </summary>
        public Form()
        {
            // A parameterless form starts with the undefined name; setting Name to that value
            // again is rejected by the setter.
            this._name = UndefinedName;
            this.Tabs = new TabCollection(this);
            this.Commands = new CommandCollection(this);

            // Unique ids depend on the name, so they are recomputed once the name is set.
            this.RecomputeUniqueIds();
        }

        #endregion

        #region KeyNode<string> Members

        /// <summary>
        /// Gets the key of this element.
        /// </summary>
        /// <value>The element key.</value>
        public override string Key
        {
            get
            {
                return this.Name;
            }
        }

        #endregion

        #region DomNode Members

        /// <summary>
        /// Notifies any parent node that a child node is being added to the Children collection.
        /// </summary>
        /// <param name="child">The child being added.</param>
        /// <returns>True to allow adding; false otherwise.</returns>
        protected internal override bool AddingChildNode(Node child)
        {
            Tab tab = child as Tab;

            if (tab != null)
            {
                // Tabs and commands are kept in their typed collections as well as the generic
                // children; other child kinds fall through to the base handling.
                this.Tabs.Add(tab);

                return true;
            }

            Command command = child as Command;

            if (command != null)
            {
                this.Commands.Add(command);

                return true;
            }

            return base.AddingChildNode(child);
        }

        /// <summary>
        /// Notifies any parent node that a child node is being removed from the Children collection.
        /// </summary>
        /// <param name="child">The child being removed.</param>
        /// <returns>True to allow removing; false otherwise.</returns>
        protected internal override bool RemovingChildNode(Node child)
        {
            Tab tab = child as Tab;

            if (tab != null)
            {
                // Removal mirrors AddingChildNode so the typed collections stay in step with the
                // children.
                this.Tabs.Remove(tab);

                return true;
            }

            Command command = child as Command;

            if (command != null)
            {
                this.Commands.Remove(command);

                return true;
            }

            return base.RemovingChildNode(child);
        }

        internal override int GetNextIndex(Node child)
        {
            // Tabs, commands and other children each draw from their own counter, so indexes only
            // grow and are never reused within a kind.
            if (child is Tab)
            {
                return _tabIndex++;
            }

            if (child is Command)
            {
                return _commandIndex++;
            }

            return _childIndex++;
        }

        /// <summary>
        /// Ensures all collections are populated from native model while preserving the order.
        /// </summary>
        protected internal override void EnsureChildNodes()
        {
            // Base children are ensured first, then tabs, then commands, to preserve the order
            // seen in the model.
            base.EnsureChildNodes();

            this.ChildNodes.EnsureChildNodes(this.Tabs);
            this.ChildNodes.EnsureChildNodes(this.Commands);
        }

        #endregion

        #region Parent

        /// <summary>
        /// Gets the parent method if this form is a method form.
        /// </summary>
        [Description("Gets the parent method if this form is a method form.")]
        [ModelLevel(ModelLevel.Logic)]
        [Category("Model")]
        public GalreTo.Model.Code.Method Method
        {
            get
            {
                return this.ModelParent as GalreTo.Model.Code.Method;
            }
        }

        /// <summary>
        /// Gets the parent view if this form is a view form.
        /// </summary>
        [Category("Model")]
        [ModelLevel(ModelLevel.Logic)]
        [Description("Gets the parent view if this form is a view form.")]
        public View View
        {
            get
            {
                return this.ModelParent as View;
            }
        }

        /// <summary>
        /// Gets the parent entity, view or method.
        /// </summary>
        [Browsable(false)]
        public GalreTo.Model.Entity ParentEntity
        {
            get
            {
                // An entity form returns its entity directly; view and method forms return the
                // entity that owns the view or method, and any other parent yields null.
                Entity entity = this.ModelParent as Entity;

                if (entity != null)
                {
                    return entity;
                }

                View view = this.ModelParent as View;

                if (view != null)
                {
                    return view.Entity;
                }

                Code.Method method = this.ModelParent as Code.Method;

                if (method != null)
                {
                    return method.Entity;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the parent entity if this form is an entity form.
        /// </summary>
        [Category("Model")]
        [ModelLevel(ModelLevel.Logic)]
        [Description("Gets the parent entity if this form is an entity form.")]
        public Entity Entity
        {
            get
            {
                return this.ModelParent as Entity;
            }
        }

        /// <summary>
        /// Gets the name of the xml element corresponding to a model object.
        /// </summary>
        /// <value>The name of the xml element corresponding to a model object.</value>
        public override string ElementName
        {
            get
            {
                return Form.FormElementName;
            }
        }

        #endregion

        internal void Renumber()
        {
            // Fields are pruned before tabs are checked for emptiness, so a tab left empty by
            // pruning is also removed.
            this.UpdateFields();

            List<Tab> emptyTabs = new List<Tab>();

            foreach (Tab t in this.Tabs)
            {
                // Emptiness is judged on the tab's own Fields count, not on its columns.
                if (t.Fields.Count == 0)
                {
                    emptyTabs.Add(t);
                }

                foreach (Column c in t.Columns)
                {
                    c.Fields.Sort();
                }
            }

            // removes empty tabs
            foreach (Tab t in emptyTabs)
            {
                // Removal happens after the loop because the Tabs collection cannot be changed
                // while it is being enumerated.
                this.Tabs.Remove(t);
            }

            // Tabs are sorted last so the surviving tabs keep a stable order.
            this.Tabs.Sort();
        }

        private void RefreshNodes()
        {
            // Collections are replaced, not cleared, so any earlier contents are dropped.
            this.Tabs = new TabCollection(this);
            this.Commands = new CommandCollection(this);

            foreach (XmlNode node in this.Element)
            {
                XmlElement element = node as XmlElement;

                if (element == null)
                {
                    continue;
                }

                // Elements disabled for design are skipped entirely.
                if (!Project.IsDesignEnabled(this.Project, element))
                {
                    continue;
                }

                // Elements with no recognised type are treated as tabs, as NodeType.Tab is passed
                // as the default.
                NodeType childType = Node.GetNodeType(element, NodeType.Tab);

                switch (childType)
                {
                    case NodeType.Comment:
                    case NodeType.Unknown:
                    case NodeType.EntityDataProvider:
                        // Comments, unknown elements and data provider elements are ignored rather
                        // than reported.
                        continue;
                    case NodeType.Tab:
                        this.AddTabDeclaration(element);
                        continue;
                    case NodeType.Command:
                        this.AddCommandDeclaration(element);
                        continue;
                }

                // Any other child kind is reported as an invalid child of the form.
                Project.Throw(this.Project, new CodeFluentException(Node.CreateNodeInfo(this, element as IXmlLineInfo), UIResources.Format("ErrorInvalidChild_3", element.Name, element.CloneNode(false).OuterXml)));
            }

            // A form always ends up with a tab named "default"; one is generated when the XML
            // declares none.
            Tab defaultTab = this.Tabs["default"];

            if (defaultTab == null)
            {
                defaultTab = Tab.Create(this, true, this.AutoGenerateInheritedFields);
                defaultTab.IsAutoGenerated = true;

                this.Tabs.Add(defaultTab);
            }

            // Tabs are sorted so generated and declared tabs appear in a consistent order.
            this.Tabs.Sort();
        }

        /// <summary>
        /// Gets or sets a value indicating whether inherited fiels must be automatically generated.
        /// This property mimicks the entity <see cref="Entity.UseInheritedFieldsInForms"/> property.
        /// The only difference is that the <see cref="Form"/> can define its own value, which overrides
        /// the <see cref="Entity.UseInheritedFieldsInForms"/> value.
        /// </summary>
        /// <value>
        /// <c>true</c> if inherited fields must be automatically generated; otherwise, <c>false</c>.
        /// </value>		
        [ModelValue(true)]
        [ModelLevel(ModelLevel.Logic)]
        [Category("Model")]
        [Description("Determines if inherited fiels must be automatically generated.")]
        public bool AutoGenerateInheritedFields
        {
            get
            {
                // When the attribute is absent the value is true.
                return XmlUtilities.GetAttribute(this.Element, "autoGenerateInheritedFields", true);
            }

            set
            {
                // Stored as lowercase "true" or "false".
                XmlUtilities.SetAttribute(this.Element, "autoGenerateInheritedFields", value.ToString().ToLowerInvariant());
            }
        }

        private void UpdateFields()
        {
            // inheritance
            Hashtable inheritedFields = new Hashtable();

            foreach (Tab tab in this.Tabs)
            {
                foreach (Column column in tab.Columns)
                {
                    foreach (Field field in column.Fields)
                    {
                        if (field.TypedObject == null)
                        {
                            continue;
                        }

                        // Fields are grouped per typed object across all tabs and columns.
                        Hashtable fields = (Hashtable)inheritedFields[field.TypedObject];

                        if (fields == null)
                        {
                            fields = new Hashtable();
                            inheritedFields.Add(field.TypedObject, fields);
                        }

                        fields.Add(field, null);

                        if (!field.IsAutoGenerated)
                        {
                            fields["r"] = true;
                        }
                    }
                }
            }

            foreach (DictionaryEntry de in inheritedFields)
            {
                Hashtable fields = (Hashtable)de.Value;

                // Groups without a declared field are left untouched.
                if (!fields.ContainsKey("r"))
                {
                    continue;
                }

                foreach (object key in fields.Keys)
                {
                    // The "r" marker key is not a Field and is skipped by the cast.
                    Field field = key as Field;

                    // removes inherited field
                    if (field != null && field.IsAutoGenerated)
                    {
                        field.Column.Fields.Remove(field);
                    }
                }
            }
        }

        private void AddTabDeclaration(XmlElement element)
        {
            // The index is consumed even if the tab is later rejected, so indexes can have gaps.
            int index = _tabIndex++;

            Tab tab = new Tab(this, index, element);

            if (tab.Name == null)
            {
                // A tab without a name is dropped silently.
                return;
            }

            Tab t = this.Tabs[tab.Name];

            if (t != null)
            {
                // A second tab with the same name is reported and not added; the first one wins.
                Project.Throw(this.Project, new CodeFluentException(Node.CreateNodeInfo(this, element as IXmlLineInfo), UIResources.Format("ErrorDuplicateElement2_5", tab.Name)));
                return;
            }

            this.Tabs.Add(tab);
        }

        private void AddCommandDeclaration(XmlElement element)
        {
            // As with tabs, the index is consumed before the command is validated.
            int index = _commandIndex++;

            Command command = new Command(this, index, element);

            if (command.Name == null)
            {
                return;
            }

            Command c = this.Commands[command.Name];

            if (c != null)
            {
                // A duplicate command name is reported and the first declaration is kept.
                Project.Throw(this.Project, new CodeFluentException(Node.CreateNodeInfo(this, element as IXmlLineInfo), UIResources.Format("ErrorDuplicateElement2_5", command.Name)));
                return;
            }

            this.Commands.Add(command);
        }

        #region IDisplayNamedObject Members

        /// <summary>
        /// Gets the display name of the object.
        /// </summary>
        /// <value>The object's display name.</value>
        [Category("Document Object Model")]
        public string DisplayName
        {
            get
            {
                return this.Name;
            }
        }

        #endregion

        #region IIdentifiableObject Members

        /// <summary>
        /// Gets the identifier associated to this object in the model.
        /// </summary>
        /// <value>A textual representation of the identifier.</value>
        /// <remarks>The model identifier must not be localized.</remarks>
        public override string ModelId
        {
            get 
            {
                return this.Name;
            }
        }

        /// <summary>
        /// Gets the unique identifier for the node.
        /// </summary>
        /// <value>One of the <see cref="NodeType"/> values.</value>
        public override NodeType NodeType
        {
            get
            {
                return NodeType.Form;
            }
        }

        #endregion

        #region INamedObject Members

        /// <summary>
        /// Gets the identifier name of the object.
        /// </summary>
        /// <value>The object's name.</value>
        /// <remarks>Identifiers must contain any alphanumeric and underscore and no specials character.</remarks>
        public string IdentifierName
        {
            get
            {
                if (this.Name == null)
                {
                    return null;
                }

                // The identifier form of the name is derived on each call; a null name gives null.
                return ConvertUtilities.GetValidIdentifier(this.Name);
            }
        }

        #region IEditableNamedObject Members

        /// <summary>
        /// Gets the name of the object.
        /// </summary>
        /// <value>The object's name.</value>
        [ModelLevel(ModelLevel.Logic)]
        [Description("Defines the form name.")]
        [Category("Model")]
        [ModelValue(AlwaysWrite = true)]
        public string Name
        {
            get
            {
                // The name is read lazily from the XML attribute once and then cached.
                if (this._name == null)
                {
                    this._name = XmlUtilities.GetAttribute<string>(this.Element, "name", null);

                    if (this._name == null)
                    {
                        // A missing name attribute is reported as a required attribute error.
                        Project.Throw(this.Project, new CodeFluentException(this as INodeInfo, UIResources.Format("ErrorRequiredAttribute_2", Node.GetElementTrace(this.Element))));
                    }

                    this.RecomputeUniqueIds();
                }
                return this._name;
            }
            set
            {
                // Assigning the current name does nothing, so no change events fire.
                if (this.Name == value)
                {
                    return;
                }

                // The undefined placeholder name cannot be assigned, in any letter case.
                if (string.Compare(UndefinedName, value, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    throw new CodeFluentException(UIResources.Format("ErrorInvalidReferenceName_1", UndefinedName));
                }

                if (String.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("name", UIResources.GetString("ErrorArgumentNull_1"));
                }

                string oldName = this._name;

                // The stored value is nullified and trimmed, so it can differ from the given
                // value.
                this._name = ConvertUtilities.Nullify(value, true);

                // Ids are recomputed before the XML is written and before listeners are told of
                // the change.
                this.RecomputeUniqueIds();

                XmlUtilities.SetAttribute(this.Element, "name", this._name);

                if (oldName != value)
                {
                    // Key change is raised before the property change so collections keyed on the
                    // name can update first.
                    this.OnKeyChanged(oldName);
                    this.OnPropertyChanged("Name");
                }
            }
        }

        #endregion

        #endregion

        #region Size

        private int GetValue(string attributeName, int defaultValue)
        {
            // A blank attribute counts as missing and yields the default.
            string s = ConvertUtilities.Nullify(XmlUtilities.GetAttribute<string>(this.Element, attributeName, null), true);

            if (s == null)
            {
                return defaultValue;
            }

            // A trailing percent sign is accepted and stripped, so "60%" and "60" both give 60;
            // unparsable text gives the default.
            if (s.EndsWith("%"))
            {
                return ConvertUtilities.ToInt32(s.Substring(0, s.Length - 1), defaultValue);
            }

            return ConvertUtilities.ToInt32(s, defaultValue);
        }

        private void SetValue(string attributeName, int value)
        {
            // Values are always written with a percent sign, e.g. 60 becomes "60%".
            XmlUtilities.SetAttribute(this.Element, attributeName, value + "%");
        }

        /// <summary>
        /// Gets the form width in pixels.
        /// </summary>
        /// <param name="application">The application used to calculate the form width.</param>
        /// <returns>The form width in pixels.</returns>
        /// <exception cref="ArgumentNullException">No application could be found.</exception>
        public int GetWidth(Application application)
        {
            if (application == null)
            {
                // With no application given, the one named "default" is used, else the first one;
                // with none at all the call throws.
                application = this.Project.Applications["default"];

                if (application == null && this.Project.Applications.Count > 0)
                {
                    application = this.Project.Applications[0];
                }

                if (application == null)
                {
                    throw new ArgumentNullException("application");
                }
            }

            // Integer arithmetic truncates: a 1366 pixel screen at 50 percent gives 683, and at 33
            // percent gives 450.
            return application.ScreenWidth * this.WidthPercentage / 100;
        }

        /// <summary>
        /// Gets or sets a value indicating the form width relatively to the screen.
        /// </summary>
        /// <value>The form width, as a percentage of the screen.</value>
        [ModelValue(50, NodeName="width")]
        [Category("Model")]
        [ModelLevel(ModelLevel.Logic)]
        [Description("Defines the form width relatively to the screen width.")]
        [DisplayName("Width Percentage")]
        public int WidthPercentage
        {
            get
            {
                // Defaults to 50 percent when the width attribute is missing or unreadable.
                return this.GetValue("width", 50);
            }
            set
            {
                this.SetValue("width", value);
            }
        }

        /// <summary>
        /// Gets the form height in pixels.
        /// </summary>
        /// <param name="application">The application used to calculate the form height.</param>
        /// <returns>The form height in pixels.</returns>
        /// <exception cref="ArgumentNullException">No application could be found.</exception>
        public int GetHeight(Application application)
        {
            if (application == null)
            {
                // Same fallback as GetWidth: the "default" application, then the first one, else
                // throw.
                application = this.Project.Applications["default"];

                if (application == null && this.Project.Applications.Count > 0)
                {
                    application = this.Project.Applications[0];
                }

                if (application == null)
                {
                    throw new ArgumentNullException("application");
                }
            }

            // Truncating integer arithmetic: 768 pixels at 50 percent gives 384.
            return application.ScreenHeight * this.HeightPercentage / 100;
        }

        /// <summary>
        /// Gets or sets a value indicating the form height relatively to the screen.
        /// </summary>
        /// <value>The form height, as a percentage of the screen.</value>
        [DisplayName("Height Percentage")]
        [ModelValue(50, NodeName = "height")]
        [ModelLevel(ModelLevel.Logic)]
        [Category("Model")]
        [Description("Defines the form height relatively to the screen height.")]
        public int HeightPercentage
        {
            get
            {
                // Defaults to 50 percent when the height attribute is missing or unreadable.
                return this.GetValue("height", 50);
            }
            set
            {
                this.SetValue("height", value);
            }
        }

        #endregion

        /// <summary>
        /// Gets the collection of tabs for this form.
        /// </summary>
        /// <value>The collection of tabs for this form.</value>
        [ModelLevel(ModelLevel.Logic)]
        [Category("Model")]
        [Description("Defines a list of child tabs for this form.")]
        public TabCollection Tabs
        {
            get
            {
                return this._tabs;
            }
            private set
            {
                _tabs = value;
            }
        }

        /// <summary>
        /// Gets the commands collection.
        /// </summary>
        /// <value>The commands collection.</value>
        [Description("Defines a list of child commands for this form.")]
        [Category("Model")]
        [ModelLevel(ModelLevel.Logic)]
        public CommandCollection Commands
        {
            get
            {
                return this._commands;
            }
            private set
            {
                this._commands = value;
            }
        }

        internal bool IsDefaultName()
        {
            if (this.Name == null)
            {
                return false;
            }

            // The default name comparison ignores case.
            return string.Compare(this.Name, Form.DefaultFormName, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Gets a value indicating whether this form is the default form.
        /// </summary>
        /// <value>The value indicating whether this form is the default form, <c>true</c> if the form is the default; otherwise, <c>false</c>.</value>
		[DisplayName("Is Default")]
        [Category("Model")]
        [ModelLevel(ModelLevel.Logic)]
        [Description("Determines if this is the default form. The default form must be named 'default'.")]
        public bool IsDefault
        {
            get
            {
                if (this.Name == null)
                {
                    return false;
                }

                if (this.IsDefaultName())
                {
                    return true;
                }

                IFormCollectionNode parent = this.ModelParent as IFormCollectionNode;

                // A form not named "default" can still be default when its parent names it as
                // DefaultForm.
                return parent != null && parent.DefaultForm == this;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this form is automatically used by derived entities.
        /// </summary>
        /// <value><c>true</c> if this form is automatically used by derived entities; otherwise, <c>false</c>.</value>
        [ModelValue(true)]
		[DisplayName("Inheritable")]
        [Category("Model")]
        [ModelLevel(ModelLevel.Logic)]
        [Description("Determines if this form is automatically used by derived entities.")]
		public bool IsInheritable
        {
            get
            {
                // Missing attribute means inheritable.
                return XmlUtilities.GetAttribute(this.Element, "inheritable", true);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "inheritable", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this form inherits information from base entities tabs.
        /// </summary>
        /// <value><c>true</c> if this form inherits information from base entities tabs; otherwise, <c>false</c>.</value>
        [ModelValue(true)]
		[DisplayName("Inherits")]
        [ModelLevel(ModelLevel.Logic)]
        [Category("Model")]
        [Description("Determines if this form inherits information from base entities tabs.")]
		public bool Inherits
        {
            get
            {
                // Missing attribute means the form inherits.
                return XmlUtilities.GetAttribute(this.Element, "inherits", true);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "inherits", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets the default tab of a specified collection node.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="tabCollection">The tab collection node.</param>
        /// <returns>The default tab of the specified collection node.</returns>
        internal static Tab GetDefaultTab(Project project, ITabCollectionNode tabCollection)
        {
            // A tab flagged as default wins; otherwise the first tab is used, and only an empty
            // collection gets a new "default" tab.
            foreach (Tab tab in tabCollection.Tabs)
            {
                if (tab.IsDefault)
                {
                    return tab;
                }
            }

            if (tabCollection.Tabs.Count > 0)
            {
                return tabCollection.Tabs[0];
            }

            // creates an empty tab

            Tab newTab = Tab.Create(project, tabCollection, 0, "default");

            tabCollection.Tabs.Add(newTab);

            return newTab;
        }

        /// <summary>
        /// Gets the default tab.
        /// </summary>
        [ModelLevel(ModelLevel.Logic)]
        [Category("Model")]
        [Description("Defines this form default tab. The default tab is automatically generated and cannot be deleted.")]
        public Tab DefaultTab
        {
            get
            {
                // The default tab is resolved once and cached; with no project it stays null.
                if (_defaultTab == null && this.Project != null)
                {
                    _defaultTab = GetDefaultTab(this.Project, this);
                }

                return _defaultTab;
            }
        }

        #region Creation

        internal static Form Create(Project project, Entity owner, int index, string name)
        {
            XmlElement element = project.Element.OwnerDocument.CreateElement(GalreTo.Model.Common.Constants.CodeFluentNamespacePrefix, "form", GalreTo.Model.Common.Constants.CodeFluentNamespaceUri);

            XmlUtilities.SetAttribute(element, "name", name);

            return new Form(owner, index, element);
        }

        internal static Form Create(Entity entity)
        {
            XmlElement element = entity.Element.OwnerDocument.CreateElement(GalreTo.Model.Common.Constants.CodeFluentNamespacePrefix, "form", GalreTo.Model.Common.Constants.CodeFluentNamespaceUri);
            // Forms built from an entity, method or view are always named "default" and take index
            // 0.
            XmlUtilities.SetAttribute(element, "name", "default");

            Form form = new Form(entity, 0, element);

            return form;
        }

        internal static Form Create(Code.Method method)
        {
            XmlElement element = method.Element.OwnerDocument.CreateElement(GalreTo.Model.Common.Constants.CodeFluentNamespacePrefix, "form", GalreTo.Model.Common.Constants.CodeFluentNamespaceUri);
            XmlUtilities.SetAttribute(element, "name", "default");

            Form form = new Form(method, 0, element);

            return form;
        }

        internal static Form Create(View view)
        {
            XmlElement element = view.Element.OwnerDocument.CreateElement(GalreTo.Model.Common.Constants.CodeFluentNamespacePrefix, "form", GalreTo.Model.Common.Constants.CodeFluentNamespaceUri);
            XmlUtilities.SetAttribute(element, "name", "default");

            Form form = new Form(view, 0, element);

            return form;
        }

        /// <summary>
        /// Merges this form with another one (logical copy). The merge takes into account
        /// the Inherits and IsInheritable options.
        /// </summary>
        /// <param name="form">The form to merge this form with.</param>
        /// <exception cref="ArgumentNullException">The form is null.</exception>
        public void Merge(Form form)
        {
            if (form == null)
            {
                throw new ArgumentNullException("form");
            }

            // Merging a form with itself does nothing.
            if (ReferenceEquals(form, this))
            {
                return;
            }

            // is inheritable?
            if (!form.IsInheritable)
            {
                // A non-inheritable source contributes nothing, not even attributes or messages.
                return;
            }

            // copy all tabs
            foreach (Tab tabF in form.Tabs)
            {
                if (!tabF.IsInheritable)
                {
                    continue;
                }

                // Tabs are matched by name; a missing tab is copied and appended, an existing one
                // is merged only when it inherits.
                Tab tabT = Tabs[tabF.Name];

                if (tabT == null)
                {
                    tabT = tabF.CopyTo(this, Tabs.Count);

                    Tabs.Add(tabT);
                }
                else if (tabT.Inherits)
                {
                    tabT.Merge(tabF);
                }
            }

            // copy all commands
            foreach (Command commandS in form.Commands)
            {
                if (!commandS.IsInheritable)
                {
                    continue;
                }

                // Commands follow the same name-matching rule as tabs.
                Command commandT = Commands[commandS.Name];

                if (commandT == null)
                {
                    commandT = commandS.CopyTo(this, Commands.Count);

                    Commands.Add(commandT);
                }
                else if (commandT.Inherits)
                {
                    commandT.Merge(commandS);
                }
            }

            // Attributes and messages come across only when this form inherits; tabs and commands
            // above do not depend on this flag.
            if (this.Inherits)
            {
                XmlUtilities.MergeAttributes(form.Element, this.Element);

                form.Messages.Copy(this, this.Messages, true);
            }
        }

        /// <summary>
        /// Copies this form to the specified entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="index">The index.</param>
        /// <returns>The copy.</returns>
        public Form CopyTo(Entity entity, int index)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            // Only the element itself is cloned, without children; tabs and commands are then
            // brought over by Merge.
            XmlElement copyElement = (XmlElement)this.Element.CloneNode(false);

            // The copy is attached to the target entity's XML before the Form is built on it.
            entity.Element.AppendChild(copyElement);

            Form copy = new Form(entity, index, copyElement);

            // Merge applies the inheritable rules, so a non-inheritable source gives a copy with
            // only the cloned attributes and a generated default tab.
            copy.Merge(this);

            return copy;
        }

        #endregion

        /// <summary>
        /// Gets the typed object corresponding to a referenced entry.
        /// </summary>
        /// <param name="name">The referenced name.</param>
        /// <returns>The corresponding typed object.</returns>
        public ITypedObject GetTypedObject(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            return Field.GetTypedObject(this, name);
        }

        /// <summary>
        /// Gets a collection of available raw or combined field names (like for navigation).
        /// </summary>
        /// <returns>The collection of available fields.</returns>
        public IEnumerable<string> GetAvailableFieldNames()
        {
            return Field.GetAllValueMembers(this);
        }
    }
}
