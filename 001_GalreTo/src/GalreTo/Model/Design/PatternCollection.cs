using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Windows.Forms;
using GalreTo.Model;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Packaging;
using GalreTo.Runtime;
using GalreTo.Runtime.BinaryServices;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Design.Resources;
namespace GalreTo.Model.Design {
    /// <summary>
    /// Represents a collection of <see cref="Pattern"/> objects.
    /// </summary>
    [global::System.ComponentModel.Editor(typeof(ReadOnlyCollectionEditor), typeof(global::System.Drawing.Design.UITypeEditor))]
    [TypeConverter(typeof(CollectionTypeConverter))]
    public sealed class PatternCollection : ChildNodeCollection<Pattern>
    {
        #region ctors

        /// <summary>
        /// Initializes a new instance of the <see cref="PatternCollection"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        internal PatternCollection(Node parent): base(parent)
        {

        }

        #endregion
        #region methods

        /// <summary>
        /// Creates a new empty collection that derives from this instance.
        /// </summary>
        /// <returns>
        /// A new empty collection that derives from this instance.
        /// </returns>
        protected override SortableBindingCollection<Pattern, string> CloneEmptyCollection()
        {
            // The clone gets no parent, so it is detached from the model tree until inserted
            // somewhere.
            return new PatternCollection(null);
        }

        /// <summary>
        /// Called by the <see cref="IList"/> interface before an item is inserted into the collection.
        /// </summary>
        /// <param name="index"> The zero-based index at which <paramref name="item"/> should be inserted.</param>
        /// <param name="item">The item to insert.</param>
        protected override void InsertItem(int index, Pattern item)
        {
            if (item != null)
            {
                // A pattern without a namespace URI cannot be keyed, so it is rejected before the
                // duplicate lookup.
                if (item.NamespaceUri == null)
                {
                    Project.Throw(item.Project, new CodeFluentException(Parent, SR.InvalidNamespaceUri(Node.GetElementTrace(item.Element))));
                    // The return matters when Project.Throw only reports the error instead of
                    // throwing; the item is then not inserted.
                    return;
                }

                // Patterns are keyed by namespace URI, so two patterns with the same URI are
                // rejected and the first one stays.
                if (this[item.NamespaceUri] != null)
                {
                    Project.Throw(item.Project, new CodeFluentException(Parent, SR.DuplicateKeyInCollection(item.NamespaceUri)));
                    return;
                }
            }

            // A null item skips both checks and is passed to the base collection as is.
            base.InsertItem(index, item);
        }

        #endregion
    }
}
