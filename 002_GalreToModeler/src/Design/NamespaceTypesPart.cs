/*
 * A modal dialog that lets the user choose which model types of a namespace should be stored in a
 * project part. The constructor checks the namespace and picks the mode, forcing SetDefaultPart
 * when the namespace has no default part. It fills the list view with the namespace's non-Set
 * types, sorted by full CLR name. In SetDefaultPart mode it also fills the combo box with a "<No
 * Change>" entry followed by the selectable project parts. Every check change or combo selection
 * reruns UpdateControls, which decides whether the list and the OK button are enabled. Results are
 * copied into SelectedPart and BaseTypes only while the form closes with OK, so callers should
 * read them after the dialog returns.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GalreTo.Model;
using GalreTo.Model.Design;
using GalreTo.Model.Packaging;

namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// Provides a dialog to choose the model part where the types of a namespace are stored.
    /// </summary>
    public partial class NamespaceTypesPart : Form
    {
        private Namespace _namespace;
        /// <summary>
        /// Stays empty unless the dialog closes with OK while the list is enabled; it is exposed
        /// read-only through BaseTypes.
        /// </summary>
        private List<BaseType> _baseTypes = new List<BaseType>();

        /// <summary>
        /// Sorts the listed types by ClrFullTypeName using string.CompareTo, so the order is
        /// culture-sensitive rather than ordinal.
        /// </summary>
        private class TypeComparer : IComparer<BaseType>
        {
            int IComparer<BaseType>.Compare(BaseType x, BaseType y)
            {
                return x.ClrFullTypeName.CompareTo(y.ClrFullTypeName);
            }
        }

        /// <summary>
        /// Combo box entry that the combo shows through its RelativePath property. The "&lt;No
        /// Change&gt;" entry has NoChange set and a null ProjectPart.
        /// </summary>
        private class Item
        {
            public Item(ProjectPart part)
                : this(part.RelativePath)
            {
                ProjectPart = part;
            }

            public Item(string name)
            {
                RelativePath = name;
            }

            [System.Reflection.Obfuscation(Exclude = true)]
            public ProjectPart ProjectPart { get; set; }
            [System.Reflection.Obfuscation(Exclude = true)]
            public bool NoChange { get; set; }

            [System.Reflection.Obfuscation(Exclude = true)]
            public string RelativePath
            {
                get; private set;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NamespaceTypesPart"/> class.
        /// </summary>
        /// <param name="ns">The namespace.</param>
        /// <param name="mode">The mode of the dialog.</param>
        public NamespaceTypesPart(Namespace ns, NamespaceTypesPartMode mode)
        {
            if (ns == null)
            {
                throw new ArgumentNullException("ns");
            }

            if (ns.Project == null)
            {
                throw new ArgumentException(null, "ns");
            }

            InitializeComponent();

            this.Icon = GalreTo.Model.Design.ImageLibrary.CodeFluentIcon;

            // The other mode's label text reads ns.DefaultPart.RelativePath, so a namespace
            // without a default part must take the SetDefaultPart path.
            if (ns.DefaultPart == null)
            {
                mode = NamespaceTypesPartMode.SetDefaultPart;
            }

            Mode = mode;
            if (mode == NamespaceTypesPartMode.SetDefaultPart)
            {
                comboBoxParts.Visible = true;
                labelText.Text = "Model types (entities, enumerations) can be stored on specic model parts. Select the part where you want types currently defined in this namespace to be stored on.";
            }
            else
            {
                comboBoxParts.Visible = false;
                labelText.Text =
                    "Somes types currently defined in this namespace are not stored in the namespace default part '" + ns.DefaultPart.RelativePath + "'." + Environment.NewLine + Environment.NewLine +
                    "Select the types that should now be stored in this part.";
            }
            _namespace = ns;

            var list = new List<BaseType>();
            foreach (BaseType bt in _namespace.BaseTypes)
            {
                // Set types are never offered in either mode.
                if (bt is GalreTo.Model.Set)
                {
                    continue;
                }

                // Only SetDefaultPart mode hides types already in the default part. The other mode
                // lists every non-Set type.
                if (mode == NamespaceTypesPartMode.SetDefaultPart)
                {
                    if (bt.Part == ns.DefaultPart)
                    {
                        continue;
                    }
                }

                list.Add(bt);
            }

            list.Sort(new TypeComparer());

            ListViewItem item;
            foreach (BaseType bt in list)
            {
                item = new ListViewItem(bt.Name);
                item.SubItems.Add(bt.Part.RelativePath);
                item.Tag = bt;
                listViewProperties.Items.Add(item);
                item.Checked = false;
            }

            // list all available parts.
            if (mode == NamespaceTypesPartMode.SetDefaultPart)
            {
                comboBoxParts.DisplayMember = "RelativePath";

                Item noItem = new Item("<No Change>");
                noItem.NoChange = true;
                comboBoxParts.Items.Add(noItem);

                Item modelItem;
                foreach (ProjectPart part in PartEditor.EnumerateSelectableProjectParts(ns.Project))
                {
                    modelItem = new Item(part);

                    comboBoxParts.Items.Add(modelItem);
                }

                // Index 0 is "<No Change>". Selecting it raises SelectedIndexChanged, and the list
                // stays disabled until a real part is chosen.
                comboBoxParts.SelectedIndex = 0;
            }

            UpdateControls();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Column widths are fitted to the loaded rows here rather than using the fixed
            // designer widths.
            listViewProperties.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
        }

        /// <summary>
        /// Returns null when the combo is hidden, which happens in the non-SetDefaultPart mode, or
        /// when nothing is selected.
        /// </summary>
        private Item GetSelectedItem()
        {
            if (!comboBoxParts.Visible)
            {
                return null;
            }

            if (comboBoxParts.SelectedIndex < 0)
            {
                return null;
            }

            return (Item)comboBoxParts.SelectedItem;
        }

        private IEnumerable<BaseType> GetSelectedBaseTypes()
        {
            foreach (ListViewItem item in listViewProperties.CheckedItems)
            {
                yield return (BaseType)item.Tag;
            }
        }

        private void UpdateControls()
        {
            Item item = GetSelectedItem();

            // && binds tighter than ||, so the list is enabled when a real part is picked, or
            // whenever the combo is hidden. With "<No Change>" selected and the combo visible,
            // both sides are false and the list is disabled.
            labelText2.Enabled = item != null && !item.NoChange || !comboBoxParts.Visible;
            listViewProperties.Enabled = labelText2.Enabled;

            if (item != null && !item.NoChange)
            {
                labelText2.Text = "Select the types that should now be stored in this part:";
            }
            else
            {
                labelText2.Text = "Types:";
            }

            List<BaseType> baseTypes = new List<BaseType>(GetSelectedBaseTypes());
            // Traced cases: real part with 2 checked gives true; real part with 0 checked gives
            // false; "<No Change>" gives true because the list is disabled; combo hidden gives
            // true even with 0 checked.
            buttonOK.Enabled = (baseTypes.Count > 0 && listViewProperties.Enabled) || !listViewProperties.Enabled || !comboBoxParts.Visible;
        }

        public NamespaceTypesPartMode Mode
        {
            get; private set;
        }

        public ProjectPart SelectedPart
        {
            get;
            private set;
        }

        public IEnumerable<BaseType> BaseTypes
        {
            get
            {
                return _baseTypes;
            }
        }

        #region Event Handlers
        private void NamespaceTypesPart_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Other close reasons, such as application shutdown, commit nothing.
            if (e.CloseReason == CloseReason.UserClosing || e.CloseReason == CloseReason.None)
            {
                if (this.DialogResult == DialogResult.OK)
                {
                    // "<No Change>" disables the list, so OK returns with SelectedPart null and
                    // BaseTypes empty.
                    if (!listViewProperties.Enabled)
                    {
                        return;
                    }

                    Item item = GetSelectedItem();
                    // In the combo-less mode the item is null, so SelectedPart stays null and only
                    // the checked types are returned.
                    if (item != null)
                    {
                        SelectedPart = item.ProjectPart;
                    }

                    BaseType baseType;
                    foreach (ListViewItem li in listViewProperties.CheckedItems)
                    {
                        baseType = (BaseType)li.Tag;
                        _baseTypes.Add(baseType);
                    }
                }
            }
        }

        private void comboBoxParts_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateControls();
        }

        private void NamespaceTypesPart_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes without the OK button setting DialogResult, so FormClosing commits
            // nothing.
            if (e.KeyCode == Keys.Escape)
                this.Close();
        }

        /// <summary>
        /// Each Checked assignment raises ItemChecked, which reruns UpdateControls once per item.
        /// </summary>
        private void selectAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in listViewProperties.Items)
            {
                item.Checked = true;
            }
        }

        private void unselectAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in listViewProperties.Items)
            {
                item.Checked = false;
            }
        }

        private void listViewProperties_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            UpdateControls();
        }
        #endregion
    }
}
