/*
 * Draws a model Relation as a link between two container shapes, one for each end. The constructor
 * checks its arguments, stores the relation and both shapes, and registers the link with each
 * shape. It then sets a tooltip, computes the initial points and colors, and tags the link with
 * its model node. The dock, ratio, color and text overrides give per-end values from the
 * relation's properties and the shapes' positions. ComputePointsAndColors runs the base
 * computation and then marks the visible tree nodes of the related properties with the side and
 * color of the link. Detach reverses the registration and clears those marks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GalreTo.Model;
using GalreTo.Model.Common.Naming;
using GalreTo.Modeler.Controls;
using GalreTo.Modeler.Design;
using GalreTo.Modeler.Utilities;

namespace GalreTo.Modeler.Surface
{
    /// <summary>
    /// Represents a relation link.
    /// </summary>
    public class RelationLink : Link
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RelationLink"/> class.
        /// </summary>
        /// <param name="graph">The graph.</param>
        /// <param name="relation">The relation represented by this link.</param>
        /// <param name="leftShape">The left shape.</param>
        /// <param name="rightShape">The right shape.</param>
        public RelationLink(IGraph graph, Relation relation, ContainerShape leftShape, ContainerShape rightShape)
            : base(graph)
        {
            // These checks run after the base constructor, so the graph has already been passed to
            // Link.
            if (relation == null)
                throw new ArgumentNullException("relation");

            if (leftShape == null)
                throw new ArgumentNullException("leftShape");

            if (rightShape == null)
                throw new ArgumentNullException("rightShape");

            // The relation and both shapes are assigned before AddLink and ComputePointsAndColors,
            // because the dock, ratio and color getters read them.
            Relation = relation;
            LeftShape = leftShape;
            RightShape = rightShape;

            LeftShape.AddLink(this);
            RightShape.AddLink(this);

            var tooltip = new ToolTip();
            // Uses the relation's Name when it has one; a null or empty name falls back to the
            // component name.
            if (!string.IsNullOrEmpty(relation.Name))
            {
                tooltip.Content = relation.Name;
            }
            else
            {
                tooltip.Content = ((IComponentNameObject)relation).ComponentName;
            }
            ToolTip = tooltip;
            // A duration of int.MaxValue milliseconds keeps the tooltip open as long as the
            // service allows.
            ToolTipService.SetShowDuration(this, int.MaxValue);

            ComputePointsAndColors();

            ModelerSurface.SetModelNode(this, relation);
        }

        /// <summary>
        /// Releases the link from everything.
        /// </summary>
        public override void Detach()
        {
            // Mirrors the constructor: the link leaves both shapes, then the relation marks set by
            // ComputePointsAndColors are cleared.
            LeftShape.RemoveLink(this);
            RightShape.RemoveLink(this);

            // Property nodes are only looked up for a specified property; a null result means no
            // visible node, which is skipped.
            if (Relation.Property.IsUnspecified == false)
            {
                var ctnL = LeftShape.GetVisibleTreeViewNode(Relation.Property);
                if (ctnL != null)
                {
                    ctnL.UnsetRelation();
                }
            }

            if (Relation.RelatedProperty.IsUnspecified == false)
            {
                var ctnR = RightShape.GetVisibleTreeViewNode(Relation.RelatedProperty);
                if (ctnR != null)
                {
                    ctnR.UnsetRelation();
                }
            }
        }

        /// <summary>
        /// Gets the left shape.
        /// </summary>
        /// <value>
        /// The left shape.
        /// </value>
        public ContainerShape LeftShape
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the right shape.
        /// </summary>
        /// <value>
        /// The right shape.
        /// </value>
        public ContainerShape RightShape
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the relation.
        /// </summary>
        /// <value>
        /// The relation.
        /// </value>
        public Relation Relation
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the left node.
        /// </summary>
        public override IBoundNode LeftNode
        {
            get
            {
                return LeftShape;
            }
        }

        /// <summary>
        /// Gets the right node.
        /// </summary>
        public override IBoundNode RightNode
        {
            get
            {
                return RightShape;
            }
        }

        /// <summary>
        /// Picks facing sides by comparing horizontal extents only. Example: left bounds 0–100 and
        /// right bounds 150–250 give 100 &lt; 150, so the left end docks Right and the right end
        /// docks Left. If the extents overlap horizontally, for instance with stacked shapes, both
        /// ends dock Left.
        /// </summary>
        private void ComputeDocks(out Dock left, out Dock right)
        {
            Rect l = LeftShape.AbsoluteBounds;
            Rect r = RightShape.AbsoluteBounds;

            if (l.Right < r.Left)
            {
                left = Dock.Right;
                right = Dock.Left;
            }
            else if (l.Left > r.Right)
            {
                left = Dock.Left;
                right = Dock.Right;
            }
            else
            {
                left = Dock.Left;
                right = Dock.Left;
            }
        }

        /// <summary>
        /// Computes the points and colors.
        /// </summary>
        protected override void ComputePointsAndColors()
        {
            // The base computation runs first, so the tree-node marks below use the current dock,
            // color and opacity.
            base.ComputePointsAndColors();

            // The dock side decides which edge of the property's tree node gets the marker.
            // Docking right also passes the shape width so the marker can be placed on that edge.
            // Any other dock clears the marker.
            if (Relation.Property.IsUnspecified == false)
            {
                var ctnL = LeftShape.GetVisibleTreeViewNode(Relation.Property);
                if (ctnL != null)
                {
                    if (LeftDock == Dock.Left)
                    {
                        ctnL.SetRelationDockLeft(LeftColor, this.Line.Opacity);
                    }
                    else if (LeftDock == Dock.Right)
                    {
                        ctnL.SetRelationDockRight(LeftColor, this.Line.Opacity, ((IBoundNode)LeftShape).Bounds.Width);
                    }
                    else
                    {
                        ctnL.UnsetRelation();
                    }
                }
            }

            // Same handling for the right end, using RelatedProperty, RightShape and RightColor.
            if (Relation.RelatedProperty.IsUnspecified == false)
            {
                var ctnR = RightShape.GetVisibleTreeViewNode(Relation.RelatedProperty);
                if (ctnR != null)
                {
                    if (RightDock == Dock.Left)
                    {
                        ctnR.SetRelationDockLeft(RightColor, this.Line.Opacity);
                    }
                    else if (RightDock == Dock.Right)
                    {
                        ctnR.SetRelationDockRight(RightColor, this.Line.Opacity, ((IBoundNode)RightShape).Bounds.Width);
                    }
                    else
                    {
                        ctnR.UnsetRelation();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the left dock.
        /// </summary>
        /// <value>
        /// The left dock.
        /// </value>
        public override Dock LeftDock
        {
            get
            {
                // With no property there is no row to anchor to, so the left end docks at the top
                // of the shape. Otherwise it uses the side chosen by ComputeDocks.
                if (Relation.Property.IsUnspecified)
                    return Dock.Top;

                Dock l;
                Dock r;
                ComputeDocks(out l, out r);

                return l;
            }
        }

        /// <summary>
        /// Spreads links evenly along a side. With exactly one relation, the ratio is 0.25 for a
        /// project-derived entity and 0.5 otherwise. With any other count, including zero, the
        /// relation's index i gives (i + 1) / (count + 1). Example: three relations, match at index
        /// 1, gives 2 / 4 = 0.5. A relation that is not found returns 0.5.
        /// </summary>
        private double GetDefaultRatio(Entity entity)
        {
            int count = entity.Relations.Count;
            switch (count)
            {
                case 1:
                    return entity.IsProjectDerived ? 0.25d : 0.5d;
                default:
                    int i = 0;
                    foreach (Relation r in entity.Relations)
                    {
                        // Matching the symmetric relation as well lets both directions of a pair
                        // get the same slot.
                        if (r == Relation || r.SymmetricRelation == Relation)
                        {
                            return ((i + 1) / (double)(count + 1));
                        }
                        i++;
                    }
                    return 0.5d;
            }
        }

        /// <summary>
        /// Gets the left ratio.
        /// </summary>
        /// <value>
        /// The left ratio.
        /// </value>
        public override double LeftRatio
        {
            get
            {
                // The default ratio is computed first: it is returned directly when the property
                // is unspecified, and is also the fallback passed to the tree-node anchor lookup.
                double d = GetDefaultRatio(Relation.Entity);
                if (Relation.Property.IsUnspecified)
                    return d;

                return LeftShape.GetTreeViewNodeAnchor(Relation.Property, d);
            }
        }

        /// <summary>
        /// Gets the color of the left.
        /// </summary>
        /// <value>
        /// The color of the left.
        /// </value>
        public override Color LeftColor
        {
            get
            {
                // The end color comes from the shape's background, with black passed to GetColor
                // as the fallback.
                return LeftShape.Background.GetColor(Colors.Black);
            }
        }

        /// <summary>
        /// Gets the right dock.
        /// </summary>
        /// <value>
        /// The right dock.
        /// </value>
        public override Dock RightDock
        {
            get
            {
                // Same rule as LeftDock, applied to RelatedProperty and using the right half of
                // ComputeDocks.
                if (Relation.RelatedProperty.IsUnspecified)
                    return Dock.Top;

                Dock l;
                Dock r;
                ComputeDocks(out l, out r);

                return r;
            }
        }

        /// <summary>
        /// Gets the right ratio.
        /// </summary>
        /// <value>
        /// The right ratio.
        /// </value>
        public override double RightRatio
        {
            get
            {
                // Uses RelatedEntity for the default slot, where LeftRatio uses Entity.
                double d = GetDefaultRatio(Relation.RelatedEntity);
                if (Relation.RelatedProperty.IsUnspecified)
                    return d;

                return RightShape.GetTreeViewNodeAnchor(Relation.RelatedProperty, d);
            }
        }

        /// <summary>
        /// Gets the right text.
        /// </summary>
        /// <param name="relation">The relation.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">relation</exception>
        public static string GetRightText(Relation relation)
        {
            if (relation == null)
                throw new ArgumentNullException("relation");

            // The right cardinality depends on the relation type and on whether Property is
            // persistence-nullable. Example: ManyToOne with a nullable Property gives "0..1", and
            // OneToMany with a non-nullable one gives "1..*". ManyToMany gives "E", and any other
            // type gives "N".
            switch (relation.RelationType)
            {
                case RelationType.OneToOne:
                case RelationType.ManyToOne:
                    return relation.Property.IsPersistenceNullable ? "0..1" : "1";
                case RelationType.NToNToOne:
                case RelationType.OneToMany:
                    return relation.Property.IsPersistenceNullable ? "0..*" : "1..*";
                case RelationType.ManyToMany:
                    return "E";
                default:
                    return "N";
            }
        }

        /// <summary>
        /// Gets the left text.
        /// </summary>
        /// <param name="relation">The relation.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">relation</exception>
        public static string GetLeftText(Relation relation)
        {
            if (relation == null)
                throw new ArgumentNullException("relation");

            // Mirrors GetRightText but reads RelatedProperty, and swaps the roles of OneToMany and
            // ManyToOne. Example: OneToMany with a non-nullable RelatedProperty gives "1".
            switch (relation.RelationType)
            {
                case RelationType.OneToOne:
                case RelationType.OneToMany:
                    return relation.RelatedProperty.IsPersistenceNullable ? "0..1" : "1";
                case RelationType.ManyToOne:
                case RelationType.NToNToOne:
                    return relation.RelatedProperty.IsPersistenceNullable ? "0..*" : "1..*";
                case RelationType.ManyToMany:
                    return "E";
                default:
                    return "N";
            }
        }

        /// <summary>
        /// Gets the right text.
        /// </summary>
        /// <value>
        /// The right text.
        /// </value>
        public override string RightText
        {
            get
            {
                // In Uml style each end shows its own text. Any other style swaps them, so the
                // right end shows GetLeftText.
                switch (Options.Current.LinkCardinalityStyle)
                {
                    case LinkCardinalityStyle.Uml:
                        return GetRightText(Relation);
                    default:
                        return GetLeftText(Relation);
                }
            }
        }

        /// <summary>
        /// Gets the left text.
        /// </summary>
        /// <value>
        /// The left text.
        /// </value>
        public override string LeftText
        {
            get
            {
                // Counterpart of RightText: in Uml style the left end shows GetLeftText, otherwise
                // GetRightText.
                switch (Options.Current.LinkCardinalityStyle)
                {
                    case LinkCardinalityStyle.Uml:
                        return GetLeftText(Relation);
                    default:
                        return GetRightText(Relation);
                }
            }
        }

        /// <summary>
        /// Gets the color of right.
        /// </summary>
        /// <value>
        /// The color of right.
        /// </value>
        public override Color RightColor
        {
            get
            {
                // Like LeftColor, but taken from the right shape's background.
                return RightShape.Background.GetColor(Colors.Black);
            }
        }
    }
}
