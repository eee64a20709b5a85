/*
 * Groups a fixed array of child items under a project, with no package, part or node of its own,
 * and always reports itself as expandable.
 */
namespace GalreTo.Modeler.Package.Utilities
{
    class ModelLibraryContainerItem : ModelLibraryItem
    {
        public ModelLibraryContainerItem(CfxProjectNode projectNode, ModelLibraryItem[] items)
            : base(projectNode)
        {
            Items = items;
        }

        public ModelLibraryItem[] Items { get; private set; }

        public override bool IsExpandable
        {
            get
            {
                return true;
            }
        }
    }
}
