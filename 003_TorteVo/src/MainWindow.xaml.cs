using System;
using System.Windows;
using System.Windows.Interop;
using TorteVo.Core.ViewModel;

namespace TorteVo
{
    /// <summary>
    /// The exam's main window, opened from the start window's 进入: one tab per part, all working on
    /// the MainWindowViewModel of the entered exam (MainControl's subject choice is the one the
    /// other parts use).
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow(MainWindowViewModel vm)
        {
            InitializeComponent();
            this.DataContext = vm;
            dataBackupControl.InitData(vm);
        }

        /// <summary>
        /// The scanner code opens the TWAIN driver on this window's handle.
        /// </summary>
        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            MainWindowViewModel.hwnd = new WindowInteropHelper(this).Handle;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Application.Current.Shutdown();
        }
    }
}
