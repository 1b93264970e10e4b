// Stand-in replacement of Emgu CV (not to be had here): only the members TorteVo calls.
// A colour type tells an image how many channels it has and carries one value per channel.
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
    /// <summary>Three channels, blue, green and red. TorteVo only names it as an image's colour type,
    /// so it has no values to set and every channel reads 0.</summary>
    public struct Bgr : IColor
    {
        public int Dimension { get { return 3; } }

        public double this[int channel] { get { return 0; } }
    }

    /// <summary>One channel, the intensity.</summary>
    public struct Gray : IColor
    {
        public Gray(double intensity)
        {
            Intensity = intensity;
        }

        public double Intensity { get; set; }

        public int Dimension { get { return 1; } }

        public double this[int channel] { get { return Intensity; } }
    }
}
