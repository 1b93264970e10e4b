/*
 * Code-behind for a paper-scanning view. It reads a PaperScanViewModel from DataContext and drives
 * it from button clicks. Picking a subject clears the view model's list and statistics, reloads
 * the stored correct and error records through WorkTempManager, numbers them, and writes tallies
 * back onto the view model and the selected subject. Starting a scan needs a chosen subject, a
 * template that parses, and either a connected scanner or an existing picture directory; it then
 * sets IsStartScan and runs AsyncStartScan on a new thread, and stopping clears that flag. Sorting
 * the grid redraws the header arrows and renumbers the rows unless the sequence-number column was
 * the one sorted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Resources;
using TorteVo.Core.Common;
using TorteVo.Core.Config;
using TorteVo.Core.ViewModel;
using TorteVo.History;
using Bitmap = System.Drawing.Bitmap;
using TorteVo.Core.Data;
using TorteVo.PaperScanner.ViewModel;

namespace TorteVo.PaperScanner
{
    /// <summary>
    /// PaperScan.xaml 的交互逻辑
    /// </summary>
    public partial class PaperScan : UserControl
    {
        public PaperScan()
        {
            // Builds the controls declared in the XAML, including gridTipImage and
            // dgScanedPaperList, which the handlers below show, hide and rebind.
            InitializeComponent();
        }

        #region 排序序号重置Action

        /// <summary>
        /// Raised through the dispatcher after a sort on any column but the sequence-number one.
        /// dgScanedPaperList_Sorting removes RecreateSN before adding it, so each raise renumbers
        /// the rows once.
        /// </summary>
        private event Action Sorted;

        #endregion

        /// <summary>
        /// 连接扫描仪
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSelectScanner_Click(object sender, RoutedEventArgs e)
        {
            // If DataContext holds another type or nothing, the handler does nothing.
            PaperScanViewModel vm = DataContext as PaperScanViewModel;
            if (vm != null)
            {
                // The scanner cannot be changed while IsStartScan is true. btnStartScan_Click sets
                // that flag before it starts the scan thread, and btnStopScan_Click clears it.
                if (vm.IsStartScan)
                {
                    MessageBox.Show("请先停止试卷扫描");
                    return;
                }
                // A display colour depth below 15 bits stops the connection before the selection
                // window opens.
                if (TwainLib.Twain.ScreenBitDepth < 15)
                {
                    MessageBox.Show("显示器位深过低");
                    return;
                }
                try
                {
                    // The modal window works on the same view model, so its outcome is read
                    // afterwards from IsScannerConnected and IsUseScanner rather than from the
                    // dialog result.
                    SelectScannerWindow scannerWindow = new SelectScannerWindow(vm);
                    scannerWindow.ShowDialog();

                    // The grid shows when a scanner is connected or when images come from files.
                    // Otherwise Scanner is cleared, so btnStartScan_Click will ask for a
                    // connection, and the tip image replaces the grid.
                    if (vm.IsScannerConnected || !vm.IsUseScanner)
                    {
                        gridTipImage.Visibility = Visibility.Hidden;
                        dgScanedPaperList.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        vm.Scanner = null;
                        gridTipImage.Visibility = Visibility.Visible;
                        dgScanedPaperList.Visibility = Visibility.Hidden;
                    }
                }
                catch (Exception ex)
                {
                    // Errors here are only logged, and the grid and tip image keep the visibility
                    // they had.
                    Log.WriteLog("Scan_Log", "连接扫描仪错误, 原因如下：" + ex);
                }
            }
        }

        /// <summary>
        /// 选择需要扫描的科目
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSelectScanDiscipline_Click(object sender, RoutedEventArgs e)
        {
            PaperScanViewModel vm = DataContext as PaperScanViewModel;
            if (vm != null)
            {
                if (vm.IsStartScan)
                {
                    MessageBox.Show("请先停止试卷扫描");
                    return;
                }
                SelectDisciplineWindow selectDisciplineWindow = new SelectDisciplineWindow(vm);

                // A false dialog result keeps the current data. Setting ItemsSource to null and
                // back makes the grid rebuild its rows from ScanInfoList. A null result goes on
                // like an accepted one.
                if (selectDisciplineWindow.ShowDialog() == false)
                {
                    dgScanedPaperList.ItemsSource = null;
                    dgScanedPaperList.ItemsSource = vm.ScanInfoList;

                    return;
                }
                // From here the selected subject replaces everything: the list and the view
                // model's statistics are reset before the reload.
                vm.ScanInfoList.Clear();

                vm.ClearStaticData();

                // The count of AdmissionNums becomes the expected total. Null or empty goes to the
                // else branch, which drops the selection.
                string[] admissionNums = vm.SelectedDiscipline.AdmissionNums;

                if (admissionNums != null && admissionNums.Count() != 0)
                {
                    vm.TotalStudentCount = admissionNums.Count();

                    // Stored records are looked up by the current exam ID and the subject's paper
                    // ID.
                    WorkTempManager wtManager = new WorkTempManager(MainWindowViewModel.ExamID, vm.SelectedDiscipline.PaperID);

                    int normalCount = 0;
                    int abnormalCount = 0;
                    int lackTestCount = 0;

                    // sn numbers the rows from 1 in load order, correct records first, then error
                    // records. For example, 3 correct and 2 error records get numbers 1–3 and 4–5,
                    // and CurrentTotalStudentCount ends at 5.
                    int sn = 1;

                    int matchStudentNum = 0;
                    int processedStuNum = 0;
                    int uploadedStuNum = 0;
                    vm.CurrentTotalStudentCount = 0;

                    // The same list variable receives both the correct and the error data through
                    // out.
                    List<PaperScanInfoData> dataList = null;

                    // 显示正确数据
                    if (wtManager.GetCorrectData(out dataList))
                    {
                        foreach (var item in dataList)
                        {
                            PaperScanInfoViewModel temp = new PaperScanInfoViewModel(sn, vm.MainVM);
                            temp.isOldData = true;
                            CopyDataSourceToVmData(item, temp);
                            vm.ScanInfoList.Add(temp);
                            sn += 1;
                            vm.CurrentTotalStudentCount += 1;
                        }
                    }
                    // 显示错误数据
                    if (wtManager.GetAllErrorData(out dataList))
                    {
                        foreach (var item in dataList)
                        {
                            PaperScanInfoViewModel temp = new PaperScanInfoViewModel(sn, vm.MainVM);
                            temp.isOldData = true;
                            CopyDataSourceToVmData(item, temp);
                            vm.ScanInfoList.Add(temp);
                            sn += 1;
                            vm.CurrentTotalStudentCount += 1;
                        }
                    }

                    // 统计 
                    foreach (var item in vm.ScanInfoList)
                    {
                        // The counts compare the exact texts stored on each row: StateDescribe
                        // "正常" or "异常", LackTest "是", IsMatched "匹配", ProcessState "已处理", and
                        // IsUpLoad equal to the string "true". A row with any other text adds to
                        // none of the counts.
                        if (item.StateDescribe == "正常")
                        {
                            normalCount += 1;
                        }
                        else if (item.StateDescribe == "异常")
                        {
                            abnormalCount += 1;
                        }

                        if (item.LackTest == "是")
                        {
                            lackTestCount += 1;
                        }
                        if (item.IsMatched == "匹配")
                            matchStudentNum++;
                        if (item.ProcessState == "已处理")
                            processedStuNum++;
                        if (item.IsUpLoad == "true")
                            uploadedStuNum++;
                    }

                    // The subject counts as checked only when processed rows equal StudentsNum
                    // exactly. For example, 40 processed of 40 sets IsChecked true, and 39 of 40
                    // sets it false.
                    if (processedStuNum == vm.SelectedDiscipline.StudentsNum)
                    {
                        vm.SelectedDiscipline.IsChecked = true;
                    }
                    else
                    {
                        vm.SelectedDiscipline.IsChecked = false;
                    }

                    vm.SelectedDiscipline.matchStudentNum = matchStudentNum;
                    vm.SelectedDiscipline.ScanedstudentsNum = vm.CurrentTotalStudentCount;
                    vm.SelectedDiscipline.UploadedStuNum = uploadedStuNum;

                    // LastNormalCount and TotalNormalCount both start from the same loaded count.
                    vm.TotalLackTestCount = lackTestCount;
                    vm.LastNormalCount = normalCount;
                    vm.TotalNormalCount = normalCount;
                    vm.TotalAbnormalCount = abnormalCount;


                    // The binding is set after the list is filled. The else branch leaves
                    // ItemsSource alone, but ScanInfoList has already been cleared above.
                    dgScanedPaperList.ItemsSource = vm.ScanInfoList;
                }
                else
                {
                    // With no candidates the subject is unmarked as working and deselected, so
                    // btnStartScan_Click will ask for a subject.
                    vm.SelectedDiscipline.Isworking = false;
                    vm.SelectedDiscipline = null;
                    MessageBox.Show("未找到该科目的考生信息");
                }
            }
        }

        /// <summary>
        /// 将数据库获取到的扫描数据显示到界面上
        /// </summary>
        /// <param name="psiData"></param>
        /// <param name="psiVM"></param>
        public static void CopyDataSourceToVmData(PaperScanInfoData psiData, PaperScanInfoViewModel psiVM)
        {
            // Copies each field and turns codes into display text. LackTest and Violation map "0"
            // to "否" and any other value, null included, to "是". CardType maps "1" to "A" and any
            // other value to "B". All other fields are assigned as they are.
            psiVM.AdmissionNumber = psiData.AdmissionNumber; psiVM.AdmissionNumberList = psiData.AdmissionNumberList;
            psiVM.LackTest = psiData.LackTest == "0" ? "否" : "是"; psiVM.Violation = psiData.Violation == "0" ? "否" : "是";
            psiVM.CardType = psiData.CardType == "1" ? "A" : "B"; psiVM.ObjectResultList = psiData.ObjectResultList;
            psiVM.ObjectResultStr = psiData.ObjectResultStr; psiVM.OtherTip = psiData.OtherTip;
            psiVM.ScanState = psiData.ScanState; psiVM.StateDescribe = psiData.StateDescribe;
            psiVM.ScanTime = psiData.ScanTime; psiVM.AdmissionState = psiData.AdmissionState;
            psiVM.ProcessState = psiData.ProcessState; psiVM.CheckPerson = psiData.CheckPerson;
            psiVM.CheckTime = psiData.CheckTime; psiVM.DistributionState = psiData.DistributionState;
            psiVM.DistributionTime = psiData.DistributionTime; psiVM.IsUpLoad = psiData.IsUpLoad;
            psiVM.IsImageUpLoad = psiData.IsImageUpLoad; psiVM.IsMatched = psiData.IsMatched;
            psiVM.SourcePath = psiData.SourcePath; psiVM.SubjectRecs = psiData.SubjectRecs;
        }

        private void btnStartScan_Click(object sender, RoutedEventArgs e)
        {
            PaperScanViewModel vm = DataContext as PaperScanViewModel;
            if (vm != null)
            {
                if (vm.SelectedDiscipline == null)
                {
                    MessageBox.Show("请先选择扫描科目");
                    return;
                }
                // The template is parsed before the scanner or directory checks, so a missing
                // template stops the start even when no scanner is connected.
                if (!ParseTemplateFile(vm))
                {
                    return;
                }
                if (vm.IsUseScanner)
                {
                    if (vm.Scanner == null)
                    {
                        MessageBox.Show("请先连接扫描仪");
                        return;
                    }
                }
                else
                {
                    // In file mode the picture directory must be set and must exist. Any exception
                    // from the existence check is shown as an access failure and not passed on.
                    if (string.IsNullOrWhiteSpace(vm.PictureDirect))
                    {
                        MessageBox.Show("请先设置图片获取目录");
                        return;
                    }
                    try
                    {
                        if (!Directory.Exists(vm.PictureDirect))
                        {
                            MessageBox.Show("图片目录不存在");
                            return;
                        }
                    }
                    catch
                    {
                        MessageBox.Show("访问目录失败，请检查相关设置");
                        return;
                    }
                }
                // IsStartScan is set before the thread starts. The connect and subject buttons
                // check this flag, and btnStopScan_Click clears it.
                vm.IsStartScan = true;
                // AsyncStartScan runs on a new foreground thread, so the click handler returns at
                // once.
                Thread thread = new Thread(vm.AsyncStartScan);
                thread.Start();
            }
        }

        private bool ParseTemplateFile(PaperScanViewModel vm)
        {
            // Without a template on the subject, vm.TemplateFile is cleared too, so the view model
            // does not keep an earlier subject's template.
            if (vm.SelectedDiscipline.TemplateFile == null)
            {
                vm.TemplateFile = null;
                MessageBox.Show("未定义扫描模板，请先设置模板");
                return false;
            }
            vm.TemplateFile = vm.SelectedDiscipline.TemplateFile;
            // The view model parses the template first and builds its question list only if that
            // succeeds. Either failure returns false, and btnStartScan_Click then stops without a
            // message of its own.
            if (!vm.ParseTemplateFile())
            {
                return false;
            }
            if (!vm.GetQuestionList())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 停止扫描
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnStopScan_Click(object sender, RoutedEventArgs e)
        {
            PaperScanViewModel vm = DataContext as PaperScanViewModel;
            // Stopping only resets flags on the view model. The thread started in
            // btnStartScan_Click is neither joined nor aborted here.
            vm.IsStartScan = false;
            vm.ControlHitVisible = false;
        }

        /// <summary>
        /// 点击排序后，排序列表序号将重新排列
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgScanedPaperList_Sorting(object sender, DataGridSortingEventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;
            if (dataGrid == null)
            {
                return;
            }

            // The grid sets the new sort directions only after this event, so the arrows and the
            // check of the sorted column are posted to the dispatcher to run once it has sorted.
            dataGrid.Dispatcher.BeginInvoke(new Action(() =>
            {
                bool renumber = true;
                for (int i = 0; i < dataGrid.Columns.Count; i++)
                {
                    // Arrows from the previous sort are stripped from every header first, so each
                    // column ends up with at most one arrow.
                    dataGrid.Columns[i].Header = dataGrid.Columns[i].Header.ToString().Replace("▲", "").Replace("▼", "");

                    if (dataGrid.Columns[i].SortDirection == ListSortDirection.Ascending)
                    {
                        // The header is compared after stripping, so a sorted "序号" column is
                        // recognised. Renumbering is then skipped and the numbers keep their
                        // sorted order.
                        if (dataGrid.Columns[i].Header.ToString() == "序号")
                        {
                            renumber = false;
                        }
                        // The header becomes a string with the arrow appended. For example, "序号"
                        // sorted ascending becomes "序号▲", and the next sort strips it back to
                        // "序号".
                        dataGrid.Columns[i].Header += "▲";
                    }
                    else if (dataGrid.Columns[i].SortDirection == ListSortDirection.Descending)
                    {
                        if (dataGrid.Columns[i].Header.ToString() == "序号")
                        {
                            renumber = false;
                        }
                        dataGrid.Columns[i].Header += "▼";
                    }
                }
                // Renumbering runs when the sorted column is any column other than the
                // sequence-number one.
                if (renumber)
                {
                    this.Sorted -= new Action(RecreateSN);
                    this.Sorted += new Action(RecreateSN);
                    // The handler is added once however many sorts came before; renumbering is
                    // posted to the dispatcher to run after the new order is in place.
                    this.Dispatcher.BeginInvoke(Sorted, new object[0]);
                }
            }));
        }

        /// <summary>
        /// Writes 1-based SN values in the grid's displayed order, since Items follows the current
        /// sort. After a sort by scan time, the first row shown gets SN 1.
        /// </summary>
        private void RecreateSN()
        {
            if (dgScanedPaperList.HasItems)
            {
                for (int i = 0; i < dgScanedPaperList.Items.Count; i++)
                {
                    // Items of another type are skipped but still use up their index i.
                    PaperScanInfoViewModel vm = dgScanedPaperList.Items[i] as PaperScanInfoViewModel;
                    if (vm != null)
                    {
                        vm.SN = i + 1;
                    }
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            PaperScanViewModel vm = DataContext as PaperScanViewModel;
            if (vm != null)
            {
                // Scanner mode, the config-window option and the picture directory are copied from
                // MainConstantConfig each time the control loads. This overwrites any values set
                // on the view model before.
                vm.IsUseScanner = MainConstantConfig.IsUseScanner;
                vm.ShowScanConfigWindow = MainConstantConfig.ShowScanConfigWindow;
                vm.PictureDirect = MainConstantConfig.PictureDirect;
                // Uses the same visibility rule as after the scanner dialog. The grid shows when a
                // scanner is connected or in file mode; otherwise Scanner is cleared and the tip
                // image shows.
                if (vm.IsScannerConnected || !vm.IsUseScanner)
                {
                    gridTipImage.Visibility = Visibility.Hidden;
                    dgScanedPaperList.Visibility = Visibility.Visible;
                }
                else
                {
                    vm.Scanner = null;
                    gridTipImage.Visibility = Visibility.Visible;
                    dgScanedPaperList.Visibility = Visibility.Hidden;
                }
            }
        }
    }
}
