/*
 * Models one descriptor as a node in the model tree, backed by an XML element. Most properties
 * read and write attributes on that element directly and fall back to a default when the attribute
 * is absent. The name, the resolved type name, the culture, the default value and the parsed
 * target sets are cached in fields; their setters clear the matching cache so it is rebuilt on the
 * next read. Type-name and culture resolution need an owning project, taken from the injected
 * project node or else from the tree. The SetValue, GetValue and ResetValue events let handlers
 * take over value access through the internal On* methods. Nested classes show the element's
 * custom namespace attributes as a single property-grid entry that is edited in a modal form.
 */
namespace GalreTo.Model.Design
{
    using System;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Xml;
    using System.Globalization;
    using GalreTo.Runtime.Utilities;
    using GalreTo.Model.Common;
    using GalreTo.Runtime.Diagnostics;

    using Common.Design;
    using Common.Naming;
    using GalreTo.Model.Design.Resources;

    /// <summary>
    /// Represents a descriptor.
    /// </summary>
    [DebuggerDisplay("Name={Name} TypeName={TypeName}")]
    public sealed class Descriptor : KeyNode<string>, INamedObject, IDisplayNamedObject, IEditableNamedObject
    {
        #region Fields

        /// <summary>
        /// Element name reported through ElementName for descriptor nodes.
        /// </summary>
        internal const string DescriptorElementName = "descriptor";
        /// <summary>
        /// Cache for TypedDefaultValue. It is rebuilt while null, so a conversion that yields null
        /// is attempted again on every read.
        /// </summary>
        private object _typedDefaultValue;
        private string _defaultValue;
        private string _cultureName;
        private CultureInfo _culture;
        private string _name;
        private string _namespaceUri;
        private string _preferredPrefix;
        private string _typeName;
        /// <summary>
        /// Optional source of the owning project, set only by the public constructors. OwnerProject
        /// checks it before the tree's own project.
        /// </summary>
        private readonly IProjectNode _projectNode;
        /// <summary>
        /// True once EnsureType has produced a final type name. It stays false when there is no
        /// owner project, so resolution is tried again on later reads.
        /// </summary>
        private bool _typeNameSet;
        /// <summary>
        /// Counter behind GetNextIndex. It only ever grows, so child indexes are not reused.
        /// </summary>
        private int _count;
        /// <summary>
        /// Lazily parsed form of ExcludedTargets. The ExcludedTargets setter resets it to null so
        /// the list is split again.
        /// </summary>
        private DistinctDictionary<NodeType> _excludedTargetNodeTypes;
        /// <summary>
        /// Lazily parsed form of Targets. The Targets setter resets it to null so the list is split
        /// again.
        /// </summary>
        private DistinctDictionary<NodeType> _targetNodeTypes;

        #endregion

        #region ModelDescriptor events

        /// <summary>
        /// Occurs when a a custom descriptor needs to set a value to a model.
        /// </summary>
        public event EventHandler<DescriptorChangeEventArgs> SetValue;
        /// <summary>
        /// Occurs when a a custom descriptor needs to read a value from a model.
        /// </summary>
        public event EventHandler<DescriptorChangeEventArgs> GetValue;
        /// <summary>
        /// Occurs when a a custom descriptor needs to reset a value from a model.
        /// </summary>
        public event EventHandler<DescriptorChangeEventArgs> ResetValue;

        #endregion

        #region Ctor
        /// <summary>
        /// Used when loading from XML. _name stays null, so the Name getter reads it from the
        /// element's "name" attribute on first access.
        /// </summary>
        internal Descriptor(Node parent, int index, XmlElement element)
            : base(parent, index, element)
        {
        }

        /// <summary>
        /// Creates a new descriptor instance.
        /// </summary>
        public Descriptor()
            : this(null)
        {
        }

        /// <summary>
        /// Creates a new descriptor instance.
        /// </summary>
        /// <param name="projectNode">The project node.</param>
        public Descriptor(IProjectNode projectNode)
        {
            // Gives a new in-memory descriptor a name up front, so the Name getter never has to
            // look for a "name" attribute.
            _name = UndefinedName;
            // Unique ids are computed from the placeholder name; the Name setter recomputes them
            // whenever the name changes.
            RecomputeUniqueIds();
            _projectNode = projectNode;
        }
        #endregion

        #region Internal properties
        /// <summary>
        /// Resolves the project used for type aliases and culture. The injected project node wins
        /// when it has a project, then the project of the containing tree, otherwise null.
        /// </summary>
        internal Project OwnerProject
        {
            get
            {
                if (_projectNode != null && _projectNode.Project != null)
                {
                    return _projectNode.Project;
                }
                else if (base.Project != null)
                {
                    return base.Project;
                }
                return null;
            }
        }
        #endregion

        #region Node Members
        /// <summary>
        /// The key is the name, so renaming through Name also changes how the node is keyed.
        /// </summary>
        public override string Key
        {
            get
            {
                return Name;
            }
        }
        #endregion

        #region Internal Members
        /// <summary>
        /// Post-increment hands out the current count before raising it: the first child gets 0,
        /// the next 1, and so on.
        /// </summary>
        internal override int GetNextIndex(Node child)
        {
            return ((_count++));
        }

        /// <summary>
        /// Descriptors never carry messages of their own.
        /// </summary>
        protected internal override bool CanHaveMessages
        {
            get { return false; }
        }

        public override string ElementName
        {
            get
            {
                return DescriptorElementName;
            }
        }

        /// <summary>
        /// The model id is the name as well, so Key and ModelId always agree.
        /// </summary>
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
                return NodeType.Descriptor;
            }
        }
        #endregion

        #region Descriptor Members

        /// <summary>
        /// Gets the descriptor xml namespace uri.
        /// </summary>
        [DisplayName("Namespace Uri"), Description("Defines the descriptor xml namespace uri."), ReadOnly(true), Category("Model"), ModelLevel(ModelLevel.Framework)]
        public string NamespaceUri
        {
            get
            {
                // An explicit namespace set on this descriptor takes precedence over the one
                // inherited from its parent.
                if (_namespaceUri != null)
                {
                    return _namespaceUri;
                }
                else
                {
                    // Without an explicit value, the namespace comes from a parent Pattern. Under
                    // any other kind of parent the result is null.
                    Pattern p = ModelParent as Pattern;
                    if (p != null)
                    {
                        return p.NamespaceUri;
                    }
                    return null;
                }
            }
            set
            {
                _namespaceUri = value;
            }
        }

        /// <summary>
        /// Gets the descriptor preferred xml prefix.
        /// </summary>
        [DisplayName("Preferred Prefix"), Description("Defines the descriptor preferred xml prefix."), ReadOnly(true), Category("Model"), ModelLevel(ModelLevel.Framework)]
        public string PreferredPrefix
        {
            get
            {
                if (_preferredPrefix != null)
                {
                    return _preferredPrefix;
                }
                else
                {
                    // Same fallback as NamespaceUri: explicit value first, then the parent
                    // Pattern's prefix, otherwise null.
                    Pattern p = ModelParent as Pattern;
                    if (p != null)
                    {
                        return p.PreferredPrefix;
                    }
                    return null;
                }
            }
            set
            {
                _preferredPrefix = value;
            }
        }

        /// <summary>
        /// Gets or sets the descriptor xml name.
        /// </summary>
        [DisplayName("Xml Name"), Description("Defines the descriptor xml name."), Category("Model"), ModelValue(null), ModelLevel(ModelLevel.Framework)]
        public string XmlName
        {
            get
            {
                // A missing or empty xmlName attribute falls back to Name, so XmlName always has a
                // value whenever Name does.
                string xmlName = XmlUtilities.GetAttribute<string>(Element, "xmlName", null);
                if (string.IsNullOrEmpty(xmlName))
                {
                    return Name;
                }
                return xmlName;
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "xmlName", value);
            }
        }

        /// <summary>
        /// Gets or sets the descriptor name.
        /// </summary>
        [DisplayName("Name"), Description("Defines the descriptor name."), Category("Model"), ModelValue(AlwaysWrite=true), ModelLevel(ModelLevel.Design)]
        public string Name
        {
            get
            {
                // The name is read from the element only once and then cached. Later writes must
                // go through the setter to keep the cache and the attribute in step.
                if (_name == null)
                {
                    _name = XmlUtilities.GetAttribute<string>(Element, "name", null);
                    if (_name == null)
                    {
                        // no name? throw!
                        Project.Throw(OwnerProject, new CodeFluentException(this, SR.ModelAttributeMissing("name", Node.GetElementTrace(Element))));
                    }
                }
                return _name;
            }
            set
            {
                // Compares against the current Name (which can trigger the lazy read), so setting
                // the same value skips the attribute write and the id recomputation.
                if (Name == value)
                {
                    return;
                }

                // The equality check comes first, so only a real change to a null or empty name is
                // rejected.
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("name", SR.ArgumentMustNotBeNullOrEmpty("name"));
                }

                // The cache, the XML attribute and the unique ids are updated together, so Key,
                // ModelId and the stored XML stay consistent.
                _name = value;
                XmlUtilities.SetAttribute(Element, "name", value);
                RecomputeUniqueIds();
            }
        }

        /// <summary>
        /// Result of EnsureType: the CLR type name after project aliases are resolved, with the
        /// assembly part added back when there is one.
        /// </summary>
        private string _fullTypeName;

        /// <summary>
        /// Fills _fullTypeName from the "typeName" attribute. When the attribute is missing it
        /// falls back to System.String. Otherwise it resolves the name through the owning project,
        /// if any.
        /// </summary>
        private void EnsureType()
        {
            if (_typeNameSet)
            {
                return;
            }
            // The raw attribute is passed through ConvertUtilities.Nullify with true before the
            // null test below.
            _fullTypeName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute<string>(Element, "typeName", null), true);

            // No typeName attribute: the descriptor is treated as a string type and the result is
            // final even without a project.
            if (_fullTypeName == null)
            {
                _fullTypeName = typeof(string).FullName;
                _typeNameSet = true;
            }
            else
            {
                // Without an owner project the raw name is kept but not marked final. A later
                // read, once a project is reachable, resolves it properly.
                if (OwnerProject != null)
                {
                    // resolve project aliases
                    // external type? we need to get the assembly
                    string assemblyName = AssemblyUtilities.GetAssemblyName(_fullTypeName);
                    // The assembly part is captured before ResolveClrFullTypeName runs and
                    // appended again afterwards, so a type in an external assembly keeps its
                    // assembly qualifier after alias resolution.
                    _fullTypeName = OwnerProject.ResolveClrFullTypeName(_fullTypeName);
                    if (!string.IsNullOrEmpty(assemblyName))
                    {
                        _fullTypeName = _fullTypeName + ", " + assemblyName;
                    }
                    _typeNameSet = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Clr full type name.
        /// </summary>
        [DisplayName("Type Name"), Description("Defines the Clr full type name."), Category("Model"), ModelValue(null), ModelLevel(ModelLevel.Design)]
        public string TypeName
        {
            get
            {
                EnsureType();
                return _fullTypeName;
            }
            set
            {
                // Clears the resolved name and the final flag, so the next TypeName read resolves
                // the new attribute again.
                XmlUtilities.SetAttribute(Element, "typeName", value);
                _fullTypeName = null;
                _typeNameSet = false;
            }
        }

        /// <summary>
        /// Gets or sets the UITypeEditor Clr full type name.
        /// </summary>
        [DisplayName("Editor Type Name"), Description("Defines the UITypeEditor Clr full type name."), Category("Model"), ModelValue(null), ModelLevel(ModelLevel.Framework)]
        public string EditorTypeName
        {
            get
            {
                return XmlUtilities.GetAttribute<string>(Element, "editorTypeName", null);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "editorTypeName", value);
                _typeNameSet = false;
            }
        }

        /// <summary>
        /// Gets or sets the descriptor attributes.
        /// </summary>
        [Browsable(false)]
        public override GalreTo.Model.AttributeCollection Attributes
        {
            get
            {
                return base.Attributes;
            }
        }

        /// <summary>
        /// Gets or sets whether the UI is enabled for editing the parent object.
        /// </summary>
        [Browsable(false)]
        public override bool UIEnabled
        {
            get
            {
                return base.UIEnabled;
            }
            set
            {
                base.UIEnabled = value;
            }
        }

        /// <summary>
        /// Gets or sets a combination of options for this descriptor.
        /// </summary>
        [DisplayName("Options"), Description("Defines a combination of options for this descriptor."), Category("Model"), ModelValue(ModelOptions.None), ModelLevel(ModelLevel.Design)]
        public ModelOptions Options
        {
            get
            {
                // Stored as the enum's ToString text and parsed back with ModelOptions.None as the
                // default when the attribute is absent.
                return XmlUtilities.GetAttribute<ModelOptions>(Element, "options", ModelOptions.None);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "options", value.ToString());
            }
        }

        /// <summary>
        /// Gets the difficulty level for this descriptor.
        /// </summary>
        [DisplayName("Level"), Description("Defines the difficulty level for this descriptor."), Category("Model"), ModelValue(ModelLevel.BeginnerOrHigher), ModelLevel(ModelLevel.Framework)]
        public ModelLevel Level
        {
            get
            {
                // Read back with BeginnerOrHigher as the default when no "level" attribute is
                // present.
                return XmlUtilities.GetAttribute<ModelLevel>(Element, "level", ModelLevel.BeginnerOrHigher);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "level", value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets the TypeConverter Clr full type name.
        /// </summary>
        [DisplayName("TypeConverter Type Name"), Description("Defines the TypeConverter Clr full type name."), Category("Model"), ModelValue(null), ModelLevel(ModelLevel.Framework)]
        public string TypeConverterTypeName
        {
            get
            {
                return XmlUtilities.GetAttribute<string>(Element, "typeConverterTypeName", null);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "typeConverterTypeName", value);
            }
        }

        /// <summary>
        /// Gets or sets the descriptor display name. Used mostly for debugging purposes.
        /// </summary>
        [DisplayName("Display Name"), Description("Defines this descriptor display name. Used mostly for debugging purposes."), Category("Model"), ModelValue(null), ModelLevel(ModelLevel.Design)]
        public string DisplayName
        {
            get
            {
                // Falls back to Name, so DisplayName equals Name until a "displayName" attribute
                // is written.
                return XmlUtilities.GetAttribute(Element, "displayName", Name);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "displayName", value);
            }
        }

        /// <summary>
        /// Gets or sets category name for this descriptor.
        /// </summary>
        [DisplayName("Category"), Description("Specifies the name of the category in which to group the property or event when displayed in a PropertyGrid control set to Categorized mode."), Category("Model"), ModelValue(null), ModelLevel(ModelLevel.Design)]
        public string Category
        {
            get
            {
                return XmlUtilities.GetAttribute<string>(Element, "category", null);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "category", value);
            }
        }


        /// <summary>
        /// Gets or sets whether the descriptor is browsable.
        /// </summary>
        [DisplayName("Browsable"), Description("Specifies whether a property or event should be displayed in a Properties window."), Category("Model"), ModelValue(true), ModelLevel(ModelLevel.Framework)]
        public bool Browsable
        {
            get
            {
                // A missing attribute means browsable. The setter writes the lower-case text
                // "true" or "false".
                return XmlUtilities.GetAttribute(Element, "browsable", true);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "browsable", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets whether the descriptor is read-only.
        /// </summary>
        [DisplayName("Read Only"), Description("Specifies whether the descriptor is read-only or read/write."), Category("Model"), ModelValue(false), ModelLevel(ModelLevel.Framework)]
        public bool ReadOnly
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "readOnly", false);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "readOnly", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets a description.
        /// </summary>
        [DisplayName("Description"), Description("Specifies a description."), Category("Model"), ModelValue(null), ModelLevel(ModelLevel.Design)]
        public string Description
        {
            get
            {
                // Falls back to DisplayName, which falls back to Name. With neither attribute set,
                // the description is the name.
                return XmlUtilities.GetAttribute(Element, "description", DisplayName);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "description", value);
            }
        }

        /// <summary>
        /// Gets or sets a list of excluded operation types.
        /// </summary>
        public IEnumerable<NodeType> ExcludedTargetNodeTypes
        {
            get
            {
                // Yields the cached parsed set, so the string is split only once until
                // ExcludedTargets is set again.
                foreach (NodeType excludedTargetNodetype in _ExcludedTargetNodeTypes)
                {
                    yield return excludedTargetNodetype;
                }
            }
        }

        /// <summary>
        /// Gets or sets a list of supported operation types.
        /// </summary>
        public IEnumerable<NodeType> TargetNodeTypes
        {
            get
            {
                foreach (NodeType targetNodetype in _TargetNodeTypes)
                {
                    yield return targetNodetype;
                }
            }
        }

        /// <summary>
        /// Gets or sets a comma-separated list of string.Empty means all types.
        /// </summary>
        [DisplayName("Excluded Targets"), Description("A comma-separated list of node types that are not supported this descriptor."), Category("Model"), ModelValue(null), ModelLevel(ModelLevel.Framework)]
        public string ExcludedTargets
        {
            get
            {
                // With no attribute the value is null, which the split below turns into an empty
                // excluded set.
                return XmlUtilities.GetAttribute<string>(Element, "excludedTargets", null);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "excludedTargets", value);
                _excludedTargetNodeTypes = null;
            }
        }

        /// <summary>
        /// Gets or sets a comma-separated list of  string.Empty means all types.
        /// </summary>
        [DisplayName("Targets"), Description("A comma-separated list of node types that support this descriptor. 'All' or an empty string means all node types."), Category("Model"), ModelValue("All"), ModelLevel(ModelLevel.Design)]
        public string Targets
        {
            get
            {
                // With no "targets" attribute the default is the text of NodeType.All, so a new
                // descriptor targets every node type.
                return XmlUtilities.GetAttribute(Element, "targets", NodeType.All.ToString());
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "targets", value);
                _targetNodeTypes = null;
            }
        }

        /// <summary>
        /// Gets or sets whether this descriptor supports NodeType.All.
        /// </summary>
        [Browsable(false)]
        public bool IsAllTarget
        {
            get
            {
                // True only when "All" is listed and nothing is excluded. Any exclusion forces
                // IsTarget into the per-type check.
                return _TargetNodeTypes.Contains(NodeType.All) && this._ExcludedTargetNodeTypes.Count == 0;
            }
        }

        /// <summary>
        /// Checks whether a descriptor can be applied to a node using its node type.
        /// </summary>
        /// <param name="nodeType"></param>
        /// <returns></returns>
        public bool IsTarget(NodeType nodeType)
        {
            // Example: Targets "All" with ExcludedTargets listing Descriptor. IsAllTarget is
            // false, so IsTarget(NodeType.Descriptor) returns false while every other node type
            // returns true through the "All" entry.
            if (IsAllTarget)
            {
                return true;
            }
            // Otherwise a type must be listed explicitly, or "All" must be listed, and the type
            // must not be excluded.
            return (_TargetNodeTypes.Contains(nodeType) || _TargetNodeTypes.Contains(NodeType.All)) && !this._ExcludedTargetNodeTypes.Contains(nodeType);
        }

        /// <summary>
        /// Lazy view over ExcludedTargets. A null attribute gives an empty set, which is what lets
        /// IsAllTarget succeed by default.
        /// </summary>
        private DistinctDictionary<NodeType> _ExcludedTargetNodeTypes
        {
            get
            {
                if (_excludedTargetNodeTypes == null)
                {
                    // Splits the comma-separated text into a distinct set of NodeType values. The
                    // result is cached until ExcludedTargets is set again.
                    _excludedTargetNodeTypes = ConvertUtilities.SplitToDistinctDictionary<NodeType>(ExcludedTargets, null, '\x002c');
                }
                return _excludedTargetNodeTypes;
            }
        }

        private DistinctDictionary<NodeType> _TargetNodeTypes
        {
            get
            {
                if (_targetNodeTypes == null)
                {
                    // Splits Targets the same way. The default text "All" yields a set holding
                    // only NodeType.All.
                    _targetNodeTypes = ConvertUtilities.SplitToDistinctDictionary<NodeType>(Targets, null, '\x002c');
                }
                return _targetNodeTypes;
            }
        }
        #endregion

        #region Localization Members
        /// <summary>
        /// Gets or sets the culture name used for default value parsing.
        /// </summary>
        [Category("Model"), ModelValue(null)]
        public string CultureName
        {
            get
            {
                // The culture is resolved only when a project is reachable. Without one,
                // CultureName stays null until a project becomes available.
                if (_cultureName == null && OwnerProject != null)
                {
                    EnsureCulture();
                }
                return _cultureName;
            }
            set
            {
                // Writes the new name and clears both cached values, so the next read of
                // CultureName or Culture runs EnsureCulture again.
                XmlUtilities.SetAttribute(Element, "cultureName", value);
                _culture = null;
                _cultureName = null;
            }
        }

        /// <summary>
        /// Gets or sets the culture used for default value parsing.
        /// </summary>
        [Category("Model")]
        public CultureInfo Culture
        {
            get
            {
                // Like CultureName, this returns null while there is no owner project, and callers
                // of TypedDefaultValue then convert with a null culture.
                if (_culture == null && OwnerProject != null)
                {
                    EnsureCulture();
                }
                return _culture;
            }
        }

        /// <summary>
        /// Fills both culture caches together. An explicit "cultureName" attribute wins; otherwise
        /// the project's culture is used. Callers check OwnerProject first because the fallback
        /// branch reads it.
        /// </summary>
        private void EnsureCulture()
        {
            _cultureName = XmlUtilities.GetAttribute<string>(Element, "cultureName", null);
            if (_cultureName == null)
            {
                // get it from parent project
                _culture = OwnerProject.Culture;
                // The name is taken from the project culture, so CultureName and Culture stay
                // consistent.
                _cultureName = _culture.Name;
            }
            else
            {
                // CultureInfo throws CultureNotFoundException for a name it does not recognise, so
                // a bad attribute surfaces on the first culture read.
                _culture = new CultureInfo(_cultureName);
            }
        }
        #endregion

        #region DefaultValue Members
        /// <summary>
        /// Gets or sets whether the value is always written, even if the value is equal to the default value.
        /// </summary>
        [DisplayName("Always Write Value"), Description("Defines whether the value is always written, even if the value is equal to the default value."), Category("Model"), ModelValue(false), ModelLevel(ModelLevel.Framework)]
        public bool AlwaysWriteValue
        {
            get
            {
                // A missing attribute means false. The setter writes the lower-case text of the
                // bool.
                return XmlUtilities.GetAttribute(Element, "alwaysWriteValue", false);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "alwaysWriteValue", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets the default value, possibly transformed to the target type.
        /// </summary>
        [DisplayName("Typed Default Value"), Description("Defines the default value, possibly transformed to the target type."), Category("Model"), ModelLevel(ModelLevel.Framework)]
        public object TypedDefaultValue
        {
            get
            {
                // Computed once from DefaultValue and cached. The DefaultValue setter clears the
                // cache.
                if (_typedDefaultValue == null)
                {
                    // When the cached type name is System.String, the raw default value string is
                    // returned as-is without conversion.
                    if (_fullTypeName == typeof(string).FullName)
                    {
                        _typedDefaultValue = DefaultValue;
                    }
                    else
                    {
                        // Otherwise the string is converted to TypeName using the descriptor's
                        // culture. For example, "1.5" becomes a double that depends on the
                        // culture's decimal separator.
                        _typedDefaultValue = ConvertUtilities.ChangeType(DefaultValue, TypeName, Culture);
                    }
                }
                return _typedDefaultValue;
            }
        }

        /// <summary>
        /// Gets or sets the default value. Use TypedDefaultValue in order to get a value with the appropriate type.
        /// </summary>
        [DisplayName("Default Value"), Description("Defines the default value."), Category("Model"), ModelValue(null), ModelLevel(ModelLevel.Design)]
        public string DefaultValue
        {
            get
            {
                // The attribute is tried first and the element's inner text second. When both are
                // empty, the cache stays null and the lookup runs again on each read.
                if (_defaultValue == null)
                {
                    // check for the default value node
                    _defaultValue = ConvertUtilities.Nullify(XmlUtilities.GetAttribute<string>(Element, "defaultValue", null), true);
                    if (_defaultValue == null)
                    {
                        // Allows the default value to be written as element content instead of as
                        // an attribute.
                        _defaultValue = ConvertUtilities.Nullify(Element.InnerText, true);
                    }
                }
                return _defaultValue;
            }
            set
            {
                // The string is replaced and the typed default value is cleared so it is
                // computed again from the new string.
                XmlUtilities.SetAttribute(Element, "defaultValue", value);
                _defaultValue = value;
                _typedDefaultValue = null;
            }
        }
        #endregion

        #region Internal Members
        internal bool OnSetValue(ModelDescriptor source, object target, object newValue)
        {
            // Copies the handler to a local first, so an unsubscribe on another thread between the
            // null check and the call cannot cause a null invocation.
            EventHandler<DescriptorChangeEventArgs> e = SetValue;
            if (e != null)
            {
                DescriptorChangeEventArgs args = new DescriptorChangeEventArgs(source, target, newValue);
                e(this, args);
                // Handled tells the caller whether a subscriber applied the value. False means no
                // subscriber did, including when there are no subscribers at all.
                return args.Handled;
            }
            return false;
        }

        internal bool OnResetValue(ModelDescriptor source, object target)
        {
            // Same pattern as OnSetValue: the result is false when nobody subscribed, otherwise
            // whatever the handlers set in Handled.
            EventHandler<DescriptorChangeEventArgs> e = ResetValue;
            if (e != null)
            {
                DescriptorChangeEventArgs args = new DescriptorChangeEventArgs(source, target);
                e(this, args);
                return args.Handled;
            }
            return false;
        }

        internal bool OnGetValue(ModelDescriptor source, object target, out object returnValue)
        {
            // The out value is null unless a handler marks the request as handled.
            returnValue = null;
            EventHandler<DescriptorChangeEventArgs> e = GetValue;
            if (e != null)
            {
                DescriptorChangeEventArgs args = new DescriptorChangeEventArgs(source, target);
                e(this, args);
                if (args.Handled)
                {
                    // Only a handled request passes the handler's Value back; an unhandled one
                    // keeps the null.
                    returnValue = args.Value;
                }
                return args.Handled;
            }
            return false;
        }
        #endregion

        #region Static Members
        /// <summary>
        /// Gets a property descriptor giving a node, the namespace .For .XSD files..
        /// </summary>
        /// <param name="node">The node to display the namespaces for.</param>
        /// <returns>A property descriptor.</returns>
        public static PropertyDescriptor GetCustomNamespacesPropertyDescriptor(Node node)
        {
            // A null node is rejected before it reaches the DescriptorAttributesTypeDescriptor
            // constructor.
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            return new DescriptorAttributesTypeDescriptor(node);
        }
        #endregion

        /// <summary>
        /// Gets a property descriptor for this descriptor.
        /// </summary>
        /// <param name="throwOnError">Whether errors throw.</param>
        /// <returns>A property descriptor.</returns>
        public PropertyDescriptor GetPropertyDescriptor(bool throwOnError)
        {
            // Wraps this descriptor in a ModelDescriptor with no extra attributes. throwOnError is
            // passed through unchanged.
            return new ModelDescriptor(this, throwOnError, new System.Attribute[0]);
        }

        #region Class
        /// <summary>
        /// Property descriptor named "Attributes" whose value wraps a node. It is read-only in
        /// practice: SetValue and ResetValue do nothing, and changes are made through
        /// NamespacesEditor acting on the node directly.
        /// </summary>
        internal class DescriptorAttributesTypeDescriptor : PropertyDescriptor
        {
            public const string NamespaceDotOrg = "http://www.sytara.com/codefluent/modeler/2008/1";

            private DescriptorAttributes _attributes;

            private Node _node;

            /// <summary>
            /// GetAttributes is static because it must run in the base constructor call, before
            /// this instance's fields are assigned.
            /// </summary>
            public DescriptorAttributesTypeDescriptor(Node node)
                : base("Attributes", GetAttributes(node))
            {
                _node = node;
                // The wrapper is built once per property descriptor and shares the same node, so
                // GetValue always returns this one object.
                _attributes = new DescriptorAttributes();
                _attributes.Node = node;
            }

            /// <summary>
            /// Decides which attributes of the node's element count as custom namespaces: it
            /// excludes the default namespace, the modeler namespace in NamespaceDotOrg and
            /// CodeFluentConstants.Namespace.
            /// </summary>
            internal static bool IsValidDescriptorAttribute(XmlAttribute xa)
            {
                if (Node.IsDefaultNamespace(xa))
                {
                    return false;
                }
                if (xa.NamespaceURI == "http://www.sytara.com/codefluent/modeler/2008/1")
                {
                    return false;
                }
                if (xa.NamespaceURI == CodeFluentConstants.Namespace)
                {
                    return false;
                }

                // An unqualified attribute passes only when its local name has no colon and begins
                // with "xmlns".
                if (string.IsNullOrEmpty(xa.NamespaceURI))
                {
                    if (xa.LocalName.IndexOf(':') >= 0)
                    {
                        return false;
                    }
                    if (!xa.LocalName.StartsWith("xmlns"))
                    {
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// Builds the metadata shown in the property grid: the "Model" category, a description,
            /// the "Custom Namespaces" label and NamespacesEditor as the UI editor.
            /// </summary>
            public static System.Attribute[] GetAttributes(Node node)
            {
                List<System.Attribute> list = new List<System.Attribute>();
                CategoryAttribute attribute = new CategoryAttribute("Model");
                list.Add(attribute);
                DescriptionAttribute attribute2 = new DescriptionAttribute("Defines the descriptor xml namespaces.");
                list.Add(attribute2);
                DisplayNameAttribute attribute3 = new DisplayNameAttribute("Custom Namespaces");
                list.Add(attribute3);
                EditorAttribute attribute5 = new EditorAttribute(typeof(NamespacesEditor), typeof(System.Drawing.Design.UITypeEditor));
                list.Add(attribute5);
                return list.ToArray();
            }

            public DescriptorAttributes Attributes
            {
                get
                {
                    return _attributes;
                }
                private set
                {
                    _attributes = value;
                }
            }

            public Node Node
            {
                get
                {
                    return _node;
                }
                private set
                {
                    _node = value;
                }
            }

            public override bool CanResetValue(object component)
            {
                return false;
            }

            public override Type ComponentType
            {
                get
                {
                    return typeof(object);
                }
            }

            /// <summary>
            /// The component argument is ignored; the value is always the wrapper built in the
            /// constructor.
            /// </summary>
            public override object GetValue(object component)
            {
                return Attributes;
            }

            public override bool IsReadOnly
            {
                get
                {
                    return false;
                }
            }

            public override Type PropertyType
            {
                get
                {
                    return typeof(DescriptorAttributes);
                }
            }

            /// <summary>
            /// Left empty, together with SetValue, because edits are applied to the node by the
            /// editor's form instead of through this descriptor.
            /// </summary>
            public override void ResetValue(object component)
            {
            }

            public override void SetValue(object component, object value)
            {
            }

            /// <summary>
            /// Returns false together with CanResetValue, so the grid never treats this entry as
            /// changed or resettable.
            /// </summary>
            public override bool ShouldSerializeValue(object component)
            {
                return false;
            }
        }

        /// <summary>
        /// Holds a node so that the property grid can show its custom namespace attributes as text
        /// through ToString and hand the node to the editor.
        /// </summary>
        internal class DescriptorAttributes
        {
            private Node _node;

            public DescriptorAttributes()
            {
            }

            public Node Node
            {
                get
                {
                    return _node;
                }
                set
                {
                    _node = value;
                }
            }

            public override string ToString()
            {
                // With no node or no element there is nothing to list, so the grid shows an empty
                // string.
                if (Node == null || Node.Element == null)
                {
                    return string.Empty;
                }

                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                foreach (XmlAttribute xa in Node.Element.Attributes)
                {
                    // Only attributes that pass IsValidDescriptorAttribute are listed, each
                    // separated from the previous one by a single space.
                    if (DescriptorAttributesTypeDescriptor.IsValidDescriptorAttribute(xa))
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append(" ");
                        }

                        // Qualified attributes are written as prefix and local name. The namespace
                        // URI is used instead when there is no prefix; unqualified attributes use
                        // their full name.
                        if (!string.IsNullOrEmpty(xa.NamespaceURI))
                        {
                            if (string.IsNullOrEmpty(xa.Prefix))
                            {
                                sb.Append(xa.NamespaceURI);
                            }
                            else
                            {
                                sb.Append(xa.Prefix);
                            }
                            sb.Append(':');
                            sb.Append(xa.LocalName);
                        }
                        else
                        {
                            sb.Append(xa.Name);
                        }
                        sb.Append(xa.Value);
                    }
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Modal editor for the Custom Namespaces entry. It opens a form on the wrapped node and
        /// returns the same wrapper object.
        /// </summary>
        private class NamespacesEditor : System.Drawing.Design.UITypeEditor
        {
            public NamespacesEditor()
            {
            }

            public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
            {
                return System.Drawing.Design.UITypeEditorEditStyle.Modal;
            }

            public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
            {
                // With no service provider there is no way to show a dialog, so the default
                // UITypeEditor behaviour is used.
                if (provider == null)
                {
                    return base.EditValue(context, provider, value);
                }
                try
                {
                    // The dialog is shown through the Windows Forms editor service. When the host
                    // does not offer that service, it falls back to the base editor.
                    _editorService = (System.Windows.Forms.Design.IWindowsFormsEditorService)provider.GetService(typeof(System.Windows.Forms.Design.IWindowsFormsEditorService));
                    if (_editorService == null)
                    {
                        return base.EditValue(context, provider, value);
                    }
                    // The value is expected to be the DescriptorAttributes wrapper. A different
                    // type throws here and is handled by the catch below.
                    CustomNamespacesForm form = new CustomNamespacesForm(((DescriptorAttributes)value).Node);
                    _editorService.ShowDialog(form);
                    // The same object is returned because the form edits the node directly; the
                    // grid refreshes the shown text from ToString.
                    return value;
                }
                catch (Exception e)
                {
                    // Any failure is reported to the current exception handler rather than thrown
                    // into the grid, and the base editor's result is returned.
                    ExceptionHandler.Current.Report(e);
                    return base.EditValue(context, provider, value);
                }
            }

            private System.Windows.Forms.Design.IWindowsFormsEditorService _editorService;
        }
        #endregion
    }
}
