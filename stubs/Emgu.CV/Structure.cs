// Stand-in replacement of Emgu CV (not to be had here): only the members TorteVo calls.
// The colour types name the channels of an image; Gray also carries a threshold value.
namespace Emgu.CV
{
    public interface IColor
    {
        int Dimension { get; }

        double this[int channel] { get; }
    }
}

namespace Emgu.CV.Structure
{
    public struct Bgr : IColor
    {
        public int Dimension { get { throw new System.NotImplementedException(); } }

        public double this[int channel] { get { throw new System.NotImplementedException(); } }
    }

    public struct Gray : IColor
    {
        public Gray(double intensity)
        {
            throw new System.NotImplementedException();
        }

        public double Intensity { get; set; }

        public int Dimension { get { throw new System.NotImplementedException(); } }

        public double this[int channel] { get { throw new System.NotImplementedException(); } }
    }
}
