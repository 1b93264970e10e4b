/*
 * Mouse handlers here let the user place question mark-point labels on a template page image, and
 * two routines send a drawn region to an OCR helper to find answer boxes and turn them into
 * labels. Every handler works through the TemplateControlViewModel in DataContext and its shared
 * state: CurrentLabel, CurrentItemLabel, MouseDownPoint, MarkPointPosition, MarkPointZize and
 * CurrentWorkState. A MouseDown handler records the press and picks a work state from the cursor.
 * The matching MouseMove handler then moves, resizes or rubber-bands a label from those recorded
 * values. BoxCHooseIdentify and BoxAdminIdentify expect CurrentItemLabel to be a box drawn inside
 * a parent label. They crop the parent's original image area and rebuild the child labels from the
 * boxes the helper returns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;
using System.IO;
using TorteVo.TemplateDesigner.ViewModel;
using TorteVo.Core.ViewModel;
using TorteVo.Core.Common;

using Emgu.CV.Structure;
using Emgu.CV.CvEnum;
using AForge.Imaging;
using AForge;
using Rectangle = System.Drawing.Rectangle;
using Image = System.Windows.Controls.Image;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using Brushes = System.Windows.Media.Brushes;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using System.Drawing;
using System.Drawing.Imaging;

namespace TorteVo.TemplateDesigner
{
    /// <summary>
    /// TemplateControl.xaml 的交互逻辑
    /// </summary>
    public partial class TemplateControl : UserControl
    {
        #region 鼠标相应函数
        #region 标记点

        /// <summary>
        /// 主观题标注点标签按下鼠标响应函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void SubjectLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The pressed label becomes the shared CurrentLabel, so later MouseMove calls compare
            // against it and act on it.
            TemplateControlViewModel model = this.DataContext as TemplateControlViewModel;
            model.CurrentLabel = sender as Label;
            // The handler stops here when the sender is not a Label, so in that case no panel is
            // switched.
            if (model.CurrentLabel == null)
            {
                return;
            }
            //将其他标签变背景透明
            List<Label> otherLabels = model.CurrentGrid.Children.OfType<Label>().Where(m => m != model.CurrentLabel).ToList();
            //正常的foreach方法中，循环入口的collection是不允许一变更的，遍历图层
            foreach (Label l in otherLabels)
            {
                // The pressed label's own background is left untouched, so only it can keep a
                // highlight.
                l.Background = Brushes.Transparent;
            }
            //获取当前标注点的ViewModle
            MarkPointViewModel viewModel = model.CurrentLabel.DataContext as MarkPointViewModel;
            //隐藏图片删除按钮
            viewModel.IsClearButtonVisible = Visibility.Collapsed;
            // The subject panel is bound to the pressed label's view model, so the edit fields
            // show and change that mark point.
            this.gridSubjectSign.DataContext = viewModel;
            //鼠标左键点下时
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                //设置当前鼠标按下点位移量
                model.MouseDownPoint = Mouse.GetPosition(model.CurrentGrid);
                //获取按下点当前X的位置
                model.MarkPointPosition = new Point(model.CurrentLabel.Margin.Left, model.CurrentLabel.Margin.Top);
                //获取当前标注点的上次按下时的大小
                model.MarkPointZize = new Size(model.CurrentLabel.Width, model.CurrentLabel.Height);
                //判断当前是移动还是拉伸， 还是拖拉，双击创建，新建标注点
                if (this.Cursor == Cursors.Hand)
                {
                    // The cursor was set while hovering, so a Hand cursor at press time means the
                    // press began inside the label body and the drag moves it.
                    model.CurrentWorkState = TemplateControlViewModel.WorkState.MoveMarkPoint;
                }
                else if (this.Cursor != Cursors.Arrow)
                {
                    // Any other non-Arrow cursor counts as an edge or corner cursor and starts a
                    // resize; an Arrow cursor leaves CurrentWorkState as it was.
                    model.CurrentWorkState = TemplateControlViewModel.WorkState.ResizeMarkPoint;
                }
            }
            //显示Grid
            this.gridmainConfig.Visibility = Visibility.Collapsed;
            // Only one of the four side panels is visible at a time; a subject label shows the
            // subject panel.
            this.gridNormalSign.Visibility = Visibility.Collapsed;
            this.gridObjectSign.Visibility = Visibility.Collapsed;
            this.gridSubjectSign.Visibility = Visibility.Visible;

        }

        /// <summary>
        /// 选择题标注点标签按下鼠标响应函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ObjectLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Unlike the subject handler, this one does not return early on a non-Label sender, so
            // the object panel is still shown below.
            TemplateControlViewModel model = this.DataContext as TemplateControlViewModel;
            model.CurrentLabel = sender as Label;
            if (model.CurrentLabel != null)
            {
                //将其他标签变背景透明
                List<Label> otherLabels = model.CurrentGrid.Children.OfType<Label>().Where(m => m != model.CurrentLabel).ToList();
                //正常的foreach方法中，循环入口的collection是不允许一变更的，遍历图层
                foreach (Label l in otherLabels)
                {
                    l.Background = Brushes.Transparent;
                }
                //获取当前标注点的ViewModle
                ObjectViewModel viewModel = model.CurrentLabel.DataContext as ObjectViewModel;
                // DataContext is set before SelectedIndex so that the SelectionChanged handler,
                // which fires on the index change, writes IsHasSmallQuestion back to this same
                // view model.
                this.gridObjectSign.DataContext = viewModel;
                if (viewModel.IsHasSmallQuestion == false)
                {
                    // Index 0 means no small questions and index 1 means it has them, matching the
                    // mapping in cbxContainSmallQuestion_SelectionChanged.
                    this.cbxContainSmallQuestion.SelectedIndex = 0;
                }
                else
                {
                    this.cbxContainSmallQuestion.SelectedIndex = 1;
                }
                //鼠标左键点下时
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    //如果处于非初始状态且类型为非选择题,或者选择题子目不为空
                    if (((model.CurrentWorkState != TemplateControlViewModel.WorkState.CreateMarkPoint)
                        && (model.CurrentMarkPointType != TemplateControlViewModel.MarkPointType.Object))
                        || ((viewModel.ObjectItemList != null)
                        && (viewModel.ObjectItemList.Count != 0)))
                    {
                        //记录当前鼠标点位置
                        model.MouseDownPoint = Mouse.GetPosition(model.CurrentGrid);
                        //记录当前标注点X
                        model.MarkPointPosition = new Point(model.CurrentLabel.Margin.Left, model.CurrentLabel.Margin.Top);
                        // Position and size are kept from the press so MouseMove can add the mouse
                        // offset to these start values instead of adding up small steps.
                        model.MarkPointZize = new Size(model.CurrentLabel.Width, model.CurrentLabel.Height);
                        //同主观题判断
                        if (this.Cursor == Cursors.Hand)
                        {
                            // The cursor decides the action the same way as for subject labels:
                            // Hand moves, any non-Arrow resizes.
                            model.CurrentWorkState = TemplateControlViewModel.WorkState.MoveMarkPoint;
                        }
                        else if (this.Cursor != Cursors.Arrow)
                        {
                            model.CurrentWorkState = TemplateControlViewModel.WorkState.ResizeMarkPoint;
                        }

                    }
                    // 此种状态为 选择题状态下点击选择题的题目 创建子答案点
                    else if ((e.LeftButton == MouseButtonState.Pressed) && (model.CurrentWorkState == TemplateControlViewModel.WorkState.CreateMarkPoint) && (model.CurrentMarkPointType == TemplateControlViewModel.MarkPointType.Object))
                    {
                        //就算是选择题的题目 鼠标状态还是初始的 此时鼠标按下即创建标注点
                        model.CurrentWorkState = TemplateControlViewModel.WorkState.CreateItemMarkPoint;
                        //类型是选择题的子目
                        model.CurrentMarkPointType = TemplateControlViewModel.MarkPointType.ObjectItem;
                        // This branch is reached when a choice question with no items yet is
                        // pressed while creating; the press point becomes the fixed corner of a
                        // new item box.
                        model.MouseDownPoint = Mouse.GetPosition(model.CurrentGrid);
                        model.MarkPointPosition = new Point(model.CurrentLabel.Margin.Left, model.CurrentLabel.Margin.Top);
                        model.MarkPointZize = new Size(model.CurrentLabel.Width, model.CurrentLabel.Height);
                        //创建
                        model.CurrentItemLabel = LabelFactory.CreatLabel(model.CurrentLabel, model, model.MouseDownPoint);
                        // The new item label is topmost in the grid while it is dragged open, so
                        // its own MouseMove must also resize it; CurrentItemLabel_MouseMove does
                        // that.
                        model.CurrentItemLabel.MouseMove += new MouseEventHandler(CurrentItemLabel_MouseMove);
                        //添加进图层
                        model.CurrentGrid.Children.Add(model.CurrentItemLabel);
                    }
                }
            }
            //显示各种grid
            this.gridmainConfig.Visibility = Visibility.Collapsed;
            this.gridNormalSign.Visibility = Visibility.Collapsed;
            // The object panel is shown even when the sender was not a Label.
            this.gridObjectSign.Visibility = Visibility.Visible;
            this.gridSubjectSign.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 有小题的选择写回右侧面板显示的选择题区域
        /// </summary>
        private void cbxContainSmallQuestion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The panel's DataContext is read, not the current label's, because
            // ObjectLabel_MouseDown binds the panel before it sets the index.
            ObjectViewModel viewModel = this.gridObjectSign.DataContext as ObjectViewModel;
            if (viewModel != null)
            {
                // Any index other than 1 (including -1 for no selection) stores false.
                viewModel.IsHasSmallQuestion = this.cbxContainSmallQuestion.SelectedIndex == 1;
            }
        }

        /// <summary>
        /// 选择题标注点标签移动鼠标响应函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ObjectLabel_MouseMove(object sender, MouseEventArgs e)
        {
            // This handler drives hover cursors, moving, resizing and item creation for
            // choice-question labels.
            TemplateControlViewModel model = this.DataContext as TemplateControlViewModel;
            //这样的做法的原因是  只作为拖动标记点的判断
            //按住左键拖动时 如果不是当前标注点 则不处理
            if ((sender as Label) != model.CurrentLabel && e.LeftButton == MouseButtonState.Pressed && model.CurrentLabel != null)
            {
                // During a left-button drag only the label that was pressed reacts; moves that
                // arrive over other labels are ignored.
                return;
            }
            //获取当前移动的Label
            Label myLabel = sender as Label;
            if (myLabel == null)
            {
                return;
            }
            //获取当前标注点的ViewModle
            ObjectViewModel viewModel = myLabel.DataContext as ObjectViewModel;
            //判断左键是否按下,无按下时
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                //如果当前是选择和选择题目状态或者子答题目不为空
                if ((model.CurrentWorkState == TemplateControlViewModel.WorkState.Default) || (viewModel.ObjectItemList != null) && (viewModel.ObjectItemList.Count != 0))
                {
                    //获取当前鼠标类型
                    CurrentMouseCursorType = GetMouseType(myLabel);
                    //通过鼠标类型改变鼠标图标
                    ChangeCursor();
                }
                // 选择题状态且选择题子目为空
                else if ((e.LeftButton != MouseButtonState.Pressed) && (model.CurrentWorkState == TemplateControlViewModel.WorkState.CreateMarkPoint))
                {
                    // In CreateMarkPoint state a choice label without items shows a cross to
                    // signal that pressing it starts an item box; other types show the arrow.
                    if (model.CurrentMarkPointType == TemplateControlViewModel.MarkPointType.Object)
                    {
                        this.Cursor = Cursors.Cross;
                    }
                    else
                    {
                        this.Cursor = Cursors.Arrow;
                    }

                }
            }
            else
            {
                //获取当前鼠标点的横纵坐标
                Point pos = Mouse.GetPosition(model.CurrentGrid);
                // The same DataContext is read as a MarkPointViewModel to set position strings.
                // Example for a move: start X 100, pressed at 120, now at 150, gives 130. With a
                // grid 600 wide and a label 100 wide the upper cap is 500, so the label cannot
                // pass the right edge.
                MarkPointViewModel markPointViewModel = myLabel.DataContext as MarkPointViewModel;
                //判断当前是否为移动标注点状态
                if (model.CurrentWorkState == TemplateControlViewModel.WorkState.MoveMarkPoint)
                {
                    //选鼠标移动范围小于模板范围
                    //X坐标直接通过属性改变标注点坐标 ;   O - D =这一坐标方向鼠标移动范围
                    markPointViewModel.MarkPointX = Math.Min((model.MarkPointPosition.X + (pos.X - model.MouseDownPoint.X)), (model.CurrentGrid.ActualWidth - markPointViewModel.LabelControl.ActualWidth)).ToString();
                    //Y坐标
                    markPointViewModel.MarkPointY = Math.Min((model.MarkPointPosition.Y + (pos.Y - model.MouseDownPoint.Y)), (model.CurrentGrid.ActualHeight - markPointViewModel.LabelControl.ActualHeight)).ToString();
                }
                else if (model.CurrentWorkState == TemplateControlViewModel.WorkState.ResizeMarkPoint)
                {
                    // Resizing uses the size and position saved at MouseDown; ResizeCurrentLabel
                    // handles it.
                    ResizeCurrentLabel();
                }
                else if (model.CurrentWorkState == TemplateControlViewModel.WorkState.CreateItemMarkPoint && model.CurrentItemLabel != null)
                {
                    Thickness th = new Thickness();
                    double itemWidth = 0;
                    double itemHeight = 0;

                    // The rubber band keeps the pressed point as a fixed corner and always gives a
                    // top-left margin and a positive size, so dragging up or left works too.
                    // Example: pressed at X 80, now at 50, gives Left 50 and Width 30.
                    if (pos.X > model.MouseDownPoint.X)
                    {
                        th.Left = model.MouseDownPoint.X;
                        itemWidth = pos.X - model.MouseDownPoint.X;
                    }
                    else
                    {
                        th.Left = pos.X;
                        itemWidth = model.MouseDownPoint.X - pos.X;
                    }

                    // Y follows the same rule as X: the smaller of the two coordinates is the top
                    // edge and the difference is the height.
                    if (pos.Y > model.MouseDownPoint.Y)
                    {
                        th.Top = model.MouseDownPoint.Y;
                        itemHeight = pos.Y - model.MouseDownPoint.Y;
                    }
                    else
                    {
                        th.Top = pos.Y;
                        itemHeight = model.MouseDownPoint.Y - pos.Y;
                    }

                    // Margin is the label's position in the grid, so setting it with Width and
                    // Height redraws the box at once.
                    model.CurrentItemLabel.Margin = th;
                    model.CurrentItemLabel.Width = itemWidth;
                    model.CurrentItemLabel.Height = itemHeight;
                }
            }
            //鼠标移动不为左键时
            //鼠标状态为选择状态和选择题目状态或者Type为选择题的子目不为空是
            //初始化各种赋值，最终赋给MarkPointViewModel中的四个点x,y,Width,Height，并获取鼠标类型
            // 移动 标记点的 时候 通过鼠标在MarkPointControl上的点击位置判断为拖动或者拉伸 然后根据当前坐标的差异来变动具体的标记点
            //与此同时鼠标随时都在变动（修改鼠标图形）
        }

        /// <summary>
        /// 子题标注点移动鼠标响应函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void CurrentItemLabel_MouseMove(object sender, MouseEventArgs e)
        {
            // This mirrors the item-creation branch of ObjectLabel_MouseMove for moves that land
            // on the new item label itself.
            TemplateControlViewModel model = this.DataContext as TemplateControlViewModel;
            //左键按下时
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                //获取鼠标当前位置
                Point pos = Mouse.GetPosition(model.CurrentGrid);
                //重点在在创建标注点了
                //判断当前是否为创建子题标注点状态，标注点是否为空
                if (model.CurrentWorkState == TemplateControlViewModel.WorkState.CreateItemMarkPoint && model.CurrentItemLabel != null)
                {
                    // The Thickness starts at zero, so the label is placed by its Left and Top
                    // only.
                    Thickness th = new Thickness();
                    //初始化创建标注点参数
                    double itemWidth = 0;
                    double itemHeight = 0;

                    // Example: pressed at (40,60), now at (100,20), gives Left 40, Width 60, Top
                    // 20, Height 40.
                    if (pos.X > model.MouseDownPoint.X)
                    {
                        th.Left = model.MouseDownPoint.X;
                        itemWidth = pos.X - model.MouseDownPoint.X;
                    }
                    else
                    {
                        th.Left = pos.X;
                        itemWidth = model.MouseDownPoint.X - pos.X;
                    }

                    if (pos.Y > model.MouseDownPoint.Y)
                    {
                        th.Top = model.MouseDownPoint.Y;
                        itemHeight = pos.Y - model.MouseDownPoint.Y;
                    }
                    else
                    {
                        th.Top = pos.Y;
                        itemHeight = model.MouseDownPoint.Y - pos.Y;
                    }

                    //修正标注点的参数
                    model.CurrentItemLabel.Margin = th;
                    model.CurrentItemLabel.Width = itemWidth;
                    model.CurrentItemLabel.Height = itemHeight;
                }
            }
        }
        #endregion

        #region OCR表格识别

        /// <summary>
        /// 表格识别方法
        /// </summary>
        private void BoxCHooseIdentify()
        {
            //获取数据源
            TemplateControlViewModel model = this.DataContext as TemplateControlViewModel;
            // The drawn rectangle must belong to a choice item; any other view model type leaves
            // the method with nothing done.
            ObjectItemViewModel viewModel = model.CurrentItemLabel.DataContext as ObjectItemViewModel;
            if (viewModel == null)
            {
                return;
            }
            // 创建一个内存流 保存图片数据
            MemoryStream ms = new MemoryStream();
            //文本获取流数据 
            ImageOcrHelper helper = null;

            // The try also covers parsing the original coordinates and cropping, so bad values end
            // in the catch, which logs, cancels and reports failure.
            try
            {
                //参照图片区域
                System.Drawing.Rectangle markArea = new Rectangle();
                //识别区域放大一定倍数，避免被干扰线或其他填涂标记干扰，提高识别正确性
                markArea.X = (int)((viewModel.LabelControl.Margin.Left) / (MarkPointViewModel.scale)) - (int)((viewModel.Parent.LabelControl.Margin.Left) / (MarkPointViewModel.scale));
                // The item's display margin minus its parent's, each divided by scale and
                // truncated, gives the item's offset inside the cropped parent image. Example:
                // item Left 300, parent Left 200, scale 0.5, gives 600 - 400 = 200 image pixels.
                markArea.Y = (int)((viewModel.LabelControl.Margin.Top) / (MarkPointViewModel.scale)) - (int)((viewModel.Parent.LabelControl.Margin.Top) / (MarkPointViewModel.scale));
                // Width and height are converted with the same division, so markArea is in the
                // crop's own pixel space.
                markArea.Width = (int)(viewModel.LabelControl.Width / (MarkPointViewModel.scale));
                markArea.Height = (int)(viewModel.LabelControl.Height / (MarkPointViewModel.scale));
                //不放大界限大小
                Rectangle oripointArea = new Rectangle();
                //获取界限值
                oripointArea.X = int.Parse(viewModel.Parent.OriginalMarkPointX);
                // The Original* strings are page-image pixel coordinates and int.Parse throws on a
                // non-integer value.
                oripointArea.Y = int.Parse(viewModel.Parent.OriginalMarkPointY);
                oripointArea.Width = int.Parse(viewModel.Parent.OriginalMarkPointWidth);
                oripointArea.Height = int.Parse(viewModel.Parent.OriginalMarkPointHeight);
                // Only the parent's area is cropped, as 24-bit RGB, and written as JPEG into the
                // stream the helper reads.
                System.Drawing.Bitmap img_origin = model.PageImageSource.Clone(oripointArea, PixelFormat.Format24bppRgb);
                img_origin.Save(ms, ImageFormat.Jpeg);
                // 实例化图像配置管理helper
                helper = new ImageOcrHelper(ms);
                // When the helper reports it could not load the image, a message is shown and the
                // finally block still releases the stream and helper.
                if (!helper.IsYes)
                {
                    System.Windows.MessageBox.Show("识别过程中发生错误");
                    return;
                }
                //获取表格对象
                List<System.Windows.Rect> allSelectBox = new List<System.Windows.Rect>();
                // Box rectangles come back in the crop's pixel space, or null when nothing is
                // found.
                allSelectBox = helper.BoxCHooseIdentify(markArea);
                // The drawn item is cancelled before the null check, so it goes away whether or
                // not boxes were found.
                model.CancelCreat(); //取消创建的标注点
                if (allSelectBox == null)//识别后
                {
                    return;
                }
                int col_length = 0;//询问列数
                // The copy is handed to CreateNewArray, which returns the column count and a
                // rebuilt box list through out parameters; when it returns false nothing else
                // happens and no message is shown.
                List<System.Windows.Rect> allnewbox = new List<System.Windows.Rect>(allSelectBox);//将工作返回的表格对象保存到List<>.Rect类中
                //判断是否可以按列加虚线
                if (CreateNewArray(allnewbox, out col_length, out allSelectBox))
                {
                    // Sort receives the box count divided by the column count, and the column
                    // count; the steps below take the first box as the top-left one and the last
                    // as the bottom-right one.
                    allSelectBox = Sort(allSelectBox, allSelectBox.Count / col_length, col_length);

                    model.CurrentMarkPointType = TemplateControlViewModel.MarkPointType.Object;
                    // The parent choice question is the label pressed before the drag, not the
                    // cancelled item.
                    ObjectViewModel objectViewModel = model.CurrentLabel.DataContext as ObjectViewModel;
                    objectViewModel.IsClearButtonVisible = Visibility.Visible;

                    //列数
                    objectViewModel.ColumnCount = col_length;
                    //初始值
                    int oldX = int.Parse(objectViewModel.OriginalMarkPointX);
                    // The parent's original X and Y are read here, before its display position is
                    // changed, and the item labels are placed from these values.
                    int oldY = int.Parse(objectViewModel.OriginalMarkPointY);
                    //识别后调整父标注点的位置和大小 #D初始大小#D移动#MarkPintX AllSelectbox[0].Left:首个小矩形左边的离界的距离
                    objectViewModel.MarkPointX = (((((int.Parse(objectViewModel.OriginalMarkPointX) + allSelectBox[0].Left) - 10) * (MarkPointViewModel.scale))).ToString());
                    objectViewModel.MarkPointY = ((((int.Parse(objectViewModel.OriginalMarkPointY) + allSelectBox[0].Top) - 10) * (MarkPointViewModel.scale)).ToString());
                    // The parent is refit around all boxes with a 10-pixel margin on each side, in
                    // image pixels, then scaled for display. Example: first Left 35, last Right
                    // 235, scale 0.5, gives (200 + 20) * 0.5 = 110.
                    objectViewModel.MarkPointWidth = (((allSelectBox[allSelectBox.Count - 1].Right - allSelectBox[0].Left + 2 * 10) * (MarkPointViewModel.scale)).ToString());
                    objectViewModel.MarkPointHeight = (((allSelectBox[allSelectBox.Count - 1].Bottom - allSelectBox[0].Top + 2 * 10) * (MarkPointViewModel.scale)).ToString());
                    //去掉当前图层
                    model.CurrentGrid.Children.Remove(objectViewModel.LabelControl);
                    // The parent is taken out of the grid first and added back after the items, so
                    // it comes last in Children and is drawn above them.
                    foreach (System.Windows.Rect box in allSelectBox)//forech小box
                    {
                        //template => 控件Label
                        Label boxItemLabel = LabelFactory.CreatLabel(model.CurrentLabel, model, new Point());
                        //Label => 动态字段
                        ObjectItemViewModel itemTemplate = boxItemLabel.DataContext as ObjectItemViewModel;
                        //设定字段参数
                        itemTemplate.MarkPointX = (((oldX + box.Left) - 1) * (MarkPointViewModel.scale)).ToString();
                        itemTemplate.MarkPointY = (((oldY + box.Top) - 1) * (MarkPointViewModel.scale)).ToString();
                        // Each item is created at the origin and then positioned from its box: 1
                        // pixel outward on each side, so width and height grow by 2 before
                        // scaling.
                        itemTemplate.MarkPointWidth = (((box.Right - box.Left) + 2) * (MarkPointViewModel.scale)).ToString();
                        itemTemplate.MarkPointHeight = (((box.Bottom - box.Top) + 2) * (MarkPointViewModel.scale)).ToString();
                        model.CurrentGrid.Children.Add(boxItemLabel);
                    }
                    //最后是之前去掉的图层
                    model.CurrentGrid.Children.Add(objectViewModel.LabelControl);
                    objectViewModel.IsCloneButtonVisible = Visibility.Visible;
                    // The success message appears only when CreateNewArray accepted the boxes.
                    System.Windows.MessageBox.Show("识别成功");
                }
            }
            catch (Exception ex)
            {
                //写日志
                Log.WriteLog("Template_Log", "模板功能出错, 原因如下：" + ex.ToString());
                // On any exception the in-progress item is cancelled so no half-built label stays
                // in the grid.
                model.CancelCreat();
                System.Windows.MessageBox.Show("识别失败");
            }
            finally
            {
                if (helper != null)
                {
                    // The finally block runs on the early returns too, so the helper and the
                    // stream are always closed.
                    helper.Close();
                }
                //释放流
                ms.Close();
                ms.Dispose();
                // Collecting and waiting for finalizers after each recognition frees the bitmap
                // copies made by Clone.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }
        #endregion

        #region 准考证表格识别
        /// <summary>
        /// 准考证表格识别识别方法
        /// </summary>
        private void BoxAdminIdentify()
        {
            //获取数据源
            TemplateControlViewModel model = this.DataContext as TemplateControlViewModel;
            // Admission recognition follows the same pattern as choice recognition, but the drawn
            // box must belong to an admission item.
            AdmissionItemViewModel viewModel = model.CurrentItemLabel.DataContext as AdmissionItemViewModel;
            if (viewModel == null)
            {
                return;
            }
            MemoryStream ms = new MemoryStream();
            //文本流
            ImageOcrHelper helper = null;
            try
            {
                System.Drawing.Rectangle markArea = new Rectangle();
                //识别区域放大一定倍数，避免被干扰线或其他填涂标记干扰，提高识别正确性
                //原数值
                markArea.X = (int)(((viewModel.LabelControl.Margin.Left) / MarkPointViewModel.scale)) - (int)((viewModel.Parent.LabelControl.Margin.Left / MarkPointViewModel.scale));
                // As in BoxCHooseIdentify, the child's display offset inside its parent is turned
                // into crop pixels by dividing by scale.
                markArea.Y = (int)((viewModel.LabelControl.Margin.Top / MarkPointViewModel.scale)) - (int)((viewModel.Parent.LabelControl.Margin.Top / MarkPointViewModel.scale));
                markArea.Width = (int)(viewModel.LabelControl.Width / MarkPointViewModel.scale);
                markArea.Height = (int)(viewModel.LabelControl.Height / MarkPointViewModel.scale);
                //从库中获取
                Rectangle oripointArea = new Rectangle();
                oripointArea.X = int.Parse(viewModel.Parent.OriginalMarkPointX);
                oripointArea.Y = int.Parse(viewModel.Parent.OriginalMarkPointY);
                oripointArea.Width = int.Parse(viewModel.Parent.OriginalMarkPointWidth);
                // The parent's stored original rectangle decides which part of the page image is
                // cropped and sent to the helper.
                oripointArea.Height = int.Parse(viewModel.Parent.OriginalMarkPointHeight);
                //图片备份
                System.Drawing.Bitmap oriImg = model.PageImageSource.Clone(oripointArea, PixelFormat.Format24bppRgb);
                oriImg.Save(ms, ImageFormat.Jpeg);
                // 实例化图像配置管理helper
                helper = new ImageOcrHelper(ms);
                if (!helper.IsYes)
                {
                    System.Windows.MessageBox.Show("识别过程中发生错误");
                    return;
                }
                List<System.Windows.Rect> allSelectBox = new List<System.Windows.Rect>();
                // The helper's admission routine returns the grid of digit cells inside markArea,
                // or null.
                allSelectBox = helper.GetManualAdmissionRecList(markArea);
                model.CancelCreat(); //取消创建的标注点
                //识别后 
                model.CurrentWorkState = TemplateControlViewModel.WorkState.CreateMarkPoint;
                // After recognition the view model goes back to creating admission mark points, so
                // the next press starts a new admission region.
                model.CurrentMarkPointType = TemplateControlViewModel.MarkPointType.Admission;

                model.CancelCreat(); //取消创建的标注点

                if (allSelectBox == null)
                {
                    return;
                }
                int col_length = 0; //询问列数
                List<System.Windows.Rect> allnewbox = new List<System.Windows.Rect>(allSelectBox);
                //判断是否可以按列加虚线
                if (CreateNewArray(allnewbox, out col_length, out allSelectBox))
                {
                    // The cell count must be a nonzero multiple of 10, because each admission
                    // digit column is laid out as 10 cells; anything else shows a failure message.
                    if (allSelectBox != null && allSelectBox.Count != 0 && allSelectBox.Count % 10 == 0) //规定必须是10列
                    {
                        // The cells are treated as 10 rows of Count/10 cells, ordered row by row,
                        // which the index arithmetic below relies on.
                        allSelectBox = Sort(allSelectBox, allSelectBox.Count / col_length, col_length); //每列的区域大小必须一样
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("识别失败");
                        return;
                    }
                }
                else
                {
                    // A false result from CreateNewArray is reported as a failure here, unlike the
                    // choice routine, which stays silent.
                    System.Windows.MessageBox.Show("识别失败");
                    return;
                }
                //循环生成准考证号子段
                for (int i = 0; i < (allSelectBox.Count / 10); ++i)
                {
                    // Each column i gets a parent label whose top-left is its first-row cell moved
                    // 3 pixels outward, shifted by the crop origin into page pixels and then
                    // scaled.
                    var tmpPoint = new Point();
                    tmpPoint.X = (allSelectBox[i].Left - 3 + oripointArea.X) * MarkPointViewModel.scale;
                    tmpPoint.Y = (allSelectBox[i].Top - 3 + oripointArea.Y) * MarkPointViewModel.scale;
                    //模板
                    Label AdmissionLabel = LabelFactory.CreatLabel(model, TemplateControlVMList, tmpPoint);
                    //动态
                    AdmissionViewModel itemViewModel = AdmissionLabel.DataContext as AdmissionViewModel;
                    itemViewModel.IsClearButtonVisible = Visibility.Visible;
                    itemViewModel.MarkPointX = (itemViewModel.MarkPointX);
                    itemViewModel.MarkPointY = (itemViewModel.MarkPointY);
                    itemViewModel.MarkPointWidth = (((allSelectBox[i].Right - allSelectBox[i].Left + 3 * 2) * MarkPointViewModel.scale).ToString());
                    // The height runs from cell i's top to the bottom of the same column's
                    // tenth-row cell at index i + n*9, where n = Count/10. Example: Count 60 gives
                    // n 6, so column 2 spans cells 2 to 56.
                    itemViewModel.MarkPointHeight = (((allSelectBox[i + (allSelectBox.Count / 10) * 9].Bottom - allSelectBox[i].Top + 3 * 2 + 1) * MarkPointViewModel.scale).ToString());
                    // The new admission label gets the admission mouse handlers so it can be
                    // selected, moved and resized like hand-drawn ones.
                    AdmissionLabel.MouseDown += new System.Windows.Input.MouseButtonEventHandler(AdmissionLabel_MouseDown);
                    AdmissionLabel.MouseMove += new System.Windows.Input.MouseEventHandler(AdmissionLabel_MouseMove);
                    //生成准考证子段
                    for (int j = 0; j < 10; ++j)
                    {
                        //子段重新计算位置
                        var childTmpPoint = new Point();
                        // Row j of column i is at index i + j*Count/10, evaluated as (j*Count)/10,
                        // which equals j*n because Count is a multiple of 10. With Count 60 and i
                        // = 2 the rows are cells 2, 8, 14 … 56.
                        childTmpPoint.X = (allSelectBox[i + (j * allSelectBox.Count / 10)].Left - 1 + oripointArea.X) * MarkPointViewModel.scale;
                        childTmpPoint.Y = (allSelectBox[i + (j * allSelectBox.Count / 10)].Top - 1 + oripointArea.Y) * MarkPointViewModel.scale;
                        Label admissionitemLabel = LabelFactory.CreatLabel(AdmissionLabel, model, childTmpPoint);

                        AdmissionItemViewModel admissionitemViewModel = admissionitemLabel.DataContext as AdmissionItemViewModel;
                        admissionitemViewModel.MarkPointX = (admissionitemViewModel.MarkPointX);
                        admissionitemViewModel.MarkPointY = (admissionitemViewModel.MarkPointY);
                        // Child labels use a 1-pixel offset and add 3 to width and height, which
                        // is tighter than the parent's 3-pixel margin.
                        admissionitemViewModel.MarkPointWidth = (((allSelectBox[i + (j * allSelectBox.Count / 10)].Right - allSelectBox[i + (j * allSelectBox.Count / 10)].Left + 3) * MarkPointViewModel.scale).ToString());
                        admissionitemViewModel.MarkPointHeight = (((allSelectBox[i + (j * allSelectBox.Count / 10)].Bottom - allSelectBox[i + (j * allSelectBox.Count / 10)].Top + 3) * MarkPointViewModel.scale).ToString());
                        model.CurrentGrid.Children.Add(admissionitemLabel);
                    }
                    // Each parent is added after its ten children, so it is drawn above them.
                    model.CurrentGrid.Children.Add(AdmissionLabel);
                    itemViewModel.IsCloneButtonVisible = Visibility.Visible;

                }
                // Success is reported once all columns have been built.
                System.Windows.MessageBox.Show("识别成功");
            }
            catch (Exception ex)
            {
                //写日志
                Log.WriteLog("Template_Log", "模板功能出错, 原因如下：" + ex.ToString());
                // On any exception the in-progress admission item is cancelled and the failure is
                // logged and shown.
                model.CancelCreat();
                System.Windows.MessageBox.Show("识别失败");
            }
            finally
            {
                if (helper != null)
                {
                    // As in the choice routine, the helper and stream are released on every exit
                    // path, including the early failure returns.
                    helper.Close();
                }
                //释放流
                ms.Close();
                ms.Dispose();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }
        #endregion
        #endregion
        #region 辅助函数

        /// <summary>
        /// 缩放本图片的数据源
        /// </summary>
        /// <param name="bmp">原始图片</param>
        /// <param name="oldRec">原始矩形</param>
        /// <param name="newRec">新矩形</param>
        /// <returns></returns>
        private Bitmap ResizeBitmap(Bitmap bmp, Rectangle oldRec, Rectangle newRec)
        {
            try
            {
                // The result has newRec's width and height only; newRec's X and Y are not used.
                Bitmap newBmp = new Bitmap(newRec.Width, newRec.Height);
                Graphics g = Graphics.FromImage(newBmp);
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                // The oldRec part of the source is drawn, stretched or shrunk with bicubic
                // interpolation, to fill the whole new bitmap.
                g.DrawImage(bmp, new Rectangle(0, 0, newRec.Width, newRec.Height), new Rectangle(oldRec.X, oldRec.Y, oldRec.Width, oldRec.Height), GraphicsUnit.Pixel);
                // The Graphics object is disposed before returning, and newBmp is left to the
                // caller.
                g.Dispose();
                return newBmp;
            }
            catch (Exception ex)
            {
                Log.WriteLog("Template_Log", "模板功能出错, 原因如下：" + ex.ToString());
                // Any drawing or allocation error is logged and reported to the caller as null.
                return null;
            }
        }
        #endregion
    }
}
