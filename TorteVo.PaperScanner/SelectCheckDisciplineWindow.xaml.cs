/*
 * Lets the user pick a grade and then one of its disciplines for paper checking, and writes the
 * choice back to the PaperCheckViewModel held as DataContext. On load the grade combo is filled
 * from the main view model's grade list, and each grade selection refills the discipline combo. OK
 * then looks both names up again by text in that same list. A discipline's Isworking flag is a
 * claim shared with paper scanning: OK releases the previous claim, refuses a discipline that is
 * already claimed, and claims the new one. The caller reads DialogResult to learn whether a choice
 * was confirmed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Telerik.Windows.Controls;
using TorteVo.Core.ViewModel;
using TorteVo.PaperScanner.ViewModel;


namespace TorteVo.PaperScanner
{
    /// <summary>
    /// 选择扫描阅卷的学科
    /// </summary>
    public partial class SelectCheckDisciplineWindow : Window
    {
        /// <summary>
        /// Every handler reads the view model back from DataContext, and Owner ties this dialog to
        /// the application's main window.
        /// </summary>
        public SelectCheckDisciplineWindow(PaperCheckViewModel vm)
        {
            InitializeComponent();
            this.DataContext = vm;
            Owner = Application.Current.MainWindow;
        }

        /// <summary>
        /// Rebuilds the grade combo each time the window loads, with one item per grade name.
        /// Selecting the item that matches the view model's current grade raises
        /// cbxGrade_SelectionChanged, which fills the discipline combo for that grade.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            PaperCheckViewModel vm = this.DataContext as PaperCheckViewModel;
            if (vm != null)
            {
                if (this.cbxGrade.Items != null)
                {
                    this.cbxGrade.Items.Clear();
                }
                foreach (DetailGradeInfo item in vm.MainVM.DetailGradeInfoList)
                {
                    RadComboBoxItem cbi = new RadComboBoxItem();
                    cbi.Content = item.Grade;
                    this.cbxGrade.Items.Add(cbi);
                    if (item == vm.SelectedGrade)
                    {
                        this.cbxGrade.SelectedItem = cbi;
                    }
                }
            }
        }

        /// <summary>
        /// DragMove needs the left button to be held down, hence the state check before dragging
        /// the title grid.
        /// </summary>
        private void gridTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Setting DialogResult reports cancellation to the code that opened this window with
        /// ShowDialog.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            PaperScanViewModel vm = this.DataContext as PaperScanViewModel;
            if (vm != null)
            {
                if (vm.SelectedDiscipline != null)
                {
                    vm.SelectedDiscipline.Isworking = false;
                }
                vm.SelectedDiscipline = null;
                vm.ScanInfoList.Clear();
            }
            this.DialogResult = false;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            PaperCheckViewModel vm = this.DataContext as PaperCheckViewModel;
            if (vm != null)
            {
                // Combo items carry only the grade text, so the grade object is found again by
                // name; if two grades share a name, the first in list order is used.
                var sequence = vm.MainVM.DetailGradeInfoList.Where(item => item.Grade == (this.cbxGrade.SelectedItem as RadComboBoxItem)?.Content.ToString());
                if (sequence != null && sequence.Count()!=0)
                {
                    vm.SelectedGrade = sequence.ElementAt(0);
                    List<DetailDisciplineInfo> disciplineList = sequence.ElementAt(0).DetailDisciplineInfoList;
                    var disciplineSeq = disciplineList.Where(item => item.Discipline == (this.cbxDiscipline.SelectedItem as RadComboBoxItem)?.Content.ToString());
                    if (disciplineSeq != null && disciplineSeq.Count() != 0)
                    {
                        // The current claim is dropped before the busy check so that choosing the
                        // same discipline again passes: its flag is now false, and it is claimed
                        // again below.
                        if (vm.SelectedDiscipline != null)
                        {
                            vm.SelectedDiscipline.Isworking = false;
                        }
                        if (disciplineSeq.ElementAt(0).Isworking == true)
                        {
                            // Paper scanning holds this discipline, so the earlier claim is
                            // restored and the dialog stays open for another choice.
                            MessageBox.Show("该科目数据正在被“试卷扫描”占用，请选择其它科目");
                            if (vm.SelectedDiscipline != null)
                            {
                                vm.SelectedDiscipline.Isworking = true;
                            }
                            return;
                        }
                        // Claiming the new discipline marks it as in use, so the same check
                        // elsewhere refuses it.
                        vm.SelectedDiscipline = disciplineSeq.ElementAt(0);
                        vm.SelectedDiscipline.Isworking = true;
                    }
                }
            }
            // Reached after a successful claim and also when no grade or discipline name matched;
            // in the second case the previous selection is left as it was.
            this.DialogResult = true;
            this.Close(); 
        }

        /// <summary>
        /// Refills the discipline combo whenever a grade is picked. It finds the grade by its
        /// displayed name, as OK does, and preselects the view model's current discipline if that
        /// discipline belongs to this grade.
        /// </summary>
        private void cbxGrade_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PaperCheckViewModel vm = this.DataContext as PaperCheckViewModel;
            RadComboBoxItem cbi = e.AddedItems[0] as RadComboBoxItem;
            if (vm != null)
            {
                var sequence = vm.MainVM.DetailGradeInfoList.Where(item => item.Grade == cbi.Content.ToString());
                if (sequence != null && sequence.Count() != 0)
                {
                    if (this.cbxDiscipline.Items != null)
                    {
                        this.cbxDiscipline.Items.Clear();
                    }
                    this.cbxDiscipline.SelectedIndex = 0;  
                    foreach (DetailDisciplineInfo item in sequence.ElementAt(0).DetailDisciplineInfoList)
                    {
                        RadComboBoxItem cbiDiscipline = new RadComboBoxItem();
                        cbiDiscipline.Content = item.Discipline;
                        this.cbxDiscipline.Items.Add(cbiDiscipline);
                        if (item == vm.SelectedDiscipline)
                        {
                            this.cbxDiscipline.SelectedItem = cbiDiscipline;
                        }
                    }
                }
            }
        }

    }
}
