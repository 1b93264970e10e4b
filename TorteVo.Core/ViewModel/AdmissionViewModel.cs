/*
 * View model for the admission-number mark region, which keeps a list of child items that move
 * together with its own label. Setting MarkPointX or MarkPointY parses the text and writes the
 * whole-number part into the label's Margin. It also shifts every child by the same amount and
 * stores the position divided by the shared scale. Blank, unreadable or negative values are
 * ignored, as is any value set while no label control exists. The getters read back from the
 * Margin and return "0" when there is no label.
 */
using TorteVo.Core.Common;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace TorteVo.Core.ViewModel
{
    /// <summary>
    /// 准考证号
    /// </summary>
    public class AdmissionViewModel : MarkPointViewModel
    {
        /// <summary>
        /// 标记点集合:准考证号标记点由自身子项标记点组成
        /// </summary>
        public ObservableCollection<AdmissionItemViewModel> AdmissionItemList = new ObservableCollection<AdmissionItemViewModel>();

        /// <summary>
        /// Fixed type name returned by MarkPointType; nothing assigns it again.
        /// </summary>
        private string markPointType = "准考证号标记";
        /// <summary>
        /// 标记点类型
        /// </summary>
        public override string MarkPointType
        {
            get { return markPointType; }
        }

        private string pointOrAreaText = "标记区域名称：";
        /// <summary>
        /// 点标记或者区域标记文本
        /// </summary>
        public override string PointOrAreaText
        {
            get { return pointOrAreaText; }
        }


        /// <summary>
        /// 是否需要手工判定其可见性
        /// </summary>
        public override Visibility IsManualSignVisible
        {
            // The getter always returns Visible; the setter ignores its value and only raises the
            // change notification.
            get { return Visibility.Visible; }
            set { RaisePropertyChanged("IsManualSignVisible"); }
        }

        #region 左右标记边框定位

        /// <summary>
        /// 添加一个标记点时子项的偏移量,为引用出空值异常，统一赋值
        /// </summary>
        public static int AddCountTemp=1;
      
        public override string MarkPointX
        {
            get
            {
                // Truncates the margin to a whole number, so 120.7 reads as "120".
                return this.LabelControl == null ? "0" : ((int)LabelControl.Margin.Left).ToString();
            }
            set
            {
                if (!string.IsNullOrWhiteSpace(value) && this.LabelControl != null)
                {
                    double parsedValue = 0;//返回为true返回可操作值，false为0
                    // TryParse uses the current culture's number format.
                    bool result = double.TryParse(value, out parsedValue);
                    if (result && parsedValue >= 0)
                    {
                        Thickness thick = this.LabelControl.Margin;
                        // The cast drops any fraction: "120.7" puts the label at 120.
                        thick.Left = (int)parsedValue;

                        //子项跟随移动
                        MoveItemsX(parsedValue - LabelControl.Margin.Left);

                        // The children move before Margin is replaced, so their offset is measured
                        // against the old Left and keeps the fraction. For example, Left 100 and
                        // value "120.5" shift each child by 20.5 and the label by 20.
                        this.LabelControl.Margin = thick;

                        // Stores the left position at scale 1. For example, Left 150 at scale 0.75
                        // is stored as 200.
                        if (MarkPointViewModel.scale == 1)
                        {
                            labeloriginalleft = thick.Left;
                        }
                        else if (MarkPointViewModel.scale == 0.75)
                        {
                            labeloriginalleft = thick.Left / 0.75;
                        }
                        else
                        {
                            labeloriginalleft = thick.Left / MarkPointViewModel.scale;
                        }
                        RaisePropertyChanged("MarkPointX");
                    }
                }
            }
        }
        public override string MarkPointY
        {
            get
            {
                return this.LabelControl == null ? "0" : ((int)LabelControl.Margin.Top).ToString();
            }
            set
            {
                if (!string.IsNullOrWhiteSpace(value) && this.LabelControl != null)
                {
                    double parsedValue = 0;//返回为true返回可操作值，false为0
                    bool result = double.TryParse(value, out parsedValue);
                    if (result && parsedValue >= 0)
                    {
                        Thickness thick = this.LabelControl.Margin;
                        thick.Top = (int)parsedValue;

                        // Same order as in MarkPointX: for Top 50 and value "80", each child's Y
                        // rises by 30 before the label moves.
                        MoveItemsY(parsedValue - LabelControl.Margin.Top);

                        this.LabelControl.Margin = thick;

                        if (MarkPointViewModel.scale == 1)
                        {
                            labeloriginaltop = thick.Top;
                        }
                        else if (MarkPointViewModel.scale == 0.75)
                        {
                            labeloriginaltop = thick.Top / 0.75;
                        }
                        else
                        {
                            labeloriginaltop = thick.Top / MarkPointViewModel.scale;
                        }


                        // Raised only when a value is accepted; ignored input sends no
                        // notification.
                        RaisePropertyChanged("MarkPointY");
                    }
                }
            }
        }


        /// <summary>
        /// 设置标记点的X跟随移动
        /// </summary>
        /// <param name="x"></param>
        private void MoveItemsX(double x)
        {
            foreach (var item in this.AdmissionItemList)
            {
                // Reads each child's X as text, adds the offset and writes it back through the
                // child's own MarkPointX, so the child's setter rules apply; double.Parse throws
                // on text it cannot read.
                item.MarkPointX = (double.Parse(item.MarkPointX) + x).ToString();
            }
        }
        /// <summary>
        /// 设置标记点的Y跟随移动
        /// </summary>
        /// <param name="y"></param>
        private void MoveItemsY(double y)
        {
            foreach (var item in this.AdmissionItemList)
            {
                item.MarkPointY = (double.Parse(item.MarkPointY) + y).ToString();
            }
        }
        /// <summary>
        /// 清空标黑属性
        /// </summary>
        public void ClearDark()
        {
            foreach (var item in this.AdmissionItemList)
            {
                // Resets IsDark on each child; the list itself is left unchanged.
                item.IsDark = false;
            }

        }
        #endregion




    }
}
