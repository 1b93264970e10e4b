using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using TorteVo.Core.ViewModel;
using TorteVo.PaperScanner.ViewModel;

namespace TorteVo
{
    /// <summary>
    /// The exam's main window, opened from the start window's 进入: one tab per part, all working on
    /// the MainWindowViewModel of the entered exam (MainControl's subject choice is the one 模板制作
    /// uses; 试卷扫描 and 试卷核查 each choose their subject in their own dialog).
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow(MainWindowViewModel vm)
        {
            InitializeComponent();
            this.DataContext = vm;
            ScanControlViewModel scanVM = new ScanControlViewModel(vm);
            paperScan.DataContext = scanVM.paperScanVM;
            paperCheck.DataContext = scanVM.paperCheckVM;
            paperProcess.InitData(scanVM.paperProcessVM);
            dataBackupControl.InitData(vm);
        }

        /// <summary>
        /// The subject the template designer works on.
        /// </summary>
        private DetailDisciplineInfo templateDiscipline;

        /// <summary>
        /// Opening the designer loads the subject chosen in 考试信息 (again only when the choice changed).
        /// </summary>
        private void tabParts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.Source != tabParts || tabParts.SelectedItem != tabTemplate)
            {
                return;
            }
            MainWindowViewModel vm = (MainWindowViewModel)DataContext;
            if (vm.SelectGrade == null || vm.SelectGrade.SelectDiscipline == null)
            {
                MessageBox.Show("请先选择科目");
                tabParts.SelectedIndex = 0;
                return;
            }
            if (templateDiscipline != vm.SelectGrade.SelectDiscipline)
            {
                templateDiscipline = vm.SelectGrade.SelectDiscipline;
                templateControl.InitData(vm);
            }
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
