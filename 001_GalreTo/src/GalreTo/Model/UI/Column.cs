#region Imports

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Xml;

using GalreTo.Model.Common.Naming;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;

#endregion

namespace GalreTo.Model.UI
{
	/// <summary>
	/// Represents a column.
	/// </summary>
    [Category("UI")]
    [DebuggerDisplay("{DisplayName}")]
    public sealed class Column : Node, IDisplayNamedObject, IComparable<Column>, IComparable
    {
        internal const string ElementTagName = "column";

        private int _fieldId;
        private int _nodeId;
        private FieldCollection _fields;
        private bool _isDefault;

        internal Column(Tab parent, int id, XmlElement element)
            : base(parent, id, element)
        {
            Load();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Column"/> class.
        /// </summary>
        public Column()
        {
            this.Fields = new FieldCollection(this);
        }

        /// <summary>
        /// Gets the form.
        /// </summary>
        /// <value>The form.</value>
        [
		Category("Model"),
		Description("Defines this column owning form."), 
		ModelLevel(ModelLevel.Configuration)]
        public Form Form
        {
            get
            {
                if (Tab != null)
                    return Tab.Form;

                return null;
            }
        }

        /// <summary>
        /// Determines if the current node is similar to another node from a different model.
        /// </summary>
        /// <param name="node">A node from a different model.</param>
        /// <returns><b>True</b> if the nodes are similar, otherwise <b>False</b>.</returns>
        public override bool IsEquivalent(Node node)
        {
            Column column = node as Column;

			if (column == null)
				return false;

            // Columns in different models are matched by position in their tab, not by name or
            // content.
            return (Index == column.Index);
        }

        /// <summary>
        /// Provides a hook that allows derived nodes to manage internal collections when a child node is added.
        /// </summary>
        /// <param name="child">The node being added.</param>
        /// <returns>True if the child has been actually added to the current node.</returns>
        protected internal override bool AddingChildNode(Node child)
        {
            Field field = child as Field;

            if (field != null)
            {
                Fields.Add(field);
                return true;
            }

            return base.AddingChildNode(child);
        }

        /// <summary>
        /// Provides a hook that allows derived nodes to manage internal collections when a child node is removed.
        /// </summary>
        /// <param name="child">The node being removed.</param>
        /// <returns>True if the child has been actually removed from the current node.</returns>
        protected internal override bool RemovingChildNode(Node child)
        {
            Field field = child as Field;

            if (field != null)
            {
                Fields.Remove(field);
                return true;
            }

            return base.RemovingChildNode(child);
        }

        /// <summary>
        /// Fields and other child nodes draw ids from separate counters, so adding a non-field
        /// child does not shift field ids.
        /// </summary>
        internal override int GetNextIndex(Node child)
        {
            if (child is Field)
                return _fieldId++;

            return _nodeId++;
        }

        /// <summary>
        /// Provides a hook allowing derived nodes to preload virtual child nodes if any.
        /// </summary>
        protected internal override void EnsureChildNodes()
        {
            base.EnsureChildNodes();

            // Fields are preloaded so the generic child node list sees the same field set as the
            // Fields collection.
            ChildNodes.EnsureChildNodes(Fields);
        }

        /// <summary>
        /// Gets the name of the element representing this node ("entity", "diagram", ...).
        /// </summary>
        /// <value>The name of the element.</value>
        public override string ElementName
        {
            get
            {
                return Column.ElementTagName;
            }
        }

        private void Load()
        {
            this.Fields = new FieldCollection(this);

            // Only element nodes that are design-enabled are read; any other node type is skipped
            // silently.
            foreach (XmlNode innerNode in this.Element)
            {
                XmlElement innerElement = innerNode as XmlElement;

                if (innerElement != null && Project.IsDesignEnabled(this.Project, innerElement))
                {
                    // Elements without an explicit node type are treated as fields.
                    NodeType innerType = GetNodeType(innerElement, NodeType.Field);

                    switch (innerType)
                    {
                        case NodeType.Set:
                        case NodeType.Enumeration:
                        case NodeType.Field:
                            this.AddField(innerElement);
                            break;

                        // Comments and messages are allowed inside a column but produce no field.
                        case NodeType.Comment:
                        case NodeType.XmlComment:
                        case NodeType.Message:
                            break;

                        default:
                            // Any other child element is an error reported with the source line
                            // and the element's own opening tag, without its content.
                            Project.Throw(this.Project, new CodeFluentException(Node.CreateNodeInfo(this, innerElement as IXmlLineInfo), ModelResources.InvalidUIChildNode(Column.ElementTagName, innerElement.Name, innerElement.CloneNode(false).OuterXml)));
                            break;
                    }
                }
            }
			
			this.Fields.Sort();
        }

        private void AddField(XmlElement element)
        {
            Field child = new Field(this, _fieldId++, element);
            this.Fields.Add(child);
        }

        /// <summary>
        /// Name related to this object that should be displayed on a user interface. This might not be the actual name according to the language.
        /// </summary>
        [Browsable(false)]
        public string DisplayName
        {
            get
            {
                return this.ModelId;
            }
        }

        /// <summary>
        /// Gets the index.
        /// </summary>
        /// <value>The index.</value>
        [
		Category("Model"),
		Description("Defines this column index in the owning tab collection."), 
		ModelLevel(ModelLevel.Configuration)]
        public int Index
        {
            get
            {
                // A column not attached to a tab, or no longer present in its tab's columns,
                // reports -1.
                if (Tab == null)
                    return -1;

                int index = 0;

                foreach (Column column in Tab.Columns)
                {
                    if (column == this)
                    {
                        return index;
                    }

                    ++index;
                }

                return -1;
            }
        }

        /// <summary>
        /// Gets the model id of the node.
        /// </summary>
        /// <value>The model id of the node.</value>
        public override string ModelId
        {
            // The model id is the position in the tab, so it changes whenever columns before this
            // one are added, removed or reordered.
            get { return this.Index.ToString(); }
        }

        /// <summary>
        /// Gets the type of the node.
        /// </summary>
        /// <value>The type of the node.</value>
        public override NodeType NodeType
        {
            get { return NodeType.Column; }
        }

        /// <summary>
        /// Gets or sets the fields.
        /// </summary>
        /// <value>The fields.</value>
        [
        Category("Model"),
        Description("Defines a list of child fields for this column."), 
        ModelLevel(ModelLevel.Configuration)]
        public FieldCollection Fields
        {
            get { return _fields; }
            private set { _fields = value; }
        }

        /// <summary>
        /// Gets the tab.
        /// </summary>
        /// <value>The tab.</value>
        [
        Category("Model"),
        Description("Defines the owning tab."), 
        ModelLevel(ModelLevel.Configuration)]
        public Tab Tab
        {
            get
            {
                return ModelParent as Tab;
            }
        }

        /// <summary>
        /// Creates a new column.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="tab">The tab.</param>
        /// <param name="id">The node id.</param>
        /// <returns>A new column.</returns>
        internal static Column Create(Project project, Tab tab, int id)
        {
            if (project == null)
                throw new ArgumentNullException("project");

            if (tab == null)
                throw new ArgumentNullException("tab");

            XmlElement element = project.Element.OwnerDocument.CreateElement(GalreTo.Model.Common.Constants.CodeFluentNamespacePrefix, Column.ElementTagName, GalreTo.Model.Common.Constants.CodeFluentNamespaceUri);

            return new Column(tab, id, element);
        }

        /// <summary>
        /// Creates a default column not existing in the store.
        /// </summary>
        /// <param name="tab">The tab.</param>
        /// <returns>
        /// A column.
        /// </returns>
        internal static Column CreateDefaultColumn(Tab tab, bool createFields, bool createInheritedFields)
        {
            if (tab == null)
                throw new ArgumentNullException("tab");

            XmlElement element = tab.Element.OwnerDocument.CreateElement(GalreTo.Model.Common.Constants.CodeFluentNamespacePrefix, Column.ElementTagName, GalreTo.Model.Common.Constants.CodeFluentNamespaceUri);

            if (createFields)
            {
                // Tracks names already emitted, case-insensitively under the current culture, so
                // an ascendant property whose name matches a property of the entity itself or of a
                // nearer ascendant is skipped rather than producing a second field element.
                DistinctDictionary<string> alreadyHere = new DistinctDictionary<string>(StringComparer.CurrentCultureIgnoreCase);

                if(tab.Form.Entity != null)
                {
                    foreach (Property p in tab.Form.Entity.Properties)
                    {
                        if (p.MustAutoGenerateField)
                        {
                            XmlElement columnElement;

                            try
                            {
                                // The property name becomes the element name, so a name that is
                                // not a valid XML name makes CreateElement throw; that
                                // XmlException is wrapped with the owning entity so the model
                                // error points at the property.
                                columnElement = tab.Element.OwnerDocument.CreateElement(p.Name);
                            }
                            catch (XmlException e)
                            {
                                throw new CodeFluentException(p, ModelResources.InvalidName(Column.ElementTagName, p.Name, p.Entity.ClrFullTypeName), e);
                            }

                            // Every generated field is marked inheritable so derived entities'
                            // default columns can pick it up through Merge.
                            XmlUtilities.SetAttribute(columnElement, "inheritable", true.ToString().ToLowerInvariant());
                            element.AppendChild(columnElement);

                            alreadyHere.Add(p.Name);
                        }
                    }

                    // Ascendants are visited after the entity's own properties, so a property
                    // declared on the entity wins over an inherited one of the same name; among
                    // ascendants the first one enumerated wins.
                    if (createInheritedFields)
                    {
                        foreach (Entity ascendant in tab.Form.Entity.Ascendants)
                        {
                            foreach (Property p in ascendant.Properties)
                            {
                                if (p.MustAutoGenerateField && !alreadyHere.Contains(p.Name))
                                {
                                    XmlElement columnElement;

                                    try
                                    {
                                        columnElement = tab.Element.OwnerDocument.CreateElement(p.Name);
                                    }
                                    catch (XmlException e)
                                    {
                                        throw new CodeFluentException(p, ModelResources.InvalidName(Column.ElementTagName, p.Name, p.Entity.ClrFullTypeName), e);
                                    }

                                    XmlUtilities.SetAttribute(columnElement, "inheritable", true.ToString().ToLowerInvariant());
                                    element.AppendChild(columnElement);

                                    alreadyHere.Add(p.Name);
                                }
                            }
                        }
                    }
                }
                else if(tab.Form.Method != null)
                {
                    foreach (Code.MethodParameter parameter in tab.Form.Method.Parameters)
                    {
                        if (parameter.MustAutoGenerateField)
                        {
                            XmlElement columnElement;

                            try
                            {
                                // Parameter names are used as element names here too; an invalid
                                // name is reported against the parameter and the entity owning its
                                // method.
                                columnElement = tab.Element.OwnerDocument.CreateElement(parameter.Name);
                            }
                            catch (XmlException e)
                            {
                                throw new CodeFluentException(parameter, ModelResources.InvalidParameterName(Column.ElementTagName, parameter.Name, parameter.Method.Entity.ClrFullTypeName), e);
                            }

                            XmlUtilities.SetAttribute(columnElement, "inheritable", true.ToString().ToLowerInvariant());
                            element.AppendChild(columnElement);

                            alreadyHere.Add(parameter.Name);
                        }
                    }
                }
                else if(tab.Form.View != null)
                {
                    foreach (ViewProperty p in tab.Form.View.Properties)
                    {
                        if (p.MustAutoGenerateField)
                        {
                            XmlElement columnElement;

                            try
                            {
                                columnElement = tab.Element.OwnerDocument.CreateElement(p.Name);
                            }
                            catch (XmlException e)
                            {
                                throw new CodeFluentException(p, ModelResources.InvalidName(Column.ElementTagName, p.Name, p.Entity.ClrFullTypeName), e);
                            }

                            XmlUtilities.SetAttribute(columnElement, "inheritable", true.ToString().ToLowerInvariant());
                            element.AppendChild(columnElement);

                            alreadyHere.Add(p.Name);
                        }
                    }
                }
            }

            tab.Element.AppendChild(element);

            // The default column always takes node id 0 and is appended to the tab element, so it
            // is written into the project document even though it is flagged as not existing in
            // the store.
            return new Column(tab, 0, element) { IsDefault = true };
        }

        /// <summary>
        /// Determines if this column is the default column. The default column is automatically generated and cannot be deleted.
        /// </summary>
        [
        Category("Model"),
        Description("Determines if this column is the default column. The default column is automatically generated and cannot be deleted."),
        DisplayName("Default"),
        ModelLevel(ModelLevel.Configuration)]
        public bool IsDefault
        {
            get { return _isDefault; }
            private set { _isDefault = value; }
        }

        /// <summary>
        /// Gets or sets the column sort order.
        /// </summary>
        /// <value>The column sort order.</value>
        [
        Category("Model"),
        Description("Defines this column sort order in the declaring collection."),
        DisplayName("Sort Order"),
        ModelValue(DefaultValuePath = "Index"), 
        ModelLevel(ModelLevel.Configuration)]
        public int SortOrder
        {
            // Defaults to the column's position in its tab; for example the third column with no
            // sortOrder attribute sorts as 2.
            get { return XmlUtilities.GetAttribute<int>(this.Element, "sortOrder", this.Index, CultureInfo.CurrentCulture); }
            set { XmlUtilities.SetAttribute(this.Element, "sortOrder", value.ToString()); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Column"/> is inheritable.
        /// </summary>
        /// <value><c>true</c> if inheritable; otherwise, <c>false</c>.</value>
        [
        Category("Model"),
        Description("Determines if this column is automatically used by derived entities."),
        DisplayName("Inheritable"),
        ModelValue(true),
        ModelLevel(ModelLevel.Configuration)]
        public bool IsInheritable
        {
            get { return XmlUtilities.GetAttribute(this.Element, "inheritable", true); }
            set { XmlUtilities.SetAttribute(this.Element, "inheritable", value.ToString().ToLowerInvariant()); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Column"/> inherits members from a base tab if any.
        /// </summary>
        /// <value>
        ///   <c>true</c> if inherits; otherwise, <c>false</c>.
        /// </value>
        [
        Category("Model"),
        Description("Determines if this column inherits information from base entities tabs."),
        DisplayName("Inherits"),
        ModelValue(true),
        ModelLevel(ModelLevel.Configuration)]
        public bool Inherits
        {
            get { return XmlUtilities.GetAttribute(this.Element, "inherits", true); }
            set { XmlUtilities.SetAttribute(this.Element, "inherits", value.ToString().ToLowerInvariant()); }
        }

        /// <summary>
        /// Merges this column according to the given column.
        /// </summary>
        /// <param name="column">The content column.</param>
        public void Merge(Column column)
        {
            if (column == null)
                throw new ArgumentNullException("column");

            if (column == this)
                return;

            // A non-inheritable source contributes nothing at all, neither fields nor attributes
            // nor messages.
            if (!column.IsInheritable)
                return;

            foreach (Field field in column.Fields)
            {
                if (field.IsInheritable)
                {
                    // Fields are matched by name: a missing one is copied in at the end with id
                    // equal to the current field count, while an existing one is merged only when
                    // it opts in through Inherits.
                    Field newField = this.Fields[field.Name];

                    if (newField == null)
                    {
                        newField = field.CopyTo(this, this.Fields.Count);
                        this.Fields.Add(newField);
                    }
                    else
                    {
                        if (newField.Inherits)
                        {
                            newField.Merge(field);
                        }
                    }
                }
            }

            // Attributes and messages are taken from the source only when this column inherits;
            // fields are merged regardless of this flag.
            if (this.Inherits)
            {
                XmlUtilities.MergeAttributes(column.Element, this.Element);
                column.Messages.Copy(this, this.Messages, true);
            }
        }

        /// <summary>
        /// Creates a copy of this node.
        /// </summary>
        /// <param name="tab">The new parent tab of the copied node.</param>
        /// <param name="index">The new node id.</param>
        /// <returns>The copied node.</returns>
        public Column CopyTo(Tab tab, int index)
        {
            if (tab == null)
                throw new ArgumentNullException("tab");

            // Only the element itself is cloned, without children; fields come across through
            // Merge, which copies just the inheritable ones.
            XmlElement element = (XmlElement)this.Element.CloneNode(false);
            tab.Element.AppendChild(element);

            Column newColumn = new Column(tab, index, element);
            // Because the copy goes through Merge, copying a non-inheritable column yields an
            // empty column with no copied attributes.
            newColumn.Merge(this);

            return newColumn;
        }

        #region IComparable<Column> Members
		
		int IComparable.CompareTo(object obj)
		{
			if (ReferenceEquals(obj, null))
				throw new ArgumentNullException("obj");
			
			Column column = obj as Column;
			
			if (ReferenceEquals(column, null))
				throw new ArgumentException(null, "obj");
			
			return CompareTo(column);
		}
		
        /// <summary>
        /// Compares the current instance with another column of the same type and returns an integer that indicates whether the current instance precedes, follows, or occurs in the same position in the sort order as the other column.
        /// </summary>
        /// <param name="p">A column to compare with this instance.</param>
        /// <returns>
        /// A 32-bit signed integer that indicates whether the current instance precedes, follows, or occurs in the same position in the sort order as the other column. The return value has these meanings:
        /// <list type="table">
        /// <listheader>
        /// <term>Value</term>
        /// <description>Meaning</description>
        /// </listheader>
        /// <item>
        /// <term>Less than zero</term>
        /// <description>This instance precedes <paramref name="p"/> in the sort order.</description>
        /// </item>
        /// <item>
        /// <term>Zero</term>
        /// <description>This instance occurs in the same position in the sort order as <paramref name="p"/>.</description>
        /// </item>
        /// <item>
        /// <term>Greater than zero</term>
        /// <description>This instance follows <paramref name="p"/> in the sort order.</description>
        /// </item>
        /// </list>
        /// </returns>
        public int CompareTo(Column p)
        {
            if (p == null)
                throw new ArgumentNullException("p");

            // Columns from tabs with different names compare as equal, so sorting only orders
            // columns within one tab and leaves cross-tab order to the sort itself. This
            // dereferences Tab, so both columns must have a parent tab.
            if (this.Tab.Name != p.Tab.Name)
                return 0; // columns depending on a different tab => equals!

            // SortOrder falls back to Index when no sortOrder attribute is set, so unconfigured
            // columns keep their position in the tab.
            return this.SortOrder.CompareTo(p.SortOrder);
        }

        #endregion
    }
}
