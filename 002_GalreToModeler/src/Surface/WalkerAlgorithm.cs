/*
 * Lays out a tree of IWalkerNode in two passes. TreePosition clears shared state and runs
 * TreeFirstWalk in post-order. That pass gives each node a Prelim offset among its siblings and a
 * Modifier that shifts its whole subtree, and TreeApportion pushes a subtree right when its left
 * edge comes too close to nodes already placed at the same depth. A per-depth linked list tells
 * each node which node was visited just before it at its depth (Prev). TreeSecondWalk then goes in
 * pre-order, adding up ancestor modifiers in _modsum to write final coordinates relative to the
 * apex. Orientation decides which axis carries sibling spacing and which carries depth.
 */
namespace GalreTo.Modeler.Surface;

using System.Windows;
using GalreTo.Modeler.Utilities;

/// <summary>
/// Represents the Walker algorithm based on Reingold &amp; Tilford.
/// </summary>
public sealed class WalkerAlgorithm
{
    /// <summary>
    /// Running sum of the ancestors' modifiers during the second walk; TreePosition resets it to
    /// zero.
    /// </summary>
    private double _modsum;
    /// <summary>
    /// Head of a list indexed by depth, where entry n holds the node most recently visited at depth
    /// n during the first walk.
    /// </summary>
    private PrevNode _levelZero;

    sealed class PrevNode
    {
        public IWalkerNode PreviousNode;
        public PrevNode NextLevel;
    }

    /// <summary>
    /// Creates a new instance of the <see cref="WalkerAlgorithm" /> class.
    /// </summary>
    public WalkerAlgorithm()
    {
        // A new instance lays out a vertical (North) tree with 5 units between subtrees.
        this.Orientation = WalkerOrientation.North;
        this.SubtreeSeparation = 5;
    }

    /// <summary>
    /// Performs the tree algorithm.
    /// </summary>
    /// <param name="apexNode">The root node.</param>
    public void TreePosition(IWalkerNode apexNode)
    {
        // Both are cleared on each run so that Prev links and modifier sums never carry over from
        // a tree laid out earlier.
        this._modsum = 0;
        this._levelZero = null;

        if (apexNode == null)
        {
            return;
        }

        this.TreeFirstWalk(apexNode, 0);
        // This keeps the apex where it was. For example, with North, an apex X of 100 and a Prelim
        // of 40, XTopAdjustment is 60, so the second walk gives the apex 60 + 40 + 0 = 100.
        switch (this.Orientation)
        {
            case WalkerOrientation.East:
                this.XTopAdjustment = apexNode.XCoordinate;
                this.YTopAdjustment = apexNode.YCoordinate + apexNode.Prelim;
                break;
            case WalkerOrientation.North:
            case WalkerOrientation.South:
                this.XTopAdjustment = apexNode.XCoordinate - apexNode.Prelim;
                this.YTopAdjustment = apexNode.YCoordinate;
                break;
            default:
                this.XTopAdjustment = apexNode.XCoordinate;
                this.YTopAdjustment = apexNode.YCoordinate + apexNode.Prelim;
                break;
        }
        this.TreeSecondWalk(apexNode, 0);
    }

    /// <summary>
    /// Gets or sets the separation between subtrees.
    /// </summary>
    /// <value>The subtree separation.</value>
    public double SubtreeSeparation { get; set; }

    /// <summary>
    /// Gets or sets the tree orientation.
    /// </summary>
    /// <value>The tree orientation.</value>
    public WalkerOrientation Orientation { get; set; }

    /// <summary>
    /// Gets or sets the X adjustment.
    /// </summary>
    public double XTopAdjustment { get; set; }

    /// <summary>
    /// Gets or sets the Y adjustment.
    /// </summary>
    public double YTopAdjustment { get; set; }

    /// <summary>
    /// Walks the list `level` steps and returns that entry's node, or null when no node has been
    /// recorded yet at that depth.
    /// </summary>
    private IWalkerNode GetPrevNodeAtLevel(int level)
    {
        int currentLevel = 0;
        PrevNode node = this._levelZero;
        while (node != null)
        {
            if (currentLevel++ == level)
            {
                return node.PreviousNode;
            }
            node = node.NextLevel;
        }
        return null;
    }

    /// <summary>
    /// Walks to entry `level`, appending empty entries along the way, so the list grows one depth
    /// at a time. When the list is empty it creates only the head entry; TreePosition's first call
    /// is at depth 0.
    /// </summary>
    private void SetPrevNodeAtLevel(IWalkerNode node, int level)
    {
        int currentLevel = 0;
        PrevNode current = this._levelZero;
        while (current != null)
        {
            if (currentLevel++ == level)
            {
                current.PreviousNode = node;
                return;
            }
            if (current.NextLevel == null)
            {
                current.NextLevel = new PrevNode();
            }
            current = current.NextLevel;
        }
        PrevNode p = new PrevNode();
        p.PreviousNode = node;
        this._levelZero = p;
    }
    
    /// <summary>
    /// Returns half the sum of both nodes' extents along the sibling axis, and a null node counts
    /// as 0. Widths are used for North and South, heights otherwise: widths 40 and 60 give 50.
    /// </summary>
    private double TreeMeanNodeSize(IWalkerNode left, IWalkerNode right)
    {
        double d = 0;

        switch (this.Orientation)
        {
            default:
                if (left != null)
                {
                    d += left.Height;
                }
                if (right != null)
                {
                    d += right.Height;
                }
                break;
            case WalkerOrientation.North:
            case WalkerOrientation.South:
                if (left != null)
                {
                    d += left.Width;
                }
                if (right != null)
                {
                    d += right.Width;
                }
                break;
        }
        return d / 2;
    }

    /// <summary>
    /// Depth-first search from node, trying children left to right. It returns the first descendant
    /// found searchDepth levels below node's own level, or null if the subtree is not that deep.
    /// </summary>
    private static IWalkerNode TreeGetLeftmost(IWalkerNode node, int level, int searchDepth)
    {
        IWalkerNode node2;

        if (level == searchDepth)
        {
            node2 = node;
        }
        else if (node.Offspring == null)
        {
            node2 = null;
        }
        else
        {
            IWalkerNode child;
            node2 = WalkerAlgorithm.TreeGetLeftmost(child = node.Offspring, level + 1, searchDepth);
            while (node2 == null && child.RightSibling != null)
            {
                node2 = WalkerAlgorithm.TreeGetLeftmost(child = child.RightSibling, level + 1, searchDepth);
            }
        }
        return node2;
    }

    /// <summary>
    /// The sibling-axis coordinate is the top adjustment plus Prelim plus the ancestors' modifiers.
    /// The depth-axis coordinate is offset by the widest or tallest node size recorded for that
    /// level.
    /// </summary>
    private void TreeSecondWalk(IWalkerNode node, int level)
    {
        // The saved copy lets the right sibling start again from the ancestors' sum, not from the
        // value the children's recursion left in _modsum.
        double modsumThisLevel = this._modsum;

        double xTemp, yTemp;
        switch (this.Orientation)
        {
            case WalkerOrientation.East:
                xTemp = this.XTopAdjustment + node.GetMaxLevelWidth(level);
                yTemp = this.YTopAdjustment - (node.Prelim + this._modsum);
                break;
            case WalkerOrientation.North:
                xTemp = this.XTopAdjustment + (node.Prelim + this._modsum);
                yTemp = this.YTopAdjustment + node.GetMaxLevelHeight(level);
                break;
            case WalkerOrientation.South:
                xTemp = this.XTopAdjustment + (node.Prelim + this._modsum);
                yTemp = this.YTopAdjustment - node.GetMaxLevelHeight(level);
                break;
            default:
                xTemp = this.XTopAdjustment - node.GetMaxLevelWidth(level);
                yTemp = this.YTopAdjustment - (node.Prelim + this._modsum);
                break;
        }

        node.XCoordinate = xTemp;
        node.YCoordinate = yTemp;

        if (node.Offspring != null)
        {
            // Children inherit this node's Modifier. Subtracting it afterwards returns
            // modsumThisLevel to the ancestors' sum before the right sibling is visited.
            this._modsum = modsumThisLevel = modsumThisLevel + node.Modifier;
            this.TreeSecondWalk(node.Offspring, level + 1);
            modsumThisLevel -= node.Modifier;
        }

        if (node.RightSibling != null)
        {
            this._modsum = modsumThisLevel;
            this.TreeSecondWalk(node.RightSibling, level);
        }
    }

    /// <summary>
    /// Compares node's subtree, depth by depth, with the nodes placed just left of it. When they
    /// are too close, it shifts node and some of its left siblings right.
    /// </summary>
    private void TreeApportion(IWalkerNode node, int level)
    {
        IWalkerNode ll, leftmost, nr, nl;
        int ancestorDepth = 1;

        leftmost = node.Offspring;
        ll =  leftmost.Prev;
        // leftmost is node's leftmost descendant at the current depth, and ll is the node visited
        // before it at that depth.
        while (leftmost != null && ll != null)
        {
            double modsumleftmost = 0;
            double modsumright = 0;
            nr = leftmost;
            nl = ll;

            // Setup nodeRight and nodeLeft upon their parents...
            for (int i = 0; i < ancestorDepth; ++i)
            {
                // Climbing ancestorDepth parents brings nr to node's own level and nl to the
                // ancestor of ll at that level, adding up modifiers on the way.
                nr = nr.Parent;
                nl = nl.Parent;
                modsumleftmost += nr.Modifier;
                modsumright += nl.Modifier;
            }

            // The shift still needed: the left neighbour's position plus the separation and the
            // mean size, minus leftmost's position, with both positions adjusted by their
            // ancestors' modifiers.
            double distance = ll.Prelim + modsumright + this.SubtreeSeparation + this.TreeMeanNodeSize(leftmost, ll) - (leftmost.Prelim + modsumleftmost);
            if (distance > 0)
            {
                int cleft = 0;

                // calculate # of leftsiblings
                IWalkerNode il = node;
                // Counts node and the left siblings up to nl, not counting nl. If nl is not a
                // sibling the count runs off the sibling list and nothing is shifted.
                while (il != null && il != nl)
                {
                    ++cleft;
                    il = il.LeftSibling;
                }

                if (il == null)
                {
                    return;
                }

                // Spreads the shift so that nodes further left move less. With distance 30 and
                // cleft 3, the portion is 10, so node moves 30, the next sibling 20 and the third
                // 10.
                double portion = distance / cleft;
                il = node;
                while (il != nl)
                {
                    il.Prelim += distance;
                    il.Modifier += distance;
                    distance -= portion;
                    il = il.LeftSibling;
                }
            }

            ++ancestorDepth;

            // Moves one depth down, either through leftmost's first child or by searching again
            // from node when leftmost is a leaf.
            if (leftmost.Offspring == null) 
            {
                leftmost = WalkerAlgorithm.TreeGetLeftmost(node, 0, ancestorDepth);
            }
            else 
            {
                leftmost = leftmost.Offspring;
            }
            if (leftmost != null) 
            {
                ll = leftmost.Prev;
            }
         }
     }

    private void TreeFirstWalk(IWalkerNode node, int level)
    {
        // Prev must be read before this node replaces it as the latest node at this depth.
        node.Prev = this.GetPrevNodeAtLevel(level);
        this.SetPrevNodeAtLevel(node, level);
        node.Modifier = 0;

        // A leaf sits one mean size plus separation after its left sibling, or at 0 when it is
        // first.
        if (node.Offspring == null)
        {
            if (node.LeftSibling != null)
            {
                // Places the node next to its left sibling, spaced by the mean size as well as the
                // separation.
                node.Prelim = node.LeftSibling.Prelim + this.SubtreeSeparation + this.TreeMeanNodeSize(node.LeftSibling, node);
            }
            else
            {
                node.Prelim = 0;
            }
        }
        else
        {
            IWalkerNode n = node.Offspring;
            IWalkerNode nl = n;
            this.TreeFirstWalk(n, level + 1);
            while (nl.RightSibling != null)
            {
                nl = nl.RightSibling;
                this.TreeFirstWalk(nl, level + 1);
            }
            // The parent is centred over its first and last child: Prelims 0 and 100 give 50.
            double midPoint = (n.Prelim + nl.Prelim) / 2;
            if (node.LeftSibling != null)
            {
                // The Modifier holds the gap between this position and the children's midpoint, so
                // the second walk moves the children under the parent.
                node.Prelim = node.LeftSibling.Prelim + this.SubtreeSeparation + this.TreeMeanNodeSize(node.LeftSibling, node);
                node.Modifier = node.Prelim - midPoint;
                this.TreeApportion(node, level);
            }
            else
            {
                node.Prelim = midPoint;
            }
        }
    }
}
