using System;
using System.Collections.Generic;
using System.Globalization;

namespace GalreTo.Runtime.Utilities
{
    /// <summary>
    /// Defines how <see cref="Slug.Create(string, SlugOptions)"/> builds a slug.
    /// </summary>
    public class SlugOptions
    {
        /// <summary>The default separator.</summary>
        public const string DefaultSeparator = "-";

        /// <summary>Initializes a new instance with the default options: lower-case letters and digits separated by "-", 80 characters at most.</summary>
        public SlugOptions()
        {
            MaximumLength = 80;
            Separator = DefaultSeparator;
            ToLower = true;
            Culture = CultureInfo.InvariantCulture;
            AllowedUnicodeCategories = new List<UnicodeCategory>
            {
                UnicodeCategory.UppercaseLetter,
                UnicodeCategory.LowercaseLetter,
                UnicodeCategory.DecimalDigitNumber,
            };
        }

        /// <summary>Gets or sets the maximum length; zero or less means no limit.</summary>
        public int MaximumLength { get; set; }

        /// <summary>Gets or sets a value indicating whether the text is cut to the maximum length before it is processed.</summary>
        public bool EarlyTruncate { get; set; }

        /// <summary>Gets or sets the separator put in place of runs of other characters.</summary>
        public string Separator { get; set; }

        /// <summary>Gets or sets a value indicating whether the slug may end with the separator.</summary>
        public bool CanEndWithSeparator { get; set; }

        /// <summary>Gets or sets a value indicating whether upper-case letters are lower-cased.</summary>
        public bool ToLower { get; set; }

        /// <summary>Gets or sets a value indicating whether lower-case letters are upper-cased.</summary>
        public bool ToUpper { get; set; }

        /// <summary>Gets or sets the culture used to change case; null means the invariant rules.</summary>
        public CultureInfo Culture { get; set; }

        /// <summary>Gets the categories of the characters that are kept.</summary>
        public IList<UnicodeCategory> AllowedUnicodeCategories { get; private set; }

        /// <summary>Determines whether a character of an allowed category is kept.</summary>
        public virtual bool IsAllowed(char character)
        {
            return true;
        }

        /// <summary>Gets the text written for a kept character.</summary>
        public virtual string Replace(char character)
        {
            return character.ToString();
        }
    }
}
