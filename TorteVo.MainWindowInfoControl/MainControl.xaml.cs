/*
 * Code-behind for the grade and subject panel of the main window. Each handler reads the
 * MainWindowViewModel from DataContext and changes its grade list, its selection and the
 * per-subject counters. Clicks select a grade or a subject. The refresh button brings the grade
 * and subject tree into line with the server's exam details. Whenever the control becomes visible,
 * every subject's scan, match, upload and checked state is recounted from the local cache folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using TorteVo.Core.ViewModel;
using System.IO;
using TorteVo.Core.Data;
using TorteVo.Core;

namespace TorteVo.MainWindowInfoControl
{
    /// <summary>
    /// MainControl.xaml 的交互逻辑
    /// </summary>
    public partial class MainControl : UserControl
    {
        /// <summary>
        /// 构造主窗体控件
        /// </summary>
        public MainControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 科目左键点击选择触发事件
        /// </summary>
        /// <param name="sender">源对象</param>
        /// <param name="e">事件</param>
        private void WrapPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Both casts use "as", so a missing view model or a sender that is not a WrapPanel
            // makes the handler do nothing.
            MainWindowViewModel viewModel = this.DataContext as MainWindowViewModel;
            WrapPanel subjectPanel = sender as WrapPanel;
            if (viewModel != null && subjectPanel != null)
            {
                // Every subject in every grade is un-highlighted first, so after the click only
                // the clicked subject stays highlighted.
                if (viewModel.DetailGradeInfoList != null && viewModel.DetailGradeInfoList.Count != 0)
                {
                    foreach (var item in viewModel.DetailGradeInfoList)
                    {
                        if (item.DetailDisciplineInfoList != null && item.DetailDisciplineInfoList.Count != 0)
                        {
                            foreach (var subject in item.DetailDisciplineInfoList)
                            {
                                subject.IsHightLight = false;
                            }
                        }
                    }
                }
                // The WrapPanel's DataContext is the subject item it renders. A panel bound to
                // anything else only clears the highlights.
                DetailDisciplineInfo selectData = subjectPanel.DataContext as DetailDisciplineInfo;
                if (selectData != null)
                {
                    // Records the subject's Discipline on the view model and makes this subject
                    // the selected discipline of the current SelectGrade.
                    viewModel.SelectSemester = selectData.Discipline;
                    viewModel.SelectGrade.SelectDiscipline = selectData;
                    selectData.IsHightLight = true;
                }
            }
        }
        /// <summary>
        /// 年级左键点击选择触发事件
        /// </summary>
        /// <param name="sender">源对象</param>
        /// <param name="e">事件</param>
        private void lboExamProcess_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWindowViewModel viewModel = this.DataContext as MainWindowViewModel;
            // This is a Preview handler, so it runs before the list box handles the click.
            // OriginalSource may be an inner text or border element, so the code climbs the visual
            // tree to the enclosing RadListBoxItem.
            Telerik.Windows.Controls.RadListBoxItem currentItem = VisualUpwardSearch<Telerik.Windows.Controls.RadListBoxItem>(e.OriginalSource as DependencyObject) as Telerik.Windows.Controls.RadListBoxItem;
            if (viewModel != null && currentItem != null)
            {
                DetailGradeInfo selectItem = currentItem.DataContext as DetailGradeInfo;
                if (selectItem != null)
                {
                    // Sets both the grade key and the whole DetailGradeInfo as the selection. A
                    // click outside any item finds no RadListBoxItem and changes nothing.
                    viewModel.Grade = selectItem.Grade;
                    viewModel.SelectGrade = selectItem;
                }
            }
        }
        /// <summary>
        /// 向上搜索可视化树
        /// </summary>
        /// <typeparam name="T">搜索的对象类型</typeparam>
        /// <param name="source">起始对象</param>
        /// <returns>对象</returns>
        private static DependencyObject VisualUpwardSearch<T>(DependencyObject source) 
        {
            // The match is on exact runtime type, so subclasses of T are skipped. It returns null
            // when the root is passed without a match, for example a click on the list's empty
            // area.
            while (source != null && source.GetType() != typeof(T))
                source = System.Windows.Media.VisualTreeHelper.GetParent(source);
            return source;
        }

        private void btnRefreshList_Click(object sender, RoutedEventArgs e)
        {
            MainWindowViewModel viewModel = this.DataContext as MainWindowViewModel;
            ExamDetailInfo serverList = null;
            HttpResult result = null;
            // The proxy reports success through its return value. On failure the existing lists
            // stay untouched and the HttpResult is not read.
            if (HttpProxy.Proxy.GetExamDetailInformation(viewModel.ExamInfo.ExamItem, out serverList, out result))
            {
                viewModel.ExamDetailInfo = serverList;
                List<DetailGradeInfo> removeList = new List<DetailGradeInfo>();
                List<TorteVo.Core.Data.GradeDetail> hadList = new List<TorteVo.Core.Data.GradeDetail>();
                // Grades to drop are collected in removeList and removed after the loop, because
                // standard .NET collections throw if they are changed during foreach enumeration.
                foreach (var item in viewModel.DetailGradeInfoList)
                {
                    // Local grades are matched to server grades by name, and only the first match
                    // is used.
                    var matchedGrades = serverList.GradeDetals.Where(findItem => findItem.Name == item.Grade);
                    if (matchedGrades != null && matchedGrades.Count() != 0)
                    {
                        // hadList keeps the server objects already paired with a local grade.
                        // Later, Except uses it to find the server grades that are new.
                        hadList.Add(matchedGrades.ElementAt(0));
                        List<DetailDisciplineInfo> removeChild = new List<DetailDisciplineInfo>();
                        List<TorteVo.Core.Data.DisciplineDetail> hadChild = new List<TorteVo.Core.Data.DisciplineDetail>();
                        // Inside a matched grade, subjects are paired by PaperID. The same
                        // collect-then-remove pattern avoids changing DetailDisciplineInfoList
                        // while enumerating it.
                        foreach (var childItem in item.DetailDisciplineInfoList)
                        {
                            var matchedSubjects = matchedGrades.ElementAt(0).Kc.Where(findChildItem => findChildItem.PaperID == childItem.PaperID);
                            if (matchedSubjects != null && matchedSubjects.Count() != 0)
                            {
                                hadChild.Add(matchedSubjects.ElementAt(0));
                            }
                            else
                            {
                                removeChild.Add(childItem);
                            }
                        }
                        foreach (var childItem in removeChild)
                        {
                            item.DetailDisciplineInfoList.Remove(childItem);
                        }
                        // Server subjects not paired with a local subject become new
                        // DetailDisciplineInfo entries. Each is built from the grade name, the
                        // server subject and the grade's Stu value. Existing subjects keep their
                        // view-model state.
                        var serverChild = matchedGrades.ElementAt(0).Kc.Except(hadChild);
                        if (serverChild != null && serverChild.Count() != 0)
                        {
                            foreach (var subject in serverChild)
                            {
                                TorteVo.Core.ViewModel.DetailDisciplineInfo newChild = new Core.ViewModel.DetailDisciplineInfo(matchedGrades.ElementAt(0).Name, subject, matchedGrades.ElementAt(0).Stu);
                                item.DetailDisciplineInfoList.Add(newChild);
                            }
                        }
                    }
                    else
                    {
                        removeList.Add(item);
                    }
                }
                // Drops local grades with no same-named server grade. For example, local [G1, G2]
                // against server [G2, G3] removes G1 here, and G3 is appended below.
                foreach (var item in removeList)
                {
                    viewModel.DetailGradeInfoList.Remove(item);
                }
                // Server grades left after removing hadList are wrapped whole in a new
                // DetailGradeInfo, with all their subjects.
                var serverGrade = serverList.GradeDetals.Except(hadList);
                if (serverGrade != null && serverGrade.Count() != 0)
                {
                    foreach (var item in serverGrade)
                    {
                        DetailGradeInfo grade = new DetailGradeInfo(item);
                        viewModel.DetailGradeInfoList.Add(grade);
                    }
                }
            }
        }

        /// <summary> 
        /// 用户控件的IsVisibleChanged事件 
        /// </summary> 
        /// <param name="sender">引发事件的对象</param> 
        /// <param name="e">事件数据</param> 

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // e.NewValue is a boxed bool, so "False" means the control was just hidden. The
            // recount runs only when it becomes visible.
            if (e.NewValue.ToString() == "False")
            {
                return;
            }
            MainWindowViewModel viewModel = this.DataContext as MainWindowViewModel;
            if (viewModel != null)
            {
                foreach (var item in viewModel.DetailGradeInfoList)
                {
                    foreach (var subject in item.DetailDisciplineInfoList)
                    {
                        // The cache folder for one subject is the app cache dir, then the static
                        // ExamID, then the subject's PaperID.
                        string tempDir = ApplicationDataCacheDir.AppDataCacheDir + "\\" + MainWindowViewModel.ExamID + "\\" + subject.PaperID;
                        if (Directory.Exists(tempDir))
                        {
                            int getCount = 0;
                            int matchCount = 0;
                            int finishCount = 0;
                            int uploadCount = 0;
                            List<PaperScanInfoData> tempList;
                            // When GetCorrectData returns false its list is ignored, and the
                            // correct-data counts stay at zero for this subject.
                            bool results = subject.GetCorrectData(out tempList, tempDir);
                            if (results)
                            {
                                foreach (var itm in tempList)
                                {
                                    getCount++;
                                    if (itm.IsMatched == "匹配")
                                    {
                                        matchCount++;
                                    }
                                    if (itm.ProcessState == "已处理")
                                    {
                                        finishCount++;
                                    }
                                    if (itm.IsUpLoad == "true")
                                    {
                                        uploadCount++;
                                    }
                                }
                            }
                            // Error entries add to the scanned, processed and uploaded counts, but
                            // never to the matched count, which comes only from correct entries.
                            results = subject.GetAllErrorData(out tempList, tempDir);
                            if (results)
                            {
                                foreach (var itm in tempList)
                                {
                                    getCount++;
                                    if (itm.ProcessState == "已处理")
                                    {
                                        finishCount++;
                                    }
                                    if (itm.IsUpLoad == "true")
                                    {
                                        uploadCount++;
                                    }
                                }
                            }
                            // Checked needs exact equality with StudentsNum. For 30 students, 28
                            // processed correct entries plus 2 processed error entries give 30 and
                            // the subject is checked. 29 leaves it unchecked.
                            if (finishCount == subject.StudentsNum)
                            {
                                subject.IsChecked = true;
                            }
                            else
                            {
                                subject.IsChecked = false;
                            }
                            // getCount is the total of both lists, so the scanned number includes
                            // error entries.
                            subject.ScanedstudentsNum = getCount;
                            subject.UploadedStuNum = uploadCount;
                            subject.MatchStudentNum = matchCount;
                        }
                        else
                        {
                            // With no cache folder for this paper, nothing has been scanned, so
                            // all counters reset and any earlier values are cleared.
                            subject.ScanedstudentsNum = 0;
                            subject.MatchStudentNum = 0;
                            subject.IsChecked = false;
                            subject.UploadedStuNum = 0;
                        }
                    }
                }
            }
        }
    }
}
