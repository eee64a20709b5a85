using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;

namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// Represents a collection of <see cref="SearchAndReplaceDefinition"/> objects.
    /// </summary>
    public sealed class SearchAndReplaceDefinitionCollection : IEnumerable
    {
        /// <summary>
        /// Kept as an untyped ArrayList. Only Add puts items in, so every element is a non-null
        /// SearchAndReplaceDefinition, and foreach casts rely on that.
        /// </summary>
        private readonly ArrayList _list;

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchAndReplaceDefinitionCollection"/> class.
        /// </summary>
        public SearchAndReplaceDefinitionCollection()
        {
            _list = new ArrayList();
        }

        /// <summary>
        /// Sorts the elements in the entire <see cref="SearchAndReplaceDefinitionCollection"/> using the default comparer.
        /// </summary>
        public void Sort()
        {
            // A null comparer makes ArrayList use each element's IComparable, which orders rules
            // by SortOrder.
            Sort(null);
        }

        /// <summary>
        /// Sorts the elements in the entire <see cref="SearchAndReplaceDefinitionCollection"/> using the specified comparer.
        /// </summary>
        /// <param name="comparer">The <see cref="IComparer"/> implementation to use when comparing elements.
        /// -or-
        /// <c>null</c> to use the <see cref="IComparable"/> implementation of each element.</param>
        public void Sort(IComparer comparer)
        {
            // This sorts in place. Run applies rules in the current list order, so sort before Run
            // if precedence matters.
            _list.Sort(comparer);
        }

        /// <summary>
        /// Gets the number of contained definitions.
        /// </summary>
        public int Count
        {
            get { return _list.Count; }
        }

        /// <summary>
        /// Removes a definition.
        /// </summary>
        /// <param name="definition">The definition to remove.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "Remove")]
        public void Remove(SearchAndReplaceDefinition definition)
        {
            if (definition == null)
            {
                throw new ArgumentNullException("definition");
            }

            _list.Remove(definition);
        }

        /// <summary>
        /// Adds a new definition to this collection.
        /// </summary>
        /// <param name="definition">The definition to add.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "Add")]
        public int Add(SearchAndReplaceDefinition definition)
        {
            if (definition == null)
            {
                throw new ArgumentNullException("definition");
            }

            return _list.Add(definition);
        }

        /// <summary>
        /// Returns an enumerator that can iterate through a collection.
        /// </summary>
        /// <returns>An enumerator over the definitions.</returns>
        public IEnumerator GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        /// <summary>
        /// Performs the search and replace code operation.
        /// </summary>
        /// <param name="text">Source text.</param>
        /// <returns>Resulting text.</returns>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Not possible.")]
        public string Run(string text)
        {
            if (text == null)
            {
                return null;
            }

            // The original is kept so the caller can tell whether any rule changed the text.
            string old = text;
            foreach (SearchAndReplaceDefinition definition in this)
            {
                // Each rule sees the output of the previous ones. Order matters: a later rule can
                // match or undo text produced by an earlier one.
                text = Regex.Replace(text, definition.Search, definition.Replace, definition.Options);
            }

            // Returning null means "unchanged". Null input also returns null, so callers cannot
            // tell the two cases apart. Strings are compared by value, so a rule that rewrites
            // text to identical content also counts as unchanged.
            if (old == text)
            {
                return null;
            }

            return text;
        }
    }
}
