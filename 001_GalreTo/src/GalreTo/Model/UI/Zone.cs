using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;
using System.Linq;

using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Resources;
using GalreTo.Model.UI;
using GalreTo.Runtime.Utilities;

using GalreTo.Model.Common.Naming;

namespace GalreTo.Model.UI
{
    [DebuggerDisplay("{Name}")]
    [Category("UI")]
    public class Zone : KeyNode<string>, IDisplayNamedObject, IEditableNamedObject, INamedObject, IComparable<Zone>, IComparable, ICommandCollectionNode, ITabCollectionNode
    {
        internal const string ZoneNodeName = "zone";

        private Tab _defaultTab;
        private int _zoneIndex;
        private int _commandIndex;
        private int _tabIndex;
        private string _name;
        private Zone _zone1;
        private Zone _zone2;
        private TabCollection _tabs;
        private CommandCollection _commands;

        internal Zone(Node parent, int index, XmlElement element)
            : base(parent, index, element)
        {
            this._zoneIndex = 0;
            CreateChildNodes();
        }

        /// <summary>
        /// Initializes a new instance of the <c>Zone</c> class.
        /// </summary>
        public Zone()
        {
            this._zoneIndex = 0;
            this._name = Node.UndefinedName;
            this.Tabs = new TabCollection(this);
            this.Commands = new CommandCollection(this);
            RecomputeUniqueIds();
        }

        /// <summary>
        /// Called when a new node will be added. Return true to add the node the the child list, false otherwise.
        /// </summary>
        /// <param name="child">Node that want to be added to the child list.</param>
        /// <returns>True to add the node the the child list, false otherwise.</returns>
        protected internal override bool AddingChildNode(Node child)
        {
            Tab tab = child as Tab;
            if (tab != null)
            {
                this.Tabs.Add(tab);
                return true;
            }
            Command command = child as Command;
            if (command != null)
            {
                this.Commands.Add(command);
                return true;
            }
            Zone zone = child as Zone;
            if (zone != null)
            {
                // Child zones are accepted without entering a collection; they are held only
                // through Zone1 and Zone2.
                return true;
            }
            return base.AddingChildNode(child);
        }

        /// <summary>
        /// Raises the GalreTo.Model.Node.RemovingChildNode event.
        /// </summary>
        /// <param name="child">GalreTo.Model.Node object that want to be removed to the child list.</param>
        /// <returns>True to remove the node from the child list, false otherwise.</returns>
        protected internal override bool RemovingChildNode(Node child)
        {
            Tab tab = child as Tab;
            if (tab != null)
            {
                this.Tabs.Remove(tab);
                return true;
            }
            Command command = child as Command;
            if (command != null)
            {
                this.Commands.Remove(command);
                return true;
            }
            Zone zone = child as Zone;
            if (zone != null)
            {
                return true;
            }
            return base.RemovingChildNode(child);
        }

        /// <summary>
        /// Gets the child node index.
        /// </summary>
        /// <param name="child">Node that want to be added to the child list.</param>
        /// <returns>The index of the child node.</returns>
        internal override int GetNextIndex(Node child)
        {
            if (child is Tab)
            {
                return this._tabIndex++;
            }
            if (child is Command)
            {
                return this._commandIndex++;
            }
            return this._zoneIndex++;
        }

        /// <summary>
        /// Called internally by GalreTo model library. GalreTo model library calls this method to check if child nodes are loaded. If child nodes are not loaded, GalreTo model calls 
        /// LoadChildNodes method to load child nodes.
        /// </summary>
        protected internal override void EnsureChildNodes()
        {
            // Tabs and commands are ensured before UpdateSplit so the split is resolved against
            // loaded children. The child zones are ensured last because they may have just been
            // created.
            base.EnsureChildNodes();

            ChildNodes.EnsureChildNodes(this.Tabs);
            ChildNodes.EnsureChildNodes(this.Commands);

            UpdateSplit(false);

            // Zone1 and Zone2 exist together after UpdateSplit, so checking Zone1 is enough.
            if (this.Zone1 != null)
            {
                ChildNodes.EnsureChildNodes(new Node[] { this.Zone1, this.Zone2 });
            }
        }

        private void CreateChildNodes()
        {
            this.Tabs = new TabCollection(this);
            this.Commands = new CommandCollection(this);

            foreach (XmlNode node in this.Element)
            {
                XmlElement el = node as XmlElement;
                if (el != null)
                {
                    // Elements disabled for design are ignored entirely, as if absent from the
                    // XML.
                    if (Project.IsDesignEnabled(Project, el) == false)
                        continue;

                    // An element whose type cannot be determined is treated as a tab, the default
                    // passed here.
                    NodeType nodeType = Node.GetNodeType(el, NodeType.Tab);
                    switch (nodeType)
                    {
                        case NodeType.Command:
                            AddCommand(el);
                            break;
                        case NodeType.Zone:
                            AddZone(el);
                            break;
                        case NodeType.Tab:
                            AddTab(el);
                            break;
                        // These node types may appear inside a zone but are handled elsewhere or
                        // ignored. Any other type is reported through Project.Throw.
                        case NodeType.None:
                        case NodeType.Message:
                        case NodeType.Attribute:
                            break;
                        default:
                            Project.Throw(Project, new CodeFluentException(Node.CreateNodeInfo(this, el as IXmlLineInfo), UIResources.ModelInvalidNodeInElement4Format(el.Name, el.CloneNode(false).OuterXml)));
                            break;
                    }
                }
            }

            // Reading DefaultTab creates it through Form.EnsureDefaultTab when a project is set,
            // so it exists before UpdateSplit may need it.
            Tab defaultTab = this.DefaultTab;

            UpdateSplit(false);

            // Tabs are sorted once after loading, so their order depends on the tab comparison,
            // not on the order of the XML.
            this.Tabs.Sort();
        }

        private void AddCommand(XmlElement el)
        {
            if (ValidateCommand() == false)
                return;

            Zone root = this;
            // The command index is consumed even if the command is rejected below, so indexes may
            // have gaps.
            Command command = new Command(root, this._commandIndex++, el);
            // A command without a name is dropped silently; the name getter has already reported
            // the missing attribute.
            if (command.Name == null)
                return;

            // Command names must be unique within the zone. The first one keeps its place and
            // later duplicates are reported and skipped.
            Command existing = this.Commands[command.Name];
            if (existing != null)
            {
                Project.Throw(Project, new CodeFluentException(Node.CreateNodeInfo(this, el as IXmlLineInfo), UIResources.ModelCodeAttributesDuplicateFormat(command.Name)));
                return;
            }
            this.Commands.Add(command);
        }

        /// <summary>
        /// A split zone holds only its two child zones, so commands and tabs are refused when Split
        /// is not None.
        /// </summary>
        private bool ValidateCommand()
        {
            if (this.Split != ZoneSplit.None)
            {
                Project.Throw(Project, new CodeFluentException(this, UIResources.ModelCommandWithSplitFormat(this.Name)));
                return false;
            }
            return true;
        }

        private void UpdateSplit(bool updateColumns)
        {
            if (this.Split != ZoneSplit.None)
            {
                if (this.Zone1 == null)
                {
                    this.Zone1 = new Zone();
                    this.Zone1.Name = this.Name + "_1";
                    this.Zone1.IsAutoGenerated = true;
                    this.Zone1.SetParent(this, this._zoneIndex++);

                    // On a user-driven split, the fields of the owning tab, or of the default tab
                    // if there is no owning tab, move into the first child zone so nothing is
                    // lost. Default-column fields go into Zone1's default column, other columns
                    // are copied as new columns, and the source is then emptied.
                    if (updateColumns)
                    {
                        Tab defaultTab = this.ParentTab;
                        if (defaultTab == null)
                            defaultTab = this.DefaultTab;

                        if (defaultTab != null)
                        {
                            this.Zone1.DefaultTab.Columns.ClearNonDefault();
                            foreach (Column column in defaultTab.Columns)
                            {
                                if (column.IsDefault)
                                {
                                    foreach (Field fld in column.Fields)
                                    {
                                        Field f = fld.CopyTo(this.Zone1.DefaultTab.DefaultColumn, this.Zone1.DefaultTab.DefaultColumn.Fields.Count);
                                        this.Zone1.DefaultTab.DefaultColumn.Fields.Add(f);
                                    }
                                    continue;
                                }
                                Column c = column.CopyTo(this.Zone1.DefaultTab, this.Zone1.DefaultTab.Columns.Count);
                                this.Zone1.DefaultTab.Columns.Add(c);
                            }
                            // The source is cleared only after every column and field has been
                            // copied, because the loop above is still enumerating
                            // defaultTab.Columns.
                            defaultTab.Columns.ClearNonDefault();
                            defaultTab.DefaultColumn.Fields.Clear();
                        }
                    }
                }
                if (this.Zone2 == null)
                {
                    this.Zone2 = new Zone();
                    this.Zone2.Name = this.Name + "_2";
                    this.Zone2.IsAutoGenerated = true;
                    this.Zone2.SetParent(this, this._zoneIndex++);
                }
                return;
            }

            // On unsplit, fields collected from the child zones are folded back into the owning
            // tab, or into the default tab when the zone has no owning tab, before the child zones
            // are detached. Detaching first would leave nothing to collect.
            Tab parentTab = this.ParentTab;
            if (parentTab == null)
                parentTab = this.DefaultTab;

            if (this.Zone1 != null)
            {
                if (updateColumns)
                    RefreshDefaultTab(this.Zone1, parentTab);

                this.Zone1.Detach();
                this.Zone1 = null;
            }

            if (this.Zone2 != null)
            {
                if (updateColumns)
                    RefreshDefaultTab(this.Zone2, parentTab);

                this.Zone2.Detach();
                this.Zone2 = null;
            }
        }

        /// <summary>
        /// Copies fields collected from a child zone tree into the matching column of the target
        /// tab, keyed by the source column index. Index 0 maps to the default column. An index past
        /// the end of the target's columns gets a new column appended, so for example a field from
        /// column 3 into a tab with two columns lands in a fresh third column, not at index 3.
        /// Fields whose name already exists in the target column are skipped, so repeated refreshes
        /// do not duplicate.
        /// </summary>
        private static void RefreshDefaultTab(Zone zone, Tab to)
        {
            ColumnIndexData data = new ColumnIndexData();
            CollectFieldData(zone, data);
            foreach (int column in data.Columns.Keys)
            {
                Column col = null;
                if (column == 0)
                {
                    col = to.DefaultColumn;
                }
                else if (to.Columns.Count > column)
                {
                    col = to.Columns[column];
                }
                if (col == null)
                {
                    col = new Column();
                    to.Columns.Add(col);
                }

                List<Field> fields = data.Columns[column];
                foreach (Field fld in fields)
                {
                    Field f = col.Fields[fld.Name];
                    if (f == null)
                    {
                        Field field = fld.CopyTo(col, col.Fields.Count);
                        col.Fields.Add(field);
                    }
                }
            }
        }

        /// <summary>
        /// Groups fields by the Index of the column they came from, keeping their encounter order
        /// within each index.
        /// </summary>
        private class ColumnIndexData
        {
            public readonly Dictionary<int, List<Field>> Columns = new Dictionary<int, List<Field>>();

            public void Add(Field field)
            {
                int i = field.Column.Index;
                List<Field> fields;
                if (this.Columns.TryGetValue(i, out fields) == false)
                {
                    fields = new List<Field>();
                    this.Columns.Add(i, fields);
                }
                fields.Add(field);

            }
        }

        /// <summary>
        /// Walks a zone tree depth-first and gathers the fields of every terminal zone. A zone
        /// using tabs contributes the zones of its tabs. A split zone contributes nothing itself;
        /// only its two children do. A null zone ends the recursion.
        /// </summary>
        private static void CollectFieldData(Zone zone, ColumnIndexData data)
        {
            if (zone == null)
                return;

            if (zone.UseTabs)
            {
                foreach (Tab tab in zone.Tabs)
                {
                    CollectFieldData(tab.Zone, data);
                }
            }
            else if (zone.Split == ZoneSplit.None)
            {
                foreach (Column column in zone.DefaultTab.Columns)
                {
                    foreach (Field fld in column.Fields)
                    {
                        data.Add(fld);
                    }
                }
            }
            CollectFieldData(zone.Zone1, data);
            CollectFieldData(zone.Zone2, data);
        }

        /// <summary>
        /// Child zone elements are allowed only on a split zone and fill Zone1 then Zone2 in
        /// document order. A third one is reported, and the element is ignored when Project.Throw
        /// returns.
        /// </summary>
        private void AddZone(XmlElement el)
        {
            if (this.Split == ZoneSplit.None)
            {
                Project.Throw(Project, new CodeFluentException(Node.CreateNodeInfo(this, el as IXmlLineInfo), UIResources.ModelZoneWithoutSplitFormat(this.Name)));
                return;
            }

            if (this.Zone1 == null)
            {
                this.Zone1 = new Zone(this, 0, el);
                return;
            }
            if (this.Zone2 == null)
            {
                this.Zone2 = new Zone(this, 1, el);
                return;
            }
            Project.Throw(Project, new CodeFluentException(Node.CreateNodeInfo(this, el as IXmlLineInfo), UIResources.ModelZoneWithNoMoreThanTwoFormat(this.Name)));
        }

        private void AddTab(XmlElement el)
        {
            if (ValidateCommand() == false)
                return;

            Zone root = this;
            Tab tab = new Tab(root, this._tabIndex++, el);
            if (tab.Name == null)
                return;

            // Tab names must be unique within the zone. The first one wins and duplicates are
            // reported and skipped.
            Tab existing = this.Tabs[tab.Name];
            if (existing != null)
            {
                Project.Throw(Project, new CodeFluentException(Node.CreateNodeInfo(this, el as IXmlLineInfo), UIResources.ModelTabDuplicateFormat(tab.Name)));
                return;
            }
            this.Tabs.Add(tab);
        }

        #region Properties

        /// <summary>
        /// Gets the form tab owner.
        /// </summary>
        [Browsable(false)]
        public Tab OwnerTab
        {
            // Climbs through parent zones until a tab is found. It returns null only when no
            // ancestor is a tab.
            get
            {
                Tab tab = ModelParent as Tab;
                if (tab != null)
                    return tab;
                if (this.ParentZone != null)
                    return this.ParentZone.OwnerTab;
                return null;
            }
        }

        /// <summary>
        /// Defines this zone's parent zone. May be null if the zone is a tab child.
        /// </summary>
        [Category("Model")]
        [Description("Defines this zone's parent zone. May be null if the zone is a tab child.")]
        [DisplayName("Parent Zone")]
        [ModelLevel(ModelLevel.Optional)]
        public Zone ParentZone
        {
            get { return ModelParent as Zone; }
        }

        /// <summary>
        /// Defines this zone's parent tab. May be null if the zone is another zone child.
        /// </summary>
        [Category("Model")]
        [Description("Defines this zone's parent tab. May be null if the zone is another zone child.")]
        [DisplayName("Parent Tab")]
        [ModelLevel(ModelLevel.Optional)]
        public Tab ParentTab
        {
            get { return ModelParent as Tab; }
        }

        /// <summary>
        /// Defines this zone's owning form.
        /// </summary>
        [Category("Model")]
        [Description("Defines this zone's owning form.")]
        [DisplayName("Form")]
        [ModelLevel(ModelLevel.Optional)]
        public Form Form
        {
            get
            {
                Tab tab = ModelParent as Tab;
                if (tab != null)
                {
                    return tab.Form;
                }
                Zone zone = ModelParent as Zone;
                if (zone != null)
                {
                    return zone.Form;
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the zone key.
        /// </summary>
        public override string Key
        {
            get { return this.Name; }
        }

        /// <summary>
        /// Gets the zone element name.
        /// </summary>
        public override string ElementName
        {
            get
            {
                return ZoneNodeName;
            }
        }

        /// <summary>
        /// Gets the node model identifier.
        /// </summary>
        public override string ModelId
        {
            get { return this.Name; }
        }

        /// <summary>
        /// Gets the node type.
        /// </summary>
        public override NodeType NodeType
        {
            get
            {
                return NodeType.Zone;
            }
        }

        /// <summary>
        /// Defines this zone name.
        /// </summary>
        [Category("Model")]
        [Description("Defines this zone name.")]
        [DisplayName("Name")]
        [ModelValue(AlwaysWrite = true)]
        [ModelLevel(ModelLevel.Optional)]
        public string Name
        {
            // Read lazily from the name attribute and cached. A missing attribute is reported
            // through Project.Throw and the value stays null, so the next read tries again.
            get
            {
                if (this._name == null)
                {
                    this._name = XmlUtilities.GetAttribute(this.Element, ModelConstants.AttributeName);
                    if (this._name == null)
                    {
                        Project.Throw(Project, new CodeFluentException(this, UIResources.ModelAttributeMissingFormat(ModelConstants.AttributeName, Node.GetElementTrace(Element))));
                    }
                }
                return this._name;
            }
            set
            {
                // Assigning the current name does nothing, so no key change is raised.
                if (Name == value)
                    return;

                if (string.IsNullOrEmpty(value) == true)
                {
                    throw new ArgumentNullException(ModelConstants.AttributeName, UIResources.EmptyNameNotAllowed);
                }

                // The old name is taken from the XML before it is overwritten so OnKeyChanged can
                // re-key this zone in its owner's lookups.
                string oldName = XmlUtilities.GetAttribute(this.Element, ModelConstants.AttributeName);
                XmlUtilities.SetAttribute(this.Element, ModelConstants.AttributeName, value);
                this._name = value;
                RecomputeUniqueIds();
                OnKeyChanged(oldName);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this zone is terminal or not. A terminal zone is a zone with no sub zone nor tabs. It is where the actual CRUD rendering is defined.
        /// </summary>
        [Browsable(false)]
        public bool IsTerminal
        {
            // A zone is terminal only when it is neither split nor tabbed. Only terminal zones
            // serialize their tabs and commands.
            get
            {
                return this.Split == ZoneSplit.None && this.UseTabs == false;
            }
        }

        #endregion

        #region IDisplayNamedObject Members

        string IDisplayNamedObject.DisplayName
        {
            get
            {
                return this.Name;
            }
        }

        #endregion

        #region Zone properties

        /// <summary>
        /// Defines this zone split orientation. Setting this to Horizontal or Vertical means the zone is split and can only contain two child zones.
        /// </summary>
        [Category("Model")]
        [Description("Defines this zone split orientation. Setting this to Horizontal or Vertical means the zone is split and can only contain two child zones.")]
        [DisplayName("Orientation")]
        [ModelValue(ZoneSplit.None)]
        [ModelLevel(ModelLevel.Optional)]
        public ZoneSplit Split
        {
            // A missing split attribute means None, which is an unsplit zone.
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "split", ZoneSplit.None);
            }
            set
            {
                if (value == this.Split)
                    return;

                // Changing the split by hand marks the zone as user-defined, so it is no longer
                // treated as generated.
                this.IsAutoGenerated = false;
                XmlUtilities.SetAttribute(this.Element, UIConstants.AttributeSplit, value.ToString());
                // Passes true so fields move into or out of the child zones along with the split.
                UpdateSplit(true);
            }
        }

        /// <summary>
        /// Defines this zone split ratio.
        /// </summary>
        [Category("Model")]
        [Description("Defines this zone split ratio.")]
        [DisplayName("Split Ratio")]
        [ModelValue(50.0d)]
        [ModelLevel(ModelLevel.Optional)]
        public double SplitRatio
        {
            get
            {
                // Stored as a percentage with 50 as the default. It is parsed with the invariant
                // culture, so a value reads back the same under any culture.
                return XmlUtilities.GetAttribute(this.Element, "splitRatio", 50.0d, CultureInfo.InvariantCulture);
            }
            set
            {
                // Values outside 0 to 100 inclusive are rejected before any comparison or write.
                if (value < 0d || value > 100d)
                    throw new ArgumentException(null, UIResources.ModelZoneSplitRationOutOfRange);

                if (value == this.SplitRatio)
                    return;

                XmlUtilities.SetAttribute(this.Element, UIConstants.AttributeSplitRatio, value.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Determines if this zone is automatically used by derived entities.
        /// </summary>
        [Category("Model")]
        [Description("Determines if this zone is automatically used by derived entities.")]
        [DisplayName("Inheritable")]
        [ModelValue(true)]
        [ModelLevel(ModelLevel.Optional)]
        public bool IsInheritable
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "inheritable", true);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "inheritable", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Determines if this zone inherits information from base entities zones.
        /// </summary>
        [Category("Model")]
        [Description("Determines if this zone inherits information from base entities zones.")]
        [DisplayName("Inherits")]
        [ModelValue(true)]
        [ModelLevel(ModelLevel.Optional)]
        public bool Inherits
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "inherits", true);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "inherits", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Determines if this zone uses child tab or is a terminal zone.
        /// </summary>
        [Category("Model")]
        [Description("Determines if this zone uses child tab or is a terminal zone.")]
        [DisplayName("Use Tabs")]
        [ModelValue(false)]
        [ModelLevel(ModelLevel.Optional)]
        public bool UseTabs
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "useTabs", false);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "useTabs", value.ToString().ToLowerInvariant());
            }
        }

        #endregion

        #region Zone child nodes

        /// <summary>
        /// Defines the default tab for this zone. The default tab is automatically generated and cannot be deleted.
        /// </summary>
        [Category("Model")]
        [Description("Defines the default tab for this zone. The default tab is automatically generated and cannot be deleted.")]
        [DisplayName("Default Tab")]
        [ModelLevel(ModelLevel.Optional)]
        public Tab DefaultTab
        {
            // Created on first read once the zone belongs to a project. Before that it returns
            // null.
            get
            {
                if (this._defaultTab == null)
                {
                    if ((base.Project != null))
                    {
                        _defaultTab = Form.GetDefaultTab(Project, this);
                    }
                }
                return this._defaultTab;
            }
        }

        /// <summary>
        /// Defines the first child zone for this zone. It is null if this zone is not split.
        /// </summary>
        [Category("Model")]
        [Description("Defines the first child zone for this zone. It is null if this zone is not split.")]
        [DisplayName("Zone 1")]
        [ModelLevel(ModelLevel.Optional)]
        public Zone Zone1
        {
            get
            {
                return this._zone1;
            }
            private set
            {
                this._zone1 = value;
            }
        }

        /// <summary>
        /// Defines the second child zone for this zone. It is null if this zone is not split.
        /// </summary>
        [Category("Model")]
        [Description("Defines the second child zone for this zone. It is null if this zone is not split.")]
        [DisplayName("Zone 2")]
        [ModelLevel(ModelLevel.Optional)]
        public Zone Zone2
        {
            get
            {
                return this._zone2;
            }
            private set
            {
                this._zone2 = value;
            }
        }

        /// <summary>
        /// Defines the collection of tabs for this zone. Only used if UseTabs is set to true.
        /// </summary>
        [Category("Model")]
        [Description("Defines the collection of tabs for this zone. Only used if UseTabs is set to true.")]
        [ModelLevel(ModelLevel.Optional)]
        public TabCollection Tabs
        {
            get
            {
                return this._tabs;
            }
            private set
            {
                this._tabs = value;
            }
        }

        /// <summary>
        /// Defines a list of child commands for this zone.
        /// </summary>
        [Category("Model")]
        [Description("Defines a list of child commands for this zone.")]
        [ModelLevel(ModelLevel.Optional)]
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

        /// <summary>
        /// Gets the columns collection for this zone.
        /// </summary>
        [Browsable(false)]
        public ColumnCollection Columns
        {
            get
            {
                Tab tab;
                if (this.ParentTab != null)
                {
                    tab = this.ParentTab;
                }
                else
                {
                    tab = this.DefaultTab;
                }
                if (tab.DefaultColumn == null)
                {
                }
                return tab.Columns;
            }
        }

        #endregion

        /// <summary>
        /// Writes a child node. Tabs and commands are not written when this zone is not terminal.
        /// </summary>
        /// <param name="writer">The XmlWriter used as the target for the serialization operation.</param>
        /// <param name="node">The node about to be written.</param>
        /// <param name="options">The save options.</param>
        protected override void WriteChildNode(XmlWriter writer, Node node, ProjectSaveOptions options)
        {
            // A non-terminal zone keeps tabs and commands in memory but leaves them out of the
            // saved XML, so switching to split or tabs drops them on save.
            if (IsTerminal)
            {
            }
            else
            {
                if (node is Tab)
                {
                    return;
                }
                if (node is Command)
                {
                    return;
                }
            }
            base.WriteChildNode(writer, node, options);
        }

        /// <summary>
        /// Merges the content of the specified zone into this zone.
        /// </summary>
        /// <param name="zone">The zone to merge from.</param>
        public void Merge(Zone zone)
        {
            if (zone == null)
            {
                throw new ArgumentNullException("zone");
            }
            if (zone == this)
            {
                return;
            }
            if (zone.IsInheritable == false)
                return;

            // tabs
            foreach(Tab original in zone.Tabs)
            {
                if (original.IsInheritable == false)
                    continue;

                Tab tab = this.Tabs[original.Name];
                if (tab == null)
                {
                    tab = original.CopyTo(this, this.Tabs.Count);
                    this.Tabs.Add(tab);
                }
                else if (tab.Inherits)
                {
                    tab.Merge(original);
                }
            }

            // commands
            foreach (Command original in zone.Commands)
            {
                if (original.IsInheritable == false)
                    continue;

                Command command = this.Commands[original.Name];
                if (command == null)
                {
                    command = original.CopyTo(this, this.Commands.Count);
                    this.Commands.Add(command);
                }
                else if (command.Inherits)
                {
                    command.Merge(original);
                }
            }

            // Attributes and messages come across only when this zone inherits. Tabs and commands
            // above are merged regardless of this zone's Inherits.
            if (this.Inherits)
            {
                XmlUtilities.MergeAttributes(zone.Element, this.Element);

                // messages
                zone.Messages.Copy(this, this.Messages, true);
            }
        }

        /// <summary>
        /// Creates a new zone from this one.
        /// </summary>
        /// <param name="tab">The new zone parent tab.</param>
        /// <param name="index">The index of the new zone node.</param>
        public Zone CopyTo(Tab tab, int index)
        {
            if (tab == null)
                throw new ArgumentNullException("tab");
            // A shallow clone copies the attributes without the children. The children arrive
            // through Merge, so a non-inheritable source yields a zone with attributes only.
            XmlElement element = (XmlElement)this.Element.CloneNode(false);
            // The element is appended to the tab's XML before the node is built, because the
            // constructor reads its children from it.
            tab.Element.AppendChild(element);
            Zone zone = new Zone(tab, index, element);
            zone.Merge(this);
            return zone;
        }

        #region IComparable<Zone> Members

        int IComparable.CompareTo(object obj)
        {
            if (object.ReferenceEquals(obj, null))
            {
                throw new ArgumentNullException("obj");
            }
            Zone zone = obj as Zone;
            if (object.ReferenceEquals(zone, null))
            {
                throw new ArgumentException(null, "obj");
            }
            return this.CompareTo(zone);
        }

        /// <summary>
        /// Compare this object to another zone object with respect to the sorting order.
        /// </summary>
        /// <param name="zone">The <c>Zone</c> object to compare with the current object.</param>
        /// <returns>Less than zero if this object preceeds <i>zone</i> in the sort order, zero if this object occurs in the same position in the sort order as <i>zone</i>, and greater than zero if this object follows zone in the sort order.</returns>

        public int CompareTo(Zone zone)
        {
            if (zone == null)
            {
                throw new ArgumentNullException(ZoneNodeName);
            }
            // Ordering is by name using the current culture's string comparison. A zone whose name
            // is null throws here.
            return this.Name.CompareTo(zone.Name);
        }

        #endregion
    }
}
