/*
 * Reads the second-side mark regions of one answer-sheet page from a template XML element into a
 * TemplateControlViewModel, applies the finished template to every exam page, and handles the
 * buttons that clear a region's child boxes and open the manual box editor. GetPage2Config and
 * GetPage2ConfigNoLabel walk the same XML sections and fill the same index-1 lists
 * (AnchorSignList, ContourList, ObjectSignList, SubjectSignList); only the first also puts the
 * created labels onto PageGrid[1]. The apply handler sets the shared static
 * MarkPointViewModel.scale to 1 and restores it afterwards. It validates the objective questions,
 * saves the XML and page images, and copies the first page's template settings to every page.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Annotations;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using TorteVo.TemplateDesigner.ViewModel;
using TorteVo.Core;
using System.Xml;
using TorteVo.Core.ViewModel;
using TorteVo.Core.Common;
using Emgu.CV.Structure;
using Emgu.CV;
using System.Runtime.InteropServices;
using Point = System.Drawing.Point;

namespace TorteVo.TemplateDesigner
{
    /// <summary>
    /// TemplateControl.xaml 的交互逻辑
    /// </summary>
    public partial class TemplateControl : UserControl
    {
        /// <summary>
        /// 通过读取xml得到配置信息（2张）
        /// </summary>
        public void GetPage2Config(XmlElement node, TemplateControlViewModel vm)
        {
            // Every child of node must be an element, because each one is cast to XmlElement. The
            // child's own children are read up front for whichever section it turns out to be.
            XmlNodeList nodeList = node.ChildNodes;
            foreach (var n in nodeList)
            {
                XmlElement item = (XmlElement)n;
                XmlNodeList nodeList2 = item.ChildNodes;
                // Sections are matched by exact element name. Any other name falls through the
                // switch and is ignored.
                switch (item.Name)
                {
                    case "AnchorPointConfig":
                        // Manual anchors are loaded only when auto anchoring is off. Otherwise the
                        // whole section is skipped and AnchorSignList[1] keeps whatever it already
                        // held.
                        if (!vm.TemplateFile.IsAutoAnchor)
                        {
                            foreach (var subNode in nodeList2)
                            {
                                XmlElement subItem = (XmlElement)subNode;
                                // One red-bordered label is created per anchor entry, aligned to
                                // the top-left of the grid so that its own position settings place
                                // it. The NormalLabel handlers let it react to mouse down and move
                                // on the page grid.
                                Label label = new Label();
                                label.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                                label.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                                AnchorViewModel newItemVM = new AnchorViewModel();

                                label.MouseDown += new System.Windows.Input.MouseButtonEventHandler(NormalLabel_MouseDown);
                                label.MouseMove += new System.Windows.Input.MouseEventHandler(NormalLabel_MouseMove);
                                label.BorderThickness = new Thickness(1.5);
                                label.BorderBrush = Brushes.Red;
                                // The label and its view model point at each other: DataContext
                                // goes from the label to the view model, and LabelControl goes
                                // back. Code that starts from either one can reach the other.
                                label.DataContext = newItemVM;

                                newItemVM.LabelControl = label;
                                // GetAttribute returns an empty string for a missing attribute, so
                                // absent position or size values arrive as empty strings, not
                                // null.
                                newItemVM.MarkPointName = subItem.GetAttribute("MarkName");
                                newItemVM.MarkPointX = subItem.GetAttribute("MarkX");
                                newItemVM.MarkPointY = subItem.GetAttribute("MarkY");
                                newItemVM.MarkPointWidth = subItem.GetAttribute("MarkWidth");
                                newItemVM.MarkPointHeight = subItem.GetAttribute("MarkHeight");
                                // Index 1 is the second side of the page, used for both the sign
                                // list and the grid. Anchors are appended, so loading twice
                                // without clearing duplicates them.
                                vm.AnchorSignList[1].Add(newItemVM);
                                vm.PageGrid[1].Children.Add(label);
                            }
                        }
                        break;
                    case "ContourList":
                        // Unlike the other sections, contours replace what was there: the list is
                        // cleared first, so a reload does not append duplicates.
                        vm.ContourList[1].Clear();
                        foreach (var subNode in nodeList2)
                        {
                            XmlElement subItem = (XmlElement)subNode;
                            // Only ContourPointGroup children become contours, and inside them
                            // only ContourPoint children become points. Other names are skipped.
                            if (subItem.Name == "ContourPointGroup")
                            {
                                XmlNodeList Contournode = subItem.ChildNodes;
                                List<Point> ListPoint = new List<Point>();
                                foreach (var ContourItem in Contournode)
                                {
                                    XmlElement ContourXML = (XmlElement)ContourItem;
                                    if (ContourXML.Name == "ContourPoint")
                                    {
                                        Point point = new Point();
                                        // MarkX and MarkY must be integer text. An empty or
                                        // non-numeric value makes int.Parse throw FormatException
                                        // and stops the whole load.
                                        point.X = int.Parse(ContourXML.GetAttribute("MarkX"));
                                        point.Y = int.Parse(ContourXML.GetAttribute("MarkY"));
                                        ListPoint.Add(point);
                                    }
                                }
                                // Each contour gets its own MemStorage. The points are copied into
                                // an array and pushed onto the back in file order, so (10,20),
                                // (30,20), (30,40) in the XML give a contour with that same vertex
                                // order.
                                Emgu.CV.MemStorage ms = new MemStorage();
                                Contour<Point> contour = new Contour<Point>(ms);
                                Point[] p = new Point[ListPoint.Count];
                                for (int i = 0; i < p.Length; i++)
                                {
                                    p[i] = ListPoint[i];
                                }
                                contour.PushMulti(p, Emgu.CV.CvEnum.BACK_OR_FRONT.BACK);
                                vm.ContourList[1].Add(contour);
                            }
                        }
                        break;
                    case "ChoiceConfig":
                        // Each child of ChoiceConfig is one objective-question region with its own
                        // ChoiceItem boxes beneath it.
                        foreach (var subNode in nodeList2)
                        {
                            XmlElement subItem = (XmlElement)subNode;
                            Label label = new Label();
                            label.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                            label.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                            ObjectViewModel objVM = new ObjectViewModel();
                            // Objective regions use the ObjectLabel handlers rather than the
                            // NormalLabel ones that anchors use.
                            label.MouseDown += new System.Windows.Input.MouseButtonEventHandler(ObjectLabel_MouseDown);
                            label.MouseMove += new System.Windows.Input.MouseEventHandler(ObjectLabel_MouseMove);
                            label.BorderThickness = new Thickness(1.5);
                            label.BorderBrush = Brushes.Red;
                            label.DataContext = objVM;

                            objVM.LabelControl = label;
                            objVM.MarkPointName = subItem.GetAttribute("MarkName");
                            objVM.MarkPointX = subItem.GetAttribute("MarkX");
                            objVM.MarkPointY = subItem.GetAttribute("MarkY");
                            objVM.MarkPointWidth = subItem.GetAttribute("MarkWidth");
                            objVM.MarkPointHeight = subItem.GetAttribute("MarkHeight");
                            objVM.QuestionNum = subItem.GetAttribute("QuestionNum");
                            objVM.IsCloneButtonVisible = System.Windows.Visibility.Visible;
                            // IsHasSmallQuestion becomes true only when the attribute is exactly
                            // "True", which is case-sensitive. A missing value, "true" or "False"
                            // leaves the view model's default in place.
                            if (!string.IsNullOrWhiteSpace(subItem.GetAttribute("IsHasSmallQuestion")))
                            {
                                if (subItem.GetAttribute("IsHasSmallQuestion") == "True")
                                {
                                    objVM.IsHasSmallQuestion = true;
                                }
                            }
                            objVM.IsClearButtonVisible = System.Windows.Visibility.Visible;
                            // ColumnCount is parsed only when present and not blank, so "4" gives
                            // 4 and a missing attribute keeps the default. Non-numeric text throws
                            // FormatException.
                            if (!string.IsNullOrWhiteSpace(subItem.GetAttribute("ColumnCount")))
                            {
                                objVM.ColumnCount = int.Parse(subItem.GetAttribute("ColumnCount"));
                            }
                            // The parent is listed before its items are read. Items are then added
                            // to objVM.ObjectItemList, so the listed entry ends up with the full
                            // set.
                            vm.ObjectSignList[1].Add(objVM);

                            XmlNodeList itemNodeList = subItem.ChildNodes;
                            foreach (var itemNode in itemNodeList)
                            {
                                // A label is built for every child, but only ChoiceItem children
                                // get a view model and reach the grid. Item labels get no mouse
                                // handlers, unlike their parent region's label.
                                XmlElement itemItem = (XmlElement)itemNode;
                                Label itemLabel = new Label();
                                itemLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                                itemLabel.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                                itemLabel.BorderThickness = new Thickness(1.5);
                                itemLabel.BorderBrush = Brushes.Red;

                                if (itemItem.Name == "ChoiceItem")
                                {
                                    ObjectItemViewModel objItemVM = new ObjectItemViewModel();
                                    itemLabel.DataContext = objItemVM;
                                    objItemVM.LabelControl = itemLabel;
                                    objItemVM.MarkPointName = itemItem.GetAttribute("MarkName");
                                    objItemVM.MarkPointX = itemItem.GetAttribute("MarkX");
                                    objItemVM.MarkPointY = itemItem.GetAttribute("MarkY");
                                    objItemVM.MarkPointWidth = itemItem.GetAttribute("MarkWidth");
                                    objItemVM.MarkPointHeight = itemItem.GetAttribute("MarkHeight");
                                    objVM.ObjectItemList.Add(objItemVM);

                                    vm.PageGrid[1].Children.Add(itemLabel);
                                }
                            }
                            vm.PageGrid[1].Children.Add(label);
                        }
                        break;
                    case "SubjectiveConfig":
                        // Subjective regions pair SubjectLabel_MouseDown with the shared
                        // NormalLabel_MouseMove. They have no child items.
                        foreach (var subNode in nodeList2)
                        {
                            XmlElement subItem = (XmlElement)subNode;
                            Label label = new Label();
                            label.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                            label.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                            SubjectViewModel subjVM = new SubjectViewModel();

                            label.MouseDown += new System.Windows.Input.MouseButtonEventHandler(SubjectLabel_MouseDown);
                            label.MouseMove += new System.Windows.Input.MouseEventHandler(NormalLabel_MouseMove);
                            label.BorderThickness = new Thickness(1.5);
                            label.BorderBrush = Brushes.Red;
                            label.DataContext = subjVM;

                            subjVM.LabelControl = label;
                            subjVM.MarkPointName = subItem.GetAttribute("MarkName");
                            subjVM.MarkPointX = subItem.GetAttribute("MarkX");
                            subjVM.MarkPointY = subItem.GetAttribute("MarkY");
                            subjVM.MarkPointWidth = subItem.GetAttribute("MarkWidth");
                            subjVM.MarkPointHeight = subItem.GetAttribute("MarkHeight");
                            subjVM.QuestionNum = subItem.GetAttribute("QuestionNum");
                            // The question number is kept as raw attribute text, with no parsing
                            // or checking against other regions.
                            vm.SubjectSignList[1].Add(subjVM);
                            vm.PageGrid[1].Children.Add(label);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Parses the same sections into the same index-1 lists as GetPage2Config and builds the
        /// same labels with handlers and two-way links, but never adds any label to PageGrid[1].
        /// The labels are reachable only through each view model's LabelControl.
        /// </summary>
        public void GetPage2ConfigNoLabel(XmlElement node, TemplateControlViewModel vm)
        {
            XmlNodeList nodeList = node.ChildNodes;
            foreach (var n in nodeList)
            {
                XmlElement item = (XmlElement)n;
                XmlNodeList nodeList2 = item.ChildNodes;
                switch (item.Name)
                {
                    case "AnchorPointConfig":
                        // The anchor rule is the same here: entries are loaded only when
                        // IsAutoAnchor is false.
                        if (!vm.TemplateFile.IsAutoAnchor)
                        {
                            foreach (var subNode in nodeList2)
                            {
                                XmlElement subItem = (XmlElement)subNode;
                                Label label = new Label();
                                label.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                                label.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                                AnchorViewModel newItemVM = new AnchorViewModel();

                                label.MouseDown += new System.Windows.Input.MouseButtonEventHandler(NormalLabel_MouseDown);
                                label.MouseMove += new System.Windows.Input.MouseEventHandler(NormalLabel_MouseMove);
                                label.BorderThickness = new Thickness(1.5);
                                label.BorderBrush = Brushes.Red;
                                label.DataContext = newItemVM;

                                newItemVM.LabelControl = label;
                                newItemVM.MarkPointName = subItem.GetAttribute("MarkName");
                                newItemVM.MarkPointX = subItem.GetAttribute("MarkX");
                                newItemVM.MarkPointY = subItem.GetAttribute("MarkY");
                                newItemVM.MarkPointWidth = subItem.GetAttribute("MarkWidth");
                                newItemVM.MarkPointHeight = subItem.GetAttribute("MarkHeight");
                                // The anchor is recorded in the list only. Its label is not placed
                                // on any grid.
                                vm.AnchorSignList[1].Add(newItemVM);
                            }
                        }
                        break;
                    case "ContourList":
                        // Contours are cleared and rebuilt exactly as in GetPage2Config, since
                        // contours have no labels.
                        vm.ContourList[1].Clear();
                        foreach (var subNode in nodeList2)
                        {
                            XmlElement subItem = (XmlElement)subNode;
                            if (subItem.Name == "ContourPointGroup")
                            {
                                XmlNodeList Contournode = subItem.ChildNodes;
                                List<Point> ListPoint = new List<Point>();
                                foreach (var ContourItem in Contournode)
                                {
                                    XmlElement ContourXML = (XmlElement)ContourItem;
                                    if (ContourXML.Name == "ContourPoint")
                                    {
                                        Point point = new Point();
                                        point.X = int.Parse(ContourXML.GetAttribute("MarkX"));
                                        point.Y = int.Parse(ContourXML.GetAttribute("MarkY"));
                                        ListPoint.Add(point);
                                    }
                                }
                                Emgu.CV.MemStorage ms = new MemStorage();
                                Contour<Point> contour = new Contour<Point>(ms);
                                Point[] p = new Point[ListPoint.Count];
                                for (int i = 0; i < p.Length; i++)
                                {
                                    p[i] = ListPoint[i];
                                }
                                contour.PushMulti(p, Emgu.CV.CvEnum.BACK_OR_FRONT.BACK);
                                vm.ContourList[1].Add(contour);
                            }
                        }
                        break;
                    case "ChoiceConfig":
                        foreach (var subNode in nodeList2)
                        {
                            XmlElement subItem = (XmlElement)subNode;
                            Label label = new Label();
                            label.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                            label.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                            ObjectViewModel objVM = new ObjectViewModel();
                            label.MouseDown += new System.Windows.Input.MouseButtonEventHandler(ObjectLabel_MouseDown);
                            label.MouseMove += new System.Windows.Input.MouseEventHandler(ObjectLabel_MouseMove);
                            label.BorderThickness = new Thickness(1.5);
                            label.BorderBrush = Brushes.Red;
                            label.DataContext = objVM;

                            objVM.LabelControl = label;
                            objVM.MarkPointName = subItem.GetAttribute("MarkName");
                            objVM.MarkPointX = subItem.GetAttribute("MarkX");
                            objVM.MarkPointY = subItem.GetAttribute("MarkY");
                            objVM.MarkPointWidth = subItem.GetAttribute("MarkWidth");
                            objVM.MarkPointHeight = subItem.GetAttribute("MarkHeight");
                            objVM.QuestionNum = subItem.GetAttribute("QuestionNum");
                            objVM.IsCloneButtonVisible = System.Windows.Visibility.Visible;
                            if (!string.IsNullOrWhiteSpace(subItem.GetAttribute("IsHasSmallQuestion")))
                            {
                                if (subItem.GetAttribute("IsHasSmallQuestion") == "True")
                                {
                                    objVM.IsHasSmallQuestion = true;
                                }
                            }
                            objVM.IsClearButtonVisible = System.Windows.Visibility.Visible;
                            if (!string.IsNullOrWhiteSpace(subItem.GetAttribute("ColumnCount")))
                            {
                                objVM.ColumnCount = int.Parse(subItem.GetAttribute("ColumnCount"));
                            }

                            // The region is listed with its handlers attached, but its label stays
                            // off the grid, and so do the ChoiceItem labels below it.
                            vm.ObjectSignList[1].Add(objVM);

                            XmlNodeList itemNodeList = subItem.ChildNodes;
                            foreach (var itemNode in itemNodeList)
                            {
                                XmlElement itemItem = (XmlElement)itemNode;
                                Label itemLabel = new Label();
                                itemLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                                itemLabel.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                                itemLabel.BorderThickness = new Thickness(1.5);
                                itemLabel.BorderBrush = Brushes.Red;

                                // As in GetPage2Config, only ChoiceItem children become items. The
                                // extra labels built for other children are not kept anywhere.
                                if (itemItem.Name == "ChoiceItem")
                                {
                                    ObjectItemViewModel objItemVM = new ObjectItemViewModel();
                                    itemLabel.DataContext = objItemVM;

                                    objItemVM.LabelControl = itemLabel;
                                    objItemVM.MarkPointName = itemItem.GetAttribute("MarkName");
                                    objItemVM.MarkPointX = itemItem.GetAttribute("MarkX");
                                    objItemVM.MarkPointY = itemItem.GetAttribute("MarkY");
                                    objItemVM.MarkPointWidth = itemItem.GetAttribute("MarkWidth");
                                    objItemVM.MarkPointHeight = itemItem.GetAttribute("MarkHeight");
                                    objVM.ObjectItemList.Add(objItemVM);
                                }
                            }
                        }
                        break;
                    case "SubjectiveConfig":
                        foreach (var subNode in nodeList2)
                        {
                            XmlElement subItem = (XmlElement)subNode;
                            Label label = new Label();
                            label.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                            label.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                            SubjectViewModel subjVM = new SubjectViewModel();

                            label.MouseDown += new System.Windows.Input.MouseButtonEventHandler(SubjectLabel_MouseDown);
                            label.MouseMove += new System.Windows.Input.MouseEventHandler(NormalLabel_MouseMove);
                            label.BorderThickness = new Thickness(1.5);
                            label.BorderBrush = Brushes.Red;
                            label.DataContext = subjVM;

                            subjVM.LabelControl = label;
                            subjVM.MarkPointName = subItem.GetAttribute("MarkName");
                            subjVM.MarkPointX = subItem.GetAttribute("MarkX");
                            subjVM.MarkPointY = subItem.GetAttribute("MarkY");
                            subjVM.MarkPointWidth = subItem.GetAttribute("MarkWidth");
                            subjVM.MarkPointHeight = subItem.GetAttribute("MarkHeight");
                            subjVM.QuestionNum = subItem.GetAttribute("QuestionNum");
                            // Subjective regions are recorded with their labels and handlers, but
                            // the labels are not placed on the grid.
                            vm.SubjectSignList[1].Add(subjVM);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// 应用模板
        /// </summary>
        private void btnApplyTemplate_Click(object sender, RoutedEventArgs e)
        {
            // The static scale is shared by every MarkPointViewModel. It is kept here and forced
            // to 1 for the whole apply, and the finally block restores it on every exit, including
            // the return inside the inner catch.
            double scale = MarkPointViewModel.scale;

            MarkPointViewModel.scale = 1;
            TemplateControlViewModel firstPageVM = TemplateControlVMList[0];
            // The virtual-anchor flag on the first page is cleared before validation, whatever the
            // outcome.
            firstPageVM.TemplateFile.IsVirtualAnchor = false;

            //一定要放在try里面，因为中间有退出的return
            try
            {
                //检查选择题模板与考试设置是否一致
                List<ObjectQuestionViewModel> objectQuestionViewModelList = new List<ObjectQuestionViewModel>();
                // CheckAllTemplate fills objectQuestionViewModelList, and CheckObjectNumMatch then
                // reads it, so the two calls must run in this order. If CheckAllTemplate returns
                // false, this method shows no message and goes straight to finally.
                if (CheckAllTemplate(objectQuestionViewModelList))
                {
                    //客观题题号检查正确
                    if (CheckObjectNumMatch(objectQuestionViewModelList))
                    {
                        // ExamPageCount must be integer text. It bounds the page loop, so
                        // TemplateControlVMList must hold at least that many entries.
                        int pageCount = int.Parse(firstPageVM.TemplateFile.ExamPageCount);
                        // The template path is the cache dir, then the exam ID, the paper ID, and
                        // finally discipline plus ".xml". For exam E1, paper P1 and discipline
                        // Math it becomes <cache>\E1\P1\Math.xml.
                        firstPageVM.TemplateFile.TemplatePath = ApplicationDataCacheDir.AppDataCacheDir + "\\" + MainWindowViewModel.ExamID + "\\" + firstPageVM.mainVM.SelectGrade.SelectDiscipline.PaperID + "\\" + firstPageVM.mainVM.SelectGrade.SelectDiscipline.Discipline + ".xml";
                        firstPageVM.TemplateFile.TemplateName = firstPageVM.mainVM.SelectGrade.SelectDiscipline.Discipline + ".xml";

                        // Images are written and settings spread only after SaveAllXmlDocument
                        // reports success. On false, only the failure message is shown.
                        if (SaveAllXmlDocument(firstPageVM.TemplateFile.TemplateName, firstPageVM.TemplateFile.TemplatePath))
                        {
                            try//放到一个try里比较好，因为验证的时候不会报错
                            {
                                for (int page = 0; page < pageCount; page++)
                                {
                                    if (TemplateControlVMList[page].pageImageSource[0] != null)
                                    {
                                        // The image name is the template path cut at its last
                                        // ".xml", plus the 1-based page number and side. For page
                                        // index 0 of ...\Math.xml this gives
                                        // ...\Math_1_Image1.jpg. Sides with no image are skipped.
                                        TemplateControlVMList[page].pageImageSource[0].Save(firstPageVM.TemplateFile.TemplatePath.Remove(firstPageVM.TemplateFile.TemplatePath.LastIndexOf(".xml")) + "_" + (page + 1) + "_Image1" + ".jpg", System.Drawing.Imaging.ImageFormat.Jpeg);

                                    }
                                    // The second side's image is saved only for pages whose
                                    // PageCount text is exactly "2".
                                    if (TemplateControlVMList[page].TemplateFile.PageCount == "2")
                                    {
                                        if (TemplateControlVMList[page].pageImageSource[1] != null)
                                        {
                                            TemplateControlVMList[page].pageImageSource[1].Save(firstPageVM.TemplateFile.TemplatePath.Remove(firstPageVM.TemplateFile.TemplatePath.LastIndexOf(".xml")) + "_" + (page + 1) + "_Image2" + ".jpg", System.Drawing.Imaging.ImageFormat.Jpeg);

                                        }
                                    }
                                    // Every page, including the first, is pointed at the same
                                    // template path and name, takes the first page's exam-wide
                                    // settings, and is marked clean.
                                    TemplateControlVMList[page].TemplateFile.TemplatePath = firstPageVM.TemplateFile.TemplatePath;
                                    TemplateControlVMList[page].TemplateFile.TemplateName = firstPageVM.TemplateFile.TemplateName;
                                    TemplateControlVMList[page].TemplateFile.AdmissionNumCount = firstPageVM.TemplateFile.AdmissionNumCount;
                                    TemplateControlVMList[page].TemplateFile.ExamPageCount = firstPageVM.TemplateFile.ExamPageCount;
                                    TemplateControlVMList[page].TemplateFile.IsAutoAnchor = firstPageVM.TemplateFile.IsAutoAnchor;
                                    TemplateControlVMList[page].TemplateFile.IsVerticalBarCode = firstPageVM.TemplateFile.IsVerticalBarCode;
                                    TemplateControlVMList[page].TemplateFile.IsFromCompositionExam = firstPageVM.TemplateFile.IsFromCompositionExam;
                                    TemplateControlVMList[page].TemplateFile.IsNotBarCode = firstPageVM.TemplateFile.IsNotBarCode;
                                    TemplateControlVMList[page].TemplateFile.IsExamPageHorizontal = firstPageVM.TemplateFile.IsExamPageHorizontal;
                                    TemplateControlVMList[page].TemplateFile.ItemDirect = firstPageVM.TemplateFile.ItemDirect;
                                    TemplateControlVMList[page].IsDirty = false;

                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure during image saving or setting copy restores scale,
                                // logs the full exception and shows it, then returns. The
                                // discipline's TemplateFile is not updated, though pages processed
                                // before the failure have already been changed and marked clean.
                                MarkPointViewModel.scale = scale;
                                Log.WriteLog("Template_Log", "模板功能出错, 原因如下：" + ex.ToString());
                                MessageBox.Show(ex.ToString());
                                return;
                            }
                            // The selected discipline receives the first page's TemplateFile only
                            // after every page has been processed without an exception.
                            firstPageVM.mainVM.SelectGrade.SelectDiscipline.TemplateFile = firstPageVM.TemplateFile;
                            firstPageVM.IsDirty = false;
                            MessageBox.Show("应用成功");
                        }
                        else
                        {
                            MessageBox.Show("应用失败");
                        }
                    }
                    else
                    {
                        // This message is shown when CheckObjectNumMatch rejects the list built by
                        // CheckAllTemplate.
                        MessageBox.Show("检测到模板定义的客观题题号与考试设置的不相符，请检查后再进行应用");
                    }
                }
            }
            finally
            {
                MarkPointViewModel.scale = scale;
                // After any outcome, including failed validation, auto-anchor mode empties both
                // sides' anchor lists and the sign area on every page counted by ExamPageCount.
                if (TemplateControlVMList[0].TemplateFile.IsAutoAnchor)
                {
                    for (int page = 0; page < int.Parse(firstPageVM.TemplateFile.ExamPageCount); page++)
                    {
                        TemplateControlVMList[page].AnchorSignList[0].Clear();
                        TemplateControlVMList[page].AnchorSignList[1].Clear();
                        TemplateControlVMList[page].SignAreaSign = null;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the child boxes of the currently selected region. Their labels come off the
        /// current grid and the region's item list is emptied, while the region's own label stays
        /// in place.
        /// </summary>
        private void btnClearChildren_Click(object sender, RoutedEventArgs e)
        {
            TemplateControlViewModel vm = this.DataContext as TemplateControlViewModel;
            if (vm != null)
            {
                if (vm.CurrentLabel != null)
                {
                    // Both casts use as, so a region that is neither objective nor admission gets
                    // null from both and nothing is removed. The objective case is checked first.
                    ObjectViewModel objectVM = vm.CurrentLabel.DataContext as ObjectViewModel;
                    AdmissionViewModel admissionVM = vm.CurrentLabel.DataContext as AdmissionViewModel;
                    if (objectVM != null)
                    {
                        foreach (ObjectItemViewModel item in objectVM.ObjectItemList)
                        {
                            // Labels must be taken off the grid before the list is cleared. Once
                            // Clear runs, the view models holding those labels are gone from the
                            // list and the labels cannot be found through it.
                            vm.CurrentGrid.Children.Remove(item.LabelControl);
                        }
                        objectVM.ObjectItemList.Clear();
                    }
                    else if (admissionVM != null)
                    {
                        // Admission regions follow the same pattern with their AdmissionItemList.
                        foreach (AdmissionItemViewModel item in admissionVM.AdmissionItemList)
                        {
                            vm.CurrentGrid.Children.Remove(item.LabelControl);
                        }
                        admissionVM.AdmissionItemList.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Opens the manual box editor for the region whose side panel holds the button; only
        /// objective and admission regions show it (IsManualSignVisible).
        /// </summary>
        private void btnManualSign_Click(object sender, RoutedEventArgs e)
        {
            // The editor opens modally and is owned by this control's window. It receives the page
            // view model and the button's DataContext cast with as, which is null when that
            // context is not a MarkPointViewModel.
            new ManualSignWindow(this.DataContext as TemplateControlViewModel, ((Button)sender).DataContext as MarkPointViewModel) { Owner = Window.GetWindow(this) }.ShowDialog();
        }
    }
}
