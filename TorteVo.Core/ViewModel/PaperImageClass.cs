using System.Drawing;

namespace TorteVo.Core.ViewModel
{
    /// <summary>
    /// Holds the front and back images of one sheet together with their offsets, angles and
    /// anchors. The fields are filled by callers.
    /// </summary>
    public class PaperImageClass
    {
        /// <summary>
        /// 图片正面
        /// </summary>
        public Bitmap examImage1 = null;
        /// <summary>
        /// 图片反面
        /// </summary>
        public Bitmap examImage2 = null;

        /// <summary>
        /// 正面图片X方向偏移值，默认为0
        /// </summary>
        public int offsetX1 = 0;
        /// <summary>
        /// 反面图片X方向偏移值，默认为0
        /// </summary>
        public int offsetX2 = 0;
        /// <summary>
        /// 正面图片Y方向偏移值，默认为0
        /// </summary>
        public int offsetY1 = 0;
        /// <summary>
        /// 反面图片Y方向偏移值，默认为0
        /// </summary>
        public int offsetY2 = 0;
        /// <summary>
        /// 图像正反匹配正确性,默认为false
        /// </summary>
        public bool isMatched = false;

        /// <summary>
        /// 切图页数，默认为0
        /// </summary>
        public int pageCount = 0;

        /// <summary>
        /// 准考证号切图
        /// </summary>
        public Bitmap AdmissionImage = null;
        /// <summary>
        /// 图片1的旋转角度
        /// </summary>
        public double angle1 = 0;
        /// <summary>
        /// 图片2的旋转角度
        /// </summary>
        public double angle2 = 0;
        /// <summary>
        /// 图片1标记点
        /// </summary>
        public Point anchorP1 = new Point();
        /// <summary>
        /// 图片2标记点
        /// </summary>
        public Point anchorP2 = new Point();

        /// <summary>
        /// Both start at 1 rather than 0.
        /// </summary>
        public double probe1 = 1f;
        public double probe2 = 1f;

        public string imageFilePath1 = "";
        public string imageFilePath2 = "";

        /// <summary>
        /// 是否为正面图片
        /// </summary>
        public bool isFace = true;
    }
}
