using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace GalreTo.Modeler.Controls
{
    /// <summary>
    /// Routes links around the shapes of a canvas: each link leaves its two nodes on the docked
    /// side (at the link's ratio along it), goes straight out by MinAnchorDistance, then follows
    /// the shortest horizontal/vertical path on a grid that avoids the nodes' rectangles (A*
    /// search, turns cost extra). Without a path the ends are joined directly.
    /// </summary>
    public class AStarGraph : IGraph
    {
        private const double CellSize = 10;
        private const int MaxCells = 250000;
        private readonly Dictionary<IBoundNode, Rect> _obstacles = new Dictionary<IBoundNode, Rect>();
        private readonly List<ILink> _links = new List<ILink>();

        public AStarGraph(Canvas canvas)
        {
            if (canvas == null)
                throw new ArgumentNullException("canvas");

            Canvas = canvas;
            MinAnchorDistance = 15;
            MaxAnchorDistance = 40;
        }

        public Canvas Canvas { get; private set; }

        public double MinAnchorDistance { get; set; }

        public double MaxAnchorDistance { get; set; }

        /// <summary>
        /// Records the node's current rectangle as an obstacle.
        /// </summary>
        public void Update(IBoundNode node)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            Rect bounds = node.Bounds;
            if (bounds.IsEmpty)
            {
                _obstacles.Remove(node);
            }
            else
            {
                _obstacles[node] = bounds;
            }
        }

        public void Insert(ILink item)
        {
            if (item != null && !_links.Contains(item))
            {
                _links.Add(item);
            }
        }

        public void Remove(ILink item)
        {
            _links.Remove(item);
        }

        public IEnumerable<Point> ComputePoints(ILink link)
        {
            if (link == null)
                throw new ArgumentNullException("link");

            if (link.LeftNode == null || link.RightNode == null)
                return Enumerable.Empty<Point>();

            Rect left = link.LeftNode.Bounds;
            Rect right = link.RightNode.Bounds;
            if (left.IsEmpty || right.IsEmpty)
                return Enumerable.Empty<Point>();

            Point start = GetAnchor(left, link.LeftDock, link.LeftRatio);
            Point end = GetAnchor(right, link.RightDock, link.RightRatio);
            Point startOut = Move(start, link.LeftDock, MinAnchorDistance);
            Point endOut = Move(end, link.RightDock, MinAnchorDistance);

            List<Point> points = new List<Point>();
            points.Add(start);
            List<Point> route = FindRoute(startOut, endOut, link.LeftNode, link.RightNode);
            if (route == null)
            {
                points.Add(startOut);
                points.Add(endOut);
            }
            else
            {
                points.AddRange(route);
            }
            points.Add(end);
            return Simplify(points);
        }

        private static Point GetAnchor(Rect r, Dock dock, double ratio)
        {
            switch (dock)
            {
                case Dock.Left:
                    return new Point(r.Left, r.Top + r.Height * ratio);
                case Dock.Top:
                    return new Point(r.Left + r.Width * ratio, r.Top);
                case Dock.Bottom:
                    return new Point(r.Left + r.Width * ratio, r.Bottom);
                default:
                    return new Point(r.Right, r.Top + r.Height * ratio);
            }
        }

        private static Point Move(Point point, Dock dock, double distance)
        {
            switch (dock)
            {
                case Dock.Left:
                    return new Point(point.X - distance, point.Y);
                case Dock.Top:
                    return new Point(point.X, point.Y - distance);
                case Dock.Bottom:
                    return new Point(point.X, point.Y + distance);
                default:
                    return new Point(point.X + distance, point.Y);
            }
        }

        // A* on a grid of CellSize cells over the area that holds both ends and every obstacle
        private List<Point> FindRoute(Point from, Point to, IBoundNode leftNode, IBoundNode rightNode)
        {
            Rect area = new Rect(from, to);
            foreach (Rect obstacle in _obstacles.Values)
            {
                area.Union(obstacle);
            }
            area.Inflate(MaxAnchorDistance, MaxAnchorDistance);

            int width = (int)Math.Ceiling(area.Width / CellSize) + 1;
            int height = (int)Math.Ceiling(area.Height / CellSize) + 1;
            if ((long)width * height > MaxCells)
                return null;

            bool[,] blocked = new bool[width, height];
            foreach (Rect obstacle in _obstacles.Values)
            {
                int x0 = Math.Max(0, (int)((obstacle.Left - area.Left) / CellSize));
                int y0 = Math.Max(0, (int)((obstacle.Top - area.Top) / CellSize));
                int x1 = Math.Min(width - 1, (int)((obstacle.Right - area.Left) / CellSize));
                int y1 = Math.Min(height - 1, (int)((obstacle.Bottom - area.Top) / CellSize));
                for (int x = x0; x <= x1; x++)
                {
                    for (int y = y0; y <= y1; y++)
                    {
                        blocked[x, y] = true;
                    }
                }
            }

            int sx = (int)Math.Round((from.X - area.Left) / CellSize);
            int sy = (int)Math.Round((from.Y - area.Top) / CellSize);
            int ex = (int)Math.Round((to.X - area.Left) / CellSize);
            int ey = (int)Math.Round((to.Y - area.Top) / CellSize);
            if (!Inside(sx, sy, width, height) || !Inside(ex, ey, width, height))
                return null;

            blocked[sx, sy] = false;
            blocked[ex, ey] = false;

            int[] dx = { 1, -1, 0, 0 };
            int[] dy = { 0, 0, 1, -1 };
            double[,] cost = new double[width, height];
            int[,] cameFrom = new int[width, height];
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    cost[x, y] = double.MaxValue;
                    cameFrom[x, y] = -1;
                }
            }

            SortedSet<Tuple<double, int, int>> open = new SortedSet<Tuple<double, int, int>>();
            cost[sx, sy] = 0;
            open.Add(Tuple.Create(Heuristic(sx, sy, ex, ey), sx, sy));
            while (open.Count > 0)
            {
                Tuple<double, int, int> current = open.Min;
                open.Remove(current);
                int cx = current.Item2;
                int cy = current.Item3;
                if (cx == ex && cy == ey)
                    break;

                for (int d = 0; d < 4; d++)
                {
                    int nx = cx + dx[d];
                    int ny = cy + dy[d];
                    if (!Inside(nx, ny, width, height) || blocked[nx, ny])
                        continue;

                    int previous = cameFrom[cx, cy];
                    double step = 1 + (previous >= 0 && previous != d ? 2 : 0);
                    double newCost = cost[cx, cy] + step;
                    if (newCost < cost[nx, ny])
                    {
                        if (cost[nx, ny] != double.MaxValue)
                        {
                            open.Remove(Tuple.Create(cost[nx, ny] + Heuristic(nx, ny, ex, ey), nx, ny));
                        }
                        cost[nx, ny] = newCost;
                        cameFrom[nx, ny] = d;
                        open.Add(Tuple.Create(newCost + Heuristic(nx, ny, ex, ey), nx, ny));
                    }
                }
            }

            if (cost[ex, ey] == double.MaxValue)
                return null;

            List<Point> route = new List<Point>();
            int px = ex;
            int py = ey;
            while (px != sx || py != sy)
            {
                route.Add(new Point(area.Left + px * CellSize, area.Top + py * CellSize));
                int d = cameFrom[px, py];
                px -= dx[d];
                py -= dy[d];
            }
            route.Add(from);
            route.Reverse();
            route[route.Count - 1] = to;
            return route;
        }

        private static bool Inside(int x, int y, int width, int height)
        {
            return x >= 0 && y >= 0 && x < width && y < height;
        }

        private static double Heuristic(int x, int y, int ex, int ey)
        {
            return Math.Abs(ex - x) + Math.Abs(ey - y);
        }

        // drops the points that lie on a straight line between their neighbours
        private static IEnumerable<Point> Simplify(List<Point> points)
        {
            List<Point> result = new List<Point>();
            foreach (Point point in points)
            {
                if (result.Count >= 2)
                {
                    Point a = result[result.Count - 2];
                    Point b = result[result.Count - 1];
                    bool sameX = Math.Abs(a.X - b.X) < 0.5 && Math.Abs(b.X - point.X) < 0.5;
                    bool sameY = Math.Abs(a.Y - b.Y) < 0.5 && Math.Abs(b.Y - point.Y) < 0.5;
                    if (sameX || sameY)
                    {
                        result[result.Count - 1] = point;
                        continue;
                    }
                }
                result.Add(point);
            }
            return result;
        }
    }
}
