/*
 * Checks a multi-sheet answer-sheet template before it is accepted, and moves the designer between
 * its sheets. TemplateControlVMList holds one view model per sheet, and each view model keeps
 * per-side lists indexed 0 for front and 1 for back. CheckAllTemplate runs the checks in a fixed
 * order and stops at the first failure, which it reports in a MessageBox and signals by returning
 * false. That order is: every sheet edited, back images present, per-sheet anchor, sign-area,
 * admission and objective checks, automatic mark search and sorting, mark boundaries, and finally
 * question numbers across all sheets. ShowExamPage is the one place that puts a sheet on screen,
 * and the buttons and the missing-back prompt all go through it.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using TorteVo.TemplateDesigner.ViewModel;

namespace TorteVo.TemplateDesigner {
    
    
    /// <summary>
    /// TemplateControl
    /// </summary>
    public partial class TemplateControl : System.Windows.Controls.UserControl {
        
        /// <summary>
        /// Walks every sheet several times, so a later check on any sheet only runs once the
        /// earlier checks have passed on all sheets. objectQuestionAll is passed through to
        /// CheckAllQuestionNumber, which fills it.
        /// </summary>
        private bool CheckAllTemplate(System.Collections.Generic.List<TorteVo.Core.ViewModel.ObjectQuestionViewModel> objectQuestionAll) /*设计器检查定位点、标识区边界、区域、标识点、标识范围*/ {
            // The count comes from the first sheet's template file, and int.Parse throws if it is
            // not a number. btnNextPage_Click rewrites this value whenever a sheet is added, so it
            // follows the list length.
            int examPageCount = int.Parse(TemplateControlVMList[0].TemplateFile.ExamPageCount);//考试总页数
            for (int wholeExamPageIndex = 0; wholeExamPageIndex < examPageCount; wholeExamPageIndex++)
            {//检测是否编辑全所有页的模板
                if(!CheckIsEdited(wholeExamPageIndex))
                {
                    MessageBox.Show("您尚未编辑第" + (wholeExamPageIndex+1).ToString() + "张试卷的模板");
                    return false;
                }
            }  
            for (int theExamPageIndex = 0; theExamPageIndex < examPageCount; theExamPageIndex++)
            {
                // This loop runs before the main checks because choosing Cancel rewrites PageCount
                // to "1". The later tests of PageCount == "2" then skip that sheet's back checks.
                if (TemplateControlVMList[theExamPageIndex].pageImage[1] == null && TemplateControlVMList[theExamPageIndex].TemplateFile.PageCount == "2")
                {//当(试卷试卷背面未载入)&&(模板定义试卷正背面）=>是否添加背面
                    if (MessageBox.Show("第" + (theExamPageIndex + 1).ToString() + "张试卷格式文件不含有答题卡背面图片，是否添加？", "操作提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {//引导用户添加试卷背面图片              
                        // Opens the back tab of that sheet so the user can load the image, then
                        // aborts the check. The user has to start the check again afterwards.
                        ShowExamPage(theExamPageIndex, 1);
                        return false;
                    }
                    else//若用户不添加,改变模板文件的页数定义为1页
                    {//改变定义页数
                        TemplateControlVMList[theExamPageIndex].TemplateFile.PageCount = "1";
                    }
                }
            }
            List<Core.ViewModel.AnchorViewModel> backAnchorsSort = new List<Core.ViewModel.AnchorViewModel>();
            for (int theExamPageIndex = 0; theExamPageIndex < examPageCount; theExamPageIndex++)
            {//编辑完成检查
                // The checks below can move the sheet's CurrentPage; FindSignArea, for example,
                // sets it to 0. The finally block puts the saved side back whether the checks
                // pass, return false or throw.
                int workPage = TemplateControlVMList[theExamPageIndex].CurrentPage;
                try
                {
                    if (TemplateControlVMList[theExamPageIndex].TemplateFile.PageCount == "2")
                    {/*当目标模板文件定义了试卷的页数为2时*/
                        if (!CheckAnchorBack(theExamPageIndex)) return false;/*检查试卷的背面定位点的图片、定位点的图像*/
                        if (!CheckObjectBack(theExamPageIndex)) return false;/*检查试卷的背面客观题定义不为零、无题号重复*/
                    }
                    // Together with the next test, this requires a sign area to be defined exactly
                    // when the template does not use automatic anchoring.
                    if (TemplateControlVMList[theExamPageIndex].SignAreaSign == null && !TemplateControlVMList[theExamPageIndex].TemplateFile.IsAutoAnchor)
                    {/*当标识区为空&&非自动定位时=>标识区域未定义*/
                        MessageBox.Show("第" + (theExamPageIndex + 1).ToString() + "张试卷的标识区域未定义");
                        return false;
                    }
                    if (TemplateControlVMList[theExamPageIndex].SignAreaSign != null && TemplateControlVMList[theExamPageIndex].TemplateFile.IsAutoAnchor)
                    {/*当检查到自动定位&&标识区不为空=> 自动定位时定义了标识区*/
                        MessageBox.Show("第" + (theExamPageIndex + 1).ToString() + "张试卷自动定位时定义了标识区");
                        return false;
                    }
                    // Only manual anchoring checks a drawn sign area. In automatic mode
                    // FindSignArea derives the sign area further down.
                    if (!TemplateControlVMList[theExamPageIndex].TemplateFile.IsAutoAnchor && !CheckSignArea(theExamPageIndex)) return false;/*检查标识区区域的定义规范=> 标识区域不规范、标识区域不充满页、标识区域没有相邻点、标识点超出边界*/
                    if (!CheckAnchorFace(theExamPageIndex)) return false;/*检查试卷的正面定位点的图片、定位点的图像*/
                    if (!CheckAdmission(theExamPageIndex)) return false;/*检查准考证号的定义的不为零*/
                    if (!CheckObjectFace(theExamPageIndex)) return false;/*检查试卷的正面客观题定义不为零、无题号重复*/
                    // The anchoring mode is read from the first sheet for every sheet. Sheets
                    // added by btnNextPage_Click copy IsAutoAnchor from the first sheet.
                    if (TemplateControlVMList[0].TemplateFile.IsAutoAnchor)
                    {/*当检查到自动定位时*/
                        // Both sides' contour lists are emptied before the search. FindSignArea
                        // pairs ContourList[0] with AnchorSignList[0] by index, so it must run
                        // after FindSpecialSignsFace.
                        TemplateControlVMList[theExamPageIndex].ContourList[0].Clear();
                        TemplateControlVMList[theExamPageIndex].ContourList[1].Clear();//清楚列表
                        if (!FindSpecialSignsFace(theExamPageIndex)) return false;
                        if (!FindSignArea(theExamPageIndex, backAnchorsSort)) return false;/*自动定位模式下，找标识区域 => 正面未找到标识区域、正面标识区域形状为负、正面标识区域的填充参数不达标*/
                        if (TemplateControlVMList[theExamPageIndex].TemplateFile.PageCount == "2")
                        {
                            // In automatic mode, a two-sided sheet needs at least one subjective
                            // mark on its back before its back is searched.
                            if (TemplateControlVMList[theExamPageIndex].SubjectSignList[1].Count == 0)
                            {/*自动定位时背面主观题没有定义*/
                                MessageBox.Show("第" + (theExamPageIndex + 1).ToString() + "张试卷背面未定义主观题");
                                return false;
                            }
                            if (!FindSpecialSignsBack(theExamPageIndex)) return false;
                        }
                        // Sorting comes last, after both sides have been searched, so that anchors
                        // and contours are reordered together.
                        this.SortSpecialSign(theExamPageIndex);
                    }
                    if (!TemplateControlVMList[theExamPageIndex].CheckMarkSignBoundary())  /*检查标记点边界*/
                    {
                        return false;
                    }
                }
                #region 异常处理
                finally
                {
                    TemplateControlVMList[theExamPageIndex].CurrentPage = workPage;
                }
                #endregion
            }   
            // Question numbers are checked across sheets only after every sheet has passed its own
            // checks.
            if (!CheckAllQuestionNumber(objectQuestionAll)) return false;/*检查客观题题号是否定义完全，有遗漏等异常的*/
            return true;
        }
        /// <summary>
        /// Puts sheet examPage of the template on screen, on side page (0 front, 1 back). On the
        /// first sheet 上一张 is off; the question direction, which the first sheet holds for the
        /// whole template, is offered there only.
        /// </summary>
        private void ShowExamPage(int examPage, int page)
        {
            // CurrentExamPageCount holds the index of the sheet on screen; the Last and Next
            // buttons step from it.
            CurrentExamPageCount = examPage;
            if (CurrentExamPageCount == 0)
            {
                btnLastPage.IsEnabled = false;
                this.txtItemDirect.Visibility = System.Windows.Visibility.Visible;
                this.cbxItemDirect.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                btnLastPage.IsEnabled = true;
                this.txtItemDirect.Visibility = System.Windows.Visibility.Collapsed;
                this.cbxItemDirect.Visibility = System.Windows.Visibility.Collapsed;
            }
            // The DataContext is cleared first. Assigning the same view model again would not
            // count as a change, and the bindings would not be refreshed.
            this.DataContext = null;
            this.DataContext = this.TemplateControlVMList[CurrentExamPageCount];  
            this.PageAllDateCreat();
            this.imgPage1.Source = this.TemplateControlVMList[CurrentExamPageCount].pageImage[0];
            this.imgPage2.Source = this.TemplateControlVMList[CurrentExamPageCount].pageImage[1];
            // Selects the side to show: 0 is the front tab and 1 is the back tab.
            this.imageTabControl.SelectedIndex = page;
            // The tab's handler sets the sheet's side and shows its lists, also when the tab stays.
            imageTabControl_SelectionChanged(imageTabControl, new System.Windows.Controls.SelectionChangedEventArgs(System.Windows.Controls.TabControl.SelectionChangedEvent, new object[0], new[] { imageTabControl.SelectedItem }));
            // Highlights the panel of the side shown. For page 0 the front panel turns white and
            // the back panel turns transparent; page 1 does the reverse.
            this.stpelFace.Background = page == 0 ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.Transparent;
            this.stpelBack.Background = page == 1 ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.Transparent;
            this.ScvImageScroviewer.ScrollToHorizontalOffset(0);
            // ItemDirect "纵向" selects the combo box item at index 1. Any other value, including
            // null, selects index 0.
            if (this.TemplateControlVMList[CurrentExamPageCount].TemplateFile.ItemDirect == "纵向")
            {
                this.cbxItemDirect.SelectedIndex = 1;
            }
            else
            {
                this.cbxItemDirect.SelectedIndex = 0;
            }  
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // On the first sheet nothing happens. Otherwise the previous sheet opens on its front
            // side.
            if (CurrentExamPageCount > 0)
            {
                ShowExamPage(CurrentExamPageCount - 1, 0);
            }
        }

        /// <summary>
        /// Past the last sheet, 下一张 adds an empty sheet to the template once the user agrees; it
        /// shares the first sheet's template settings.
        /// </summary>
        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // A sheet is added only when the last sheet is on screen. On any other sheet the
            // button just moves forward.
            if (CurrentExamPageCount + 1 == TemplateControlVMList.Count)
            {
                // The prompt numbers the new sheet as Count + 1. With three sheets it asks about
                // sheet 4.
                if (MessageBox.Show("是否添加第" + (TemplateControlVMList.Count + 1) + "张试卷？", "操作提示", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                {
                    return;
                }
                // The first sheet's template is captured here, and the new sheet copies its
                // anchoring mode, composition, barcode, direction and admission settings.
                Core.Data.IdentifyTemplate first = TemplateControlVMList[0].TemplateFile;
                // ShowExamPage below opens index CurrentExamPageCount + 1, so AddExamPage has to
                // leave the new sheet at the end of TemplateControlVMList.
                TemplateControlViewModel vm = AddExamPage(TemplateControlVMList[0].mainVM);
                vm.TemplateFile.IsAutoAnchor = first.IsAutoAnchor;
                vm.TemplateFile.IsFromCompositionExam = first.IsFromCompositionExam;
                vm.TemplateFile.IsNotBarCode = first.IsNotBarCode;
                vm.TemplateFile.ItemDirect = first.ItemDirect;
                vm.TemplateFile.AdmissionNumCount = first.AdmissionNumCount;
                // This chained assignment writes the new list length into the first sheet's
                // ExamPageCount and into the new sheet's ExamCurrentPageCount. Going from 2 sheets
                // to 3 sets both to "3", so CheckAllTemplate's loops now cover the new sheet.
                vm.TemplateFile.ExamCurrentPageCount = first.ExamPageCount = TemplateControlVMList.Count.ToString();
            }
            ShowExamPage(CurrentExamPageCount + 1, 0);
        }

        /// <summary>
        /// A sheet counts as edited once it holds any mark, on either side.
        /// </summary>
        private bool CheckIsEdited(int examPage)
        {
            TemplateControlViewModel vm = TemplateControlVMList[examPage];
            // Checks both sides' anchor, objective and subjective lists. The first non-empty side
            // ends the search early.
            for (int page = 0; page < 2; page++)
            {
                if (vm.AnchorSignList[page].Count + vm.ObjectSignList[page].Count + vm.SubjectSignList[page].Count != 0)
                {
                    return true;
                }
            }
            // The sign area, lack-test and violation marks and the admission list are not stored
            // per side, so they are tested once after the loop.
            return vm.SignAreaSign != null || vm.LackTestSign != null || vm.ViolationSign != null || vm.AdmissionSignList.Count != 0;
        }

        /// <summary>
        /// Automatic anchoring: the sign area of the sheet's front is the largest of the marks
        /// FindSpecialSignsFace found there (ContourList[0], paired with AnchorSignList[0]). Its area
        /// must be positive, at least 180 and half its bounding box; it becomes the sheet's
        /// SignAreaSign, with its contour in SignAreaContour.
        /// </summary>
        private bool FindSignArea(int examPage, List<Core.ViewModel.AnchorViewModel> anchors)
        {
            TemplateControlViewModel vm = TemplateControlVMList[examPage];
            int best = -1;
            // The loop is bounded by both lists, so best is a valid index into each. If either
            // list is empty, best stays -1.
            for (int i = 0; i < vm.ContourList[0].Count && i < vm.AnchorSignList[0].Count; i++)
            {
                // The strict comparison keeps the earliest contour when two areas are equal.
                if (best < 0 || vm.ContourList[0][best].Area < vm.ContourList[0][i].Area)
                {
                    best = i;
                }
            }
            if (best < 0)
            {
                MessageBox.Show("第" + (examPage + 1) + "张试卷正面未找到标识区域");
                return false;
            }
            Emgu.CV.Contour<System.Drawing.Point> contour = vm.ContourList[0][best];
            System.Drawing.Rectangle box = contour.BoundingRectangle;
            // Rejects a contour with no positive area or with an empty bounding box. This also
            // keeps the ratio test below meaningful.
            if (contour.Area <= 0 || box.Width <= 0 || box.Height <= 0)
            {
                MessageBox.Show("第" + (examPage + 1) + "张试卷正面标识区域形状为负");
                return false;
            }
            // For a 40×30 box the limit is 600, so an area of 500 fails and an area of 700 passes.
            // For a 10×20 box an area of 150 meets the half-box limit of 100 but still fails the
            // minimum of 180.
            if (contour.Area < 180 || contour.Area < 0.5 * box.Width * box.Height)
            {
                MessageBox.Show("第" + (examPage + 1) + "张试卷正面标识区域的填充参数不达标");
                return false;
            }
            // The anchor at the same index as the chosen contour supplies the sign area's position
            // and size.
            Core.ViewModel.AnchorViewModel anchor = vm.AnchorSignList[0][best];
            // The front side and the SignArea mark type are set before CreatLabel. The lines after
            // it write into vm.SignAreaSign, which therefore must exist once CreatLabel returns.
            // CheckAllTemplate restores CurrentPage afterwards.
            vm.CurrentPage = 0;
            vm.CurrentMarkPointType = TemplateControlViewModel.MarkPointType.SignArea;
            LabelFactory.CreatLabel(vm, TemplateControlVMList);
            vm.SignAreaSign.MarkPointX = anchor.MarkPointX;
            vm.SignAreaSign.MarkPointY = anchor.MarkPointY;
            vm.SignAreaSign.MarkPointWidth = anchor.MarkPointWidth;
            vm.SignAreaSign.MarkPointHeight = anchor.MarkPointHeight;
            vm.SignAreaContour = contour;
            return true;
        }

        /// <summary>
        /// Puts the automatically found anchors of both sides of the sheet in reading order (top to
        /// bottom, then left to right), each contour staying at the index of its anchor.
        /// </summary>
        private void SortSpecialSign(int examPage)
        {
            TemplateControlViewModel vm = TemplateControlVMList[examPage];
            for (int page = 0; page < 2; page++)
            {
                List<Core.ViewModel.AnchorViewModel> anchors = vm.AnchorSignList[page];
                List<Emgu.CV.Contour<System.Drawing.Point>> contours = vm.ContourList[page];
                // A side whose anchor and contour counts differ is left unsorted, because index
                // pairing could not be kept.
                if (anchors.Count != contours.Count)
                {
                    continue;
                }
                // Sorts a list of indices, not the items, so both lists can be rebuilt in the same
                // order. Coordinates are parsed as numbers. Anchors at (Y 100, X 500), (Y 100, X
                // 20) and (Y 50, X 300) give the order 2, 1, 0.
                List<int> order = Enumerable.Range(0, anchors.Count).OrderBy(i => int.Parse(anchors[i].OriginalMarkPointY)).ThenBy(i => int.Parse(anchors[i].OriginalMarkPointX)).ToList();
                // Both lists are replaced with new list objects. Any code still holding the old
                // lists keeps the old order.
                vm.AnchorSignList[page] = order.Select(i => anchors[i]).ToList();
                vm.ContourList[page] = order.Select(i => contours[i]).ToList();
            }
        }

        /// <summary>
        /// Collects the objective questions of every sheet into objectQuestionAll (each sheet's
        /// numbers checked against the sheets before it), then every sheet's subjective numbers
        /// against all of them, and requires the objective numbers to run without a gap.
        /// </summary>
        private bool CheckAllQuestionNumber(List<Core.ViewModel.ObjectQuestionViewModel> objectQuestionAll)
        {
            int examPageCount = int.Parse(TemplateControlVMList[0].TemplateFile.ExamPageCount);
            for (int examPage = 0; examPage < examPageCount; examPage++)
            {
                // Each sheet adds to the shared objectQuestionAll, so sheet n is checked against
                // everything sheets 0 to n-1 added.
                if (!TemplateControlVMList[examPage].GetObjectQuestionNumberWithCount(objectQuestionAll))
                {
                    return false;
                }
            }
            // This is a separate pass, so each sheet's subjective numbers are compared with the
            // objective numbers of every sheet, not only the earlier ones.
            for (int examPage = 0; examPage < examPageCount; examPage++)
            {
                if (!TemplateControlVMList[examPage].GetSubjectQuestionNumberWithCount(objectQuestionAll))
                {
                    return false;
                }
            }
            // Duplicates are removed and the numbers sorted before the gap test. The numbers do
            // not have to start at 1: {3, 4} passes, and an empty or one-number set also passes.
            // Only the first gap is reported, so {1, 2, 3, 5} reports 4 and {1, 4} reports 2.
            List<int> numbers = objectQuestionAll.Select(question => question.QuestionNum).Distinct().OrderBy(number => number).ToList();
            for (int i = 1; i < numbers.Count; i++)
            {
                if (numbers[i] != numbers[i - 1] + 1)
                {
                    MessageBox.Show("客观题题号定义不完全，缺少第" + (numbers[i - 1] + 1) + "题");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The objective question numbers of the template must be exactly those the exam sets for
        /// the subject (ObjectNumberList, single and multiple choice together).
        /// </summary>
        private bool CheckObjectNumMatch(List<Core.ViewModel.ObjectQuestionViewModel> objectQuestionAll)
        {
            // Both sides are compared as strings. Exam numbers are trimmed and template numbers
            // come from int.ToString, so an exam entry such as "05" would not match question 5.
            HashSet<string> templateNumbers = new HashSet<string>(objectQuestionAll.Select(question => question.QuestionNum.ToString()));
            HashSet<string> examNumbers = new HashSet<string>(TemplateControlVMList[0].mainVM.SelectGrade.SelectDiscipline.ObjectNumberList.Select(number => number.Trim()));
            // SetEquals ignores order and repeated entries.
            return templateNumbers.SetEquals(examNumbers);
        }

        /// <summary>
        /// Performs the same back-anchor check as CheckAnchorBack(int), on the sheet bound as
        /// DataContext, with messages that carry no sheet number. It fills ContourList[1] and
        /// reorders AnchorSignList[1] in the same way.
        /// </summary>
        private bool CheckAnchorBack()
        {
            // The cast with as yields null when nothing or another type is bound, which is
            // reported as an initialisation failure.
            TemplateControlViewModel vm = this.DataContext as TemplateControlViewModel;
            if (vm == null)
            {
                MessageBox.Show("数据初始化失败");
                return false;
            }
            if (vm.pageImageSource[1] == null)
            {
                MessageBox.Show("背面图片未载入");
                return false;
            }
            //检查背面定位点信息
            if (vm.AnchorSignList[1] == null || vm.AnchorSignList[1].Count != 2)
            {
                if (!vm.TemplateFile.IsAutoAnchor)
                {
                    if (vm.AnchorSignList[1] == null || vm.AnchorSignList[1].Count == 0)
                    {
                        MessageBox.Show("模板页数定义为2页，但背面未定义定位点");
                        return false;
                    }
                    else
                    {
                        MessageBox.Show("背面定位点个数错误");
                        return false;
                    }
                }
            }

            if (!vm.TemplateFile.IsAutoAnchor)
            {
                //背面左侧定位点
                List<Core.ViewModel.AnchorViewModel> backAnchorsSort = new List<Core.ViewModel.AnchorViewModel>();
                var orderback = from item in vm.AnchorSignList[1]
                                orderby int.Parse(item.OriginalMarkPointX) ascending
                                select item;
                backAnchorsSort = new List<Core.ViewModel.AnchorViewModel>(orderback);
                var bitmap1 = Core.Imaging.SelfUnmanagedImage.ConvertToGray(vm.pageImageSource[1], true, false);
                var rectCrop1 = new System.Drawing.Rectangle(int.Parse(backAnchorsSort[0].OriginalMarkPointX), int.Parse(backAnchorsSort[0].OriginalMarkPointY), int.Parse(backAnchorsSort[0].OriginalMarkPointWidth), int.Parse(backAnchorsSort[0].OriginalMarkPointHeight));
                var cloneLeft = bitmap1.Clone(rectCrop1, bitmap1.PixelFormat);
                AForge.Imaging.BlobCounter blobCounter = new AForge.Imaging.BlobCounter();
                blobCounter.FilterBlobs = true;
                blobCounter.ProcessImage(cloneLeft);
                AForge.Imaging.Blob[] blobsLeft = blobCounter.GetObjectsInformation();
                if (blobsLeft == null || blobsLeft.Count() == 0)
                {
                    MessageBox.Show("背面左侧定位点位置错误");
                    return false;
                }
                //背面右侧定位点
                var rectCrop2 = new System.Drawing.Rectangle(int.Parse(backAnchorsSort[1].OriginalMarkPointX), int.Parse(backAnchorsSort[1].OriginalMarkPointY), int.Parse(backAnchorsSort[1].OriginalMarkPointWidth), int.Parse(backAnchorsSort[1].OriginalMarkPointHeight));
                var cloneRight = bitmap1.Clone(rectCrop2, bitmap1.PixelFormat);
                blobCounter.ProcessImage(cloneRight);
                blobsLeft = blobCounter.GetObjectsInformation();
                if (blobsLeft == null || blobsLeft.Count() == 0)
                {
                    MessageBox.Show("背面右侧定位点位置错误");
                    return false;
                }
                //背面左侧
                int x = Math.Max(int.Parse(backAnchorsSort[0].OriginalMarkPointX) - 50, 0), y = Math.Max(int.Parse(backAnchorsSort[0].OriginalMarkPointY) - 50, 0);
                int width = Math.Min(int.Parse(backAnchorsSort[0].OriginalMarkPointWidth) + 100, vm.pageImageSource[1].Width - x), height = Math.Min(int.Parse(backAnchorsSort[0].OriginalMarkPointHeight) + 100, vm.pageImageSource[1].Height - y);

                var  backLeftSource = new Emgu.CV.Image<Emgu.CV.Structure.Bgr, byte>(vm.pageImageSource[1].Clone(new System.Drawing.Rectangle(x, y, width, height), vm.pageImageSource[1].PixelFormat));
                var backLeftSourceGray = backLeftSource.Convert<Emgu.CV.Structure.Gray, byte>();
                var backLeftSourceGrayBinaryInv = backLeftSourceGray.ThresholdBinaryInv(new Emgu.CV.Structure.Gray(128), new Emgu.CV.Structure.Gray(255));
                var Contour = backLeftSourceGrayBinaryInv.FindContours(Emgu.CV.CvEnum.CHAIN_APPROX_METHOD.CV_CHAIN_APPROX_SIMPLE, Emgu.CV.CvEnum.RETR_TYPE.CV_RETR_EXTERNAL);
                vm.ContourList[1].Clear();
                vm.ContourList[1].Add(Contour);
                  
                while (Contour != null && Contour.HNext != null)//该循环用于查找面积最大的一个Contour
                {
                    Contour = Contour.HNext;
                    if (vm.ContourList[1][0].Area < Contour.Area)
                    {
                        vm.ContourList[1][0] = Contour;
                    }
                }
                #region 定位点特征信息不足 涉及精度问题
                if (vm.ContourList[1][0] == null || vm.ContourList[1][0].Area < 180)
                {
                    MessageBox.Show("背面左侧定位点特征信息不足，请更换定位点");
                    return false;
                }
                #endregion 定位点特征信息不足 涉及精度问题

                //背面右侧
                x = Math.Max(int.Parse(backAnchorsSort[1].OriginalMarkPointX) - 50, 0); y = Math.Max(int.Parse(backAnchorsSort[1].OriginalMarkPointY) - 50, 0);
                width = Math.Min(int.Parse(backAnchorsSort[1].OriginalMarkPointWidth) + 100, vm.pageImageSource[1].Width - x); height = Math.Min(int.Parse(backAnchorsSort[1].OriginalMarkPointHeight) + 100, vm.pageImageSource[1].Height - y);
                var backRightSource = new Emgu.CV.Image<Emgu.CV.Structure.Bgr, byte>(vm.pageImageSource[1].Clone(new System.Drawing.Rectangle(x, y, width, height), vm.pageImageSource[1].PixelFormat));
                var backRightSourceGray = backRightSource.Convert<Emgu.CV.Structure.Gray, byte>();
                var backRightSourceGrayBinaryInv = backRightSourceGray.ThresholdBinaryInv(new Emgu.CV.Structure.Gray(128), new Emgu.CV.Structure.Gray(255));
                Contour = backRightSourceGrayBinaryInv.FindContours(Emgu.CV.CvEnum.CHAIN_APPROX_METHOD.CV_CHAIN_APPROX_SIMPLE, Emgu.CV.CvEnum.RETR_TYPE.CV_RETR_EXTERNAL);
                vm.ContourList[1].Add(Contour);
                while (Contour != null && Contour.HNext != null)//该循环用于查找面积最大的一个Contour
                {
                    Contour = Contour.HNext;
                    if (vm.ContourList[1][1].Area < Contour.Area)
                    {
                        vm.ContourList[1][1] = Contour;
                    }
                }
                #region 定位点特征信息不足 涉及精度问题
                if (vm.ContourList[1][1] == null || vm.ContourList[1][1].Area < 180)
                {
                    MessageBox.Show("背面右侧定位点特征信息不足，请更换定位点");
                    return false;
                }
                #endregion
                // The back anchors are stored left first, matching ContourList[1] at indices 0 and
                // 1.
                vm.AnchorSignList[1] = new List<Core.ViewModel.AnchorViewModel>(backAnchorsSort);

                return true;
            }
            else
            {//如果模板定义为自动定位时
                if (vm.AnchorSignList[1] != null && vm.AnchorSignList[1].Count > 0)
                {
                    MessageBox.Show("背面在自动定位时定义了定位点");
                    return false;
                }

            }

            return true;
        }
        /// <summary>
        /// With manual anchoring, the back must hold exactly two anchors, sorted left to right by
        /// X. Each anchor's rectangle must contain a blob in the grey image. A 50-pixel margin
        /// around each anchor must then yield an outer contour of area at least 180, and the
        /// largest one is stored in ContourList[1] at the anchor's index. With automatic anchoring,
        /// the back must hold no anchors at all.
        /// </summary>
        private bool CheckAnchorBack(int examPage)
        {
            TemplateControlViewModel vm = TemplateControlVMList[examPage];
            if (vm == null)
            {
                MessageBox.Show("第" + (examPage + 1).ToString() + "张试卷的数据初始化失败");
                return false;
            }
            if (vm.pageImageSource[1] == null)
            {
                MessageBox.Show("第" + (examPage + 1).ToString() + "张试卷的背面图片未载入");
                return false;
            }
            //检查背面定位点信息
            if (vm.AnchorSignList[1] == null || vm.AnchorSignList[1].Count != 2)
            {
                if (!vm.TemplateFile.IsAutoAnchor)
                {
                    if (vm.AnchorSignList[1] == null || vm.AnchorSignList[1].Count == 0)
                    {
                        MessageBox.Show("第" + (examPage + 1).ToString() + "张试卷的模板页数定义为2页，但背面未定义定位点");
                        return false;
                    }
                    else
                    {
                        MessageBox.Show("第" + (examPage + 1).ToString() + "张试卷的背面定位点个数错误");
                        return false;
                    }
                }
            }

            if (!vm.TemplateFile.IsAutoAnchor)
            {
                //背面左侧定位点
                List<Core.ViewModel.AnchorViewModel> backAnchorsSort = new List<Core.ViewModel.AnchorViewModel>();
                // Sorts numerically by X, so X "60" comes before X "800" even though string order
                // would put "800" first. After this, index 0 is the left anchor and index 1 the
                // right one.
                var orderback = from item in vm.AnchorSignList[1]
                                orderby int.Parse(item.OriginalMarkPointX) ascending
                                select item;
                backAnchorsSort = new List<Core.ViewModel.AnchorViewModel>(orderback);
                var bitmap1 = Core.Imaging.SelfUnmanagedImage.ConvertToGray(vm.pageImageSource[1], true, false);
                var rectCrop1 = new System.Drawing.Rectangle(int.Parse(backAnchorsSort[0].OriginalMarkPointX), int.Parse(backAnchorsSort[0].OriginalMarkPointY), int.Parse(backAnchorsSort[0].OriginalMarkPointWidth), int.Parse(backAnchorsSort[0].OriginalMarkPointHeight));
                var cloneLeft = bitmap1.Clone(rectCrop1, bitmap1.PixelFormat);
                // One counter serves both anchors. Each ProcessImage call replaces the previous
                // result before GetObjectsInformation reads it.
                AForge.Imaging.BlobCounter blobCounter = new AForge.Imaging.BlobCounter();
                // FilterBlobs applies the counter's size limits, which are left at their default
                // values here.
                blobCounter.FilterBlobs = true;
                blobCounter.ProcessImage(cloneLeft);
                AForge.Imaging.Blob[] blobsLeft = blobCounter.GetObjectsInformation();
                if (blobsLeft == null || blobsLeft.Count() == 0)
                {
                    MessageBox.Show("第" + (examPage + 1).ToString() + "张试卷的背面左侧定位点位置错误");
                    return false;
                }
                //背面右侧定位点
                var rectCrop2 = new System.Drawing.Rectangle(int.Parse(backAnchorsSort[1].OriginalMarkPointX), int.Parse(backAnchorsSort[1].OriginalMarkPointY), int.Parse(backAnchorsSort[1].OriginalMarkPointWidth), int.Parse(backAnchorsSort[1].OriginalMarkPointHeight));
                var cloneRight = bitmap1.Clone(rectCrop2, bitmap1.PixelFormat);
                blobCounter.ProcessImage(cloneRight);
                blobsLeft = blobCounter.GetObjectsInformation();
                if (blobsLeft == null || blobsLeft.Count() == 0)
                {
                    MessageBox.Show("第" + (examPage + 1).ToString() + "张试卷的背面右侧定位点位置错误");
                    return false;
                }
                //背面左侧
                int x = Math.Max(int.Parse(backAnchorsSort[0].OriginalMarkPointX) - 50, 0), y = Math.Max(int.Parse(backAnchorsSort[0].OriginalMarkPointY) - 50, 0);
                int width = Math.Min(int.Parse(backAnchorsSort[0].OriginalMarkPointWidth) + 100, vm.pageImageSource[1].Width - x), height = Math.Min(int.Parse(backAnchorsSort[0].OriginalMarkPointHeight) + 100, vm.pageImageSource[1].Height - y);

                // Unlike the blob test, which reads the grey bitmap1, this crop comes from the
                // original page image.
                var backLeftSource = new Emgu.CV.Image<Emgu.CV.Structure.Bgr, byte>(vm.pageImageSource[1].Clone(new System.Drawing.Rectangle(x, y, width, height), vm.pageImageSource[1].PixelFormat));
                var backLeftSourceGray = backLeftSource.Convert<Emgu.CV.Structure.Gray, byte>();
                // With the inverted threshold, pixels above 128 become 0 and the rest become 255.
                // Dark print therefore turns into the foreground that FindContours traces.
                var backLeftSourceGrayBinaryInv = backLeftSourceGray.ThresholdBinaryInv(new Emgu.CV.Structure.Gray(128), new Emgu.CV.Structure.Gray(255));
                // The external retrieval mode returns outer contours only. They form a chain
                // linked by HNext, and the result is null when nothing is found.
                var Contour = backLeftSourceGrayBinaryInv.FindContours(Emgu.CV.CvEnum.CHAIN_APPROX_METHOD.CV_CHAIN_APPROX_SIMPLE, Emgu.CV.CvEnum.RETR_TYPE.CV_RETR_EXTERNAL);
                // Left contours are cleared before the scan, so the left anchor's best contour
                // lands at index 0 and the right anchor's at index 1.
                vm.ContourList[1].Clear();
                vm.ContourList[1].Add(Contour);

                // Starts from the first contour and replaces index 0 whenever a later one in the
                // chain is larger, leaving the largest outer contour stored.
                while (Contour != null && Contour.HNext != null)//该循环用于查找面积最大的一个Contour
                {
                    Contour = Contour.HNext;
                    if (vm.ContourList[1][0].Area < Contour.Area)
                    {
                        vm.ContourList[1][0] = Contour;
                    }
                }
                #region 定位点特征信息不足 涉及精度问题
                // A null entry means no contour was found. Areas under 180 are rejected with the
                // same minimum that FindSignArea uses.
                if (vm.ContourList[1][0] == null || vm.ContourList[1][0].Area < 180)
                {
                    MessageBox.Show("第" + (examPage + 1).ToString() + "张试卷的背面左侧定位点特征信息不足，请更换定位点");
                    return false;
                }
                #endregion 定位点特征信息不足 涉及精度问题

                //背面右侧
                x = Math.Max(int.Parse(backAnchorsSort[1].OriginalMarkPointX) - 50, 0); y = Math.Max(int.Parse(backAnchorsSort[1].OriginalMarkPointY) - 50, 0);
                width = Math.Min(int.Parse(backAnchorsSort[1].OriginalMarkPointWidth) + 100, vm.pageImageSource[1].Width - x); height = Math.Min(int.Parse(backAnchorsSort[1].OriginalMarkPointHeight) + 100, vm.pageImageSource[1].Height - y);
                var backRightSource = new Emgu.CV.Image<Emgu.CV.Structure.Bgr, byte>(vm.pageImageSource[1].Clone(new System.Drawing.Rectangle(x, y, width, height), vm.pageImageSource[1].PixelFormat));
                var backRightSourceGray = backRightSource.Convert<Emgu.CV.Structure.Gray, byte>();
                var backRightSourceGrayBinaryInv = backRightSourceGray.ThresholdBinaryInv(new Emgu.CV.Structure.Gray(128), new Emgu.CV.Structure.Gray(255));
                Contour = backRightSourceGrayBinaryInv.FindContours(Emgu.CV.CvEnum.CHAIN_APPROX_METHOD.CV_CHAIN_APPROX_SIMPLE, Emgu.CV.CvEnum.RETR_TYPE.CV_RETR_EXTERNAL);
                // Adds the right anchor's contour at index 1, after the left one. The scan below
                // then keeps the largest contour in that slot.
                vm.ContourList[1].Add(Contour);
                while (Contour != null && Contour.HNext != null)//该循环用于查找面积最大的一个Contour
                {
                    Contour = Contour.HNext;
                    if (vm.ContourList[1][1].Area < Contour.Area)
                    {
                        vm.ContourList[1][1] = Contour;
                    }
                }
                #region 定位点特征信息不足 涉及精度问题
                if (vm.ContourList[1][1] == null || vm.ContourList[1][1].Area < 180)
                {
                    MessageBox.Show("第" + (examPage + 1).ToString() + "张试卷的背面右侧定位点特征信息不足，请更换定位点");
                    return false;
                }
                #endregion
                // The sorted copy replaces the drawn order, so later users of AnchorSignList[1]
                // find the left anchor first, paired with ContourList[1][0].
                vm.AnchorSignList[1] = new List<Core.ViewModel.AnchorViewModel>(backAnchorsSort);

                return true;
            }
            else
            {//如果模板定义为自动定位时
                // Automatic anchoring finds the back marks itself, so any anchors drawn there are
                // rejected.
                if (vm.AnchorSignList[1] != null && vm.AnchorSignList[1].Count > 0)
                {
                    MessageBox.Show("第" + (examPage + 1).ToString() + "张试卷背面在自动定位时定义了定位点");
                    return false;
                }

            }

            return true;
        }
    }
}

#pragma warning restore 1591
