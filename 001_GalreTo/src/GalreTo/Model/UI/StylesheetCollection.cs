/*
 * Holds the stylesheets that are children of a node, and supplies an empty collection of the same
 * type when asked.
 */
using System.ComponentModel;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model.UI
{
	/// <summary>
	/// A collection of <see cref="Stylesheet"/>.
	/// </summary>
	[TypeConverter( typeof( GalreTo.Runtime.Design.CollectionTypeConverter ) )]
	public sealed class StylesheetCollection : ChildNodeCollection<Stylesheet>
    {
		internal StylesheetCollection( Node parent )
            : base( parent )
        {
        }

		protected override SortableBindingCollection<Stylesheet, string> CloneEmptyCollection()
		{
			// Builds the empty copy with a null parent instead of this collection's parent.
			return new StylesheetCollection( null );
		}
	}
}
