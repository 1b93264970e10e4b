/*
 * Lets the user pick and configure a TWAIN scanner, choose a picture folder and save these
 * settings. When the window loads, it finishes any scanner the view model already holds and
 * creates its own driver, tw, bound to this window's handle. It also copies the saved
 * MainConstantConfig values into the view model. Select and configure use tw, whose replies arrive
 * through a WndProc hook added just before acquiring, while connect builds a separate driver for
 * the view model on the main window handle. Cancel and close put the saved values back, and OK
 * writes them to ConfigData.xml under the user's application data folder.
 */
using TorteVo.Core.Common;
using TorteVo.Core.Config;
using TorteVo.Core.Data;
using TorteVo.Core.Helper;
using TorteVo.PaperScanner.ViewModel;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace TorteVo.PaperScanner
{
    /// <summary>
    /// SelectScannerWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SelectScannerWindow : Window
    {
        /// <summary>
        /// 驱动类
        /// </summary>
        public TwainLib.Twain tw;

        /// <summary>
        /// 当前窗口句柄
        /// </summary>
        private IntPtr hwnd;

        /// <summary>
        /// 构造函数，初始化屏视图模型与窗口视图实例
        /// </summary>
        /// <param name="vm">阅屏视图模型</param>
        public SelectScannerWindow(PaperScanViewModel vm)
        {
            InitializeComponent();
            this.DataContext = vm;
            // Owning the dialog by the main window keeps it above that window and minimizes it
            // with it.
            this.Owner = Application.Current.MainWindow;
        }

        /// <summary>
        /// 取消按钮点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Edits that reached the view model through binding are discarded by copying the saved
            // MainConstantConfig values back; nothing closes when DataContext is not a
            // PaperScanViewModel.
            PaperScanViewModel vm = this.DataContext as PaperScanViewModel;
            if (vm != null)
            {
                vm.IsUseScanner = MainConstantConfig.IsUseScanner;
                vm.ShowScanConfigWindow = MainConstantConfig.ShowScanConfigWindow;
                vm.PictureDirect = MainConstantConfig.PictureDirect;
                this.Close();
            }
        }

        /// <summary>
        /// 连接设备按钮点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            PaperScanViewModel vm = this.DataContext as PaperScanViewModel;
            if (vm != null)
            {
                // A fresh scanner driver is made on every connect and bound to the main window
                // handle, not to this dialog, so the view model's scanner outlives this window.
                // The one an earlier connect made is finished first.
                if (vm.Scanner != null)
                {
                    vm.Scanner.Finish();
                }
                vm.Scanner = new TwainLib.Twain();
                vm.Scanner.Init(TorteVo.Core.ViewModel.MainWindowViewModel.hwnd);
                // The CheckConnect result is stored in IsScannerConnected in both branches, so a
                // failed reconnect clears an earlier true value.
                if (vm.Scanner.CheckConnect())
                {
                    vm.IsScannerConnected = true;
                    MessageBox.Show("扫描仪已连接");
                }
                else
                {
                    vm.IsScannerConnected = false;
                    MessageBox.Show("连接设备失败");
                }
            }
        }

        /// <summary>
        /// 关闭按钮点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            PaperScanViewModel vm = this.DataContext as PaperScanViewModel;
            if (vm != null)
            {
                // Same restore as btnCancel_Click, so closing from the title bar also discards
                // unsaved edits.
                vm.IsUseScanner = MainConstantConfig.IsUseScanner;
                vm.ShowScanConfigWindow = MainConstantConfig.ShowScanConfigWindow;
                vm.PictureDirect = MainConstantConfig.PictureDirect;
                this.Close();
            }
        }

        /// <summary>
        /// 最小化按钮点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        /// <summary>
        /// 窗口标题被左键按下事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gridTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // WPF's DragMove throws unless the left button is down, so the state is checked first.
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// 选择扫描仪按钮点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectDevice_Click(object sender, RoutedEventArgs e)
        {
            // Works on this window's driver, tw, which exists only after Window_Loaded has run;
            // vm.Scanner is not used here.
            tw.Select();
        }

        /// <summary>
        /// 扫描仪配置按钮点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConfigDevice_Click(object sender, RoutedEventArgs e)
        {
            // The hook must be installed before Acquire, so the driver messages sent during
            // configuration reach WndProc. Each exit path in WndProc removes it again.
            HwndSource.FromHwnd(hwnd).AddHook(WndProc);
            PaperScanViewModel vm = this.DataContext as PaperScanViewModel;

            if (vm != null)
            {
                // Acquire runs on the window's driver, so its messages come to this window's
                // handle and through the hook added above.
                tw.Acquire(1, 2, vm);
            }
        }

        /// <summary>
        /// 窗口的消息处理函数
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="handled"></param>
        /// <returns></returns>
        IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // PassMessage takes a WinForms Message, so the WPF hook arguments are copied into one.
            System.Windows.Forms.Message message = new System.Windows.Forms.Message();
            message.HWnd = hwnd;
            message.Msg = msg;
            message.WParam = wParam;
            message.LParam = lParam;
            TwainLib.TwainCommand cmd = tw.PassMessage(ref message);
            // Messages that are not for the driver return zero, and handled is left false here as
            // in every path, so WPF still processes each message.
            if (cmd == TwainLib.TwainCommand.Not)
            {
                return IntPtr.Zero;
            }
            switch (cmd)
            {
                // The hook is removed before the source is closed, so messages that arrive later
                // are not passed to a closed source.
                case TwainLib.TwainCommand.CloseRequest:
                    {
                        HwndSource.FromHwnd(hwnd).RemoveHook(WndProc); 
                        tw.CloseSrc();
                    }
                    break;
                case TwainLib.TwainCommand.CloseOk:
                    { 
                        HwndSource.FromHwnd(hwnd).RemoveHook(WndProc); 
                        tw.CloseSrc(); 
                    }
                    break;
                // Pictures are transferred while the source is still open; only then are the hook
                // removed and the source closed.
                case TwainLib.TwainCommand.TransferReady:
                    {
                        tw.TransferPictures();
                        HwndSource.FromHwnd(hwnd).RemoveHook(WndProc);
                        tw.CloseSrc();
                    }
                    break;
                // Device events are ignored and the hook stays in place for further messages.
                case TwainLib.TwainCommand.DeviceEvent:
                    break;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// 窗口被加载事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            PaperScanViewModel vm = this.DataContext as PaperScanViewModel;
            // A scanner from an earlier connect is finished and cleared, and IsScannerConnected is
            // reset, so the view model holds no live driver while this window uses its own.
            if(vm.Scanner != null)
            {
                vm.Scanner.Finish();
                vm.Scanner = null;
                vm.IsScannerConnected = false;
            }
            tw = new TwainLib.Twain();
            // The native handle already exists when Loaded fires, so it can be read here and given
            // to the driver.
            hwnd = new WindowInteropHelper(this).Handle;
            tw.Init(hwnd);

            vm.IsUseScanner = MainConstantConfig.IsUseScanner;
            vm.ShowScanConfigWindow = MainConstantConfig.ShowScanConfigWindow;
            vm.PictureDirect = MainConstantConfig.PictureDirect;

            // The folder text box is filled directly rather than bound, which is why btnOk_Click
            // reads the path back from txtPicDir.
            txtPicDir.Text = vm.PictureDirect;
        }

        /// <summary>
        /// 窗口被关闭事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closed(object sender, EventArgs e)
        {
            // tw is null only if Loaded never ran; the driver the view model may have got from
            // connect is not finished here.
            if (tw != null)
            {
                tw.Finish();
            }
        }

        /// <summary>
        /// 存储位置浏览按钮点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnScan_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog filebrowser = new System.Windows.Forms.FolderBrowserDialog();
            filebrowser.Description = "图片读取路径";
            // An existing folder is preselected; for an empty or missing path the dialog opens at
            // its default location.
            if (Directory.Exists(txtPicDir.Text.Trim()))
            {
                filebrowser.SelectedPath = txtPicDir.Text.Trim();
            }
            if (filebrowser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtPicDir.Text = filebrowser.SelectedPath;
            }
        }

        /// <summary>
        /// 确定按钮点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            PaperScanViewModel vm = this.DataContext as PaperScanViewModel;
            if (vm != null)
            {
                
                //配置文件路径
                string configFileName = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\TorteVo\ConfigData.xml";

                // The new cfg is passed to SetConfigData, then its three scanner fields are
                // overwritten from the view model and text box, then it is passed to GetConfigData
                // and serialized, in that order.
                ConfigData cfg = new ConfigData();
                MainConstantConfig.SetConfigData(cfg);

                cfg.IsUseScanner = vm.IsUseScanner;
                cfg.ShowScanConfigWindow = vm.ShowScanConfigWindow;
                cfg.PictureDirect = txtPicDir.Text.Trim();

                // The view model gets the same trimmed path that is written to the file.
                vm.PictureDirect = txtPicDir.Text.Trim();

                MainConstantConfig.GetConfigData(cfg);
                XmlSerializerHelper<ConfigData>.Serialize(configFileName, cfg);
                
                this.Close();
            }
        }
    }

    /// <summary>
    /// 窗口的消息过滤类（针对扫描的图像）
    /// </summary>
    public class MessageFilter : System.Windows.Forms.IMessageFilter
    {
        /// <summary>
        /// 选择扫描设备视图实例
        /// </summary>
        public SelectScannerWindow parent;

        /// <summary>
        /// In WinForms, returning true consumes the message; here every driver command, including
        /// DeviceEvent, is consumed and only Not lets a message go on.
        /// </summary>
        bool System.Windows.Forms.IMessageFilter.PreFilterMessage(ref System.Windows.Forms.Message m)
        {
            TwainLib.TwainCommand cmd = parent.tw.PassMessage(ref m);
            if (cmd == TwainLib.TwainCommand.Not)
            {
                return false;
            }
            switch (cmd)
            {
                case TwainLib.TwainCommand.CloseRequest:
                    {
                        // For each closing command the parent is re-enabled and the filter removed
                        // before the source closes; on TransferReady no pictures are transferred.
                        parent.IsEnabled = true;
                        System.Windows.Forms.Application.RemoveMessageFilter(this);
                        parent.tw.CloseSrc();
                    }
                    break;
                case TwainLib.TwainCommand.CloseOk:
                    { 
                        parent.IsEnabled = true;
                        System.Windows.Forms.Application.RemoveMessageFilter(this);
                        parent.tw.CloseSrc(); 
                    }
                    break;
                case TwainLib.TwainCommand.TransferReady:
                    {
                        parent.IsEnabled = true;
                        System.Windows.Forms.Application.RemoveMessageFilter(this);
                        parent.tw.CloseSrc();
                    }
                    break;
                case TwainLib.TwainCommand.DeviceEvent:
                    break;
            }
            return true;
        }
    }
}
