/*
 * Contract for routing links between bound nodes. Links are inserted or removed, nodes report
 * moves through Update, and ComputePoints yields a link's path within the set minimum and maximum
 * anchor distances.
 */
using System.Windows;
using System.Collections.Generic;

namespace GalreTo.Modeler.Controls
{
    public interface IGraph
    {
        double MinAnchorDistance { get; set; }
        double MaxAnchorDistance { get; set; }

        void Update(IBoundNode node);

        void Remove(ILink item);
        void Insert(ILink item);

        IEnumerable<Point> ComputePoints(ILink link);
    }
}
