using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace TorteVo.TemplateDesigner
{
    /// <summary>
    /// Marks what the recognition found on a page image. Each call draws on a 24bpp copy and returns
    /// it, so a thread still reading the old page is not disturbed.
    /// </summary>
    public static class BitmapHelper
    {
        /// <summary>
        /// A blue arrow from the rectangle's centre moved by offset, times four, to its centre.
        /// </summary>
        public static Bitmap AddArrowOnImage(Bitmap source, Rectangle rec, Point offset)
        {
            Bitmap result = source.Clone(new Rectangle(0, 0, source.Width, source.Height), PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(result))
            using (Pen pen = new Pen(Color.Blue, 3))
            {
                pen.CustomEndCap = new AdjustableArrowCap(4, 4);
                Point centre = new Point(rec.X + rec.Width / 2, rec.Y + rec.Height / 2);
                g.DrawLine(pen, centre.X + offset.X * 4, centre.Y + offset.Y * 4, centre.X, centre.Y);
            }
            return result;
        }

        /// <summary>
        /// The rectangle's frame in the given colour.
        /// </summary>
        public static Bitmap AddRectOnImage(Bitmap source, Rectangle rec, Color color)
        {
            Bitmap result = source.Clone(new Rectangle(0, 0, source.Width, source.Height), PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(result))
            using (Pen pen = new Pen(color, 2))
            {
                g.DrawRectangle(pen, rec);
            }
            return result;
        }
    }
}
