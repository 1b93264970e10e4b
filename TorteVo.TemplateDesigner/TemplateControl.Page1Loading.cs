using TorteVo.Core.Data;
using TorteVo.Core.ViewModel;
using TorteVo.TemplateDesigner.ViewModel;
using System.Drawing;
using System.Windows.Controls;
using System.Xml;

namespace TorteVo.TemplateDesigner
{
    /// <summary>
    /// TemplateControl.xaml 的交互逻辑
    /// </summary>
    public partial class TemplateControl
    {
        /// <summary>
        /// Rebuilds page one of the template editor from the page's XML element: one red-bordered
        /// Label per saved box is added to PageGrid[0], bound to a new view model, and the view
        /// model is recorded in the matching list or property on vm. Child elements are processed
        /// in document order and any element name not handled below is skipped. The method only
        /// appends, except for ContourList and its info list, which are cleared first, so calling
        /// it twice duplicates anchors, admission, objective and subjective boxes.
        /// </summary>
        public void GetPage1Config(XmlElement node, TemplateControlViewModel vm)
        {
            // Every child of the page element is cast to XmlElement by the foreach below, so a
            // comment or text node among them would throw InvalidCastException rather than be
            // skipped.
            XmlNodeList nodelist = node.ChildNodes;
            // Each child is one section of the saved page, such as anchors, contours or question
            // boxes; its own children are the individual boxes or points read by the matching
            // case.
            foreach (XmlElement node2 in nodelist)
            {
                XmlNodeList nodelist2 = node2.ChildNodes;
                // Names are matched with exact, case-sensitive string comparison, so
                // "choiceConfig" would fall through the switch and load nothing.
                switch (node2.Name)
                {
                    case "AnchorPointConfig":

                        // Anchor boxes are rebuilt only for templates using manual anchors; when
                        // IsAutoAnchor is true the saved anchor elements are left unread and no
                        // anchor labels appear.
                        if (vm.TemplateFile.IsAutoAnchor == false)
                        {
                            foreach (XmlElement node3 in nodelist2)
                            {
                                // Left/Top alignment keeps the label from stretching to fill the
                                // grid cell, so its size and place come from its own settings
                                // rather than from the cell.
                                var label = new Label
                                {
                                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                                };
                                // The label and its view model point at each other: the view model
                                // holds the control in LabelControl and the label uses the view
                                // model as DataContext, so bindings and mouse handlers can reach
                                // either side.
                                var ap = new AnchorViewModel();
                                // The shared Normal handlers let the user press on and drag the
                                // anchor box; admission, choice and subjective boxes below use
                                // their own handlers instead.
                                label.MouseDown += NormalLabel_MouseDown;
                                label.MouseMove +=NormalLabel_MouseMove;
                                label.BorderThickness = new System.Windows.Thickness(1.5);
                                label.BorderBrush = System.Windows.Media.Brushes.Red;

                                label.DataContext = ap;
                                ap.LabelControl = label;
                                // Geometry is copied as raw strings with no parsing, so a missing
                                // attribute yields an empty string from GetAttribute instead of an
                                // exception, unlike the int.Parse calls on contour points.
                                ap.MarkPointName = node3.GetAttribute("MarkName");
                                ap.MarkPointX = node3.GetAttribute("MarkX");
                                ap.MarkPointY = node3.GetAttribute("MarkY");
                                ap.MarkPointWidth = node3.GetAttribute("MarkWidth");
                                ap.MarkPointHeight = node3.GetAttribute("MarkHeight");
                                // AnchorSignList must already hold an entry at index 0; the anchor
                                // goes into page one's slot, matching PageGrid[0] below.
                                vm.AnchorSignList[0].Add(ap);
                                vm.PageGrid[0].Children.Add(label);
                            }
                        }
                        break;
                    case "ContourList":

                        // The contour collection and its info list are reset together before
                        // loading, so they stay in step by index on a second load.
                        vm.ContourList[0].Clear();
                        vm.ContourInfoList[0].Clear();
                        foreach (XmlElement node4 in nodelist2)
                        {
                            if (node4.Name == "ContourPointGroup")
                            {
                                // A ContourPointGroup may mix ContourPoint and ContourInfo
                                // children in any order; children with other names are ignored.
                                XmlNodeList nodelist5 = node4.ChildNodes;
                                var pointList = new System.Collections.Generic.List<Point>();
                                // Each group adds exactly one info entry, so ContourInfoList[0]
                                // stays in step with ContourList[0] by index: a group without
                                // ContourInfo adds a default one, and with two the later values win.
                                var contourInfo = new ContourInfo();
                                foreach (XmlElement node3 in nodelist5)
                                {
                                    if (node3.Name == "ContourPoint")
                                    {
                                        Point point = new Point();
                                        // int.Parse needs a plain integer, so a missing MarkX
                                        // gives an empty string and a FormatException that ends
                                        // the whole load; for example MarkX="12" and MarkY="30"
                                        // give the point (12, 30).
                                        point.X = int.Parse(node3.GetAttribute("MarkX"));
                                        point.Y = int.Parse(node3.GetAttribute("MarkY"));
                                        pointList.Add(point);
                                    }
                                    if (node3.Name == "ContourInfo")
                                    {
                                        // Each measure is set only when its attribute has text, so
                                        // a ContourInfo with only Area="152.5" fills Area with
                                        // 152.5 and leaves AreaWidth, AreaHeight and Perimeter at
                                        // their ContourInfo defaults.
                                        if (!string.IsNullOrWhiteSpace(node3.GetAttribute("Area")))
                                        {
                                            // double.Parse uses the current culture, so the
                                            // decimal separator written in the file has to match
                                            // the machine's culture settings.
                                            contourInfo.Area = double.Parse(node3.GetAttribute("Area"));
                                        }
                                        if (!string.IsNullOrWhiteSpace(node3.GetAttribute("AreaWidth")))
                                        {
                                            contourInfo.AreaWidth = int.Parse(node3.GetAttribute("AreaWidth"));
                                        }
                                        if (!string.IsNullOrWhiteSpace(node3.GetAttribute("AreaHeight")))
                                        {
                                            contourInfo.AreaHeight = int.Parse(node3.GetAttribute("AreaHeight"));
                                        }
                                        if (!string.IsNullOrWhiteSpace(node3.GetAttribute("Perimeter")))
                                        {
                                            contourInfo.Perimeter = double.Parse(node3.GetAttribute("Perimeter"));
                                        }
                                    }
                                }
                                vm.ContourInfoList[0].Add(contourInfo);
                                // Each contour gets its own MemStorage, which the Emgu CV Contour
                                // sequence uses as the memory for its points.
                                var tempmemstorage = new Emgu.CV.MemStorage();
                                var tempcontour = new Emgu.CV.Contour<Point>(tempmemstorage);
                                // The list is copied into an array because PushMulti takes an
                                // array; for three points read as (3,4), (10,4), (10,9) the array
                                // holds those three in the same order.
                                var pointarr = new Point[pointList.Count];
                                for (int i = 0; i < pointarr.Length; i++)
                                {
                                    pointarr[i] = pointList[i];
                                }
                                // All points of the group are pushed as one block into the new,
                                // empty sequence.
                                tempcontour.PushMulti(pointarr, Emgu.CV.CvEnum.BACK_OR_FRONT.FRONT);

                                // The contour is added after its info entry, so both lists grow by
                                // one per group and a contour's index in ContourList[0] is also
                                // its info's index in ContourInfoList[0].
                                vm.ContourList[0].Add(tempcontour);
                            }
                        }
                        break;
                    case "SignAreaConfig":

                        // The sign-area box, like anchors, is rebuilt only for manual-anchor
                        // templates.
                        if (vm.TemplateFile.IsAutoAnchor == false)
                        {
                            foreach (XmlElement node3 in nodelist2)
                            {

                                var label = new Label
                                {
                                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                                };
                                var ap = new SignAreaViewModel();
                                label.MouseDown += NormalLabel_MouseDown;
                                label.MouseMove +=NormalLabel_MouseMove;
                                label.BorderThickness = new System.Windows.Thickness(1.5);
                                label.BorderBrush = System.Windows.Media.Brushes.Red;

                                label.DataContext = ap;
                                ap.LabelControl = label;
                                ap.MarkPointName = node3.GetAttribute("MarkName");
                                ap.MarkPointX = node3.GetAttribute("MarkX");
                                ap.MarkPointY = node3.GetAttribute("MarkY");
                                ap.MarkPointWidth = node3.GetAttribute("MarkWidth");
                                ap.MarkPointHeight = node3.GetAttribute("MarkHeight");

                                // SignAreaSign holds one box, so with several children every one
                                // gets a label on the grid but only the last stays in
                                // SignAreaSign.
                                vm.SignAreaSign = ap;
                                vm.PageGrid[0].Children.Add(label);
                            }
                        }
                        break;
                    // The extra braces give this section its own scope, so pointList,
                    // tempmemstorage and tempcontour do not clash with the same names declared
                    // inside the ContourList section, since all switch sections share one scope.
                    case "SignAreaContour":

                        {
                            // Unlike the sign-area box, this contour is read whatever IsAutoAnchor
                            // is, and it replaces SignAreaContour rather than adding to a list.
                            var pointList = new System.Collections.Generic.List<Point>();
                            foreach (XmlElement node3 in nodelist2)
                            {
                                if (node3.Name == "ContourPoint")
                                {
                                    Point point = new Point();
                                    point.X = int.Parse(node3.GetAttribute("MarkX"));
                                    point.Y = int.Parse(node3.GetAttribute("MarkY"));
                                    pointList.Add(point);
                                }
                                if (node3.Name == "ContourInfo")
                                {
                                    // A new ContourInfo is made for each ContourInfo element and
                                    // stored at once, so with two such elements the last replaces
                                    // the first; with none, SignAreaContourInfo keeps whatever
                                    // value it already had.
                                    var contourInfo = new ContourInfo();
                                    if (!string.IsNullOrWhiteSpace(node3.GetAttribute("Area")))
                                    {
                                        contourInfo.Area = double.Parse(node3.GetAttribute("Area"));
                                    }
                                    if (!string.IsNullOrWhiteSpace(node3.GetAttribute("AreaWidth")))
                                    {
                                        contourInfo.AreaWidth = int.Parse(node3.GetAttribute("AreaWidth"));
                                    }
                                    if (!string.IsNullOrWhiteSpace(node3.GetAttribute("AreaHeight")))
                                    {
                                        contourInfo.AreaHeight = int.Parse(node3.GetAttribute("AreaHeight"));
                                    }
                                    if (!string.IsNullOrWhiteSpace(node3.GetAttribute("Perimeter")))
                                    {
                                        contourInfo.Perimeter = double.Parse(node3.GetAttribute("Perimeter"));
                                    }
                                    vm.SignAreaContourInfo = contourInfo;
                                }
                            }
                            // The contour is built the same way as in ContourList, with its own
                            // MemStorage, and is built even when no ContourPoint was read.
                            var tempmemstorage = new Emgu.CV.MemStorage();
                            var tempcontour = new Emgu.CV.Contour<Point>(tempmemstorage);
                            var pointarr = new Point[pointList.Count];
                            for (int i = 0; i < pointarr.Length; i++)
                            {
                                pointarr[i] = pointList[i];
                            }
                            tempcontour.PushMulti(pointarr, Emgu.CV.CvEnum.BACK_OR_FRONT.FRONT);
                            vm.SignAreaContour = tempcontour;
                        }
                        break;
                    case "LackTestConfig":

                        // Absent-exam boxes are loaded only when ExamCurrentPageCount is exactly
                        // the string "1"; a value such as "2" or "01" skips this section.
                        if (vm.TemplateFile.ExamCurrentPageCount == "1")
                        {
                            foreach (XmlElement node3 in nodelist2)
                            {


                                var label = new Label
                                {
                                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                                };

                                var ap = new LackTestViewModel();
                                label.MouseDown += NormalLabel_MouseDown;
                                label.MouseMove +=NormalLabel_MouseMove;
                                label.BorderThickness = new System.Windows.Thickness(1.5);
                                label.BorderBrush = System.Windows.Media.Brushes.Red;

                                label.DataContext = ap;
                                ap.LabelControl = label;
                                ap.MarkPointName = node3.GetAttribute("MarkName");
                                ap.MarkPointX = node3.GetAttribute("MarkX");
                                ap.MarkPointY = node3.GetAttribute("MarkY");
                                ap.MarkPointWidth = node3.GetAttribute("MarkWidth");
                                ap.MarkPointHeight = node3.GetAttribute("MarkHeight");
                                // As with the sign area, one property holds the box, so the last
                                // child wins while each child still gets a label on the grid.
                                vm.LackTestSign = ap;
                                vm.PageGrid[0].Children.Add(label);
                            }
                        }


                        break;
                    case "ViolationConfig":

                        // Uses the same exact "1" test on ExamCurrentPageCount as the absent-exam
                        // section.
                        if (vm.TemplateFile.ExamCurrentPageCount == "1")
                        {
                            foreach (XmlElement node3 in nodelist2)
                            {


                                var label = new Label
                                {
                                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                                };
                                var ap = new ViolationViewModel();
                                label.MouseDown += NormalLabel_MouseDown;
                                label.MouseMove +=NormalLabel_MouseMove;
                                label.BorderThickness = new System.Windows.Thickness(1.5);
                                label.BorderBrush = System.Windows.Media.Brushes.Red;

                                label.DataContext = ap;
                                ap.LabelControl = label;
                                ap.MarkPointName = node3.GetAttribute("MarkName");
                                ap.MarkPointX = node3.GetAttribute("MarkX");
                                ap.MarkPointY = node3.GetAttribute("MarkY");
                                ap.MarkPointWidth = node3.GetAttribute("MarkWidth");
                                ap.MarkPointHeight = node3.GetAttribute("MarkHeight");
                                // Only the last violation box is kept in ViolationSign.
                                vm.ViolationSign = ap;
                                vm.PageGrid[0].Children.Add(label);
                            }
                        }
                        break;
                    case "AdmissionConfig":

                        // Admission boxes are read with no IsAutoAnchor or page-count test, so
                        // every saved one is added each time this method runs.
                        foreach (XmlElement node3 in nodelist2)
                        {
                            var label = new Label
                            {
                                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                            };

                            var ap = new AdmissionViewModel();
                            // Admission boxes use their own mouse handlers in place of the Normal
                            // ones used by anchors and sign boxes.
                            label.MouseDown += AdmissionLabel_MouseDown;
                            label.MouseMove += AdmissionLabel_MouseMove;
                            label.BorderThickness = new System.Windows.Thickness(1.5);
                            label.BorderBrush = System.Windows.Media.Brushes.Red;

                            label.DataContext = ap;
                            ap.LabelControl = label;
                            ap.MarkPointName = node3.GetAttribute("MarkName");
                            ap.MarkPointX = node3.GetAttribute("MarkX");
                            ap.MarkPointY = node3.GetAttribute("MarkY");
                            ap.MarkPointWidth = node3.GetAttribute("MarkWidth");
                            ap.MarkPointHeight = node3.GetAttribute("MarkHeight");
                            // Clone and clear buttons are shown for admission boxes; anchors and
                            // sign boxes leave these at the view model's defaults.
                            ap.IsCloneButtonVisible = System.Windows.Visibility.Visible;
                            ap.IsClearButtonVisible = System.Windows.Visibility.Visible;
                            // The admission box is listed before its items are read;
                            // AdmissionItemList is filled on the same object afterwards.
                            vm.AdmissionSignList.Add(ap);
                            XmlNodeList nodelist3 = node3.ChildNodes;
                            foreach (XmlElement node4 in nodelist3)
                            {
                                // A border label is made for every child, but it is used only if
                                // the child is an AdminItem; for any other name it is dropped
                                // without being added to the grid.
                                var label2 = new Label
                                {
                                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                                    VerticalAlignment = System.Windows.VerticalAlignment.Top,

                                    BorderThickness = new System.Windows.Thickness(1.5),
                                    BorderBrush = System.Windows.Media.Brushes.Red,

                                };
                                // Item labels get no mouse handlers, so they cannot be pressed or
                                // dragged directly.
                                if (node4.Name == "AdminItem")
                                {
                                    var itemVM = new AdmissionItemViewModel();
                                    label2.DataContext = itemVM;
                                    itemVM.LabelControl = label2;
                                    itemVM.MarkPointName = node4.GetAttribute("MarkName");
                                    itemVM.MarkPointX = node4.GetAttribute("MarkX");
                                    itemVM.MarkPointY = node4.GetAttribute("MarkY");
                                    itemVM.MarkPointWidth = node4.GetAttribute("MarkWidth");
                                    itemVM.MarkPointHeight = node4.GetAttribute("MarkHeight");
                                    ap.AdmissionItemList.Add(itemVM);
                                    // Item labels are added to the grid as they are read, before
                                    // the parent box's label.
                                    vm.PageGrid[0].Children.Add(label2);
                                }
                            }
                            // Added after its items, the parent label comes later in the grid's
                            // Children and so is drawn above them and takes mouse hits first where
                            // they overlap.
                            vm.PageGrid[0].Children.Add(label);
                        }
                        break;
                    case "ChoiceConfig":

                        foreach (XmlElement node3 in nodelist2)
                        {
                            var label = new Label
                            {
                                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                            };

                            // Each choice element becomes one objective box that holds its
                            // ChoiceItem option boxes.
                            var ap = new ObjectViewModel();
                            label.MouseDown += ObjectLabel_MouseDown;
                            label.MouseMove += ObjectLabel_MouseMove;
                            label.BorderThickness = new System.Windows.Thickness(1.5);
                            label.BorderBrush = System.Windows.Media.Brushes.Red;

                            label.DataContext = ap;
                            ap.LabelControl = label;
                            ap.MarkPointName = node3.GetAttribute("MarkName");
                            ap.MarkPointX = node3.GetAttribute("MarkX");
                            ap.MarkPointY = node3.GetAttribute("MarkY");
                            ap.MarkPointWidth = node3.GetAttribute("MarkWidth");
                            ap.MarkPointHeight = node3.GetAttribute("MarkHeight");
                            // QuestionNum is kept as the raw attribute string.
                            ap.QuestionNum = node3.GetAttribute("QuestionNum");
                            ap.IsCloneButtonVisible = System.Windows.Visibility.Visible;
                            // Only the exact text "True" sets the flag, since the comparison is
                            // ordinal and case-sensitive: "true" or "1" leave IsHasSmallQuestion
                            // at the ObjectViewModel default, and the flag is never set to false
                            // here.
                            if (!string.IsNullOrWhiteSpace(node3.GetAttribute("IsHasSmallQuestion")) && node3.GetAttribute("IsHasSmallQuestion") == "True")
                            {
                                ap.IsHasSmallQuestion = true;
                            }
                            ap.IsClearButtonVisible = System.Windows.Visibility.Visible;
                            // ColumnCount is parsed only when present, so a missing attribute
                            // keeps the default while a non-integer value such as "4a" throws
                            // FormatException and ends the load.
                            if (!string.IsNullOrWhiteSpace(node3.GetAttribute("ColumnCount")))
                            {
                                ap.ColumnCount = int.Parse(node3.GetAttribute("ColumnCount"));
                            }
                            // ObjectSignList must already hold an entry at index 0; the box is
                            // listed before its options are read, and ObjectItemList fills on the
                            // same object.
                            vm.ObjectSignList[0].Add(ap);
                            XmlNodeList nodelist3 = node3.ChildNodes;
                            foreach (XmlElement node4 in nodelist3)
                            {
                                var label2 = new Label
                                {
                                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                                    VerticalAlignment = System.Windows.VerticalAlignment.Top,

                                    BorderThickness = new System.Windows.Thickness(1.5),
                                    BorderBrush = System.Windows.Media.Brushes.Red,

                                };
                                // As with admission items, a label is made for every child but
                                // only ChoiceItem children keep theirs and get an
                                // ObjectItemViewModel.
                                if (node4.Name == "ChoiceItem")
                                {
                                    var itemVM = new ObjectItemViewModel();
                                    label2.DataContext = itemVM;
                                    itemVM.LabelControl = label2;
                                    itemVM.MarkPointName = node4.GetAttribute("MarkName");
                                    itemVM.MarkPointX = node4.GetAttribute("MarkX");
                                    itemVM.MarkPointY = node4.GetAttribute("MarkY");
                                    itemVM.MarkPointWidth = node4.GetAttribute("MarkWidth");
                                    itemVM.MarkPointHeight = node4.GetAttribute("MarkHeight");
                                    ap.ObjectItemList.Add(itemVM);
                                    vm.PageGrid[0].Children.Add(label2);
                                }
                            }
                            // The choice box is added after its options so it sits above them in
                            // the grid's Children order.
                            vm.PageGrid[0].Children.Add(label);
                        }
                        break;

                    case "SubjectiveConfig":

                        // Subjective boxes have no child elements of their own and no IsAutoAnchor
                        // or page-count test.
                        foreach (XmlElement node3 in nodelist2)
                        {


                            var label = new Label
                            {
                                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                            };
                            var ap = new SubjectViewModel();
                            // Pressing uses the subjective handler, while dragging reuses the
                            // Normal move handler shared with anchors.
                            label.MouseDown += SubjectLabel_MouseDown;
                            label.MouseMove +=NormalLabel_MouseMove;
                            label.BorderThickness = new System.Windows.Thickness(1.5);
                            label.BorderBrush = System.Windows.Media.Brushes.Red;

                            label.DataContext = ap;
                            ap.LabelControl = label;
                            ap.MarkPointName = node3.GetAttribute("MarkName");
                            ap.MarkPointX = node3.GetAttribute("MarkX");
                            ap.MarkPointY = node3.GetAttribute("MarkY");
                            ap.MarkPointWidth = node3.GetAttribute("MarkWidth");
                            ap.MarkPointHeight = node3.GetAttribute("MarkHeight");

                            ap.QuestionNum = node3.GetAttribute("QuestionNum");
                            // SubjectSignList must already hold an entry at index 0; the box is
                            // added to it before its label goes on the page grid.
                            vm.SubjectSignList[0].Add(ap);
                            vm.PageGrid[0].Children.Add(label);
                        }
                        break;

                }
            }
        }
    }
}
