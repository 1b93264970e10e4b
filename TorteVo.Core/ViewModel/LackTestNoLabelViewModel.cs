/*
 * Absent-mark view model for a mark point without a label control; it differs from its base only
 * in the fixed type name returned by MarkPointType.
 */
using System.Windows.Controls;

namespace TorteVo.Core.ViewModel
{
    /// <summary>
    /// 缺考标记(该标记只以标记点提供标记点，没有实际标记控件)
    /// </summary>
    public class LackTestNoLabelViewModel : MarkPointNoLabelViewModel
    {
        private string markPointType = "缺考标记";
        /// <summary>
        /// 标记点类型
        /// </summary>
        public override string MarkPointType
        {
            get { return markPointType; }
        }
    }
}
