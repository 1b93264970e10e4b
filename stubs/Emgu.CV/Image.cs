// Stand-in replacement of Emgu CV (not to be had here): only the members TorteVo calls, in managed
// code. An image keeps its pixels as bytes, row by row, with Dimension channels a pixel (Bgr: blue,
// green, red; Gray: the intensity).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Emgu.CV.CvEnum;

namespace Emgu.CV
{
    public class Image<TColor, TDepth> : IDisposable where TColor : struct, IColor where TDepth : new()
    {
        private readonly int width;
        private readonly int height;
        private readonly int channels;
        private readonly byte[] data;

        private Image(int width, int height)
        {
            this.width = width;
            this.height = height;
            channels = default(TColor).Dimension;
            data = new byte[width * height * channels];
        }

        /// <summary>Copies the pixels of a bitmap; a format other than 24 or 32 bits a pixel is drawn
        /// into a 32-bit copy first.</summary>
        public Image(Bitmap bitmap) : this(bitmap.Width, bitmap.Height)
        {
            PixelFormat format = bitmap.PixelFormat;
            bool direct = format == PixelFormat.Format24bppRgb || format == PixelFormat.Format32bppRgb
                || format == PixelFormat.Format32bppArgb || format == PixelFormat.Format32bppPArgb;
            Bitmap source = direct ? bitmap : new Bitmap(bitmap);
            int bytesPerPixel = System.Drawing.Image.GetPixelFormatSize(source.PixelFormat) / 8;
            BitmapData bits = source.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, source.PixelFormat);
            try
            {
                byte[] row = new byte[width * bytesPerPixel];
                for (int y = 0; y < height; y++)
                {
                    Marshal.Copy(bits.Scan0 + y * bits.Stride, row, 0, row.Length);
                    for (int x = 0; x < width; x++)
                    {
                        int from = x * bytesPerPixel;
                        int to = (y * width + x) * channels;
                        if (channels == 1)
                        {
                            data[to] = ToGray(row[from], row[from + 1], row[from + 2]);
                        }
                        else
                        {
                            data[to] = row[from];
                            data[to + 1] = row[from + 1];
                            data[to + 2] = row[from + 2];
                        }
                    }
                }
            }
            finally
            {
                source.UnlockBits(bits);
                if (!direct)
                {
                    source.Dispose();
                }
            }
        }

        /// <summary>Releases the image. The pixels here are managed, so there is nothing to free.</summary>
        public void Dispose()
        {
        }

        private static byte ToGray(byte blue, byte green, byte red)
        {
            return (byte)Math.Round(0.299 * red + 0.587 * green + 0.114 * blue);
        }

        /// <summary>Converts a three-channel (Bgr) image to one channel: 0.299 R + 0.587 G + 0.114 B.</summary>
        public Image<TOtherColor, TOtherDepth> Convert<TOtherColor, TOtherDepth>() where TOtherColor : struct, IColor where TOtherDepth : new()
        {
            var result = new Image<TOtherColor, TOtherDepth>(width, height);
            if (channels != 3 || result.channels != 1)
            {
                throw new NotSupportedException("Only a Bgr image is converted, and only to Gray.");
            }
            for (int i = 0; i < result.data.Length; i++)
            {
                result.data[i] = ToGray(data[3 * i], data[3 * i + 1], data[3 * i + 2]);
            }
            return result;
        }

        /// <summary>Each channel value above the threshold becomes 0, every other one the maximum.</summary>
        public Image<TColor, TDepth> ThresholdBinaryInv(TColor threshold, TColor maxValue)
        {
            var result = new Image<TColor, TDepth>(width, height);
            for (int i = 0; i < data.Length; i++)
            {
                int channel = i % channels;
                result.data[i] = data[i] > threshold[channel] ? (byte)0 : (byte)maxValue[channel];
            }
            return result;
        }

        // The eight neighbours, counterclockwise on the screen from the right-hand one.
        private static readonly int[] NeighbourX = { 1, 1, 0, -1, -1, -1, 0, 1 };
        private static readonly int[] NeighbourY = { 0, -1, -1, -1, 0, 1, 1, 1 };

        private sealed class Border
        {
            public bool IsHole;
            public int Parent;
            public List<Point> Points;
        }

        /// <summary>Finds the borders of the non-zero pixels by border following (Suzuki and Abe).
        /// CV_RETR_EXTERNAL keeps the outer borders that no other region encloses, CV_RETR_LIST every
        /// outer and hole border. The contours are linked through HNext in the order their first
        /// pixels are met row by row; null when there is none. CV_CHAIN_APPROX_SIMPLE keeps only the
        /// points where the border turns.</summary>
        public Contour<Point> FindContours(CHAIN_APPROX_METHOD method, RETR_TYPE type)
        {
            // A frame of zeros around the image; labels: 0 background, 1 not yet followed,
            // +-n on border n (negative where the pixel to its right is background).
            int w = width + 2, h = height + 2;
            int[] f = new int[w * h];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    for (int c = 0; c < channels; c++)
                    {
                        if (data[(y * width + x) * channels + c] != 0)
                        {
                            f[(y + 1) * w + x + 1] = 1;
                        }
                    }
                }
            }
            // Border 1 is the frame, which counts as a hole.
            var borders = new List<Border> { null, new Border { IsHole = true, Parent = 0 } };
            for (int y = 1; y < h - 1; y++)
            {
                int lastBorder = 1;
                for (int x = 1; x < w - 1; x++)
                {
                    int p = y * w + x;
                    if (f[p] == 0)
                    {
                        continue;
                    }
                    int from = -1;
                    bool isHole = false;
                    if (f[p] == 1 && f[p - 1] == 0)
                    {
                        from = 4;
                    }
                    else if (f[p] >= 1 && f[p + 1] == 0)
                    {
                        from = 0;
                        isHole = true;
                        if (f[p] > 1)
                        {
                            lastBorder = f[p];
                        }
                    }
                    if (from >= 0)
                    {
                        Border last = borders[lastBorder];
                        var border = new Border
                        {
                            IsHole = isHole,
                            Parent = last.IsHole == isHole ? last.Parent : lastBorder
                        };
                        borders.Add(border);
                        border.Points = Follow(f, w, x, y, from, borders.Count - 1);
                    }
                    if (f[p] != 1)
                    {
                        lastBorder = Math.Abs(f[p]);
                    }
                }
            }

            Contour<Point> first = null, previous = null;
            for (int n = 2; n < borders.Count; n++)
            {
                if (type == RETR_TYPE.CV_RETR_EXTERNAL && (borders[n].IsHole || borders[n].Parent != 1))
                {
                    continue;
                }
                var contour = new Contour<Point>(new MemStorage());
                contour.PushMulti(DropStraightPoints(borders[n].Points).ToArray(), BACK_OR_FRONT.BACK);
                if (previous == null)
                {
                    first = contour;
                }
                else
                {
                    previous.HNext = contour;
                }
                previous = contour;
            }
            return first;
        }

        // Follows border number nbd from (x, y), whose background neighbour lies in direction from,
        // labels its pixels in f and returns them in image coordinates.
        private static List<Point> Follow(int[] f, int w, int x, int y, int from, int nbd)
        {
            var points = new List<Point> { new Point(x - 1, y - 1) };
            int start = y * w + x;
            // Clockwise from the background neighbour, the first non-zero one.
            int first = -1;
            for (int k = 0; k < 8; k++)
            {
                int d = (from - k + 8) % 8;
                if (f[start + NeighbourY[d] * w + NeighbourX[d]] != 0)
                {
                    first = d;
                    break;
                }
            }
            if (first < 0)
            {
                f[start] = -nbd;
                return points;
            }
            int firstPixel = start + NeighbourY[first] * w + NeighbourX[first];
            int cx = x, cy = y;
            // The direction from the current pixel back to the previous one.
            int back = first;
            while (true)
            {
                int current = cy * w + cx;
                int next = -1;
                bool rightIsBackground = false;
                // Counterclockwise from the one after the previous pixel, the first non-zero one.
                for (int k = 1; k <= 8; k++)
                {
                    int d = (back + k) % 8;
                    int q = current + NeighbourY[d] * w + NeighbourX[d];
                    if (f[q] != 0)
                    {
                        next = d;
                        break;
                    }
                    if (d == 0)
                    {
                        rightIsBackground = true;
                    }
                }
                if (rightIsBackground)
                {
                    f[current] = -nbd;
                }
                else if (f[current] == 1)
                {
                    f[current] = nbd;
                }
                int nx = cx + NeighbourX[next], ny = cy + NeighbourY[next];
                if (ny * w + nx == start && current == firstPixel)
                {
                    return points;
                }
                back = (next + 4) % 8;
                cx = nx;
                cy = ny;
                points.Add(new Point(cx - 1, cy - 1));
            }
        }

        // Keeps the points where the step to the next point differs from the step that led there.
        private static List<Point> DropStraightPoints(List<Point> points)
        {
            int n = points.Count;
            if (n < 3)
            {
                return points;
            }
            var kept = new List<Point>();
            for (int i = 0; i < n; i++)
            {
                Point before = points[(i + n - 1) % n], here = points[i], after = points[(i + 1) % n];
                if (here.X - before.X != after.X - here.X || here.Y - before.Y != after.Y - here.Y)
                {
                    kept.Add(here);
                }
            }
            return kept;
        }
    }
}
