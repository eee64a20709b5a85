#region Imported Types

using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;
using System.ComponentModel;

#endregion

namespace GalreTo.Model
{
	/// <summary>
	/// Represents a <see cref="RuleParameter" /> collection.
	/// </summary>
	[TypeConverter(typeof(CollectionTypeConverter))]
	public sealed class RuleParameterCollection : ChildNodeCollection<RuleParameter>
	{
		#region RuleParameterCollection()

		internal RuleParameterCollection(Node parent)
			: base(parent)
		{
		}

		#endregion

		#region CloneEmptyCollection()

		/// <summary>
		/// Creates a new sortable list of the same type as the current instance with no items.
		/// </summary>
		/// <returns>
		/// A new instance of the sortable list.
		/// </returns>
		protected override SortableBindingCollection<RuleParameter, string> CloneEmptyCollection()
		{
			// The empty clone has no parent node, so items added to it are not attached to any
			// rule.
			return new RuleParameterCollection(null);
		}

		#endregion
	}
}
