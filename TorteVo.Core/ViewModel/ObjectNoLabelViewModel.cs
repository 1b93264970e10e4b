/*
 * View model for an objective-question mark without a label. It holds the collection of its item
 * view models, a fixed type label, a column count and its own static counter.
 */
using System.Collections.ObjectModel;
using TorteVo.Core.Data;
using TorteVo.Core.Helper;
using RectangleF = System.Drawing.RectangleF;

namespace TorteVo.Core.ViewModel
{
    public class ObjectNoLabelViewModel : MarkPointNoLabelViewModel
    {
        public ObservableCollection<ObjectItemNoLabelViewModel> ObjectItemList = new ObservableCollection<ObjectItemNoLabelViewModel>();

        private string markPointType = "客观题标记";
        public override string MarkPointType
        {
            get
            {
                return markPointType;
            }
        }

        private int columCount = 4;
        /// <summary>
        /// Defaults to 4 columns. The setter raises no notification, so bound views do not see
        /// later changes.
        /// </summary>
        public int ColumnCount
        {
            get
            {
                return columCount;
            }
            set
            {
                columCount = value;
            }
        }

        /// <summary>
        /// Each class declares its own static AddCountTemp, so this counter is shared by all
        /// instances of this type only.
        /// </summary>
        public static int AddCountTemp = 1;
    }
}
