// Stand-in replacement of Emgu CV (not to be had here): only the enumeration values TorteVo names.
namespace Emgu.CV.CvEnum
{
    public enum CHAIN_APPROX_METHOD
    {
        CV_CHAIN_APPROX_SIMPLE
    }

    public enum RETR_TYPE
    {
        CV_RETR_EXTERNAL,
        CV_RETR_LIST
    }

    public enum BACK_OR_FRONT
    {
        BACK,
        FRONT
    }
}
