using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace GalreTo.Runtime.Utilities
{
    /// <summary>
    /// Regroups test and replacement using regular expression.
    /// </summary>
    public class SearchAndReplace
    {
        private readonly Regex _regex;
        private readonly NameValueCollectionCollection _replacements;

        /// <summary>
        /// Initializes a new instance of <see cref="SearchAndReplace"/>.
        /// </summary>
        /// <param name="pattern">A search pattern.</param>
        /// <param name="replacements">A semi-column based list of replacements ({ index or name }="replacement").</param>
        public SearchAndReplace(string pattern, string replacements) : this(pattern, replacements, RegexOptions.IgnoreCase) { }

        /// <summary>
        /// Initializes a new instance of <see cref="SearchAndReplace"/>.
        /// </summary>
        /// <param name="pattern">A search pattern.</param>
        /// <param name="replacements">A semi-column based list of replacements ({ index or name }="replacement").</param>
        /// <param name="regexOptions">Regular expression options.</param>
        public SearchAndReplace(string pattern, string replacements, RegexOptions regexOptions) : this(pattern, replacements, regexOptions, ';', '"', '=') { }

        /// <summary>
        /// Initializes a new instance of <see cref="SearchAndReplace"/>.
        /// </summary>
        /// <param name="pattern">A search pattern.</param>
        /// <param name="replacements">A semi-column based list of replacements ({ index or name }="replacement").</param>
        /// <param name="regexOptions">Regular expression options.</param>
        /// <param name="separator">The separator character, default is an semi-column ';'.</param>
        /// <param name="quote">The quote character, default is a double-quote '"'.</param>
        /// <param name="assignment">The assignment character, default is an equal '='.</param>
        public SearchAndReplace(string pattern, string replacements, RegexOptions regexOptions, char separator, char quote, char assignment)
        {
            if (pattern == null)
                throw new ArgumentNullException("pattern");
            if (replacements == null)
                throw new ArgumentNullException("replacements");

            this._regex = new Regex(pattern, regexOptions);
            // Replacements are looked up by group name. Unnamed groups are looked up by their
            // number as text, "1", "2", and so on.
            this._replacements = new NameValueCollectionCollection(replacements, separator, quote, assignment, false, false);
        }

        /// <summary>
        /// Replaces the specified input.
        /// </summary>
        /// <param name="input">The input.</param>
        public string Replace(string input)
        {
            if (input == null)
                return input;

            // Each match is rebuilt by Evaluator, so groups that have no entry in the replacement
            // list are kept as they were.
            return this._regex.Replace(input, new MatchEvaluator(this.Evaluator));
        }

        /// <summary>
        /// Evaluates the specified match.
        /// </summary>
        /// <param name="match">The match.</param>
        /// <exception cref="System.ArgumentNullException">match</exception>
        protected virtual string Evaluator(Match match)
        {
            if (match == null)
                throw new ArgumentNullException("match");

            int i = 0;

            StringBuilder result = new StringBuilder();
            int valueIndex = 0;
            // Groups are visited in number order, and group 0 is the whole match. An entry keyed
            // "0" therefore replaces the entire match, and any later group then starts before
            // valueIndex, so Substring gets a negative length and throws.
            foreach (Group group in match.Groups)
            {
                string replacement = this._replacements.GetValue(this._regex.GroupNameFromNumber(i), 0, null);
                if (replacement != null && group.Success)
                {
                    // Offsets are relative to the match. For a match "ab12" at index 10 with group
                    // "12" at index 12, this copies "ab" and valueIndex becomes 4.
                    result.Append(match.Value.Substring(valueIndex, group.Index - match.Index - valueIndex));
                    valueIndex = group.Index - match.Index + group.Length;
                    // The replacement is a composite format string where {0} stands for the
                    // group's text, so literal braces in it must be doubled.
                    result.Append(string.Format(CultureInfo.CurrentCulture, replacement, group.Value));
                }
                i++;
            }
            // This copies whatever follows the last replaced group, or the whole match when
            // nothing was replaced.
            result.Append(match.Value.Substring(valueIndex, match.Value.Length - valueIndex));

            return result.ToString();
        }
    }
}
