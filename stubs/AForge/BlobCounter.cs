// Stand-in replacement of AForge.NET (not to be had here): only the members TorteVo calls, in
// managed code. The blob counter labels the 8-connected regions of non-zero pixels of an image.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace AForge.Imaging
{
    public class Blob
    {
        internal Blob(int id, Rectangle rectangle, int area)
        {
            ID = id;
            Rectangle = rectangle;
            Area = area;
        }

        internal int ID { get; private set; }

        /// <summary>The smallest rectangle holding the blob's pixels.</summary>
        public Rectangle Rectangle { get; private set; }

        /// <summary>The number of the blob's pixels.</summary>
        public int Area { get; private set; }
    }

    public class BlobCounter
    {
        private int imageWidth;
        // The blob id of each pixel (1-based), 0 for background and for blobs filtered out.
        private int[] labels = new int[0];
        private Blob[] blobs = new Blob[0];

        public BlobCounter()
        {
            MinWidth = 1;
            MinHeight = 1;
            MaxWidth = int.MaxValue;
            MaxHeight = int.MaxValue;
        }

        /// <summary>Whether blobs outside MinWidth..MaxWidth or MinHeight..MaxHeight are dropped.</summary>
        public bool FilterBlobs { get; set; }

        public int MinWidth { get; set; }

        public int MinHeight { get; set; }

        public int MaxWidth { get; set; }

        public int MaxHeight { get; set; }

        /// <summary>Finds the blobs of an 8 bpp indexed or 24 bpp image: 8-connected regions of pixels
        /// that are not zero (in any channel). They are numbered in the order their first pixels are
        /// met row by row.</summary>
        public void ProcessImage(Bitmap image)
        {
            int bytesPerPixel;
            if (image.PixelFormat == PixelFormat.Format8bppIndexed)
            {
                bytesPerPixel = 1;
            }
            else if (image.PixelFormat == PixelFormat.Format24bppRgb)
            {
                bytesPerPixel = 3;
            }
            else
            {
                throw new ArgumentException("Only 8 bpp indexed and 24 bpp images are processed.", "image");
            }
            int width = image.Width, height = image.Height;
            bool[] set = new bool[width * height];
            BitmapData bits = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, image.PixelFormat);
            try
            {
                byte[] row = new byte[width * bytesPerPixel];
                for (int y = 0; y < height; y++)
                {
                    Marshal.Copy(bits.Scan0 + y * bits.Stride, row, 0, row.Length);
                    for (int i = 0; i < row.Length; i++)
                    {
                        if (row[i] != 0)
                        {
                            set[y * width + i / bytesPerPixel] = true;
                        }
                    }
                }
            }
            finally
            {
                image.UnlockBits(bits);
            }

            imageWidth = width;
            labels = new int[width * height];
            var found = new List<Blob>();
            var stack = new Stack<int>();
            for (int start = 0; start < set.Length; start++)
            {
                if (!set[start] || labels[start] != 0)
                {
                    continue;
                }
                int id = found.Count + 1;
                int left = width, top = height, right = -1, bottom = -1, area = 0;
                labels[start] = id;
                stack.Push(start);
                while (stack.Count > 0)
                {
                    int p = stack.Pop();
                    int x = p % width, y = p / width;
                    area++;
                    left = System.Math.Min(left, x);
                    right = System.Math.Max(right, x);
                    top = System.Math.Min(top, y);
                    bottom = System.Math.Max(bottom, y);
                    for (int ny = System.Math.Max(y - 1, 0); ny <= System.Math.Min(y + 1, height - 1); ny++)
                    {
                        for (int nx = System.Math.Max(x - 1, 0); nx <= System.Math.Min(x + 1, width - 1); nx++)
                        {
                            int q = ny * width + nx;
                            if (set[q] && labels[q] == 0)
                            {
                                labels[q] = id;
                                stack.Push(q);
                            }
                        }
                    }
                }
                found.Add(new Blob(id, new Rectangle(left, top, right - left + 1, bottom - top + 1), area));
            }

            // The kept blobs are numbered anew; the pixels of dropped ones become background.
            int[] newId = new int[found.Count + 1];
            var kept = new List<Blob>();
            foreach (Blob blob in found)
            {
                Rectangle r = blob.Rectangle;
                if (FilterBlobs && (r.Width < MinWidth || r.Height < MinHeight || r.Width > MaxWidth || r.Height > MaxHeight))
                {
                    continue;
                }
                newId[blob.ID] = kept.Count + 1;
                kept.Add(new Blob(kept.Count + 1, r, blob.Area));
            }
            for (int i = 0; i < labels.Length; i++)
            {
                labels[i] = newId[labels[i]];
            }
            blobs = kept.ToArray();
        }

        /// <summary>The blobs of the last image processed.</summary>
        public Blob[] GetObjectsInformation()
        {
            return (Blob[])blobs.Clone();
        }

        /// <summary>The blob's outermost pixels: the first and last of each of its rows, then the
        /// first and last of each of its columns, each point once.</summary>
        public List<IntPoint> GetBlobsEdgePoints(Blob blob)
        {
            var points = new List<IntPoint>();
            var seen = new HashSet<IntPoint>();
            Rectangle r = blob.Rectangle;
            for (int y = r.Top; y < r.Bottom; y++)
            {
                int first = -1, last = -1;
                for (int x = r.Left; x < r.Right; x++)
                {
                    if (labels[y * imageWidth + x] == blob.ID)
                    {
                        if (first < 0)
                        {
                            first = x;
                        }
                        last = x;
                    }
                }
                AddEdgePoints(points, seen, new IntPoint(first, y), new IntPoint(last, y), first >= 0);
            }
            for (int x = r.Left; x < r.Right; x++)
            {
                int first = -1, last = -1;
                for (int y = r.Top; y < r.Bottom; y++)
                {
                    if (labels[y * imageWidth + x] == blob.ID)
                    {
                        if (first < 0)
                        {
                            first = y;
                        }
                        last = y;
                    }
                }
                AddEdgePoints(points, seen, new IntPoint(x, first), new IntPoint(x, last), first >= 0);
            }
            return points;
        }

        private static void AddEdgePoints(List<IntPoint> points, HashSet<IntPoint> seen, IntPoint first, IntPoint last, bool any)
        {
            if (any && seen.Add(first))
            {
                points.Add(first);
            }
            if (any && seen.Add(last))
            {
                points.Add(last);
            }
        }
    }
}
