/*
 * Plain holder for a contour's area, perimeter, size and offset.
 */
namespace TorteVo.Core.Data
{
    public class ContourInfo
    {
        public double Area;
        public int AreaWidth;
        public int AreaHeight;
        public double Perimeter;
        public int XOffset;
        public int YOffset;
    }
}
