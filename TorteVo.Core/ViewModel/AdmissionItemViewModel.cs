/*
 * Mark point view model for one item of an admission number. It overrides MarkPointType with a
 * fixed label and keeps a Parent link to its AdmissionViewModel.
 */
using TorteVo.Core.Data;
using TorteVo.Core.Helper;
using RectangleF = System.Drawing.RectangleF;

namespace TorteVo.Core.ViewModel
{
    public class AdmissionItemViewModel : MarkPointViewModel
    {
        public AdmissionViewModel Parent;

        private string markPointType = "准考证号子项标记";
        public override string MarkPointType
        {
            get
            {
                return markPointType;
            }
        }

        /// <summary>
        /// Each class declares its own static AddCountTemp, so this counter is shared by all
        /// instances of this type only.
        /// </summary>
        public static int AddCountTemp = 1;
    }
}
