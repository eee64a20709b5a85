/*
 * Models one surface selector as a node backed by an XML element, with its name as its key. Its
 * expression attribute is an XPath string that picks model concepts. The static helpers build
 * expressions for a namespace, a category path or a CLR base type by placing an XML-escaped value
 * between a fixed prefix and suffix. The matching Selects... properties work in reverse: they
 * return the inner value only when the stored expression has exactly that prefix and suffix. The
 * name is read lazily from the element and cached. Renaming writes the attribute, refreshes the
 * tooltip and reports the old key. Include records whether matched concepts are added or removed.
 */
using System;
using System.Xml;
using GalreTo.Model.Common.Design;
using System.ComponentModel;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.Common;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model.Design
{
    public sealed class SurfaceSelector : KeyNode<string>, IDisplayNamedObject
    {
        internal const string SurfaceSelectorName = "selector";
        public const string SelectsAllName = "_all";
        public const string NamespacePrefix = "_ns_";
        public const string CategoryPathPrefix = "_cat_";
        public const string BaseTypePrefix = "_bt_";
        public const string ExcludePrefix = "x_";

        /// <summary>
        /// Selects every element at any depth; IsSelectsAllExpression compares against this exact
        /// text.
        /// </summary>
        public const string DefaultSelectsAllExpression = "//*";
        /// <summary>
        /// Filters on a NodeType of Entity or Enumeration. It is compared verbatim, so the same
        /// filter written any other way is not recognized as selecting all base types.
        /// </summary>
        public const string DefaultSelectsAllBaseTypesExpression = "/*[@NodeType='Entity' or @NodeType='Enumeration']";
        private const string NamespaceExpressionPrefix = "/*[@Namespace='";
        private const string NamespaceExpressionSuffix = "' and @NodeType!='Set']"; // exclude sets for now
        private const string CategoryPathExpressionPrefix = "/*[@CategoryPath='";
        private const string CategoryPathExpressionSuffix = "' and @NodeType!='Set']"; // exclude sets for now
        private const string ClrFullTypeNameExpressionPrefix = "/*[@ClrFullTypeName='";
        private const string ClrFullTypeNameExpressionSuffix = "' and @NodeType!='Set']"; // exclude sets for now

        /// <summary>
        /// Counter handed out to children by GetNextIndex.
        /// </summary>
        private int _elementIndex;

        /// <summary>
        /// Wraps an existing XML element; Name is read from its name attribute on first access.
        /// </summary>
        internal SurfaceSelector(Node parentNode, int index, XmlElement element) : base(parentNode, index, element)
        {
        }

        /// <summary>
        /// Creates a detached selector. The name is stored directly in the field as
        /// Node.UndefinedName, so the Name getter does not read the element, and the tooltip gets
        /// that name.
        /// </summary>
        public SurfaceSelector()
        { 
            _elementIndex = 0;
            _name = Node.UndefinedName;
            SetToolTip();
        }

        /// <summary>
        /// Returns the current counter and then increments it, so one selector's children get 0, 1,
        /// 2 and so on.
        /// </summary>
        internal override int GetNextIndex(Node child)
        {
            return _elementIndex++;
        }
        
        /// <summary>
        /// The key is the name, so renaming a selector changes its key in keyed collections; the
        /// Name setter signals this through OnKeyChanged.
        /// </summary>
        public override string Key
        {
            get
            {
                return Name;
            }
        }

        protected internal override bool CanHaveMessages
        {
            get
            {
                return false;
            }
        }

        public override string ElementName
        {
            get
            {
                return SurfaceSelectorName;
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

        /// <summary>
        /// The model id is also the name, so it changes on rename.
        /// </summary>
        public override string ModelId
        {
            get
            {
                return Name;
            }
        }

        [Category("Model")]
        [DisplayName("Selects Nothing")]
        [Description("Determines if this selector selects nothing.")]
        [ModelLevel(ModelLevel.SytaRa)]
        public bool SelectsNothing
        {
            // True whenever Expression is null or empty; in that case every Selects... property
            // also reports no match.
            get
            {
                return String.IsNullOrEmpty(Expression);
            }
        }

        public static string GetCategoryPathSelectorExpression(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }
            return CategoryPathExpressionPrefix + ConvertUtilities.EscapeXml(path) + CategoryPathExpressionSuffix;
        }

        [Category("Model")]
        [DisplayName("Selects Category Path")]
        [Description("Determines if this selector selects a category path.")]
        [ModelLevel(ModelLevel.SytaRa)]
        public string SelectsCategoryPath
        {
            get
            {
                // Returns null unless the stored text has exactly this prefix and suffix; an
                // equivalent expression written with other spacing or quotes is not recognized.
                if (Expression == null) return null;
                if (!Expression.StartsWith(CategoryPathExpressionPrefix)) return null;
                if (!Expression.EndsWith(CategoryPathExpressionSuffix)) return null;

                // Strips the prefix and suffix, leaving the escaped value between them; it is not
                // unescaped, so "a&b" comes back as "a&amp;b".
                return Expression.Substring(CategoryPathExpressionPrefix.Length, Expression.Length - CategoryPathExpressionPrefix.Length - CategoryPathExpressionSuffix.Length);
            }
        }


        /// <summary>
        /// Builds an expression that matches a type by its CLR full name, in the same shape as the
        /// category path expression.
        /// </summary>
        public static string GetBaseTypeSelectorExpression(string clrFullTypeName)
        {
            if (clrFullTypeName == null)
            {
                throw new ArgumentNullException("name");
            }
            return ClrFullTypeNameExpressionPrefix + ConvertUtilities.EscapeXml(clrFullTypeName) + ClrFullTypeNameExpressionSuffix;
        }

        [Category("Model")]
        [DisplayName("Selects Base Type")]
        [Description("Determines if this selector selects a base type (entity, enumeration).")]
        [ModelLevel(ModelLevel.SytaRa)]
        public string SelectsBaseType
        {
            get
            {
                if (Expression == null) return null;
                if (!Expression.StartsWith(ClrFullTypeNameExpressionPrefix)) return null;
                if (!Expression.EndsWith(ClrFullTypeNameExpressionSuffix)) return null;

                return Expression.Substring(ClrFullTypeNameExpressionPrefix.Length, Expression.Length - ClrFullTypeNameExpressionPrefix.Length - ClrFullTypeNameExpressionSuffix.Length);
            }
        }

        /// <summary>
        /// Builds an expression that matches a namespace attribute; a null namespace throws.
        /// </summary>
        public static string GetNamespaceSelectorExpression(string ns)
        {
            if (ns == null)
            {
                throw new ArgumentNullException("ns");
            }
            return NamespaceExpressionPrefix + ConvertUtilities.EscapeXml(ns) + NamespaceExpressionSuffix;
        }

        [Category("Model")]
        [DisplayName("Selects Namespace")]
        [Description("Determines if this selector selects a namespace.")]
        [ModelLevel(ModelLevel.SytaRa)]
        public string SelectsNamespace
        {
            get
            {
                if (Expression == null) return null;
                if (!Expression.StartsWith(NamespaceExpressionPrefix)) return null;
                if (!Expression.EndsWith(NamespaceExpressionSuffix)) return null;

                return Expression.Substring(NamespaceExpressionPrefix.Length, Expression.Length - NamespaceExpressionPrefix.Length - NamespaceExpressionSuffix.Length);
            }
        }

        public static bool IsSelectsAllExpression(string expression)
        {
            if (String.IsNullOrEmpty(expression))
            {
                return false;
            }
            if (expression == DefaultSelectsAllExpression)
            {
                return true;
            }
            if (expression == Functions.GetSelectSurfaceAllXPath("*", false, true))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only the single default string is accepted; null or empty returns false.
        /// </summary>
        public static bool IsSelectsAllBaseTypesExpression(string expression)
        {
            if (String.IsNullOrEmpty(expression))
            {
                return false;
            }
            if (expression == DefaultSelectsAllBaseTypesExpression)
            {
                return true;
            }
            return false;
        }

        [Category("Model")]
        [DisplayName("Selects All Base Types")]
        [Description("Determines if this selector selects all base types (entities, enumerations).")]
        [ModelLevel(ModelLevel.SytaRa)]
        public bool SelectsAllBaseTypes
        {
            get
            {
                return IsSelectsAllBaseTypesExpression(Expression);
            }
        }

        [Category("Model")]
        [DisplayName("Selects All")]
        [Description("Determines if this selector selects all concepts.")]
        [ModelLevel(ModelLevel.SytaRa)]
        public bool SelectsAll
        {
            get
            {
                return IsSelectsAllExpression(Expression);
            }
        }

        public override NodeType NodeType
        {
            get
            {
                return NodeType.SurfaceSelector;
            }
        }

        /// <summary>
        /// Cached name; null means it has not yet been read from the element.
        /// </summary>
        private string _name;

        /// <summary>
        /// Gets the text the designers show as the selector's tool tip: its name.
        /// </summary>
        [Browsable(false)]
        public string ToolTipText { get; private set; }

        /// <summary>
        /// Called only from the parameterless constructor and the Name setter, so a name the getter
        /// reads lazily is not copied into the tooltip.
        /// </summary>
        private void SetToolTip()
        {
            ToolTipText = _name;
        }

        [Category("Model")]
        [DisplayName("Name")]
        [Description("Defines this selector name.")]
        [ModelLevel(ModelLevel.SytaRa)]
        [ModelValue(AlwaysWrite=true)]
        public string Name
        {
            get
            {
                // On first access, reads the name attribute and caches it. A missing attribute is
                // reported through Project.Throw and the field stays null, so the next access
                // reads the element again.
                if (_name == null)
                {
                    _name = XmlUtilities.GetAttribute<string>(Element, "name", null);
                    if (_name == null)
                    {
                        Project.Throw(Project, new CodeFluentException(this, DesignResources.RequiredAttributeMissing(Node.GetElementTrace(Element))));
                    }
                }
                return _name;
            }
            set
            {
                // Reading Name here triggers the lazy load. If the name still comes back null, the
                // assignment is ignored.
                if (Name == null)
                {
                    return;
                }
                if (String.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("name", DesignResources.NameCantBeEmpty);
                }
                // The previous attribute value is captured before it is overwritten so that
                // OnKeyChanged receives the old key.
                string oldName = XmlUtilities.GetAttribute<string>(Element, "name", null);
                XmlUtilities.SetAttribute(Element, "name", value);
                _name = value;
                SetToolTip();
                OnKeyChanged(oldName);
            }
        }

        [Category("Model")]
        [DisplayName("Expression")]
        [Description("Defines the selectors M3 expression.")]
        [ModelLevel(ModelLevel.SytaRa)]
        [ModelValue(null)]
        public string Expression
        {
            get
            {
                // The raw attribute goes through ConvertUtilities.Nullify, and every Selects...
                // test starts from the result.
                return ConvertUtilities.Nullify(XmlUtilities.GetAttribute<string>(Element, "expression", null), true);
            }
            set
            {
                // Surrounding whitespace is trimmed before storing, so padding does not break the
                // exact-string and prefix/suffix comparisons; null is passed through unchanged.
                XmlUtilities.SetAttribute(Element, "expression", value != null ? value.Trim() : value);
            }
        }

        [Category("Model")]
        [DisplayName("Include")]
        [ModelValue(true)]
        [Description("Determines if this selector includes concepts or excludes concepts.")]
        [ModelLevel(ModelLevel.SytaRa)]
        public bool Include
        {
            get
            {
                // A missing include attribute counts as true, so selectors include concepts by
                // default.
                return XmlUtilities.GetAttribute(Element, "include", true);
            }
            set
            {
                // Stores "true" or "false" in lower case, the lowered form of bool.ToString().
                XmlUtilities.SetAttribute(Element, "include", value.ToString().ToLowerInvariant());
            }
        }
    }
}
