/*
 * Shows a dialog where the user picks a rule kind from a tree, sets it up in a property grid, and
 * adds it to one model node. The constructor adds the grid beside the tree and merges configured
 * custom rules into the tree. It then expands every branch whose name matches the node's type.
 * Selecting a leaf creates its RuleDescriptor on first use, caches it in the leaf's Tag and shows
 * it in the grid. OK is enabled only when that descriptor reports no error and sits under a branch
 * matching the node. Clicking OK calls AddToParent and stores the result in Rule, while Load
 * records the sizes that Resize scales from.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using GalreTo.Model;
using GalreTo.Model.Design;
using GalreTo.Model.Design.Rules;
using GalreTo.Modeler.Automation;
using GalreTo.Modeler.Configuration;
using GalreTo.Runtime.Utilities;
using System.Reflection;
using GalreTo.Model.Rules;
using GalreTo.Model.Common.Naming;
using System.ComponentModel;

namespace GalreTo.Modeler.Design
{
    public partial class NewRule : Form
    {
        /// <summary>
        /// The model node the new rule is attached to; many steps read its NodeType and Project.
        /// </summary>
        Node _node;
        AdvancedPropertyGrid _propertyGrid;
        /// <summary>
        /// Captured in NewRule_Load and used by NewRule_Resize to move and stretch controls by the
        /// change in form size.
        /// </summary>
        Size _initialSize;
        Size _propertyGridInitialSize;
        Point _buttonOkInitialPosition;
        Point _buttonCancelInitialPosition;

        public NewRule(Node node)
        {
            // A null node is rejected before any control is built, since the title, the custom
            // rules and the tree expansion all read it.
            if (node == null)
                throw new ArgumentNullException("node");

            this.InitializeComponent();
            this.Icon = ImageLibrary.CodeFluentIcon;

            this._propertyGrid = new AdvancedPropertyGridAutomation();
            this._propertyGrid.AccessibleName = "Properties";
            // Places the grid 5 pixels right of the tree and fills the remaining width, keeping
            // the tree's left margin on the right too: with a client width of 628, a tree 222 wide
            // and a left of 12, the width is 628 - 222 - 24 - 5 = 377.
            this._propertyGrid.Location = new Point(this.treeViewRules.Left + this.treeViewRules.Width + 5, this.treeViewRules.Location.Y);
            this._propertyGrid.Name = "propertyGridRule";
            this._propertyGrid.Size = new Size(ClientSize.Width - this.treeViewRules.Width - (2 * this.treeViewRules.Left) - 5, this.treeViewRules.Height);
            this._propertyGridInitialSize = this._propertyGrid.Size;
            this._propertyGrid.TabIndex = 8;
            this._propertyGrid.Visible = false;
            this._propertyGrid.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.OnPropertyGridPropertyValueChanged);
            this.Controls.Add(this._propertyGrid);

            // Must be set before LoadCustomRules, which reads _node.Project.
            this._node = node;

            this.LoadCustomRules();

            // The title uses the project's default namespace, a named object's Name, or otherwise
            // just the node type.
            string nodeName;
            if (node is Project)
            {
                nodeName = ((Project)node).DefaultNamespace;
            }
            else if (node is INamedObject)
            {
                nodeName = ((INamedObject)node).Name;
            }
            else
            {
                nodeName = node.NodeType.ToString();
            }
            this.Text = "Add new rule on " + _node.NodeType + " '" + nodeName + "' node";

            // The same group name such as "Entity" appears under several categories, so the whole
            // tree is walked and every matching group is expanded.
            foreach (TreeNode treeNode in this.treeViewRules.Nodes)
            {
                OpenNodes(treeNode);
            }

            // With nothing selected, GetDescriptor returns null and OK starts disabled; the &&
            // stops IsCompatible from being reached with a null node.
            this.UpdateControls();
        }

        private void OnPropertyGridPropertyValueChanged(object sender, EventArgs e)
        {
            this.UpdateControls();
        }

        /// <summary>
        /// A rule with several target flags gets one leaf under each matching group, e.g. Entity |
        /// Property yields leaves under both "Entity" and "Property".
        /// </summary>
        private void LoadCustomRules()
        {
            RuleDescriptorElement[] rules = ModelerSection.Current.GetRules(this._node.Project);
            foreach (RuleDescriptorElement rule in rules)
            {
                if ((rule.Targets & RuleTarget.Entity) == RuleTarget.Entity)
                {
                    LoadCustomRule("Entity", rule);
                }

                if ((rule.Targets & RuleTarget.Collection) == RuleTarget.Collection)
                {
                    LoadCustomRule("Collection", rule);
                }

                if ((rule.Targets & RuleTarget.Method) == RuleTarget.Method)
                {
                    LoadCustomRule("Method", rule);
                }

                if ((rule.Targets & RuleTarget.Project) == RuleTarget.Project)
                {
                    LoadCustomRule("Project", rule);
                }

                if ((rule.Targets & RuleTarget.Property) == RuleTarget.Property)
                {
                    LoadCustomRule("Property", rule);
                }
            }        
        }

        private void UpdateControls()
        {
            TreeNode treeNode = this.treeViewRules.SelectedNode;
            RuleDescriptor descriptor = this.GetDescriptor(treeNode);
            // IDataErrorInfo.Error being null is treated as the descriptor being valid, so the
            // button updates after every grid edit.
            bool enabled = descriptor != null && ((IDataErrorInfo)descriptor).Error == null;
            this.buttonOK.Enabled = enabled && this.IsCompatible(treeNode);
        }

        private bool IsCompatible(TreeNode node)
        {
            // The leaf's parent group must match the node type, e.g. a leaf under "Entity" for an
            // Entity node.
            if (node.Parent.Name == _node.NodeType.ToString())
                return true;

            // The "Collection" group is accepted for Property and PrimitiveProperty nodes rather
            // than for a node type named after it.
            if (string.Compare(node.Parent.Name, "collection", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return (_node.NodeType == NodeType.Property || _node.NodeType == NodeType.PrimitiveProperty);
            }
            return false;
        }

        private void LoadCustomRule(string targetName, RuleDescriptorElement rule)
        {
            // Category and target groups are looked up by key among direct children only, and
            // created when absent. The leaf itself is always added, even if one with the same name
            // exists.
            TreeNode topNode;
            TreeNode[] topNodes = this.treeViewRules.Nodes.Find(rule.Category, false);
            if (topNodes == null || topNodes.Length == 0)
            {
                topNode = this.treeViewRules.Nodes.Add(rule.Category, rule.Category);
            }
            else
            {
                topNode = topNodes[0];
            }

            TreeNode targetNode;
            TreeNode[] targetNodes = topNode.Nodes.Find(targetName, false);
            if (targetNodes == null || targetNodes.Length == 0)
            {
                targetNode = topNode.Nodes.Add(targetName, targetName);
            }
            else
            {
                targetNode = targetNodes[0];
            }

            TreeNode node = targetNode.Nodes.Add(rule.Name, rule.DisplayName);
            // Storing the instance in Tag makes GetDescriptor use it directly instead of resolving
            // a type from the leaf name.
            node.Tag = rule.Instance;
        }

        /// <summary>
        /// Expands the node and every ancestor up to the root so a nested group becomes visible.
        /// </summary>
        private static void ExpandHierarchy(TreeNode node)
        {
            node.Expand();
            if (node.Parent != null)
                ExpandHierarchy(node.Parent);
        }

        private void OpenNodes(TreeNode node)
        {
            if (node.Name == this._node.NodeType.ToString())
            {
                ExpandHierarchy(node);
            }

            foreach (TreeNode childNode in node.Nodes)
                OpenNodes(childNode);
        }

        public Node Node
        {
            get { return this._node; }
        }

        public RuleDescriptor RuleDescriptor { get; set; }

        /// <summary>
        /// Set only by buttonOK_Click, from AddToParent; it stays null if the dialog closes any
        /// other way.
        /// </summary>
        public Rule Rule { get; private set; }

        private RuleDescriptor GetDescriptor(TreeNode node)
        {
            if (node == null)
                return null;

            // A Tag already holding a descriptor is reused, so grid edits survive selecting
            // another leaf and coming back.
            RuleDescriptor descriptor = node.Tag as RuleDescriptor;
            if (descriptor == null)
            {
                string ruleName = node.Name;
                // The leaf Name is taken as a type name in RuleDescriptor's namespace and
                // assembly, e.g. "EmailValidateRuleDescriptor"; if no type resolves, null is
                // returned and nothing is cached.
                Type type = AssemblyUtilities.GetType(typeof(RuleDescriptor).Namespace + "." + ruleName + ", " + typeof(RuleDescriptor).Assembly.FullName, false);
                if (type != null)
                {
                    descriptor = Activator.CreateInstance(type) as RuleDescriptor;
                    node.Tag = descriptor;

                    EntityEventRuleDescriptor entityEventRuleDescriptor = descriptor as EntityEventRuleDescriptor;
                    if (entityEventRuleDescriptor != null)
                    {
                        // Event leaves share one descriptor type per kind, so the leaf Text such
                        // as "OnBeforeSave" is converted to the event enum value. The text must
                        // therefore match an enum member name.
                        entityEventRuleDescriptor.EventType = ConvertUtilities.ChangeType<EntityEventType>(node.Text);
                    }
                    else
                    {
                        PropertyEventRuleDescriptor propertyEventRuleDescriptor = descriptor as PropertyEventRuleDescriptor;
                        if (propertyEventRuleDescriptor != null)
                        {
                            propertyEventRuleDescriptor.EventType = ConvertUtilities.ChangeType<PropertyEventType>(node.Text);
                        }
                        else
                        {
                            MethodEventRuleDescriptor methodEventRuleDescriptor = descriptor as MethodEventRuleDescriptor;
                            if (methodEventRuleDescriptor != null)
                            {
                                methodEventRuleDescriptor.EventType = ConvertUtilities.ChangeType<MethodEventType>(node.Text);
                            }
                        }
                    }
                }

                // Runs only for descriptors found by type name; instances taken from Tag keep the
                // Project they already had.
                if (descriptor != null)
                {
                    descriptor.Project = this._node.Project;
                }
            }
            return descriptor;
        }

        void treeViewRules_AfterSelect(object sender, TreeViewEventArgs e)
        {
            RuleDescriptor descriptor = this.GetDescriptor(e.Node);
            this.labelDescription.Visible = false;
            if (descriptor != null)
            {
                this._propertyGrid.Visible = true;
                this._propertyGrid.SelectedObject = descriptor;
            }
            else
            {
                this._propertyGrid.Visible = false;
                this._propertyGrid.SelectedObject = null;
                // Group nodes have no descriptor, so their names choose an explanatory text; any
                // other name, such as a category node, leaves the label hidden.
                switch(e.Node.Name.ToUpperInvariant())
                {
                    case "ENTITY":
                        this.labelDescription.Text = "Rules in this section apply to CodeFluent entity nodes.";
                        this.labelDescription.Visible = true;
                        break;
                    case "PROJECT":
                        this.labelDescription.Text = "Rules in this section apply to the CodeFluent project node.";
                        this.labelDescription.Visible = true;
                        break;
                    case "PROPERTY":
                        this.labelDescription.Text = "Rules in this section apply to CodeFluent property nodes.";
                        this.labelDescription.Visible = true;
                        break;
                    case "COLLECTION":
                        this.labelDescription.Text = "Rules in this section apply to CodeFluent collections.";
                        this.labelDescription.Visible = true;
                        break;
                    case "METHOD":
                        this.labelDescription.Text = "Rules in this section apply to CodeFluent method nodes.";
                        this.labelDescription.Visible = true;
                        break;
                }
            }

            this.UpdateControls();
        }

        void buttonOK_Click(object sender, global::System.EventArgs e)
        {
            // Both checks show the same message and return without setting Rule.
            if (this.treeViewRules.SelectedNode == null)
            {
                MessageBox.Show(this, "No rule was selected", "CodeFluent Entities");
                return;
            }

            this.RuleDescriptor = this.GetDescriptor(this.treeViewRules.SelectedNode);
            if (this.RuleDescriptor == null)
            {
                MessageBox.Show(this, "No rule was selected", "CodeFluent Entities");
                return;
            }

            this.Rule = this.RuleDescriptor.AddToParent(this._node);
        }


        private void NewRule_Resize(object sender, EventArgs e)
        {
            // Point.IsEmpty stays true until NewRule_Load has run, so resizes during construction
            // are ignored.
            if (this._buttonOkInitialPosition.IsEmpty)
                return;

            // Every control shifts by the same size change: if the form grows by 100 x 50, the
            // grid grows by 100 x 50 and both buttons move right 100 and down 50. The tree height
            // follows the grid.
            Size diff = this.Size;
            diff = diff - this._initialSize;

            this._propertyGrid.Size = this._propertyGridInitialSize + diff;
            this.treeViewRules.Height = this._propertyGrid.Height;
            this.buttonOK.Location = this._buttonOkInitialPosition + diff;
            this.buttonCancel.Location = this._buttonCancelInitialPosition + diff;
        }

        private void NewRule_Load(object sender, EventArgs e)
        {
            // Sizes are captured before LayoutOptions is applied, so any size it restores is
            // measured against the designer layout. Setting MinimumSize keeps the resize
            // difference from going negative.
            this._initialSize = this.Size;
            this.MinimumSize = this._initialSize;
            this._buttonOkInitialPosition = this.buttonOK.Location;
            this._buttonCancelInitialPosition = this.buttonCancel.Location;

            LayoutOptions.Current.LoadForm(this, null);
        }

        private void NewRule_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Saves the form layout through LayoutOptions, the store that NewRule_Load reads it
            // back from.
            LayoutOptions.Current.SaveForm(this, null);
        }
    }
}
