/*
 * Recognises the answer-sheet marks on the template designer's page image, turns them into
 * editable mark labels, and checks the finished template. The identify button starts
 * IdentifyMarkPoint off the UI thread. It finds the anchors and objective blocks, then the
 * admission digit grid, the violation and absent marks and the option boxes. Each box set is
 * regularised with CreateNewArray (built on GroupIntoRows and GroupIntoColumns) and Sort, then
 * handed to AddMarkPoints on the UI thread through the Dispatcher. The admission label mouse
 * handlers share the view model's work state, mouse-down point and mark position to move, resize
 * or draw inside a label, while CheckTemplate runs the template checks in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using TorteVo.Core.ViewModel;
using TorteVo.Core.Common;
using TorteVo.TemplateDesigner.ViewModel;
using System.IO;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Rectangle = System.Drawing.Rectangle;


namespace TorteVo.TemplateDesigner
{
    /// <summary>
    /// TemplateControl.xaml 的交互逻辑
    /// </summary>
    public partial class TemplateControl : UserControl
    {
        #region 方法
        /// <summary>
        /// Counts the boxes in the topmost row. The box with the smallest Top is the reference, and
        /// every box whose vertical span strictly overlaps it is counted, the reference included
        /// when its height is positive. Example: boxes spanning Top 10–20, 12–22 and 30–40 give 2.
        /// A null or empty list gives 0.
        /// </summary>
        public int GetColums(List<Rect> source)
        {
            if (source == null)
            {
                return 0;
            }
            var list = source.OrderBy(item => item.Top);
            if (list != null && list.Count() != 0)
            {
                Rect firstWord = list.ElementAt(0);
                // Touching edges don't count: a box whose Top equals the reference's Bottom is
                // left out of the row.
                var wordLine = list.Where(item => item.Top < firstWord.Bottom && item.Bottom > firstWord.Top);
                if (wordLine != null && wordLine.Count() != 0)
                {
                    return wordLine.Count();
                }
            }
            return 0;
        }

        /// <summary>
        /// 根据识别出来的列数和行数进行调整 
        /// </summary>
        private bool CreateNewArray(List<Rect> source, out int column, out List<Rect> result)
        {
            // Rebuilds a full row-by-column grid from the detected boxes, so boxes missed by
            // detection are filled in. result holds one box per (row, column) pair in row-major
            // order at index row * col + column. X and Width are averaged over the column group,
            // and Y and Height over the row group. The method fails with fewer than two boxes or
            // on an exception, and column stays 0 unless it succeeds.
            column = 0;
            result = new List<Rect>();

            try
            {
                if (source == null || source.Count < 2)
                {
                    return false;
                }

                List<List<Rect>> rowGroups = new List<List<Rect>>();
                List<List<Rect>> columnGroups = new List<List<Rect>>();
                // Separate copies are needed because each grouping method removes the boxes it
                // groups from the list it is given, and both groupings need every box.
                List<Rect> rowSource = new List<Rect>(source);
                List<Rect> columnSource = new List<Rect>(source);

                GroupIntoRows(rowSource, rowGroups);
                GroupIntoColumns(columnSource, columnGroups);

                int row = rowGroups.Count;
                int col = columnGroups.Count;
                if (row < 1 || col < 1)
                {
                    return false;
                }

                for (int i = 0; i < row; i++)
                {
                    for (int j = 0; j < col; j++)
                    {
                        double sumLeft = 0, sumWidth = 0, sumTop = 0, sumHeight = 0;

                        foreach (Rect item in columnGroups[j])
                        {
                            sumLeft += item.X;
                            sumWidth += item.Width;
                        }

                        foreach (Rect item in rowGroups[i])
                        {
                            sumTop += item.Y;
                            sumHeight += item.Height;
                        }

                        // Example: a column group with X 100 and 102 and widths 20 and 22 gives X
                        // 101 and Width 21 - 4 = 17. A row group with Y 50 and 54 and heights 10
                        // and 12 gives Y 52 and Height 11 - 3 = 8. A mean width below 4 or height
                        // below 3 makes the negative Rect size throw, and the catch then returns
                        // false.
                        Rect r = new Rect();
                        r.X = sumLeft / columnGroups[j].Count;
                        r.Width = sumWidth / columnGroups[j].Count - 4;
                        r.Y = sumTop / rowGroups[i].Count;
                        r.Height = sumHeight / rowGroups[i].Count - 3;
                        result.Add(r);
                    }
                }
                // Set only on success, so a caller that divides by column after a true result
                // never divides by zero.
                column = col;
                return true;
            }
            catch (Exception e)
            {
                Log.WriteLog("Template_Log", "模板功能出错, 原因如下：" + e.ToString());
                return false;
            }
        }

        /// <summary>
        /// 以行为主求出新的数组
        /// </summary>
        private void GroupIntoRows(List<Rect> source, List<List<Rect>> newList)
        {
            // Splits source into rows recursively, one row per call. The topmost remaining box is
            // the reference, and every box overlapping its vertical span joins the row. The row is
            // stored left to right, its boxes are removed from source, and the call repeats on the
            // rest. Membership is tested against the reference box only, so a box that overlaps a
            // row-mate but not the reference starts a later row.
            if (source == null || source.Count == 0)
            {
                return;
            }

            var list = source.OrderBy(item => item.Top);
            Rect r = list.ElementAt(0);

            // A zero-height reference overlaps nothing, not even itself. band is then empty and
            // grouping stops, leaving the remaining boxes ungrouped.
            var band = list.Where(item => item.Top < r.Bottom && item.Bottom > r.Top);

            if (band == null || band.Count() == 0)
            {
                return;
            }

            var sortedBand = band.OrderBy(item => item.Left);
            // Copied into a list first, so the loop below works on a fixed set of boxes while it
            // removes them from source, instead of re-running the deferred query over the list
            // being changed.
            List<Rect> bandBoxes = new List<Rect>(sortedBand);
            newList.Add(bandBoxes);

            foreach (var item in bandBoxes)
            {
                // List.Remove drops the first Rect equal by value. Equal duplicates are all in the
                // band, so each one is removed once.
                source.Remove(item);
            }

            // The recursion depth equals the number of rows found.
            GroupIntoRows(source, newList);
        }

        /// <summary>
        /// 以列为主求出新的数组
        /// </summary>
        private void GroupIntoColumns(List<Rect> source, List<List<Rect>> newList)
        {
            // Mirror of GroupIntoRows on the horizontal axis. Columns form around the leftmost
            // remaining box by horizontal overlap and are stored top to bottom, so the columns
            // come out in left-to-right order.
            if (source == null || source.Count == 0)
            {
                return;
            }

            var list = source.OrderBy(item => item.Left);
            Rect r = list.ElementAt(0);

            var band = list.Where(item => item.Left < r.Right && item.Right > r.Left);

            if (band == null || band.Count() == 0)
            {
                return;
            }

            var sortedBand = band.OrderBy(item => item.Top);
            List<Rect> bandBoxes = new List<Rect>(sortedBand);
            newList.Add(bandBoxes);

            foreach (var item in bandBoxes)
            {
                source.Remove(item);
            }

            GroupIntoColumns(source, newList);
        }

        /// <summary>
        /// 从左到右，从上到下排序
        /// </summary>
        public List<Rect> Sort(List<Rect> source, int row, int colum)
        {
            // Puts a grid of row * colum boxes into reading order. All boxes are sorted by Top,
            // cut into consecutive runs of colum boxes taken as rows, and each run is sorted by
            // Left. Example: 30 boxes with row 10 and colum 3 give rows from indices 0–2, 3–5 and
            // so on. source needs at least row * colum boxes or ElementAt throws, and an empty
            // source returns null.
            List<Rect> result = new List<Rect>();
            var templist = source.OrderBy(item => item.Top);

            if (templist != null && templist.Count() != 0)
            {
                for (int i = 0; i < row; i++)
                {
                    List<Rect> templist2 = new List<Rect>();
                    for (int j = 0; j < colum; j++)
                    {
                        templist2.Add(templist.ElementAt(j + i * colum));
                    }
                    // OrderBy is stable, so boxes with equal Left keep their order from the Top
                    // sort.
                    var temp = templist2.OrderBy(itemTemp => itemTemp.Left);
                    result.AddRange(temp);
                }

                return result;
            }
            return null;
        }

        /// <summary>
        /// 准考证号区域的标定按钮鼠标按下事件
        /// </summary>
        public void AdmissionLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Selects the pressed admission label and, on a left press, either starts moving or
            // resizing it or starts drawing a digit box inside it, depending on the work state and
            // cursor. The mouse-down point, label position and size saved here are what
            // AdmissionLabel_MouseMove measures the drag against.
            TemplateControlViewModel vm = DataContext as TemplateControlViewModel;

            vm.CurrentLabel = sender as Label;
            if (vm.CurrentLabel != null)
            {
                // Only the pressed label keeps its background; every other label in the grid is
                // reset to transparent.
                foreach (var child in vm.CurrentGrid.Children)
                {
                    if (child is Label)
                    {
                        if (child != vm.CurrentLabel)
                        {
                            ((Label)child).Background = Brushes.Transparent;
                        }
                    }
                }

                AdmissionViewModel sourceLabelSign = vm.CurrentLabel.DataContext as AdmissionViewModel;
                // Binds the side panel shown at the end of this handler to the pressed label's
                // view model.
                gridNormalSign.DataContext = sourceLabelSign;

                // Move or resize is chosen when the work state is not CreateMarkPoint and the mark
                // type is not Admission, or when the admission already has digit boxes.
                if (e.LeftButton == MouseButtonState.Pressed &&
                    ((vm.CurrentWorkState != TemplateControlViewModel.WorkState.CreateMarkPoint &&
                    vm.CurrentMarkPointType != TemplateControlViewModel.MarkPointType.Admission) ||
                    (sourceLabelSign.AdmissionItemList != null && sourceLabelSign.AdmissionItemList.Count != 0)))
                {
                    vm.MouseDownPoint = Mouse.GetPosition(vm.CurrentGrid);
                    vm.MarkPointPosition = new System.Windows.Point(vm.CurrentLabel.Margin.Left, vm.CurrentLabel.Margin.Top);
                    vm.MarkPointZize = new System.Windows.Size(vm.CurrentLabel.Width, vm.CurrentLabel.Height);

                    //更改当前状态为移动记点
                    if (Cursor == System.Windows.Input.Cursors.Hand)
                    {
                        // A Hand cursor means a move.
                        vm.CurrentWorkState = TemplateControlViewModel.WorkState.MoveMarkPoint;
                    }
                    else if (Cursor != System.Windows.Input.Cursors.Arrow)
                    {
                        // Any other cursor that is not Arrow means a resize; with Arrow the work
                        // state is left unchanged.
                        vm.CurrentWorkState = TemplateControlViewModel.WorkState.ResizeMarkPoint;
                    }
                }
                else if (e.LeftButton == MouseButtonState.Pressed &&
                    vm.CurrentWorkState == TemplateControlViewModel.WorkState.CreateMarkPoint &&
                    vm.CurrentMarkPointType == TemplateControlViewModel.MarkPointType.Admission)
                {
                    // Starts drawing a digit box inside the admission. The state switch routes
                    // later moves to the rubber-band branch of AdmissionLabel_MouseMove, and the
                    // new item label starts at the press point.
                    vm.CurrentWorkState = TemplateControlViewModel.WorkState.CreateItemMarkPoint;
                    vm.CurrentMarkPointType = TemplateControlViewModel.MarkPointType.AdmissionItem;
                    vm.MouseDownPoint = Mouse.GetPosition(vm.CurrentGrid);
                    vm.MarkPointPosition = new System.Windows.Point(vm.CurrentLabel.Margin.Left, vm.CurrentLabel.Margin.Top);
                    vm.MarkPointZize = new System.Windows.Size(vm.CurrentLabel.Width, vm.CurrentLabel.Height);

                    vm.CurrentItemLabel = LabelFactory.CreatLabel(vm.CurrentLabel, vm, vm.MouseDownPoint);
                    vm.CurrentItemLabel.MouseMove += new MouseEventHandler(CurrentItemLabel_MouseMove);
                    vm.CurrentGrid.Children.Add(vm.CurrentItemLabel);
                }
            }


            // Runs even when sender is not a Label: any press shows the normal mark panel and
            // hides the other side panels.
            gridmainConfig.Visibility = System.Windows.Visibility.Collapsed;
            gridNormalSign.Visibility = System.Windows.Visibility.Visible;
            gridObjectSign.Visibility = System.Windows.Visibility.Collapsed;
            gridSubjectSign.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// 准考证号区域的标定按钮鼠标移动事件
        /// </summary>
        public void AdmissionLabel_MouseMove(object sender, MouseEventArgs e)
        {
            // While the button is up, updates the cursor. While it is down, moves the pressed
            // admission label or stretches the digit box being drawn, using the start values saved
            // by AdmissionLabel_MouseDown.
            TemplateControlViewModel vm = DataContext as TemplateControlViewModel;
            // During a drag only the pressed label reacts, so passing over another label does not
            // move it.
            if (sender as Label != vm.CurrentLabel && e.LeftButton == MouseButtonState.Pressed && vm.CurrentLabel != null)
            {
                return;
            }
            Label objectLabel = sender as Label;
            if (objectLabel == null)
            {
                return;
            }

            AdmissionViewModel admissionVM = objectLabel.DataContext as AdmissionViewModel;

            //更改鼠标指针
            if (e.LeftButton == MouseButtonState.Released &&
                (vm.CurrentWorkState == TemplateControlViewModel.WorkState.Default ||
                (admissionVM.AdmissionItemList != null && admissionVM.AdmissionItemList.Count != 0)))
            {
                // With the button up, the cursor is recomputed in Default state or over an
                // admission that already has digit boxes.
                CurrentMouseCursorType = GetMouseType(objectLabel);
                ChangeCursor();
            }
            else if (e.LeftButton == MouseButtonState.Released && vm.CurrentWorkState == TemplateControlViewModel.WorkState.Default)
            {
                if (vm.CurrentMarkPointType == TemplateControlViewModel.MarkPointType.Admission)
                {
                    Cursor = System.Windows.Input.Cursors.Cross;
                }
                else
                {
                    Cursor = System.Windows.Input.Cursors.Arrow;
                }
            }

            //标定记点的移动事件
            else if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point currentMousePoint = Mouse.GetPosition(vm.CurrentGrid);
                MarkPointViewModel currentLabelSign = objectLabel.DataContext as MarkPointViewModel;
                // The new position is the saved start plus the mouse offset since the press,
                // capped so the label's right and bottom edges stay inside the grid. Example:
                // start X 100, press at 150 and mouse now at 180 give 130; with grid width 800 and
                // label width 50 the cap is 750.
                if (vm.CurrentWorkState == TemplateControlViewModel.WorkState.MoveMarkPoint)
                {
                    //水平方向
                    currentLabelSign.MarkPointX = (Math.Min(vm.MarkPointPosition.X + currentMousePoint.X - vm.MouseDownPoint.X,
                        vm.CurrentGrid.ActualWidth - currentLabelSign.LabelControl.ActualWidth)).ToString();
                    //纵向
                    currentLabelSign.MarkPointY = (Math.Min(vm.MarkPointPosition.Y + currentMousePoint.Y - vm.MouseDownPoint.Y,
                        vm.CurrentGrid.ActualHeight - currentLabelSign.LabelControl.ActualHeight)).ToString();
                }
                else if (vm.CurrentWorkState == TemplateControlViewModel.WorkState.CreateItemMarkPoint && vm.CurrentItemLabel != null)
                {
                    // Rubber-band box between the press point and the current point, normalised so
                    // a drag up or to the left still gives a positive size. Example: press at
                    // (200, 100) and mouse at (150, 140) give Left 150, Width 50, Top 100, Height
                    // 40.
                    Thickness thickness = new Thickness();
                    double width = 0;
                    double height = 0;

                    if (currentMousePoint.X > vm.MouseDownPoint.X)
                    {
                        thickness.Left = vm.MouseDownPoint.X;
                        width = currentMousePoint.X - vm.MouseDownPoint.X;
                    }
                    else
                    {
                        thickness.Left = currentMousePoint.X;
                        width = vm.MouseDownPoint.X - currentMousePoint.X;
                    }

                    if (currentMousePoint.Y > vm.MouseDownPoint.Y)
                    {
                        thickness.Top = vm.MouseDownPoint.Y;
                        height = currentMousePoint.Y - vm.MouseDownPoint.Y;
                    }
                    else
                    {
                        thickness.Top = currentMousePoint.Y;
                        height = vm.MouseDownPoint.Y - currentMousePoint.Y;
                    }

                    vm.CurrentItemLabel.Margin = thickness;
                    vm.CurrentItemLabel.Width = width;
                    vm.CurrentItemLabel.Height = height;
                }
            }
        }

        private void btnIdentify_Click(object sender, RoutedEventArgs e)
        {
            // Refuses pages that are not from a composed exam; a missing view model does not stop
            // it. It then shows the busy indicator, disables the control and starts
            // IdentifyMarkPoint. The finally block of IdentifyMarkPoint hides the indicator and
            // re-enables the control.
            TemplateControlViewModel templateControlViewModel = this.DataContext as TemplateControlViewModel;
            if (null != templateControlViewModel && !templateControlViewModel.TemplateFile.IsFromCompositionExam)
            {
                MessageBox.Show("只能自动识别来自组卷的试卷");
                return;
            }

            processBar.IsBusy = true;
            processBar.BusyContent = "正在识别，请稍候...";
            this.IsEnabled = false;

            // The new thread only queues IdentifyMarkPoint through the delegate's BeginInvoke,
            // which runs it on a thread-pool thread, and then ends.
            Thread thread = new Thread(new ThreadStart(() =>
            {
                voidDelegate identifyDelegate = new voidDelegate(IdentifyMarkPoint);
                identifyDelegate.BeginInvoke(null, null);
            }));
            thread.Start();
        }

        /// <summary>
        /// Runs on a worker thread and goes through the Dispatcher for every read or change of the
        /// UI. It finds the anchors and objective blocks; on page 0 it then recognises the
        /// admission digit grid, the violation and absent marks and the option boxes of each block,
        /// and adds them as marks. Every early return still passes through finally, which frees the
        /// OCR resources, re-enables the control, shows the marked copy and reports tipStr.
        /// </summary>
        private void IdentifyMarkPoint()
        {
            // tipStr starts with the recognition word and collects a bracketed name for each
            // failed step plus a final success or failure word.
            string tipStr = "识别";
            MemoryStream ms = new MemoryStream();
            ImageOcrHelper imageOcrHelper = null;
            // The recognised marks are drawn on a copy of the page, shown on screen only: the page
            // itself is what the template saves and checks.
            System.Drawing.Bitmap marked = null;

            try
            {
                Rectangle[] anchorRectangles = null;
                List<Rectangle> objectBlokRecList = null;
                int result = 0;
                bool isSuccess = true;
                TemplateControlViewModel vm = null;

                // DataContext is a dependency property, readable only on the UI thread, hence the
                // blocking Invoke.
                this.Dispatcher.Invoke(new Action(delegate
                {
                    vm = DataContext as TemplateControlViewModel;
                }));
                //识别定位点（蓝红）
                anchorRectangles = new Rectangle[3];
                objectBlokRecList = new List<Rectangle>();
                Rectangle rec = new Rectangle();

                // A non-zero result ends the run with no marked copy and tipStr unchanged.
                result = GetRefRec(out anchorRectangles, out objectBlokRecList);
                if (result != 0)
                {
                    return;
                }

                // A blocking Invoke, so that the page is copied on the UI thread before it is
                // saved below on this thread: a GDI+ bitmap takes one thread at a time.
                this.Dispatcher.Invoke(new Action(delegate
                {
                    marked = BitmapHelper.AddArrowOnImage(vm.PageImageSource, anchorRectangles[0], new System.Drawing.Point(10, -10));
                    marked = BitmapHelper.AddArrowOnImage(marked, anchorRectangles[1], new System.Drawing.Point(10, -10));
                    marked = BitmapHelper.AddArrowOnImage(marked, anchorRectangles[2], new System.Drawing.Point(10, 10));
                }));

                // On page 1 only the anchors are recognised; the run stops there and reports
                // success.
                if (vm.CurrentPage == 1)
                {
                    tipStr += "成功";
                    return;
                }

                // The OCR helper works on a JPEG copy of the page held in ms, which finally
                // closes.
                vm.PageImageSource.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                imageOcrHelper = new ImageOcrHelper(ms);
                if (!imageOcrHelper.IsYes)
                {
                    MessageBox.Show("识别过程中发生错误");
                    return;
                }


                //识别准考证号
                List<Rect> boxes = new List<Rect>();
                result = imageOcrHelper.GetAdmissionRecList(anchorRectangles[2], out boxes);
                if (result != 0)
                {
                    isSuccess = false;
                    tipStr += "【准考证号】";
                }
                else
                {
                    int columCount;
                    List<Rect> oldresult = new List<Rect>(boxes);
                    if (CreateNewArray(oldresult, out columCount, out boxes))
                    {
                        // The grid is accepted only with exactly 10 rows. Example: 8 columns and
                        // 80 boxes give 80 / 8 = 10 and pass; 8 columns and 72 boxes fail.
                        if (boxes != null && boxes.Count != 0 && boxes.Count % 10 == 0 && boxes.Count / columCount == 10)
                        {
                            // Sort leaves the grid in row-major order, which AddMarkPoints indexes
                            // as rects[column + row * columns].
                            boxes = Sort(boxes, boxes.Count / columCount, columCount);
                            // A blocking Invoke is used so that boxes is still this grid when
                            // the UI thread reads it.
                            this.Dispatcher.Invoke(new Action(delegate
                            {
                                AddMarkPoints(TemplateControlViewModel.MarkPointType.Admission, boxes);
                            }));
                        }
                        else
                        {
                            isSuccess = false;
                            tipStr += "【准考证号】";
                        }
                    }
                    else
                    {
                        isSuccess = false;
                        tipStr += "【准考证号】";
                    }
                }
                // BeginInvoke calls of the same priority run in the order queued, so this call and
                // the later drawing calls finish before the finally block converts marked for
                // display.
                this.Dispatcher.BeginInvoke(new Action(delegate
                {
                    marked = BitmapHelper.AddArrowOnImage(marked, anchorRectangles[2], new System.Drawing.Point(10, 10));
                }));

                // Only when CurrentExamPageCount is 0 does the method go on to the violation,
                // absent and objective marks; a later sheet reports the admission step's result.
                if (CurrentExamPageCount != 0)
                {
                    tipStr += isSuccess ? "成功" : "失败";
                    return;
                }
                //识别违纪记点
                int findTop = 0;
                int findRight = 0;
                rec = new Rectangle();
                this.Dispatcher.Invoke(new Action(delegate
                {
                    // The search runs from the top-left anchor's row rightwards up to the
                    // bottom-right anchor's column.
                    findTop = anchorRectangles[2].Y;
                    findRight = anchorRectangles[1].X;
                }));
                // The violation mark is searched from anchor 2, bounded by findTop and findRight.
                result = imageOcrHelper.GetViolationRec(anchorRectangles[2], findTop, findRight, out rec);
                if (result != 0)
                {
                    isSuccess = false;
                    tipStr += "【违纪标记】";
                }
                else
                {

                    int violationRecX;
                    int violationRecY;
                    int violationRecWidth;
                    int violationRecHeight;
                    violationRecX = rec.X;
                    violationRecY = rec.Y;
                    violationRecWidth = rec.Width;
                    violationRecHeight = rec.Height;

                    this.Dispatcher.BeginInvoke(new Action(delegate
                    {
                        // Only one violation mark is kept: it replaces an earlier one.
                        AddMarkPoints(TemplateControlViewModel.MarkPointType.Violation, new List<Rect> { new Rect(violationRecX, violationRecY, violationRecWidth, violationRecHeight) });

                        marked = BitmapHelper.AddRectOnImage(marked, new Rectangle(violationRecX, violationRecY, violationRecWidth, violationRecHeight), System.Drawing.Color.Blue);
                    }));
                }

                this.Dispatcher.BeginInvoke(new Action(delegate
                {
                    marked = BitmapHelper.AddArrowOnImage(marked, anchorRectangles[2], new System.Drawing.Point(10, 10));
                }));

                //识别缺考记点
                if (result == 0)
                {
                    // The absent mark is looked for only when the violation mark was found, since
                    // rec is passed as its reference; result here still holds the violation step's
                    // value.
                    Rectangle lackTestRec = new Rectangle();
                    result = imageOcrHelper.GetLackTestRec(anchorRectangles[2], rec, out lackTestRec);
                    if (result != 0)
                    {
                        isSuccess = false;
                        tipStr += "【缺考标记】";
                    }
                    else
                    {
                        this.Dispatcher.BeginInvoke(new Action(delegate
                        {
                            AddMarkPoints(TemplateControlViewModel.MarkPointType.LackTest, new List<Rect> { new Rect(lackTestRec.X, lackTestRec.Y, lackTestRec.Width, lackTestRec.Height) });

                            marked = BitmapHelper.AddRectOnImage(marked, lackTestRec, System.Drawing.Color.Blue);
                        }));
                    }
                }

                this.Dispatcher.BeginInvoke(new Action(delegate
                {
                    marked = BitmapHelper.AddArrowOnImage(marked, anchorRectangles[2], new System.Drawing.Point(10, 10));
                }));

                //客观快识别
                try
                {
                    boxes = new List<Rect>();
                    // Each objective block is recognised on its own. A block whose boxes do not
                    // form a grid is skipped without marking the run as failed.
                    using (List<Rectangle>.Enumerator enumerator = objectBlokRecList.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            Rectangle objectBlokRec = enumerator.Current;
                            boxes = imageOcrHelper.GetObjectItemRecList(objectBlokRec);
                            int columCount = 0;
                            List<Rect> oldresult = new List<Rect>(boxes);
                            if (CreateNewArray(oldresult, out columCount, out boxes))
                            {
                                boxes = Sort(boxes, boxes.Count / columCount, columCount);
                                // A blocking Invoke is needed because boxes is reassigned on the
                                // next pass.
                                this.Dispatcher.Invoke(new Action(delegate
                                {
                                    AddMarkPoints(TemplateControlViewModel.MarkPointType.ObjectItem, boxes, objectBlokRec, columCount);
                                }));
                            }
                            boxes = null;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any exception while reading an objective block ends the whole objective
                    // step; blocks already added through the blocking Invoke stay on the grid.
                    Log.WriteLog("Template_Log", "模板功能出错, 原因如下：" + e.ToString());
                    MessageBox.Show(e.ToString());
                    isSuccess = false;
                    tipStr += "【客观题标记】";
                }
                this.Dispatcher.BeginInvoke(new Action(delegate
                {

                    marked = BitmapHelper.AddArrowOnImage(marked, anchorRectangles[2], new System.Drawing.Point(10, 10));
                }));
                //5.判断是否识别成功
                if (isSuccess)
                {
                    tipStr += "成功";
                }
                else
                {
                    tipStr += "失败";
                }
            }
            finally
            {

                // Runs after every return in the try, as well as on an exception.
                ms.Close();
                ms.Dispose();
                GC.Collect();
                GC.WaitForPendingFinalizers();
                if (imageOcrHelper != null)
                {
                    imageOcrHelper.Close();
                }
                // Queued after every drawing call, so marked is complete when it is converted. It
                // is saved as BMP and copied into a fresh stream for a BitmapImage, then shown on
                // imgPage1 for page 0 or imgPage2 otherwise.
                this.Dispatcher.BeginInvoke(new Action(delegate
                {
                    processBar.IsBusy = false;
                    this.IsEnabled = true;
                    if (marked != null)
                    {
                        MemoryStream markedStream = new MemoryStream();
                        marked.Save(markedStream, System.Drawing.Imaging.ImageFormat.Bmp);
                        System.Windows.Media.Imaging.BitmapImage markedImage = new System.Windows.Media.Imaging.BitmapImage();
                        markedImage.BeginInit();
                        markedImage.StreamSource = new MemoryStream(markedStream.ToArray());
                        markedImage.EndInit();
                        (((TemplateControlViewModel)DataContext).CurrentPage == 0 ? imgPage1 : imgPage2).Source = markedImage;
                    }
                    MessageBox.Show(tipStr);
                }));
            }
        }

        /// <summary>
        /// Turns what IdentifyMarkPoint recognised on the current page (page pixels) into marks on
        /// the page grid, through LabelFactory like the marks drawn by hand. Admission: the digit
        /// boxes, row by row with 10 rows, give one column mark per column with its 10 digits.
        /// ObjectItem: the option boxes, relative to block, give one objective mark with columCount
        /// options a row. Violation and LackTest: one mark each, replacing an earlier one.
        /// </summary>
        public void AddMarkPoints(TemplateControlViewModel.MarkPointType type, List<Rect> rects, Rectangle block = default(Rectangle), int columCount = 0)
        {
            TemplateControlViewModel vm = DataContext as TemplateControlViewModel;
            // Every position and size below is multiplied by the shared MarkPointViewModel.scale.
            double scale = MarkPointViewModel.scale;
            if (type == TemplateControlViewModel.MarkPointType.ObjectItem)
            {
                new ColumnBuildContext(this, vm, rects, block, columCount).CreateObjectLabels();
            }
            else if (type == TemplateControlViewModel.MarkPointType.Admission)
            {
                // rects holds 10 rows of equal length in row-major order, so Count / 10 is the
                // number of digit columns; 80 boxes give 8 columns.
                int columns = rects.Count / 10;
                for (int i = 0; i < columns; i++)
                {
                    // CurrentMarkPointType holds the requested type while labels are created and
                    // is reset to Default at the end.
                    vm.CurrentMarkPointType = type;
                    // The column label starts 3 up and 3 left of the column's row-0 box.
                    Label admissionLabel = LabelFactory.CreatLabel(vm, TemplateControlVMList, new Point((rects[i].Left - 3) * scale, (rects[i].Top - 3) * scale));
                    AdmissionViewModel admissionVM = admissionLabel.DataContext as AdmissionViewModel;
                    admissionVM.IsClearButtonVisible = Visibility.Visible;
                    admissionVM.MarkPointWidth = ((rects[i].Width + 3 * 2) * scale).ToString();
                    // The height runs from the top of the row-0 box to the bottom of the row-9 box
                    // at index i + columns * 9, plus 3 on each side and 1 more. Example: with 8
                    // columns and i 2, rows 0 and 9 are rects[2] and rects[74]; Top 100 and Bottom
                    // 400 give (300 + 7) * scale.
                    admissionVM.MarkPointHeight = ((rects[i + columns * 9].Bottom - rects[i].Top + 3 * 2 + 1) * scale).ToString();
                    admissionLabel.MouseDown += AdmissionLabel_MouseDown;
                    admissionLabel.MouseMove += AdmissionLabel_MouseMove;
                    for (int j = 0; j < 10; j++)
                    {
                        // Digit j of column i sits at index i + j * columns. Each digit label
                        // starts 1 up and 1 left of its box and is 3 larger in each direction.
                        Rect digit = rects[i + j * columns];
                        Label digitLabel = LabelFactory.CreatLabel(admissionLabel, vm, new Point((digit.Left - 1) * scale, (digit.Top - 1) * scale));
                        MarkPointViewModel digitVM = digitLabel.DataContext as MarkPointViewModel;
                        digitVM.MarkPointWidth = ((digit.Width + 3) * scale).ToString();
                        digitVM.MarkPointHeight = ((digit.Height + 3) * scale).ToString();
                        vm.CurrentGrid.Children.Add(digitLabel);
                    }
                    // Added after its digit labels, so the column label lies above them in the
                    // grid's z-order.
                    vm.CurrentGrid.Children.Add(admissionLabel);
                    admissionVM.IsCloneButtonVisible = Visibility.Visible;
                }
            }
            else
            {
                // For Violation and LackTest, the earlier label of that kind is removed from the
                // grid before a new one is built from rects[0], without padding.
                MarkPointViewModel earlier = type == TemplateControlViewModel.MarkPointType.Violation ? (MarkPointViewModel)vm.ViolationSign : vm.LackTestSign;
                if (earlier != null)
                {
                    vm.CurrentGrid.Children.Remove(earlier.LabelControl);
                }
                vm.CurrentMarkPointType = type;
                Label label = LabelFactory.CreatLabel(vm, TemplateControlVMList, new Point(rects[0].X * scale, rects[0].Y * scale));
                MarkPointViewModel markVM = label.DataContext as MarkPointViewModel;
                markVM.MarkPointWidth = (rects[0].Width * scale).ToString();
                markVM.MarkPointHeight = (rects[0].Height * scale).ToString();
                label.MouseDown += NormalLabel_MouseDown;
                label.MouseMove += NormalLabel_MouseMove;
                vm.CurrentGrid.Children.Add(label);
            }
            vm.CurrentMarkPointType = TemplateControlViewModel.MarkPointType.Default;
        }

        /// <summary>
        /// The other half of ColumnBuildContext: what CreateObjectLabels builds one objective block's
        /// labels from. ViewModel holds the page's view model, result the recognised option boxes,
        /// Control the control whose handlers the labels get, objectBlokRec the block's rectangle
        /// on the page.
        /// </summary>
        private sealed partial class ColumnBuildContext
        {
            public TemplateControlViewModel ViewModel;
            public List<Rect> result;
            public TemplateControl Control;
            public Rectangle objectBlokRec;
            /// <summary>
            /// Options per row in the block: the column count that CreateNewArray found for it.
            /// </summary>
            public int columCount;

            /// <summary>
            /// result keeps a reference to the list passed in; the list is not copied.
            /// </summary>
            public ColumnBuildContext(TemplateControl control, TemplateControlViewModel viewModel, List<Rect> result, Rectangle objectBlokRec, int columCount)
            {
                Control = control;
                ViewModel = viewModel;
                this.result = result;
                this.objectBlokRec = objectBlokRec;
                this.columCount = columCount;
            }
        }

        private void btnCheckTemplate_Click(object sender, RoutedEventArgs e)
        {
            // Only success is reported here; CheckTemplate shows its own messages for the failures
            // it finds directly.
            if (CheckTemplate())
            {
                MessageBox.Show("检测成功");
            }
        }

        /// <summary>
        /// 检查模板的总方法，包括前后两面
        /// </summary>
        private bool CheckTemplate()
        {
            // Runs the checks in a fixed order and stops at the first that fails. The order is:
            // editing started, back image present, back anchors and objective marks on two-page
            // templates, sign area matching the auto-anchor setting, face anchors, admission, face
            // objective marks, question numbers and mark boundaries.
            TemplateControlViewModel vm = DataContext as TemplateControlViewModel;
            if (vm == null)
            {
                return false;
            }

            // Both page grids holding a single child is taken to mean the template has not been
            // edited.
            if (vm.PageGrid[0].Children.Count == 1 && vm.PageGrid[1].Children.Count == 1)
            {
                MessageBox.Show("您尚未编辑模板");
                return false;
            }

            //缺少背面图片时提示添加
            if (this.imgPage2.Source == null && vm.TemplateFile.PageCount == "2")
            {
                // OK switches to the back page's tab, swaps the face and back tab backgrounds and
                // scrolls to the start, and the check fails. Cancel turns the template into a
                // one-page template and carries on.
                if (MessageBox.Show("当前科目格式文件不含有答题卡背面图片，是否添加？", "操作提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    this.imageTabControl.SelectedIndex = 1;
                    this.stpelFace.Background = Brushes.Transparent;
                    this.stpelBack.Background = Brushes.White;
                    this.ScvImageScroviewer.ScrollToHorizontalOffset(0);
                    return false;
                }
                vm.TemplateFile.PageCount = "1";
            }

            if (vm.TemplateFile.PageCount == "2")
            {
                if (!CheckAnchorBack())
                {
                    return false;
                }
                if (!CheckObjectBack())
                {
                    return false;
                }
            }

            // A sign area is required unless the template anchors automatically, and must not be
            // defined when it does.
            if (vm.SignAreaSign == null && !vm.TemplateFile.IsAutoAnchor)
            {
                MessageBox.Show("标识区域未定义");
                return false;
            }

            if (vm.SignAreaSign != null && vm.TemplateFile.IsAutoAnchor)
            {
                MessageBox.Show("自动定位时定义了标识区");
                return false;
            }

            if (!CheckAnchorFace())
            {
                return false;
            }
            if (!CheckAdmission())
            {
                return false;
            }
            if (!CheckObjectFace())
            {
                return false;
            }
            if (!vm.GetQuestionNumber())
            {
                return false;
            }
            if (!vm.CheckMarkSignBoundary())
            {
                return false;
            }
            return true;
        }
        #endregion
    }
}
