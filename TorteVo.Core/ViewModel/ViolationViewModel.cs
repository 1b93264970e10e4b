/*
 * Violation mark point: it overrides the inherited type and label text with fixed strings that
 * have no setters.
 */
using System.Windows;

namespace TorteVo.Core.ViewModel
{
    public class ViolationViewModel : MarkPointViewModel
    {
        private string markPointType = "违纪标记";

        public override string MarkPointType
        {
            get { return markPointType; }
        }

        /// <summary>
        /// 标记点的文本内容
        /// </summary>
        private string pointOrAreaText = "标记点名称：";
        public override string PointOrAreaText
        {
            get { return pointOrAreaText; }
        }
    }
}
