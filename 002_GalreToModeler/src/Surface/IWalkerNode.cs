/*
 * Node contract for a tree layout pass. It provides tree navigation links, size and level, and
 * per-level maximum sizes. It also holds settable layout state: a preliminary position, a
 * modifier, a Prev link and the final coordinates.
 */
namespace GalreTo.Modeler.Surface
{
    public interface IWalkerNode
    {
        double GetMaxLevelHeight(int level);
        double GetMaxLevelWidth(int level);
             
        IWalkerNode Parent { get; }
        IWalkerNode Offspring { get; }
        IWalkerNode LeftSibling { get; }        
        IWalkerNode RightSibling { get; }
        
        double Width { get; }
        double Height { get; }

        int Level { get; }

        double XCoordinate { get; set; }
        double YCoordinate { get; set; }
        double Prelim { get; set; }
        double Modifier { get; set; }                
        IWalkerNode Prev { get; set; }                
    }
}
