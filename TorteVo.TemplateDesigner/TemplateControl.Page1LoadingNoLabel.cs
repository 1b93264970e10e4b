/*
 * Reads one page's saved layout from an XML element and rebuilds it on the designer's view model
 * as view models, WPF Label controls and Emgu CV contours, so the page can be edited again. The
 * method walks the element's direct children once and picks a branch by each child's tag name.
 * Rectangular regions become a view model paired with a red-bordered Label, and each side holds a
 * reference to the other. Contour sections are turned into point sequences, with optional size and
 * shape figures beside them. Rectangle values stay as attribute strings, while contour and column
 * numbers are parsed, so a bad number there throws partway through loading.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using Emgu.CV;
using Emgu.CV.Structure;
using System.Drawing;
using TorteVo.TemplateDesigner.ViewModel;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using Telerik.Windows.Controls;
using TorteVo.Core.ViewModel;
using Point = System.Drawing.Point;
using Brushes = System.Windows.Media.Brushes;

namespace TorteVo.TemplateDesigner
{
    /// <summary>
    /// TemplateControl.xaml 的交互逻辑
    /// </summary>
    public partial class TemplateControl : UserControl
    {
        /// <summary>
        /// Rebuilds page 1's regions from a saved layout element, appending to the collections at
        /// index 0 of the per-page lists on vm. Only ContourList[0] and ContourInfoList[0] are
        /// cleared first; every other list is only appended to, so loading twice into the same view
        /// model duplicates anchors, choice and subjective questions and admission fields.
        /// </summary>
        public void GetPage1ConfigNoLabel(XmlElement node, TemplateControlViewModel vm) 
        {
              // ChildNodes returns every node type, but the loops below cast each child to
              // XmlElement. The layout is expected to hold only elements at these levels, because
              // a comment or text node would make the cast throw InvalidCastException.
              XmlNodeList childNodeList = node.ChildNodes;
            foreach (var item in childNodeList)
            {
                var child = (XmlElement)item;
                var childNodeListSec = child.ChildNodes;//子节点
                // Sections are handled in the order they appear in the file, and a tag not listed
                // here falls through the switch and is ignored. If a section with a single target
                // appears twice, the later one overwrites what the earlier one set.
                switch (child.Name)
                {
                    case "AnchorPointConfig"://锚点配置
                        // When the template uses automatic anchoring, stored anchor rectangles are
                        // skipped entirely and AnchorSignList[0] gets nothing from this section.
                        if (!vm.TemplateFile.IsAutoAnchor)
                        {
                            foreach (var aitem in childNodeListSec)
                            {
                                var achild = (XmlElement)aitem;
                                // Every rectangle branch builds its label the same way: top-left
                                // alignment, a 1.5 red border, mouse handlers, then a two-way link
                                // between the label and its view model.
                                Label label = new Label
                                {
                                    HorizontalAlignment = HorizontalAlignment.Left,
                                    VerticalAlignment = VerticalAlignment.Top
                                };
                                AnchorViewModel anchorVm = new AnchorViewModel();
                                // Anchor labels share the NormalLabel handlers with sign-area,
                                // lack-test and violation labels. Admission, choice and subjective
                                // labels get their own MouseDown handlers.
                                label.MouseDown += NormalLabel_MouseDown;
                                label.MouseMove += NormalLabel_MouseMove;
                                label.BorderThickness = new Thickness(1.5);
                                label.BorderBrush = Brushes.Red;
                                // The label binds to the view model through DataContext, and the
                                // view model keeps the label in LabelControl, so code holding
                                // either one can reach the other.
                                label.DataContext = anchorVm;
                                anchorVm.LabelControl = label;
                                // GetAttribute returns an empty string for a missing attribute, so
                                // absent values arrive as "" rather than null. These rectangle
                                // values are stored as strings without parsing, so this branch
                                // cannot raise a format error.
                                anchorVm.MarkPointName = achild.GetAttribute("MarkName");
                                anchorVm.MarkPointX = achild.GetAttribute("MarkX");
                                anchorVm.MarkPointY = achild.GetAttribute("MarkY");
                                anchorVm.MarkPointWidth = achild.GetAttribute("MarkWidth");
                                anchorVm.MarkPointHeight = achild.GetAttribute("MarkHeight");
                                // Index 0 of the per-page list is page 1. This list is not cleared
                                // first.
                                vm.AnchorSignList[0].Add(anchorVm);
                            }
                        }
                        break;
                    case "ContourList":
                        // Both are cleared here, so the two lists line up by index.
                        vm.ContourList[0].Clear();
                        vm.ContourInfoList[0].Clear();
                        foreach (var bitem in childNodeListSec)
                        {
                            var bchild = (XmlElement)bitem;
                            // Only ContourPointGroup children produce a contour and an info entry;
                            // any other element name in this section is passed over.
                            if (bchild.Name == "ContourPointGroup")
                            {
                                var bchildNodeList = bchild.ChildNodes;
                                List<Point> tempList = new List<Point>();
                                // One info entry for each group, so contours and their info stay
                                // in step by index: a group with no info adds a default one, and
                                // with two the later values win.
                                TorteVo.Core.Data.ContourInfo info = new Core.Data.ContourInfo();
                                foreach (var citem in bchildNodeList)
                                {
                                    var cchild = (XmlElement)citem;
                                    if (cchild.Name == "ContourPoint")
                                    {
                                        Point point = new Point();
                                        // Parsing uses the current culture, and a missing
                                        // attribute gives "", which makes Int32.Parse throw
                                        // FormatException. For example, MarkX="12" and MarkY="40"
                                        // give Point(12, 40).
                                        point.X = Int32.Parse(cchild.GetAttribute("MarkX"));
                                        point.Y = Int32.Parse(cchild.GetAttribute("MarkY"));

                                        tempList.Add(point);
                                    }
                                    if (cchild.Name == "ContourInfo")
                                    {
                                        // Each figure is optional. A blank or whitespace-only
                                        // attribute leaves that field at the value ContourInfo
                                        // starts with. Double.Parse follows the current culture,
                                        // so "1.5" and "1,5" are read differently depending on the
                                        // machine's settings.
                                        if (!string.IsNullOrWhiteSpace(cchild.GetAttribute("Area")))
                                        {
                                            info.Area = Double.Parse(cchild.GetAttribute("Area"));
                                        }
                                        if (!string.IsNullOrWhiteSpace(cchild.GetAttribute("AreaWidth")))
                                        {
                                            info.AreaWidth = Int32.Parse(cchild.GetAttribute("AreaWidth"));
                                        }
                                        if (!string.IsNullOrWhiteSpace(cchild.GetAttribute("AreaHeight")))
                                        {
                                            info.AreaHeight = Int32.Parse(cchild.GetAttribute("AreaHeight"));
                                        }
                                        if (!string.IsNullOrWhiteSpace(cchild.GetAttribute("Perimeter")))
                                        {
                                            info.Perimeter = Double.Parse(cchild.GetAttribute("Perimeter"));
                                        }
                                    }
                                }
                                // The info entry is added before the contour, and each group adds
                                // exactly one of each, so entry n of ContourInfoList[0] describes
                                // entry n of ContourList[0].
                                vm.ContourInfoList[0].Add(info);
                                //轮廓由点构成
                                MemStorage contourStorage = new MemStorage();
                                Contour<Point> gcontour = new Contour<Point>(contourStorage);
                                // The loop copies the list into an array in the same order,
                                // because PushMulti takes an array.
                                Point[] pointArray = new Point[tempList.Count];//将list转成point[]类型
                                for (int i = 0; i < pointArray.Length; i++)
                                {
                                    pointArray[i] = tempList[i];
                                }
                                // Pushing to the BACK appends the points in file order, so the
                                // contour follows the order of the ContourPoint elements. A group
                                // with no points still adds an empty contour, which keeps the
                                // index pairing with its info entry.
                                gcontour.PushMulti(pointArray, Emgu.CV.CvEnum.BACK_OR_FRONT.BACK);
                                vm.ContourList[0].Add(gcontour);
                            }
                        }
                        break;
                    case "SignAreaConfig":
                        // Like the anchors, stored sign-area rectangles are ignored when automatic
                        // anchoring is on.
                        if (!vm.TemplateFile.IsAutoAnchor)
                        {
                            foreach (var aitem in childNodeListSec)
                            {
                                var achild = (XmlElement)aitem;
                                Label label = new Label
                                {
                                    HorizontalAlignment = HorizontalAlignment.Left,
                                    VerticalAlignment = VerticalAlignment.Top
                                };
                                SignAreaViewModel anchorVm = new SignAreaViewModel();
                                label.MouseDown += NormalLabel_MouseDown;
                                label.MouseMove += NormalLabel_MouseMove;
                                label.BorderThickness = new Thickness(1.5);
                                label.BorderBrush = Brushes.Red;
                                label.DataContext = anchorVm;
                                anchorVm.LabelControl = label;
                                anchorVm.MarkPointName = achild.GetAttribute("MarkName");
                                anchorVm.MarkPointX = achild.GetAttribute("MarkX");
                                anchorVm.MarkPointY = achild.GetAttribute("MarkY");
                                anchorVm.MarkPointWidth = achild.GetAttribute("MarkWidth");
                                anchorVm.MarkPointHeight = achild.GetAttribute("MarkHeight");
                                // SignAreaSign is a single slot, so each entry replaces the
                                // previous one and only the last element in the section is kept.
                                // With three entries, the first two labels are built and then
                                // dropped.
                                vm.SignAreaSign = anchorVm;
                            }
                        }
                        break;
                    case "SignAreaContour":
                        // Unlike ContourList, this section describes one contour whose points are
                        // direct children, with no group element around them.
                        List<Point> tempSignAreaContour = new List<Point>();
                        foreach (var aitem in childNodeListSec)
                        {
                            var achild = (XmlElement)aitem;
                            if (achild.Name == "ContourPoint")
                            {
                                Point point = new Point();
                                point.X = Int32.Parse(achild.GetAttribute("MarkX"));
                                point.Y = Int32.Parse(achild.GetAttribute("MarkY"));

                                tempSignAreaContour.Add(point);
                            }
                            if (achild.Name == "ContourInfo")
                            {
                                // A fresh info object is made for each ContourInfo element and
                                // assigned at once, so with several the last one wins. With none,
                                // SignAreaContourInfo keeps whatever value it had before.
                                TorteVo.Core.Data.ContourInfo info = new Core.Data.ContourInfo();
                                if (!string.IsNullOrWhiteSpace(achild.GetAttribute("Area")))
                                {
                                    info.Area = Double.Parse(achild.GetAttribute("Area"));
                                }
                                if (!string.IsNullOrWhiteSpace(achild.GetAttribute("AreaWidth")))
                                {
                                    info.AreaWidth = Int32.Parse(achild.GetAttribute("AreaWidth"));
                                }
                                if (!string.IsNullOrWhiteSpace(achild.GetAttribute("AreaHeight")))
                                {
                                    info.AreaHeight = Int32.Parse(achild.GetAttribute("AreaHeight"));
                                }
                                if (!string.IsNullOrWhiteSpace(achild.GetAttribute("Perimeter")))
                                {
                                    info.Perimeter = Double.Parse(achild.GetAttribute("Perimeter"));
                                }
                                vm.SignAreaContourInfo = info;
                            }
                        }
                        //轮廓由点构成
                        MemStorage gsignAreaContourStorage = new MemStorage();
                        Contour<Point> gsignAreaContour = new Contour<Point>(gsignAreaContourStorage);
                        Point[] gsignArray = new Point[tempSignAreaContour.Count];//将list转成point[]类型
                        for (int i = 0; i < gsignArray.Length; i++)
                        {
                            gsignArray[i] = tempSignAreaContour[i];
                        }
                        gsignAreaContour.PushMulti(gsignArray, Emgu.CV.CvEnum.BACK_OR_FRONT.BACK);
                        vm.SignAreaContour = gsignAreaContour;
                        break;
                    // Unlike anchors and the sign area, this section is loaded whatever
                    // IsAutoAnchor says. LackTestSign holds one value, so the last entry wins.
                    case "LackTestConfig":
                        foreach (var aitem in childNodeListSec)
                        {
                            var achild = (XmlElement)aitem;
                            Label label = new Label
                            {
                                HorizontalAlignment = HorizontalAlignment.Left,
                                VerticalAlignment = VerticalAlignment.Top
                            };
                            LackTestViewModel anchorVm = new LackTestViewModel();
                            label.MouseDown += NormalLabel_MouseDown;
                            label.MouseMove += NormalLabel_MouseMove;
                            label.BorderThickness = new Thickness(1.5);
                            label.BorderBrush = Brushes.Red;
                            label.DataContext = anchorVm;
                            anchorVm.LabelControl = label;
                            anchorVm.MarkPointName = achild.GetAttribute("MarkName");
                            anchorVm.MarkPointX = achild.GetAttribute("MarkX");
                            anchorVm.MarkPointY = achild.GetAttribute("MarkY");
                            anchorVm.MarkPointWidth = achild.GetAttribute("MarkWidth");
                            anchorVm.MarkPointHeight = achild.GetAttribute("MarkHeight");
                            vm.LackTestSign = anchorVm;
                        }
                        break;
                    // This is loaded regardless of IsAutoAnchor, like the lack-test area, and the
                    // last entry replaces any earlier ViolationSign.
                    case "ViolationConfig":
                        foreach (var aitem in childNodeListSec)
                        {
                            var achild = (XmlElement)aitem;
                            Label label = new Label
                            {
                                HorizontalAlignment = HorizontalAlignment.Left,
                                VerticalAlignment = VerticalAlignment.Top
                            };
                            ViolationViewModel anchorVm = new ViolationViewModel();
                            label.MouseDown += NormalLabel_MouseDown;
                            label.MouseMove += NormalLabel_MouseMove;
                            label.BorderThickness = new Thickness(1.5);
                            label.BorderBrush = Brushes.Red;
                            label.DataContext = anchorVm;
                            anchorVm.LabelControl = label;
                            anchorVm.MarkPointName = achild.GetAttribute("MarkName");
                            anchorVm.MarkPointX = achild.GetAttribute("MarkX");
                            anchorVm.MarkPointY = achild.GetAttribute("MarkY");
                            anchorVm.MarkPointWidth = achild.GetAttribute("MarkWidth");
                            anchorVm.MarkPointHeight = achild.GetAttribute("MarkHeight");
                            vm.ViolationSign = anchorVm;
                        }
                        break;
                    // Each admission rectangle can contain AdminItem children describing the
                    // fields inside it. These are read into the parent's own AdmissionItemList.
                    case "AdmissionConfig":
                        foreach (var aitem in childNodeListSec)
                        {
                            var achild = (XmlElement)aitem;
                            Label label = new Label
                            {
                                HorizontalAlignment = HorizontalAlignment.Left,
                                VerticalAlignment = VerticalAlignment.Top
                            };
                            AdmissionViewModel anchorVm = new AdmissionViewModel();
                            // Admission labels use the Admission mouse handlers rather than the
                            // Normal ones.
                            label.MouseDown += AdmissionLabel_MouseDown;
                            label.MouseMove += AdmissionLabel_MouseMove;
                            label.BorderThickness = new Thickness(1.5);
                            label.BorderBrush = Brushes.Red;
                            label.DataContext = anchorVm;
                            anchorVm.LabelControl = label;
                            anchorVm.MarkPointName = achild.GetAttribute("MarkName");
                            anchorVm.MarkPointX = achild.GetAttribute("MarkX");
                            anchorVm.MarkPointY = achild.GetAttribute("MarkY");
                            anchorVm.MarkPointWidth = achild.GetAttribute("MarkWidth");
                            anchorVm.MarkPointHeight = achild.GetAttribute("MarkHeight");
                            // AdmissionSignList is not indexed by page, unlike the anchor, choice
                            // and subjective lists. The parent is added before its items are read,
                            // but it is the same object, so the list entry ends up with its full
                            // item set.
                            vm.AdmissionSignList.Add(anchorVm);

                            var achildNodeList = achild.ChildNodes;//第二层
                            foreach (var bitem in achildNodeList)
                            {
                                var bchild = (XmlElement)bitem;
                                // A label is created for every child node, but it is kept only
                                // when the child is an AdminItem. Item labels get no mouse
                                // handlers, so only the parent rectangle is wired for mouse input.
                                Label blabel = new Label
                                {
                                    HorizontalAlignment = HorizontalAlignment.Left,
                                    VerticalAlignment = VerticalAlignment.Top,
                                    BorderThickness = new Thickness(1.5),
                                    BorderBrush = Brushes.Red
                                };
                                if (bchild.Name == "AdminItem")
                                {
                                    AdmissionItemViewModel bvm = new AdmissionItemViewModel();
                                    blabel.DataContext = bvm;
                                    bvm.LabelControl = blabel;
                                    bvm.MarkPointName = bchild.GetAttribute("MarkName");
                                    bvm.MarkPointX = bchild.GetAttribute("MarkX");
                                    bvm.MarkPointY = bchild.GetAttribute("MarkY");
                                    bvm.MarkPointWidth = bchild.GetAttribute("MarkWidth");
                                    bvm.MarkPointHeight = bchild.GetAttribute("MarkHeight");
                                    anchorVm.AdmissionItemList.Add(bvm);
                                }
                                
                            }

                        }
                        break;
                    // Each choice question is a rectangle with optional settings, and its
                    // ChoiceItem children describe the option boxes inside it.
                    case "ChoiceConfig":
                        foreach (var aitem in childNodeListSec)
                        {
                            var achild = (XmlElement)aitem;
                            Label label = new Label
                            {
                                HorizontalAlignment = HorizontalAlignment.Left,
                                VerticalAlignment = VerticalAlignment.Top
                            };
                            ObjectViewModel anchorVm = new ObjectViewModel();
                            label.MouseDown += ObjectLabel_MouseDown;
                            label.MouseMove += ObjectLabel_MouseMove;
                            label.BorderThickness = new Thickness(1.5);
                            label.BorderBrush = Brushes.Red;
                            label.DataContext = anchorVm;
                            anchorVm.LabelControl = label;
                            anchorVm.MarkPointName = achild.GetAttribute("MarkName");
                            anchorVm.MarkPointX = achild.GetAttribute("MarkX");
                            anchorVm.MarkPointY = achild.GetAttribute("MarkY");
                            anchorVm.MarkPointWidth = achild.GetAttribute("MarkWidth");
                            anchorVm.MarkPointHeight = achild.GetAttribute("MarkHeight");
                            anchorVm.QuestionNum = achild.GetAttribute("QuestionNum");
                            // Both the clone and clear buttons are made visible for every choice
                            // question loaded from the file.
                            anchorVm.IsCloneButtonVisible = Visibility.Visible;

                            // The flag is set only when the attribute is exactly "True". The ==
                            // comparison is ordinal and case-sensitive, so "true" or a missing
                            // attribute leaves IsHasSmallQuestion at its default.
                            if (!string.IsNullOrWhiteSpace(achild.GetAttribute("IsHasSmallQuestion"))&& achild.GetAttribute("IsHasSmallQuestion") == "True")
                            {
                                anchorVm.IsHasSmallQuestion = true;
                            }

                            anchorVm.IsClearButtonVisible = Visibility.Visible;
                            if (!string.IsNullOrWhiteSpace(achild.GetAttribute("ColumnCount")))
                            {
                                // ColumnCount is parsed only when present. A non-numeric value
                                // throws FormatException, and a missing one keeps the view model's
                                // default.
                                anchorVm.ColumnCount = Int32.Parse(achild.GetAttribute("ColumnCount"));
                            }
                         
                            // The question is appended to page 1's choice list before its option
                            // items are read into its ObjectItemList.
                            vm.ObjectSignList[0].Add(anchorVm);

                            var achildNodeList = achild.ChildNodes;//第二层
                            foreach (var bitem in achildNodeList)
                            {
                                var bchild = (XmlElement)bitem;
                                Label blabel = new Label
                                {
                                    HorizontalAlignment = HorizontalAlignment.Left,
                                    VerticalAlignment = VerticalAlignment.Top,
                                    BorderThickness = new Thickness(1.5),
                                    BorderBrush = Brushes.Red
                                };
                                // Only ChoiceItem children become option view models, each holding
                                // its own label. These labels have no mouse handlers, so dragging
                                // is available only on the question's own rectangle.
                                if (bchild.Name == "ChoiceItem")
                                {
                                    ObjectItemViewModel bvm = new ObjectItemViewModel();
                                    blabel.DataContext = bvm;
                                    bvm.LabelControl = blabel;
                                    bvm.MarkPointName = bchild.GetAttribute("MarkName");
                                    bvm.MarkPointX = bchild.GetAttribute("MarkX");
                                    bvm.MarkPointY = bchild.GetAttribute("MarkY");
                                    bvm.MarkPointWidth = bchild.GetAttribute("MarkWidth");
                                    bvm.MarkPointHeight = bchild.GetAttribute("MarkHeight");
                                    anchorVm.ObjectItemList.Add(bvm);
                                }

                            }

                        }
                        break;
                    // Subjective questions are flat rectangles with no child items. Each one is
                    // appended to page 1's subjective list.
                    case "SubjectiveConfig":
                        foreach (var aitem in childNodeListSec)
                        {
                            var achild = (XmlElement)aitem;
                            Label label = new Label
                            {
                                HorizontalAlignment = HorizontalAlignment.Left,
                                VerticalAlignment = VerticalAlignment.Top
                            };
                            SubjectViewModel anchorVm = new SubjectViewModel();
                            // MouseDown uses the Subject handler, while MouseMove reuses
                            // NormalLabel_MouseMove.
                            label.MouseDown +=SubjectLabel_MouseDown;
                            label.MouseMove += NormalLabel_MouseMove;
                            label.BorderThickness = new Thickness(1.5);
                            label.BorderBrush = Brushes.Red;
                            label.DataContext = anchorVm;
                            anchorVm.LabelControl = label;
                            anchorVm.MarkPointName = achild.GetAttribute("MarkName");
                            anchorVm.MarkPointX = achild.GetAttribute("MarkX");
                            anchorVm.MarkPointY = achild.GetAttribute("MarkY");
                            anchorVm.MarkPointWidth = achild.GetAttribute("MarkWidth");
                            anchorVm.MarkPointHeight = achild.GetAttribute("MarkHeight");
                            // The question number is stored as the raw attribute string, and "" if
                            // it is missing. It is not parsed, so no number format is enforced
                            // here.
                            anchorVm.QuestionNum = achild.GetAttribute("QuestionNum");
                            vm.SubjectSignList[0].Add(anchorVm);
                        }
                        break;
                }

            }
        }

    }
}
