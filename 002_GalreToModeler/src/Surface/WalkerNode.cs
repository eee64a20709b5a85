namespace GalreTo.Modeler.Surface;

using System;
using System.Collections.Generic;
using System.Windows;
using GalreTo.Model;
using GalreTo.Model.Design;
using GalreTo.Modeler.Utilities;

/// <summary>
/// Implementation of <see cref="IWalkerNode"/>. Represents the wrapper of a Walker node <see cref="Shape"/>.
/// </summary>
public class WalkerNode : IWalkerNode
{
    private Dictionary<int, double> _maxLevelHeights;
    private Dictionary<int, double> _maxLevelWidths;

    /// <summary>
    /// Creates a new instance of the <see cref="WalkerNode"/> class.
    /// </summary>
    /// <param name="shape">The Walker node shape.</param>
    /// <param name="level">The Walker node level.</param>
    public WalkerNode(Shape shape, int level)
    {
        if (shape == null)
        {
            throw new ArgumentNullException("shape");
        }
        this.Level = level;
        this.Shape = shape;
    }

    /// <summary>
    /// Keeps the largest height and width seen per level; these maxima are read from the root by
    /// GetMaxLevelHeight and GetMaxLevelWidth.
    /// </summary>
    internal void AddShape(Shape shape, int level)
    {
        Size s = shape.DesiredSize;

        if (this._maxLevelHeights == null)
        {
            this._maxLevelHeights = new Dictionary<int, double>();
        }
        if (this._maxLevelWidths == null)
        {
            this._maxLevelWidths = new Dictionary<int, double>();
        }

        double d;
        if (this._maxLevelHeights.TryGetValue(level, out d))
        {
            if (s.Height > d)
            {
                d = s.Height;
            }
        }
        else
        {
            d = s.Height;
        }
        this._maxLevelHeights[level] = d;

        if (this._maxLevelWidths.TryGetValue(level, out d))
        {
            if (s.Width > d)
            {
                d = s.Width;
            }
        }
        else
        {
            d = s.Width;
        }
        this._maxLevelWidths[level] = d;
    }

    /// <summary>
    /// Gets the Walker node shape.
    /// </summary>
    /// <value>The Walker node shape.</value>
    public Shape Shape
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the shape from <see cref="IWalkerNode.RightSibling"/>.
    /// </summary>
    /// <value>The shape from <see cref="IWalkerNode.RightSibling"/>.</value>
    public Shape RightShape
    {
        get
        {
            if (this.RightSibling == null)
            {
                return null;
            }

            return this.RightSibling.Shape;
        }
    }

    /// <summary>
    /// Gets the shape from <see cref="IWalkerNode.LeftSibling"/>.
    /// </summary>
    /// <value>The shape from <see cref="IWalkerNode.LeftSibling"/>.</value>
    public Shape LeftShape
    {
        get
        {
            if (this.LeftSibling == null)
            {
                return null;
            }

            return this.LeftSibling.Shape;
        }
    }

    /// <summary>
    /// Gets the shape from <see cref="IWalkerNode.Offspring"/>.
    /// </summary>
    /// <value>The shape from <see cref="IWalkerNode.Offspring"/>.</value>
    public Shape OffspringShape
    {
        get
        {
            if (this.Offspring == null)
            {
                return null;
            }

            return this.Offspring.Shape;
        }
    }

    /// <summary>
    /// Gets the shape from <see cref="IWalkerNode.Parent"/>.
    /// </summary>
    /// <value>The shape from <see cref="IWalkerNode.Parent"/>.</value>
    public Shape ParentShape
    {
        get
        {
            if (this.Parent == null)
            {
                return null;
            }

            return this.Parent.Shape;
        }
    }

    /// <summary>
    /// Gets the Walker node parent.
    /// </summary>
    /// <value>The Walker node parent.</value>
    public WalkerNode Parent
    {
        get;
        set;
    }

    /// <summary>
    /// Gets the Walker node offspring.
    /// </summary>
    /// <value>The Walker node offspring.</value>
    public WalkerNode Offspring
    {
        get;
        set;
    }

    /// <summary>
    /// Gets the Walker node left sibling.
    /// </summary>
    /// <value>The Walker node left sibling.</value>
    public WalkerNode LeftSibling
    {
        get;
        set;
    }

    /// <summary>
    /// Gets the Walker node right sibling.
    /// </summary>
    /// <value>The Walker node right sibling.</value>
    public WalkerNode RightSibling
    {
        get;
        set;
    }

    /// <summary>
    /// Gets the max node height of a given level.
    /// </summary>
    /// <param name="level">The level to get the max node height for.</param>
    /// <returns>The max height for this level.</returns>
    public double GetMaxLevelHeight(int level)
    {
        // Every lookup goes up to the root, so only the root's AddShape data is used, and a level
        // with no entry gives 0.
        if (Parent != null)
        {
            return Parent.GetMaxLevelHeight(level);
        }

        if (this._maxLevelHeights == null)
        {
            return 0;
        }

        double d;
        if (this._maxLevelHeights.TryGetValue(level, out d))
        {
            return d;
        }
        return 0;
    }

    /// <summary>
    /// Gets the max node width of a given level.
    /// </summary>
    /// <param name="level">The level to get the max node width for.</param>
    /// <returns>The max width for this level.</returns>
    public double GetMaxLevelWidth(int level)
    {
        if (Parent != null)
        {
            return Parent.GetMaxLevelWidth(level);
        }

        if (this._maxLevelWidths == null)
        {
            return 0;
        }

        double d;
        if (this._maxLevelWidths.TryGetValue(level, out d))
        {
            return d;
        }
        return 0;
    }

    /// <summary>
    /// Gets the apex to node level count.
    /// </summary>
    /// <value>The apex to node level count.</value>
    public int Level
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets or sets the node X coordinate.
    /// </summary>
    /// <value>The X coordinate of the node.</value>
    public double XCoordinate
    {
        get
        {
            // The coordinates are the shape's live top-left canvas position, so each setter keeps
            // the other axis by reading it back.
            return WpfUtilities.GetLeftTop(this.Shape).X;
        }
        set
        {
            this.Shape.SetPosition(value, this.YCoordinate);
        }
    }

    /// <summary>
    /// Gets or sets the node Y coordinate.
    /// </summary>
    /// <value>The Y coordinate of the node.</value>
    public double YCoordinate
    {
        get
        {
            return WpfUtilities.GetLeftTop(this.Shape).Y;
        }
        set
        {
            this.Shape.SetPosition(this.XCoordinate, value);
        }
    }

    /// <summary>
    /// Gets the node width.
    /// </summary>
    /// <value>The width of the node.</value>
    public double Width
    {
        get { return this.Shape.DesiredSize.Width;  }
    }

    /// <summary>
    /// Gets the node height.
    /// </summary>
    /// <value>The height of the node.</value>
    public double Height
    {
        get { return this.Shape.DesiredSize.Height;  }
    }

    IWalkerNode IWalkerNode.Parent
    {
        get { return this.Parent; }
    }

    IWalkerNode IWalkerNode.Offspring
    {
        get { return this.Offspring; }
    }

    IWalkerNode IWalkerNode.LeftSibling
    {
        get { return this.LeftSibling; }
    }

    IWalkerNode IWalkerNode.RightSibling
    {
        get { return this.RightSibling; }
    }

    /// <summary>
    /// Scratch values for WalkerAlgorithm, held only through the explicit interface.
    /// </summary>
    double IWalkerNode.Prelim
    {
        get;
        set;
    }

    double IWalkerNode.Modifier
    {
        get;
        set;
    }

    IWalkerNode IWalkerNode.Prev
    {
        get;
        set;
    }
}
