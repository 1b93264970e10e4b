/*
 * Mark point view model for the absence mark. Its two overridden labels return fixed texts: the
 * mark type and the caption for the point name.
 */
using TorteVo.Core.Data;
using TorteVo.Core.Helper;
using RectangleF = System.Drawing.RectangleF;

namespace TorteVo.Core.ViewModel
{
    public class LackTestViewModel : MarkPointViewModel
    {
        private string markPointType = "缺考标记";
        public override string MarkPointType
        {
            get
            {
                return markPointType;
            }
        }

        private string pointOrAreaText = "标记点名称：";
        public override string PointOrAreaText
        {
            get
            {
                return pointOrAreaText;
            }
        }

    }
}
