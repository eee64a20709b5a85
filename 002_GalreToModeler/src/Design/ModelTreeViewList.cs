using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using GalreTo.Model;

namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// The model grid: an object as the root row, one row per browsable property (name and value
    /// columns, values editable in place) and one row per child model node.
    /// </summary>
    public class ModelTreeViewList : TreeViewList
    {
        public ModelTreeViewList()
        {
            Dock = System.Windows.Forms.DockStyle.Fill;

            System.Windows.Forms.ContextMenuStrip menu = new System.Windows.Forms.ContextMenuStrip();
            menu.Items.Add("Go To XML", null, OnGoToXmlClick);
            ContextMenuStrip = menu;
        }

        public Project Project { get; set; }

        /// <summary>
        /// Raised by the context menu's "Go To XML" for the selected row.
        /// </summary>
        public event EventHandler<TreeViewListNodeEventArgs> GoToXml;

        private void OnGoToXmlClick(object sender, EventArgs e)
        {
            TreeViewListNode node = SelectedTreeNode;
            EventHandler<TreeViewListNodeEventArgs> handler = GoToXml;
            if (node != null && handler != null)
            {
                handler(this, new TreeViewListNodeEventArgs(node));
            }
        }

        public void Clear()
        {
            LoadObject(null);
        }

        public void LoadProject()
        {
            LoadObject(Project);
        }

        public void LoadNamespace(Namespace ns)
        {
            LoadObject(ns);
        }

        public void LoadType(BaseType type)
        {
            LoadObject(type);
        }

        /// <summary>
        /// Shows the types, one root row each.
        /// </summary>
        public void LoadTypes(IEnumerable<BaseType> types)
        {
            BeginUpdate();
            try
            {
                Nodes.Clear();
                if (types == null)
                    return;

                foreach (BaseType type in types)
                {
                    AddRoot(type);
                }
            }
            finally
            {
                EndUpdate();
            }
        }

        /// <summary>
        /// Shows the object (nothing for null).
        /// </summary>
        public void LoadObject(object value)
        {
            BeginUpdate();
            try
            {
                Nodes.Clear();
                if (value == null)
                    return;

                AddRoot(value);
            }
            finally
            {
                EndUpdate();
            }
        }

        private void AddRoot(object value)
        {
            if (Columns.Count == 0)
            {
                Columns.Add("Name", 200);
                Columns.Add("Value", 200);
            }

            TreeViewListNode root = Nodes.Add(value.ToString());
            root.Tag = value;
            root.SelectedObject = value;
            foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(value))
            {
                if (!descriptor.IsBrowsable || typeof(ICollection).IsAssignableFrom(descriptor.PropertyType))
                    continue;

                TreeViewListNode row = root.Nodes.Add(descriptor.DisplayName);
                row.SelectedObject = value;
                row.SubItems.AddDataBound(descriptor.Name);
            }

            Node node = value as Node;
            if (node != null)
            {
                foreach (Node child in node.ChildNodes)
                {
                    TreeViewListNode row = root.Nodes.Add(child.ToString());
                    row.Tag = child;
                    row.SelectedObject = child;
                }
            }
            root.Expand();
        }

        /// <summary>
        /// Selects the row of the model node, if it is shown.
        /// </summary>
        public void SelectNode(Node node)
        {
            if (node == null || Nodes.Count == 0)
                return;

            TreeViewListNode row = Nodes[node];
            if (row == null)
            {
                row = Nodes[0].Nodes[node];
            }

            if (row != null)
            {
                Select(row, false);
            }
        }
    }

    /// <summary>
    /// A saved XPath query over the model that the model grid can switch on to filter its rows.
    /// </summary>
    [XmlType("selector")]
    public class ModelTreeViewListSelector
    {
        [XmlAttribute("description")]
        public string Description { get; set; }

        [XmlAttribute("xpath")]
        public string XPathExpression { get; set; }

        /// <summary>
        /// Built-in selectors cannot be changed.
        /// </summary>
        [XmlIgnore]
        public bool IsSystem { get; set; }

        /// <summary>
        /// The built-in selectors.
        /// </summary>
        public static ModelTreeViewListSelector[] KnownSelectors
        {
            get
            {
                return new[]
                {
                    CreateSystem("Entities", "//entity"),
                    CreateSystem("Enumerations", "//enumeration"),
                    CreateSystem("Properties", "//property"),
                    CreateSystem("Methods", "//method"),
                    CreateSystem("Rules", "//rule"),
                };
            }
        }

        private static ModelTreeViewListSelector CreateSystem(string description, string xpath)
        {
            ModelTreeViewListSelector selector = new ModelTreeViewListSelector();
            selector.Description = description;
            selector.XPathExpression = xpath;
            selector.IsSystem = true;
            return selector;
        }

        public override string ToString()
        {
            return Description;
        }
    }
}
