/*
 * Shows a filterable grid of per-grade discipline entries from a PaperProcessViewModel, filtered
 * by two Telerik combo boxes. InitData must run first: it sets the DataContext that both selection
 * handlers read, fills the grade box and a deduplicated discipline box, and then selects the first
 * entries. Choosing a grade rebuilds the discipline box. Choosing a discipline filters
 * DisciplineInfoList into ShowList by grade and discipline text, with "全部" meaning no filter on
 * that box. Sorting the grid appends an arrow to each sorted column header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using TorteVo.PaperScanner.ViewModel;
using TorteVo.Core.ViewModel;
using Telerik.Windows.Controls;
using TorteVo.Core;
using System.Windows.Controls.Primitives;

namespace TorteVo.PaperScanner
{
    /// <summary>
    /// PaperProccess.xaml 的交互逻辑
    /// </summary>
    public partial class PaperProcess : UserControl
    {
        public PaperProcess()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 初始化界面数据
        /// </summary>
        /// <param name="ppVM"></param>
        public void InitData(PaperProcessViewModel ppVM)
        {
            // The DataContext is set before the combo boxes are filled because selecting their
            // first entries at the end runs the handlers, and they return early unless the
            // DataContext is a PaperProcessViewModel.
            this.DataContext = ppVM;
            // Clearing ItemsSource first makes the grid rebind even when ShowList is the same list
            // instance it already shows.
            dgProcessPaperList.ItemsSource = null;
            dgProcessPaperList.ItemsSource = ppVM.ShowList;

            //年级列表框数据绑定
            List<RadComboBoxItem> gradeCollection = new List<RadComboBoxItem>();
            RadComboBoxItem tempAllItem = new RadComboBoxItem();
            tempAllItem.Content = "全部";
            gradeCollection.Add(tempAllItem);
            RadComboBoxItem tempItem;
            foreach (DetailGradeInfo g in ppVM.MainVM.DetailGradeInfoList)
            {
                tempItem = new RadComboBoxItem();
                tempItem.Content = g.Grade;
                gradeCollection.Add(tempItem);
            }
            this.cbxGradeName.ItemsSource = gradeCollection;

            //学段列表框数据绑定
            List<RadComboBoxItem> disciplineCollection = new List<RadComboBoxItem>();
            tempAllItem = new RadComboBoxItem();
            tempAllItem.Content = "全部";
            disciplineCollection.Add(tempAllItem);
            foreach (DetailGradeInfo g in ppVM.MainVM.DetailGradeInfoList)
            {
                foreach (DetailDisciplineInfo disciplineItem in g.DetailDisciplineInfoList)
                {
                    // Skips a discipline already listed, so one taught in several grades appears
                    // once; e.g. grade A with Math and English and grade B with Math give 全部,
                    // Math, English.
                    var list = disciplineCollection.Where(item => item.Content.ToString() == disciplineItem.Discipline);
                    if (list == null || list.Count() == 0)
                    {
                        tempItem = new RadComboBoxItem();
                        tempItem.Content = disciplineItem.Discipline;
                        disciplineCollection.Add(tempItem);
                    }
                }
            }
            this.cbxDisciplineName.ItemsSource = disciplineCollection;
            // Selecting the first grade raises cbxGradeName_SelectionChanged, which rebuilds the
            // discipline box and selects its first entry, and that in turn raises
            // cbxDisciplineName_SelectionChanged to fill the grid.
            this.cbxGradeName.SelectedIndex = 0;
            this.cbxDisciplineName.SelectedIndex = 0;
        }

        /// <summary>
        /// Rebuilds the discipline box for the chosen grade and resets it to its first entry, which
        /// runs the discipline handler and so refilters the grid.
        /// </summary>
        private void cbxGradeName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PaperProcessViewModel ppVM = this.DataContext as PaperProcessViewModel;
            if (ppVM == null || e.AddedItems == null || e.AddedItems.Count == 0)
            {
                return;
            }
            RadComboBoxItem item = e.AddedItems[0] as RadComboBoxItem;
            if (item == null || item.Content == null)
            {
                return;
            }
            // The all-grades entry restores the same deduplicated union of disciplines that
            // InitData builds.
            if (item.Content.ToString() == "全部")
            {
                List<RadComboBoxItem> disciplineCollection = new List<RadComboBoxItem>();
                RadComboBoxItem tempAllItem = new RadComboBoxItem();
                tempAllItem.Content = "全部";
                disciplineCollection.Add(tempAllItem);
                foreach (DetailGradeInfo g in ppVM.MainVM.DetailGradeInfoList)
                {
                    foreach (DetailDisciplineInfo disciplineItem in g.DetailDisciplineInfoList)
                    {
                        var list = disciplineCollection.Where(theitem => theitem.Content.ToString() == disciplineItem.Discipline);
                        if (list == null || list.Count() == 0)
                        {
                            RadComboBoxItem tempItem = new RadComboBoxItem();
                            tempItem.Content = disciplineItem.Discipline;
                            disciplineCollection.Add(tempItem);
                        }
                    }
                }
                this.cbxDisciplineName.ItemsSource = disciplineCollection;
                this.cbxDisciplineName.SelectedIndex = 0;
            }
            else
            {
                List<RadComboBoxItem> listDisciplineItem = new List<RadComboBoxItem>();
                //添加全部项
                RadComboBoxItem allItem = new RadComboBoxItem();
                allItem.Content = "全部";
                listDisciplineItem.Add(allItem);

                foreach (DetailGradeInfo g in ppVM.MainVM.DetailGradeInfoList)
                {
                    // Grades are matched by their displayed text, and only the first matching
                    // grade is used; if none matches, the box holds only the all entry.
                    if (g.Grade == item.Content.ToString())
                    {
                        foreach (DetailDisciplineInfo disciplineItem in g.DetailDisciplineInfoList)
                        {
                            RadComboBoxItem disciplineCmbItem = new RadComboBoxItem();
                            disciplineCmbItem.Content = disciplineItem.Discipline;
                            listDisciplineItem.Add(disciplineCmbItem);
                        }
                        break;
                    }
                }
                this.cbxDisciplineName.ItemsSource = listDisciplineItem;
                this.cbxDisciplineName.SelectedIndex = 0;
            }
            
        }

        /// <summary>
        /// Refills ShowList from DisciplineInfoList using both boxes: all/all copies everything,
        /// all grades keeps one discipline across every grade, all disciplines keeps one grade, and
        /// a specific pair keeps at most one entry.
        /// </summary>
        private void cbxDisciplineName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PaperProcessViewModel ppVM = this.DataContext as PaperProcessViewModel;
            if (ppVM == null || e.AddedItems == null || e.AddedItems.Count == 0)
            {
                return;
            }
            RadComboBoxItem item = e.AddedItems[0] as RadComboBoxItem;
            // An entry without content leaves the current list as it is and only rebinds it.
            if (item == null || item.Content == null)
            {
                dgProcessPaperList.ItemsSource = null;
                dgProcessPaperList.ItemsSource = ppVM.ShowList;
                return;
            }
            // ShowList is emptied in place, so if the grade box has no selection or
            // DisciplineInfoList is null, the grid ends up empty.
            ppVM.ShowList.Clear();
            RadComboBoxItem gradeItem = this.cbxGradeName.SelectedItem as RadComboBoxItem; 
            if (gradeItem != null)
            {
                if (gradeItem.Content.ToString() == "全部")
                {
                    if (ppVM.DisciplineInfoList != null)
                    {
                        if (item.Content.ToString() == "全部")
                        {
                            // A new list is made rather than assigning DisciplineInfoList itself,
                            // so the Clear at the start of the next filtering does not empty the
                            // source list.
                            ppVM.ShowList = new List<DetailDisciplineInfo>(ppVM.DisciplineInfoList);
                        }
                        else
                        {
                            foreach (DetailDisciplineInfo disciplineItem in ppVM.DisciplineInfoList)
                            {
                                if (disciplineItem.Discipline == item.Content.ToString())
                                {
                                    ppVM.ShowList.Add(disciplineItem);
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (ppVM.DisciplineInfoList != null)
                    {
                        if (item.Content.ToString() == "全部")
                        {
                            foreach (DetailDisciplineInfo disciplineItem in ppVM.DisciplineInfoList)
                            {
                                if (disciplineItem.OwnGrade == gradeItem.Content.ToString())
                                {
                                    ppVM.ShowList.Add(disciplineItem);
                                }
                            }
                        }
                        else
                        {
                            foreach (DetailDisciplineInfo disciplineItem in ppVM.DisciplineInfoList)
                            {
                                if (disciplineItem.Discipline == item.Content.ToString() && disciplineItem.OwnGrade == gradeItem.Content.ToString())
                                {
                                    ppVM.ShowList.Add(disciplineItem);
                                    // Stops at the first entry matching both grade and discipline,
                                    // so this case shows at most one row.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            // Rebinding is needed because ShowList was either changed in place or replaced by a
            // new list.
            dgProcessPaperList.ItemsSource = null;
            dgProcessPaperList.ItemsSource = ppVM.ShowList;
        }

        /// <summary>
        /// 添加列表头排序方向标识
        /// </summary>
        private void dgProcessPaperList_Sorting(object sender, DataGridSortingEventArgs e)
        {
            
            // Only a DataGrid sender is handled, since the columns and dispatcher come from it.
            DataGrid dg = sender as DataGrid;
            if (dg == null)
            {
                return;
            }
            // The grid sets the new sort directions only after this event, so the arrows are
            // posted to the dispatcher to be drawn once it has sorted.
            dg.Dispatcher.BeginInvoke(new Action(() =>
            {
                //替换已有的方向标识
                for (int i = 0; i < dg.Columns.Count; i++)
                {
                    
                    // Strips any arrow added by an earlier sort before adding the current one;
                    // e.g. a header "Score▲" sorted descending becomes "Score▼", and a column no
                    // longer sorted goes back to "Score".
                    dg.Columns[i].Header = dg.Columns[i].Header.ToString().Replace("▲", "").Replace("▼", "");
                    // A column whose SortDirection is null matches neither branch and is left
                    // without an arrow.
                    if (dg.Columns[i].SortDirection == System.ComponentModel.ListSortDirection.Ascending)
                    {
                        dg.Columns[i].Header += "▲";
                    }
                    else if (dg.Columns[i].SortDirection == System.ComponentModel.ListSortDirection.Descending)
                    {
                        dg.Columns[i].Header += "▼";
                    }
                }
            }));
        }
    }
}
