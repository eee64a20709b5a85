using System.Collections.ObjectModel;

namespace GalreTo.Model.Common.Templating
{
    /// <summary>
    /// Represents an ordered collection of <see cref="Block">Block</see> objects. Compiled templates
    /// read text blocks back by index, so the order is the order of the template.
    /// </summary>
    public sealed class BlockCollection : Collection<Block>
    {
        internal BlockCollection()
        {
        }
    }
}
