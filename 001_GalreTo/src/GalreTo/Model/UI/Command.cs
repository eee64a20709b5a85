using System;
using System.Xml;
using GalreTo.Model.Common;
using System.Diagnostics;
using System.ComponentModel;
using GalreTo.Runtime;
using GalreTo.Model.Common.Design;
using GalreTo.Runtime.Design;
using GalreTo.Model.Common.Naming;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.UI;
using System.Globalization;

namespace GalreTo.Model.UI
{
    /// <summary>
    /// Defines a GUI Command.
    /// </summary>
    /// <remarks>
    /// Two types of commands are commonly used with GUI forms.<br />
    /// The first one refers to forms - and form based controls - global commands.<br />
    /// For instance, a <c>Print</c> command is a form-based command, as it refers to something up to this form only, and that there can be only one.<br />
    /// The second one refers to commands that are relative to a section of a form - or entity.<br />
    /// Most often, this refers to a set of buttons, such as the add, edit and delete buttons for an entity collection.<br />
    /// </remarks>
    [Category("UI")]
    [DebuggerDisplay("{DisplayName}")]
    public class Command : KeyNode<string>, IDisplayNamedObject, IEditableNamedObject, INamedObject, IComparable<Command>, IComparable
    {
        /// <summary>
        /// Element name used when this command is serialized to and read from the model XML.
        /// </summary>
        internal const string XmlElementName = "command";

        private int index;
        private string name;

        #region Ctors

        /// <summary>
        /// Used when loading from XML: name stays null here and is read lazily from the "name"
        /// attribute on first access.
        /// </summary>
        internal Command(Node parent, int index, XmlElement node)
            : base(parent, index, node)
        {
        }

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        public Command()
        {
            // Detached command built in code; the name starts as the undefined placeholder so the
            // Name getter never reads an attribute that does not exist yet.
            this.index = 0;
            name = Node.UndefinedName;
            RecomputeUniqueIds();
        }

        #endregion

        #region Children

        /// <summary>
        /// Hands out child indices in creation order starting at 0; the counter only grows, so
        /// removing a child does not free its index.
        /// </summary>
        internal override int GetNextIndex(Node child)
        {
            return index++;
        }

        #endregion

        #region Impl

        /// <summary>
        /// Non-generic comparison for sorting APIs; rejects null and non-Command values instead of
        /// ordering them, then sorts by SortOrder.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            if (ReferenceEquals(obj, null))
                throw new ArgumentNullException("obj");
            Command c = obj as Command;
            if (ReferenceEquals(c, null))
                throw new ArgumentException(null, "obj");
            return CompareTo(c);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating the zone in which this command was defined.
        /// </summary>
        /// <remarks>
        /// If <see cref="ModelParent"/> is a <see cref="Form"/>, this method will return <c>null</c>.<br />
        /// Besides, to access to the form, use <see cref="Form"/>.
        /// </remarks>
        public Zone ParentZone
        {
            get
            {
                // Returns null when the parent is a Form rather than a Zone.
                return ModelParent as Zone; // could be a form...
            }
        }

        /// <summary>
        /// Gets a value indicating the form in which this command was defined.
        /// </summary>
        /// <remarks>
        /// If <see cref="ModelParent"/> is a <see cref="Zone"/>, this method will use the parent <see cref="Zone"/>.
        /// </remarks>
        public Form Form
        {
            get
            {
                // The parent is either a Form or a Zone; a zone defers to its own form, and any
                // other parent yields null.
                Form form = ModelParent as Form;
                if (form != null)
                    return form;
                Zone zone = ModelParent as Zone;
                if (zone != null)
                    return zone.Form;
                return null;
            }
        }

        /// <summary>
        /// Gets the key of this instance.
        /// </summary>
        public override string Key
        {
            // The key is the name, so renaming changes the key; the Name setter raises
            // OnKeyChanged so keyed collections can re-index.
            get { return Name; }
        }

        /// <summary>
        /// Gets the XML element name.
        /// </summary>
        public override string ElementName
        {
            get { return XmlElementName; }
        }

        /// <summary>
        /// Gets the model id.
        /// </summary>
        public override string ModelId
        {
            get { return Name; }
        }

        /// <summary>
        /// Gets the model type of the node.
        /// </summary>
        /// <value>The type of the node.</value>
        public override NodeType NodeType
        {
            get
            {
                return NodeType.Command;
            }
        }

        #region Attributes

        /// <summary>
        /// Gets or sets the unique command name.
        /// </summary>
        [ModelValue(AlwaysWrite = true)]
        [ModelLevel(ModelLevel.Basic)]
        [Description("Defines this command name.")]
        [DisplayName("Name")]
        [Category("Model")]
        public string Name
        {
            get
            {
                // Loaded lazily from XML and cached; a missing attribute is reported through
                // Project.Throw, and OnNameChanged still runs on whatever value is then cached.
                if (name == null)
                {
                    name = XmlUtilities.GetAttribute<string>(Element, "name", null);
                    if (name == null)
                        Project.Throw(Project, new CodeFluentException(this, StringUtilities.Format(ModelResources.MissingAttribute, Node.GetElementTrace(Element))));
                    RecomputeUniqueIds();
                }
                return name;
            }
            set
            {
                // Comparing through the getter forces the lazy load first, so an unchanged value
                // never rewrites the attribute.
                if (Name == value)
                    return;
                if (String.IsNullOrEmpty(value))
                    throw new ArgumentNullException("name", GalreTo.Model.ModelResources.FormatNameCannotBeNullOrEmpty);
                string oldValue = name;
                // The stored value is nullified and may differ from value, while the key-change
                // check below compares the old value with the raw input.
                name = ConvertUtilities.Nullify(value, true);
                RecomputeUniqueIds();
                XmlUtilities.SetAttribute(Element, "name", name);
                // Key and property notifications are only raised on an actual change, with the
                // previous name passed so the owner can find the old key.
                if (oldValue != value)
                {
                    OnKeyChanged(oldValue);
                    OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Gets or sets the renderer type of this command.
        /// </summary>
        [ModelValue(RendererType.None)]
        [ModelLevel(ModelLevel.Basic)]
        [DisplayName("Renderer Type")]
        [Description("Defines the type of renderer for this command.")]
        [Category("Model")]
        public RendererType RendererType
        {
            get { return XmlUtilities.GetAttribute<RendererType>(Element, "rendererType", RendererType.None); }
            set { XmlUtilities.SetAttribute(Element, "rendererType", value.ToString()); }
        }

        /// <summary>
        /// Gets or sets the command argument. An argument is an opaque property that can be used for any purpose.
        /// </summary>
        [ModelValue(null)]
        [ModelLevel(ModelLevel.Basic)]
        [DisplayName("Argument")]
        [Description("Defines the command argument. The argument is an opaque property that can be used for any purpose.")]
        [Category("Model")]
        public string Argument
        {
            get { return XmlUtilities.GetAttribute<string>(Element, "argument", null); }
            set { XmlUtilities.SetAttribute(Element, "argument", value); }
        }

        /// <summary>
        /// Gets or sets the command display name.
        /// </summary>
        /// <value>The display name.</value>
        [ModelValue(DefaultValuePath = "Name")]
        [DisplayName("Display Name")]
        [ModelLevel(ModelLevel.Basic)]
        [Category("Model")]
        [Description("Defines the command display name.")]
        public string DisplayName
        {
            // Falls back to Name when no displayName attribute is present, so an unset display
            // name follows renames.
            get { return XmlUtilities.GetAttribute<string>(Element, "displayName", Name); }
            set { XmlUtilities.SetAttribute(Element, "displayName", value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this command is the default command.
        /// </summary>
        [Category("Model")]
        [ModelValue(false)]
        [Description("Determines if this command is the default command.")]
        [ModelLevel(ModelLevel.Basic)]
        public bool IsDefault
        {
            get { return XmlUtilities.GetAttribute(Element, "default", false); }
            // Written in lowercase ("true"/"false") to match the XML boolean form that the getter
            // reads back.
            set { XmlUtilities.SetAttribute(Element, "default", value.ToString().ToLowerInvariant()); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this command causes validation to be performed on the containing concept.
        /// </summary>
        [ModelValue(false)]
        [Description("Determines if the command causes validation to be performed on the containing concept.")]
        [ModelLevel(ModelLevel.Basic)]
        [Category("Model")]
        public bool CausesValidation
        {
            get { return XmlUtilities.GetAttribute(Element, "causesValidation", false); }
            // XmlConvert already yields lowercase; ToLowerInvariant keeps it identical to the
            // other boolean attributes.
            set { XmlUtilities.SetAttribute(Element, "causesValidation", XmlConvert.ToString(value).ToLowerInvariant()); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this command is automatically used by derived entities.
        /// </summary>
        [ModelValue(true)]
        [Description("Determines if this command is automatically used by derived entities.")]
        [ModelLevel(ModelLevel.Basic)]
        [DisplayName("Inheritable")]
        [Category("Model")]
        public bool IsInheritable
        {
            // Defaults to true: without an attribute, derived entities receive this command.
            get { return XmlUtilities.GetAttribute(Element, "inheritable", true); }
            set { XmlUtilities.SetAttribute(Element, "inheritable", value.ToString().ToLowerInvariant()); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this command inherits information from base entities tabs.
        /// </summary>
        [ModelValue(true)]
        [Description("Determines if this command inherits information from base entities tabs.")]
        [DisplayName("Inherits")]
        [ModelLevel(ModelLevel.Basic)]
        [Category("Model")]
        public bool Inherits
        {
            // Defaults to true: without an attribute, this command takes values from inheritable
            // base commands in Merge.
            get { return XmlUtilities.GetAttribute(Element, "inherits", true); }
            set { XmlUtilities.SetAttribute(Element, "inherits", value.ToString().ToLowerInvariant()); }
        }

        /// <summary>
        /// Gets or sets this command sort order in the declaring collection.
        /// </summary>
        [ModelValue(DefaultValuePath = "ModelIndex")]
        [Description("Defines this command sort order in the declaring collection.")]
        [Category("Model")]
        [ModelLevel(ModelLevel.Basic)]
        public int SortOrder
        {
            // Without a sortOrder attribute the model index is used, so commands keep declaration
            // order. Parsed with the current culture, while the setter writes int.ToString(),
            // which also uses the current culture.
            get { return XmlUtilities.GetAttribute(Element, "sortOrder", ModelIndex, System.Globalization.CultureInfo.CurrentCulture); }
            set { XmlUtilities.SetAttribute(Element, "sortOrder", value.ToString()); }
        }

        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Merges the specified command into this one.
        /// </summary>
        /// <param name="command">The command type to merge.</param>
        /// <remarks>
        /// The merge only happens if the specified command is inheritable and this command inherits.<br />
        /// In that case, the attributes and messages of both commands are merged.
        /// If the specifed command is not inheritable, this method does nothing.
        /// </remarks>
        public void Merge(Command command)
        {
            // Merging into itself would merge attributes and messages onto the same element, so it
            // returns early.
            if (command == null)
                throw new ArgumentNullException("command");
            if (ReferenceEquals(command, this))
                return;
            // Both sides must agree: the source must allow inheritance and this command must
            // accept it.
            if (!command.IsInheritable)
                return;
            if (this.Inherits)
            {
                // Argument order is source element then this element; which side wins on
                // conflicting attributes depends on MergeAttributes.
                XmlUtilities.MergeAttributes(command.Element,Element);

                command.Messages.Copy(this, this.Messages, true);
            }
        }

        /// <summary>
        /// Copies this command content to a specified form.
        /// </summary>
        /// <param name="form">The form to copy this command content to.</param>
        /// <param name="index">The index in the target collection where to insert the command.</param>
        /// <returns>The new <see cref="Command"/> copy.</returns>
        public Command CopyTo(Form form, int index)
        {
            if (form == null)
                throw new ArgumentNullException("form");

            // Shallow clone: only the element and its attributes are copied, not child elements
            // such as messages; those are brought over by Merge below.
            XmlElement cloneNode = (XmlElement)Element.CloneNode(false);
            // The clone must be attached under the target element before the Command wraps it, so
            // the new node sits in the target XML.
            form.Element.AppendChild(cloneNode);

            Command cloned = new Command(form, index, cloneNode);
            // Merge only copies when this command is inheritable and the clone inherits; otherwise
            // the clone keeps just the shallow-cloned attributes.
            cloned.Merge(this);

            return cloned;
        }
        /// <summary>
        /// Copies this command content to a specified zone.
        /// </summary>
        /// <param name="zone">The zone to copy this command content to.</param>
        /// <param name="index">The index in the target collection where to insert the command.</param>
        /// <returns>The new <see cref="Command"/> copy.</returns>
        public Command CopyTo(Zone zone, int index)
        {
            if (zone == null)
                throw new ArgumentNullException("zone");

            // Same steps as the form overload: shallow clone, attach to the zone element, then
            // merge content.
            XmlElement cloneNode = (XmlElement)Element.CloneNode(false);
            zone.Element.AppendChild(cloneNode);

            Command cloned = new Command(zone, index, cloneNode);
            cloned.Merge(this);

            return cloned;
        }

        #endregion

        #region IComparable<Command> Members

        /// <summary>
        /// Compares this command with a specified command.
        /// </summary>
        /// <param name="command">The command to compare.</param>
        /// <returns>A 32-bit signed integer that indicates if this instance should precede, follow, or appear in the same position in the sort order as the specified command.</returns>
        public int CompareTo(Command command)
        {
            if (command == null)
                throw new ArgumentNullException("command");
            // Ordering is by SortOrder only; equal sort orders compare as 0 whatever the names
            // are.
            return SortOrder.CompareTo(command.SortOrder);
        }

        #endregion
    }
}
