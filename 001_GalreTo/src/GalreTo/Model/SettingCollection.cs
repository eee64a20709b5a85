/*
 * Holds the settings that belong to a model node. Items are keyed through the base collection,
 * which uses each setting's name.
 */
using System.ComponentModel;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;


namespace GalreTo.Model
{
    /// <summary>
    /// Represents a collection of <see cref="Setting"/> objects.
    /// </summary>
	[TypeConverter(typeof(CollectionTypeConverter))]
    public sealed class SettingCollection : ChildNodeCollection<Setting>
    {
        internal SettingCollection(Node parent)
            : base(parent)
        {
        }

        protected override SortableBindingCollection<Setting, string> CloneEmptyCollection()
        {
            // The clone has no parent node.
            return new SettingCollection(null);
        }
    }
}
