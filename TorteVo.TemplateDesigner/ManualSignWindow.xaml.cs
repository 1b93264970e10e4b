/*
 * Lets the user place, drag and delete rectangular mark boxes over a cropped copy of one mark
 * region of the page image, then rebuilds that region's item labels on the parent template grid
 * from those boxes. The constructor takes the parent view model and a MarkPointViewModel that is
 * either an object region or an admission-number region. Window_Loaded crops and shows the region,
 * and only then sets the ManualSignWindowViewModel DataContext, which every box handler needs for
 * the current selection and the drag start. On OK, GetNewList orders the boxes row by row, and
 * btnOk_Click replaces the old item labels with scaled copies of the boxes.
 */
using TorteVo.TemplateDesigner.ViewModel;
using TorteVo.Core.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Drawing;
using System.IO;
using System.Windows.Media.Media3D;

namespace TorteVo.TemplateDesigner
{
    public partial class ManualSignWindow : Window
    {
        /// <summary>
        /// Owner of the template grid (CurrentGrid) and the page bitmap; btnOk_Click writes the new
        /// labels into its grid.
        /// </summary>
        private TemplateControlViewModel parentvm;
        /// <summary>
        /// The constructor sets at most one of obVMTemp and adVMTemp. The code below treats
        /// obVMTemp != null as object mode and everything else as admission mode; if neither field
        /// is set, Window_Loaded closes the dialog.
        /// </summary>
        private ObjectViewModel obVMTemp;
        private AdmissionViewModel adVMTemp;

        public ManualSignWindow(TemplateControlViewModel vm,
            MarkPointViewModel markVMTemp)
        {
            InitializeComponent();

            this.parentvm = vm;

            // Any other MarkPointViewModel subtype leaves both fields null.
            if (markVMTemp is ObjectViewModel)
            {
                this.obVMTemp = markVMTemp as ObjectViewModel;
            }

            else if (markVMTemp is AdmissionViewModel)
            {
                this.adVMTemp = markVMTemp as AdmissionViewModel;
            }
        }


        private void gridTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, hence the check.
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult is only allowed when the window was opened with ShowDialog;
            // false tells the caller nothing changed.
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
            //进行排序，保存robject信息
            //按照上下位置进行排序
            List<Label> source = new List<Label>();
            List<Label> destList = new List<Label>();

            // Only Label children count as boxes. source is a separate list, so GetNewList
            // emptying it leaves the grid's children untouched.
            foreach (var temp in gridLabelParent.Children)
            {
                if (temp is Label)
                {
                    source.Add((Label)temp);
                }
            }

            // GetNewList returns 0 when every box was placed, 1 when a row could not be formed,
            // and 2 when admission mode finds a row with more than one box. On success destList
            // holds the boxes top row first, each row left to right.
            int res = GetNewList(source, destList);

            if (res == 2)
            {
                MessageBox.Show("准考证号仅支持单列编辑");
                return;
            }
            if (res == 1)
            {
                MessageBox.Show("解析标记区块失败，请检查后重新编辑");
                return;
            }

            // The old item labels and the region label are taken off the grid before the new items
            // are made. The region label is added back after them, so it ends up after every item
            // in Children and draws above them.
            if (obVMTemp!=null)
            {
                
                foreach (ObjectItemViewModel oldItem in obVMTemp.ObjectItemList)
                {
                    parentvm.CurrentGrid.Children.Remove(oldItem.LabelControl);
                }
                obVMTemp.ObjectItemList.Clear();
                parentvm.CurrentGrid.Children.Remove(obVMTemp.LabelControl);

                foreach (Label item in destList)
                {
                    // CreatLabel is given the region label and the parent, and its DataContext is
                    // read as the item view model whose LabelControl is then placed.
                    ObjectItemViewModel objectItem = LabelFactory.CreatLabel(obVMTemp.LabelControl, parentvm).DataContext as ObjectItemViewModel;

                    // This dialog shows the region's crop at image size, so a box's position is
                    // offset by the region's unscaled corner and then multiplied by
                    // MarkPointViewModel.scale, like its size. The right and bottom margins are
                    // always 0.
                    objectItem.LabelControl.Margin =
                        new Thickness((int.Parse(obVMTemp.OriginalMarkPointX) + item.Margin.Left) * MarkPointViewModel.scale, (int.Parse(obVMTemp.OriginalMarkPointY) + item.Margin.Top) * MarkPointViewModel.scale,
                            0, 0);
                    objectItem.LabelControl.Width = item.Width * MarkPointViewModel.scale;
                    objectItem.LabelControl.Height = item.Height * MarkPointViewModel.scale;
                    // The scaled margin and size are both applied and stored as the item's
                    // original values.
                    objectItem.SetLabelOriginalMarginAndWH(objectItem.LabelControl.Margin.Left,
                        objectItem.LabelControl.Margin.Top, objectItem.LabelControl.Width,
                        objectItem.LabelControl.Height);
                    parentvm.CurrentGrid.Children.Add(objectItem.LabelControl);
                }
                parentvm.CurrentGrid.Children.Add(obVMTemp.LabelControl);

            }
            else
            {
                // Admission mode needs exactly ten boxes. GetNewList has already required one box
                // per row, so this means ten rows of one.
                if (destList.Count != 10)
                {
                    MessageBox.Show("考号子项数量错误，请检查后重新编辑");
                    return;
                }
                
                foreach (AdmissionItemViewModel oldItem in adVMTemp.AdmissionItemList)
                {
                    parentvm.CurrentGrid.Children.Remove(oldItem.LabelControl);
                }
                adVMTemp.AdmissionItemList.Clear();
                parentvm.CurrentGrid.Children.Remove(adVMTemp.LabelControl);

                foreach (Label item in destList)
                {
                    AdmissionItemViewModel admissionItem = LabelFactory.CreatLabel(adVMTemp.LabelControl, parentvm).DataContext as AdmissionItemViewModel;

                    admissionItem.LabelControl.Margin =
                        new Thickness((int.Parse(adVMTemp.OriginalMarkPointX) + item.Margin.Left) * MarkPointViewModel.scale, (int.Parse(adVMTemp.OriginalMarkPointY) + item.Margin.Top) * MarkPointViewModel.scale,
                            0, 0);
                    admissionItem.LabelControl.Width = item.Width * MarkPointViewModel.scale;
                    admissionItem.LabelControl.Height = item.Height * MarkPointViewModel.scale;
                    admissionItem.SetLabelOriginalMarginAndWH(admissionItem.LabelControl.Margin.Left,
                        admissionItem.LabelControl.Margin.Top, admissionItem.LabelControl.Width,
                        admissionItem.LabelControl.Height);
                    parentvm.CurrentGrid.Children.Add(admissionItem.LabelControl);
                }
                parentvm.CurrentGrid.Children.Add(adVMTemp.LabelControl);
            }

            // Only reached when the rebuild finished; each error path above returns with the
            // dialog still open and the grid unchanged.
            this.DialogResult = true;
            this.Close();

        }

        /// <summary>
        /// Recursive: each call takes the topmost remaining box as the target, moves every box that
        /// overlaps it vertically into newList sorted by Left, removes those boxes from source, and
        /// recurses on the rest. The depth therefore equals the number of rows, and source ends
        /// empty. Example: tops 0, 2 and 30, all with height 16. The first call takes the boxes at
        /// 0 and 2 (2 + 16 &gt; 0 and 2 &lt; 16), the second takes the box at 30, and the third
        /// sees an empty list and returns 0.
        /// </summary>
        private int GetNewList(List<Label> source, List<Label> newList)
        {
            if (source == null || source.Count == 0)
                return 0;

            // byTop and row are lazy LINQ queries over source and are re-evaluated each time they
            // are used.
            var byTop = source.OrderBy(item => item.Margin.Top);
            var targetLabel = byTop.ElementAt(0);
            // For example, a target at Top 10 with Height 16 and a label at Top 20 give 20 < 26,
            // so they share a row. A target with Height 0 fails the test even against itself,
            // which leaves the row empty.
            var row = byTop.Where(item =>
                (item.Margin.Top + item.Height > targetLabel.Margin.Top &&
                 item.Margin.Top < targetLabel.Margin.Top + targetLabel.Height));

            if (row == null || row.Count() == 0)
            {
                return 1;
            }

            // In object mode ColumnCount is overwritten on every row. After the last call it holds
            // the count of the bottom row, and it is set even if a later row fails.
            if (obVMTemp!=null)
            {
                obVMTemp.ColumnCount = row.Count();
            }
            else
            {
                // Admission mode allows one box per row; two overlapping boxes return 2.
                if (row.Count() != 1)
                {
                    return 2;
                }
            }
            var sortedRow = row.OrderBy((item) => item.Margin.Left);
            // The row is copied to a list before anything is removed, because removing from source
            // while enumerating a query over it would throw InvalidOperationException.
            var rowCopy = new List<Label>(sortedRow);
            foreach (Label tempLabel in rowCopy)
            {
                newList.Add(tempLabel);
                source.Remove(tempLabel);
            }

            return GetNewList(source, newList);

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The load continues when obVMTemp has both sizes set, or failing that when adVMTemp
            // does; otherwise the dialog closes. An obVMTemp with a missing size falls through to
            // adVMTemp, which the constructor left null, so the dialog closes.
            if (this.obVMTemp == null || obVMTemp.MarkPointWidth == null || obVMTemp.MarkPointHeight == null)
            {
                if (this.adVMTemp == null ||
                    this.adVMTemp.MarkPointWidth == null ||
                    this.adVMTemp.MarkPointHeight == null)
                {
                    MessageBox.Show("格式点不正确");
                    this.DialogResult = false;
                    this.Close();
                    return;
                }
            }

            //加载图片
            if (this.parentvm.PageImageSource == null)
            {
                MessageBox.Show("请先载入图片");
                this.DialogResult = false;
                this.Close();
                return;
            }

            if (this.obVMTemp != null)
            {
                this.txbAreaWidth.Text = obVMTemp.OriginalMarkPointWidth;
                this.txbAreaHeight.Text = obVMTemp.OriginalMarkPointHeight;

                // The crop uses the unscaled Original values, so int.Parse throws if any of them
                // is not a whole number, and Clone needs the rectangle to lie inside
                // PageImageSource.
                System.Drawing.Rectangle cloneRectangle = new System.Drawing.Rectangle(int.Parse(obVMTemp.OriginalMarkPointX),
                    int.Parse(obVMTemp.OriginalMarkPointY), int.Parse(obVMTemp.OriginalMarkPointWidth),
                    int.Parse(obVMTemp.OriginalMarkPointHeight));

                Bitmap srcMarkPointBitmap = parentvm.PageImageSource.Clone(cloneRectangle, parentvm.PageImageSource.PixelFormat);

                BitmapImage bitmapImg = new BitmapImage();

                using (MemoryStream ms = new MemoryStream())
                {
                    //遇到谷歌缓存问题，这里变为每次都重新读取图像
                    srcMarkPointBitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);

                    bitmapImg.BeginInit();
                    // BitmapImage reads from a fresh stream over a copy of the bytes. That copy is
                    // not disposed, so it stays readable after ms is closed.
                    bitmapImg.StreamSource = new MemoryStream(ms.ToArray());
                    bitmapImg.EndInit();

                    ms.Close();
                }


                this.imgMark.Source = bitmapImg;
                // UpdateLayout runs layout now, so the ActualWidth and ActualHeight values read
                // below reflect the new image.
                this.UpdateLayout();


                // The height has a floor: a region 100 high gives Max(150, 270) + 70 = 340, and
                // one 300 high gives 350 + 70 = 420.
                this.Height = Math.Max(int.Parse(obVMTemp.OriginalMarkPointHeight) + 50, 270) + 70;
                this.Width = 208 + this.gridLabelParent.ActualWidth;

                // The DataContext is only set here, after the image is in place; until then every
                // box handler returns at its null check. MaxWidth and MaxHeight come from the
                // image's laid-out size.
                ManualSignWindowViewModel vm = new ManualSignWindowViewModel();
                vm.MaxWidth = imgMark.ActualWidth;
                vm.MaxHeight = imgMark.ActualHeight;
                this.DataContext = vm;
            }
            else
            {
                // Same steps as the object branch, using the admission region's values.
                this.txbAreaWidth.Text = adVMTemp.OriginalMarkPointWidth;
                this.txbAreaHeight.Text = adVMTemp.OriginalMarkPointHeight;

                System.Drawing.Rectangle cloneRectangle = new System.Drawing.Rectangle(int.Parse(adVMTemp.OriginalMarkPointX),
                    int.Parse(adVMTemp.OriginalMarkPointY), int.Parse(adVMTemp.OriginalMarkPointWidth),
                    int.Parse(adVMTemp.OriginalMarkPointHeight));

                Bitmap srcMarkPointBitmap = parentvm.PageImageSource.Clone(cloneRectangle, parentvm.PageImageSource.PixelFormat);

                BitmapImage bitmapImg = new BitmapImage();

                using (MemoryStream ms = new MemoryStream())
                {
                    //遇到谷歌缓存问题，这里变为每次都重新读取图像
                    srcMarkPointBitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);

                    bitmapImg.BeginInit();
                    bitmapImg.StreamSource = new MemoryStream(ms.ToArray());
                    bitmapImg.EndInit();

                    ms.Close();
                }


                this.imgMark.Source = bitmapImg;
                this.UpdateLayout();


                this.Height = Math.Max(int.Parse(adVMTemp.OriginalMarkPointHeight) + 50, 270) + 70;
                this.Width = 208 + this.gridLabelParent.ActualWidth;

                ManualSignWindowViewModel vm = new ManualSignWindowViewModel();
                vm.MaxWidth = imgMark.ActualWidth;
                vm.MaxHeight = imgMark.ActualHeight;
                this.DataContext = vm;


            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Deletes only the selected box; with nothing selected the click does nothing.
            ManualSignWindowViewModel vm = this.DataContext as ManualSignWindowViewModel;

            if (vm == null)
                return;

            if (vm.CurrentLabel != null)
            {
                gridLabelParent.Children.Remove(vm.CurrentLabel);

                vm.CurrentLabel = null;
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            ManualSignWindowViewModel vm = this.DataContext as ManualSignWindowViewModel;

            if (vm == null)
                return;

            // A blank box keeps the default size; anything that is not a whole number is refused.
            int markWidth = 20, markHeight = 16;
            // Each text box is checked separately: blank keeps its default, a whole number
            // replaces it, and anything else stops here. A height of 0 is accepted, but such a box
            // makes GetNewList return 1 once it is the topmost box left, because it cannot overlap
            // even itself.
            if ((!string.IsNullOrWhiteSpace(txbMarkWidth.Text) && !int.TryParse(txbMarkWidth.Text, out markWidth)) ||
                (!string.IsNullOrWhiteSpace(txbMarkHeight.Text) && !int.TryParse(txbMarkHeight.Text, out markHeight)))
            {
                MessageBox.Show("标记宽高须为整数");
                return;
            }

            Label newLabel = new Label();

            //设置宽高
            newLabel.Width = markWidth;
            newLabel.Height = markHeight;

            //设置框
            newLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            newLabel.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            newLabel.BorderThickness = new Thickness(1.5);
            // New boxes start at the top-left corner of gridLabelParent with a green border, the
            // colour this window uses for the selected box; unselected boxes are red.
            newLabel.Margin = new Thickness(0, 0, 0, 0);
            newLabel.BorderBrush = System.Windows.Media.Brushes.Green;

            // Each box gets its own click and drag handlers, which feed the selection and drag
            // state kept in the DataContext.
            newLabel.MouseLeftButtonDown += new MouseButtonEventHandler(lbl_MouseLeftButtonDown);
            newLabel.MouseMove += new MouseEventHandler(lbl_MouseMove);

            gridLabelParent.Children.Add(newLabel);

            vm.CurrentLabel = newLabel;
        }

        /// <summary>
        /// 左键按下时，绑定坐标以及一些必要操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lbl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ManualSignWindowViewModel vm = this.DataContext as ManualSignWindowViewModel;
            if (vm == null)
                return;

            //先将所有的时候都改为红色
            foreach (var temp in this.gridLabelParent.Children)
            {
                // Every box goes red first, then only the clicked one is made green.
                if (temp is Label)
                {
                    ((Label)temp).BorderBrush = System.Windows.Media.Brushes.Red;
                }
            }


            Label targetLabel = sender as Label;

            if (targetLabel != null)
            {
                //记录鼠标在gridLabelParent的位置
                vm.MouseDownPoint = Mouse.GetPosition(gridLabelParent);
                // The pointer position and the box's starting margin are stored together;
                // lbl_MouseMove adds the pointer's movement since this point to that margin.
                vm.MarkPointPosition = new System.Windows.Point(targetLabel.Margin.Left, targetLabel.Margin.Top);

                vm.CurrentLabel = targetLabel;

                targetLabel.BorderBrush = System.Windows.Media.Brushes.Green;
            }
        }

        /// <summary>
        /// 进行拖动，应该是有最大长宽限制的
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lbl_MouseMove(object sender, MouseEventArgs e)
        {
            ManualSignWindowViewModel vm = this.DataContext as ManualSignWindowViewModel;
            if (vm == null)
                return;

            // Acts only while the left button is held and a box is selected. The handler is
            // attached to the box, so it fires only while the pointer is over that box.
            if (e.LeftButton == MouseButtonState.Pressed && vm.CurrentLabel != null)
            {
                System.Windows.Point currentMarkPoint = Mouse.GetPosition(gridLabelParent);

                // The new position is the start margin plus the pointer's movement, capped so the
                // box's right and bottom edges stay inside gridLabelParent, then truncated to
                // whole pixels. Example: a start margin of (10, 5), a press at (30, 20) and a
                // pointer now at (50, 28) give (30, 13); with a grid 100 wide and a box 20 wide, X
                // can be at most 80.
                int newMarkPointX = (int)Math.Min(vm.MarkPointPosition.X + currentMarkPoint.X - vm.MouseDownPoint.X,
                    gridLabelParent.ActualWidth - vm.CurrentLabel.ActualWidth);
                int newMarkPointY = (int)Math.Min(vm.MarkPointPosition.Y + currentMarkPoint.Y - vm.MouseDownPoint.Y,
                    gridLabelParent.ActualHeight - vm.CurrentLabel.ActualHeight);

                vm.CurrentLabel.Margin = new Thickness(newMarkPointX, newMarkPointY, 0, 0);
                vm.CurrentLabel = vm.CurrentLabel;
            }
        }

        private void imgMark_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ManualSignWindowViewModel vm = this.DataContext as ManualSignWindowViewModel;
            if (vm == null)
                return;
            //先将所有的时候都改为红色
            foreach (var temp in this.gridLabelParent.Children)
            {
                if (temp is Label)
                {
                    ((Label)temp).BorderBrush = System.Windows.Media.Brushes.Red;
                }
            }


            // Clicking the image clears the selection after turning every box red, so Delete then
            // does nothing.
            vm.CurrentLabel = null;
        }
    }
}
