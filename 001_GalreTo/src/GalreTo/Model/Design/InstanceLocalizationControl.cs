/*
 * Provides a modal editor for the per-culture values of an entity instance's localizable
 * properties, which are stored as child elements of the instance's XML element in the localization
 * namespace under the loc prefix. InstanceLocalizationEditor reads the entity or instance from the
 * type-descriptor context and builds an InstanceLocalizationControl for it. The control's
 * constructor makes one grid row per localizable property, reads the existing loc elements into
 * each row's per-culture values, and then binds the rows to a grid. LocalizedValueList reports one
 * extra column per culture in its CultureList, so adding or removing a culture means changing that
 * list and rebinding. Commit writes the rows back, replacing each property's loc elements.
 */
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using System.Collections.Generic;
using System;
using Microsoft.Win32;
using System.Globalization;
namespace GalreTo.Model.Design
{
    /// <summary>
    /// Represents the localized values control.
    /// </summary>
    public class InstanceLocalizationControl : Control, IDataErrorInfo, INotifyPropertyChanged
    {
        private DataGridView localizedValuesGrid;
        private TableLayoutPanel layoutPanel;
        private Button addCultureButton;
        private Button removeCultureButton;
        /// <summary>
        /// Rows bound to the grid. Its CultureList decides which culture columns exist, and each
        /// row's Values dictionary holds the cell text that Commit writes back.
        /// </summary>
        private LocalizedValueList localizedValues;
        /// <summary>
        /// Created in InitializeComponent and disposed in Dispose when disposing is true.
        /// </summary>
        private IContainer components;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        /// <summary>
        /// Releases the unmanaged resources and optionally the managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Managed components are released only on an explicit dispose. base.Dispose then
            // disposes the child controls, including the grid and buttons.
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        #region Properties

        /// <summary>
        /// Gets the entity.
        /// </summary>
        /// <value>The entity.</value>
        public Entity Entity
        {
            // Set only by the constructor, which rejects null. The editor reuses this entity when
            // it rebuilds the control for another instance.
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the instance.
        /// </summary>
        /// <value>The instance.</value>
        public Instance Instance
        {
            // May be null. In that case the constructor loads no values, the rows stay empty, and
            // Commit writes nothing.
            get;
            set;
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Copying the delegate to a local means the null check and the call see the same
            // handler list, even if a handler unsubscribes in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(sender, e);
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="InstanceLocalizationControl"/> class.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="instance">The instance.</param>
        public InstanceLocalizationControl(Entity entity, Instance instance)
        {
            // Only the entity is required, because the rows come from its localizable properties.
            // The instance is optional.
            if (entity == null)
                throw new ArgumentNullException(nameof(entity));

            Entity = entity;
            Instance = instance;

            InitializeComponent();

            layoutPanel = new TableLayoutPanel();
            layoutPanel.Dock = DockStyle.Fill;
            layoutPanel.Padding = new Padding(0);
            layoutPanel.Margin = new Padding(0);
            layoutPanel.ColumnCount = 1;
            layoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            // The first row takes all remaining height for the grid. The second row is fixed at 37
            // pixels for the button strip.
            layoutPanel.RowCount = 2;
            layoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            layoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 37F));

            localizedValuesGrid = new DataGridView();
            // The row set is fixed at one row per localizable property. Cultures are added and
            // removed as columns through the buttons instead.
            localizedValuesGrid.AllowUserToAddRows = false;
            localizedValuesGrid.AllowUserToDeleteRows = false;
            localizedValuesGrid.AllowUserToOrderColumns = false;
            localizedValuesGrid.Dock = DockStyle.Fill;
            // Cell selection lets the selection handlers find which culture column a selected cell
            // belongs to.
            localizedValuesGrid.SelectionMode = DataGridViewSelectionMode.CellSelect;
            // This is attached before the first DataSource assignment, so every generated column
            // gets its styling and culture tag, including the columns regenerated by RefreshGrid.
            localizedValuesGrid.ColumnAdded += new DataGridViewColumnEventHandler(localizedValuesGrid_ColumnAdded);
            localizedValuesGrid.SelectionChanged += new EventHandler(localizedValuesGrid_SelectionChanged);
            layoutPanel.Controls.Add(localizedValuesGrid, 0, 0);

            var buttonsPanel = new FlowLayoutPanel();
            buttonsPanel.Dock = DockStyle.Fill;
            buttonsPanel.Padding = new Padding(0);
            buttonsPanel.Margin = new Padding(0);
            // With right-to-left flow, the first button added (Add Culture) sits at the right edge
            // and Remove Culture sits to its left.
            buttonsPanel.FlowDirection = FlowDirection.RightToLeft;
            layoutPanel.Controls.Add(buttonsPanel, 0, 1);

            addCultureButton = new Button();
            addCultureButton.AutoSize = true;
            addCultureButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            addCultureButton.Name = "addCultureButton";
            addCultureButton.Text = "Add Culture...";
            addCultureButton.UseVisualStyleBackColor = true;
            addCultureButton.Click += new EventHandler(addCultureButton_Click);

            buttonsPanel.Controls.Add(addCultureButton);

            removeCultureButton = new Button();
            removeCultureButton.AutoSize = true;
            removeCultureButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            removeCultureButton.Name = "removeCultureButton";
            removeCultureButton.Text = "Remove Culture";
            removeCultureButton.UseVisualStyleBackColor = true;
            removeCultureButton.Click += new EventHandler(removeCultureButton_Click);

            buttonsPanel.Controls.Add(removeCultureButton);

            Controls.Add(layoutPanel);

            localizedValues = new LocalizedValueList();

            // Builds one row per localizable property, in the order GetAllLocalizableProperties
            // yields them. Each row starts with an empty Values dictionary.
            foreach (Property property in InstanceLocalizationEditor.GetAllLocalizableProperties(Entity))
            {
                LocalizedValue lv = new LocalizedValue();
                lv.Name = property.Name;
                localizedValues.Add(lv);
            }

            if (Instance != null)
            {
                // Used as the culture for any loc element that has no languageId attribute.
                int languageId = GetLanguageId(entity.Project);

                // The loc prefix resolves through the editor's shared namespace manager, so every
                // child element in the localization namespace is selected.
                XmlNodeList xnl = Instance.Element.SelectNodes("loc:*", InstanceLocalizationEditor.LocalizationNamespaceManager);
                foreach (XmlNode node in xnl)
                {
                    XmlElement element = node as XmlElement;
                    if (element == null)
                        continue;

                    // Skips elements whose local name matches no persistent entity property.
                    Property property = entity.AllProperties[element.LocalName];
                    if (property == null || !property.IsPersistent)
                        continue;

                    // The attribute may hold a number or a culture name. For example, "fr-FR"
                    // fails int.TryParse and is looked up by name, while an all-digit value goes
                    // to the numeric overload.
                    string languageIdAttribute = XmlUtilities.GetAttribute<string>(element, "languageId", languageId.ToString());
                    CultureInfo culture;

                    try
                    {
                        int id;
                        if (!int.TryParse(languageIdAttribute, out id))
                            culture = CultureInfo.GetCultureInfo(languageIdAttribute);
                        else
                            culture = CultureInfo.GetCultureInfo(id);
                    }
                    catch
                    {
                        // If the culture lookup fails, only this element is skipped and loading
                        // continues.
                        continue;
                    }

                    // Each culture is added once, in the order first seen in the XML, and that
                    // order becomes the column order.
                    if (!localizedValues.CultureList.Contains(culture))
                        localizedValues.CultureList.Add(culture);

                    // This is a probe object: Equals compares only Name, so IndexOf finds the row
                    // for this property. Persistent properties that are not localizable have no
                    // row, give -1, and are ignored.
                    LocalizedValue lv = new LocalizedValue();
                    lv.Name = property.Name;
                    int i = localizedValues.IndexOf(lv);
                    if (i >= 0)
                        localizedValues[i].Values[culture.Name] = element.InnerText;
                }
            }

            // Binding happens after CultureList is filled, so the grid's first column generation
            // already includes a column for each loaded culture.
            localizedValuesGrid.DataSource = localizedValues;
        }

        #endregion

        #region Methods

        /// <summary>
        /// For each row, this deletes that property's existing loc elements and appends one element
        /// per Values entry. The languageId attribute is written as the culture name, even when it
        /// was read as a number.
        /// </summary>
        public void Commit()
        {
            if (Instance != null)
            {
              foreach (LocalizedValue lv in localizedValues)
                {
                  // The matches are collected first, so nodes are removed only after the query
                  // result has been fully enumerated.
                  List<XmlNode> oldNodes = new List<XmlNode>();
                  foreach (XmlNode node in Instance.Element.SelectNodes("loc:"+lv.Name, InstanceLocalizationEditor.LocalizationNamespaceManager))
                  {
                    oldNodes.Add(node);
                  }
                  foreach (XmlNode node in oldNodes)
                  {
                    node.ParentNode.RemoveChild(node);
                  }
                  
                  foreach (KeyValuePair<string, object> kvp in lv.Values)
                  {
                    // The namespace and prefix match LocalizationNamespaceUri and
                    // LocalizationNamespacePrefix, so the constructor's loc:* query finds these
                    // elements on the next load.
                    XmlElement element = this.Instance.Element.OwnerDocument.CreateElement("loc", lv.Name, "http://schemas.vendor.example/patterns/localization/2008/1");
                    XmlUtilities.SetAttribute(element, "languageId", kvp.Key);
                    
                    // Formatting with {0} turns a null value into empty text, so an entry that was
                    // reset still produces an element.
                    element.InnerText = string.Format("{0}", lv.Values[kvp.Key]);
                    Instance.Element.AppendChild(element);
                  }
                }
                
            }
        }

        /// <summary>
        /// Reads defaultLanguageId from the project's localization pattern element. It returns 1033
        /// when the pattern or its element is missing, and passes the same value as the attribute's
        /// fallback.
        /// </summary>
        private static int GetLanguageId(Project project)
        {
            XmlElement element = null;
            Pattern pattern = project.Patterns["http://schemas.vendor.example/patterns/localization/2008/1"];
            if (pattern != null)
                element = pattern.Element;

            if (element == null)
                return 1033;

            return XmlUtilities.GetAttribute<int>(element, "defaultLanguageId", 1033);
        }

        private void addCultureButton_Click(object sender, EventArgs e)
        {
            CultureChooser cultureChooser = new CultureChooser(localizedValues.CultureList);

            // Cancel leaves the cultures unchanged. Any other result appends the chosen culture
            // and rebinds so its column appears.
            if (cultureChooser.ShowDialog(this) == DialogResult.Cancel)
            {
                return;
            }

            localizedValues.CultureList.Add(cultureChooser.SelectedCulture);

            RefreshGrid();
        }

        private void RefreshGrid()
        {
            // Clearing and then resetting DataSource makes the grid query the list's item
            // properties again and regenerate its columns from the current CultureList. The Text
            // notification then tells listeners that the value has changed.
            localizedValuesGrid.DataSource = null;
            localizedValuesGrid.DataSource = localizedValues;
            OnPropertyChanged(this, new PropertyChangedEventArgs("Text"));
        }

        private void localizedValuesGrid_SelectionChanged(object sender, EventArgs e)
        {
            // Remove is enabled only when a selected cell lies in a culture column. Only those
            // columns carry a CultureInfo Tag; the Name column does not.
            bool enable = false;
            foreach (DataGridViewCell cell in localizedValuesGrid.SelectedCells)
            {
                if (localizedValuesGrid.Columns[cell.ColumnIndex].Tag is CultureInfo)
                {
                    enable = true;
                    break;
                }
            }

            removeCultureButton.Enabled = enable;
        }

        private void removeCultureButton_Click(object sender, EventArgs e)
        {
            DataGridViewColumn localeColumn = null;
            CultureInfo culture = null;

            // The first culture column found in SelectedCells order is the one removed. With cells
            // from several cultures selected, one click removes only one culture.
            foreach (DataGridViewCell cell in localizedValuesGrid.SelectedCells)
            {
                if (localizedValuesGrid.Columns[cell.ColumnIndex].Tag is CultureInfo)
                {
                    localeColumn = localizedValuesGrid.Columns[cell.ColumnIndex];
                    culture = (CultureInfo)localeColumn.Tag;
                    break;
                }
            }
            
            if (localeColumn == null)
                return;

            // The prompt shows the English name that ColumnAdded stored as the column's tooltip.
            if (MessageBox.Show(this, "Remove culture '" + localeColumn.ToolTipText + "'?", GlobalConstants.GetSetting("CodefFluent/DSL", Application.ProductName), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;

            localizedValuesGrid.Columns.Remove(localeColumn);
            // Values already entered for the removed culture are dropped from each row's Values
            // dictionary, so Commit no longer writes them.
            foreach (LocalizedValue lv in localizedValues)
                lv.Values.Remove(culture.Name);
            // Removing the culture from CultureList keeps the rebind from generating the column
            // again.
            localizedValues.CultureList.Remove(culture);

            RefreshGrid();
        }

        /// <summary>
        /// Runs for every column the grid generates. It shades the Name column, disables sorting on
        /// all columns, and turns every other column's header back into a CultureInfo for the Tag
        /// and tooltip.
        /// </summary>
        private void localizedValuesGrid_ColumnAdded(object sender, DataGridViewColumnEventArgs e)
        {
            if (e.Column.DataPropertyName == "Name")
            {
                e.Column.DefaultCellStyle.BackColor = SystemColors.InactiveCaption;
            }

            e.Column.SortMode = DataGridViewColumnSortMode.NotSortable;

            if (e.Column.HeaderText != "Name")
            {
                // This relies on the header text equalling the descriptor name, which
                // LocalizedValueDescriptor sets to the culture name.
                CultureInfo culture = ConvertUtilities.ChangeType<CultureInfo>(e.Column.HeaderText);
                e.Column.Tag = culture;
                e.Column.ToolTipText = culture.EnglishName;
            }
        }

        #endregion

        #region IDataErrorInfo Members

        /// <summary>
        /// Validates the specified column name.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <returns>If there are errors, a message describing the error; <see langword="null"/>, if no errors.</returns>
        protected virtual string Validate(string columnName)
        {
            // The column name is ignored. An error is reported only while no culture exists, for
            // example for an instance with no loc elements before any culture is added.
            if (localizedValues.CultureList.Count == 0)
                return "No culture is defined.";

            return null;
        }

        string IDataErrorInfo.Error
        {
            get
            {
                return this.Validate(null);
            }
        }

        string IDataErrorInfo.this[string columnName]
        {
            get
            {
                return this.Validate(columnName);
            }
        }

        #endregion

        /// <summary>
        /// GetItemProperties returns LocalizedValue's own public properties followed by one
        /// descriptor per culture. The grid therefore shows Name first and then one column per
        /// culture, in CultureList order.
        /// </summary>
        private class LocalizedValueList : SortableBindingList<LocalizedValue>
        {
            /// <summary>
            /// Shared by the constructor, both button handlers, and GetItemProperties. Each change
            /// must be followed by a rebind before the columns reflect it.
            /// </summary>
            internal List<CultureInfo> CultureList = new List<CultureInfo>();

            protected override PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
            {
                List<PropertyDescriptor> result = new List<PropertyDescriptor>();

                foreach (PropertyDescriptor pd in TypeDescriptor.GetProperties(typeof(LocalizedValue)))
                {
                    result.Add(pd);
                }

                foreach (CultureInfo language in CultureList)
                {
                    result.Add(new LocalizedValueDescriptor(language));
                }

                return new PropertyDescriptorCollection(result.ToArray());
            }
        }

        /// <summary>
        /// One grid row: a property name plus its text for each culture.
        /// </summary>
        private class LocalizedValue
        {
            string name;
            /// <summary>
            /// Keys are compared case-insensitively, so "fr-fr" and "fr-FR" address the same entry.
            /// </summary>
            internal Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

            /// <summary>
            /// Marking Name read-only makes the grid's Name column non-editable.
            /// </summary>
            [ReadOnly(true)]
            public string Name
            {
                get { return this.name; }
                set { this.name = value; }
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            /// <summary>
            /// Equality depends only on Name, compared with string.Equals. Two nulls are equal, and
            /// a non-LocalizedValue is never equal. IndexOf in the constructor relies on this.
            /// </summary>
            public override bool Equals(object obj)
            {
                LocalizedValue lv = obj as LocalizedValue;
                if (lv == null)
                    return false;

                if (Name == null)
                    return lv.Name == null;

                return Name.Equals(lv.Name);
            }
        }

        /// <summary>
        /// Exposes one culture as a grid column that reads and writes the row's Values entry keyed
        /// by the culture name.
        /// </summary>
        private class LocalizedValueDescriptor : PropertyDescriptor
        {
            /// <summary>
            /// The culture name becomes the descriptor Name. It serves both as the Values key and
            /// as the column header that ColumnAdded parses.
            /// </summary>
            public LocalizedValueDescriptor(CultureInfo culture) : base(culture.Name, new System.Attribute[0]) { }

            public override bool CanResetValue(object component)
            {
                return true;
            }

            public override Type ComponentType
            {
                get { return typeof(object); }
            }

            public override object GetValue(object component)
            {
                LocalizedValue value = (LocalizedValue)component;
                object result;
                // A culture with no entry yields null, which the grid shows as an empty cell.
                value.Values.TryGetValue(Name, out result);

                return result;
            }

            public override bool IsReadOnly
            {
                get { return false; }
            }

            public override Type PropertyType
            {
                get { return typeof(string); }
            }

            public override void ResetValue(object component)
            {
                LocalizedValue value = (LocalizedValue)component;
                // Reset stores null instead of removing the key, so Commit still writes an element
                // with empty text for this culture.
                value.Values[Name] = null;
            }

            public override void SetValue(object component, object value)
            {
                LocalizedValue lv = (LocalizedValue)component;
                lv.Values[Name] = value;
            }

            public override bool ShouldSerializeValue(object component)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Represents an editor that allows edition of multi-language localized values.
    /// </summary>
    public class InstanceLocalizationEditor : ControlHostEditor
    {
        /// <summary>
        /// The localized namespace URI.
        /// </summary>
        public const string LocalizationNamespaceUri = "http://schemas.vendor.example/patterns/localization/2008/1";

        /// <summary>
        /// The localized namespace prefix.
        /// </summary>
        public const string LocalizationNamespacePrefix = "loc";

        /// <summary>
        /// Built by the Context setter. While it is null, Child returns null and Commit does
        /// nothing.
        /// </summary>
        private InstanceLocalizationControl instanceLocalizationControl;

        /// <summary>
        /// The localization namespace manager.
        /// </summary>
        public static readonly XmlNamespaceManager LocalizationNamespaceManager = new XmlNamespaceManager(new NameTable());

        static InstanceLocalizationEditor()
        {
            LocalizationNamespaceManager.AddNamespace("loc", "http://schemas.vendor.example/patterns/localization/2008/1");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InstanceLocalizationEditor"/> class.
        /// </summary>
        public InstanceLocalizationEditor()
        {
        }

        #region Properties

        private ITypeDescriptorContext context;

        /// <summary>
        /// Gets or sets the context.
        /// </summary>
        /// <value>The context.</value>
        protected override ITypeDescriptorContext Context
        {
            get { return context; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));

                context = value;

                // When the control already exists, it is rebuilt for the new instance with the same
                // entity, so its rows hold that instance's values.
                if (instanceLocalizationControl != null)
                {
                    Instance instance = TypeNameEditor.GetObject<Instance>(context);
                    if (instance != null)
                    {
                        instanceLocalizationControl = new InstanceLocalizationControl(instanceLocalizationControl.Entity, instance);
                        return;
                    }
                }

                // Takes the entity from the context directly, or otherwise from the context's
                // instance. When the context yields an entity, ins stays null and the control
                // loads and commits no instance values.
                Entity entity = TypeNameEditor.GetObject<Entity>(context);
                Instance ins = null;
                if (entity == null)
                {
                    ins = TypeNameEditor.GetObject<Instance>(context);
                    if (ins != null)
                        entity = ins.Entity;
                }

                // The control is built only when the entity has at least one localizable property.
                if (entity != null && HasAnyLocalizableProperties(entity))
                {
                    instanceLocalizationControl = new InstanceLocalizationControl(entity, ins);
                }
            }
        }

        /// <summary>
        /// Gets the tooltip.
        /// </summary>
        /// <value>The tooltip.</value>
        protected override string Tooltip
        {
            get { return "Displays the list of instance localized values for each defined culture."; }
        }

        /// <summary>
        /// Gets the title.
        /// </summary>
        /// <value>The title.</value>
        protected override string Title
        {
            get { return "Localized Values"; }
        }

        /// <summary>
        /// Gets the border style.
        /// </summary>
        /// <value>The border style.</value>
        protected override FormBorderStyle BorderStyle
        {
            get { return FormBorderStyle.SizableToolWindow; }
        }

        /// <summary>
        /// Gets the child control.
        /// </summary>
        /// <value>The child control.</value>
        protected override Control Child
        {
            get { return this.instanceLocalizationControl; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Commits the changes made by the editor.
        /// </summary>
        protected override void Commit()
        {
            // Nothing is written when no control was built for the current context.
            if (this.instanceLocalizationControl == null)
                return;

            this.instanceLocalizationControl.Commit();
        }

        /// <summary>
        /// Determines whether an entity property is localizable.
        /// </summary>
        /// <param name="element">A properties element.</param>
        /// <returns>
        /// <c>true</c> if the proeprty is localizable; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static bool IsLocalizable(XmlElement element)
        {
            if (element == null)
                throw new ArgumentNullException(nameof(element));

            // Reads the localizable attribute in the localization namespace, defaulting to false.
            return XmlUtilities.GetAttribute<bool>(element, "localizable", "http://schemas.vendor.example/patterns/localization/2008/1", false, null);
        }

        /// <summary>
        /// Determines whether a property can be localized.
        /// </summary>
        /// <param name="property">The property.</param>
        /// <returns>
        /// <c>true</c> if the property can be localized; otherwise, <c>false</c>.
        /// </returns>
        public static bool CanBeLocalized(Property property)
        {
            // Null, non-persistent, set, collection-key and large binary properties are rejected
            // before the localizable attribute is read.
            if (property == null || !property.IsPersistent || property.IsSet || property.IsCollectionKey || property.IsBinaryLargeObject)
                return false;

            return XmlUtilities.GetAttribute(property.Element, "localizable", "http://schemas.vendor.example/patterns/localization/2008/1", false);
        }

        /// <summary>
        /// Indicates if the entity has any localizable properties.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>
        /// <see langword="true"/> if this entity has any localizable property; otherwise, <see langword="false"/>.
        /// </returns>
        public static bool HasAnyLocalizableProperties(Entity entity)
        {
            // Returns on the first yielded property, so the enumeration stops early.
            foreach (Property property in GetAllLocalizableProperties(entity))
                return true;

            return false;
        }

        /// <summary>
        /// Enumerate all localizable properties of the entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>The enumeration of localizable properties.</returns>
        public static IEnumerable<Property> GetAllLocalizableProperties(Entity entity)
        {
            // As an iterator, this null check runs only when enumeration begins, not when the
            // method is called.
            if (entity == null)
                throw new ArgumentNullException(nameof(entity));

            foreach (Property property in entity.AllProperties)
            {
                // Metadata properties are skipped. Every other property must pass both
                // CanBeLocalized and IsLocalizable.
                if (property.IsMetaData)
                    continue;

                if (CanBeLocalized(property) && IsLocalizable(property.Element))
                    yield return property;
            }
        }

        #endregion
    }
}
