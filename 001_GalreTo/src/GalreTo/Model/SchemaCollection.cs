#if Product
using GalreTo.Model.Common;
using GalreTo.Model.Persistence;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.Rules;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Design;
using GalreTo.Model.Common.Design;
using GalreTo.Runtime;

namespace GalreTo.Model
{
	/// <summary>
	/// Represents a strongly-typed collection of <see cref="Schema"/> objects, indexed by name.
	/// </summary>
	public sealed class SchemaCollection : ChildNodeCollection<Schema>
	{
		internal SchemaCollection(Node parent)
			: base(parent)
		{
		}

		/// <summary>
		/// When overridden in a derived class, creates a new, empty instance of the <see cref="SortableBindingCollection{T, K}"/> class that is the same type as the current instance.
		/// </summary>
		/// <returns>The new instance of the <see cref="SortableBindingCollection{T, K}"/> class.</returns>
		protected override SortableBindingCollection<Schema, string> CloneEmptyCollection()
		{
			return new SchemaCollection(null);
		}
	}
}
#endif
