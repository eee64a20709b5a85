/*
 * Searches a project and shows the matching concepts, each placed under its model ancestors, in a
 * tree list; the selected concept's properties appear in a property grid below it. In
 * search-as-you-type mode each valid edit of the query reruns the search and the Find button is
 * hidden. Otherwise searches run from Find or Return, and queries are kept in an autocomplete
 * history stored in the project's Data, so the history outlives this window. Double-clicking a
 * result or choosing the context menu item sets Node and closes the form, so the caller reads Node
 * after the window closes. Window size and layout are saved on resize and on close.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GalreTo.Modeler.Design
{
    using GalreTo.Model;
    using GalreTo.Model.Design;

    public partial class ModelSearch : Form
    {
        Project _project;

        TreeViewList _list;
        AdvancedPropertyGrid _grid;

        Options _options;

        ContextMenu _menu;

        MenuItem _gotoShape;

        /// <summary>
        /// Maps each concept to its list row so GetOrAddNode reuses rows for shared ancestors;
        /// Search clears it together with the list.
        /// </summary>
        Dictionary<Node, TreeViewListNode> _nodes = new Dictionary<Node, TreeViewListNode>();

        public ModelSearch(Project project)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }

            this._options = Options.Current;
            this._project = project;

            this.InitializeComponent();

            this.Icon = ImageLibrary.GalreToIcon;

            this.buttonFind.Enabled = false;
            // The label shows the configured bounds that IsFindPossible enforces.
            this.labelFind.Text = "&Find what (minimum " + this._options.SearchEngineMinTokenSize + " chars, maximum " + this._options.SearchEngineMaxTokenSize + " chars):";

            // Size.Empty is passed as the fallback when no size has been saved.
            this._options.LoadControlSize(this, this.GetType().FullName, System.Drawing.Size.Empty);

            if ((this._options.ProjectSearchOptions & ProjectSearchOptions.SearchAsYouType) == ProjectSearchOptions.SearchAsYouType)
            {
                this.buttonFind.Visible = false;
            }
            else
            {
                // Keyed by the form's type name, so every ModelSearch opened on the same project
                // shares one history.
                string key = "_" + this.GetType().FullName;

                System.Windows.Forms.AutoCompleteStringCollection collection;
                object value;
                if (!project.Data.TryGetValue(key, out value))
                {
                    collection = new System.Windows.Forms.AutoCompleteStringCollection();
                    project.Data[key] = collection;
                }
                else
                {
                    collection = value as System.Windows.Forms.AutoCompleteStringCollection;
                }

                this.textBoxQuery.AutoCompleteCustomSource = collection;

                this.textBoxQuery.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
                this.textBoxQuery.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
            }

            this._list = new TreeViewList();
            this._list.AfterSelect += OnListAfterSelect;
            this._list.Dock = System.Windows.Forms.DockStyle.Fill;
            this._list.ImageList = ImageLibrary.Images;
            this._list.KeyDown += OnListKeyDownHandler;
            this._list.DoubleClick += OnListDoubleClick;
            this._list.Margin = new Padding(9, 3, 6, 0);

            this._list.Columns.Add("Concept Type").Width = 80;
            this._list.Columns.Add("Description").Width = 200;

            this.tableLayoutPanel1.SetColumnSpan(this._list, 2);
            this.tableLayoutPanel1.Controls.Add(this._list, 0, 2);

            this._grid = new AdvancedPropertyGrid();
            this._grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this._grid.Margin = new Padding(9, 3, 6, 3);
            // Escape in the grid also closes the window.
            this._grid.KeyDown += this.ModelSearch_KeyDown;

            this.tableLayoutPanel1.SetColumnSpan(this._grid, 2);
            this.tableLayoutPanel1.Controls.Add(this._grid, 0, 3);

            this._menu = new ContextMenu();
            this._menu.Popup += new System.EventHandler(this.OnContextMenuPopup);

            this._gotoShape = this._menu.MenuItems.Add("Go to Shape");
            this._gotoShape.Click += OnGotoShapeClick;

            this._list.ContextMenu = this._menu;

            // Runs after the list and grid are added so the restored layout covers them.
            LayoutOptions.Current.LoadForm(this, null);
        }

        void OnListDoubleClick(object sender, EventArgs e)
        {
            this.OnGotoShapeClick(sender, e);
        }

        /// <summary>
        /// Set only by OnGotoShapeClick; it stays null if the window closes any other way.
        /// </summary>
        public Node Node { get; private set; }

        void OnContextMenuPopup(object sender, EventArgs e)
        {
            Node node = null;
            if (this._list.SelectedTreeNode != null)
            {
                node = this._list.SelectedTreeNode.Tag as Node;
            }

            if (node != null)
            {
                // The menu text names the selected concept; with no selection the item is
                // disabled.
                this._gotoShape.Text = "Go to '" + Node.GetNodeText(node) + "' " + node.NodeType + " Concept";
                this._gotoShape.Enabled = true;
            }
            else
            {
                this._gotoShape.Text = "Go to Concept";
                this._gotoShape.Enabled = false;
            }
        }

        void OnGotoShapeClick(object sender, EventArgs e)
        {
            if (this._list.SelectedTreeNode != null)
            {
                this.Node = this._list.SelectedTreeNode.Tag as Node;
                this.Close();
            }
        }

        /// <summary>
        /// Adds a row for a concept and, by recursion, rows for its ancestors below the root,
        /// reusing rows already made. Example: results C and D share parent B, whose parent A sits
        /// under the root. For C, the method adds A at top level, then B under A, then C under B.
        /// For D, B is found in the map, so only D is added under it. The root itself gets no row
        /// and returns null.
        /// </summary>
        TreeViewListNode GetOrAddNode(Node node)
        {
            TreeViewListNode lnode;
            if (this._nodes.TryGetValue(node, out lnode))
            {
                return lnode;
            }

            if (node.NodeType == NodeType.Root)
            {
                return null;
            }

            // A concept with no parent, or whose parent is the root, becomes a top-level row, so
            // the recursion never reaches the root.
            if (node.ModelParent == null || node.ModelParent.NodeType == NodeType.Root)
            {
                lnode = this._list.Nodes.Add(node.NodeType.ToString());
            }
            else
            {
                TreeViewListNode lparent = this.GetOrAddNode(node.ModelParent);
                lnode = lparent.Nodes.Add(node.NodeType.ToString());
            }

            // The first column holds the node type and this subitem holds the display name,
            // matching the two columns made in the constructor.
            lnode.SubItems.Add(node.GetDisplayName());

            lnode.ImageIndex = ImageLibrary.GetImageIndex(node.NodeType);
            lnode.Tag = node;

            this._nodes.Add(node, lnode);

            return lnode;
        }

        void OnListAfterSelect(object sender, TreeViewListNodeEventArgs e)
        {
            this._grid.SelectedObject = e.Node.Tag;
        }

        void OnListKeyDownHandler(object sender, KeyEventArgs e)
        {
            this.ModelSearch_KeyDown(sender, e);
        }

        private void ModelSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                this.Close();
            }
        }

        private bool IsFindPossible()
        {
            string query = this.textBoxQuery.Text.Trim();
            
            // The length check uses the trimmed text. With a minimum of 2, "  a " trims to "a",
            // length 1, so the result is false.
            return !string.IsNullOrEmpty(this.textBoxQuery.Text) &&
                query.Length >= this._options.SearchEngineMinTokenSize &&
                query.Length <= this._options.SearchEngineMaxTokenSize;
        }

        private void UpdateControls()
        {
            // When the button is hidden, as in search-as-you-type mode, its enabled state is left
            // alone.
            if (this.buttonFind.Visible)
            {
                this.buttonFind.Enabled = this.IsFindPossible();
            }
        }

        private void Search()
        {
            this._list.SuspendLayout();
            try
            {
                this._nodes.Clear();
                this._list.Nodes.Clear();

                // The trimmed query and the current option values are passed; SearchMaximumResults
                // caps how many results come back.
                IEnumerable<Node> nodes = this._project.Search(this.textBoxQuery.Text.Trim(), this._options.ProjectSearchOptions, this._options.SearchEngineMinTokenSize, this._options.SearchMaximumResults);
                foreach (Node concept in nodes)
                {
                    this.GetOrAddNode(concept);
                }

                // Expanding before auto-sizing lets nested rows count toward column widths; the
                // finally block resumes layout even if the search throws.
                this._list.ExpandAll();
                this._list.AutoSizeColumns();
            }
            finally
            {
                this._list.ResumeLayout();
            }
        }

        private void buttonFind_Click(object sender, EventArgs e)
        {
            this.Search();

            // Only non-blank queries are added to the history, and only in button mode, since the
            // autocomplete source is set up only then.
            if ((this._options.ProjectSearchOptions & ProjectSearchOptions.SearchAsYouType) != ProjectSearchOptions.SearchAsYouType && this.textBoxQuery.Text.Trim().Length > 0)
            {
                this.textBoxQuery.AutoCompleteCustomSource.Add(this.textBoxQuery.Text);
            }
        }

        private void textBoxQuery_TextChanged(object sender, EventArgs e)
        {
            this.UpdateControls();
            if ((this._options.ProjectSearchOptions & ProjectSearchOptions.SearchAsYouType) == ProjectSearchOptions.SearchAsYouType)
            {
                if (this.IsFindPossible())
                {
                    this.Search();
                    // Focus returns to the text box after each search so typing can continue.
                    this.textBoxQuery.Focus();
                }
            }
        }

        private void textBoxQuery_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                // Return runs the same path as the Find button, even when that button is hidden or
                // disabled.
                this.buttonFind_Click(sender, e);
                this.textBoxQuery.Focus();
            }
        }

        private void ModelSearch_SizeChanged(object sender, EventArgs e)
        {
            // Every size change stores the size and writes the configuration at once.
            this._options.SaveControlSize(this, this.GetType().FullName);
            this._options.SerializeToConfiguration();
        }

        private void ModelSearch_FormClosing(object sender, FormClosingEventArgs e)
        {
            LayoutOptions.Current.SaveForm(this, null);   
        }
    }
}
