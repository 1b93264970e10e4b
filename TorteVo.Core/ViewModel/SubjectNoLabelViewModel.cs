/*
 * View model for a subjective-question mark without a label. It supplies a fixed type label and
 * its own static counter.
 */
using TorteVo.Core.Data;
using TorteVo.Core.Helper;
using RectangleF = System.Drawing.RectangleF;

namespace TorteVo.Core.ViewModel
{
    public class SubjectNoLabelViewModel : MarkPointNoLabelViewModel
    {
        private string markPointType = "主观题标记";
        public override string MarkPointType
        {
            get
            {
                return markPointType;
            }
        }

        /// <summary>
        /// This class's own static counter, shared by all its instances and starting at 1.
        /// </summary>
        public static int AddCountTemp = 1;
    }
}
