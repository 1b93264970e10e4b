/*
 * Runs the dialog that adds exams to the start window's exam list, either picked from one of two
 * outside sources or built from typed fields. ShowWindow keeps a single instance in static fields,
 * sets the view model as DataContext and wraps its two ExamItem arrays into checkable lists. The
 * source combo box switches between a read-only summary of picked items and the new-exam form. A
 * popup list edits the picks: OK turns the list selection into IsChecked flags, and Cancel or a
 * source change puts the selection back. The create button passes each chosen or new ExamItem to
 * AddExamItem, which skips duplicate names, appends a numbered row and uploads it.
 */
using TorteVo.Core.Data;
using static TorteVo.Core.HttpProxy;
using TorteVo.Core.ViewModel;
using TorteVo.Models;
using TorteVo.ViewModel;
using Telerik.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace TorteVo
{
    /// <summary>
    /// CreateExamWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CreateExamWindow : Window
    {
        /// <summary>
        /// Set by ShowWindow and cleared by the Closed handler, so at most one window is created
        /// while one is open.
        /// </summary>
        static bool isOpen;
        /// <summary>
        /// The open instance; handlers read the view model through it rather than through this.
        /// </summary>
        static CreateExamWindow createWin;
        
        /// <summary>
        /// Wrapped items of the "组卷系统" source; each IsChecked flag holds the last confirmed pick
        /// and keeps it between popup openings.
        /// </summary>
        public List<ExamLibItem> GroupSystemList = new List<ExamLibItem>();
        public List<ExamLibItem> TestAnalysisList = new List<ExamLibItem>();

        public CreateExamWindow()
        {
            InitializeComponent();
        }
        private void gridTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// createWin is nulled after Close, whose Closed handler has already reset isOpen, so the
        /// next ShowWindow builds a fresh window.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            createWin = null;
        }

        static void createWin_Closed(object sender, EventArgs e)
        {
            isOpen = false;
        }

        public static void ShowWindow(StartWindowViewModel vm)
        {
            // A second call while open only brings the existing window forward instead of making
            // another one.
            if (isOpen)
            {
                // A reused window keeps its lists from the first CreateData call; only the view
                // model is swapped.
                createWin.DataContext = vm;
                createWin.Show();
                createWin.Activate();
                return;
            }
            isOpen = true;
            createWin = new CreateExamWindow();
            // Hooked before Show so that closing by any route clears isOpen.
            createWin.Closed += createWin_Closed;
            createWin.DataContext = vm;
            createWin.CreateData(vm.GroupSystem, vm.TestAnalysis);
            createWin.Show();
            createWin.Activate();
        }

        //生成Item集合
        private void CreateData(ExamItem[] groupSystem, ExamItem[] testAnalysis)
        {
            // Clearing first makes a repeat call replace the lists rather than append; empty
            // arrays give empty lists.
            GroupSystemList.Clear();
            TestAnalysisList.Clear();
            foreach (ExamItem exam in groupSystem)
            {
                GroupSystemList.Add(new ExamLibItem(exam));
            }
            foreach (ExamItem exam in testAnalysis)
            {
                TestAnalysisList.Add(new ExamLibItem(exam));
            }
        }

        /// <summary>
        /// 点击"创建"按钮后,创建考试项
        /// </summary>
        private void btnCreateExam_Click(object sender, RoutedEventArgs e)
        {
            // Index 2 builds a new item from the form; index 0 reads GroupSystemList and any other
            // index TestAnalysisList.
            if (cbxChoiceExam.SelectedIndex == 2)//新建
            {
                // Any missing field, or no grade list from the subject dialog, returns silently
                // and leaves the window open.
                if (string.IsNullOrWhiteSpace(txtExamName.Text) || string.IsNullOrWhiteSpace(txtExamTime.Text)
                    || string.IsNullOrWhiteSpace(ExamSubjects.Text) || ChoiceSubWindow.academicYearList.Count == 0
                    || cbxExamType.SelectedItem == null || cbxExamYear.SelectedItem == null || cbxExamSemesters.SelectedItem == null)
                {
                    return;
                }
                ExamItem item = new ExamItem();
                item.KSMC = txtExamName.Text;
                item.KSLB = (cbxExamType.SelectedItem as RadComboBoxItem).Content.ToString();
                item.KSSJ = txtExamTime.Text;
                item.XN = (cbxExamYear.SelectedItem as RadComboBoxItem).Content.ToString();
                item.XQ = (cbxExamSemesters.SelectedItem as RadComboBoxItem).Content.ToString();
                item.KSNJNAME = "";
                // Each checked grade adds its name plus a full-width semicolon, so grades G1 and
                // G2 give "G1；G2；" with the trailing mark kept.
                foreach (AcademicYearItem grade in ChoiceSubWindow.academicYearList)
                {
                    if (grade.IsCheck)
                    {
                        item.KSNJNAME += grade.ExamGrade + "；";
                    }
                }
                AddExamItem(item);
            }
            else
            {
                // For the two outside sources, the items confirmed (IsChecked) in the chosen
                // source's list are created, whichever list the popup last showed.
                foreach (ExamLibItem examlibitem in cbxChoiceExam.SelectedIndex == 0 ? GroupSystemList : TestAnalysisList)
                {
                    if (examlibitem.IsChecked)
                        AddExamItem(examlibitem.ExamItem);
                }
            }
            // Reached after either branch, even when no source item was checked and nothing was
            // added.
            this.Close();
            createWin = null;
        }

        public void AddExamItem(ExamItem examItem)
        {
            // With any other DataContext nothing is added.
            var vm = this.DataContext as StartWindowViewModel;
            if (vm != null)
            {
                // Duplicates are found by comparing each row's ExamName with the new KSMC; a match
                // drops the item without upload.
                foreach (var info in vm.ExamInfoList)
                {
                    if (info.ExamName == examItem.KSMC)
                        return;
                }

                // The list is numbered from 1, so the new row is numbered one past the last.
                ExamInfoViewModel item = new ExamInfoViewModel(vm.ExamInfoList.Count + 1, examItem);
                vm.ExamInfoList.Add(item);
                //上传
                // A row the server did not take is taken off the list again.
                if (!Proxy.UploadNewExam(examItem))
                    vm.ExamInfoList.Remove(item);
            }
        }

        /// <summary>
        /// Fills the dialog's panels for the chosen source and closes the popup if it is open.
        /// </summary>
        private void cbxExamSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The handler reads the view model through createWin, and on first open that field is
            // still null while the constructor loads the XAML, so selection events raised then are
            // ignored.
            if (createWin == null)
                return;
            var vm = createWin.DataContext as StartWindowViewModel;
            if (vm != null && e.AddedItems != null && e.AddedItems.Count != 0)
            {
                var sourceItem = e.AddedItems[0] as RadComboBoxItem;
                if (sourceItem != null && sourceItem.Content != null)
                {
                    string sourceName = sourceItem.Content.ToString();
                    if (sourceName == "组卷系统")
                    {
                        // Shows the confirmed picks of this source, which may have been made on an
                        // earlier visit.
                        txtSelectedExamName.Text = GetSelectExamString(GroupSystemList);
                        gridWithSource.Visibility = Visibility.Visible;
                        gridNoSource.Visibility = Visibility.Hidden;
                    }
                    else if (sourceName == "试题分析")
                    {
                        txtSelectedExamName.Text = GetSelectExamString(TestAnalysisList);
                        gridWithSource.Visibility = Visibility.Visible;
                        gridNoSource.Visibility = Visibility.Hidden;
                    }
                    else if (sourceName == "新建")
                    {
                        // The three form combo boxes are emptied and refilled from the view model
                        // each time the new-exam branch is chosen, so items never pile up; any
                        // earlier selection in them is lost.
                        cbxExamType.Items.Clear();
                        cbxExamYear.Items.Clear();
                        cbxExamSemesters.Items.Clear();
                        foreach (string item in vm.NewExam.Examtypes)
                        {
                            RadComboBoxItem rcbi = new RadComboBoxItem();
                            rcbi.Content = item;
                            cbxExamType.Items.Add(rcbi);

                        }
                        foreach (string item in vm.NewExam.ExamYear)
                        {
                            RadComboBoxItem rcbi = new RadComboBoxItem();
                            rcbi.Content = item;
                            cbxExamYear.Items.Add(rcbi);
                        }
                        foreach (string item in vm.NewExam.ExamSemesters)
                        {
                            RadComboBoxItem rcbi = new RadComboBoxItem();
                            rcbi.Content = item;
                            cbxExamSemesters.Items.Add(rcbi);
                        }
                        // Subject text is reset here, but the static grade list in ChoiceSubWindow
                        // is left as it is.
                        ExamSubjects.Text = "";
                        gridNoSource.Visibility = Visibility.Visible;
                        gridWithSource.Visibility = Visibility.Hidden;
                    }
                }
            }
            // Switching source while the popup is open discards unconfirmed selection changes, as
            // Cancel does.
            if (pop.IsOpen)
            {
                //还原选中状态
                foreach (var item in lboExamChoice.Items)
                {
                    var examLibItem = item as ExamLibItem;
                    if (examLibItem != null)
                    {
                        // ContainerFromItem gives null for items whose container has not been
                        // generated; those are passed over.
                        var listItem = (RadListBoxItem)lboExamChoice.ItemContainerGenerator.ContainerFromItem(item);
                        if (listItem != null)
                            listItem.IsSelected = examLibItem.IsChecked;
                    }
                }
                pop.IsOpen = false;
            }
        }
        /// <summary>
        /// Joins the names of checked items with CRLF and strips the final separator: names A and B
        /// give "A\r\nB\r\n", then "A\r\nB". With none checked it returns an empty string.
        /// </summary>
        private string GetSelectExamString(List<ExamLibItem> examLibItemList)
        {
            string selectedExamName = "";
            foreach (ExamLibItem examLibItem in examLibItemList)
            {
                if (examLibItem.IsChecked)
                {
                    selectedExamName += examLibItem.ExamName + "\r\n";
                }
            }
            if (selectedExamName.Contains("\r\n"))
                selectedExamName = selectedExamName.Remove(selectedExamName.LastIndexOf("\r\n"));
            return selectedExamName;
        }

        /// <summary>
        /// Opens the subject picker modally and writes one line per grade with checked subjects
        /// into ExamSubjects.
        /// </summary>
        private void btnChooseSubjects_Click(object sender, RoutedEventArgs e)
        {
            var vm = createWin.DataContext as StartWindowViewModel;
            if (vm != null)
            {
                ChoiceSubWindow choicesub = ChoiceSubWindow.ShowWindow(this, vm.NewExam.ExamSubjects);
                bool? result = choicesub.ShowDialog();
                // Only an explicit false cancels; a null result is handled as confirmed.
                if (result == false)
                {
                    return;
                }
                else//对话框确认
                {
                    if (ChoiceSubWindow.academicYearList != null)
                    {
                        ExamSubjects.Text = "";
                        foreach (AcademicYearItem grade in ChoiceSubWindow.academicYearList)
                        {
                            // Grade G1 with checked Math and Art gives "G1:  Math   Art   " plus
                            // CRLF; a grade with no checked subject adds no line.
                            string subName = "";
                            foreach (SubItem sub in grade.SubItems)
                            {
                                if (sub.IsCheck)
                                {
                                    subName += sub.Text + "   ";
                                }
                            }
                            if (subName != "")
                            {
                                ExamSubjects.Text += grade.ExamGrade + ":  ";
                                ExamSubjects.Text += subName;
                                ExamSubjects.Text += "\r\n";
                            }
                        }
                    }
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var vm = createWin.DataContext as StartWindowViewModel;
            if (vm != null)
            {
                // The picked-items panel is shown by default when the window loads.
                gridWithSource.Visibility = Visibility.Visible;
                gridNoSource.Visibility = Visibility.Hidden;
            }
        }

        private void btndrop_Click(object sender, RoutedEventArgs e)
        {
            // A click while the popup is open does nothing, so the bound list is not swapped under
            // it.
            if (pop.IsOpen)
                return;
            var rcbi = cbxChoiceExam.SelectedItem as RadComboBoxItem;
            if (rcbi != null)
            {
                // Chosen by the item's text: "组卷系统" binds its own list and any other entry binds
                // TestAnalysisList.
                if (rcbi.Content.ToString() == "组卷系统")
                {
                    lboExamChoice.ItemsSource = GroupSystemList;
                }
                else
                {
                    lboExamChoice.ItemsSource = TestAnalysisList;
                }
                pop.IsOpen = true;
            }
        }

        private void btnPopCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel puts the list selection back to the last confirmed IsChecked flags, on the
            // items whose container is generated.
            foreach (var item in lboExamChoice.Items)
            {
                var examLibItem = item as ExamLibItem;
                if (examLibItem != null)
                {
                    var listItem = (RadListBoxItem)lboExamChoice.ItemContainerGenerator.ContainerFromItem(item);
                    if (listItem != null)
                        listItem.IsSelected = examLibItem.IsChecked;
                }
            }
            pop.IsOpen = false;
        }

        private void btnPopOK_Click(object sender, RoutedEventArgs e)
        {
            //清空选中状态
            txtSelectedExamName.Text = "";
            // Every flag in the bound list is reset first, so items that were deselected lose
            // their checked state.
            foreach (ExamLibItem item in lboExamChoice.ItemsSource)
            {
                item.IsChecked = false;
            }
            // Confirming with nothing selected leaves all items unchecked and the summary empty.
            if (lboExamChoice.SelectedItems.Count == 0)
            {
                pop.IsOpen = false;
                return;
            }
            foreach (var item in lboExamChoice.SelectedItems)
            {
                var examLibItem = item as ExamLibItem;
                if (examLibItem != null)
                {
                    examLibItem.IsChecked = true;
                }
            }
            // The summary is rebuilt from the list that matches the current combo box text, the
            // same choice btndrop_Click made when it bound the list.
            var rcbi = cbxChoiceExam.SelectedItem as RadComboBoxItem;
            if (rcbi != null)
            {
                if (rcbi.Content.ToString() == "组卷系统")
                {
                    txtSelectedExamName.Text = GetSelectExamString(GroupSystemList);
                }
                else
                {
                    txtSelectedExamName.Text = GetSelectExamString(TestAnalysisList);
                }
            }
            pop.IsOpen = false;
        }
    }
}
