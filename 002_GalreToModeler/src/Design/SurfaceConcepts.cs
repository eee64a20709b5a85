/*
 * Dialog for choosing concepts. Each root namespace of the project becomes a tree of checkable
 * nodes, with child namespaces nested inside and each base type as a leaf. A leaf starts checked
 * when its full CLR type name appears in the pipe-separated list passed in. Checking a namespace
 * node cascades to everything beneath it, and the context menu checks or clears the selected
 * subtree. SelectedConcepts reports the type names whose leaves are checked, and the included flag
 * picks the title suffix.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using GalreTo.Model.Design;
using GalreTo.Model;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Modeler.Design
{
    public class SurfaceConcepts : Form
    {
        public SurfaceConcepts(Project project, bool included, string selectedConceptsList)
        {
            if (null == project)
                throw new ArgumentNullException("project");

            InitializeComponent();

            Icon = ImageLibrary.CodeFluentIcon;
            _project = project;
            _included = included;
            // The comparison ignores case, matching the lookup in Fill and the keys of the node
            // map.
            _selectedConcepts = ConvertUtilities.SplitToDistinctDictionary<string>(selectedConceptsList, StringComparer.OrdinalIgnoreCase, '|');

            treeViewConcepts.ImageList = ImageLibrary.Images;
            treeViewConcepts.AfterCheck += OnTreeViewAfterCheck;

            foreach (Namespace n in _project.RootNamespaces)
            {
                Fill(treeViewConcepts, n).ExpandAll();
            }

            this.Text = this.Text + " - " + (included ? "Included Concepts" : "Excluded Concepts");
        }

        private static void OnTreeViewAfterCheck(object sender, TreeViewEventArgs e)
        {
            // Only namespace nodes carry a Tag, so checking a single type leaf never cascades.
            if (e.Node.Tag is Namespace)
            {
                CheckAll(e.Node, e.Node.Checked);
            }
        }

        private readonly Project _project;
        private readonly bool _included;
        private readonly DistinctDictionary<string> _selectedConcepts;
        /// <summary>
        /// Maps each type's full CLR name to its leaf without regard to case; because the map is
        /// written through the indexer, a repeated name keeps the last node added.
        /// </summary>
        private readonly Dictionary<string, TreeNode> _surfaceConcepts = new Dictionary<string, TreeNode>(StringComparer.OrdinalIgnoreCase);

        public IEnumerable<string> SelectedConcepts
        {
            // This is a lazy iterator, so it reads the checkboxes when it is enumerated, not when
            // the property is accessed.
            get
            {
                foreach (KeyValuePair<string, TreeNode> kvp in _surfaceConcepts)
                {
                    if (kvp.Value.Checked)
                    {
                        yield return kvp.Key;
                    }
                }
            }
        }

        /// <summary>
        /// parent is the TreeView for a root namespace, or the enclosing namespace node otherwise;
        /// the new node is returned so the caller can expand it.
        /// </summary>
        private TreeNode Fill(object parent, Namespace ns)
        {
            TreeNode ctx = new TreeNode();
            ctx.Text = ns.Name;
            ctx.Name = ns.FullName;
            ctx.ToolTipText = ns.FullName;
            ctx.ImageIndex = ImageLibrary.GetImageIndex(ns);
            ctx.Tag = ns;
            ctx.SelectedImageIndex = ctx.ImageIndex;

            TreeView tree = parent as TreeView;

            if (null != tree)
            {
                tree.Nodes.Add(ctx);
            }
            else
            {
                ((TreeNode)parent).Nodes.Add(ctx);
            }

            List<BaseType> sortedBaseTypes = new List<BaseType>(ns.BaseTypes);
            // Types are listed in BaseType's own sort order, and their leaves are added before any
            // child namespace nodes.
            sortedBaseTypes.Sort();

            foreach (BaseType t in sortedBaseTypes)
            {
                TreeNode node = new TreeNode();
                node.Text = t.Name;
                node.Name = t.ClrFullTypeName;
                node.ToolTipText = t.ClrFullTypeName;
                node.ImageIndex = ImageLibrary.GetImageIndex(t);
                node.SelectedImageIndex = node.ImageIndex;
                node.Checked = _selectedConcepts.Contains(t.ClrFullTypeName);

                _surfaceConcepts[t.ClrFullTypeName] = node;

                ctx.Nodes.Add(node);
            }

            foreach (Namespace nsChild in ns.ChildNamespaces)
            {
                Fill(ctx, nsChild);
            }
            return ctx;
        }

        private void SelectAllToolStripMenuItemClick(object sender, EventArgs e)
        {
            if (null == treeViewConcepts.SelectedNode)
                return;

            CheckAll(treeViewConcepts.SelectedNode, true);
        }

        internal static void CheckAll(TreeNode node, bool check)
        {
            // Assigning only on change matters because a change raises AfterCheck, whose handler
            // cascades again into nested namespaces; nodes that already match are left alone.
            if (node.Checked != check)
            {
                node.Checked = check;
            }

            foreach (TreeNode n in node.Nodes)
            {
                CheckAll(n, check);
            }
        }

        private void UnselectAllToolStripMenuItemClick(object sender, EventArgs e)
        {
            if (null == treeViewConcepts.SelectedNode)
                return;

            CheckAll(treeViewConcepts.SelectedNode, false);
        }

        private void ContextMenuStrip1Opening(object sender, CancelEventArgs e)
        {
            if (null == treeViewConcepts.SelectedNode)
            {
                // The menu does not open without a selected node, since both of its items act on
                // that node.
                e.Cancel = true;
            }
        }

        private IContainer components;
        private Button buttonOK;
        private Button buttonCancel;
        private TreeView treeViewConcepts;
        private ContextMenuStrip contextMenuStrip;
        private ToolStripMenuItem selectAllToolStripMenuItem;
        private ToolStripMenuItem unselectAllToolStripMenuItem;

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
            this.components = new System.ComponentModel.Container();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.treeViewConcepts = new System.Windows.Forms.TreeView();
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.selectAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.unselectAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.buttonOK.AccessibleName = "OK";
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(92, 272);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 1;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.AccessibleName = "Cancel";
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(184, 272);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "&Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // treeViewConcepts
            // 
            this.treeViewConcepts.AccessibleName = "Namespaces";
            this.treeViewConcepts.CheckBoxes = true;
            this.treeViewConcepts.ContextMenuStrip = this.contextMenuStrip;
            this.treeViewConcepts.Location = new System.Drawing.Point(12, 12);
            this.treeViewConcepts.Name = "treeViewConcepts";
            this.treeViewConcepts.Size = new System.Drawing.Size(326, 254);
            this.treeViewConcepts.TabIndex = 3;
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.selectAllToolStripMenuItem,
            this.unselectAllToolStripMenuItem});
            this.contextMenuStrip.Name = "contextMenuStrip1";
            this.contextMenuStrip.Size = new System.Drawing.Size(137, 48);
            this.contextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.ContextMenuStrip1Opening);
            // 
            // selectAllToolStripMenuItem
            // 
            this.selectAllToolStripMenuItem.Name = "selectAllToolStripMenuItem";
            this.selectAllToolStripMenuItem.Size = new System.Drawing.Size(136, 22);
            this.selectAllToolStripMenuItem.Text = "&Select All";
            this.selectAllToolStripMenuItem.Click += new System.EventHandler(this.SelectAllToolStripMenuItemClick);
            // 
            // unselectAllToolStripMenuItem
            // 
            this.unselectAllToolStripMenuItem.Name = "unselectAllToolStripMenuItem";
            this.unselectAllToolStripMenuItem.Size = new System.Drawing.Size(136, 22);
            this.unselectAllToolStripMenuItem.Text = "&Unselect All";
            this.unselectAllToolStripMenuItem.Click += new System.EventHandler(this.UnselectAllToolStripMenuItemClick);
            // 
            // SurfaceConcepts
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(351, 304);
            this.Controls.Add(this.treeViewConcepts);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SurfaceConcepts";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Design Surface Concepts";
            this.contextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
