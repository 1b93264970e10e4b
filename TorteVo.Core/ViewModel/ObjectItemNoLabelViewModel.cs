/*
 * Objective sub-item mark point without a label: it fixes MarkPointType and links back to its
 * owner through Parent.
 */
using System.Windows;

namespace TorteVo.Core.ViewModel
{
    public class ObjectItemNoLabelViewModel : MarkPointNoLabelViewModel
    {
        public static int AddCountTemp = 1;

        private string markPointType = "客观题子项标记";

        public override string MarkPointType
        {
            get { return markPointType; }
        }

        public ObjectNoLabelViewModel Parent;
    }
}
