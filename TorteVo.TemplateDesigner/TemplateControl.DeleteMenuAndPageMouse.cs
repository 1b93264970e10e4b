/*
 * Handles deleting a mark label from the template image through the context menu, and the mouse
 * events that create, size and finish new mark labels on the image page. Creation runs in three
 * steps: gridImagePage_MouseDown adds a label at the press point while the work state is
 * CreateMarkPoint, gridImagePage_MouseMove stretches it from that fixed corner, and
 * gridImagePage_MouseLeave either keeps it and attaches its mouse handlers or cancels it when it
 * is too small. All handlers share state through the TemplateControlViewModel in DataContext:
 * CurrentLabel, CurrentWorkState, MouseDownPoint and the sign lists. A press on the image empties
 * every list box, and leaving the image area or deleting a label binds them again.
 */
namespace TorteVo.TemplateDesigner
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    using Telerik.Windows.Controls;
    using TorteVo.TemplateDesigner.ViewModel;
    using TorteVo.Core.ViewModel;
    using TorteVo.Core.Common;
    using TorteVo.Core;
    using Emgu.CV.Structure;
    using Emgu.CV;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// TemplateControl.xaml 的交互逻辑
    /// </summary>
    public partial class TemplateControl : UserControl
    {
        #region 右键菜单操作

        /// <summary>
        /// 删除label
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The label to delete comes from the deleteLabel field; when it is null the method
            // returns before the tool buttons, cursor and list bindings at its end are reset.
            TemplateControlViewModel _tc = this.DataContext as TemplateControlViewModel;

            if (this.deleteLabel == null)
            {
                return;
            }

            // The branches below pick one case by the type of the label's DataContext; a label
            // whose DataContext matches none of them is not removed from the grid, but the reset
            // after the branches still runs.
            _tc.CurrentLabel = deleteLabel;

            if (_tc.CurrentLabel.DataContext is AnchorViewModel)
            {
                AnchorViewModel anchorVM = _tc.CurrentLabel.DataContext as AnchorViewModel;
                if (anchorVM != null)
                {
                    // Setting ItemsSource to null before assigning the same list again makes the
                    // ListBox read the list anew; assigning the same reference alone would not
                    // raise a property change, so the removed anchor could stay visible.
                    _tc.CurrentAnchorSignList.Remove(anchorVM);
                    _tc.AnchorListVisibility = Visibility.Visible;
                    lbxAnchorList.ItemsSource = null;
                    lbxAnchorList.ItemsSource = _tc.CurrentAnchorSignList;
                    _tc.CurrentGrid.Children.Remove(_tc.CurrentLabel);

                    #region 2013-06-09


                    // Once both entries of AnchorSignList (index 0 and 1) are non-null and empty,
                    // the static AddCountTemp goes back to 1; if, say, entry 1 still holds two
                    // anchors, the counter is left as it is.
                    if (_tc.AnchorSignList != null &&
                        _tc.AnchorSignList[0] != null &&
                        _tc.AnchorSignList[1] != null &&
                        _tc.AnchorSignList[0].Count==0&&
                        _tc.AnchorSignList[1].Count==0)
                    {
                        AnchorViewModel.AddCountTemp = 1;
                    }
                    #endregion
                }
            }
            else if (_tc.CurrentLabel.DataContext is SignAreaViewModel)
            {

                SignAreaViewModel signAreaVM = _tc.CurrentLabel.DataContext as SignAreaViewModel;
                if (signAreaVM != null)
                {
                    // Sign area, lack test and violation each keep a single sign, so deleting one
                    // clears the property instead of removing from a list, and the list box stays
                    // empty until it is bound again at the end of the method.
                    _tc.SignAreaSign = null;
                    _tc.CurrentGrid.Children.Remove(_tc.CurrentLabel);
                    lbxSignAreaSignList.ItemsSource = null;
                }
            }
            else if (_tc.CurrentLabel.DataContext is LackTestViewModel)
            {
                LackTestViewModel lackTestVM = _tc.CurrentLabel.DataContext as LackTestViewModel;
                if (lackTestVM != null)
                {
                    _tc.LackTestSign = null;
                    _tc.CurrentGrid.Children.Remove(_tc.CurrentLabel);
                    lbxLackTestList.ItemsSource = null;
                }

            }
            else if (_tc.CurrentLabel.DataContext is ViolationViewModel)
            {
                ViolationViewModel violationVM = _tc.CurrentLabel.DataContext as ViolationViewModel;
                if (violationVM != null)
                {
                    _tc.ViolationSign = null;
                    _tc.CurrentGrid.Children.Remove(_tc.CurrentLabel);
                    lbxViolationList.ItemsSource = null;
                }
            }
            else if (_tc.CurrentLabel.DataContext is AdmissionViewModel)
            {
                AdmissionViewModel admissionVM = _tc.CurrentLabel.DataContext as AdmissionViewModel;
                if (admissionVM != null)
                {
                    // Admission marks own item labels; each item's LabelControl is removed from
                    // the grid as well so none stays drawn without its parent, though
                    // AdmissionItemList itself is not emptied.
                    _tc.AdmissionSignList.Remove(admissionVM);
                    _tc.AdmissionListVisibility = Visibility.Visible;
                    lbxAdmissionList.ItemsSource = null;
                    lbxAdmissionList.ItemsSource = _tc.AdmissionSignList;
                    _tc.CurrentGrid.Children.Remove(_tc.CurrentLabel);
                    foreach (var item in admissionVM.AdmissionItemList)
                    {
                        _tc.CurrentGrid.Children.Remove(item.LabelControl);
                    }
                    #region 2013-06-09


                    // Only the flat AdmissionSignList is checked here; when its count reaches 0
                    // the static AddCountTemp returns to 1.
                    if (_tc.AdmissionSignList != null &&
                        _tc.AdmissionSignList.Count == 0)
                    {
                        AdmissionViewModel.AddCountTemp = 1;
                    }
                    #endregion
                }
            }
            else if (_tc.CurrentLabel.DataContext is ObjectViewModel)
            {
                ObjectViewModel objectVM = _tc.CurrentLabel.DataContext as ObjectViewModel;
                if (objectVM != null)
                {
                    // The object is removed from CurrentObjectSignList, and its item labels from
                    // the grid in the loop below, as for admissions.
                    _tc.CurrentObjectSignList.Remove(objectVM);
                    _tc.ObjectListVisibility = Visibility.Visible;
                    lbxObjectList.ItemsSource = null;
                    lbxObjectList.ItemsSource = _tc.CurrentObjectSignList;
                    _tc.CurrentGrid.Children.Remove(_tc.CurrentLabel);
                    foreach (var item in objectVM.ObjectItemList)
                    {
                        _tc.CurrentGrid.Children.Remove(item.LabelControl);
                    }
                    #region 2013-06-09


                    // The counter reset looks at both entries of ObjectSignList rather than at
                    // CurrentObjectSignList, and happens only when both are non-null and empty.
                    if (_tc.ObjectSignList != null &&
                        _tc.ObjectSignList[0] != null &&
                        _tc.ObjectSignList[1] != null &&
                        _tc.ObjectSignList[0].Count == 0&&
                        _tc.ObjectSignList[1].Count == 0)
                    {
                        ObjectViewModel.AddCountTemp = 1;
                    }
                    #endregion
                }

            }
            else if (_tc.CurrentLabel.DataContext is SubjectViewModel)
            {
                SubjectViewModel subjectVM = _tc.CurrentLabel.DataContext as SubjectViewModel;
                if (subjectVM != null)
                {
                    // Subject marks have no item labels, so only the subject's own label leaves
                    // the grid.
                    _tc.CurrentSubjectSignList.Remove(subjectVM);
                    _tc.SubjectListVisibility = Visibility.Visible;
                    lbxSubjectList.ItemsSource = null;
                    lbxSubjectList.ItemsSource = _tc.CurrentSubjectSignList;
                    _tc.CurrentGrid.Children.Remove(_tc.CurrentLabel);

                    #region 2013-06-09

                    // Same two-entry test as for anchors and objects, here on SubjectSignList.
                    if (_tc.SubjectSignList != null &&
                        _tc.SubjectSignList[0] != null &&
                        _tc.SubjectSignList[1] != null &&
                        _tc.SubjectSignList[0].Count == 0&&
                        _tc.SubjectSignList[1].Count == 0)
                    {
                        SubjectViewModel.AddCountTemp = 1;
                    }
                    #endregion
                }
            }

            // Whatever kind was deleted, the designer returns to idle: all tool toggles unchecked,
            // Arrow cursor, mark type and work state Default, so any half-started creation is
            // dropped.
            _tc.CurrentItemLabel = null;
            btnAnchorPoint.IsChecked = false;
            btnLackTest.IsChecked = false;
            btnViolation.IsChecked = false;
            btnAdmission.IsChecked = false;
            btnSignAreaPoint.IsChecked = false;
            btnObject.IsChecked = false;
            btnSubject.IsChecked = false;
            this.Cursor = Cursors.Arrow;
            _tc.CurrentMarkPointType = TemplateControlViewModel.MarkPointType.Default;
            _tc.CurrentWorkState = TemplateControlViewModel.WorkState.Default;
            _tc.AnchorListVisibility = Visibility.Visible;
            _tc.AdmissionListVisibility = Visibility.Visible;
            _tc.ObjectListVisibility = Visibility.Visible;
            _tc.SubjectListVisibility = Visibility.Visible;
            // Every list box is bound again, including those emptied in the branches above, so
            // each shows its current view model list.
            lbxAnchorList.ItemsSource = null;
            lbxAnchorList.ItemsSource = _tc.CurrentAnchorSignList;
            lbxAdmissionList.ItemsSource = null;
            lbxAdmissionList.ItemsSource = _tc.AdmissionSignList;
            lbxSignAreaSignList.ItemsSource = null;
            lbxSignAreaSignList.ItemsSource = _tc.SignAreaSignList;
            lbxLackTestList.ItemsSource = null;
            lbxLackTestList.ItemsSource = _tc.LackTestSignList;
            lbxViolationList.ItemsSource = null;
            lbxViolationList.ItemsSource = _tc.ViolationSignList;
            lbxObjectList.ItemsSource = null;
            lbxObjectList.ItemsSource = _tc.CurrentObjectSignList;
            lbxSubjectList.ItemsSource = null;
            lbxSubjectList.ItemsSource = _tc.CurrentSubjectSignList;

            // The main configuration panel is shown and the three sign property panels are
            // collapsed, the same layout a click on the image produces.
            this.gridmainConfig.Visibility = Visibility.Visible;
            this.gridNormalSign.Visibility = Visibility.Collapsed;
            this.gridObjectSign.Visibility = Visibility.Collapsed;
            this.gridSubjectSign.Visibility = Visibility.Collapsed;
        }

        #endregion

        #region 标识点操作

        private void gridImagePage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Every list box loses its selection and its source on any press on the image page,
            // even before the view model check below; gridImagePage_MouseLeave binds them again.
            this.lbxAnchorList.SelectedItem = null;
            lbxAnchorList.ItemsSource = null;

            this.lbxAdmissionList.SelectedItem = null;
            lbxAdmissionList.ItemsSource = null;

            this.lbxObjectList.SelectedItem = null;
            lbxObjectList.ItemsSource = null;

            this.lbxSubjectList.SelectedItem = null;
            lbxSubjectList.ItemsSource = null;

            this.lbxSignAreaSignList.SelectedItem = null;
            lbxSignAreaSignList.ItemsSource = null;

            this.lbxLackTestList.SelectedItem = null;
            lbxLackTestList.ItemsSource = null;

            this.lbxViolationList.SelectedItem = null;
            lbxViolationList.ItemsSource = null;


            TemplateControlViewModel _tc = this.DataContext as TemplateControlViewModel;

            if (_tc == null)
            {
                return;
            }
            // CurrentLabel is cleared on every press, so a label chosen earlier is no longer
            // current; outside the creation case below it stays null.
            _tc.CurrentLabel = null;

            // A new label is created only while a mark tool is chosen (CreateMarkPoint) and the left
            // button is pressed. Its starting corner is the pointer position relative to CurrentGrid.
            if ((_tc.CurrentWorkState == TemplateControlViewModel.WorkState.CreateMarkPoint) && (e.LeftButton == MouseButtonState.Pressed))
            {
                // MouseDownPoint is kept because gridImagePage_MouseMove measures the new label
                // from it; the label is added to CurrentGrid at once so it is visible while it
                // grows.
                _tc.MouseDownPoint = Mouse.GetPosition(_tc.CurrentGrid);
                _tc.CurrentLabel = LabelFactory.CreatLabel(_tc, TemplateControlVMList, _tc.MouseDownPoint);
                _tc.CurrentGrid.Children.Add(_tc.CurrentLabel);

            }

            #region 配置标签归位

            // Restores the main configuration panel and hides the sign property panels, as after a
            // deletion.
            this.gridmainConfig.Visibility = Visibility.Visible;
            this.gridNormalSign.Visibility = Visibility.Collapsed;
            this.gridObjectSign.Visibility = Visibility.Collapsed;
            this.gridSubjectSign.Visibility = Visibility.Collapsed;

            // Every Label on the grid, the new one included, gets a Transparent background, which
            // drops any highlight; children that are not Labels are skipped.
            foreach (var item in _tc.CurrentGrid.Children)
            {
                if (item is Label)
                {
                    (item as Label).Background = Brushes.Transparent;
                }
            }

            #endregion


        }


        /// <summary>
        /// 到达线条上的标识点客户区，改变鼠标形状
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gridImagePage_MouseEnter(object sender, MouseEventArgs e)
        {
            TemplateControlViewModel _tc = this.DataContext as TemplateControlViewModel;

            if (_tc == null)
            {
                return;
            }
            // Cross in Default state, Arrow in any other state except ResizeMarkPoint, where the
            // cursor is left unchanged.
            if (_tc.CurrentWorkState == TemplateControlViewModel.WorkState.Default)
            {
                this.Cursor = Cursors.Cross;
            }
            else if (_tc.CurrentWorkState != TemplateControlViewModel.WorkState.ResizeMarkPoint)
            {
                this.Cursor = Cursors.Arrow;
            }

        }

        private void gridImagePage_MouseLeave(object sender, MouseEventArgs e)
        {
            // The cursor is set to Arrow on leaving even when there is no view model.
            this.Cursor = Cursors.Arrow;
            TemplateControlViewModel _tc = this.DataContext as TemplateControlViewModel;

            if (_tc == null)
            {
                return;
            }

            // Leaving the image finishes a label still being drawn. Both sides are divided by the
            // static MarkPointViewModel.scale and must exceed 10: with scale 0.5 a 6×8 label
            // counts as 12×16 and is kept, while a 4×30 label counts as 8 wide and is cancelled.
            if (_tc.CurrentWorkState == TemplateControlViewModel.WorkState.CreateMarkPoint && _tc.CurrentLabel != null)
            {
                if (_tc.CurrentLabel.Width / MarkPointViewModel.scale > 10 && _tc.CurrentLabel.Height / MarkPointViewModel.scale > 10)
                {
                    _tc.CurrentWorkState = TemplateControlViewModel.WorkState.Default;
                    if (_tc.CurrentLabel.DataContext is ObjectViewModel)
                    {
                        // Each handler is removed before it is added so the label ends up with one
                        // subscription even if this code runs for it again; removing a handler
                        // that is not attached does nothing.
                        _tc.CurrentLabel.MouseDown -= ObjectLabel_MouseDown;
                        _tc.CurrentLabel.MouseMove -= ObjectLabel_MouseMove;
                        _tc.CurrentLabel.MouseDown += ObjectLabel_MouseDown;
                        _tc.CurrentLabel.MouseMove += ObjectLabel_MouseMove;
                    }
                    else if (_tc.CurrentLabel.DataContext is AdmissionViewModel)
                    {
                        _tc.CurrentLabel.MouseDown -= AdmissionLabel_MouseDown;
                        _tc.CurrentLabel.MouseMove -= AdmissionLabel_MouseMove;
                        _tc.CurrentLabel.MouseDown += AdmissionLabel_MouseDown;
                        _tc.CurrentLabel.MouseMove += AdmissionLabel_MouseMove;
                    }
                    else if (_tc.CurrentLabel.DataContext is SubjectViewModel)
                    {
                        // Subject labels pair SubjectLabel_MouseDown with the shared
                        // NormalLabel_MouseMove.
                        _tc.CurrentLabel.MouseDown -= SubjectLabel_MouseDown;
                        _tc.CurrentLabel.MouseMove -= NormalLabel_MouseMove;
                        _tc.CurrentLabel.MouseDown += SubjectLabel_MouseDown;
                        _tc.CurrentLabel.MouseMove += NormalLabel_MouseMove;
                    }
                    else
                    {
                        // Every other kind of label gets the normal pair of handlers.
                        _tc.CurrentLabel.MouseDown -= NormalLabel_MouseDown;
                        _tc.CurrentLabel.MouseMove -= NormalLabel_MouseMove;
                        _tc.CurrentLabel.MouseDown += NormalLabel_MouseDown;
                        _tc.CurrentLabel.MouseMove += NormalLabel_MouseMove;
                    }

                    // Clearing CurrentLabel marks the creation as finished, so the early return in
                    // imagePage_MouseMove stops applying.
                    _tc.CurrentLabel = null;

                    // With the label kept, the creation tools are released so the next press does
                    // not start another label.
                    btnAnchorPoint.IsChecked = false;
                    btnLackTest.IsChecked = false;
                    btnViolation.IsChecked = false;
                    btnAdmission.IsChecked = false;
                    btnObject.IsChecked = false;
                    btnSubject.IsChecked = false;
                    this.Cursor = Cursors.Arrow;
                    _tc.CurrentMarkPointType = TemplateControlViewModel.MarkPointType.Default;
                }
                else
                {
                    // A label too small in either direction is given to CancelCreat on the view
                    // model instead of being kept.
                    _tc.CancelCreat();
                }
            }

            // Binds again the list boxes that gridImagePage_MouseDown emptied; here the source is
            // assigned without nulling it first.
            _tc.AnchorListVisibility = Visibility.Visible;
            lbxAnchorList.ItemsSource = _tc.CurrentAnchorSignList;
            _tc.AdmissionListVisibility = Visibility.Visible;
            lbxAdmissionList.ItemsSource = _tc.AdmissionSignList;
            lbxSignAreaSignList.ItemsSource = _tc.SignAreaSignList;
            lbxLackTestList.ItemsSource = _tc.LackTestSignList;
            lbxViolationList.ItemsSource = _tc.ViolationSignList;
            _tc.ObjectListVisibility = Visibility.Visible;
            lbxObjectList.ItemsSource = _tc.CurrentObjectSignList;
            _tc.SubjectListVisibility = Visibility.Visible;
            lbxSubjectList.ItemsSource = _tc.CurrentSubjectSignList;
        }

        #endregion

        #region 画图区域相关事件

        /// <summary>
        /// 画图区域鼠标移动时改变当前标识、设置标识指针&&标识点交给每一个鼠标的状态。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void imagePage_MouseMove(object sender, MouseEventArgs e)
        {
            // Reacts only to a left-button drag without the right button. A drag while a new label
            // is being made (CreateMarkPoint) is left to gridImagePage_MouseMove.
            TemplateControlViewModel _tc = this.DataContext as TemplateControlViewModel;

            if (e.LeftButton == MouseButtonState.Pressed && _tc != null && e.RightButton!=MouseButtonState.Pressed)
            {
                // Returning here leaves CurrentWorkState unchanged while the new label is still
                // being stretched.
                if (_tc.CurrentLabel != null && _tc.CurrentWorkState == TemplateControlViewModel.WorkState.CreateMarkPoint)
                {
                    return;
                }
                else if (_tc.CurrentWorkState == TemplateControlViewModel.WorkState.CreateItemMarkPoint)
                {
                    // A drag in CreateItemMarkPoint state cancels the item creation and puts every
                    // tool and the cursor back to idle before returning.
                    _tc.CancelCreat();
                    btnAnchorPoint.IsChecked = false;
                    btnLackTest.IsChecked = false;
                    btnViolation.IsChecked = false;
                    btnAdmission.IsChecked = false;
                    btnObject.IsChecked = false;
                    btnSubject.IsChecked = false;
                    this.Cursor = Cursors.Arrow;
                    _tc.CurrentWorkState = TemplateControlViewModel.WorkState.Default;
                    _tc.CurrentMarkPointType = TemplateControlViewModel.MarkPointType.Default;
                    return;
                }
                else if (_tc.CurrentLabel != null && _tc.CurrentWorkState != TemplateControlViewModel.WorkState.ResizeMarkPoint)
                {
                    // Any other left drag with a current label, outside resizing, drops the work
                    // state to Default; with no current label nothing changes.
                    _tc.CurrentWorkState = TemplateControlViewModel.WorkState.Default;
                }
            }
        }

        /// <summary>
        /// Grows the label that gridImagePage_MouseDown has just created while the left button is
        /// held. The press point is the fixed corner, as for the item labels, and the unscaled
        /// geometry follows, so the mark is saved where it is drawn.
        /// </summary>
        private void gridImagePage_MouseMove(object sender, MouseEventArgs e)
        {
            TemplateControlViewModel _tc = this.DataContext as TemplateControlViewModel;
            // Stretching needs a view model, a label in progress, CreateMarkPoint state and a held
            // left button; any other move is ignored.
            if (_tc == null || _tc.CurrentLabel == null || _tc.CurrentWorkState != TemplateControlViewModel.WorkState.CreateMarkPoint || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            Point pos = Mouse.GetPosition(_tc.CurrentGrid);
            // Taking the smaller coordinate lets the label be drawn in any direction: press at
            // (100,50) and pointer at (60,80) give margin (60,50), width 40 and height 30.
            _tc.CurrentLabel.Margin = new Thickness(System.Math.Min(pos.X, _tc.MouseDownPoint.X), System.Math.Min(pos.Y, _tc.MouseDownPoint.Y), 0, 0);
            _tc.CurrentLabel.Width = System.Math.Abs(pos.X - _tc.MouseDownPoint.X);
            // The sides are absolute differences, so a pointer back on the press point gives 0×0,
            // which fails the size test in gridImagePage_MouseLeave; the displayed margin and size
            // are then handed to SetLabelOriginalMarginAndWH.
            _tc.CurrentLabel.Height = System.Math.Abs(pos.Y - _tc.MouseDownPoint.Y);
            (_tc.CurrentLabel.DataContext as MarkPointViewModel).SetLabelOriginalMarginAndWH(_tc.CurrentLabel.Margin.Left, _tc.CurrentLabel.Margin.Top, _tc.CurrentLabel.Width, _tc.CurrentLabel.Height);
        }
        #endregion
    }
}
