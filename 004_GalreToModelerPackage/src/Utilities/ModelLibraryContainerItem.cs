/*
 * Library tree entry that holds child items and always reports itself as expandable, even when
 * Items is empty or null.
 */
namespace GalreTo.Modeler.Package.Utilities
{
    internal class ModelLibraryContainerItem : ModelLibraryItem
    {
		public ModelLibraryContainerItem(CfxProjectNode projectNode, ModelLibraryItem[] items)
			: base(projectNode)
        {
			Items = items;
        }
		
		public ModelLibraryItem[] Items
        {
			get;
			private set;
		}

        public override bool IsExpandable
        {
            get
            {
                return true;
            }
        }
    }
}
