using System.Windows.Controls;

namespace TorteVo.Core.ViewModel
{
    /// <summary>
    /// 客观题标记子项
    /// </summary>
    public class ObjectItemViewModel : MarkPointViewModel
    {

        /// <summary>
        /// Fixed type label. The property has no setter.
        /// </summary>
        private string markPointType = "客观题子项标记";
        /// <summary>
        /// 标记点类型
        /// </summary>
        public override string MarkPointType
        {
            get { return markPointType; }
        }

        /// <summary>
        /// 所属父项
        /// </summary>
        public ObjectViewModel Parent;



        /// <summary>
        /// 添加一个标记点时子项的偏移量,为引用出空值异常，统一赋值
        /// </summary>
        public static int AddCountTemp = 1;

    }
}
