// Stand-in replacement of Emgu CV (not to be had here): only the members TorteVo calls.
using System;
using System.Drawing;
using Emgu.CV.CvEnum;

namespace Emgu.CV
{
    public class Image<TColor, TDepth> where TColor : struct, IColor where TDepth : new()
    {
        public Image(Bitmap bitmap)
        {
            throw new NotImplementedException();
        }

        public Image<TOtherColor, TOtherDepth> Convert<TOtherColor, TOtherDepth>() where TOtherColor : struct, IColor where TOtherDepth : new()
        {
            throw new NotImplementedException();
        }

        public Image<TColor, TDepth> ThresholdBinaryInv(TColor threshold, TColor maxValue)
        {
            throw new NotImplementedException();
        }

        public Contour<Point> FindContours(CHAIN_APPROX_METHOD method, RETR_TYPE type)
        {
            throw new NotImplementedException();
        }
    }
}
