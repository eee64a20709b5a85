using System;
using System.Collections.Generic;
using System.Globalization;

namespace GalreTo.Runtime.Utilities
{
    /// <summary>
    /// Represents a list stored as one text: its items joined by <see cref="GalreToConfiguration.StringArraySeparator"/>.
    /// </summary>
    public class PersistentList<T> : List<T>
    {
        /// <summary>Initializes an empty list.</summary>
        public PersistentList()
        {
        }

        /// <summary>Initializes a list from its stored text.</summary>
        public PersistentList(string text)
        {
            if (string.IsNullOrEmpty(text))
                return;

            foreach (string part in text.Split(GalreToConfiguration.StringArraySeparator))
            {
                Add(ConvertUtilities.ChangeType(part, default(T), CultureInfo.InvariantCulture));
            }
        }

        /// <summary>Gets the stored text of the list.</summary>
        public override string ToString()
        {
            string[] parts = new string[Count];
            for (int i = 0; i < Count; i++)
            {
                parts[i] = ConvertUtilities.ChangeType<string>(this[i], null, CultureInfo.InvariantCulture);
            }
            return string.Join(GalreToConfiguration.StringArraySeparator.ToString(), parts);
        }
    }
}
