/*
 * Shows a scanned admission-number image next to an editable text box so the number can be
 * corrected by hand. On load, the text box is filled from the view model, and WorkTempManager
 * fetches the image for the view model's SourcePath. The image is converted to a WPF image and the
 * window is sized to fit it. Confirming writes the text back to the view model and returns true;
 * cancelling or closing returns false. If the image is missing, a message is shown and the window
 * closes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using TorteVo.Core.ViewModel;
using TorteVo.History;
using System.Windows.Input;
using System.IO;

namespace TorteVo.PaperScanner
{
    /// <summary>
    /// ManualAdmissionWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ManualAdmissionWindow : Window
    {
        #region 字段
            /// <summary>
            /// Holds the loaded bitmap only until Window_Loaded has copied it into the displayed
            /// image, then it is disposed.
            /// </summary>
            private System.Drawing.Bitmap bmAdmission;
        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        public ManualAdmissionWindow(PaperScanInfoViewModel vm)
        {
            InitializeComponent();
            this.DataContext = vm;
            this.Owner = Application.Current.MainWindow;
        }


        /// <summary>
        /// 手动修改准考证号之取消，关闭准考证号输入窗口
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// 手动修改准考证号之完成，关闭准考证号输入窗口，返回执行结果
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            PaperScanInfoViewModel vm = this.DataContext as PaperScanInfoViewModel;
            // Whitespace-only input is refused; the dialog stays open and the view model keeps its
            // old number.
            if (string.IsNullOrWhiteSpace(this.txtAdmission.Text))
            {
                MessageBox.Show("您尚未填写准考证号");
                return;
            }
            // Written before DialogResult is set, so the caller sees the new number once the
            // dialog reports true.
            vm.AdmissionNumber = this.txtAdmission.Text;
            this.DialogResult = true;
            this.Close();
        }

        //拖动窗体
        private void gridTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// 最小化窗体
        /// </summary>
        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }
        /// <summary>
        /// 关闭窗体
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            PaperScanInfoViewModel vm = this.DataContext as PaperScanInfoViewModel;
            WorkTempManager wtManager = new WorkTempManager("","");

            txtAdmission.Text = vm.AdmissionNumber;
            if (!wtManager.GetAdmissionImage(vm.SourcePath, out bmAdmission))
            {
                MessageBox.Show("准考证号扫描图片丢失");
                Close();
                return;
            }

            //创建内存流file，bimage对象输出图片到内存流，内存流作为BitmapImage bi的初始化流，用bi显示图像
            MemoryStream file = new MemoryStream();
            bmAdmission.Save(file, System.Drawing.Imaging.ImageFormat.Bmp);
            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            // The image reads from its own copy of the bytes, so closing the first stream and
            // disposing the bitmap afterwards leaves the display intact.
            bi.StreamSource = new MemoryStream(file.ToArray());
            bi.EndInit();
            file.Close();
            bmAdmission.Dispose();
            imgAdmission.Source = bi;

            // For example, an image 640 wide and 180 high gives Width 640 and Height max(300, 290)
            // = 300.
            this.Width = Math.Max(200.0, bi.Width);
            this.Height = Math.Max(300.0, bi.Height + 110.0);
        }
    }
}
