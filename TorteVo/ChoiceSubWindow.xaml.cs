/*
 * Shows a dialog in which exam grades and their subjects can be ticked, and keeps the ticks
 * between openings from the same owner. ShowWindow builds a new view model from the given grades
 * and subjects. When the owner matches the previous one, it restores earlier ticks by position,
 * and it returns a new window bound to that view model. Ticking or clearing a grade's box sets all
 * of its subjects, and ticking the last unticked subject ticks the grade. The handlers act on the
 * list box's selected row, which the preview mouse handler first moves to the clicked row.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using TorteVo.ViewModel;
using TorteVo.Models;
using TorteVo.Core.Data;

namespace TorteVo
{
    /// <summary>
    /// ChoiceSubWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ChoiceSubWindow : Window
    {
        /// <summary>
        /// Holds the latest window returned by ShowWindow, and its Owner decides whether saved
        /// ticks are restored; the first instance has no owner set and only serves that comparison.
        /// </summary>
        public static ChoiceSubWindow csWin = new ChoiceSubWindow();
        /// <summary>
        /// Ticks kept across openings, replaced on OK and emptied when a different owner opens the
        /// dialog.
        /// </summary>
        public static ObservableCollection<AcademicYearItem> academicYearList = new ObservableCollection<AcademicYearItem>();
        public ChoiceSubWindow()
        {
            InitializeComponent();
        }
        public static ChoiceSubWindow ShowWindow(Window owner, AcademicYear[] ExamSubjects)
        {
            ChoiceSubWindowViewModel cswvm = new ChoiceSubWindowViewModel();
            cswvm.AcademicYearList = new ObservableCollection<AcademicYearItem>();
            // Both branches build the same grade rows, each with one unticked SubItem per subject
            // string in the given order; they differ only in how saved ticks are handled.
            if (csWin.Owner != owner)
            {
                foreach (AcademicYear ay in ExamSubjects)
                {
                    AcademicYearItem ayi = new AcademicYearItem();
                    ayi.ExamGrade = ay.ExamGrade;
                    ayi.SubItems = new List<SubItem>();
                    foreach (string s in ay.Subjects)
                    {
                        SubItem siTemp = new SubItem();
                        siTemp.Text = s;
                        ayi.SubItems.Add(siTemp);
                    }
                    cswvm.AcademicYearList.Add(ayi);
                }
                // On a first opening from this owner, the saved state is emptied: nothing is
                // ticked yet. Only OK saves the dialog's list, so a cancelled dialog keeps nothing.
                academicYearList = new ObservableCollection<AcademicYearItem>();
            }
            else
            {
                foreach (AcademicYear ay in ExamSubjects)
                {
                    AcademicYearItem ayi = new AcademicYearItem();
                    ayi.ExamGrade = ay.ExamGrade;
                    ayi.SubItems = new List<SubItem>();
                    foreach (string s in ay.Subjects)
                    {
                        SubItem siTemp = new SubItem();
                        siTemp.Text = s;
                        ayi.SubItems.Add(siTemp);
                    }
                    cswvm.AcademicYearList.Add(ayi);
                }

                // Saved ticks are copied by position, so the grades and subjects must arrive in
                // the same order and number as on the previous opening from this owner. The saved
                // list itself is left as it is until OK, so ticks of a cancelled dialog are lost.
                for (int i = 0; i < academicYearList.Count; i++)
                {
                    cswvm.AcademicYearList[i].IsCheck = academicYearList[i].IsCheck;
                    for (int j = 0; j < academicYearList[i].SubItems.Count; j++)
                    {
                        cswvm.AcademicYearList[i].SubItems[j].IsCheck = academicYearList[i].SubItems[j].IsCheck;
                    }
                }
            }
            // A new window is made on each call, and the Owner set here is what the next call
            // compares against.
            csWin = new ChoiceSubWindow();
            csWin.DataContext = cswvm;
            csWin.Owner = owner;
            return csWin;
        }
        private void gridTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, hence the check.
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Reports false as the dialog result and leaves the saved ticks untouched.
            this.DialogResult = false;
            this.Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            ChoiceSubWindowViewModel cswvm = csWin.DataContext as ChoiceSubWindowViewModel;
            if (cswvm != null)
            {
                // The view model's items go into a new collection, which the next ShowWindow call
                // reads ticks from by index.
                academicYearList = new ObservableCollection<AcademicYearItem>(cswvm.AcademicYearList);
            }
            this.DialogResult = true;
            this.Close();
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // The grade row comes from the list box selection, not from the sender. This relies on
            // the preview handler having selected the clicked row before the box toggles.
            AcademicYearItem aiTemp = lboSubjects.SelectedItem as AcademicYearItem;
            if (aiTemp != null)
            {
                foreach (SubItem si in aiTemp.SubItems)
                {
                    si.IsCheck = true;
                }
            }
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            AcademicYearItem aiTemp = lboSubjects.SelectedItem as AcademicYearItem;
            if (aiTemp != null)
            {
                foreach (SubItem si in aiTemp.SubItems)
                {
                    si.IsCheck = false;
                }
            }
        }

        private void lboSubjects_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Runs before the row's controls handle the press. It walks up from the clicked
            // element to its list box item so that this row is selected when a checkbox in it
            // changes.
            Telerik.Windows.Controls.RadListBoxItem item = VisualUpwardSearch<Telerik.Windows.Controls.RadListBoxItem>(e.OriginalSource as DependencyObject) as Telerik.Windows.Controls.RadListBoxItem;
            if (item != null)
            {
                lboSubjects.SelectedItem = item.DataContext as AcademicYearItem;
            }
        }

        private static DependencyObject VisualUpwardSearch<T>(DependencyObject source)
        {
            // Matches the exact type only, not derived types, and returns null when the source is
            // null or no such ancestor exists.
            while (source != null && source.GetType() != typeof(T))
                source = System.Windows.Media.VisualTreeHelper.GetParent(source);

            return source;
        }

        private void CheckBox_Checked_1(object sender, RoutedEventArgs e)
        {
            AcademicYearItem aiTemp = lboSubjects.SelectedItem as AcademicYearItem;
            if (aiTemp != null)
            {
                foreach (SubItem si in aiTemp.SubItems)
                {
                    // Any unticked subject leaves the grade as it is, while a grade with no
                    // subjects gets ticked.
                    if (!si.IsCheck)
                    {
                        return;
                    }
                }
                aiTemp.IsCheck = true;
            }
        }

        private void CheckBox_Unchecked_1(object sender, RoutedEventArgs e)
        {
            AcademicYearItem aiTemp = lboSubjects.SelectedItem as AcademicYearItem;
            Telerik.Windows.Controls.RadListBoxItem item = (Telerik.Windows.Controls.RadListBoxItem)lboSubjects.ItemContainerGenerator.ContainerFromItem(lboSubjects.SelectedItem);
            // With no row selected, or the selected row's container not generated (so the
            // unticked subject is not in that row), no grade is cleared.
            if (item == null)
            {
                return;
            }
            ContentPresenter presenter = FindVisualChild<ContentPresenter>(item);
            DataTemplate template = presenter.ContentTemplate;
            CheckBox cbx = (CheckBox)template.FindName("cbxCheckAll", presenter);
            // CheckBox_Unchecked is detached while the grade is cleared, so that clearing it for
            // one unticked subject does not untick all the others; it is attached again
            // afterwards.
            cbx.Unchecked -= CheckBox_Unchecked;
            if (aiTemp != null)
            {
                aiTemp.IsCheck = false;
            }
            cbx.Unchecked += CheckBox_Unchecked;
        }

        private childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
        {
            // Depth-first search in which each child is tested before its descendants; it returns
            // the first match found, or null when there is none.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                    return (childItem)child;
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }


    }
}
