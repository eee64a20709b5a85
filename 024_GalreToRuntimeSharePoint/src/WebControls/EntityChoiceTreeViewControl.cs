using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    /// <summary>
    /// Represents a tree view to select entities.
    /// </summary>
    public class EntityChoiceTreeViewControl : TreeView
    {
        /// <summary>
        /// View state is off, so the tree is filled again on every request in OnInit.
        /// </summary>
        public EntityChoiceTreeViewControl()
        {
            NodeStyle.CssClass = "cf-tvn";
            SelectedNodeStyle.CssClass = "cf-tvns";
            EnableViewState = false;
            ExpandDepth = 0;
        }

        public EntityPart EntityPart { get; set; }

        public string EntityClrFullTypeName
        {
            get
            {
                if (SelectedNode == null)
                    return null;

                // Throws when a node is selected and EntityPart is null.
                return EntityPart.GetEntityClrFullTypeName(SelectedNode.Value);
            }
        }

        /// <summary>
        /// Walks up to the root, expanding every ancestor so the given node is visible.
        /// </summary>
        public static void EnsureHierarchyExpanded(TreeNode child)
        {
            if (child.Parent == null)
                return;

            child.Parent.Expanded = true;
            EnsureHierarchyExpanded(child.Parent);
        }

        private static string GetEntityClrFullTypeName(TreeNode node)
        {
            if (node == null)
                return null;

            return EntityPart.GetEntityClrFullTypeName(node.Value);
        }

        /// <summary>
        /// Adds an entity node to a parent node and selects it when it matches the current entity.
        /// </summary>
        /// <param name="parent">The parent <see cref="TreeNode"/>.</param>
        /// <param name="child">The child <see cref="TreeNode"/> to add.</param>
        public virtual void AddEntityNode(TreeNode parent, TreeNode child)
        {
            if (parent == null)
                throw new ArgumentNullException("parent");
            if (child == null)
                throw new ArgumentNullException("child");

            parent.ChildNodes.Add(child);
            string value = GetEntityClrFullTypeName(child);

            // The current entity is only preselected on the first request; on postback the user's
            // own choice is kept.
            if (EntityPart != null && value == EntityPart.EntityClrFullTypeName && !Page.IsPostBack)
            {
                child.Selected = true;
                EnsureHierarchyExpanded(child);
            }
            else
            {
                child.Selected = false;
            }
        }

        /// <summary>
        /// Gets the web resource URL.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>System.String.</returns>
        public virtual string GetWebResourceUrl(string fileName)
        {
            return EntityPart.GetWebResourceUrl(Page, fileName);
        }

        /// <summary>
        /// Left empty on purpose so data binding never rebuilds the nodes filled in OnInit.
        /// </summary>
        protected override void OnDataBinding(EventArgs e)
        {
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            if (EntityPart != null)
            {
                EntityPart.Project.FillEntities(this);
            }
        }
    }
}
