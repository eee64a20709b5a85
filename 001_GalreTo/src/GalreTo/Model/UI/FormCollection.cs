/*
 * Holds Form child nodes under an owning entity, method or view; each constructor hands its owner
 * to the base collection.
 */
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Design;
using GalreTo.Model.Common;
using System.ComponentModel;

namespace GalreTo.Model.UI
{
    ///<summary>
    /// Represents a collection of forms corresponding to a specified entity.
    ///</summary>
	[TypeConverter(typeof(CollectionTypeConverter))]
    public sealed class FormCollection : ChildNodeCollection<Form>
	{
        internal FormCollection(Entity entity) : base(entity)
        {

		}

        internal FormCollection(GalreTo.Model.Code.Method method) : base(method)
        {

        }

        internal FormCollection(View view) : base(view)
        {

        }

        protected override SortableBindingCollection<Form, string> CloneEmptyCollection()
        {
            // Casting null to Entity picks one of three single-argument constructors, since bare
            // null would be ambiguous; the empty collection gets a null owner.
            return new FormCollection((Entity)null);
        }
	}
}
