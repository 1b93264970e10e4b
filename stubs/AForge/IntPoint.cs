// Stand-in replacement of AForge.NET (not to be had here): only the members TorteVo calls.
namespace AForge
{
    public struct IntPoint
    {
        public int X;
        public int Y;

        public IntPoint(int x, int y)
        {
            X = x;
            Y = y;
        }
    }
}
