using GalaSoft.MvvmLight;
using System.Xml.Serialization;

namespace TorteVo.Core.ViewModel
{
    /// <summary>
    /// 无关联标签的标记点基类
    /// </summary>
    public class MarkPointNoLabelViewModel : ViewModelBase
    {
        /// <summary>
        /// 标记点类型
        /// </summary>
        public virtual string MarkPointType { get; set; }

        /// <summary>
        /// 是否变黑（已填涂）
        /// </summary>
        public bool IsDark { get; set; }
    }
}
