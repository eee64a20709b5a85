using System.ComponentModel;
using System.Drawing.Design;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using GalreTo.Model.Common.Design;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Producers.CodeDom
{
	/// <summary>
    /// Represents a search and replace action.
	/// </summary>
	public class SearchAndReplaceProducerPatch
	{
		/// <summary>
        /// Initializes a new instance of the <see cref="SearchAndReplaceProducerPatch"/> class.
		/// </summary>
		public SearchAndReplaceProducerPatch()
		{
			// These defaults must match the DefaultValue attributes and the fallbacks in WriteTo
			// and ReadFrom. WriteTo omits a value equal to its default, and ReadFrom supplies the
			// default when the attribute is missing.
			this.ReplaceSeparator = ';';
			this.ReplaceQuote = '\"';
			this.ReplaceAssignment = '=';
            this.RegexOptions = System.Text.RegularExpressions.RegexOptions.Compiled | RegexOptions.IgnoreCase;
		}
        /// <summary>
        /// Returns a <see cref="String"/> that represents the current <see cref="SearchAndReplaceProducerPatch"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="String"/> that represents the current <see cref="SearchAndReplaceProducerPatch"/>.
        /// </returns>
		public override string ToString()
		{
            // Only Path, Pattern and Replace are shown; a null value appears as empty text.
            return "Path:" + this.Path
                + ", Pattern:" + this.Pattern
                + ", Replace:" + this.Replace;
		}
        #region Xml

        internal void WriteTo(XmlElement element)
        {
            XmlUtilities.SetAttribute(element, "path", this.Path);
            XmlUtilities.SetAttribute(element, "pattern", this.Pattern);
            XmlUtilities.SetAttribute(element, "replace", this.Replace);
            XmlUtilities.SetAttribute(element, "fileSearchPattern", this.FileSearchPattern);
            XmlUtilities.SetAttribute(element, "directorySearchPattern", this.DirectorySearchPattern);

            // Omitted when it equals the constructor default, and ReadFrom restores ';' when the
            // attribute is missing. Changing one default without the other changes round-tripped
            // values.
            if (this.ReplaceSeparator != ';')
                XmlUtilities.SetAttribute(element, "replaceSeparator", this.ReplaceSeparator.ToString());

            if (this.ReplaceQuote != '\"')
                XmlUtilities.SetAttribute(element, "replaceQuote", this.ReplaceQuote.ToString());

            if (this.ReplaceAssignment != '=')
                XmlUtilities.SetAttribute(element, "replaceAssignment", this.ReplaceAssignment.ToString());

            // Flags are written as the enum's name text, e.g. "IgnoreCase, Multiline". The default
            // combination Compiled | IgnoreCase is not written at all.
            if (this.RegexOptions != (System.Text.RegularExpressions.RegexOptions.Compiled | RegexOptions.IgnoreCase))
                XmlUtilities.SetAttribute(element, "regexOptions", RegexOptions.ToString());

            // WebName is written, so reading it back goes through the name branch of ReadFrom.
            if (this.Encoding != null)
                XmlUtilities.SetAttribute(element, "encoding", this.Encoding.WebName);
        }

        internal void ReadFrom(XmlElement element)
        {
            this.Path = XmlUtilities.GetAttribute<string>(element, "path", null);
            this.Pattern = XmlUtilities.GetAttribute<string>(element, "pattern", null);
            this.Replace = XmlUtilities.GetAttribute<string>(element, "replace", null);
            this.FileSearchPattern = XmlUtilities.GetAttribute<string>(element, "fileSearchPattern", null);
            this.DirectorySearchPattern = XmlUtilities.GetAttribute<string>(element, "directorySearchPattern", null);
            // Each character attribute falls back to the same default the constructor sets.
            this.ReplaceSeparator = XmlUtilities.GetAttribute(element, "replaceSeparator", ';');
            this.ReplaceQuote = XmlUtilities.GetAttribute(element, "replaceQuote", '\"');
            this.ReplaceAssignment = XmlUtilities.GetAttribute(element, "replaceAssignment", '=');
            this.RegexOptions = XmlUtilities.GetAttribute<RegexOptions>(element, "regexOptions", System.Text.RegularExpressions.RegexOptions.Compiled | RegexOptions.IgnoreCase);
            string e = XmlUtilities.GetAttribute<string>(element, "encoding", null);
            // An absent or empty attribute leaves Encoding as it was (null for a new instance)
            // rather than resetting it.
            if (!string.IsNullOrEmpty(e))
            {
                int cp;
                // A value that parses as an integer, such as "1252", is taken as a code page;
                // anything else, such as "utf-8", is taken as an encoding name.
                // Encoding.GetEncoding throws for an unknown code page or name, leaving the
                // properties above already assigned.
                if (int.TryParse(e, out cp))
                {
                    this.Encoding = System.Text.Encoding.GetEncoding(cp);
                }
                else
                {
                    this.Encoding = System.Text.Encoding.GetEncoding(e);
                }
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets a value indicating the path of the file(s) to process.
        /// </summary>
        /// <value>
        /// The directory.
        /// </value>
        [DisplayName("Path")]
        [Description("Defines a directory path or a file path. If relative, it is based from the directory containing the project root part.")]
        [Category("Production")]
        [ModelLevel(ModelLevel.Major)]
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets the regular expression pattern that defines matching groups.
        /// </summary>
        /// <value>The search pattern.</value>
        [Category("Production")]
        [Description("A regular expression that defines matching groups (see regex documentation for matching groups syntax).")]
        [DisplayName("Search Pattern")]
        [ModelLevel(ModelLevel.Major)]
        public string Pattern { get; set; }

        /// <summary>
        /// Gets or sets the replacement text.
        /// </summary>
        /// <value>The replace.</value>
        [Category("Production")]
        [DisplayName("Replace")]
        [Description("A comma separated list of key=value pairs, with a group name as the key, and the replacement string as the value.")]
        [ModelLevel(ModelLevel.Major)]
        public string Replace { get; set; }

        /// <summary>
        /// Gets or sets the replace separator. Character used to separate replacements in the Replace text. 
        /// </summary>
        /// <value>The replace separator.</value>
        [DefaultValue(';')]
        [Category("Production")]
        [DisplayName("Replace Separator Character")]
        [ModelLevel(ModelLevel.Major)]
        public char ReplaceSeparator { get; set; }

        /// <summary>
        /// Gets or sets the replace quote.
        /// </summary>
        /// <value>The replace quote.</value>
        [Category("Production")]
        [DisplayName("Replace Quote Character")]
        [DefaultValue('\"')]
        [ModelLevel(ModelLevel.Major)]
        public char ReplaceQuote { get; set; }

        /// <summary>
        /// Gets or sets the replace assignment.
        /// </summary>
        /// <value>The replace assignment.</value>
        [Category("Production")]
        [DisplayName("Replace Assignment Character")]
        [DefaultValue('=')]
        [ModelLevel(ModelLevel.Major)]
        public char ReplaceAssignment { get; set; }

        /// <summary>
        /// Gets or sets the file filter.
        /// </summary>
        /// <value>The file filter.</value>
        [Category("Production")]
        [DisplayName("File Search Pattern")]
        [Description("Defines a file filter expression. Only used if 'path' points to a directory.")]
        [ModelLevel(ModelLevel.Major)]
        public string FileSearchPattern { get; set; }

        /// <summary>
        /// Gets or sets the directory filter.
        /// </summary>
        /// <value>The directory filter.</value>
        [Category("Production")]
        [DisplayName("Directory Search Pattern")]
        [Description("Defines a directory filter expression. Only used if 'path' points to a directory.")]
        [ModelLevel(ModelLevel.Major)]
        public string DirectorySearchPattern { get; set; }

        /// <summary>
        /// Gets or sets the encoding.
        /// </summary>
        /// <value>The encoding.</value>
        [Category("Production")]
        [Description("Defines the encoding to use to read and write files.")]
        [Editor(typeof(Runtime.Design.EncodingEditor), typeof(UITypeEditor))]
        [ModelLevel(ModelLevel.Minor)]
        public Encoding Encoding { get; set; }

        /// <summary>
        /// Gets or sets the regular expression options.
        /// </summary>
        /// <value>The regular expression options.</value>
        [Category("Production")]
        [DisplayName("Regular Expression Options")]
        [Description("Enumerated values to use to set regular expression options.")]
        [Editor(typeof(Runtime.Design.EnumEditor), typeof(UITypeEditor))]
        [DefaultValue(System.Text.RegularExpressions.RegexOptions.Compiled | RegexOptions.IgnoreCase)]
        [ModelLevel(ModelLevel.Minor)]
        public RegexOptions RegexOptions { get; set; }
	}
}
