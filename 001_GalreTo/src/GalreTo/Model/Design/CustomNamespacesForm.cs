/*
 * Lists a node element's xmlns:prefix declarations that pass the descriptor filter, one grid row
 * each, and on OK rewrites them from the grid. The grid is filled once in the constructor. Apply
 * runs when OK is clicked; Cancel leaves the element as it was. Reading and writing use the same
 * filter, so declarations the filter rejects stay on the element untouched.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace GalreTo.Model.Design
{
    /// <summary>
    /// Edits the custom XML namespaces declared on a node's element (the xmlns:prefix attributes that the
    /// descriptors' "Custom Namespaces" entry shows): one row per prefix and namespace URI.
    /// </summary>
    public class CustomNamespacesForm : Form
    {
        /// <summary>
        /// The fixed XML Namespaces URI that xmlns declarations belong to; each declaration is
        /// written into it.
        /// </summary>
        private const string XmlnsUri = "http://www.w3.org/2000/xmlns/";
        private readonly Node _node;
        private readonly DataGridView _grid = new DataGridView();

        public CustomNamespacesForm(Node node)
        {
            // A null node throws at once, because Apply dereferences it later.
            if (node == null)
                throw new ArgumentNullException("node");

            _node = node;
            Text = "Custom Namespaces";
            Icon = ImageLibrary.GalreToIcon;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(480, 240);

            _grid.Dock = DockStyle.Fill;
            _grid.Columns.Add("Prefix", "Prefix");
            _grid.Columns.Add("NamespaceUri", "Namespace URI");
            _grid.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            // With no element the grid stays empty, and Apply also does nothing.
            if (node.Element != null)
            {
                foreach (XmlAttribute attribute in node.Element.Attributes)
                {
                    // Only prefixed declarations are listed; LocalName is the part after "xmlns:",
                    // shown as the prefix.
                    if (attribute.Prefix == "xmlns" && Descriptor.DescriptorAttributesTypeDescriptor.IsValidDescriptorAttribute(attribute))
                        _grid.Rows.Add(attribute.LocalName, attribute.Value);
                }
            }

            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.Dock = DockStyle.Bottom;
            buttons.Height = 34;
            buttons.FlowDirection = FlowDirection.RightToLeft;
            Button cancel = new Button { Text = "&Cancel", DialogResult = DialogResult.Cancel };
            Button ok = new Button { Text = "&OK", DialogResult = DialogResult.OK };
            // Apply runs during the click, then the OK DialogResult closes the dialog.
            ok.Click += delegate { Apply(); };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            AcceptButton = ok;
            CancelButton = cancel;

            Controls.Add(_grid);
            Controls.Add(buttons);
        }

        /// <summary>
        /// Replaces the node's custom namespace declarations with the rows of the grid.
        /// </summary>
        private void Apply()
        {
            XmlElement element = _node.Element;
            if (element == null)
                return;

            // Matches are collected first and removed in a second loop, because removing inside
            // the enumeration would change the collection while it is being read.
            List<XmlAttribute> old = new List<XmlAttribute>();
            foreach (XmlAttribute attribute in element.Attributes)
            {
                if (attribute.Prefix == "xmlns" && Descriptor.DescriptorAttributesTypeDescriptor.IsValidDescriptorAttribute(attribute))
                    old.Add(attribute);
            }
            foreach (XmlAttribute attribute in old)
            {
                element.Attributes.Remove(attribute);
            }

            foreach (DataGridViewRow row in _grid.Rows)
            {
                // Convert.ToString turns an empty (null) cell into an empty string, which the
                // blank check below then skips.
                string prefix = Convert.ToString(row.Cells[0].Value);
                string uri = Convert.ToString(row.Cells[1].Value);
                // Skips the editor's placeholder row and any row with a blank prefix or URI, so
                // clearing either cell deletes that declaration.
                if (row.IsNewRow || string.IsNullOrWhiteSpace(prefix) || string.IsNullOrWhiteSpace(uri))
                    continue;

                // Prefix and URI are written trimmed, so " a " and " urn:x " give xmlns:a="urn:x".
                element.SetAttribute("xmlns:" + prefix.Trim(), XmlnsUri, uri.Trim());
            }
        }
    }
}
