using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using TorteVo.TemplateDesigner.ViewModel;
using TorteVo.Core.ViewModel;
using Telerik.Windows.Controls.DataVisualization.Map;
using System.Threading.Tasks;
using TorteVo.TemplateDesigner.Common;
using System.Windows.Threading;
using TorteVo.Core;
using TorteVo.Core.Common;
using TorteVo.Core.Common.CommBLL.Implementation;
using TorteVo.Core.DbUtility;
using TorteVo.Core.Models.DbHelper.Linq;
using Telerik.Windows;
using TorteVo.Core.Models.DbHelper.Linq.DataAccess;
using System.IO;
using Emgu.CV;
using Emgu.CV.Structure;
using Telerik.Windows.Documents.Core.Fonts;
using Telerik.Windows.Controls;

namespace TorteVo.TemplateDesigner
{
    /// <summary>
    /// TemplateControl.xaml 的交互逻辑
    /// </summary>
    public partial class TemplateControl : System.Windows.Controls.UserControl
    {
        private void btnIdentify_Click(object sender, RoutedEventArgs e)
        {
            string tipStr = "";
            // Tab 0 is the face side and any other tab is the back side. The panel's Tag must hold
            // the page id as a numeric string, or int.Parse throws on the UI thread before the
            // busy indicator appears.
            int pId = int.Parse((this.imageTabControl.SelectedIndex == 0 ? this.stpelFace.Tag : this.stpelBack.Tag) as string);
            // The stored rectangles are read here on the UI thread, before the task starts, and
            // passed into TemplateIdentify.
            RectangleF[] backAnchorRectF = PaperInfoDaoFactory.Create().GetAnchorPointRectFListByPid(pId);
            RectangleF[] backObjectRectF = PaperInfoDaoFactory.Create().GetObjectBlokListByPid(pId);
            RectangleF[] backSignRectF = PaperInfoDaoFactory.Create().GetSignAreaPointRectListByPid(pId);
            // The busy indicator shows and the config grids stay hidden until the timer tick
            // restores them.
            processBar.IsBusy = true;
            this.gridmainConfig.Visibility = System.Windows.Visibility.Hidden;
            this.gridNormalSign.Visibility = Visibility.Hidden;
            this.gridObjectSign.Visibility = Visibility.Hidden;
            this.gridSubjectSign.Visibility = Visibility.Hidden;
            //定义一个dispatchertimer  
            DispatcherTimer dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            // The handler stops the timer first, so it runs only once, one second after the start.
            // It restores the main grid and shows tipStr unless tipStr equals the marker string
            // set at the end of the task.
            dispatcherTimer.Tick += new EventHandler(
                    delegate(object s, EventArgs ea)
                    {
                        dispatcherTimer.Stop();
                        processBar.IsBusy = false;
                        this.gridmainConfig.Visibility = Visibility.Visible;
                        this.gridNormalSign.Visibility = Visibility.Hidden;
                        this.gridObjectSign.Visibility = Visibility.Hidden;
                        this.gridSubjectSign.Visibility = Visibility.Hidden;
                        if (tipStr != "识别")
                            System.Windows.MessageBox.Show(tipStr);
                        this.IsEnabled = true;
                    });

            // The task is created unstarted so the continuations can be attached before Start.
            Task task = new Task(new Action(() =>
                {
                    TemplateControlViewModel vm = null;
                    System.Drawing.Rectangle[] anchorRectangles = null;
                    List<System.Drawing.Rectangle> objectBlokRecList = null;
                    List<System.Windows.Rect> result = null;
                    int findTop = 0;
                    int finRight = 0;
                    // DataContext and PageDataClear touch UI objects, so they run on the UI
                    // thread. Invoke blocks until they finish, so the old markers are cleared
                    // before any new ones are added.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        vm = (DataContext as TemplateControlViewModel);
                        if (vm == null) { System.Windows.MessageBox.Show("模板数据初始化失败"); return; }
                        PageDataClear();
                    }));
                    // The return inside the Invoke lambda only leaves that lambda, so the task
                    // must check vm again here.
                    if (vm == null) return;
                    // This is declared outside the try so finally can dispose it even when
                    // recognition throws.
                    Image<Gray, byte> handledImage = null;
                    try
                    {
                        // The page image is resolution-checked and rotated before it is converted
                        // to grayscale for recognition.
                        Image<Rgb, Byte> image = ImageLOGOHandler.GetImageFromRotatePage((Image<Rgb, Byte>)ImageLOGOHandler.ResolutionCheckAndHandle(vm.PageImageSource.ToBitmap()));
                        handledImage = image.Convert<Gray, byte>();
                        tipStr = ImageOmrHandler.TemplateIdentify(handledImage, backAnchorRectF, backObjectRectF, backSignRectF);
                        // These getters take no image, so they return results that ImageOmrHandler
                        // holds after TemplateIdentify. Keep them after that call.
                        objectBlokRecList = ImageOmrHandler.GetObjectBlokFinalRectangleList();
                        //显示定位点图元
                        anchorRectangles = ImageOmrHandler.GetAnchorPointFinalRectangle();
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            for (int i = 0; i < anchorRectangles.Length; i++)
                            {
                                // The first two recognised rectangles become anchor points, and
                                // any further ones become signature areas.
                                if (i < 2)
                                {//设为定位点
                                    System.Drawing.Rectangle rec = anchorRectangles[i];
                                    vm.CurrentMarkPointType = TemplateControlViewModel.MarkPointType.AnchorPoint;
                                    System.Windows.Controls.Label dynLabel = LabelFactory.CreatLabel(vm, this.TemplateControlVMList);
                                    MarkPointViewModel labelVM = dynLabel.DataContext as MarkPointViewModel;
                                    // Image pixels are scaled into designer coordinates and stored
                                    // as strings. With a scale of 0.5, an X of 240 becomes "120".
                                    labelVM.MarkPointX = (rec.X * MarkPointViewModel.scale).ToString();
                                    labelVM.MarkPointY = (rec.Y * MarkPointViewModel.scale).ToString();
                                    labelVM.MarkPointWidth = (rec.Width * MarkPointViewModel.scale).ToString();
                                    labelVM.MarkPointHeight = (rec.Height * MarkPointViewModel.scale).ToString();
                                    dynLabel.MouseDown += NormalLabel_MouseDown;
                                    dynLabel.MouseMove += NormalLabel_MouseMove;
                                    vm.CurrentGrid.Children.Add(dynLabel);
                                }
                                else
                                {//设为签名区域
                                    System.Drawing.Rectangle rec = anchorRectangles[i];
                                    vm.CurrentMarkPointType = TemplateControlViewModel.MarkPointType.SignArea;
                                    System.Windows.Controls.Label dynLabel = LabelFactory.CreatLabel(vm, this.TemplateControlVMList);
                                    SignAreaViewModel labelVM = dynLabel.DataContext as SignAreaViewModel;
                                    labelVM.MarkPointX = (rec.X * MarkPointViewModel.scale).ToString();
                                    labelVM.MarkPointY = (rec.Y * MarkPointViewModel.scale).ToString();
                                    labelVM.MarkPointWidth = (rec.Width * MarkPointViewModel.scale).ToString();
                                    labelVM.MarkPointHeight = (rec.Height * MarkPointViewModel.scale).ToString();
                                    dynLabel.MouseDown += NormalLabel_MouseDown;
                                    dynLabel.MouseMove += NormalLabel_MouseMove;
                                    vm.CurrentGrid.Children.Add(dynLabel);
                                    vm.SignAreaSignVisibility = System.Windows.Visibility.Visible;
                                    vm.SignAreaSign = labelVM;
                                    lbxSignAreaSignList.ItemsSource = vm.SignAreaSignList;
                                }
                            }
                            vm.AnchorListVisibility = System.Windows.Visibility.Visible;
                            // Setting ItemsSource to null first makes the list rebuild. Assigning
                            // the same collection instance again would leave the dependency
                            // property unchanged, and the list would not refresh.
                            lbxAnchorList.ItemsSource = null;
                            lbxAnchorList.ItemsSource = vm.CurrentAnchorSignList;
                        }));
                        #region 准考证
                        {
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                vm.AdmissionListVisibility = System.Windows.Visibility.Visible;
                                lbxAdmissionList.ItemsSource = null;
                                lbxAdmissionList.ItemsSource = vm.AdmissionSignList;
                            }));
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                // The number search area depends on earlier admission markers. If
                                // one exists, the search starts 30 px above its bottom edge and is
                                // bounded by its X. Otherwise it starts 200 px above the first
                                // object block and is bounded by half the page width. An empty
                                // objectBlokRecList throws here, and the message goes to tipStr.
                                if (vm.AdmissionSignList != null && vm.AdmissionSignList.Count != 0)
                                {
                                    findTop = int.Parse(vm.AdmissionSignList[0].OriginalMarkPointY) + int.Parse(vm.AdmissionSignList[0].OriginalMarkPointHeight) - 30;
                                    finRight = int.Parse(vm.AdmissionSignList[0].OriginalMarkPointX);
                                }
                                else
                                {
                                    findTop = objectBlokRecList[0].Top - 200;
                                    finRight = vm.PageImageSource.Width / 2;
                                }
                            }));
                            result = ImageOmrHandler.RecognizeNumber(handledImage, findTop, finRight);
                            //生成准考证图元
                            int columCount = result.Count / 11;
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                for (int i = 0; i < columCount; i++)
                                {
                                    System.Windows.Point p = new System.Windows.Point();
                                    p.X = (result[i].X - 3) * MarkPointViewModel.scale;
                                    p.Y = (result[i].Top - 5) * MarkPointViewModel.scale;
                                    int w = (int)(result[i].Right - result[i].Left + 6);
                                    // The column label runs from the top of row 0 to the bottom of
                                    // row 9 (index columCount * 9 + i), plus 10 px. The width gets
                                    // 3 px on each side. Only rows 0 to 9 get child labels below.
                                    int h = (int)(result[columCount * 9 + i].Bottom - result[i].Top + 10);
                                    vm.CurrentMarkPointType = TemplateControlViewModel.MarkPointType.Admission;
                                    System.Windows.Controls.Label dynLabel = LabelFactory.CreatLabel(vm, this.TemplateControlVMList, p);
                                    MarkPointViewModel labelVM = dynLabel.DataContext as MarkPointViewModel;
                                    labelVM.MarkPointX = labelVM.MarkPointX;
                                    labelVM.MarkPointY = labelVM.MarkPointY;
                                    // w and h are in image pixels, so they are scaled here, while
                                    // p was already scaled when it was built.
                                    labelVM.MarkPointWidth = (w * MarkPointViewModel.scale).ToString();
                                    labelVM.MarkPointHeight = (h * MarkPointViewModel.scale).ToString();
                                    labelVM.IsClearButtonVisible = System.Windows.Visibility.Visible;
                                    dynLabel.MouseDown += AdmissionLabel_MouseDown;
                                    dynLabel.MouseMove += AdmissionLabel_MouseMove;
                                    for (int j = 0; j < 10; j++)
                                    {
                                        System.Windows.Point childP = new System.Windows.Point();
                                        childP.X = result[j * columCount + i].X * MarkPointViewModel.scale;
                                        childP.Y = result[j * columCount + i].Top * MarkPointViewModel.scale;
                                        // Child labels are created against the column label
                                        // dynLabel, one per digit row, each from that row's cell
                                        // in result.
                                        System.Windows.Controls.Label childLabel = LabelFactory.CreatLabel(dynLabel, vm, childP);
                                        MarkPointViewModel childVM = childLabel.DataContext as MarkPointViewModel;
                                        childVM.MarkPointX = childVM.MarkPointX;
                                        childVM.MarkPointY = childVM.MarkPointY;
                                        childVM.MarkPointWidth = (result[j * columCount + i].Width * MarkPointViewModel.scale).ToString();
                                        childVM.MarkPointHeight = (result[j * columCount + i].Height * MarkPointViewModel.scale).ToString();
                                        vm.CurrentGrid.Children.Add(childLabel);
                                    }
                                    labelVM.IsCloneButtonVisible = System.Windows.Visibility.Visible;
                                    vm.CurrentGrid.Children.Add(dynLabel);
                                }
                            }));
                        }
                        #endregion
                        #region 考生违规
                        {
                            System.Drawing.Rectangle violationRec = ImageOmrHandler.GetViolationFinalRectangle();
                            if (violationRec != null)
                            {
                                int violationRecX = violationRec.X;
                                int violationRecY = violationRec.Y;
                                int violationRecWidth = violationRec.Width;
                                int violationRecHeight = violationRec.Height;
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    vm.CurrentMarkPointType = TemplateControlViewModel.MarkPointType.Violation;
                                    System.Windows.Controls.Label dynLabel = LabelFactory.CreatLabel(vm, this.TemplateControlVMList);
                                    MarkPointViewModel labelVM = dynLabel.DataContext as MarkPointViewModel;
                                    // The marker is inset 2 px on every side of the found box. A
                                    // box at X 100 with width 60 becomes X 102 with width 56
                                    // before scaling.
                                    labelVM.MarkPointX = ((violationRecX + 2) * MarkPointViewModel.scale).ToString();
                                    labelVM.MarkPointY = ((violationRecY + 2) * MarkPointViewModel.scale).ToString();
                                    labelVM.MarkPointWidth = ((violationRecWidth - 4) * MarkPointViewModel.scale).ToString();
                                    labelVM.MarkPointHeight = ((violationRecHeight - 4) * MarkPointViewModel.scale).ToString();
                                    dynLabel.MouseDown += NormalLabel_MouseDown;
                                    dynLabel.MouseMove += NormalLabel_MouseMove;
                                    vm.CurrentGrid.Children.Add(dynLabel);
                                }));
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    lbxViolationList.ItemsSource = null;
                                    lbxViolationList.ItemsSource = vm.ViolationSignList;
                                }));
                            }
                        }
                        #endregion
                        #region 缺考标记
                        {
                            System.Drawing.Rectangle lackTestRec = ImageOmrHandler.GetLackTestFinalRectangle();
                            if (lackTestRec != null)
                            {
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    vm.CurrentMarkPointType = TemplateControlViewModel.MarkPointType.LackTest;
                                    System.Windows.Controls.Label dynLabel = LabelFactory.CreatLabel(vm, this.TemplateControlVMList);
                                    MarkPointViewModel labelVM = dynLabel.DataContext as MarkPointViewModel;
                                    labelVM.MarkPointX = ((lackTestRec.X + 2) * MarkPointViewModel.scale).ToString();
                                    labelVM.MarkPointY = ((lackTestRec.Y + 2) * MarkPointViewModel.scale).ToString();
                                    labelVM.MarkPointWidth = ((lackTestRec.Width - 4) * MarkPointViewModel.scale).ToString();
                                    // Height shrinks by 3 rather than 4, so after the 2 px top
                                    // inset only 1 px is taken from the bottom.
                                    labelVM.MarkPointHeight = ((lackTestRec.Height - 3) * MarkPointViewModel.scale).ToString();
                                    dynLabel.MouseDown += NormalLabel_MouseDown;
                                    dynLabel.MouseMove += NormalLabel_MouseMove;
                                    vm.CurrentGrid.Children.Add(dynLabel);
                                }));
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    lbxLackTestList.ItemsSource = null;
                                    lbxLackTestList.ItemsSource = vm.LackTestSignList;
                                }));
                            }
                        }
                        #endregion
                        #region 考生信息
                        {
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                vm.ObjectListVisibility = System.Windows.Visibility.Visible;
                                lbxObjectList.ItemsSource = null;
                                lbxObjectList.ItemsSource = vm.CurrentObjectSignList;
                            }));
                        }
                        #endregion
                        #region 主观题
                        {
                            for (int k = 0; k < objectBlokRecList.Count; k++)
                            {
                                System.Drawing.Rectangle objectBlokRec = objectBlokRecList[k];
                                // Options are searched from 20 px right of the block's horizontal
                                // center and 20 px below its top. The search expects as many
                                // options as vm.CurrentOption holds.
                                result = ImageOmrHandler.RecognizeOption(handledImage, objectBlokRec.X + objectBlokRec.Width / 2 + 20, objectBlokRec.Top + 20, vm.CurrentOption.Count);

                                int columCount = result.Count;
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    for (int i = 0; i < columCount; i++)
                                    {
                                        System.Windows.Point p = new System.Windows.Point();
                                        p.X = (result[i].X - 5) * MarkPointViewModel.scale;
                                        p.Y = (result[i].Top - 8) * MarkPointViewModel.scale;
                                        vm.CurrentMarkPointType = TemplateControlViewModel.MarkPointType.Subject;
                                        System.Windows.Controls.Label dynLabel = LabelFactory.CreatLabel(vm, this.TemplateControlVMList, p);
                                        MarkPointViewModel labelVM = dynLabel.DataContext as MarkPointViewModel;
                                        labelVM.MarkPointX = (result[i].X * MarkPointViewModel.scale).ToString();
                                        labelVM.MarkPointY = (result[i].Top * MarkPointViewModel.scale).ToString();
                                        // Width and height are truncated to int before scaling, so
                                        // a width of 12.7 counts as 12.
                                        labelVM.MarkPointWidth = ((int)result[i].Width * MarkPointViewModel.scale).ToString();
                                        labelVM.MarkPointHeight = ((int)result[i].Height * MarkPointViewModel.scale).ToString();
                                        // This ties each option marker to the index of its object
                                        // block in objectBlokRecList.
                                        labelVM.ObjectBlokID = k;
                                        dynLabel.MouseDown += NormalLabel_MouseDown;
                                        dynLabel.MouseMove += NormalLabel_MouseMove;
                                        vm.CurrentGrid.Children.Add(dynLabel);
                                    }
                                }));
                            }

                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                lbxSubjectList.ItemsSource = null;
                                lbxSubjectList.ItemsSource = vm.SubjectSignList;
                            }));
                        }
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        // The exception message is kept in tipStr for the timer tick until the
                        // continuation overwrites it.
                        tipStr = ex.Message;
                    }
                    finally
                    {
                        // The grayscale image is released whether recognition succeeded or threw.
                        if (handledImage != null) handledImage.Dispose();
                    }
                    // An empty result becomes the marker string that the timer tick checks, so no
                    // message box appears for it.
                    tipStr = tipStr == "" ? "识别" : tipStr;
                }));
            // This continuation runs after the task ends and overwrites tipStr. The timer tick
            // shows whatever tipStr holds at the moment it fires.
            task.ContinueWith(o => { tipStr = "识别成功"; });
            task.ContinueWith(o => { });
            task.Start();
            // The interval is one second, and the tick handler stops the timer on its first run.
            dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
            //启动  
            dispatcherTimer.Start();
        }

    }
}
