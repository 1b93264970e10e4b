/*
 * Connects a TWAIN scanner and image files to the template designer's two page views, and runs the
 * toolbar that chooses which kind of mark to draw. Scanner window messages reach WndProc, which
 * hands them to the scanner object and removes the hook and closes the source once the session
 * ends. After a transfer it decodes two page files through a GDI+ to BMP to WPF pipeline, stores
 * both bitmap forms in the view model and turns on the design flags. Loading a JPEG runs the same
 * pipeline for the selected page, and switching tabs sets CurrentPage and then rebinds every mark
 * list. The mark buttons behave as one exclusive group: each clears the others, checks a per-paper
 * limit, and puts the model into CreateMarkPoint.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.IO;
using TorteVo.TemplateDesigner.ViewModel;
using TorteVo.Core.ViewModel;
using System.Windows.Interop;
using TwainLib;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

namespace TorteVo.TemplateDesigner
{
    /// <summary>
    /// TemplateControl.xaml 的交互逻辑
    /// </summary>
    public partial class TemplateControl : System.Windows.Controls.UserControl
    {
        #region 扫描仪

        /// <summary>
        /// Has the HwndSourceHook signature. It does nothing and returns zero when the DataContext
        /// is not a TemplateControlViewModel. It never sets handled, so the window's other message
        /// processing still sees every message.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            var model = this.DataContext as TemplateControlViewModel;
            if (model == null)
            {
                return IntPtr.Zero;
            }
            // The scanner library takes a WinForms Message, so the raw Win32 parameters are copied
            // into one before PassMessage is called.
            Message m = new Message();
            m.HWnd = hwnd;
            m.Msg = msg;
            m.WParam = wParam;
            m.LParam = lParam;

            TwainCommand cmd = scanner.PassMessage(ref m);
            // Not means the message has nothing to do with the scanner, so it passes through
            // untouched.
            if (cmd == TwainCommand.Not)
                return IntPtr.Zero;

            switch (cmd)
            {
                // CloseRequest, CloseOk and Null all end the session the same way: the hook comes
                // off this window's HwndSource so no more messages reach the scanner, and then the
                // source is closed.
                case TwainCommand.CloseRequest:
                    {
                        HwndSource source = HwndSource.FromHwnd(hwnd);
                        source.RemoveHook(WndProc);
                        scanner.CloseSrc();
                        break;
                    }
                case TwainCommand.CloseOk:
                    {
                        HwndSource source = HwndSource.FromHwnd(hwnd);
                        source.RemoveHook(WndProc);
                        scanner.CloseSrc();
                        break;
                    }
                // The scanner has images ready. Both pages are written to files first, and the
                // session is torn down before the slower decoding starts.
                case TwainCommand.TransferReady:
                    {
                        string filePath1 = "";
                        string filePath2 = "";
                        bool isSucceed = false;
                        // The call fills two paths, one for page 1 and one for page 2. The files
                        // are only read when it reports success.
                        isSucceed = scanner.AutoTransferPictures(out filePath1,out filePath2);

                        HwndSource source = HwndSource.FromHwnd(hwnd);
                        source.RemoveHook(WndProc);
                        scanner.CloseSrc();

                        // Each page takes the same path. The file is read completely into memory,
                        // decoded by GDI+, forced to 96 dpi and 24-bit RGB, re-encoded as BMP and
                        // then loaded into a WPF BitmapImage.
                        if (isSucceed)
                        {
                            //第一页
                            FileStream filestream = new FileStream(filePath1, FileMode.Open);
                            // The whole file goes into a byte array, so the GDI+ bitmap is built
                            // over a MemoryStream and not over the file.
                            byte[] imgByte = new byte[filestream.Length];
                            filestream.Read(imgByte, 0, (int)filestream.Length);

                            Bitmap fileBitmap = new System.Drawing.Bitmap(new MemoryStream(imgByte));
                            // WPF sizes an image as pixels × 96 / dpi. A 2480-pixel-wide scan
                            // tagged 300 dpi would give a Width of 793.6, while at 96 dpi the
                            // Width equals the pixel count, and that value is what the display
                            // scaling below multiplies.
                            fileBitmap.SetResolution(96f, 96f);
    
                            Bitmap bitmap = new System.Drawing.Bitmap(fileBitmap);
                            // Cloning into Format24bppRgb makes the stored bitmap 24-bit RGB
                            // whatever format the scanner produced, for example 1-bit or 8-bit
                            // indexed.
                            bitmap = bitmap.Clone(new System.Drawing.Rectangle(0, 0, fileBitmap.Width, fileBitmap.Height), System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                            // fileBitmap can be disposed here because the GDI+ copy and clone no
                            // longer depend on it, while the file stream stays open until the BMP
                            // round trip has finished.
                            fileBitmap.Dispose();
                            // The BMP round trip hands WPF an already-converted image. That image
                            // goes into pageImage for display, and the GDI+ bitmap goes into
                            // pageImageSource.
                            MemoryStream bitmapStream = new MemoryStream();
                            bitmap.Save(bitmapStream, System.Drawing.Imaging.ImageFormat.Bmp);

                            BitmapImage bitmapimage = new BitmapImage();
                            bitmapimage.BeginInit();
                            // ToArray copies the encoded bytes into a new stream, so closing
                            // bitmapStream afterwards does not affect the BitmapImage.
                            bitmapimage.StreamSource = new System.IO.MemoryStream(bitmapStream.ToArray());
                            bitmapimage.EndInit();

                            bitmapStream.Close();

                            filestream.Close();
                            // Index 0 is the front page and index 1 the back page. The same
                            // indexing is used by every per-page flag array below.
                            model.pageImage[0] = bitmapimage;
                            model.pageImageSource[0] = bitmap;
                            imgPage1.Source = bitmapimage;
                            // The on-screen size is the image's DIP size times the shared scale.
                            // With scale 0.5, a 2480 × 3508 page is shown at 1240 × 1754, and
                            // Uniform stretch keeps the aspect ratio.
                            imgPage1.Width = bitmapimage.Width * MarkPointViewModel.scale;
                            imgPage1.Height = bitmapimage.Height * MarkPointViewModel.scale;
                            imgPage1.Stretch = Stretch.Uniform;
                            //第二页
                            filestream = new FileStream(filePath2, FileMode.Open);
                            imgByte = new byte[filestream.Length];
                            filestream.Read(imgByte, 0, (int)filestream.Length);

                            fileBitmap = new System.Drawing.Bitmap(new MemoryStream(imgByte));
                            fileBitmap.SetResolution(96f, 96f);

                            bitmap = new System.Drawing.Bitmap(fileBitmap);
                            bitmap = bitmap.Clone(new System.Drawing.Rectangle(0, 0, fileBitmap.Width, fileBitmap.Height), System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                            fileBitmap.Dispose();
                            bitmapStream = new MemoryStream();
                            bitmap.Save(bitmapStream, System.Drawing.Imaging.ImageFormat.Bmp);

                             bitmapimage = new BitmapImage();
                            bitmapimage.BeginInit();
                            bitmapimage.StreamSource = new System.IO.MemoryStream(bitmapStream.ToArray());
                            bitmapimage.EndInit();

                            bitmapStream.Close();
                            filestream.Close();

                            model.pageImage[1] = bitmapimage;
                            model.pageImageSource[1] = bitmap;
                            imgPage2.Source = bitmapimage;
                            imgPage2.Width = bitmapimage.Width * MarkPointViewModel.scale;
                            imgPage2.Height = bitmapimage.Height * MarkPointViewModel.scale;
                            imgPage2.Stretch = Stretch.Uniform;
                            

                            //更新状态
                            model.canDesignerTemplate[0] = true;
                            model.canDesignerTemplate[1] = true;
                            model.CanDesignerTemplate = true;
                            // The face template is unlocked on page 0 only when the exam page
                            // count is the string "1". The aggregate CanDesignerFaceTemplate is
                            // set to true either way.
                            if (model.TemplateFile.ExamCurrentPageCount == "1")
                            {
                                model.canDesignerFaceTemplate[0] = true;
                            }
                            model.CanDesignerFaceTemplate = true;
                            model.canDesignerObjectTemplate[0] = true;
                            model.canDesignerObjectTemplate[1] = true;
                            model.CanDesignerObjectTemplate = true;
                            model.canDesignerSignArea[0] = true;
                            model.CanDesignerSignArea = true;
                            model.canDesignerAdmission[0] = true;
                            model.CanDesignerAdmission = true;
                            model.CanLoadTemplate = true;
                            model.canExportPicture[0] = true;
                            model.canExportPicture[1] = true;
                            model.CanExportPicture = true;
                        }

                        // Finish runs whether or not the transfer succeeded, after the hook has
                        // already been removed.
                        scanner.Finish();
                        break;
                    }
                case TwainCommand.Null:
                    {
                        HwndSource source = HwndSource.FromHwnd(hwnd);
                        source.RemoveHook(WndProc);
                        scanner.CloseSrc();
                        break;
                    }
                // Device events are ignored, and the hook stays in place so later messages are
                // still processed.
                case TwainCommand.DeviceEvent:
                    {
                        break;
                    }
            }
            return IntPtr.Zero;
        }

        #endregion 扫描仪

        /// <summary>
        /// 导出图片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnExportPicture_Click(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as TemplateControlViewModel;
            if (model != null)
            {
                // This uses the WinForms dialog, so the result is compared with DialogResult.OK
                // and not with a nullable bool.
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.Filter = "jpg files (*.jpg)|*.jpg";
                dlg.RestoreDirectory = true;
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    FileStream fs = System.IO.File.Create(dlg.FileName);
                    // Whatever GDI+ image PageImageSource exposes is written as JPEG into the
                    // chosen file, replacing any existing file.
                    model.PageImageSource.Save(fs, System.Drawing.Imaging.ImageFormat.Jpeg);
                    fs.Close();
                    fs.Dispose();
                }
            }
        }

        /// <summary>
        /// 加载图片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnLoadPicture_Click(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as TemplateControlViewModel;
            if (model != null)
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Filter = "jpg files (*.jpg)|*.jpg";
                dlg.RestoreDirectory = true;
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Only JPEG files are offered. The image goes through the same read, 96 dpi,
                    // 24-bit and BMP-to-BitmapImage pipeline as a scanned page.
                    FileStream filestream = new FileStream(dlg.FileName, FileMode.Open);
                    byte[] imgByte = new byte[filestream.Length];
                    filestream.Read(imgByte, 0, (int)filestream.Length);

                    Bitmap fileBitmap = new System.Drawing.Bitmap(new MemoryStream(imgByte));
                    fileBitmap.SetResolution(96f, 96f);
                    Bitmap bitmap = new System.Drawing.Bitmap(fileBitmap);
                    bitmap = bitmap.Clone(new System.Drawing.Rectangle(0, 0, fileBitmap.Width, fileBitmap.Height), System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                    fileBitmap.Dispose();

                    MemoryStream bitmapStream = new MemoryStream();
                    bitmap.Save(bitmapStream, System.Drawing.Imaging.ImageFormat.Bmp);

                    BitmapImage bitmapimage = new BitmapImage();
                    bitmapimage.BeginInit();
                    bitmapimage.StreamSource = new System.IO.MemoryStream(bitmapStream.ToArray());
                    bitmapimage.EndInit();

                    bitmapStream.Close();

                    filestream.Close();

                    // Unlike a scan, which writes both indexed slots, this assigns the single-page
                    // PageImage and PageImageSource properties and sets only the aggregate Can
                    // flags.
                    model.PageImage = bitmapimage;
                    model.PageImageSource = bitmap;

                    model.CanDesignerTemplate = true;
                    model.CanLoadTemplate = true;
                    model.CanDesignerFaceTemplate = true;
                    model.CanDesignerObjectTemplate = true;
                    model.CanDesignerSignArea = true;
                    model.CanDesignerAdmission = true;
                    model.CanExportPicture = true;

                    // The image view is chosen by CurrentPage: 0 fills imgPage1 and any other
                    // value fills imgPage2.
                    if (model.CurrentPage == 0)
                    {
                        imgPage1.Source = bitmapimage;
                        imgPage1.Width = bitmapimage.Width * MarkPointViewModel.scale;
                        imgPage1.Height = bitmapimage.Height * MarkPointViewModel.scale;
                        imgPage1.Stretch = Stretch.Uniform;
                    }
                    else
                    {
                        // Putting an image on the back page marks the template as two pages. The
                        // value is stored as the string "2".
                        model.TemplateFile.PageCount = "2";
                        imgPage2.Source = bitmapimage;
                        imgPage2.Width = bitmapimage.Width * MarkPointViewModel.scale;
                        imgPage2.Height = bitmapimage.Height * MarkPointViewModel.scale;
                        imgPage2.Stretch = Stretch.Uniform;
                    }
                }
            }
            //释放内存
            GC.Collect(); 
            // These two lines run on every call, including when the dialog is cancelled or no
            // model is bound.
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// 切换页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void imageTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first newly selected item is examined. A header of "正面" selects page 0, and
            // any other header selects page 1.
            TabItem tabItem = e.AddedItems[0] as TabItem;
            var model = this.DataContext as TemplateControlViewModel;
            if (tabItem != null && model != null)
            {
                if (tabItem.Header.ToString() == "正面")
                {
                    model.CurrentPage = 0;
                }
                else
                {
                    model.CurrentPage = 1;
                }

                //gridmainConfig和其他几个grid交替显示
                gridmainConfig.Visibility = Visibility.Visible;
                //正反面时隐藏客观题和主观题
                gridNormalSign.Visibility = Visibility.Collapsed;
                gridObjectSign.Visibility = Visibility.Collapsed;
                gridSubjectSign.Visibility = Visibility.Collapsed;

                //刷新页面
                lbxAnchorList.ItemsSource = null;
                lbxAnchorList.ItemsSource = model.CurrentAnchorSignList;

                lbxAdmissionList.ItemsSource = null;
                lbxAdmissionList.ItemsSource = model.AdmissionSignList;

                lbxSignAreaSignList.ItemsSource = null;
                lbxSignAreaSignList.ItemsSource = model.SignAreaSignList;

                lbxLackTestList.ItemsSource = null;
                lbxLackTestList.ItemsSource = model.LackTestSignList;

                lbxViolationList.ItemsSource = null;
                lbxViolationList.ItemsSource = model.ViolationSignList;

                //刷新为显示
                lbxObjectList.ItemsSource = null;
                lbxObjectList.ItemsSource = model.CurrentObjectSignList;

                lbxSubjectList.ItemsSource = null;
                lbxSubjectList.ItemsSource = model.CurrentSubjectSignList;
            }
        }

        /// <summary>
        /// 标识区
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSignAreaPoint_Checked(object sender, RoutedEventArgs e)
        {
            // Each mark button unchecks all the others, so at most one drawing mode stays active.
            btnLackTest.IsChecked = false;
            btnViolation.IsChecked = false;
            btnAdmission.IsChecked = false;
            btnObject.IsChecked = false;
            btnSubject.IsChecked = false;
            btnAnchorPoint.IsChecked = false;
            var model = this.DataContext as TemplateControlViewModel;
            // Only one sign area is allowed per paper. If SignAreaSign already has a LabelControl,
            // this button is unchecked, a message is shown, and the mark type and work state stay
            // as they were.
            if (model != null)
            {
                //限定每张试卷只有1个标识区
                if (model.SignAreaSign != null && model.SignAreaSign.LabelControl != null)
                {
                    btnSignAreaPoint.IsChecked = false;
                    System.Windows.MessageBox.Show("每张试卷只能添加1个标识区");
                    return;
                }
                // This selects the mark type, switches to CreateMarkPoint and clears CurrentLabel
                // so no existing label stays selected. Every mark button that passes its limit
                // check does the same.
                model.CurrentMarkPointType = TemplateControlViewModel.MarkPointType.SignArea;
                model.CurrentWorkState = TemplateControlViewModel.WorkState.CreateMarkPoint;
                model.CurrentLabel = null;
            }
        }

        /// <summary>
        /// 定位符
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAnchorPoint_Checked(object sender, RoutedEventArgs e)
        {
            btnLackTest.IsChecked = false;
            btnViolation.IsChecked = false;
            btnAdmission.IsChecked = false;
            btnObject.IsChecked = false;
            btnSubject.IsChecked = false;
            btnSignAreaPoint.IsChecked = false;

            var model = this.DataContext as TemplateControlViewModel;
            if (model != null)
            {
                // The limit is per page: CurrentAnchorSignList is the current page's list, so each
                // side can hold up to two anchors, and a third attempt is refused.
                if (model.CurrentAnchorSignList.Count() >= 2)
                {
                    btnAnchorPoint.IsChecked = false;
                    System.Windows.MessageBox.Show("每页只能添加2个定位点");
                    return;
                }
                model.CurrentMarkPointType = TemplateControlViewModel.MarkPointType.AnchorPoint;
                model.CurrentWorkState = TemplateControlViewModel.WorkState.CreateMarkPoint;
                model.CurrentLabel = null;
            }
        }

        /// <summary>
        /// 缺考
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnLackTest_Checked(object sender, RoutedEventArgs e)
        {
            btnAnchorPoint.IsChecked = false;
            btnViolation.IsChecked = false;
            btnAdmission.IsChecked = false;
            btnObject.IsChecked = false;
            btnSubject.IsChecked = false;
            btnSignAreaPoint.IsChecked = false;

            var model = this.DataContext as TemplateControlViewModel;
            if (model != null)
            {
                // Only one absence mark is allowed, and it counts only once its LabelControl
                // exists.
                if (model.LackTestSign != null && model.LackTestSign.LabelControl != null)
                {
                    btnLackTest.IsChecked = false;
                    System.Windows.MessageBox.Show("每张试卷只能添加1个缺考标记");
                    return;
                }
                model.CurrentMarkPointType = TemplateControlViewModel.MarkPointType.LackTest;
                model.CurrentWorkState = TemplateControlViewModel.WorkState.CreateMarkPoint;
                model.CurrentLabel = null;
            }
        }

        /// <summary>
        /// 违规
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnViolation_Checked(object sender, RoutedEventArgs e)
        {
            btnAnchorPoint.IsChecked = false;
            btnLackTest.IsChecked = false;
            btnAdmission.IsChecked = false;
            btnObject.IsChecked = false;
            btnSubject.IsChecked = false;
            btnSignAreaPoint.IsChecked = false;

            var model = this.DataContext as TemplateControlViewModel;
            if (model != null)
            {
                // The violation mark follows the same one-per-paper rule as the absence mark.
                if (model.ViolationSign != null && model.ViolationSign.LabelControl != null)
                {
                    btnViolation.IsChecked = false;
                    System.Windows.MessageBox.Show("每张试卷只能添加1个违纪标记");
                    return;
                }
                model.CurrentMarkPointType = TemplateControlViewModel.MarkPointType.Violation;
                model.CurrentWorkState = TemplateControlViewModel.WorkState.CreateMarkPoint;
                model.CurrentLabel = null;
            }
        }

        /// <summary>
        /// 考号
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAdmission_Checked(object sender, RoutedEventArgs e)
        {
            btnAnchorPoint.IsChecked = false;
            btnLackTest.IsChecked = false;
            btnViolation.IsChecked = false;
            btnObject.IsChecked = false;
            btnSubject.IsChecked = false;
            btnSignAreaPoint.IsChecked = false;

            var model = this.DataContext as TemplateControlViewModel;
            if (model != null)
            {
                // The admission number is limited to one only for barcode templates, that is when
                // IsNotBarCode is false and a mark already exists. Templates without a barcode can
                // add several admission marks.
                if (model.AdmissionSignList != null && model.AdmissionSignList.Count > 0 && !model.TemplateFile.IsNotBarCode)
                {
                    btnAdmission.IsChecked = false;
                    System.Windows.MessageBox.Show("条码类型的考号标记每张只能添加一个");
                    return;
                }
                model.CurrentMarkPointType = TemplateControlViewModel.MarkPointType.Admission;
                model.CurrentWorkState = TemplateControlViewModel.WorkState.CreateMarkPoint;
                model.CurrentLabel = null;
            }
        }

        /// <summary>
        /// 客观题
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnObject_Checked(object sender, RoutedEventArgs e)
        {
            btnAnchorPoint.IsChecked = false;
            btnLackTest.IsChecked = false;
            btnViolation.IsChecked = false;
            btnAdmission.IsChecked = false;
            btnSubject.IsChecked = false;
            btnSignAreaPoint.IsChecked = false;
            var model = this.DataContext as TemplateControlViewModel;
            if (model != null)
            {
                // Objective and subjective question marks have no count limit.
                model.CurrentMarkPointType = TemplateControlViewModel.MarkPointType.Object;
                model.CurrentWorkState = TemplateControlViewModel.WorkState.CreateMarkPoint;
                model.CurrentLabel = null;
            }
        }

        /// <summary>
        /// 主观题
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSubject_Checked(object sender, RoutedEventArgs e)
        {
            btnAnchorPoint.IsChecked = false;
            btnLackTest.IsChecked = false;
            btnViolation.IsChecked = false;
            btnAdmission.IsChecked = false;
            btnObject.IsChecked = false;
            btnSignAreaPoint.IsChecked = false;
            var model = this.DataContext as TemplateControlViewModel;
            if (model != null)
            {
                model.CurrentMarkPointType = TemplateControlViewModel.MarkPointType.Subjective;
                model.CurrentWorkState = TemplateControlViewModel.WorkState.CreateMarkPoint;
                model.CurrentLabel = null;
            }
        }

        /// <summary>
        /// Decides which context menu grid is shown, based on whether a label is selected and which
        /// page is active.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as TemplateControlViewModel;
            //如果右键时CurrentLabel为null则不显示menu
            if (model.CurrentLabel == null)
            {
                grdMenu1.Visibility = Visibility.Collapsed;
                grdMenu2.Visibility = Visibility.Collapsed;
                return;
            }
            // The label selected when the menu opens is kept in deleteLabel.
            this.deleteLabel = model.CurrentLabel;
            // Page 0 shows grdMenu1 and any other page shows grdMenu2. The two grids are never
            // visible together.
            if (model.CurrentPage == 0)
            {
                grdMenu1.Visibility = Visibility.Visible;
                grdMenu2.Visibility = Visibility.Collapsed;
            }
            else
            {
                grdMenu2.Visibility = Visibility.Visible;
                grdMenu1.Visibility = Visibility.Collapsed;
            }
        }
    }
}
