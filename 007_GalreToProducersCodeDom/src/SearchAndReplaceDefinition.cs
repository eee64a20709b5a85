namespace GalreTo.Producers.CodeDom
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml;

    using GalreTo.Model;
    using GalreTo.Model.Common;
    using GalreTo.Producers.CodeDom.Resources;
    using GalreTo.Runtime.Utilities;

    /// <summary>
    /// Represents a native code search and replace definition.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Project")]
    public sealed class SearchAndReplaceDefinition : IComparable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SearchAndReplaceDefinition"/> class.
        /// </summary>
        /// <param name="project">The owner project.</param>
        /// <param name="search">Search expression.</param>
        /// <param name="replace">Replace expression.</param>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Helps")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.ArgumentNullException.#ctor(System.String)", Justification = "Argument, not message.")]
        public SearchAndReplaceDefinition(Project project, string search, string replace)
            : this(project, search, replace, 0, RegexOptions.IgnoreCase)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchAndReplaceDefinition"/> class.
        /// </summary>
        /// <param name="project">The owner project.</param>
        /// <param name="search">Search expression.</param>
        /// <param name="replace">Replace expression.</param>
        /// <param name="sortOrder">The precedence order to apply this regular expression over the code.</param>
        /// <param name="options">The regular expression options that specify options for matching.</param>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Helps")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.ArgumentNullException.#ctor(System.String)", Justification = "Argument, not message.")]
        public SearchAndReplaceDefinition(Project project, string search, string replace, int sortOrder, RegexOptions options)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }

            if (search == null)
            {
                throw new ArgumentNullException("search");
            }

            if (replace == null)
            {
                throw new ArgumentNullException("replace");
            }

            Project = project;
            Search = search;
            Replace = replace;
            SortOrder = sortOrder;
            Options = options;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchAndReplaceDefinition"/> class.
        /// </summary>
        /// <param name="project">The owner project.</param>
        /// <param name="node">The XML element node that defines this definition.</param>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Helps")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.ArgumentNullException.#ctor(System.String)", Justification = "Argument, not message.")]
        public SearchAndReplaceDefinition(Project project, XmlNode node)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }

            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            Project = project;

            // Nullify with true treats empty and whitespace-only attributes as absent, so a blank
            // searchExpression is rejected rather than matching everywhere.
            Search = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "searchExpression", (string)null), true);
            if (Search == null)
            {
                throw new CodeFluentCodeDomProducerException(SR.GetString("missingSearchAttribute", node.OuterXml));
            }

            // Placeholder {0} in the attribute is replaced by the project's default namespace
            // before the pattern is compiled. For example, "{0}\.Data" becomes "Acme.Data" when
            // the namespace is "Acme". Literal braces in the pattern must therefore be doubled as
            // "{{" and "}}", or string.Format throws a FormatException.
            Search = string.Format(CultureInfo.CurrentCulture, Search, Project.DefaultNamespace);

            // An empty replaceExpression is rejected here, so an XML rule cannot be used only to
            // delete text. The code constructors still accept an empty string.
            Replace = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node, "replaceExpression", (string)null), true);
            if (Replace == null)
            {
                throw new CodeFluentCodeDomProducerException(SR.GetString("missingReplaceAttribute", node.OuterXml));
            }

            // The replace text goes through the same {0} formatting as the search text, so literal
            // braces in it must be doubled too.
            Replace = string.Format(CultureInfo.CurrentCulture, Replace, Project.DefaultNamespace);

            // When no sortOrder attribute is given, XML rules default to -1, and the code
            // constructor defaults to 0. Sorting therefore places unordered XML rules ahead of
            // code-built ones.
            SortOrder = XmlUtilities.GetAttribute(node, "sortOrder", -1, CultureInfo.CurrentCulture);
            // Without an options attribute, matching is case-insensitive, the same as the
            // three-argument constructor.
            Options = XmlUtilities.GetAttribute(node, "options", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Gets the owner project of this regular expression.
        /// </summary>
        public Project Project { get; private set; }

        /// <summary>
        /// Gets the regular expression options that specify options for matching.
        /// </summary>
        public RegexOptions Options { get; private set; }

        /// <summary>
        /// Gets the search expression.
        /// </summary>
        public string Search { get; private set; }

        /// <summary>
        /// Gets the replace expression.
        /// </summary>
        public string Replace { get; private set; }

        /// <summary>
        /// Gets the precedence order to apply this regular expression over the code.
        /// </summary>
        public int SortOrder { get; private set; }

        #region IComparable Members

        /// <summary>
        /// Compares the current instance with another object of the same type.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "9#")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1#")]
        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "Must to implement IComparable interface.")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.ArgumentException.#ctor(System.String)", Justification = "Argument, not message.")]
        public int CompareTo(object obj)
        {
            // Only other definitions are comparable. A null or foreign object throws, so mixing
            // types in the sort list makes Sort fail.
            SearchAndReplaceDefinition other = obj as SearchAndReplaceDefinition;
            if (other == null)
            {
                throw new ArgumentException();
            }

            // Only SortOrder is compared, so rules with equal order have no defined relative
            // position after an ArrayList sort, which is not stable.
            return SortOrder.CompareTo(other.SortOrder);
        }

        #endregion
    }
}
