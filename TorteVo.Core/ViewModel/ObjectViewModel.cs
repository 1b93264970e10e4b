/*
 * A mark point for an objective-question region, positioned by the margin of its LabelControl.
 * Setting X or Y as text moves the label and shifts every child mark in ObjectItemList by the same
 * offset. It also records the position divided by the current scale, which gives the position at
 * scale 1. The type and label texts are fixed for this class.
 */
using System.Collections.ObjectModel;
using System.Windows;

namespace TorteVo.Core.ViewModel
{
    public class ObjectViewModel : MarkPointViewModel
    {
        private string markPointType = "客观题标记";
        public override string MarkPointType
        {
            get
            {
                return markPointType;
            }
        }

        private string pointOrAreaText = "标记区域名称：";
        public override string PointOrAreaText
        {
            get
            {
                return pointOrAreaText;
            }
        }

        /// <summary>
        /// Always reports Visible; the setter discards its value and only raises the change
        /// notification.
        /// </summary>
        public override Visibility IsManualSignVisible
        {
            get
            {
                return Visibility.Visible;
            }
            set
            {
                this.RaisePropertyChanged("IsManualSignVisible");
            }
        }

        public override string MarkPointShowName
        {
            get
            {
                // E.g. MarkPointName "A" and QuestionNum 5 give "A区域(5)".
                return MarkPointName + "区域" + "(" + QuestionNum + ")";
            }
        }

        public override string MarkPointX
        {
            get
            {
                // The margin is truncated to whole pixels for display; without a label, both
                // coordinates read "0".
                if (LabelControl != null)
                {
                    return ((int)LabelControl.Margin.Left).ToString();
                }
                else
                {
                    return "0";
                }
            }
            set
            {
                // Blank, non-numeric or negative input, or a missing label, is ignored and raises
                // no notification.
                if (string.IsNullOrWhiteSpace(value) || LabelControl == null)
                {
                    return;
                }
                double temp = 0;
                if (double.TryParse(value, out temp))
                {
                    if (temp >= 0)
                    {
                        Thickness thick = LabelControl.Margin;
                        thick.Left = (int)temp;
                        // The offset must be taken before the margin is replaced, or it would be
                        // zero. It uses the untruncated input: Left 100 and value "130.6" move the
                        // label to 130 but the children by 30.6.
                        MoveItemsX(temp - LabelControl.Margin.Left);
                        LabelControl.Margin = thick;
                        // Stores the unscaled position, and every branch amounts to dividing by
                        // scale: Left 150 at scale 0.75 gives 200.
                        if (scale == 1)
                        {
                            labeloriginalleft = thick.Left;
                        }
                        else if (scale == 0.75)
                        {
                            labeloriginalleft = thick.Left / 0.75;
                        }
                        else
                        {
                            labeloriginalleft = thick.Left / scale;
                        }
                        this.RaisePropertyChanged("MarkPointX");
                    }
                }

            }
        }

        /// <summary>
        /// 标记区域Y坐标
        /// </summary>
        public override string MarkPointY
        {
            get
            {
                if (LabelControl != null)
                {
                    return ((int)LabelControl.Margin.Top).ToString();
                }
                else
                {
                    return "0";
                }
            }
            set
            {
                if (string.IsNullOrWhiteSpace(value) || LabelControl == null)
                {
                    return;
                }
                double temp = 0;
                if (double.TryParse(value, out temp))
                {
                    if (temp >= 0)
                    {
                        Thickness thick = LabelControl.Margin;
                        thick.Top = (int)temp;
                        // Same order as for X: offset first, then the new margin, then the
                        // unscaled top.
                        MoveItemsY(temp - LabelControl.Margin.Top);
                        LabelControl.Margin = thick;
                        if (scale == 1)
                        {
                            labeloriginaltop = thick.Top;
                        }
                        else if (scale == 0.75)
                        {
                            labeloriginaltop = thick.Top / 0.75;
                        }
                        else
                        {
                            labeloriginaltop = thick.Top / scale;
                        }
                        this.RaisePropertyChanged("MarkPointY");
                    }
                }
            }
        }
        /// <summary>
        /// 移动所有小方块标记 x方向
        /// </summary>
        private void MoveItemsX(double x)
        {
            // Each child moves through its own MarkPointX setter after its current text is read
            // with double.Parse, which throws on text that is not a number.
            foreach (var item in ObjectItemList)
            {
                item.MarkPointX = (double.Parse(item.MarkPointX) + x).ToString();
            }
        }
        /// <summary>
        /// 移动所有小方块标记 y方向
        /// </summary>
        private void MoveItemsY(double y)
        {
            foreach (var item in ObjectItemList)
            {
                item.MarkPointY = (double.Parse(item.MarkPointY) + y).ToString();
            }
        }
        /// <summary>
        /// The child marks that follow this region when it moves. The field is public and can be
        /// replaced.
        /// </summary>
        public ObservableCollection<ObjectItemViewModel> ObjectItemList = new ObservableCollection<ObjectItemViewModel>();

        /// <summary>
        /// Defaults to 4 and is stored without validation.
        /// </summary>
        private int columCount = 4;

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
        /// One counter shared by all instances, starting at 1; nothing in this class reads or
        /// changes it.
        /// </summary>
        public static int AddCountTemp = 1;
    }
}
