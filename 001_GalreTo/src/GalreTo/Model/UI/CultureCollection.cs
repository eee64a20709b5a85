using System.ComponentModel;
using GalreTo.Model.Common;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model.UI
{
    /// <summary>
    /// Represents a collection of cultures.
    /// </summary>
#if !Silverlight
    [TypeConverter(typeof(CollectionTypeConverter))]
#endif
    public sealed class CultureCollection : ChildNodeCollection<Culture>
    {
        internal CultureCollection(Node parentNode) : base(parentNode)
        {
        }

        protected override SortableBindingCollection<Culture, string> CloneEmptyCollection()
        {
            return new CultureCollection(null);
        }
    }
}
