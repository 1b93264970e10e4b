// Stand-in replacement of Emgu CV (not to be had here): only the members TorteVo calls, in managed
// code. A contour is a closed polygon of points; FindContours links the ones it finds through HNext.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Emgu.CV.CvEnum;

namespace Emgu.CV
{
    /// <summary>Where a contour's points are kept. Here each contour keeps its own points, so the
    /// storage holds nothing.</summary>
    public class MemStorage
    {
    }

    public class Contour<T> : IEnumerable<T> where T : struct
    {
        private readonly List<T> points = new List<T>();

        public Contour(MemStorage storage)
        {
        }

        /// <summary>The next contour found, null after the last.</summary>
        public Contour<T> HNext { get; internal set; }

        // The geometry is that of a contour of System.Drawing.Point, the only kind TorteVo makes.
        private List<Point> Points
        {
            get { return (List<Point>)(object)points; }
        }

        /// <summary>The area enclosed by the polygon (shoelace formula).</summary>
        public double Area
        {
            get
            {
                List<Point> p = Points;
                long twiceArea = 0;
                for (int i = 0; i < p.Count; i++)
                {
                    Point a = p[i], b = p[(i + 1) % p.Count];
                    twiceArea += (long)a.X * b.Y - (long)b.X * a.Y;
                }
                return Math.Abs(twiceArea) / 2.0;
            }
        }

        /// <summary>The length of the closed polygon.</summary>
        public double Perimeter
        {
            get
            {
                List<Point> p = Points;
                double length = 0;
                for (int i = 0; i < p.Count; i++)
                {
                    Point a = p[i], b = p[(i + 1) % p.Count];
                    length += Math.Sqrt((double)(b.X - a.X) * (b.X - a.X) + (double)(b.Y - a.Y) * (b.Y - a.Y));
                }
                return length;
            }
        }

        /// <summary>The smallest rectangle holding every point, the last column and row included.</summary>
        public Rectangle BoundingRectangle
        {
            get
            {
                List<Point> p = Points;
                if (p.Count == 0)
                {
                    return Rectangle.Empty;
                }
                int left = int.MaxValue, top = int.MaxValue, right = int.MinValue, bottom = int.MinValue;
                foreach (Point point in p)
                {
                    left = Math.Min(left, point.X);
                    top = Math.Min(top, point.Y);
                    right = Math.Max(right, point.X);
                    bottom = Math.Max(bottom, point.Y);
                }
                return new Rectangle(left, top, right - left + 1, bottom - top + 1);
            }
        }

        /// <summary>Adds the points, in their order, after the last point (BACK) or before the first (FRONT).</summary>
        public void PushMulti(T[] data, BACK_OR_FRONT backOrFront)
        {
            if (backOrFront == BACK_OR_FRONT.FRONT)
            {
                points.InsertRange(0, data);
            }
            else
            {
                points.AddRange(data);
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return points.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
