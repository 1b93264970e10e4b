/*
 * Lets the user review the scanned sheets of one chosen subject. LoadSheets reads the error and
 * correct records that WorkTempManager keeps for the current exam and paper, wraps them as view
 * models and binds them to the two grids. The buttons act on selectedSheet, the last row picked in
 * either grid: re-reading it against the subject's template, entering its admission number by
 * hand, or uploading the whole correct list on a worker thread. Each button's completed path ends
 * with LoadSheets, which rebuilds both grids and vm.ScanInfoList and clears the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using TorteVo.Core;
using TorteVo.Core.Data;
using TorteVo.Core.ViewModel;
using TorteVo.History;
using TorteVo.PaperScanner.ViewModel;

namespace TorteVo.PaperScanner
{
    /// <summary>
    /// 试卷核查：列出所选科目的异常与正常试卷，重新识别、修改准考证号并上传正常试卷。DataContext为PaperCheckViewModel
    /// </summary>
    public partial class PaperCheck : UserControl
    {
        /// <summary>
        /// 两个列表中最后选中的试卷
        /// </summary>
        private PaperScanInfoViewModel selectedSheet;

        public PaperCheck()
        {
            InitializeComponent();
        }

        private void btnSelectCheckDiscipline_Click(object sender, RoutedEventArgs e)
        {
            PaperCheckViewModel vm = DataContext as PaperCheckViewModel;
            if (vm != null)
            {
                new SelectCheckDisciplineWindow(vm).ShowDialog();
                // The dialog is modal, so the grids reload only after the user closes it, using
                // whatever SelectedDiscipline it left.
                LoadSheets(vm);
            }
        }

        /// <summary>
        /// 从工作目录列出所选科目的异常试卷与正常试卷
        /// </summary>
        private void LoadSheets(PaperCheckViewModel vm)
        {
            // ScanInfoList is cleared before ToViewModels refills it, so it holds exactly the
            // sheets shown in the two grids. With no subject selected, or when a read fails, that
            // grid stays empty.
            vm.ScanInfoList.Clear();
            List<PaperScanInfoViewModel> errorList = new List<PaperScanInfoViewModel>();
            List<PaperScanInfoViewModel> correctList = new List<PaperScanInfoViewModel>();
            if (vm.SelectedDiscipline != null)
            {
                WorkTempManager wtManager = new WorkTempManager(MainWindowViewModel.ExamID, vm.SelectedDiscipline.PaperID);
                List<PaperScanInfoData> dataList;
                if (wtManager.GetAllErrorData(out dataList))
                {
                    errorList = ToViewModels(dataList, vm);
                }
                if (wtManager.GetCorrectData(out dataList))
                {
                    correctList = ToViewModels(dataList, vm);
                }
            }
            selectedSheet = null;
            dgErrorList.ItemsSource = errorList;
            dgCorrectList.ItemsSource = correctList;
            vm.AllDataCount = errorList.Count + correctList.Count;
            vm.SuccessDataCount = correctList.Count;
        }

        private static List<PaperScanInfoViewModel> ToViewModels(List<PaperScanInfoData> dataList, PaperCheckViewModel vm)
        {
            List<PaperScanInfoViewModel> list = new List<PaperScanInfoViewModel>();
            foreach (PaperScanInfoData item in dataList)
            {
                // Row numbers restart at 1 for each list, and every sheet is also added to
                // vm.ScanInfoList.
                PaperScanInfoViewModel temp = new PaperScanInfoViewModel(list.Count + 1, vm.MainVM);
                temp.isOldData = true;
                PaperScan.CopyDataSourceToVmData(item, temp);
                list.Add(temp);
                vm.ScanInfoList.Add(temp);
            }
            return list;
        }

        private void dgSheetList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PaperScanInfoViewModel sheet = ((DataGrid)sender).SelectedItem as PaperScanInfoViewModel;
            // A null selection, as when a grid is cleared, is ignored, so the last picked sheet
            // stays selected until LoadSheets resets it.
            if (sheet != null)
            {
                selectedSheet = sheet;
            }
        }

        /// <summary>
        /// 重新识别选中的试卷，并按结果保存到正常或异常目录
        /// </summary>
        private void btnReIdentify_Click(object sender, RoutedEventArgs e)
        {
            PaperCheckViewModel vm = DataContext as PaperCheckViewModel;
            if (vm == null || vm.SelectedDiscipline == null || selectedSheet == null)
            {
                MessageBox.Show("请先选择科目和试卷");
                return;
            }
            if (vm.SelectedDiscipline.TemplateFile == null)
            {
                MessageBox.Show("未定义扫描模板，请先设置模板");
                return;
            }
            // The subject's template is parsed again on every re-read; if parsing fails, this
            // method returns without a message of its own.
            vm.TemplateFile = vm.SelectedDiscipline.TemplateFile;
            if (!vm.ParseTemplateFile())
            {
                return;
            }
            // psiVMTemp is set before LoadSignData, and a failure of LoadSignData is reported as
            // missing scan images.
            vm.psiVMTemp = selectedSheet;
            if (!vm.LoadSignData())
            {
                MessageBox.Show("试卷扫描图片丢失");
                return;
            }
            // Pictures are written back only after a good reading: it may have turned a sheet
            // round, and it cut the admission picture.
            List<PaperImageClass> images = vm.CheckExamResult() ? vm.SignDataClassList.Select(item => item.paperImageClass).ToList() : null;
            // A failed reading passes null images to SaveSheet. The message then depends on
            // whether StateDescribe ended up as "正常".
            vm.SaveSheet(selectedSheet, new WorkTempManager(MainWindowViewModel.ExamID, vm.SelectedDiscipline.PaperID), images, vm.SelectedDiscipline.AdmissionNums);
            MessageBox.Show(selectedSheet.StateDescribe == "正常" ? "重新识别成功" : "重新识别后仍为异常：" + selectedSheet.OtherTip);
            LoadSheets(vm);
        }

        /// <summary>
        /// 手动修改选中试卷的准考证号；改正后的试卷移到正常目录
        /// </summary>
        private void btnManualAdmission_Click(object sender, RoutedEventArgs e)
        {
            PaperCheckViewModel vm = DataContext as PaperCheckViewModel;
            if (vm == null || vm.SelectedDiscipline == null || selectedSheet == null)
            {
                MessageBox.Show("请先选择科目和试卷");
                return;
            }
            if (new ManualAdmissionWindow(selectedSheet).ShowDialog() != true)
            {
                return;
            }
            // The sheet is marked normal, confirmed and processed. CheckPerson is the logged-in
            // user, or null when no one is logged in, and CheckTime is the local time.
            selectedSheet.StateDescribe = "正常";
            selectedSheet.OtherTip = "";
            selectedSheet.AdmissionState = "已确认";
            selectedSheet.ProcessState = "已处理";
            selectedSheet.CheckPerson = HttpProxy.Proxy.UserInfo != null ? HttpProxy.Proxy.UserInfo.userName : null;
            selectedSheet.CheckTime = DateTime.Now.ToString();
            vm.SaveSheet(selectedSheet, new WorkTempManager(MainWindowViewModel.ExamID, vm.SelectedDiscipline.PaperID), null, vm.SelectedDiscipline.AdmissionNums);
            if (selectedSheet.StateDescribe != "正常")
            {
                MessageBox.Show(selectedSheet.OtherTip);
            }
            LoadSheets(vm);
        }

        /// <summary>
        /// 上传所选科目的正常试卷
        /// </summary>
        private void btnUpload_Click(object sender, RoutedEventArgs e)
        {
            PaperCheckViewModel vm = DataContext as PaperCheckViewModel;
            List<PaperScanInfoViewModel> sheets = dgCorrectList.ItemsSource as List<PaperScanInfoViewModel>;
            if (vm == null || vm.SelectedDiscipline == null || sheets == null || sheets.Count == 0)
            {
                MessageBox.Show("没有可上传的试卷");
                return;
            }
            // Exam and subject are read on the UI thread before the worker starts, and the button
            // stays disabled until the worker's callback runs.
            string examID = MainWindowViewModel.ExamID;
            DetailDisciplineInfo discipline = vm.SelectedDiscipline;
            btnUpload.IsEnabled = false;
            // new Thread makes a foreground thread, so the process stays alive until the upload
            // returns.
            Thread thread = new Thread(() =>
            {
                int uploaded = vm.UploadScanData(examID, discipline.PaperID, sheets);
                // Grid and button updates go back through Dispatcher.BeginInvoke, since WPF
                // controls may only be touched on their own thread.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    btnUpload.IsEnabled = true;
                    // UploadedStuNum is counted from ScanInfoList before LoadSheets clears and
                    // rebuilds it.
                    discipline.UploadedStuNum = vm.ScanInfoList.Count(item => item.IsUpLoad == "true");
                    LoadSheets(vm);
                    // Shows uploaded over sent, for example 已上传 8/10.
                    MessageBox.Show("已上传 " + uploaded + "/" + sheets.Count);
                }));
            });
            thread.Start();
        }
    }
}
