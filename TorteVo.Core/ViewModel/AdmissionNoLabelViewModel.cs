/*
 * View model for an admission number mark without a label. It owns the collection of its item view
 * models and a fixed type label, and ClearDark resets the dark state of every item.
 */
using System.Collections.ObjectModel;
using TorteVo.Core.Data;
using TorteVo.Core.Helper;
using RectangleF = System.Drawing.RectangleF;

namespace TorteVo.Core.ViewModel
{
    public class AdmissionNoLabelViewModel : MarkPointNoLabelViewModel
    {
        public ObservableCollection<AdmissionItemNoLabelViewModel> AdmissionItemList = new ObservableCollection<AdmissionItemNoLabelViewModel>();

        private string markPointType = "准考证号标记";
        public override string MarkPointType
        {
            get
            {
                return markPointType;
            }
        }

        public static int AddCountTemp = 1;
        
        /// <summary>
        /// 消除全部变黑
        /// </summary>
        public void ClearDark()
        {
            // Only item properties change here, so the ObservableCollection raises no
            // collection-changed event; each item must notify on its own.
            foreach (AdmissionItemNoLabelViewModel item in AdmissionItemList)
            {
                item.IsDark = false;
            }
        }
    }
}
