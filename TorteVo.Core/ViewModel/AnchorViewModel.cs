/*
 * Anchor mark-point view model: it overrides the inherited MarkPointType and PointOrAreaText with
 * fixed strings that have no setters.
 */
using System.Windows;

namespace TorteVo.Core.ViewModel
{
    /// <summary>
    /// 定位点视图的ViewModel
    /// </summary>
    public class AnchorViewModel : MarkPointViewModel
    {
        /// <summary>
        /// Static, so a single counter is shared by every instance; nothing in this class reads or
        /// changes it.
        /// </summary>
        public static int AddCountTemp = 1;

        private string markPointType = "定位点标记";

        public override string MarkPointType
        {
            get { return markPointType; }  
        }

        private string pointOrAreaText = "标记点名称：";
        /// <summary>
        /// 标记点的文本内容
        /// </summary>
        public override string PointOrAreaText
        {
            get { return pointOrAreaText; }
        }
    }

}
