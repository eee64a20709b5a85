using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml;
using GalreTo.Model.Common;
using GalreTo.Runtime;
using GalreTo.Runtime.Design;
using GalreTo.Model.Common.Design;
using GalreTo.Runtime.Utilities;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Globalization;
using System.Xml.XPath;
using GalreTo.Model.Common.Naming;

namespace GalreTo.Model.UI
{
    /// <summary>
    /// Defines a model tab.
    /// </summary>
    [DebuggerDisplay("{DisplayName}")]
    [Category("UI")]
    public sealed class Tab : KeyNode<string>, IDisplayNamedObject, IEditableNamedObject, IComparable<Tab>, IComparable
    {
        #region Fields

        /// <summary>
        /// Uses the new modifier to hide the base member, so code typed as Tab sees "tab" as the
        /// element name.
        /// </summary>
        internal new const string ElementNameField = "tab";
        private const string NameField = "name";
        public const string DefaultTabName = "default";

        private string _name;

        private int _fieldIndex;
        private int _columnIndex;

        private Zone _zone;
        private ColumnCollection _columns;

        #endregion

        /// <summary>
        /// Creates a tab.
        /// </summary>
        internal Tab(ITabCollectionNode collection, int index, XmlElement element)
            : base((Node)collection, index, element)
        {
            // Reads the child elements, then guarantees at least one column and a zone, so a
            // loaded tab always has both.
            InitializeTab();
        }

        /// <summary>
        /// Creates a tab.
        /// </summary>
        public Tab()
        {
            // This tab is not attached to any XML, so InitializeZone below does not parent the
            // zone; AttachedToDom does that later. _name is assigned directly because the Name
            // setter rejects UndefinedName.
            _name = UndefinedName;
            Columns = new ColumnCollection(this);
            InitializeZone();
            // Runs after the name is set, because unique ids are recomputed whenever the name
            // changes.
            RecomputeUniqueIds();
        }

        #region Properties

        /// <summary>
        /// Gets the key used as an index in a collection.
        /// </summary>
        /// <value>The key used as an index in a collection.</value>
        public override string Key
        {
            get { return Name; }
        }

        /// <summary>
        /// Adds a specified child node.
        /// </summary>
        /// <param name="child">The model child node to append.</param>
        protected internal override bool AddingChildNode(Node child)
        {
            Column c = child as Column;
            if (c != null)
            {
                // Returning true tells the caller that this tab has stored the column itself.
                Columns.Add(c);
                return true;
            }
            return base.AddingChildNode(child);
        }

        /// <summary>
        /// Removes a child.
        /// </summary>
        /// <param name="child">The child to remove.</param>
        protected internal override bool RemovingChildNode(Node child)
        {
            Column c = child as Column;
            if (c != null)
                return Columns.Remove(c);
            return base.RemovingChildNode(child);
        }

        /// <summary>
        /// Gets the next index of a specified child within this node.
        /// </summary>
        /// <param name="child">The child node.</param>
        /// <returns>The next index of a specified child within this node.</returns>
        internal override int GetNextIndex(Node child)
        {
            // Columns and all other children are numbered by separate counters. For example, the
            // first column and the first zone can both get index 0.
            if (child is Column)
                return _columnIndex++;
            return _fieldIndex++;
        }

        /// <summary>
        /// Ensures the child nodes.
        /// </summary>
        protected internal override void EnsureChildNodes()
        {
            base.EnsureChildNodes();
            ChildNodes.EnsureChildNodes(Columns);
            // Creates the zone first if it does not exist, because the array below must not
            // contain a null zone.
            InitializeZone();
            ChildNodes.EnsureChildNodes(new Zone[] { Zone });
        }

        /// <summary>
        /// Gets the zone containing this tab.
        /// </summary>
        /// <value>The zone containing this tab.</value>
        public Zone ParentZone
        {
            get { return ModelParent as Zone; }
        }

        /// <summary>
        /// Gets the form containing this tab.
        /// </summary>
        /// <value>The form containing this tab.</value>
        public Form Form
        {
            get
            {
                // A tab's parent is either a form or a zone. A tab inside a zone reaches its form
                // through that zone. Any other parent gives null.
                Form form = ModelParent as Form;
                if (form != null)
                    return form;
                Zone z = ModelParent as Zone;
                if (z != null)
                    return z.Form;
                return null;
            }
        }

        /// <summary>
        /// Gets this element name.
        /// </summary>
        /// <value>This element name.</value>
        public override string ElementName
        {
            get { return ElementNameField; }
        }

        private void InitializeTab()
        {
            Columns = new ColumnCollection(this);

            // Text, whitespace and other non-element nodes are skipped, as are elements that are
            // not design-enabled for the project.
            foreach (XmlNode child in Element)
            {
                XmlElement c = child as XmlElement;
                if (c == null || !Project.IsDesignEnabled(base.Project, c))
                    continue;
                NodeType nodeType = GetNodeType(c, NodeType.Column);
                switch (nodeType)
                {
                    // These kinds are accepted and ignored, so they never reach the error branch.
                    case NodeType.Comment:
                    case NodeType.Text:
                    case NodeType.Tag:
                        break;
                    case NodeType.Column:
                        ReadColumn(c);
                        break;
                    case NodeType.Zone:
                        ReadZone(c);
                        break;
                    default:
                        // Unknown elements are reported. The break keeps the loop reading the next
                        // child if Project.Throw returns.
                        Project.Throw(
                            Project,
                            new CodeFluentException(
                                Node.CreateNodeInfo(this, c as IXmlLineInfo),
                                string.Format(CultureInfo.CurrentCulture, UIResources.T_xComputedExpectedButFoundy0, c.Name, c.CloneNode(false).OuterXml)));
                        break;
                }
            }

            InitializeZone();
            // A tab with no column elements gets a generated default column. Advancing
            // _columnIndex keeps the next column from reusing its index.
            if (Columns.Count == 0)
            {
                Columns.Add(Column.CreateDefaultColumn(this, AutoGenerateFields, AutoGenerateInheritedFields));
                _columnIndex++;
            }

            // Sorted after all columns are added, so Columns[0] below is the first column in sort
            // order.
            Columns.Sort();
        }

        /// <summary>
        /// Gets the default column for the tab.
        /// </summary>
        /// <value>The default column for the tab.</value>
        [Category("Model"), DisplayName("Default Column"), Description("Defines this tab default column. The default column is automatically generated and cannot be deleted."), ModelLevel(ModelLevel.Serialization)]
        public Column DefaultColumn
        {
            // This getter changes state: it creates and adds a default column when the tab has
            // none.
            get
            {
                if (Columns.Count == 0)
                {
                    Column output = Column.CreateDefaultColumn(this, AutoGenerateFields, AutoGenerateInheritedFields);
                    Columns.Add(output);
                    _columnIndex++;
                    return output;
                }
                return Columns[0];
            }
        }

        protected override void AttachedToDom()
        {
            base.AttachedToDom();
            if (Zone != null)
            {
                // The zone takes its index from the field counter and not the column counter.
                Zone.SetParent(this, _fieldIndex++);
            }
        }

        /// <summary>
        /// Creates a zone only when none exists. The name is built from the parent zone's name and
        /// this tab's name. For example, parent zone "main" and tab "default" give
        /// "main_default_zone"; with no parent zone, "default_zone".
        /// </summary>
        private void InitializeZone()
        {
            if (this.Zone != null)
                return;

            this.Zone = new Zone();
			if (ParentZone != null)
			    this.Zone.Name = ParentZone.Name + "_" + Name + "_zone";
			else
                this.Zone.Name = Name + "_zone";
            this.Zone.IsAutoGenerated = true;

            // A detached tab does not parent its zone here; AttachedToDom does it.
            if (!IsDetached)
                this.Zone.SetParent(this, 0);
        }

        private void ReadColumn(XmlElement child)
        {
            Column newColumn = new Column(this, _columnIndex++, child);
            Columns.Add(newColumn);
        }

        private void ReadZone(XmlElement child)
        {
            // A tab holds at most one zone. A second zone element is reported and not read.
            if (this.Zone == null)
            {
                this.Zone = new Zone(this, 0, child);
                return;
            }
            Project.Throw(
                Project,
                new CodeFluentException(
                    Node.CreateNodeInfo(this, child as IXmlLineInfo)
                    , string.Format(CultureInfo.CurrentCulture, UIResources.T_TabAlreadyContainsAnotherZone, Name)));
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the display name for this tab.
        /// </summary>
        /// <value>The display name for this tab.</value>
        [Category("Document Object Model")]
        public string DisplayName
        {
            get { return Name; }
        }

        /// <summary>
        /// Gets the model identifier.
        /// </summary>
        /// <value>The model identifier.</value>
        public override string ModelId
        {
            get { return Name; }
        }

        /// <summary>
        /// Gets this node type.
        /// </summary>
        /// <value>This node type.</value>
        public override NodeType NodeType
        {
            get { return NodeType.Tab; }
        }

        /// <summary>
        /// Gets or sets this tab name.
        /// </summary>
        /// <value>This tab name.</value>
        [ModelLevel(ModelLevel.Serialization)]
        [ModelValue(AlwaysWrite = true)]
        [Description("Defines this tab name."), Category("Model")]
        public string Name
        {
            get
            {
                if (_name == null)
                {
                    // The name is read lazily from the name attribute. A missing attribute is
                    // reported. The unique ids are recomputed once the name is first known.
                    _name = XmlUtilities.GetAttribute<string>(Element, NameField, null);
                    if (_name == null)
                        Project.Throw(
                            Project,
                            new CodeFluentException(
                                this, string.Format(CultureInfo.CurrentCulture, UIResources.KeyNameCannotBeNull, Node.GetElementTrace(Element))));

                    RecomputeUniqueIds();
                }
                return _name;
            }
            set
            {
				// Comparing against the getter may load the name from XML first. Assigning the
				// current name raises no events.
				if (Name == value)
					return;

				// UndefinedName is reserved. It is rejected in any letter case.
				if (String.Compare(UndefinedName, value, StringComparison.OrdinalIgnoreCase) == 0)
				{
					throw new CodeFluentException(string.Format(CultureInfo.CurrentCulture,
						UIResources.InvalidKeyName,
						UndefinedName));
				}

                // Empty names are rejected here as well as null, both with ArgumentNullException.
                if (string.IsNullOrEmpty(value))
                    throw new ArgumentNullException(NameField);

                string oldName = _name;
                _name = ConvertUtilities.Nullify(value, true);
                RecomputeUniqueIds();
                XmlUtilities.SetAttribute(Element, NameField, _name);
                if (oldName != value)
                {
                    // Key returns Name, so the old name is passed on as the old key.
                    OnKeyChanged(oldName);
                    OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Determines if fields are automatically inherited.
        /// </summary>
        [ModelValue(false)]
		[ModelLevel(ModelLevel.Serialization)]
        [Category("Model")]
		[DisplayName("Automatically Generate Fields")]
        [Description("Determines if this tab will contain automatically generated fields.")]
        public bool AutoGenerateFields
        {
            get
            {
                // When the attribute is absent, this is false.
                return XmlUtilities.GetAttribute(Element, "autoGenerateFields", false);
            }
            set { XmlUtilities.SetAttribute(Element, "autoGenerateFields", value.ToString().ToLowerInvariant()); }
        }

        /// <summary>
        /// Determines if inherited fields are automatically inherited.
        /// </summary>
        [ModelValue(false)]
        [ModelLevel(ModelLevel.Serialization)]
        [Category("Model")]
        [DisplayName("Automatically Generate Inherited Fields")]
        [Description("Determines if this tab will contain automatically generated fields for inherited properties.")]
        public bool AutoGenerateInheritedFields
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "autoGenerateInheritedFields", false);
            }
            set { XmlUtilities.SetAttribute(Element, "autoGenerateInheritedFields", value.ToString().ToLower(CultureInfo.InvariantCulture)); }
        }

        /// <summary>
        /// Gets the collection of fields contained in all columns.
        /// </summary>
        /// <value>The collection of fields contained in all columns.</value>
        [Editor(typeof(ReadOnlyCollectionEditor), typeof(UITypeEditor))]
        [Description("Defines the collection of fields contained in all columns. This collection is read-only."), Category("Model"), ModelLevel(ModelLevel.Serialization)]
        public FieldCollection Fields
        {
            get
            {
                // With exactly one column, this returns that column's own collection. With several
                // columns, it returns a new collection with no parent, so adding to it does not
                // change any column.
                if (Columns.Count == 1)
                    return Columns[0].Fields;
                FieldCollection output = new FieldCollection(null);
                foreach (Column column in Columns)
                {
                    foreach (Field item in column.Fields)
                        output.Add(item);
                }
                return output;
            }
        }

        /// <summary>
        /// Determines if this tab is the default tab.
        /// A tab is the default tab if its name is "default".
        /// The default tab is automatically generated and cannot be deleted.
        /// </summary>
        [ModelLevel(ModelLevel.Serialization)]
		[Description("Determines if this tab is the default tab. The default tab is automatically generated and cannot be deleted.")]
		[Category("Model")]
        public bool IsDefault
        {
            get
            {
                if (this.Name == null)
                    return false; // should never occur
                // The match is case-insensitive, so "Default" also marks the default tab.
                return String.Compare(Name, DefaultTabName, true, CultureInfo.CurrentCulture) == 0;
            }
        }

        /// <summary>
        /// Determines if this tab can be inherited by child entities automatically.
        /// </summary>
		/// <value>true if this tab can be inherited; otherwise, false.</value>
        [ModelValue(true)]
        [ModelLevel(ModelLevel.Serialization)]
        [Description("Determines if this tab is automatically used by derived entities.")]
        [DisplayName("Inheritable"), Category("Model")]
        public bool IsInheritable
        {
            // When the attribute is absent, the tab counts as inheritable.
            get { return XmlUtilities.GetAttribute(Element, "inheritable", true); }
            set { XmlUtilities.SetAttribute(Element, "inheritable", value.ToString().ToLowerInvariant()); }
        }

        /// <summary>
        /// Determines if this tab inherits base tabs.
        /// </summary>
        [ModelValue(true)]
		[ModelLevel(ModelLevel.Serialization)]
        [Description("Determines if this tab inherits information from base entities tabs.")]
        [DisplayName("Inherits"), Category("Model")]
        public bool Inherits
        {
            get { return XmlUtilities.GetAttribute(Element, "inherits", true); }
            set { XmlUtilities.SetAttribute(Element, "inherits", value.ToString().ToLowerInvariant()); }
        }

        internal static Tab Create(Project project, ITabCollectionNode parent, int index, string tabName)
        {
            if (project == null)
                throw new ArgumentNullException("project");
            if (parent == null)
                throw new ArgumentNullException("parent");
            if (tabName == null)
                throw new ArgumentNullException("Name");
            // The element is created in the project's document but is not appended to it.
            XmlElement element = project.Element.OwnerDocument.CreateElement("tab");
            XmlUtilities.SetAttribute(element, NameField, tabName);
            return new Tab(parent, index, element);
        }

        internal static Tab Create(Form parentForm, bool autoGenerateFields, bool autoGenerateInheritedFields)
        {
            if (parentForm == null)
                throw new ArgumentNullException("parentForm");
            XmlElement element = parentForm.Element.OwnerDocument.CreateElement("tab");
            // A tab created for a form is always named DefaultTabName and placed at index 0.
            XmlUtilities.SetAttribute(element, NameField, DefaultTabName);
            XmlUtilities.SetAttribute(element, "autoGenerateFields", autoGenerateFields.ToString());
            XmlUtilities.SetAttribute(element, "autoGenerateInheritedFields", autoGenerateInheritedFields.ToString());

            Tab output = new Tab(parentForm, 0, element);
            return output;
        }

        /// <summary>
        /// Gets a child zone for this tab.
        /// </summary>
        /// <value>The child zones for this tab.</value>
        [Description("Defines the child zone for this tab."), Category("Model"), ModelLevel(ModelLevel.Serialization)]
        public Zone Zone
        {
            get { return _zone; }
            private set { _zone = value; }
        }

        /// <summary>
        /// Gets the child columns for this tab.
        /// </summary>
        /// <value>The child columns for this tab.</value>
        [Description("Defines a list of child columns for this tab."), Category("Model"), ModelLevel(ModelLevel.Serialization)]
        public ColumnCollection Columns
        {
            get { return _columns; }
            private set { _columns = value; }
        }

        /// <summary>
        /// Gets or sets this tab sort order in the declaring collection.
        /// </summary>
        /// <value>This tab sort order in the declaring collection.</value>
        [ModelValue(DefaultValuePath = "ModelIndex")]
        [Description("Defines this tab sort order in the declaring collection."), Category("Model"), DisplayName("Sort Order"), ModelLevel(ModelLevel.Serialization)]
        public int SortOrder
        {
            // Falls back to ModelIndex when no sortOrder attribute exists. It is read and written
            // using the current culture.
            get { return XmlUtilities.GetAttribute(Element, "sortOrder", this.ModelIndex, CultureInfo.CurrentCulture); }
            set { XmlUtilities.SetAttribute(Element, "sortOrder", value.ToString(CultureInfo.CurrentCulture)); }
        }

        /// <summary>
        /// Merges a specified tab with this tab.
        /// </summary>
        /// <param name="tab">The tab to merge.</param>
        public void Merge(Tab tab)
        {
            if (tab == null)
                throw new ArgumentNullException("tab");
            // Merging a tab into itself, or from a tab that is not inheritable, changes nothing.
            if (tab == this)
                return;
            if (!tab.IsInheritable)
                return;

            int minColumnCount;
            ColumnCollection remainingColumns = null;
            ColumnCollection columnToMerge = null;
            Tab parentTabForColumnToMerge = null;

            // Columns are paired by position up to the smaller count. Extra columns are copied
            // only when the source has more. For example, if this tab has 2 columns and the source
            // has 4, columns 0–1 are merged and source columns 2–3 are copied here if they are
            // inheritable. If this tab has more columns, its extra columns are left as they are.
            if (Columns.Count > tab.Columns.Count)
            {
                // Columns in this tab are not in the tab

                minColumnCount = tab.Columns.Count;
            }
            else if (Columns.Count < tab.Columns.Count)
            {
                // Columns in tab are not in this tab

                minColumnCount = Columns.Count;
                remainingColumns = tab.Columns;
                columnToMerge = Columns;
                parentTabForColumnToMerge = this;
            }
            else
            {
                // No special handling

                minColumnCount = Columns.Count;
            }

            for (int i = 0; i < minColumnCount; i++)
            {
                // A pair merges only if the source column is inheritable and this column accepts
                // inheritance.
                if (tab.Columns[i].IsInheritable && Columns[i].Inherits)
                    Columns[i].Merge(tab.Columns[i]);
            }

            if (remainingColumns != null)
            {
                for (int i = 0; i < (remainingColumns.Count - minColumnCount); i++)
                {
                    if (remainingColumns[i + minColumnCount].IsInheritable)
                    {
                        // Each copy takes the current column count as its index, so copies follow
                        // the existing columns in order.
                        Column copy = remainingColumns[i + minColumnCount].CopyTo(parentTabForColumnToMerge, columnToMerge.Count);
                        columnToMerge.Add(copy);
                    }
                }
            }

            // Merge zone if any.
            if (tab.Zone != null)
            {
                // Any existing zone is replaced. Its element is removed from the XML and the node
                // is detached before a deep clone of the source zone is appended. This happens
                // even when Inherits is false.
                if (Zone != null)
                {
                    if (Zone.Element.ParentNode != null)
                        Zone.Element.ParentNode.RemoveChild(Zone.Element);
                    Zone.Detach();
                }
                XmlElement ele = (XmlElement)tab.Zone.Element.CloneNode(true);
                Element.AppendChild(ele);
                this.Zone = new Zone(this, 0, ele);
            }

            // Merge attributes.
            if (this.Inherits)
            {
                XmlUtilities.MergeAttributes(tab.Element, Element);
                tab.Messages.Copy(this, this.Messages, true);
            }
        }

        public Tab CopyTo(Form form, int index)
        {
            if (form == null)
                throw new ArgumentNullException("formParent");
            // The clone is shallow: attributes only. The new tab therefore starts with a generated
            // default column and zone, and its content comes from Merge. If this tab is not
            // inheritable, Merge adds nothing.
            XmlElement element = (XmlElement)Element.CloneNode(false);
            form.Element.AppendChild(element);
            Tab tab = new Tab(form, index, element);
            tab.Merge(this);
            return tab;
        }

        public Tab CopyTo(Zone zone, int index)
        {
            if (zone == null)
                throw new ArgumentNullException("zoneParent");
            XmlElement element = (XmlElement)Element.CloneNode(false);
            zone.Element.AppendChild(element);
            Tab tab = new Tab(zone, index, element);
            tab.Merge(this);
            return tab;
        }

        #endregion

        #region Ordonable Members

        int IComparable.CompareTo(object obj)
        {
            // Null and non-Tab arguments are rejected and not ordered.
            if (object.ReferenceEquals(obj, null))
                throw new ArgumentNullException("obj");
            Tab tab = obj as Tab;
            if (object.ReferenceEquals(tab, null))
                throw new ArgumentException(null, "obj");
            return this.CompareTo(tab);
        }

        /// <summary>
		/// Compares this instance to an other instance for ordering control within a collection.
		/// </summary>
		/// <param name="tab">The instance to compare. </param>
		/// <returns>A 32-bit signed integer that indicates the result of the comparison.</returns>
		public int CompareTo(Tab tab)
        {
            if (tab == null)
                throw new ArgumentNullException("tab");
            // Tabs from different forms compare as equal, so only tabs on the same form are
            // ordered by SortOrder.
            if (Form != tab.Form)
                return 0;
            else
                return SortOrder.CompareTo(tab.SortOrder);
        }
        #endregion
    }
}
