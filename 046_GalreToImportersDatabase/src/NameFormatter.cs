using GalreTo.Model.Common.Design;
using GalreTo.Runtime.Utilities;
using System.ComponentModel;
using System.Text.RegularExpressions;
using GalreTo.Runtime.Design;
using GalreTo.Runtime;

namespace GalreTo.Importers.Database
{
	/// <summary>
	/// Represents a name formatter.
	/// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class NameFormatter
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="NameFormatter"/> class.
		/// </summary>
		public NameFormatter()
		{
			// Both defaults match their IgnoreCase DefaultValue attributes.
			this.RegexOptions = RegexOptions.IgnoreCase;
			this.ExcludeRegexOptions = RegexOptions.IgnoreCase;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NameFormatter"/> class.
		/// </summary>
		public NameFormatter(string search, string replace, RegexOptions regexOptions) : this()
		{
			// This overload sets only the Search options. ExcludeRegexOptions keeps IgnoreCase
			// from the default constructor.
			this.Search = search;
			this.Replace = replace;
			this.RegexOptions = regexOptions;
		}

		/// <summary>
		/// Returns a string that represents the class.
		/// </summary>
		/// <returns>A string that represents the class.</returns>
		public override string ToString()
		{
			return "[Search: " + this.Search + ";" +
				"Replace: " + this.Replace + ";" +
				"Excludes: " + this.Excludes + ";" +
				"RegexOptions: " + this.RegexOptions + ";" +
				"ExcludeRegexOptions: " + this.ExcludeRegexOptions + "]";
		}

		/// <summary>
		/// Gets or sets the search value.
		/// </summary>
		/// <value>The search value.</value>
		[DisplayName("Search")]
		[Category("Input")]
		[Description("Defines the search pattern.")]
		[ModelLevel(ModelLevel.Advanced)]
		[DefaultValue(null)]
		public string Search { get; set; }

		/// <summary>
		/// Gets or sets the replace value.
		/// </summary>
		/// <value>The replace value.</value>
		[DisplayName("Replace")]
		[Category("Input")]
		[Description("Defines the replace pattern.")]
		[ModelLevel(ModelLevel.Advanced)]
		[DefaultValue(null)]
		public string Replace { get; set; }

		/// <summary>
		/// Gets or sets the exclude value.
		/// </summary>
		/// <value>The exclude value.</value>
		[DisplayName("Excludes")]
		[Category("Input")]
		[Description("Defines a comma separated list of regular expression. If the input matches one of these expression, it will not be considered as a match.")]
		[ModelLevel(ModelLevel.Advanced)]
		[DefaultValue(null)]
		public string Excludes
		{
			get
			{
				return this._excludes;
			}
			set
			{
				this._excludes = value;
				// The pattern table is rebuilt on every assignment, so it always follows Excludes.
				// Because the text is split on every comma, a pattern cannot itself contain a
				// comma.
				this._excludeTable = ConvertUtilities.SplitToDistinctDictionary(this._excludes, ',');
			}
		}
		private string _excludes;
		private DistinctDictionary<string> _excludeTable;

		/// <summary>
		/// Gets or sets a value that determines the regular expression behavior for the Search property.
		/// </summary>
		/// <value>The regular expression options/</value>
		[DisplayName("Regex Options")]
		[Category("Input")]
		[Description("Defines regular expression options for the Search property.")]
		[ModelLevel(ModelLevel.Advanced)]
		[Editor(typeof(EnumEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[DefaultValue(RegexOptions.IgnoreCase)]
		public RegexOptions RegexOptions { get; set; }

		/// <summary>
		/// Gets or sets a value that determines the regular expression behavior for the Excludes property.
		/// </summary>
		/// <value>The regular expression options/</value>
		[DisplayName("Exclude Regex Options")]
		[Category("Input")]
		[Description("Defines regular expression options for the Excludes property.")]
		[ModelLevel(ModelLevel.Advanced)]
		[Editor(typeof(EnumEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[DefaultValue(RegexOptions.IgnoreCase)]
		public RegexOptions ExcludeRegexOptions { get; set; }

		/// <summary>
		/// Excludes the specified input.
		/// </summary>
		/// <param name="input">The input.</param>
		public bool Exclude(string input)
		{
			// A null input counts as excluded.
			if (input == null)
				return true;
			// With no Excludes set, nothing is excluded.
			if (_excludeTable == null)
				return false;
			foreach (string exclude in this._excludeTable)
			{
				// Matches are unanchored, so "ID" also excludes "USER_ID", and with IgnoreCase
				// also "userid". The first matching pattern decides.
				if (Regex.IsMatch(input, exclude, this.ExcludeRegexOptions))
					return true;
			}
			return false;
		}
	}
}
