/*
 * Code-behind for the template designer view. It loads a saved template's exam sheets into a list
 * of view models, one per sheet, and reads each sheet's front and back scan images. It then puts
 * the first sheet's images and marks on two page grids that every sheet shares. InitData is the
 * entry point: it resets the list, then either loads the template through LoadAllXmlDocument and
 * the image files named after it, or starts one empty sheet, and finally rebuilds the grids and
 * mark list boxes from the DataContext sheet. Marks and image sizes follow
 * MarkPointViewModel.scale, a static zoom factor; InitData holds it at 1 while loading, and the
 * zoom handler keeps it in step afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Emgu.CV;
using TorteVo.Core.Common;
using TorteVo.Core.Data;
using TorteVo.Core.ViewModel;
using TorteVo.TemplateDesigner.ViewModel;
using ImageFormat = System.Drawing.Imaging.ImageFormat;

namespace TorteVo.TemplateDesigner
{
    public partial class TemplateControl
    {
        /// <summary>
        /// Kept in a field rather than a local, so the scanner object stays reachable after the
        /// click handler returns while the scan goes on through window messages.
        /// </summary>
        TwainLib.Twain scanner;
        public MouseCursorType CurrentMouseCursorType;
        /// <summary>
        /// One view model per exam sheet, index 0 being the first sheet; InitData clears and
        /// refills it, and the load loop indexes it by sheet number.
        /// </summary>
        public List<TemplateControlViewModel> TemplateControlVMList = new List<TemplateControlViewModel>();
        Label deleteLabel;
        
        /// <summary>
        /// In the shown code only InitData touches this, resetting it to 0 on every load.
        /// </summary>
        public int CurrentExamPageCount;

        #region  UserControl Constructs Funtion

        public TemplateControl()
        {
            InitializeComponent();
            // Every zoom change goes through the handler below, which rescales both page images
            // and the marks of the displayed sheet.
            imagezoomctrl.ZoomValueChanged += imagezoomctrl_ZoomValueChanged;
        }
        #endregion

        #region UserControl Method

       void imagezoomctrl_ZoomValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Only the sheet in DataContext has its marks moved here; the other view models in
            // TemplateControlVMList are not updated by this handler.
            TemplateControlViewModel templatevm = DataContext as TemplateControlViewModel;
            if (templatevm != null)
            {
                // The scale is static, so the new zoom applies to every mark view model at once,
                // and later code that lays out marks reads it from here.
                MarkPointViewModel.scale = e.NewValue;
                templatevm.UpdateAllSignPointPositionAndWH(e.OldValue, e.NewValue);
            }

            if (imgPage1.Source != null)
            {
                BitmapImage image = imgPage1.Source as BitmapImage;
                // Sizes come from the image's own size times the zoom, not from the previous size,
                // so repeated zooms do not compound: an 800-wide image at zoom 1.5 becomes 1200
                // wide, and back at 1.0 it is 800 again.
                imgPage1.Width = image.Width * e.NewValue;
                imgPage1.Height = image.Height * e.NewValue;
                imgPage1.Stretch = Stretch.Uniform;
            }
            if (imgPage2.Source != null)
            {
                BitmapImage image = imgPage2.Source as BitmapImage;
                imgPage2.Width = image.Width * e.NewValue;
                imgPage2.Height = image.Height * e.NewValue;
                imgPage2.Stretch = Stretch.Uniform;
            }
        }

        public void InitData(MainWindowViewModel mainVM)
        {
          // Marks and images are laid out at a scale of 1 while the template loads; the saved
          // value is handed back to the zoom control at the end of the method.
          double savedScale=MarkPointViewModel.scale;
          MarkPointViewModel.scale=1;

            
            TemplateControlVMList.Clear();
            CurrentExamPageCount = 0;
            // The discipline's TemplateFileState is compared with a fixed text; on a match a saved
            // template is loaded from disk, otherwise one empty sheet is started in the else
            // branch.
            if (mainVM.SelectGrade.SelectDiscipline.TemplateFileState == ("已加载"))
            {
                //=========================加载页面图片=============================
                var templatevm = NewExamPage(mainVM);
                // DataContext is set to the fresh sheet first, so PageAllDataClear has a view
                // model whose lists it can empty.
                DataContext = templatevm;

                PageAllDataClear(); //先清理页面容器的数据
                imgPage1.Source = null;
                imgPage2.Source = null;
                if (!File.Exists(mainVM.SelectGrade.SelectDiscipline.TemplateFile.TemplatePath))
                {
                    // Whether the file is missing or fails to parse, the list is left holding just
                    // the one empty sheet, so index 0 stays valid for later code.
                    TemplateControlVMList.Clear();
                    TemplateControlVMList.Add(templatevm);
                    MessageBox.Show("模板文件已丢失");
                    return;
                }

                if (!LoadAllXmlDocument(mainVM.SelectGrade.SelectDiscipline.TemplateFile.TemplateName,
                                        mainVM.SelectGrade.SelectDiscipline.TemplateFile.TemplatePath,
                                        mainVM))
                {
                    TemplateControlVMList.Clear();
                    TemplateControlVMList.Add(templatevm);
                    MessageBox.Show("模板文件解析失败");
                    return;
                }
 

                
                // The sheet count is parsed from the first sheet's TemplateFile on every pass; a
                // non-numeric value makes int.Parse throw. The loop indexes
                // TemplateControlVMList[i], so it relies on the loader having added one view model
                // per sheet.
                for (int i = 0; i < int.Parse(TemplateControlVMList[0].TemplateFile.ExamPageCount); i++)
                {
                    templatevm = TemplateControlVMList[i];

                    // Image names derive from the template path: for "math.xml" and i = 0 the
                    // front is "math_1_Image1.jpg" and the back "math_1_Image2.jpg".
                    string imagePath = templatevm.TemplateFile.TemplatePath.Remove(templatevm.TemplateFile.TemplatePath.LastIndexOf(".xml")) + "_" + (i + 1).ToString() + "_Image1.jpg";
                    string backImagePath = templatevm.TemplateFile.TemplatePath.Remove(templatevm.TemplateFile.TemplatePath.LastIndexOf(".xml")) + "_" + (i + 1).ToString() + "_Image2.jpg";

                    if (!File.Exists(imagePath))
                    {
                        MessageBox.Show("与此模板第" + (i + 1).ToString() + "张试卷关联的正面图片丢失");
                        // A missing front image leaves the sheet loaded but turns off designing
                        // and picture export for it.
                        templatevm.CurrentPage = 0;
                        templatevm.CanDesignerTemplate = false;
                        templatevm.CanExportPicture = false;
                    }
                    else
                    {

                     // The whole file is read into memory and the Bitmap is built from a
                     // MemoryStream, so GDI+ does not keep the image file open through the Bitmap.
                     FileStream fs = new FileStream(imagePath, FileMode.Open);

                    byte[] data = new byte[fs.Length];

                    fs.Read(data, 0, (int)fs.Length);

                    var bmp = new System.Drawing.Bitmap(new MemoryStream(data));

                    // WPF sizes a BitmapImage in 1/96-inch units from the image's DPI, so a 96 DPI
                    // image has a Width and Height equal to its pixel size, which the zoom code
                    // multiplies.
                    bmp.SetResolution(96, 96);

                    System.Drawing.Bitmap frontBitmap = new System.Drawing.Bitmap(bmp);
                    // Cloning into 24-bit RGB gives every stored sheet image the same pixel
                    // format, whatever format the JPEG decoded to.
                    frontBitmap = frontBitmap.Clone(new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height),System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                    bmp.Dispose();

                    var msBmp = new MemoryStream();

                    frontBitmap.Save(msBmp, ImageFormat.Bmp);

                    BitmapImage bitmapImage = new BitmapImage();

                    bitmapImage.BeginInit();

                    // The BitmapImage gets its own copy of the BMP bytes through ToArray, so msBmp
                    // can be closed just after without affecting it.
                    bitmapImage.StreamSource = new MemoryStream(msBmp.ToArray());

                    bitmapImage.EndInit();

                    msBmp.Close();

                    fs.Close();
                    // Each sheet keeps two forms of the page: the WPF image for display at
                    // pageImage, and the 24-bit GDI+ bitmap at pageImageSource.
                    templatevm.pageImage[0] = bitmapImage;

                    templatevm.pageImageSource[0] = frontBitmap;
                    // Only the first sheet is put on screen here; the images of later sheets stay
                    // in their view models.
                    if (i == 0)
                    {
                        imgPage1.Source = bitmapImage;
                        if (MarkPointViewModel.scale != 1)
                        {
                            imgPage1.Width = bitmapImage.Width * MarkPointViewModel.scale;
                            imgPage1.Height = bitmapImage.Height * MarkPointViewModel.scale;
                            imgPage1.Stretch = Stretch.Uniform;
                        }
                    }

                    }

                    // PageCount is a string, and only the exact text "2" makes the back image
                    // load.
                    if (templatevm.TemplateFile.PageCount == "2")
                    {

                     if (!File.Exists(backImagePath))
                    {
                        MessageBox.Show("与此模板第" + (i + 1).ToString() + "张试卷关联的背面图片丢失");
                        // A missing back image sets the sheet to page 1 and turns off designing
                        // and export, as for a missing front.
                        templatevm.CurrentPage = 1;
                        templatevm.CanDesignerTemplate = false;
                        templatevm.CanExportPicture = false;
                    }
                        else
                     {
                      FileStream fs1 = new FileStream(backImagePath, FileMode.Open);

                    byte[] data1 = new byte[fs1.Length];

                    fs1.Read(data1, 0, (int)fs1.Length);

                    var bmp1 = new System.Drawing.Bitmap(new MemoryStream(data1));

                    bmp1.SetResolution(96, 96);

                    System.Drawing.Bitmap backBitmap = new System.Drawing.Bitmap(bmp1);
                    backBitmap = backBitmap.Clone(new System.Drawing.Rectangle(0, 0, bmp1.Width, bmp1.Height), System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                    bmp1.Dispose();

                    var msBmp1 = new MemoryStream(); 

                    backBitmap.Save(msBmp1, ImageFormat.Bmp);

                    BitmapImage bitmapImage1 = new BitmapImage();

                    bitmapImage1.BeginInit();

                    bitmapImage1.StreamSource = new MemoryStream(msBmp1.ToArray());

                    bitmapImage1.EndInit();

                    msBmp1.Close();

                    fs1.Close();
                    templatevm.pageImage[1] = bitmapImage1;

                    templatevm.pageImageSource[1] = backBitmap;
                      if (i == 0)
                     {
                      imgPage2.Source = bitmapImage1;
                      if (MarkPointViewModel.scale != 1)
                        {
                            imgPage2.Width = bitmapImage1.Width * MarkPointViewModel.scale;
                            imgPage2.Height = bitmapImage1.Height * MarkPointViewModel.scale;
                            imgPage2.Stretch = Stretch.Uniform;
                        }
                     }
                  
                   }

                }
                    else
                    {
                        // For any other page count the sheet is set to page 1 with designing off,
                        // and no back image is read.
                        templatevm.CurrentPage = 1;
                        templatevm.CanDesignerTemplate = false;
                    }
                }


                // The loop may have set CurrentPage on the first sheet, so its page, selected
                // label, work state and mark type are reset before it is shown.
                TemplateControlVMList[0].CurrentPage = 0;
                TemplateControlVMList[0].CurrentLabel = null;
                TemplateControlVMList[0].CurrentWorkState = TemplateControlViewModel.WorkState.Default;
                TemplateControlVMList[0].CurrentMarkPointType = TemplateControlViewModel.MarkPointType.Default;

                // The tool buttons are unchecked to match the default work state and mark type
                // just set, so no placing mode stays active from before.
                btnAnchorPoint.IsChecked = false;
                btnLackTest.IsChecked = false;
                btnViolation.IsChecked = false;
                btnAdmission.IsChecked = false;
                btnObject.IsChecked = false;
                btnSubject.IsChecked = false;

                Cursor = Cursors.Arrow;
                // DataContext moves to the first loaded sheet before PageAllDateCreat, which reads
                // its marks from DataContext.
                DataContext = TemplateControlVMList[0];

                PageAllDateCreat();

                //=========================更新下拉菜单=============================
                TemplateControlVMList[0].AnchorListVisibility = Visibility.Visible;
                // ItemsSource is nulled before being set again because setting a dependency
                // property to its current value raises no change, and the plain lists give no
                // change notice, so the list box would otherwise keep showing stale items.
                lbxAnchorList.ItemsSource = null;
                lbxAnchorList.ItemsSource = TemplateControlVMList[0].CurrentAnchorSignList;
                TemplateControlVMList[0].AdmissionListVisibility = Visibility.Visible;
                lbxAdmissionList.ItemsSource = null;
                lbxAdmissionList.ItemsSource = TemplateControlVMList[0].AdmissionSignList;

                lbxSignAreaSignList.ItemsSource = null;
                lbxSignAreaSignList.ItemsSource = TemplateControlVMList[0].SignAreaSignList;
                lbxLackTestList.ItemsSource = null;
                lbxLackTestList.ItemsSource = TemplateControlVMList[0].LackTestSignList;
                lbxViolationList.ItemsSource = null;
                lbxViolationList.ItemsSource = TemplateControlVMList[0].ViolationSignList;
                TemplateControlVMList[0].ObjectListVisibility = Visibility.Visible;
                lbxObjectList.ItemsSource = null;
                lbxObjectList.ItemsSource = TemplateControlVMList[0].CurrentObjectSignList;
                TemplateControlVMList[0].SubjectListVisibility = Visibility.Visible;
                lbxSubjectList.ItemsSource = null;
                lbxSubjectList.ItemsSource = TemplateControlVMList[0].CurrentSubjectSignList;
            }
            else
            {
                // TemplateControlVMList was cleared at the top, so this empty sheet lands at index
                // 0.
                AddExamPage(mainVM);

                DataContext = TemplateControlVMList[0];

                // Clearing after DataContext is set empties the new sheet's lists and resets the
                // mark numbering to 1.
                PageAllDataClear(); //先清理页面容器的数据 
                imgPage1.Source = null;
                imgPage2.Source = null;


            }
            ShowExamPage(0, 0);
            // The scale saved at the start goes back to the zoom control; apart from InitData, the
            // shown code sets the static scale only in imagezoomctrl_ZoomValueChanged.
            imagezoomctrl.SetValue(savedScale);
        }

        /// <summary>
        /// Adds an empty sheet to the template: a view model on the two page grids, with its lists.
        /// </summary>
        private TemplateControlViewModel AddExamPage(MainWindowViewModel mainVM)
        {
            var templatevm = NewExamPage(mainVM);
            TemplateControlVMList.Add(templatevm);
            return templatevm;
        }

        /// <summary>
        /// The view model of an empty sheet on the two page grids, with its lists, not yet added to
        /// the template.
        /// </summary>
        private TemplateControlViewModel NewExamPage(MainWindowViewModel mainVM)
        {
            var templatevm = new TemplateControlViewModel(mainVM,true);

            //=========================加载页面===============================
            templatevm.PageGrid[0] = gridImagePage1;
            // Index 0 is the front page and index 1 the back, for the grids and every per-page
            // list below; all sheets point at the same two grids.
            templatevm.PageGrid[1] = gridImagePage2;
            templatevm.AnchorSignList[0] = new List<AnchorViewModel>();
            templatevm.AnchorSignList[1] = new List<AnchorViewModel>();
            templatevm.ObjectSignList[0] = new List<ObjectViewModel>();
            templatevm.ObjectSignList[1] = new List<ObjectViewModel>();
            templatevm.SubjectSignList[0] = new List<SubjectViewModel>();
            templatevm.SubjectSignList[1] = new List<SubjectViewModel>();

            // Per-page lists of Emgu CV contours and their ContourInfo entries, empty for a new
            // sheet.
            templatevm.ContourList[0] = new List<Contour<System.Drawing.Point>>();
            templatevm.ContourList[1] = new List<Contour<System.Drawing.Point>>();

            templatevm.ContourInfoList[0] = new List<ContourInfo>();
            templatevm.ContourInfoList[1] = new List<ContourInfo>();
            return templatevm;
        }

        /// <summary>
        /// Empties both page grids down to their image and unbinds the mark lists. The marks of the
        /// DataContext sheet go as well, with the numbering, because the template loaders only add
        /// to them.
        /// </summary>
        private void PageAllDataClear()
        {
            // Child 0 of each grid is the page image and stays; every mark label after it is
            // removed.
            gridImagePage1.Children.RemoveRange(1, gridImagePage1.Children.Count - 1);
            gridImagePage2.Children.RemoveRange(1, gridImagePage2.Children.Count - 1);
            // The list boxes are unbound before the lists they show are emptied below.
            foreach (ListBox listBox in new[] { lbxAnchorList, lbxSignAreaSignList, lbxLackTestList, lbxViolationList, lbxAdmissionList, lbxObjectList, lbxSubjectList })
            {
                listBox.ItemsSource = null;
            }
            TemplateControlViewModel vm = DataContext as TemplateControlViewModel;
            // Without a view model in DataContext only the grids and list boxes are cleared.
            if (vm == null)
            {
                return;
            }
            for (int page = 0; page < 2; page++)
            {
                vm.AnchorSignList[page].Clear();
                vm.ObjectSignList[page].Clear();
                vm.SubjectSignList[page].Clear();
                vm.ContourList[page].Clear();
                vm.ContourInfoList[page].Clear();
            }
            vm.SignAreaSign = null;
            vm.SignAreaSignList.Clear();
            vm.SignAreaContour = null;
            vm.LackTestSign = null;
            vm.LackTestSignList.Clear();
            vm.ViolationSign = null;
            vm.ViolationSignList.Clear();
            vm.AdmissionSignList.Clear();
            // One chained assignment sets all four AddCountTemp counters to 1, so the next anchor,
            // admission, objective and subjective marks are numbered from 1 again.
            AnchorViewModel.AddCountTemp = AdmissionViewModel.AddCountTemp = ObjectViewModel.AddCountTemp = SubjectViewModel.AddCountTemp = 1;
        }

        /// <summary>
        /// Puts the marks of the DataContext sheet on the page grids, which the loaders without
        /// labels leave off: on the front the anchors, sign area, absence, violation, admission,
        /// objective and subjective marks, on the back the anchors, objective and subjective marks,
        /// each region's items before it. Every sheet shares the two grids, so they are emptied first
        /// (down to the image), and the marks take the current zoom.
        /// </summary>
        private void PageAllDateCreat()
        {
            TemplateControlViewModel vm = DataContext as TemplateControlViewModel;
            vm.PageGrid[0] = gridImagePage1;
            vm.PageGrid[1] = gridImagePage2;
            // One list per page, filled in the order the labels are added to that page's grid.
            List<MarkPointViewModel>[] marks = { new List<MarkPointViewModel>(), new List<MarkPointViewModel>() };
            // The sign area, absence and violation marks are single and may be null, so only those
            // that exist are added.
            marks[0].AddRange(new MarkPointViewModel[] { vm.SignAreaSign, vm.LackTestSign, vm.ViolationSign }.Where(mark => mark != null));
            foreach (AdmissionViewModel admission in vm.AdmissionSignList)
            {
                marks[0].AddRange(admission.AdmissionItemList);
                marks[0].Add(admission);
            }
            for (int page = 0; page < 2; page++)
            {
                marks[page].AddRange(vm.AnchorSignList[page]);
                foreach (ObjectViewModel objectMark in vm.ObjectSignList[page])
                {
                    marks[page].AddRange(objectMark.ObjectItemList);
                    marks[page].Add(objectMark);
                }
                marks[page].AddRange(vm.SubjectSignList[page]);
                // The grid is emptied down to its image just before the new labels go on, so marks
                // of an earlier sheet do not stay on the shared grid.
                vm.PageGrid[page].Children.RemoveRange(1, vm.PageGrid[page].Children.Count - 1);
                foreach (MarkPointViewModel mark in marks[page])
                {
                    vm.PageGrid[page].Children.Add(mark.LabelControl);
                }
            }
            // The current scale is passed as both the old and the new value, so the labels just
            // added take the zoom now in force.
            vm.UpdateAllSignPointPositionAndWH(MarkPointViewModel.scale, MarkPointViewModel.scale);
        }


        #endregion

        #region UserControl内容

        #region 顶部控件事件

        private void btnScanImage_Click(object sender, RoutedEventArgs e)
        {
            if (TwainLib.Twain.ScreenBitDepth < 15)   //显示器位深要比扫描图片深才能进行图片扫描，否则会报错
            {
                MessageBox.Show("显示器位深过低");
                return;
            }

            try
            {
                //先选择扫描的图片保存路径
                TemplateScanImageWindow scanImageWindow = new TemplateScanImageWindow { Owner = Application.Current.MainWindow };
                // A scan only starts when the dialog returns true; cancelling or closing it does
                // nothing further.
                bool? urlResult = scanImageWindow.ShowDialog();
                if (urlResult == true)
                {
                    //连接扫描仪
                    scanner = new TwainLib.Twain();
                    // The scanner is tied to the main window handle, the same window whose message
                    // hook is added below.
                    scanner.Init(MainWindowViewModel.hwnd);
                    if (scanner.CheckConnect())
                    {
                        // The window hook is added before Acquire so the scanner's window messages
                        // reach WndProc.
                        HwndSource.FromHwnd(MainWindowViewModel.hwnd).AddHook(WndProc);
                        // The arguments 1 and 2 are passed to Acquire as they stand.
                        scanner.Acquire(1, 2);
                    }
                    else
                    {
                        MessageBox.Show("连接扫描仪失败");
                        return;
                    }
                }
            }
            catch (Exception exception)
            {
// Any exception from the dialog, scanner setup or acquisition is written to the "Template_Log" log
// instead of reaching the user.
Log.WriteLog("Template_Log", "扫描图片错误, 原因如下：" + exception.ToString());
            }
          
        }

        #endregion
        
        #endregion
    }
}
