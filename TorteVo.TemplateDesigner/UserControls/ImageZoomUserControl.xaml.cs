/*
 * Turns a slider into a zoom control: its value is the zoom factor. Two buttons step it by 0.25,
 * Restore puts it back to 1, and SetValue sets any value. Every change the slider reports is
 * passed on through ZoomValueChanged.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace TorteVo.TemplateDesigner.UserControls
{
    /// <summary>
    /// ImageZoomUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class ImageZoomUserControl : UserControl
    {
        #region 生成的界面控件
        #endregion

        #region 构造函数
        public ImageZoomUserControl()
        {
            InitializeComponent();
        }
        #endregion

        #region 公共操作
        /// <summary>
        /// 将Slider复位，也就是Image复位
        /// </summary>
        public void Restore()
        {
            // Going through the slider means subscribers of ZoomValueChanged also hear about the
            // reset, if the value actually changes.
            radsilder.Value = 1;
        }

        public void SetValue(double value)
        {
            radsilder.Value = value;
        }
        #endregion

        #region 响应界面事件

        private void rbtnZoomDown_Click(object sender, RoutedEventArgs e)
        {
            // Steps down by a quarter, so 1 becomes 0.75.
            radsilder.Value -= 0.25;
        }

        private void rbtnZoomUp_Click(object sender, RoutedEventArgs e)
        {
            radsilder.Value += 0.25;
        }
        #endregion

        #region 响应界面传送过来的事件

        public event RoutedPropertyChangedEventHandler<double> ZoomValueChanged;

        private void RadSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // With no subscribers nothing happens. The slider, not this control, is passed on as
            // the sender.
            if (ZoomValueChanged != null)
            {
                ZoomValueChanged(sender, e);
            }
        }

        #endregion
    }
}
