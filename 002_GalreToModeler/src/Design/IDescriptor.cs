/*
 * Contract for an item's display name, category and description text.
 */
namespace GalreTo.Modeler.Design
{
    public interface IDescriptor
    {
        string DisplayName { get; }        
        string Category { get; }

        string Description { get; }
    }
}
