namespace GalreTo.Model.Persistence
{
	using System;
	using GalreTo.Runtime.Utilities;
	using GalreTo.Runtime.Design;
	using System.ComponentModel;
	using System.Diagnostics;
	
	/// <summary>
	/// Represents a table index collection.
	/// </summary>
	[DebuggerDisplay("{ToString(\"Item[]\", null)}")]
	[TypeConverter(typeof(CollectionTypeConverter))]
	public sealed class IndexCollection : 
		SortableBindingCollection<Index, string> 
	{
		/// <summary>
		/// Internal Index collection constructor.
		/// </summary>
		internal IndexCollection() : base() { }

		/// <summary>
		/// Clones a new, empty <see cref="T:SortableBindingCollection"/>, with same settings as this one except items.
		/// </summary>
		/// <returns>A clone of this <see cref="T:SortableBindingCollection"/>.</returns>
		protected override SortableBindingCollection<Index, string> CloneEmptyCollection()
		{
			// Used by the base collection to make an empty copy of the same concrete type.
			return new IndexCollection();
		}
	}
}
