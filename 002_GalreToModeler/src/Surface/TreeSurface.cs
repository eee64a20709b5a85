namespace GalreTo.Modeler.Surface;

using System.Collections.Generic;
using System.Linq;
using System.Windows;
using GalreTo.Model;
using GalreTo.Model.Design;
using GalreTo.Modeler.Utilities;
using GalreTo.Modeler.Controls;

/// <summary>
/// Represents a tree surface.
/// </summary>
public class TreeSurface : ModelerSurface
{
    private TreeShape _treeShape;

    /// <summary>
    /// Creates a new instance of the <see cref="TreeSurface"/> class.
    /// </summary>
    /// <param name="surface">The design surface.</param>
    public TreeSurface(GalreTo.Model.Design.Surface surface)
        : base(surface)
    {
        this.Initialize();
    }

    /// <summary>
    /// Gets the surface layout.
    /// </summary>
    /// <value>The surface layout.</value>
    public override ModelerSurfaceLayout Layout
    {
        get { return ModelerSurfaceLayout.Tree; }
    }
    
    /// <summary>
    /// Gets the surface graph.
    /// </summary>
    /// <value>The surface graph.</value>
    public override IGraph Graph
    {
        get { return null; }
    }

    private void Initialize()
    {
        // Comment shapes are kept; the shapes from any previous layout are cleared.
        this.ClearNonCommentShapes();
    }

    /// <summary>
    /// Gets or sets the tree orientation.
    /// </summary>
    /// <value>The tree orientation.</value>
    public WalkerOrientation Orientation
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the type at the center of the tree.
    /// </summary>
    /// <value>The center type.</value>
    public GalreTo.Model.BaseType Center
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the layout options.
    /// </summary>
    /// <value>The layout options to use when laying out this surface.</value>
    public LayoutModelOptions LayoutOptions
    {
        get;
        set;
    }

    /// <summary>
    /// Gets the enumerable list of all contained shapes.
    /// </summary>
    /// <value>An enumerable list of all contained shapes.</value>
    public override IEnumerable<Shape> Shapes
    {
        get
        {
            yield break;
        }
    }

    /// <summary>
    /// Adds a node to this surface.
    /// </summary>
    /// <param name="node">The node to add.</param>
    /// <returns>The created <see cref="Shape"/>.</returns>
    public override Shape AddNode(GalreTo.Model.Node node)
    {
		return null;
    }

    /// <summary>
    /// Gets the most related type.
    /// </summary>
    /// <param name="project">The project to visit.</param>
    /// <param name="options">The related options to use.</param>
    /// <returns>The most related type.</returns>
    public static BaseType GetMostRelatedType(GalreTo.Model.Project project, LayoutModelOptions options)
    {
        if (project == null)
        {
            throw new System.ArgumentNullException("project");
        }

        Entity first = null;
        BaseType mostRelated = null;
        int mostRelatedCount = 0;

        Dictionary<string, GalreTo.Model.BaseType> objectCache = new Dictionary<string, GalreTo.Model.BaseType>();

        foreach (GalreTo.Model.BaseType type in project.Types)
        {
            BaseType[] relatedTypes = LayoutModel.GetRelatedTypes(type, objectCache, options).ToArray();

            // The strict '>' means that on a tie the earliest type in project order wins.
            int count = relatedTypes.Count();
            if (count > mostRelatedCount)
            {
                mostRelated = type;
                mostRelatedCount = count;
            }
            else
            {
                // The first Entity that does not set a new maximum is the fallback when no type
                // has any related types.
                if (first == null)
                {
                    first = type as Entity;
                }
            }
        }

        if (mostRelated == null && first != null)
        {
            return first;
        }
        return mostRelated;
    }
    
    /// <summary>
    /// Layouts shapes.
    /// </summary>
    public override void LayoutShapes(ModelerSurfaceLayoutOptions options)
    {
        this.Initialize();

        GalreTo.Model.BaseType center = this.Center;

        if (center == null)
        {
            center = GetMostRelatedType(this.Surface.Project, this.LayoutOptions);
            // With no center found, for example in a project with no types, nothing is laid out.
            if (center == null)
            {
                return;
            }
        }

        this._treeShape = new TreeShape(this, center);
        this.ContentCanvas.Children.Add(this._treeShape);
        // Measured with unbounded space so the tree reports its natural size before it is placed.
        this._treeShape.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        Size size = this._treeShape.DesiredSize;
        // The position is set from half the tree's desired width and height.
        this._treeShape.SetPosition(size.Width / 2, size.Height / 2);
    }
}
