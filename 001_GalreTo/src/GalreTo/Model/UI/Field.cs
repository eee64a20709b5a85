/*
 * Models one field of a UI column as a node backed by an XML element. Flags, name and sort order
 * are read from and written to attributes on that element, and Renderer children are loaded from
 * its child elements. The field lazily finds the typed object it is bound to by searching the
 * owning form's entity, views, method parameters and view by name. It caches that result and marks
 * the matching renderers as built in. Renaming clears the cache and those renderers so the next
 * access rebinds. Static helpers build fields from packed order-path strings, creating missing
 * forms, tabs and columns along the way.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Common;
using GalreTo.Model.Code;
using GalreTo.Model.Common.Naming;
using System.ComponentModel;
using GalreTo.Model.Common.Design;
using System.Globalization;
using System.Diagnostics;
using System.Collections;
using SytaRa.License;
using System.Reflection;

namespace GalreTo.Model.UI
{
    /// <summary>
    /// Fields are keyed by name: Key, DisplayName and ModelId all return Name, so a rename is also
    /// a key change reported through OnKeyChanged.
    /// </summary>
    [Category("UI")]
    [DebuggerDisplay("{DisplayName}")]
    public sealed class Field : KeyNode<string>, IDisplayNamedObject, IEditableNamedObject, INamedObject, IComparable<Field>, IProjectNode, IComparable, IRendererCollectionNode
    {
        internal const string XmlElementName = "field";

        /// <summary>
        /// Cached name; null means it has not been read yet, and the Name getter fills it on first
        /// access.
        /// </summary>
        private string name;
        /// <summary>
        /// Child index counters: renderersCount numbers Renderer children both while loading from
        /// XML and in GetNextIndex, while rendererCount numbers any other child passed to
        /// GetNextIndex.
        /// </summary>
        private int rendererCount;
        private int renderersCount;

        // resolved for performance
        private ITypedObject typedObject;

        /// <summary>
        /// Replaced by a new collection each time LoadChildNodes runs, and tagged through
        /// SetBuiltIn once the typed object is resolved.
        /// </summary>
        private RendererCollection renderers;

        /// <summary>
        /// Binds to an existing element and reads its Renderer children at once, so the element
        /// must already hold them.
        /// </summary>
        internal Field(Column parent, int index, XmlElement element) : base(parent, index, element)
        {
            LoadChildNodes();
        }

        /// <summary>
        /// Seeds the name from a Handler value instead of an element attribute, starts with an
        /// empty renderer collection and refreshes unique ids, without reading any child elements.
        /// </summary>
        public Field()
        {
            this.name = Handler.GetValue<string>(123, Assembly.GetExecutingAssembly());

            this.renderers = new RendererCollection(this);

            RecomputeUniqueIds();
        }

        /// <summary>
        /// Starts from a fresh renderer collection, so calling this again discards renderers loaded
        /// earlier. Non-element nodes and elements rejected by Project.IsDesignEnabled are skipped;
        /// Renderer elements take sequential indexes from renderersCount.
        /// </summary>
        protected internal override void LoadChildNodes()
        {
            this.renderers = new RendererCollection(this);

            foreach (XmlNode node in this.Element)
            {
                XmlElement childElement = node as XmlElement;
                if (childElement == null)
                    continue;

                if (!Project.IsDesignEnabled(Project, childElement))
                    continue;

                NodeType nodeType = Node.GetNodeType(childElement, NodeType.Undefined);
                switch (nodeType)
                {
                    case NodeType.Renderer:
                        AddRenderersNode(childElement, this.renderersCount++);
                        break;

                    case NodeType.Condition:
                    case NodeType.Undefined:
                        // don't do anything on undefined nodes here, need to be treated by engines (custom designer schemas)
                        break;
                    
                    // Any other node type goes to Project.Throw with the element's position and a
                    // shallow clone of its markup, so the message shows the tag and attributes but
                    // not its children.
                    default:
                        Project.Throw(Project, new CodeFluentException(Node.CreateNodeInfo(this, childElement as IXmlLineInfo), UIResources.GetString(Handler.GetValue<string>(1968, Assembly.GetExecutingAssembly()), childElement.Name, childElement.CloneNode(false).OuterXml)));
                        break;
                }
            }
        }
        /// <summary>
        /// The renderer joins this field's collection before its own children load, so it is
        /// already attached while they load.
        /// </summary>
        private void AddRenderersNode(XmlElement nodeElement, int nodeIndex)
        {
            Renderer child = new Renderer(this, nodeIndex, nodeElement);
            this.renderers.Add(child);
            child.LoadChildNodes();
        }

        /// <summary>
        /// Renderers added through the generic child API go into Renderers, which also triggers
        /// typed-object resolution; other node kinds use the base handling.
        /// </summary>
        protected internal override bool AddingChildNode(Node child)
        {
            Renderer asRenderer = child as Renderer;
            if (asRenderer != null)
            {
                Renderers.Add(asRenderer);
                return true;
            }

            return base.AddingChildNode(child);
        }

        /// <summary>
        /// The result tells whether the renderer was actually present in the collection.
        /// </summary>
        protected internal override bool RemovingChildNode(Node child)
        {
            Renderer asRenderer = child as Renderer;
            if (asRenderer != null)
            {
                return Renderers.Remove(asRenderer);
            }

            return base.RemovingChildNode(child);
        }

        /// <summary>
        /// Renderers draw from the same counter LoadChildNodes uses, so added renderers continue
        /// after loaded ones; every other child kind uses the separate counter.
        /// </summary>
        internal override int GetNextIndex(Node child)
        {
            if (child is Renderer)
                return this.renderersCount++;

            return this.rendererCount++;
        }

        /// <summary>
        /// Base children are ensured first, then renderers; reading Renderers here also resolves
        /// the typed object.
        /// </summary>
        protected internal override void EnsureChildNodes()
        {
            base.EnsureChildNodes();

            ChildNodes.EnsureChildNodes(Renderers);
        }

        public override string Key
        {
            get
            {
                return Name;
            }
        }

        public override string ElementName
        {
            get
            {
                return XmlElementName;
            }
        }

        [Category("Document Object Model")]
        public string DisplayName
        {
            get
            {
                return Name;
            }
        }

        public override string ModelId
        {
            get
            {
                return Name;
            }
        }

        public override NodeType NodeType
        {
            get
            {
                return NodeType.Field;
            }
        }

        /// <summary>
        /// A missing attribute reads as true. The setter writes lowercase "true"/"false", matching
        /// XML boolean spelling.
        /// </summary>
        [DisplayName("Show Label")]
        [ModelValue(true, NodeName = "showLabel")]
        [ModelLevel(ModelLevel.GeneratorFramework)]
        [Category("Model")]
        [Description("Determines if this field will use its label (name) or not.")]
        public bool MustShowLabel
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "showLabel", true);
            }

            set
            {
                XmlUtilities.SetAttribute((XmlNode) Element, "showLabel", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// A missing attribute reads as false.
        /// </summary>
        [Category("Model")]
        public override bool IsAutoGenerated
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "autoGenerated", false);
            }
            set
            {
                XmlUtilities.SetAttribute((XmlNode) Element, "autoGenerated", value.ToString().ToLowerInvariant());
            }
        }

        [Category("UI")]
        [Description("Defines a list of child renderers for this field.")]
        [ModelLevel(ModelLevel.GeneratorFramework)]
        public RendererCollection Renderers
        {
            // Resolving the typed object on every read ensures built-in renderers are tagged
            // before callers enumerate the collection.
            get
            {
                EnsureTypedObject();

                return this.renderers;
            }
        }

        [ModelLevel(ModelLevel.GeneratorFramework)]
        [Category("Model")]
        [Description("Defines the field name.")]
        public string Name
        {
            // The attribute read through Handler.GetValue(2802) is used when Nullify leaves it
            // non-empty; otherwise the element's local name is used, matching the free-syntax
            // writing in WriteStartElement. Unique ids are recomputed once the name is known.
            get
            {
                if (this.name == null)
                {
                    this.name = ConvertUtilities.Nullify(
                        XmlUtilities.GetAttribute(Element, Handler.GetValue<string>(2802, Assembly.GetExecutingAssembly()), (string)null), true);

                    if (this.name == null)
                        this.name = Element.LocalName;

                    RecomputeUniqueIds();
                }
                
                return this.name;
            }

            set
            {
                // Comparing through the getter forces the lazy load first, so assigning the
                // current name is a no-op that raises no events.
                if (Name == value)
                    return;

                // The reserved undefined name is rejected regardless of case, before the
                // null-or-empty check.
                if (String.Compare(Node.UndefinedName, value, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    throw new CodeFluentException(
                                  UIResources.GetString(Handler.GetValue<string>(2986, Assembly.GetExecutingAssembly()), Node.UndefinedName)
                        );
                }

                if (string.IsNullOrEmpty(value))
                    throw new ArgumentNullException(Handler.GetValue<string>(2802, Assembly.GetExecutingAssembly()), UIResources.GetString(Handler.GetValue<string>(1262, Assembly.GetExecutingAssembly()))
                        );

                // The typed object bound to the old name is dropped before ids and the attribute
                // are updated, so the next TypedObject access resolves against the new name.
                string oldName = name;
                this.name = ConvertUtilities.Nullify(value, true);
                ResetRenderers(); //otherwise we won't have the correct typedObject associated with renderers when renaming renderers and changing the field name
                RecomputeUniqueIds();

                XmlUtilities.SetAttribute((XmlNode) Element, Handler.GetValue<string>(2802, Assembly.GetExecutingAssembly()), this.name);

                // Key-change and property-change notifications come after the attribute write and
                // receive the previous cached name.
                if (oldName != value)
                {
                    OnKeyChanged(oldName);
                    OnPropertyChanged(Handler.GetValue<string>(2255, Assembly.GetExecutingAssembly()));
                }
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        [ModelValue(null)]
        public string RendererName
        {
            // An empty or missing attribute reads as null; the setter writes the value as given.
            get
            {
                return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "rendererName", (string)null), true);
            }
            set
            {
                XmlUtilities.SetAttribute((XmlNode) Element, "rendererName", value);
            }
        }

        [Description("Defines this field owner column.")]
        [ModelLevel(ModelLevel.GeneratorFramework)]
        [Category("Model")]
        public Column Column
        {
            // The loading constructor receives a Column as parent, which this cast relies on.
            get
            {
                return (Column)ModelParent;
            }
        }

        [Description("Defines this field index in the owning column collection.")]
        [ModelLevel(ModelLevel.GeneratorFramework)]
        [Category("Model")]
        public int Index
        {
            // Linear search by reference through the column's Fields, so the cost grows with
            // column size. It returns -1 when there is no column or the field is not listed; the
            // third field in its column returns 2.
            get
            {
                if (Column == null)
                    return -1;

                int index = 0;
                foreach (Field item in Column.Fields)
                {
                    if (object.ReferenceEquals(item, this))
                        return index;

                    ++index;
                }

                return -1;
            }
        }

        /// <summary>
        /// Splits a path segment into an order number and an optional extra value. This happens
        /// only if the first Handler-supplied character appears after position 0 and the second
        /// appears after it. The text between them becomes unknown, and only the text before the
        /// first character is parsed. Text that does not parse gives order -1.
        /// </summary>
        private static void PathToOrder(string path, out int order, out string unknown)
        {
            unknown = null;

            int startIndex = path.IndexOf((char) Handler.GetValue<int>(83, Assembly.GetExecutingAssembly()));
            if (startIndex > 0)
            {
                int endIndex = path.IndexOf((char) Handler.GetValue<int>(23, Assembly.GetExecutingAssembly()), startIndex);
                if (endIndex > startIndex)
                {
                    unknown = path.Substring(startIndex + 1, endIndex - startIndex - 1);
                    path = path.Substring(0, startIndex);
                }
            }

            order = ConvertUtilities.ToInt32(path, -1);
        }

        /// <summary>
        /// Each entry of the list is split on a second separator and read from the end: order (with
        /// optional extra), column index, tab name, form name. For parts [F, T, 1, 5] the field
        /// goes to column 1 of tab T in form F with order 5. A single part gives only the order,
        /// with column 0 and default-named tab and form.
        /// </summary>
        internal static FieldCollection LoadFieldsFromUIOrderPaths(ITypedObject type, string uiOrderPaths)
        {
            // The returned collection has no owner; each field is also added to its real column.
            var fields = new FieldCollection(null);

            // Null input returns an empty collection and creates nothing.
            if (uiOrderPaths == null)
                return fields;

            foreach (string uiOrderPath in ConvertUtilities.SplitToList(uiOrderPaths, (char) Handler.GetValue<int>(2903, Assembly.GetExecutingAssembly())))
            {
                string[] parts = uiOrderPath.Split((char) Handler.GetValue<int>(3439, Assembly.GetExecutingAssembly()));

                string column = parts[parts.Length - 1];

                int order;
                string unknown;
                PathToOrder(column, out order, out unknown);

                int columnIndex = 0;

                string tabName = null;
                string formName = null;

                if (parts.Length > 1)
                    columnIndex = ConvertUtilities.ToInt32(parts[parts.Length - 2], 0);

                if (parts.Length > 2)
                    tabName = parts[parts.Length - 3].Trim();

                // A missing or blank tab name and a missing or blank form name both fall back to
                // the same Handler-supplied default.
                if (String.IsNullOrEmpty(tabName))
                    tabName = Handler.GetValue<string>(2761, Assembly.GetExecutingAssembly());

                if (parts.Length > 3)
                    formName = parts[parts.Length - 4].Trim();

                if (String.IsNullOrEmpty(formName))
                    formName = Handler.GetValue<string>(2761, Assembly.GetExecutingAssembly());

                // Missing forms and tabs are created at the end of their collections and added, so
                // later entries with the same names reuse them.
                Form form = type.Entity.Forms[formName];
                if (form == null)
                {
                    form = Form.Create(((IProjectNode)type).Project, type.Entity, type.Entity.Forms.Count, formName);
                    type.Entity.Forms.Add(form);
                }

                Tab tab = form.Tabs[tabName];
                if (tab == null)
                {
                    tab = Tab.Create(((IProjectNode)type).Project, form, form.Tabs.Count, tabName);
                    form.Tabs.Add(tab);
                }

                // Pads the tab until columnIndex exists. With 1 column and columnIndex 2, dif is 2
                // and two columns are appended. An empty tab first gets a default column, then
                // plain columns. An index already in range adds nothing.
                int dif = columnIndex - tab.Columns.Count + 1;
                for (int i = 0; i < dif; ++i)
                {
                    Column col;

                    if (tab.Columns.Count == 0)
                    {
                        col = Column.CreateDefaultColumn(tab, tab.AutoGenerateFields, tab.AutoGenerateInheritedFields);
                    }
                    else
                    {
                        col = Column.Create(((IProjectNode)type).Project, tab, tab.Columns.Count);
                    }

                    tab.Columns.Add(col);
                }

                Column toCol = tab.Columns[columnIndex];

                // The field is named after the typed object and joins the column before SortOrder
                // is set, so the order is written to the new element's attribute.
                Field field = CreateFieldUnsafe(toCol, toCol.Fields.Count, ((INamedObject)type).Name, unknown);
                toCol.Fields.Add(field);
                field.SortOrder = order;
                fields.Add(field);
            }

            return fields;
        }

        /// <summary>
        /// Creates a new element in the column's document and sets the name, the extra value and a
        /// false flag on it, then wraps it in a Field. Unlike CopyTo, it does not append the
        /// element to the column's XML; callers add the Field to the column's Fields.
        /// </summary>
        internal static Field CreateFieldUnsafe(Column column, int index, string name, string unknown)
        {
            if (column == null)
                throw new ArgumentNullException(Handler.GetValue<string>(1712, Assembly.GetExecutingAssembly()));

            if (name == null)
                throw new ArgumentNullException(Handler.GetValue<string>(2802, Assembly.GetExecutingAssembly()));

            XmlElement fieldElement = column.Element.OwnerDocument.CreateElement(Handler.GetValue<string>(1439, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(3208, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(3245, Assembly.GetExecutingAssembly()));
            XmlUtilities.SetAttribute((XmlNode) fieldElement, Handler.GetValue<string>(2802, Assembly.GetExecutingAssembly()), name);
            XmlUtilities.SetAttribute((XmlNode) fieldElement, Handler.GetValue<string>(1983, Assembly.GetExecutingAssembly()), unknown);
            XmlUtilities.SetAttribute((XmlNode) fieldElement, Handler.GetValue<string>(834, Assembly.GetExecutingAssembly()), false.ToString());
            
            return new Field(column, index, fieldElement);
        }        

        [Description("Defines this field bound typed object.")]
        [ModelLevel(ModelLevel.GeneratorFramework)]
        [Category("Model")]
        public ITypedObject TypedObject
        {
            // Resolved on first access. Without a column, tab or form the value stays null, and
            // the lookup is retried on every access.
            get
            {
                EnsureTypedObject();

                return this.typedObject;
            }
        }

        /// <summary>
        /// Removes only renderers whose BuiltInParent is the current typed object, keeping those
        /// declared in the model, then clears the cache. It does nothing if nothing was resolved
        /// yet.
        /// </summary>
        private void ResetRenderers()
        {
            if (this.typedObject == null)
                return;

            List<Renderer> list = new List<Renderer>();

            foreach (Renderer renderer in this.renderers)
            {
                if (object.ReferenceEquals(renderer.BuiltInParent, this.typedObject))
                {
                    list.Add(renderer);
                }
            }

            this.renderers.RemoveRange(list);

            this.typedObject = null;
        }

        /// <summary>
        /// After a successful lookup the renderer collection receives the typed object through
        /// SetBuiltIn; a failed lookup leaves both unchanged.
        /// </summary>
        private void EnsureTypedObject()
        {
            if (this.typedObject != null)
                return;

            SetTypedObject();

            if (this.typedObject != null)
                this.renderers.SetBuiltIn(this.typedObject);
        }

        /// <summary>
        /// Repeated names from the candidate sequence are collapsed through DistinctDictionary.
        /// </summary>
        internal static IEnumerable<string> GetAllValueMembers(Form form)
        {
            return new DistinctDictionary<string>(GetValueMembers(form));
        }

        /// <summary>
        /// Yields names lazily in this order: entity AllProperties, each ascendant's default-view
        /// properties, every entity view, the form's view, then method parameters. Duplicates are
        /// left to the caller, and the order differs from the lookup order in GetTypedObject.
        /// </summary>
        private static IEnumerable<string> GetValueMembers(Form form)
        {
            Entity entSource = form.Entity;

            if (entSource != null)
            {
                foreach (Property prop in entSource.AllProperties)
                {
                    yield return prop.Name;
                }
                foreach (Entity ent in entSource.Ascendants)
                {
                    if (ent.DefaultView != null)
                    {
                        foreach (ViewProperty prop in ent.DefaultView.Properties)
                        {
                            yield return prop.Name;
                        }
                    }
                }
                foreach (View view in entSource.Views)
                {
                    foreach (ViewProperty prop in view.Properties)
                    {
                        yield return prop.Name;
                    }
                }
            }

            View viewSource = form.View;

            if (viewSource != null)
            {
                foreach (ViewProperty param in viewSource.Properties)
                {
                    yield return param.Name;
                }
            }

            Method methodSource = form.Method;

            if (methodSource != null)
            {
                foreach (MethodParameter param in methodSource.Parameters)
                {
                    yield return param.Name;
                }
            }
        }        

        /// <summary>
        /// If any link of column, tab and form is missing, the cache is left null without an error.
        /// </summary>
        private void SetTypedObject()
        {
            if (this.Column == null || this.Column.Tab == null || this.Column.Tab.Form == null)
                return;

            this.typedObject = GetTypedObject(Column.Tab.Form, this.Name);
        }

        /// <summary>
        /// The first match wins, in this order: the entity's own Properties, AllProperties, the
        /// entity default view, each ascendant's default view, non-default entity views, method
        /// parameters, then the form view. Nothing matching gives null. The default view is skipped
        /// in the views loop because it was already searched.
        /// </summary>
        internal static ITypedObject GetTypedObject(Form form, string name)
        {
            Entity entSource = form.Entity;
            if (entSource != null)
            {
                ITypedObject to = entSource.Properties[name];
                if (to != null)
                    return to;

                to = entSource.AllProperties[name];
                if (to != null)
                    return to;

                if (entSource.DefaultView != null)
                {
                    to = entSource.DefaultView.Properties[name];
                    if (to != null)
                        return to;
                }

                foreach (Entity ent in entSource.Ascendants)
                {
                    if (ent.DefaultView != null)
                    {
                        to = ent.DefaultView.Properties[name];
                        if (to != null)
                            return to;
                    }
                }

                foreach (View view in entSource.Views)
                {
                    if (!view.IsDefault)
                    {
                        to = view.Properties[name];
                        if (to != null)
                            return to;
                    }
                }
            }

            Method methodSource = form.Method;
            if (methodSource != null)
            {
                ITypedObject to = methodSource.Parameters[name];
                if (to != null)
                    return to;
            }

            View viewSource = form.View;
            if (viewSource != null)
            {
                ITypedObject to = viewSource.Properties[name];
                if (to != null)
                    return to;
            }

            return null;
        }

        [Description("Defines this field sort order in the declaring collection.")]
        [ModelLevel(ModelLevel.GeneratorFramework)]
        [Category("Model")]
        [ModelValue(DefaultValuePath = "ModelIndex")]
        [DisplayName("Sort Order")]
        public int SortOrder
        {
            // A missing attribute falls back to ModelIndex; a stored value is parsed with the
            // current culture.
            get
            {
                return XmlUtilities.GetAttribute(Element, "sortOrder", ModelIndex, CultureInfo.CurrentCulture);
            }
            set
            {
                XmlUtilities.SetAttribute((XmlNode) Element, "sortOrder", value.ToString());
            }
        }

        [Description("Determines if this field is automatically used by derived entities.")]
        [ModelLevel(ModelLevel.GeneratorFramework)]
        [Category("Model")]
        [ModelValue(true)]
        [DisplayName("Inheritable")]
        public bool IsInheritable
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "inheritable", true);
            }
            set
            {
                XmlUtilities.SetAttribute((XmlNode) Element, "inheritable", value.ToString().ToLowerInvariant());
            }
        }

        [Description("Determines if this field is read only when displayed in user interfaces.")]
        [ModelLevel(ModelLevel.GeneratorFramework)]
        [Category("UI")]
        [ModelValue(false)]
        [DisplayName("Read Only")]
        public bool IsReadOnly
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "readOnly", false);
            }
            set
            {
                XmlUtilities.SetAttribute((XmlNode) Element, "readOnly", value.ToString().ToLowerInvariant());
            }
        }

        [Description("Determines if this fied is mandatory when used in user interfaces.")]
        [ModelLevel(ModelLevel.GeneratorFramework)]
        [Category("UI")]
        [ModelValue(false)]
        [DisplayName("Required")]
        public bool IsRequired
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "required", false);
            }
            set
            {
                XmlUtilities.SetAttribute((XmlNode) Element, "required", value.ToString().ToLowerInvariant());
            }
        }

        [Description("Determines if this zone inherits information from base entities zones.")]
        [ModelLevel(ModelLevel.GeneratorFramework)]
        [Category("Model")]
        [ModelValue(true)]
        public bool Inherits
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "inherits", true);
            }
            set
            {
                XmlUtilities.SetAttribute((XmlNode) Element, "inherits", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// A bound typed object decides; only unbound fields use the base value.
        /// </summary>
        public override bool UIEnabled
        {
            get
            {
                if (TypedObject != null)
                    return TypedObject.UIEnabled;

                return base.UIEnabled;
            }
        }

        /// <summary>
        /// Null throws; merging with itself or with a non-inheritable field does nothing.
        /// Otherwise, only when this field inherits, the two elements' attributes are merged with
        /// no excluded names. The source field's messages are then copied into this field's
        /// Messages.
        /// </summary>
        public void Merge(Field field)
        {
            if (field == null)
                throw new ArgumentNullException(Handler.GetValue<string>(3208, Assembly.GetExecutingAssembly()));

            if (object.ReferenceEquals(field, this))
                return;

            if (field.IsInheritable == false)
                return;

            if (Inherits)
            {
                XmlUtilities.MergeAttributes((XmlNode)field.Element, this.Element, new string[0]);

                field.Messages.Copy(this, Messages, true);
            }
        }

        /// <summary>
        /// The shallow clone leaves out renderers and other child elements. The clone is appended
        /// to the target column's XML, wrapped and merged from this field. The returned Field is
        /// not added to column.Fields here.
        /// </summary>
        public Field CopyTo(Column column, int index)
        {
            if (column == null)
                throw new ArgumentNullException(Handler.GetValue<string>(1712, Assembly.GetExecutingAssembly()));

            XmlElement element = (XmlElement) Element.CloneNode(false);
            column.Element.AppendChild(element);

            Field child = new Field(column, index, element);
            child.Merge(this);
            return child;
        }

        /// <summary>
        /// The non-generic form accepts only a Field; null or any other type throws.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            if (object.ReferenceEquals(obj, null))
                throw new ArgumentNullException(Handler.GetValue<string>(439, Assembly.GetExecutingAssembly()));

            Field child = obj as Field;
            if (object.ReferenceEquals(child, null))
                throw new ArgumentException(null, Handler.GetValue<string>(439, Assembly.GetExecutingAssembly()));

            return CompareTo(child);
        }

        /// <summary>
        /// Fields in different columns compare as equal (0), so sorting orders by SortOrder only
        /// within one column. For SortOrder 3 against 7 in the same column, the result is negative.
        /// </summary>
        public int CompareTo(Field p)
        {
            if (p == null)
                throw new ArgumentNullException(Handler.GetValue<string>(2140, Assembly.GetExecutingAssembly()));

            if (!object.ReferenceEquals(this.Column, p.Column))
                return 0;

            return SortOrder.CompareTo(p.SortOrder);
        }        

        /// <summary>
        /// When no messages were loaded for the field, the bound typed object's messages are copied
        /// in, so explicitly declared messages take precedence.
        /// </summary>
        protected internal override void MessagesLoaded()
        {
            base.MessagesLoaded();
            if (Messages.Count == 0 && TypedObject != null && TypedObject.Messages.Count > 0)
                TypedObject.Messages.Copy(this, Messages, true);
        }

        /// <summary>
        /// In free syntax the element is named after the field, made XML-safe, which pairs with the
        /// Name getter's fallback to LocalName.
        /// </summary>
        protected override void WriteStartElement(XmlWriter writer, ProjectSaveOptions options)
        {
            if (IsFreeSyntax(options))
            {
                writer.WriteStartElement(ConvertUtilities.GetValidXmlName(this.Name));
            }
            else
            {
                base.WriteStartElement(writer, options);
            }
        }

        /// <summary>
        /// The name attribute is written only outside free syntax, since in free syntax the element
        /// name already carries it.
        /// </summary>
        protected override void WriteAttributes(XmlWriter writer, ProjectSaveOptions options)
        {
            if (!IsFreeSyntax(options))
            {
                writer.WriteAttributeString(Handler.GetValue<string>(2802, Assembly.GetExecutingAssembly()), this.Name);
            }

            base.WriteAttributes(writer, options);
        }
    }
}
