// Stand-in replacement of AForge.NET (not to be had here): only the members TorteVo calls, in
// managed code. The shape checker tells whether a blob's edge points outline a convex polygon, and
// whether a four-cornered one is a rectangle or a square.
using System;
using System.Collections.Generic;
using System.Linq;

namespace AForge.Math.Geometry
{
    public enum PolygonSubType
    {
        Unknown,
        Rectangle,
        Square
    }

    public class SimpleShapeChecker
    {
        // How far (in pixels, and as a share of the shape's mean side) a point may lie from a side.
        private const double MinDistance = 1.0;
        private const double RelativeDistance = 0.03;
        // How far (in degrees) a rectangle's angles, and (as a share) a square's sides, may be off.
        private const double AngleError = 7.0;
        private const double LengthError = 0.1;

        /// <summary>True when the points lie on the sides of a convex polygon; the corners are then
        /// those of the polygon, in order around it: the convex hull of the points with every corner
        /// dropped that lies within the allowed distance of the line through its neighbours.</summary>
        public bool IsConvexPolygon(List<IntPoint> edgePoints, out List<IntPoint> corners)
        {
            corners = new List<IntPoint>();
            if (edgePoints.Count < 3)
            {
                return false;
            }
            double size = (edgePoints.Max(p => p.X) - edgePoints.Min(p => p.X) + edgePoints.Max(p => p.Y) - edgePoints.Min(p => p.Y)) / 2.0;
            double allowed = System.Math.Max(MinDistance, RelativeDistance * size);
            List<IntPoint> hull = ConvexHull(edgePoints);
            while (hull.Count > 3)
            {
                int flattest = -1;
                double least = double.MaxValue;
                for (int i = 0; i < hull.Count; i++)
                {
                    double d = DistanceToLine(hull[i], hull[(i + hull.Count - 1) % hull.Count], hull[(i + 1) % hull.Count]);
                    if (d < least)
                    {
                        least = d;
                        flattest = i;
                    }
                }
                if (least > allowed)
                {
                    break;
                }
                hull.RemoveAt(flattest);
            }
            if (hull.Count < 3)
            {
                return false;
            }
            corners = hull;
            // A point in a dent of the shape lies further inside than any side allows.
            foreach (IntPoint point in edgePoints)
            {
                double nearest = double.MaxValue;
                for (int i = 0; i < hull.Count; i++)
                {
                    nearest = System.Math.Min(nearest, DistanceToSegment(point, hull[i], hull[(i + 1) % hull.Count]));
                }
                if (nearest > allowed + MinDistance)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Rectangle when the four corners make right angles, Square when its sides are also
        /// equal; otherwise Unknown.</summary>
        public PolygonSubType CheckPolygonSubType(List<IntPoint> corners)
        {
            if (corners.Count != 4)
            {
                return PolygonSubType.Unknown;
            }
            var sides = new double[4];
            for (int i = 0; i < 4; i++)
            {
                IntPoint before = corners[(i + 3) % 4], here = corners[i], after = corners[(i + 1) % 4];
                double ax = before.X - here.X, ay = before.Y - here.Y, bx = after.X - here.X, by = after.Y - here.Y;
                double angle = System.Math.Acos((ax * bx + ay * by) / (System.Math.Sqrt(ax * ax + ay * ay) * System.Math.Sqrt(bx * bx + by * by))) * 180 / System.Math.PI;
                if (System.Math.Abs(angle - 90) > AngleError)
                {
                    return PolygonSubType.Unknown;
                }
                sides[i] = System.Math.Sqrt(bx * bx + by * by);
            }
            double mean = sides.Average();
            return sides.All(s => System.Math.Abs(s - mean) <= LengthError * mean) ? PolygonSubType.Square : PolygonSubType.Rectangle;
        }

        // The convex hull, counterclockwise, without points in the middle of a side (monotone chain).
        private static List<IntPoint> ConvexHull(List<IntPoint> points)
        {
            List<IntPoint> sorted = points.Distinct().OrderBy(p => p.X).ThenBy(p => p.Y).ToList();
            if (sorted.Count < 3)
            {
                return sorted;
            }
            var hull = new List<IntPoint>();
            for (int pass = 0; pass < 2; pass++)
            {
                int floor = hull.Count;
                foreach (IntPoint p in sorted)
                {
                    while (hull.Count >= floor + 2 && Cross(hull[hull.Count - 2], hull[hull.Count - 1], p) <= 0)
                    {
                        hull.RemoveAt(hull.Count - 1);
                    }
                    hull.Add(p);
                }
                hull.RemoveAt(hull.Count - 1);
                sorted.Reverse();
            }
            return hull;
        }

        private static long Cross(IntPoint o, IntPoint a, IntPoint b)
        {
            return (long)(a.X - o.X) * (b.Y - o.Y) - (long)(a.Y - o.Y) * (b.X - o.X);
        }

        private static double DistanceToLine(IntPoint p, IntPoint a, IntPoint b)
        {
            double length = System.Math.Sqrt((double)(b.X - a.X) * (b.X - a.X) + (double)(b.Y - a.Y) * (b.Y - a.Y));
            return length == 0 ? Distance(p, a) : System.Math.Abs(Cross(a, b, p)) / length;
        }

        private static double DistanceToSegment(IntPoint p, IntPoint a, IntPoint b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y;
            double squared = dx * dx + dy * dy;
            double t = squared == 0 ? 0 : System.Math.Max(0, System.Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / squared));
            double x = a.X + t * dx - p.X, y = a.Y + t * dy - p.Y;
            return System.Math.Sqrt(x * x + y * y);
        }

        private static double Distance(IntPoint p, IntPoint a)
        {
            return System.Math.Sqrt((double)(p.X - a.X) * (p.X - a.X) + (double)(p.Y - a.Y) * (p.Y - a.Y));
        }
    }
}
