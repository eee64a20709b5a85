using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Design;
using GalreTo.Model.Common;

namespace GalreTo.Model.UI
{
	/// <summary>
	/// Represents a collection of each <see cref="Field"/> within a <see cref="Form"/>.
	/// </summary>
	[System.ComponentModel.TypeConverter(typeof(CollectionTypeConverter))]
	public sealed class FieldCollection : ChildNodeCollection<Field>
	{
		internal FieldCollection(Node parentNode)
			: base(parentNode)
		{
		}

		/// <summary>
		/// Clones the current collection to an empty collection.
		/// </summary>
		/// <returns>The new collection</returns>
		protected override SortableBindingCollection<Field, string> CloneEmptyCollection()
		{
			// The clone has no parent node; the caller attaches it where needed.
			return new FieldCollection(null);
		}

		/// <summary>
		/// Renumbers all fields of this collection.
		/// </summary>
		public void Renumber()
		{
			// Sort orders become 0, 1, 2... in current list order, closing any gaps left by
			// removed fields.
			for(int i=0; i < this.Count; i++)
			{
				this[i].SortOrder = i;
			}
		}
	}
}
