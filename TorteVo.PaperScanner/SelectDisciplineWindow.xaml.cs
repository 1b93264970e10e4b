/*
 * Dialog for choosing the grade and subject to scan, working on the PaperScanViewModel passed to
 * the constructor. On load it fills the grade box from the main view model's grade list. Each
 * change of grade refills the subject box with that grade's subjects, and the view model's current
 * choices are preselected. OK maps the chosen items back to grade and subject objects by their
 * text, moves the Isworking mark from the old subject to the new one, and closes with DialogResult
 * true. Clear releases the current subject and empties the scan list; cancel and close just return
 * false.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using TorteVo.Core.ViewModel;
using TorteVo.PaperScanner.ViewModel;

namespace TorteVo.PaperScanner
{
    /// <summary>
    /// 选择扫描的学科
    /// </summary>
    public partial class SelectDisciplineWindow : Window
    {
        /// <summary>
        /// Owner is the application's main window, so the dialog is tied to it and stays above it.
        /// </summary>
        public SelectDisciplineWindow(PaperScanViewModel vm)
        {
            InitializeComponent();
            this.DataContext = vm;
            Owner = Application.Current.MainWindow;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            PaperScanViewModel vm = this.DataContext as PaperScanViewModel;
            if (vm != null)
            {
                // Cleared first so a repeated load does not duplicate grades; the current grade is
                // found by reference and selected, which lets cbxGrade_SelectionChanged fill the
                // subject box.
                this.cbxGrade.Items.Clear();
                foreach (DetailGradeInfo item in vm.MainVM.DetailGradeInfoList)
                {
                    // Items hold only the grade text; btnOk_Click finds the grade object again by
                    // comparing this text.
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

        private void gridTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, hence the check.
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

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
                // The subject is released before it is forgotten, so other views can take it
                // again; the scanned list is emptied along with it.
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
            PaperScanViewModel vm = this.DataContext as PaperScanViewModel;
            RadComboBoxItem gradeItem = this.cbxGrade.SelectedItem as RadComboBoxItem;
            RadComboBoxItem disciplineItem = this.cbxDiscipline.SelectedItem as RadComboBoxItem;
            if (vm == null || gradeItem == null || disciplineItem == null)
            {
                MessageBox.Show("请选择年级和科目");
                return;
            }
            // Objects are found again by display text, so with duplicate names the first one wins;
            // First throws when nothing matches.
            DetailGradeInfo grade = vm.MainVM.DetailGradeInfoList.First(item => item.Grade == gradeItem.Content.ToString());
            DetailDisciplineInfo discipline = grade.DetailDisciplineInfoList.First(item => item.Discipline == disciplineItem.Content.ToString());
            // The subject already being scanned here may be chosen again; one that another view
            // holds may not.
            if (discipline.Isworking && discipline != vm.SelectedDiscipline)
            {
                MessageBox.Show("该科目数据正在被“试卷核查”或“数据备份”占用，请选择其它科目");
                return;
            }
            // The old mark is cleared before the new one is set, so choosing the same subject
            // again still ends with it marked as working.
            if (vm.SelectedDiscipline != null)
            {
                vm.SelectedDiscipline.Isworking = false;
            }
            vm.SelectedGrade = grade;
            vm.SelectedDiscipline = discipline;
            vm.SelectedDiscipline.Isworking = true;
            this.DialogResult = true;
            this.Close();
        }

        private void cbxGrade_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PaperScanViewModel vm = this.DataContext as PaperScanViewModel;
            RadComboBoxItem cbi = this.cbxGrade.SelectedItem as RadComboBoxItem;
            if (vm == null || cbi == null)
            {
                return;
            }
            // Clearing drops the earlier subject choice; it is reselected only if that subject
            // object belongs to the new grade.
            this.cbxDiscipline.Items.Clear();
            // Take(1) uses only the first grade with this text.
            foreach (DetailGradeInfo grade in vm.MainVM.DetailGradeInfoList.Where(item => item.Grade == cbi.Content.ToString()).Take(1))
            {
                foreach (DetailDisciplineInfo item in grade.DetailDisciplineInfoList)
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
