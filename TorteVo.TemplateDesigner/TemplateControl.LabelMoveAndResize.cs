/*
 * Handles mouse input for the labels drawn over a template page image: ending a draw or resize on
 * mouse-up, selecting a label on mouse-down, and moving or resizing it while the left button is
 * held. The view model holds the shared state: CurrentWorkState picks what a mouse event does,
 * CurrentLabel is the label being worked on, and MouseDownPoint, MarkPointPosition and
 * MarkPointZize record where a drag started. While no button is pressed, GetMouseType and
 * ChangeCursor set the cursor from where the pointer sits on the label. NormalLabel_MouseDown then
 * reads that cursor to enter the move or resize state, and NormalLabel_MouseMove applies the drag,
 * through ResizeCurrentLabel when resizing.
 */
namespace TorteVo.TemplateDesigner
{
    using AForge.Imaging;
    using TorteVo.Core;
    using TorteVo.Core.Common;
    using TorteVo.Core.Imaging;
    using TorteVo.Core.ViewModel;
    using TorteVo.TemplateDesigner.ViewModel;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    public partial class TemplateControl : UserControl
    {
        /// <summary>
        /// Ends whichever creation or resize gesture CurrentWorkState names, then resets the
        /// toolbar toggles, the cursor and the state to Default, and rebinds every sign list box.
        /// Every path except the finished subject label reaches that reset, so any mouse-up,
        /// including the end of a move, returns the control to Default.
        /// </summary>
        private void gridImagePage_MouseUp(object sender, MouseButtonEventArgs e)
        {
            TemplateControlViewModel dataContext = this.DataContext as TemplateControlViewModel;
            if ((dataContext.CurrentWorkState == TemplateControlViewModel.WorkState.CreateMarkPoint) && (dataContext.CurrentLabel != null))
            {
                // A new label is kept only if it is more than 10 image pixels wide and high;
                // screen sizes are divided by MarkPointViewModel.scale first. For example, with
                // scale 0.5 a 6-unit-wide label is 12 image pixels and passes. Smaller labels go
                // to CancelCreat in the else branch.
                if (((dataContext.CurrentLabel.Width / MarkPointViewModel.scale) > 10.0) && ((dataContext.CurrentLabel.Height / MarkPointViewModel.scale) > 10.0))
                {
                    dataContext.CurrentWorkState = TemplateControlViewModel.WorkState.Default;
                    if (dataContext.CurrentLabel.DataContext is ObjectViewModel)
                    {
                        // Removing each handler before adding it leaves exactly one subscription,
                        // because removing a delegate that was never added does nothing. Without
                        // the removal, repeated mouse-ups on the same label would stack handlers
                        // and each event would run more than once.
                        dataContext.CurrentLabel.MouseDown -= new MouseButtonEventHandler(this.ObjectLabel_MouseDown);
                        dataContext.CurrentLabel.MouseMove -= new MouseEventHandler(this.ObjectLabel_MouseMove);
                        dataContext.CurrentLabel.MouseDown += new MouseButtonEventHandler(this.ObjectLabel_MouseDown);
                        dataContext.CurrentLabel.MouseMove += new MouseEventHandler(this.ObjectLabel_MouseMove);
                    }
                    else if (dataContext.CurrentLabel.DataContext is AdmissionViewModel)
                    {
                        dataContext.CurrentLabel.MouseDown -= new MouseButtonEventHandler(this.AdmissionLabel_MouseDown);
                        dataContext.CurrentLabel.MouseMove -= new MouseEventHandler(this.AdmissionLabel_MouseMove);
                        dataContext.CurrentLabel.MouseDown += new MouseButtonEventHandler(this.AdmissionLabel_MouseDown);
                        dataContext.CurrentLabel.MouseMove += new MouseEventHandler(this.AdmissionLabel_MouseMove);
                    }
                    else if (dataContext.CurrentLabel.DataContext is SubjectViewModel)
                    {
                        // Subject labels reuse NormalLabel_MouseMove for hover and drag but have
                        // their own mouse-down handler.
                        dataContext.CurrentLabel.MouseDown -= new MouseButtonEventHandler(this.SubjectLabel_MouseDown);
                        dataContext.CurrentLabel.MouseMove -= new MouseEventHandler(this.NormalLabel_MouseMove);
                        dataContext.CurrentLabel.MouseDown += new MouseButtonEventHandler(this.SubjectLabel_MouseDown);
                        dataContext.CurrentLabel.MouseMove += new MouseEventHandler(this.NormalLabel_MouseMove);
                        // This branch does its own reset and shows the subject settings panel
                        // bound to the new label's view model. It then returns early, so the
                        // shared reset below does not run: CurrentItemLabel is not cleared and the
                        // list boxes are not rebound on this path.
                        this.btnAnchorPoint.IsChecked = false;
                        this.btnLackTest.IsChecked = false;
                        this.btnViolation.IsChecked = false;
                        this.btnAdmission.IsChecked = false;
                        this.btnSignAreaPoint.IsChecked = false;
                        this.btnObject.IsChecked = false;
                        this.btnSubject.IsChecked = false;
                        this.Cursor = Cursors.Arrow;
                        dataContext.CurrentMarkPointType = TemplateControlViewModel.MarkPointType.Default;
                        dataContext.CurrentWorkState = TemplateControlViewModel.WorkState.Default;
                        this.gridSubjectSign.DataContext = dataContext.CurrentLabel.DataContext;
                        this.gridmainConfig.Visibility = Visibility.Collapsed;
                        this.gridNormalSign.Visibility = Visibility.Collapsed;
                        this.gridObjectSign.Visibility = Visibility.Collapsed;
                        this.gridSubjectSign.Visibility = Visibility.Visible;
                        return;
                    }
                    else
                    {
                        // Any other label type gets the normal move and resize handlers. Anchor
                        // and sign-area labels are additionally snapped to the shape found in the
                        // image.
                        dataContext.CurrentLabel.MouseDown -= new MouseButtonEventHandler(this.NormalLabel_MouseDown);
                        dataContext.CurrentLabel.MouseMove -= new MouseEventHandler(this.NormalLabel_MouseMove);
                        dataContext.CurrentLabel.MouseDown += new MouseButtonEventHandler(this.NormalLabel_MouseDown);
                        dataContext.CurrentLabel.MouseMove += new MouseEventHandler(this.NormalLabel_MouseMove);
                        if (dataContext.CurrentLabel.DataContext is AnchorViewModel)
                        {
                            // The page image is converted to grayscale for the search. The search
                            // rectangle maps the label from screen units to image pixels by
                            // dividing by scale, and the int cast truncates the result. For
                            // example, with scale 0.5, Margin.Left 100 becomes x 200.
                            System.Drawing.Bitmap grayImage = SelfUnmanagedImage.ConvertToGray(dataContext.PageImageSource, true, false);
                            System.Drawing.Rectangle searchArea = new System.Drawing.Rectangle((int) (dataContext.CurrentLabel.Margin.Left / MarkPointViewModel.scale), (int) (dataContext.CurrentLabel.Margin.Top / MarkPointViewModel.scale), (int) (dataContext.CurrentLabel.Width / MarkPointViewModel.scale), (int) (dataContext.CurrentLabel.Height / MarkPointViewModel.scale));
                            System.Drawing.Rectangle foundArea;
                            List<AForge.IntPoint> corners;
                            // FindAnchorPointManual returns the found box relative to the search
                            // rectangle; the corner points are not used here.
                            if (!this.FindAnchorPointManual(grayImage, searchArea, out foundArea, out corners))
                            {
                                // The grayscale bitmap is disposed on both outcomes of the anchor
                                // search.
                                grayImage.Dispose();
                                MessageBox.Show("寻找定位点失败");
                                // When no anchor is found, the anchor is removed from
                                // CurrentAnchorSignList, its label is taken off the grid, and the
                                // shared static AddCountTemp is decremented. ItemsSource is set to
                                // null here and reassigned to the list at the end of the handler,
                                // which makes the list box show the shortened list.
                                AnchorViewModel anchor = dataContext.CurrentLabel.DataContext as AnchorViewModel;
                                if (anchor != null)
                                {
                                    dataContext.CurrentAnchorSignList.Remove(anchor);
                                    AnchorViewModel.AddCountTemp--;
                                    dataContext.CurrentGrid.Children.Remove(dataContext.CurrentLabel);
                                    this.lbxAnchorList.ItemsSource = null;
                                }
                            }
                            else
                            {
                                grayImage.Dispose();
                                // The found box is converted back to screen units: offset inside
                                // the search area plus the search origin, times scale. For
                                // example, searchArea.X 200 and foundArea.X 15 at scale 0.5 give a
                                // left margin of 107.5.
                                dataContext.CurrentLabel.Margin = new Thickness((searchArea.X + foundArea.X) * MarkPointViewModel.scale, (searchArea.Y + foundArea.Y) * MarkPointViewModel.scale, 0.0, 0.0);
                                dataContext.CurrentLabel.Width = foundArea.Width * MarkPointViewModel.scale;
                                dataContext.CurrentLabel.Height = foundArea.Height * MarkPointViewModel.scale;
                                MarkPointViewModel markPoint = dataContext.CurrentLabel.DataContext as MarkPointViewModel;
                                if (markPoint != null)
                                {
                                    // Passes the snapped margin and size to the view model, so it
                                    // holds the label's geometry after the snap rather than the
                                    // hand-drawn box.
                                    markPoint.SetLabelOriginalMarginAndWH(dataContext.CurrentLabel.Margin.Left, dataContext.CurrentLabel.Margin.Top, dataContext.CurrentLabel.Width, dataContext.CurrentLabel.Height);
                                }
                            }
                        }
                        else if (dataContext.CurrentLabel.DataContext is SignAreaViewModel)
                        {
                            System.Drawing.Bitmap grayImage = SelfUnmanagedImage.ConvertToGray(dataContext.PageImageSource, true, false);
                            System.Drawing.Rectangle searchArea = new System.Drawing.Rectangle((int) (dataContext.CurrentLabel.Margin.Left / MarkPointViewModel.scale), (int) (dataContext.CurrentLabel.Margin.Top / MarkPointViewModel.scale), (int) (dataContext.CurrentLabel.Width / MarkPointViewModel.scale), (int) (dataContext.CurrentLabel.Height / MarkPointViewModel.scale));
                            System.Drawing.Rectangle foundArea;
                            List<AForge.IntPoint> corners;
                            // Same search as for anchors. On failure the single SignAreaSign is
                            // cleared rather than removed from a list.
                            if (!this.FindAnchorPointManual(grayImage, searchArea, out foundArea, out corners))
                            {
                                MessageBox.Show("寻找标识区失败");
                                SignAreaViewModel signArea = dataContext.CurrentLabel.DataContext as SignAreaViewModel;
                                if (signArea != null)
                                {
                                    dataContext.SignAreaSign = null;
                                    dataContext.CurrentGrid.Children.Remove(dataContext.CurrentLabel);
                                    this.lbxSignAreaSignList.ItemsSource = null;
                                }
                            }
                            else
                            {
                                // Same image-to-screen mapping as the anchor case: (search origin
                                // + found offset) times scale.
                                dataContext.CurrentLabel.Margin = new Thickness((searchArea.X + foundArea.X) * MarkPointViewModel.scale, (searchArea.Y + foundArea.Y) * MarkPointViewModel.scale, 0.0, 0.0);
                                dataContext.CurrentLabel.Width = foundArea.Width * MarkPointViewModel.scale;
                                dataContext.CurrentLabel.Height = foundArea.Height * MarkPointViewModel.scale;
                                MarkPointViewModel markPoint = dataContext.CurrentLabel.DataContext as MarkPointViewModel;
                                if (markPoint != null)
                                {
                                    markPoint.SetLabelOriginalMarginAndWH(dataContext.CurrentLabel.Margin.Left, dataContext.CurrentLabel.Margin.Top, dataContext.CurrentLabel.Width, dataContext.CurrentLabel.Height);
                                }
                            }
                        }
                    }
                }
                else
                {
                    dataContext.CancelCreat();
                }
            }
            else if ((dataContext.CurrentWorkState == TemplateControlViewModel.WorkState.ResizeMarkPoint) && (dataContext.CurrentLabel != null))
            {
                // Unlike creation, this threshold compares the label's screen Width and Height
                // directly with 10, without dividing by scale.
                if ((dataContext.CurrentLabel.Width < 10.0) || (dataContext.CurrentLabel.Height < 10.0))
                {
                    dataContext.CancelCreat();
                }
                this.Cursor = Cursors.Arrow;
                dataContext.CurrentMarkPointType = TemplateControlViewModel.MarkPointType.Default;
                dataContext.CurrentWorkState = TemplateControlViewModel.WorkState.Default;
            }
            else if ((dataContext.CurrentWorkState == TemplateControlViewModel.WorkState.CreateItemMarkPoint) && (dataContext.CurrentLabel != null) && (dataContext.CurrentItemLabel != null))
            {
                // Item labels are drawn inside an existing label and use the same
                // more-than-10-image-pixels rule as top-level labels.
                if (((dataContext.CurrentItemLabel.Width / MarkPointViewModel.scale) > 10.0) && ((dataContext.CurrentItemLabel.Height / MarkPointViewModel.scale) > 10.0))
                {
                    // Drawing has finished, so the item label stops following the mouse before the
                    // matching identify routine runs for object or admission items.
                    dataContext.CurrentItemLabel.MouseMove -= new MouseEventHandler(this.CurrentItemLabel_MouseMove);
                    if (dataContext.CurrentItemLabel.DataContext is ObjectItemViewModel)
                    {
                        this.BoxCHooseIdentify();
                    }
                    else if (dataContext.CurrentItemLabel.DataContext is AdmissionItemViewModel)
                    {
                        this.BoxAdminIdentify();
                    }
                }
                else
                {
                    dataContext.CancelCreat();
                }
            }
            // Shared reset, reached on every path except the subject early return.
            // CurrentItemLabel is cleared even when no item gesture was active.
            dataContext.CurrentItemLabel = null;
            this.btnAnchorPoint.IsChecked = false;
            this.btnLackTest.IsChecked = false;
            this.btnViolation.IsChecked = false;
            this.btnAdmission.IsChecked = false;
            this.btnSignAreaPoint.IsChecked = false;
            this.btnObject.IsChecked = false;
            this.btnSubject.IsChecked = false;
            this.Cursor = Cursors.Arrow;
            dataContext.CurrentMarkPointType = TemplateControlViewModel.MarkPointType.Default;
            dataContext.CurrentWorkState = TemplateControlViewModel.WorkState.Default;
            dataContext.AnchorListVisibility = Visibility.Visible;
            // Reassigning ItemsSource rebinds each list box. It also restores the anchor and
            // sign-area lists that were set to null when a search failed.
            this.lbxAnchorList.ItemsSource = dataContext.CurrentAnchorSignList;
            dataContext.AdmissionListVisibility = Visibility.Visible;
            this.lbxAdmissionList.ItemsSource = dataContext.AdmissionSignList;
            this.lbxSignAreaSignList.ItemsSource = dataContext.SignAreaSignList;
            this.lbxLackTestList.ItemsSource = dataContext.LackTestSignList;
            this.lbxViolationList.ItemsSource = dataContext.ViolationSignList;
            dataContext.ObjectListVisibility = Visibility.Visible;
            this.lbxObjectList.ItemsSource = dataContext.CurrentObjectSignList;
            dataContext.SubjectListVisibility = Visibility.Visible;
            this.lbxSubjectList.ItemsSource = dataContext.CurrentSubjectSignList;
        }

        /// <summary>
        /// Selects the clicked label and, on a left press, records the drag baseline and picks move
        /// or resize from the cursor that NormalLabel_MouseMove set while hovering.
        /// </summary>
        public void NormalLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            TemplateControlViewModel dataContext = this.DataContext as TemplateControlViewModel;
            dataContext.CurrentLabel = sender as Label;
            if (dataContext.CurrentLabel != null)
            {
                // Clears the background of every other label on the grid, leaving only the
                // selected label's background as it was.
                foreach (object child in dataContext.CurrentGrid.Children)
                {
                    if ((child is Label) && (((Label) child) != dataContext.CurrentLabel))
                    {
                        ((Label) child).Background = Brushes.Transparent;
                    }
                }
                MarkPointViewModel viewModel = dataContext.CurrentLabel.DataContext as MarkPointViewModel;
                // Binds the normal settings panel to the selected label's view model. The panel
                // switch at the end shows that panel and hides the others.
                this.gridNormalSign.DataContext = viewModel;
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // Drag math in NormalLabel_MouseMove and ResizeCurrentLabel uses these three
                    // values: the press point, the margin at press time and the size at press
                    // time. New geometry is computed from this baseline, not from the previous
                    // mouse event, so small per-event steps do not add up into drift.
                    dataContext.MouseDownPoint = Mouse.GetPosition(dataContext.CurrentGrid);
                    dataContext.MarkPointPosition = new Point(dataContext.CurrentLabel.Margin.Left, dataContext.CurrentLabel.Margin.Top);
                    dataContext.MarkPointZize = new Size(dataContext.CurrentLabel.Width, dataContext.CurrentLabel.Height);
                    // The hover cursor encodes the intent: Hand means move, any resize cursor
                    // means resize, and Arrow leaves the state unchanged so the press only selects
                    // the label.
                    if (this.Cursor == Cursors.Hand)
                    {
                        dataContext.CurrentWorkState = TemplateControlViewModel.WorkState.MoveMarkPoint;
                    }
                    else if (this.Cursor != Cursors.Arrow)
                    {
                        dataContext.CurrentWorkState = TemplateControlViewModel.WorkState.ResizeMarkPoint;
                    }
                }
                this.gridmainConfig.Visibility = Visibility.Collapsed;
                this.gridNormalSign.Visibility = Visibility.Visible;
                this.gridObjectSign.Visibility = Visibility.Collapsed;
                this.gridSubjectSign.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// With the button up in Default state, updates the cursor to match the hover zone. With
        /// the button held, applies the move or resize that NormalLabel_MouseDown started.
        /// </summary>
        public void NormalLabel_MouseMove(object sender, MouseEventArgs e)
        {
            TemplateControlViewModel dataContext = this.DataContext as TemplateControlViewModel;
            if (e.LeftButton == MouseButtonState.Released)
            {
                if (dataContext.CurrentWorkState == TemplateControlViewModel.WorkState.Default)
                {
                    Label useLabel = sender as Label;
                    this.CurrentMouseCursorType = this.GetMouseType(useLabel);
                    this.ChangeCursor();
                }
                else if (dataContext.CurrentWorkState == TemplateControlViewModel.WorkState.CreateMarkPoint)
                {
                    // During creation the hover zones are ignored and the cursor stays an arrow.
                    this.Cursor = Cursors.Arrow;
                }
            }
            else if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point position = Mouse.GetPosition(dataContext.CurrentGrid);
                if (dataContext.CurrentLabel != null)
                {
                    MarkPointViewModel viewModel = dataContext.CurrentLabel.DataContext as MarkPointViewModel;
                    if (dataContext.CurrentWorkState == TemplateControlViewModel.WorkState.MoveMarkPoint)
                    {
                        // New position = press-time margin + mouse offset since press, capped so
                        // the label's right edge stays inside the grid. For example, margin 50,
                        // press at 60, mouse at 90 gives 80. With grid width 500 and label width
                        // 100 the cap is 400. No lower bound is applied here. The value is written
                        // to the view model as a string.
                        viewModel.MarkPointX = Math.Min((dataContext.MarkPointPosition.X + position.X) - dataContext.MouseDownPoint.X, dataContext.CurrentGrid.ActualWidth - viewModel.LabelControl.ActualWidth).ToString();
                        viewModel.MarkPointY = Math.Min((dataContext.MarkPointPosition.Y + position.Y) - dataContext.MouseDownPoint.Y, dataContext.CurrentGrid.ActualHeight - viewModel.LabelControl.ActualHeight).ToString();
                    }
                    else if (dataContext.CurrentWorkState == TemplateControlViewModel.WorkState.ResizeMarkPoint)
                    {
                        // The resize direction comes from CurrentMouseCursorType, which was last
                        // set while hovering before the press.
                        this.ResizeCurrentLabel();
                    }
                }
            }
        }

        /// <summary>
        /// Classifies the pointer position on a label into a corner, an edge or the interior. A
        /// zone needs the pointer within 10 units of that side and also within the outer third of
        /// the label along that axis. For example, on a label 24 wide the third is 8, so the left
        /// zone is effectively 8 units. Corners are tested before edges, so a point near both a
        /// left and a top side reports LeftTop. A missing view model or label returns Mouse_Move,
        /// which ChangeCursor shows as the Hand (move) cursor.
        /// </summary>
        public MouseCursorType GetMouseType(Label useLabel)
        {
            TemplateControlViewModel dataContext = this.DataContext as TemplateControlViewModel;
            if ((dataContext == null) || (useLabel == null))
            {
                return MouseCursorType.Mouse_Move;
            }
            Point position = Mouse.GetPosition(dataContext.CurrentGrid);
            // Top-left corner: near both the left and top sides and inside the left third. The
            // top-third check is applied in the nested test.
            if (((position.X - useLabel.Margin.Left) < 10.0) && (((position.Y - useLabel.Margin.Top) < 10.0) && ((position.X - useLabel.Margin.Left) < (useLabel.Width / 3.0))))
            {
                if ((position.Y - useLabel.Margin.Top) < (useLabel.Height / 3.0))
                {
                    return MouseCursorType.Mouse_LeftTop;
                }
            }
            // Bottom-right corner: within 10 of both the right and bottom sides and past two
            // thirds of the width and height. For example, Left 100, Width 60 puts the right third
            // beyond x 140.
            if(((((useLabel.Margin.Left + useLabel.Width) - position.X) < 10.0) && (((useLabel.Margin.Top + useLabel.Height) - position.Y) < 10.0)) && ((position.X > (useLabel.Margin.Left + ((useLabel.Width / 3.0) * 2.0))) && (position.Y > (useLabel.Margin.Top + ((useLabel.Height / 3.0) * 2.0)))))
            {
                return MouseCursorType.Mouse_RightBottom;
            }
            if((((useLabel.Margin.Left + useLabel.Width) - position.X) < 10.0) && ((position.Y - useLabel.Margin.Top) < 10.0))
            {
                if((position.X > (useLabel.Margin.Left + ((useLabel.Width / 3.0) * 2.0))) && ((position.Y - useLabel.Margin.Top) < (useLabel.Height / 3.0)))
                {
                    return MouseCursorType.Mouse_RightTop;
                }
            }
            if(((position.X - useLabel.Margin.Left) < 10.0) && (((useLabel.Margin.Top + useLabel.Height) - position.Y) < 10.0) && ((position.X - useLabel.Margin.Left) < (useLabel.Width / 3.0)))
            {
                if(position.Y > (useLabel.Margin.Top + ((useLabel.Height / 3.0) * 2.0)))
                {
                    return MouseCursorType.Mouse_LeftBottom;
                }
            }
            // Edge tests run only after all four corners have failed, so these cover points near
            // exactly one side.
            if(((position.X - useLabel.Margin.Left) < 10.0) && ((position.X - useLabel.Margin.Left) < (useLabel.Width / 3.0)))
            {
                return MouseCursorType.Mouse_Left;
            }
            if((((useLabel.Margin.Left + useLabel.Width) - position.X) < 10.0) && (position.X > (useLabel.Margin.Left + ((useLabel.Width / 3.0) * 2.0))))
            {
                return MouseCursorType.Mouse_Right;
            }
            if(((position.Y - useLabel.Margin.Top) < 10.0) && ((position.Y - useLabel.Margin.Top) < (useLabel.Height / 3.0)))
            {
                return MouseCursorType.Mouse_Top;
            }
            if((((useLabel.Margin.Top + useLabel.Height) - position.Y) < 10.0) && (position.Y > (useLabel.Margin.Top + ((useLabel.Height / 3.0) * 2.0))))
            {
                return MouseCursorType.Mouse_Bottom;
            }
            // Any point not near a side counts as the interior and means move.
            return MouseCursorType.Mouse_Move;
        }

        /// <summary>
        /// Maps the zone to a cursor: the diagonal cursors for opposite corner pairs, horizontal or
        /// vertical cursors for the side edges, and Hand for the interior. NormalLabel_MouseDown
        /// compares against Hand and Arrow, so this mapping decides between move and resize.
        /// </summary>
        private void ChangeCursor()
        {
            if((this.CurrentMouseCursorType == MouseCursorType.Mouse_LeftTop) || (this.CurrentMouseCursorType == MouseCursorType.Mouse_RightBottom))
            {
                this.Cursor = Cursors.SizeNWSE;
            }
            else if((this.CurrentMouseCursorType == MouseCursorType.Mouse_RightTop) || (this.CurrentMouseCursorType == MouseCursorType.Mouse_LeftBottom))
            {
                this.Cursor = Cursors.SizeNESW;
            }
            else if((this.CurrentMouseCursorType == MouseCursorType.Mouse_Left) || (this.CurrentMouseCursorType == MouseCursorType.Mouse_Right))
            {
                this.Cursor = Cursors.SizeWE;
            }
            else if((this.CurrentMouseCursorType == MouseCursorType.Mouse_Top) || (this.CurrentMouseCursorType == MouseCursorType.Mouse_Bottom))
            {
                this.Cursor = Cursors.SizeNS;
            }
            else
            {
                this.Cursor = Cursors.Hand;
            }
        }

        public void ResizeCurrentLabel()
        {
            TemplateControlViewModel model = this.DataContext as TemplateControlViewModel;
            if(model != null)
            {
                MarkPointViewModel viewModel = model.CurrentLabel.DataContext as MarkPointViewModel;
                Point position = Mouse.GetPosition(model.CurrentGrid);
                // Right and bottom margins stay 0; only Left and Top are set per case, copying the
                // current value for an axis that is not changing.
                Thickness thickness = new Thickness(0.0, 0.0, 0.0, 0.0);
                if(this.CurrentMouseCursorType == MouseCursorType.Mouse_LeftTop)
                {
                    // Top-left drag example: margin (100,80), size (60,40), press (102,82), mouse
                    // (92,77). The result is left 90, top 75, width 60-92+102=70 and height
                    // 40-77+82=45. The margin is floored at 0; the size is not adjusted by that
                    // floor.
                    thickness.Left = Math.Max((model.MarkPointPosition.X + position.X) - model.MouseDownPoint.X, 0.0);
                    thickness.Top = Math.Max((model.MarkPointPosition.Y + position.Y) - model.MouseDownPoint.Y, 0.0);
                    viewModel.LabelControl.Margin = thickness;
                    viewModel.MarkPointWidth = ((model.MarkPointZize.Width - position.X) + model.MouseDownPoint.X).ToString();
                    viewModel.MarkPointHeight = ((model.MarkPointZize.Height - position.Y) + model.MouseDownPoint.Y).ToString();
                }
                else if(this.CurrentMouseCursorType == MouseCursorType.Mouse_RightBottom)
                {
                    // Only the size changes. The cap is the grid size minus the current margin, so
                    // the right and bottom edges cannot pass the grid.
                    viewModel.MarkPointWidth = Math.Min((model.MarkPointZize.Width + position.X) - model.MouseDownPoint.X, model.CurrentGrid.ActualWidth - viewModel.LabelControl.Margin.Left).ToString();
                    viewModel.MarkPointHeight = Math.Min((model.MarkPointZize.Height + position.Y) - model.MouseDownPoint.Y, model.CurrentGrid.ActualHeight - viewModel.LabelControl.Margin.Top).ToString();
                }
                else if(this.CurrentMouseCursorType == MouseCursorType.Mouse_RightTop)
                {
                    // Top-right: keeps the current left margin, moves the top edge with the mouse,
                    // and grows width to the right, capped at the grid edge.
                    thickness.Left = viewModel.LabelControl.Margin.Left;
                    thickness.Top = Math.Max((model.MarkPointPosition.Y + position.Y) - model.MouseDownPoint.Y, 0.0);
                    viewModel.LabelControl.Margin = thickness;
                    viewModel.MarkPointWidth = Math.Min((model.MarkPointZize.Width + position.X) - model.MouseDownPoint.X, model.CurrentGrid.ActualWidth - viewModel.LabelControl.Margin.Left).ToString();
                    viewModel.MarkPointHeight = ((model.MarkPointZize.Height - position.Y) + model.MouseDownPoint.Y).ToString();
                }
                else if(this.CurrentMouseCursorType == MouseCursorType.Mouse_LeftBottom)
                {
                    // Bottom-left: mirror of top-right. The left edge moves with the mouse and the
                    // height grows downward with the grid cap.
                    thickness.Left = Math.Max((model.MarkPointPosition.X + position.X) - model.MouseDownPoint.X, 0.0);
                    thickness.Top = viewModel.LabelControl.Margin.Top;
                    viewModel.LabelControl.Margin = thickness;
                    viewModel.MarkPointWidth = ((model.MarkPointZize.Width - position.X) + model.MouseDownPoint.X).ToString();
                    viewModel.MarkPointHeight = Math.Min((model.MarkPointZize.Height + position.Y) - model.MouseDownPoint.Y, model.CurrentGrid.ActualHeight - viewModel.LabelControl.Margin.Top).ToString();
                }
                else if(this.CurrentMouseCursorType == MouseCursorType.Mouse_Left)
                {
                    thickness.Left = Math.Max((model.MarkPointPosition.X + position.X) - model.MouseDownPoint.X, 0.0);
                    thickness.Top = viewModel.LabelControl.Margin.Top;
                    viewModel.LabelControl.Margin = thickness;
                    viewModel.MarkPointWidth = ((model.MarkPointZize.Width - position.X) + model.MouseDownPoint.X).ToString();
                }
                else if(this.CurrentMouseCursorType == MouseCursorType.Mouse_Right)
                {
                    viewModel.MarkPointWidth = Math.Min((model.MarkPointZize.Width + position.X) - model.MouseDownPoint.X, model.CurrentGrid.ActualWidth - viewModel.LabelControl.Margin.Left).ToString();
                }
                else if(this.CurrentMouseCursorType == MouseCursorType.Mouse_Top)
                {
                    thickness.Left = viewModel.LabelControl.Margin.Left;
                    thickness.Top = Math.Max((model.MarkPointPosition.Y + position.Y) - model.MouseDownPoint.Y, 0.0);
                    viewModel.LabelControl.Margin = thickness;
                    viewModel.MarkPointHeight = ((model.MarkPointZize.Height - position.Y) + model.MouseDownPoint.Y).ToString();
                }
                else if(this.CurrentMouseCursorType == MouseCursorType.Mouse_Bottom)
                {
                    viewModel.MarkPointHeight = Math.Min((model.MarkPointZize.Height + position.Y) - model.MouseDownPoint.Y, model.CurrentGrid.ActualHeight - viewModel.LabelControl.Margin.Top).ToString();
                }
                // Records the label's margin and size as they stand after this step, so the view
                // model's stored geometry follows every drag event, not just the final one.
                viewModel.SetLabelOriginalMarginAndWH(viewModel.LabelControl.Margin.Left, viewModel.LabelControl.Margin.Top, viewModel.LabelControl.Width, viewModel.LabelControl.Height);
            }
        }
    }
}
