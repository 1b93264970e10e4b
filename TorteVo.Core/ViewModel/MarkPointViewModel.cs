/*
 * Keeps a region's geometry in two forms: the attached WPF Label's Margin.Left/Top and
 * Width/Height hold the on-screen values, and four public double fields hold those values divided
 * by the static zoom factor. Each coordinate setter parses a string, writes the truncated integer
 * to the label, recomputes the matching unscaled field and then raises an MvvmLight change
 * notification. The getters read the label back as integer strings, and the Original* getters read
 * the unscaled fields. A label must be assigned before any setter takes effect, and
 * SetLabelOriginalMarginAndWH fills the unscaled fields directly without touching the label.
 */
using GalaSoft.MvvmLight;
using System.Collections.Concurrent;
using System.Windows;
using System.Security.Cryptography;
using System.Windows.Interop;
using TorteVo.Core.Common;
using System.Windows.Controls;

namespace TorteVo.Core.ViewModel
{
    /// <summary>
    /// Base view model for a region placed on the scanned page; position and size are kept both as
    /// shown on screen and unscaled.
    /// </summary>
    public class MarkPointViewModel : ViewModelBase
    {
        /// <summary>
        /// Does nothing, so LabelControl starts null and every coordinate setter stays a no-op
        /// until a label is assigned.
        /// </summary>
        public MarkPointViewModel()
        {

        }

        #region 属性设定区域

        /// <summary>
        /// Starts empty; the base MarkPointShowName returns this field unchanged.
        /// </summary>
        private string markPointName = "";

        /// <summary>
        /// Held as a string and only replaced by QuestionNum's setter after it parses as a positive
        /// integer.
        /// </summary>
        private string questionNum = "1";

        /// <summary>
        /// Both button visibilities start collapsed until a caller shows them.
        /// </summary>
        private Visibility isClearButtonVisible = Visibility.Collapsed;
        private Visibility isCloneButtonVisible = Visibility.Collapsed;

        #endregion

        #region 属性

        /// <summary>
        /// Auto-property in the base; it is virtual so a derived type can return fixed text for it.
        /// </summary>
        public virtual string MarkPointType { get; set; }

        /// <summary>
        /// 标记点/区域名称：
        /// </summary>
        public virtual string PointOrAreaText { get; set; }


        /// <summary>
        /// 考号区名称
        /// </summary>
        public string MarkPointName
        {
            get
            {
                return markPointName;
            }
            set
            {
                markPointName = value;
                this.RaisePropertyChanged("MarkPointName");
                
            }
        }

        /// <summary>
        /// 界面上的显示名称
        /// </summary>
        public virtual string MarkPointShowName
        {
            // Returns the bare name here, while an override can build a fuller label from the name
            // and other fields.
            get
            {
                return markPointName;
            }
        }

        /// <summary>
        /// 考号区X坐标
        /// </summary>
        public virtual string MarkPointX
        {
            get
            {
                if (LabelControl != null)
                {
                    // Returns the on-screen position truncated to an int; the unscaled value is in
                    // OriginalMarkPointX.
                    return ((int)LabelControl.Margin.Left).ToString();
                }
                else
                {
                    return "0";
                }

            }
            set
            {
                // Returns before parsing, so nothing is stored and no notification is raised.
                if (string.IsNullOrWhiteSpace(value) || LabelControl == null)
                {
                    return;
                }
                double temp = 0;
                // The parameterless-style TryParse uses the current culture's number format, so
                // the decimal separator depends on the machine's locale.
                if (double.TryParse(value, out temp))
                {
                    // Negative, non-numeric and empty inputs are ignored, and no change
                    // notification is raised.
                    if (temp >= 0)
                    {
                        Thickness thick = LabelControl.Margin;
                        // Thickness is a value type, so the copy is changed and then assigned
                        // back; Top, Right and Bottom keep their old values. The cast truncates,
                        // so "120.9" becomes 120.
                        thick.Left = (int)temp;
                        LabelControl.Margin = thick;
                        // The unscaled value is the shown one divided by the zoom. Example: 150 at
                        // 0.75 gives 200.
                        if (scale == 1)
                        {
                            // All three branches compute Left divided by scale, so the 1 and 0.75
                            // cases give the same result as the general one.
                            labeloriginalleft = thick.Left;
                        }
                        else if (scale == 0.75)
                        {
                            labeloriginalleft = thick.Left / 0.75;
                        }
                        else
                        {
                            // Example: with scale 0.5 a left of 80 is stored as 160. A scale of 0
                            // would store infinity.
                            labeloriginalleft = thick.Left / scale;
                        }
                        // Raised only after a valid, non-negative value has been applied.
                        this.RaisePropertyChanged("MarkPointX");
                    }
                }

            }
        }

        /// <summary>
        /// 考号区Y坐标
        /// </summary>
        public virtual string MarkPointY
        {
            get
            {
                if (LabelControl != null)
                {
                    // The Y pair mirrors the X pair, using Margin.Top and labeloriginaltop
                    // instead.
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
                        // Again truncated; only Top changes in the copied Thickness.
                        thick.Top = (int)temp;
                        LabelControl.Margin = thick;
                        if (scale == 1)
                        {
                            labeloriginaltop = thick.Top;
                        }
                        else if (scale == 0.75)
                        {
                            // Example: a top of 90 at scale 0.75 is stored as 120.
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
        /// 考号区宽度
        /// </summary>
        public string MarkPointWidth
        {
            get
            {
                if (LabelControl != null)
                {
                    // Width is cast to int here, so a label width of 40.8 reads as "40".
                    return ((int)LabelControl.Width).ToString();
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
                        // The label gets the truncated width, while the unscaled field below keeps
                        // the fraction from the parsed input.
                        LabelControl.Width = (int)temp;
                        if (scale == 1)
                        {
                            // Divides the parsed value, not the truncated one, so at 0.5 an input
                            // of 10.6 gives 21.2 here while the label shows 10.
                            labeloriginalwidth = temp;
                        }
                        else if (scale == 0.75)
                        {
                            // Example: 30 at scale 0.75 gives 40.
                            labeloriginalwidth = temp / 0.75;
                        }
                        else
                        {
                            labeloriginalwidth = temp / scale;
                        }
                        this.RaisePropertyChanged("MarkPointWidth");
                    }
                }

            }
        }

        /// <summary>
        /// 考号区高度
        /// </summary>
        public string MarkPointHeight
        {
            get
            {
                if (LabelControl != null)
                {
                    // Same truncation as the width getter.
                    return ((int)LabelControl.Height).ToString();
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
                        // Height follows the width rule: the label is truncated, the unscaled
                        // value is not.
                        LabelControl.Height = (int)temp;
                        if (scale == 1)
                        {
                            labeloriginalheight = temp;
                        }
                        else if (scale == 0.75)
                        {
                            // Example: 60 at scale 0.75 gives 80.
                            labeloriginalheight = temp / 0.75;
                        }
                        else
                        {
                            labeloriginalheight = temp / scale;
                        }
                        this.RaisePropertyChanged("MarkPointHeight");
                    }
                }

            }
        }

        /// <summary>
        /// While this is null, the coordinate getters return "0" and the setters do nothing.
        /// </summary>
        public Label LabelControl;

        /// <summary>
        /// Unscaled left position, truncated to an int; "0" while no label is attached.
        /// </summary>
        public string OriginalMarkPointX
        {
            get
            {
                if (LabelControl != null)
                {
                    // Truncates the stored double, e.g. 133.33 reads as "133".
                    return ((int)labeloriginalleft).ToString();
                }
                else
                {
                    return "0";
                }

            }
        }

        /// <summary>
        /// Same as OriginalMarkPointX, using the unscaled top.
        /// </summary>
        public string OriginalMarkPointY
        {
            get
            {
                if (LabelControl != null)
                {
                    return ((int)labeloriginaltop).ToString();
                }
                else
                {
                    return "0";
                }
            }
        }

        /// <summary>
        /// Same pattern for the unscaled width.
        /// </summary>
        public string OriginalMarkPointWidth
        {
            get
            {
                if (LabelControl != null)
                {
                    return ((int)labeloriginalwidth).ToString();
                }
                else
                {
                    return "0";
                }
            }
        }

        /// <summary>
        /// Same pattern for the unscaled height.
        /// </summary>
        public string OriginalMarkPointHeight
        {
            get
            {
                if (LabelControl != null)
                {
                    return ((int)labeloriginalheight).ToString();
                }
                else
                {
                    return "0";
                }
            }
        }

        /// <summary>
        /// Unscaled geometry, i.e. the on-screen value divided by scale.
        /// </summary>
        public double labeloriginalwidth;
        /// <summary>
        /// These fields are public and are written only by the setters and
        /// SetLabelOriginalMarginAndWH, so changing the label directly leaves them stale.
        /// </summary>
        public double labeloriginalheight;
        public double labeloriginalleft;
        public double labeloriginaltop;

        public string QuestionNum
        {
            get
            {
                return questionNum;
            }
            set
            {
                // Accepts only positive whole numbers; anything else leaves the value unchanged
                // and raises no notification.
                int temp = 0;
                // Non-integers such as "1.5", "abc" or null fail here.
                if (!int.TryParse(value, out temp))
                {
                    return;
                }
                // Zero and negative numbers are rejected even though they parse.
                if (temp <= 0)
                {
                    return;
                }

                // Stores the caller's original text, not the parsed number, so "007" stays "007".
                questionNum = value;
                this.RaisePropertyChanged("QuestionNum");
            }
        }

        public Visibility IsClearButtonVisible
        {
            get
            {
                return isClearButtonVisible;
            }
            set
            {
                isClearButtonVisible = value;
                // Raises a notification on every assignment, even when the value is the same.
                this.RaisePropertyChanged("IsClearButtonVisible");
            }
        }

        private bool isDark = false;

        public bool IsDark
        {
            get
            {
                return isDark;
            }
            // No change notification is raised for this property.
            set
            {
                isDark = value;
            }
        }

        public Visibility IsCloneButtonVisible
        {
            get
            {
                return isCloneButtonVisible;
            }
            set
            {
                isCloneButtonVisible = value;
                this.RaisePropertyChanged("IsCloneButtonVisible");
            }
        }

        /// <summary>
        /// Starts false and raises a notification on each set.
        /// </summary>
        private bool isHasSmallQuestion = false;

        public bool IsHasSmallQuestion
        {
            get
            {
                return isHasSmallQuestion;
            }
            set
            {
                isHasSmallQuestion = value;
                this.RaisePropertyChanged("IsHasSmallQuestion");
            }
        }

        /// <summary>
        /// Shared by every instance, so a change in zoom applies to all regions at once.
        /// </summary>
        public static double scale =  1;
        #endregion

        #region 方法

        /// <summary>
        /// Converts on-screen geometry to unscaled; e.g. left 60 at scale 0.5 is stored as 120. A
        /// scale of 0 would give infinity.
        /// </summary>
        public void SetLabelOriginalMarginAndWH(double labelleft, double labeltop, double labelwidth, double labelheight)
        {
            // Each value is divided by the shared scale with no rounding; the label itself is not
            // changed and no notification is raised.
            labeloriginaltop = labeltop / scale;
            labeloriginalwidth = labelwidth / scale;
            labeloriginalleft = labelleft / scale;
            labeloriginalheight = labelheight / scale;
        }
        #endregion

        #region 虚方法
        /// <summary>
        /// 是否显示手动录入复选框
        /// </summary>
        public virtual Visibility IsManualSignVisible
        {
            get
            {
                // Always collapsed in the base; a derived type can override this to show the
                // checkbox.
                return Visibility.Collapsed;
            }
            // The value is ignored; the setter only raises a notification.
            set
            {
                this.RaisePropertyChanged("IsManualSignVisible");
            }
        }
        #endregion
    }
}
