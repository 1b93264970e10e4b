/*
 * A mark-point view model with its type fixed to "准考证号子项标记", holding a Parent reference and a
 * class-wide counter starting at 1.
 */
namespace TorteVo.Core.ViewModel
{
    public class AdmissionItemNoLabelViewModel : MarkPointNoLabelViewModel
    {
        public AdmissionNoLabelViewModel Parent;
        private string markPointType = "准考证号子项标记";
        public override string MarkPointType
        {
            get
            {
                return markPointType;
            }
        }

        public static int AddCountTemp = 1;
    }
}
