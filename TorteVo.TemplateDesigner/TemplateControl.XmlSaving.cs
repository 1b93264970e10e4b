/*
 * Serializes the template designer's state into one XML file. Global settings come from the first
 * entry of TemplateControlVMList, and each exam page gets one ExamPage element built from the view
 * model at the same index. Each page view model keeps per-side collections at indexes 0 and 1.
 * These are written as Page1 and, when its PageCount text is "2", as Page2. Marked regions are
 * written with their Original* coordinates, and contours are written point by point, followed by
 * summary measurements and an offset from the anchor at the same index. The file is written under
 * a temporary name and then moved over the target, and any exception is logged, shown to the user
 * and reported as false.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml;
using System.IO;
using System.Windows.Resources;
using System.Drawing;
using System.Drawing.Imaging;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using AForge.Imaging;
using AForge.Math;
using AForge;
using TorteVo.TemplateDesigner.ViewModel;
using TorteVo.Core;
using TorteVo.Core.Common;
using TorteVo.Core.ViewModel;

namespace TorteVo.TemplateDesigner
{
    /// <summary>
    /// TemplateControl.xaml 的交互逻辑
    /// </summary>
    public partial class TemplateControl : UserControl
    {

        #region 保存模板
        /// <summary>
        /// 保存所有xml文件
        /// </summary>
        /// <param name="exTemplateName">模板名称</param>
        /// <param name="exTemplatePath">模板保存路径</param>
        private bool SaveAllXmlDocument(string exTemplateName, string exTemplatePath)
        {
            // Every step, including parsing, indexing and file IO, sits inside this try. Any
            // exception therefore ends in the catch below and returns false, and true is returned
            // only after the final file move.
            try
            {
                //1.如果模板目录不存在，就创建该目录
                if (!Directory.Exists(exTemplatePath.Remove(exTemplatePath.LastIndexOf(exTemplateName))))
                {
                    // The directory is whatever precedes the last occurrence of exTemplateName in
                    // exTemplatePath. Example: name "Math" with path "Tpl\Math\Math.xml" gives
                    // "Tpl\Math\". If the name does not occur in the path, LastIndexOf returns -1
                    // and Remove throws ArgumentOutOfRangeException, which the catch turns into
                    // false. CreateDirectory also creates any missing parent folders.
                    Directory.CreateDirectory(exTemplatePath.Remove(exTemplatePath.LastIndexOf(exTemplateName)));
                }
               
                #region 保存模板配置

                XmlDocument xmlDoc = new XmlDocument();
                // XmlDocument.Save to a file path encodes its output with the encoding named in
                // the declaration, so readers must decode the file as gb2312. The declaration is
                // appended first because it has to be the document's first node.
                XmlNode node = xmlDoc.CreateXmlDeclaration("1.0", "gb2312", "yes");
                xmlDoc.AppendChild(node);

                // Root is built detached and only attached to the document at the end. It receives
                // TemplateConfig first and ExamPageConfig second.
                XmlElement root = xmlDoc.CreateElement("root");

                // All TemplateConfig values are read from TemplateControlVMList[0], so the list
                // must hold at least one view model even before the page loop runs. Non-string
                // flags are written with ToString(); for bool values that gives "True" or "False".
                XmlElement templateConfig = xmlDoc.CreateElement("TemplateConfig");
                #region 模板名称
                XmlElement templateNameElement = xmlDoc.CreateElement("TemplateName");
                templateNameElement.InnerText = exTemplateName;
                templateConfig.AppendChild(templateNameElement);
                #endregion
                #region 模板路径
                XmlElement templatePathElement = xmlDoc.CreateElement("TemplatePath");
                templatePathElement.InnerText = exTemplatePath;
                templateConfig.AppendChild(templatePathElement);
                #endregion
                #region 是否启动自动定位点
                XmlElement isAutoAnchorElement = xmlDoc.CreateElement("IsAutoAnchor");
                isAutoAnchorElement.InnerText = TemplateControlVMList[0].TemplateFile.IsAutoAnchor.ToString();
                templateConfig.AppendChild(isAutoAnchorElement);
                #endregion
                #region 扫描试卷是否来源于交互式阅卷
                XmlElement isFromCompositionExamElement = xmlDoc.CreateElement("IsFromCompositionExam");
                isFromCompositionExamElement.InnerText = TemplateControlVMList[0].TemplateFile.IsFromCompositionExam.ToString();
                templateConfig.AppendChild(isFromCompositionExamElement);
                #endregion
                #region 无条码
                XmlElement isNotBarCodeElement = xmlDoc.CreateElement("IsNotBarCode");
                isNotBarCodeElement.InnerText = TemplateControlVMList[0].TemplateFile.IsNotBarCode.ToString();
                templateConfig.AppendChild(isNotBarCodeElement);
                #endregion
                #region 扫描试卷是否变成自动横列
                XmlElement isExamPageHorizontalElement = xmlDoc.CreateElement("IsExamPageHorizontal");
                isExamPageHorizontalElement.InnerText = TemplateControlVMList[0].TemplateFile.IsExamPageHorizontal.ToString();
                templateConfig.AppendChild(isExamPageHorizontalElement);
                #endregion
                #region 考号规则
                XmlElement admissionCountElement = xmlDoc.CreateElement("AdmissionCount");
                // AdmissionNumCount, ExamPageCount and ItemDirect are already text and are written
                // unchanged, with no validation.
                admissionCountElement.InnerText = TemplateControlVMList[0].TemplateFile.AdmissionNumCount;
                templateConfig.AppendChild(admissionCountElement);
                #endregion
                #region 试卷页数
                XmlElement examPageCountElement = xmlDoc.CreateElement("ExamPageCount");
                // ExamPageCount is stored here as text and parsed again below to drive the page
                // loop. The saved value and the number of ExamPage elements therefore match
                // whenever the parse succeeds.
                examPageCountElement.InnerText = TemplateControlVMList[0].TemplateFile.ExamPageCount;
                templateConfig.AppendChild(examPageCountElement);
                #endregion
                #region 题号方向
                XmlElement itemDirectElement = xmlDoc.CreateElement("ItemDirect");
                itemDirectElement.InnerText = TemplateControlVMList[0].TemplateFile.ItemDirect;
                templateConfig.AppendChild(itemDirectElement);
                #endregion

                root.AppendChild(templateConfig);

                XmlElement examPageConfig = xmlDoc.CreateElement("ExamPageConfig");
                // A null or non-numeric ExamPageCount makes int.Parse throw, and the save ends
                // with false. A value of 0 or below leaves ExamPageConfig empty. Example: "3"
                // reads view models 0, 1 and 2, so the list must hold at least that many entries,
                // or indexing past its end throws.
                int examPageCount = int.Parse(TemplateControlVMList[0].TemplateFile.ExamPageCount);
                for (int i = 0; i < examPageCount; i++)
                {
                    // View model i describes exam page i. The view model at index 0 also supplied
                    // the global settings above.
                    TemplateControlViewModel templateControlViewModel = TemplateControlVMList[i];
                    XmlElement currentPage = xmlDoc.CreateElement("ExamPage");

                    // PageCount is text. It is copied as is here and compared with "2" further
                    // down to decide whether a Page2 element is written.
                    currentPage.SetAttribute("PageCount", templateControlViewModel.TemplateFile.PageCount);
                    currentPage.SetAttribute("ExamCurrentPageCount", templateControlViewModel.TemplateFile.ExamCurrentPageCount);
                    currentPage.SetAttribute("IsNoAdmission", templateControlViewModel.TemplateFile.IsNoAdmission.ToString());
                    currentPage.SetAttribute("IsVerticalBarCode", templateControlViewModel.TemplateFile.IsVerticalBarCode.ToString());
                    currentPage.SetAttribute("IsVirtualAnchor", templateControlViewModel.TemplateFile.IsVirtualAnchor.ToString());

                    // Page1 receives index 0 of each per-side collection, plus the single-valued
                    // regions: sign area, lack test, violation and admission. Only Page1 gets
                    // those single-valued regions. Child elements appear in the order of the
                    // blocks below.
                    XmlElement Page1 = xmlDoc.CreateElement("Page1");
                    #region 创建定点Anchor/VirtualAnchor
                    // This tests the first slot of AnchorSignList, not the list itself, so the
                    // list must exist with at least one slot.
                    if (templateControlViewModel.AnchorSignList[0] != null)
                    {
                        XmlElement anchorPointConfig = xmlDoc.CreateElement("AnchorPointConfig");
                        foreach (AnchorViewModel anchorinfo in templateControlViewModel.AnchorSignList[0])
                        {
                            XmlElement anchorPoint = xmlDoc.CreateElement("AnchorPoint");
                            anchorPoint.SetAttribute("MarkName", anchorinfo.MarkPointName);
                            // The Original* values are strings and are written verbatim. The same
                            // X and Y strings are later parsed as integers to compute contour
                            // offsets.
                            anchorPoint.SetAttribute("MarkX", anchorinfo.OriginalMarkPointX);
                            anchorPoint.SetAttribute("MarkY", anchorinfo.OriginalMarkPointY);
                            anchorPoint.SetAttribute("MarkWidth", anchorinfo.OriginalMarkPointWidth);
                            anchorPoint.SetAttribute("MarkHeight", anchorinfo.OriginalMarkPointHeight);
                            anchorPointConfig.AppendChild(anchorPoint);
                        }
                        Page1.AppendChild(anchorPointConfig);
                    }
                    #endregion
                    #region 创建ContourList
                    // Page1 contours need ContourList to have at least one element. The Page2
                    // block needs at least two.
                    if (templateControlViewModel.ContourList != null && templateControlViewModel.ContourList.Length != 0)
                    {
                        XmlElement contourListConfig = xmlDoc.CreateElement("ContourList");
                        // Contour i is paired with anchor i. AnchorSignList[0] must therefore hold
                        // at least as many anchors as ContourList[0] holds contours, and their X
                        // and Y must parse as integers, or the exception aborts the whole save.
                        for (int contour_i = 0; contour_i < templateControlViewModel.ContourList[0].Count; contour_i++)
                        {
                            XmlElement contourPointGroup = xmlDoc.CreateElement("ContourPointGroup");
                            // Each contour is enumerated as System.Drawing.Point values. Every
                            // point becomes one ContourPoint, in enumeration order, and a single
                            // ContourInfo follows the points inside the same group.
                            foreach (System.Drawing.Point point in templateControlViewModel.ContourList[0][contour_i])
                            {
                                XmlElement contourPoint = xmlDoc.CreateElement("ContourPoint");
                                contourPoint.SetAttribute("MarkX", point.X.ToString());
                                contourPoint.SetAttribute("MarkY", point.Y.ToString());
                                contourPointGroup.AppendChild(contourPoint);
                            }
                            XmlElement contourInfo = xmlDoc.CreateElement("ContourInfo");
                            // ContourInfo carries the contour's area, its bounding-box width and
                            // height, and its perimeter. Each is written through ToString().
                            contourInfo.SetAttribute("Area", templateControlViewModel.ContourList[0][contour_i].Area.ToString());
                            contourInfo.SetAttribute("AreaWidth", templateControlViewModel.ContourList[0][contour_i].BoundingRectangle.Width.ToString());
                            contourInfo.SetAttribute("AreaHeight", templateControlViewModel.ContourList[0][contour_i].BoundingRectangle.Height.ToString());
                            contourInfo.SetAttribute("Perimeter", templateControlViewModel.ContourList[0][contour_i].Perimeter.ToString());
                            // The offsets use the anchor's Original values, in image pixels like
                            // the contour. Example: an anchor at X 120 with a contour box at X 100
                            // gives XOffset 20. A box to the right of its anchor gives a negative
                            // value.
                            contourInfo.SetAttribute("XOffset", (int.Parse(templateControlViewModel.AnchorSignList[0][contour_i].OriginalMarkPointX) - templateControlViewModel.ContourList[0][contour_i].BoundingRectangle.X).ToString());
                            // The same rule applies on the Y axis: an anchor at Y 300 with the box
                            // top at Y 280 gives YOffset 20.
                            contourInfo.SetAttribute("YOffset", (int.Parse(templateControlViewModel.AnchorSignList[0][contour_i].OriginalMarkPointY) - templateControlViewModel.ContourList[0][contour_i].BoundingRectangle.Y).ToString());

                            contourPointGroup.AppendChild(contourInfo);
                            contourListConfig.AppendChild(contourPointGroup);
                        }
                        Page1.AppendChild(contourListConfig);
                    }
                    #endregion
                    #region 创建正题有效Area

                    // When SignAreaSign is null, no SignAreaConfig element is written for this
                    // page.
                    if (templateControlViewModel.SignAreaSign != null)
                    {
                        XmlElement signAreaConfig = xmlDoc.CreateElement("SignAreaConfig");
                        XmlElement signArea = xmlDoc.CreateElement("SignArea");
                        signArea.SetAttribute("MarkName", templateControlViewModel.SignAreaSign.MarkPointName);
                        signArea.SetAttribute("MarkX", templateControlViewModel.SignAreaSign.OriginalMarkPointX);
                        signArea.SetAttribute("MarkY", templateControlViewModel.SignAreaSign.OriginalMarkPointY);
                        signArea.SetAttribute("MarkWidth", templateControlViewModel.SignAreaSign.OriginalMarkPointWidth);
                        signArea.SetAttribute("MarkHeight", templateControlViewModel.SignAreaSign.OriginalMarkPointHeight);
                        signAreaConfig.AppendChild(signArea);
                        Page1.AppendChild(signAreaConfig);
                    }
                    // The offsets below are taken from SignAreaSign. A non-null SignAreaContour
                    // therefore needs SignAreaSign set and its X and Y to parse as integers.
                    // Unlike ContourList, the points and ContourInfo sit directly under
                    // SignAreaContour, with no group element.
                    if (templateControlViewModel.SignAreaContour != null)
                    {
                        XmlElement signAreaContourConfig = xmlDoc.CreateElement("SignAreaContour");
                        foreach (System.Drawing.Point point in templateControlViewModel.SignAreaContour)
                        {
                            XmlElement contourPoint = xmlDoc.CreateElement("ContourPoint");
                            contourPoint.SetAttribute("MarkX", point.X.ToString());
                            contourPoint.SetAttribute("MarkY", point.Y.ToString());
                            signAreaContourConfig.AppendChild(contourPoint);
                        }

                        XmlElement contourInfo = xmlDoc.CreateElement("ContourInfo");
                        contourInfo.SetAttribute("Area", templateControlViewModel.SignAreaContour.Area.ToString());
                        contourInfo.SetAttribute("AreaWidth", templateControlViewModel.SignAreaContour.BoundingRectangle.Width.ToString());
                        contourInfo.SetAttribute("AreaHeight", templateControlViewModel.SignAreaContour.BoundingRectangle.Height.ToString());
                        contourInfo.SetAttribute("Perimeter", templateControlViewModel.SignAreaContour.Perimeter.ToString());
                        contourInfo.SetAttribute("XOffset", (int.Parse(templateControlViewModel.SignAreaSign.OriginalMarkPointX) - templateControlViewModel.SignAreaContour.BoundingRectangle.X).ToString());
                        contourInfo.SetAttribute("YOffset", (int.Parse(templateControlViewModel.SignAreaSign.OriginalMarkPointY) - templateControlViewModel.SignAreaContour.BoundingRectangle.Y).ToString());
                        signAreaContourConfig.AppendChild(contourInfo);
                        Page1.AppendChild(signAreaContourConfig);
                    }

                    #endregion
                    #region 创建缺考包Area
                    // LackTestSign is a single region, written with the same five Mark attributes
                    // as the other regions and skipped when null.
                    if (templateControlViewModel.LackTestSign != null)
                    {
                        XmlElement lackTestConfig = xmlDoc.CreateElement("LackTestConfig");
                        XmlElement lackTest = xmlDoc.CreateElement("LackTest");
                        lackTest.SetAttribute("MarkName", templateControlViewModel.LackTestSign.MarkPointName);
                        lackTest.SetAttribute("MarkX", templateControlViewModel.LackTestSign.OriginalMarkPointX);
                        lackTest.SetAttribute("MarkY", templateControlViewModel.LackTestSign.OriginalMarkPointY);
                        lackTest.SetAttribute("MarkWidth", templateControlViewModel.LackTestSign.OriginalMarkPointWidth);
                        lackTest.SetAttribute("MarkHeight", templateControlViewModel.LackTestSign.OriginalMarkPointHeight);
                        lackTestConfig.AppendChild(lackTest);
                        Page1.AppendChild(lackTestConfig);
                    }
                    #endregion
                    #region 创建违规Area
                    // ViolationSign follows the same pattern: it is one region, and no
                    // ViolationConfig element is written when it is null.
                    if (templateControlViewModel.ViolationSign != null)
                    {
                        XmlElement violationConfig = xmlDoc.CreateElement("ViolationConfig");
                        XmlElement violation = xmlDoc.CreateElement("Violation");
                        violation.SetAttribute("MarkName", templateControlViewModel.ViolationSign.MarkPointName);
                        violation.SetAttribute("MarkX", templateControlViewModel.ViolationSign.OriginalMarkPointX);
                        violation.SetAttribute("MarkY", templateControlViewModel.ViolationSign.OriginalMarkPointY);
                        violation.SetAttribute("MarkWidth", templateControlViewModel.ViolationSign.OriginalMarkPointWidth);
                        violation.SetAttribute("MarkHeight", templateControlViewModel.ViolationSign.OriginalMarkPointHeight);
                        violationConfig.AppendChild(violation);
                        Page1.AppendChild(violationConfig);
                    }
                    #endregion
                    #region 创建考号Area
                    // Here the list itself is checked, not slot 0, and it is written only under
                    // Page1. Each Admission nests one AdminItem per entry of its
                    // AdmissionItemList, so that list must be non-null for every admission.
                    if (templateControlViewModel.AdmissionSignList != null)
                    {
                        XmlElement admissionConfig = xmlDoc.CreateElement("AdmissionConfig");
                        foreach (AdmissionViewModel admissionInfo in templateControlViewModel.AdmissionSignList)
                        {
                            XmlElement admission = xmlDoc.CreateElement("Admission");
                            admission.SetAttribute("MarkName", admissionInfo.MarkPointName);
                            admission.SetAttribute("MarkX", admissionInfo.OriginalMarkPointX);
                            admission.SetAttribute("MarkY", admissionInfo.OriginalMarkPointY);
                            admission.SetAttribute("MarkWidth", admissionInfo.OriginalMarkPointWidth);
                            admission.SetAttribute("MarkHeight", admissionInfo.OriginalMarkPointHeight);
                            foreach (AdmissionItemViewModel admissionItem in admissionInfo.AdmissionItemList)
                            {
                                XmlElement adminItem = xmlDoc.CreateElement("AdminItem");
                                adminItem.SetAttribute("MarkName", admissionItem.MarkPointName);
                                adminItem.SetAttribute("MarkX", admissionItem.OriginalMarkPointX);
                                adminItem.SetAttribute("MarkY", admissionItem.OriginalMarkPointY);
                                adminItem.SetAttribute("MarkWidth", admissionItem.OriginalMarkPointWidth);
                                adminItem.SetAttribute("MarkHeight", admissionItem.OriginalMarkPointHeight);
                                admission.AppendChild(adminItem);
                            }
                            admissionConfig.AppendChild(admission);
                        }
                        Page1.AppendChild(admissionConfig);
                    }
                    #endregion

                    #region 创建选择题Scan_Questions Area
                    // Choice adds QuestionNum, IsHasSmallQuestion and ColumnCount to the five Mark
                    // attributes. Each item of ObjectItemList becomes a nested ChoiceItem, so that
                    // list must be non-null for every entry.
                    if (templateControlViewModel.ObjectSignList[0] != null)
                    {
                        XmlElement choiceConfig = xmlDoc.CreateElement("ChoiceConfig");
                        foreach (ObjectViewModel objectInfo in templateControlViewModel.ObjectSignList[0])
                        {
                            XmlElement choice = xmlDoc.CreateElement("Choice");
                            choice.SetAttribute("MarkName", objectInfo.MarkPointName);
                            choice.SetAttribute("MarkX", objectInfo.OriginalMarkPointX);
                            choice.SetAttribute("MarkY", objectInfo.OriginalMarkPointY);
                            choice.SetAttribute("MarkWidth", objectInfo.OriginalMarkPointWidth);
                            choice.SetAttribute("MarkHeight", objectInfo.OriginalMarkPointHeight);
                            choice.SetAttribute("QuestionNum", objectInfo.QuestionNum);
                            choice.SetAttribute("IsHasSmallQuestion", objectInfo.IsHasSmallQuestion.ToString());
                            choice.SetAttribute("ColumnCount", objectInfo.ColumnCount.ToString());
                            foreach (ObjectItemViewModel objectItemInfo in objectInfo.ObjectItemList)
                            {
                                XmlElement choiceItem = xmlDoc.CreateElement("ChoiceItem");
                                choiceItem.SetAttribute("MarkName", objectItemInfo.MarkPointName);
                                choiceItem.SetAttribute("MarkX", objectItemInfo.OriginalMarkPointX);
                                choiceItem.SetAttribute("MarkY", objectItemInfo.OriginalMarkPointY);
                                choiceItem.SetAttribute("MarkWidth", objectItemInfo.OriginalMarkPointWidth);
                                choiceItem.SetAttribute("MarkHeight", objectItemInfo.OriginalMarkPointHeight);
                                choice.AppendChild(choiceItem);
                            }
                            choiceConfig.AppendChild(choice);
                        }
                        Page1.AppendChild(choiceConfig);
                    }
                    #endregion
                    #region 创建主观题Scan_Subjective Area
                    // Subjective regions add only QuestionNum to the Mark attributes and have no
                    // child elements.
                    if (templateControlViewModel.SubjectSignList[0] != null)
                    {
                        XmlElement subjectiveConfig = xmlDoc.CreateElement("SubjectiveConfig");
                        foreach (SubjectViewModel subjectInfo in templateControlViewModel.SubjectSignList[0])
                        {
                            XmlElement subjective = xmlDoc.CreateElement("Subjective");
                            subjective.SetAttribute("MarkName", subjectInfo.MarkPointName);
                            subjective.SetAttribute("MarkX", subjectInfo.OriginalMarkPointX);
                            subjective.SetAttribute("MarkY", subjectInfo.OriginalMarkPointY);
                            subjective.SetAttribute("MarkWidth", subjectInfo.OriginalMarkPointWidth);
                            subjective.SetAttribute("MarkHeight", subjectInfo.OriginalMarkPointHeight);
                            subjective.SetAttribute("QuestionNum", subjectInfo.QuestionNum);
                            subjectiveConfig.AppendChild(subjective);
                        }
                        Page1.AppendChild(subjectiveConfig);
                    }
                    #endregion
                    // Page1 is attached even when none of the blocks above added anything. Every
                    // ExamPage therefore has a Page1, possibly empty.
                    currentPage.AppendChild(Page1);

                    #region 只有在页数为2的情况下，执行
                    // This is an exact string comparison, so only the text "2" writes Page2; "02"
                    // or " 2" do not. Page2 carries only anchors, contours, choices and
                    // subjectives, all read from index 1 of their collections.
                    if (templateControlViewModel.TemplateFile.PageCount == "2")
                    {
                        XmlElement Page2 = xmlDoc.CreateElement("Page2");
                        #region 创建定位点1Anchor/VirtualAnchor
                        // When PageCount is "2", AnchorSignList must have a second slot, or
                        // indexing it throws and the save fails.
                        if (templateControlViewModel.AnchorSignList[1] != null)
                        {
                            XmlElement anchorPointConfig = xmlDoc.CreateElement("AnchorPointConfig");
                            foreach (AnchorViewModel anchorinfo in templateControlViewModel.AnchorSignList[1])
                            {
                                XmlElement anchorPoint = xmlDoc.CreateElement("AnchorPoint");
                                anchorPoint.SetAttribute("MarkName", anchorinfo.MarkPointName);
                                anchorPoint.SetAttribute("MarkX", anchorinfo.OriginalMarkPointX);
                                anchorPoint.SetAttribute("MarkY", anchorinfo.OriginalMarkPointY);
                                anchorPoint.SetAttribute("MarkWidth", anchorinfo.OriginalMarkPointWidth);
                                anchorPoint.SetAttribute("MarkHeight", anchorinfo.OriginalMarkPointHeight);
                                anchorPointConfig.AppendChild(anchorPoint);
                            }
                            Page2.AppendChild(anchorPointConfig); 
                        }
                        #endregion
                        #region 创建ContourList
                        // Requiring a length above 1 ensures that ContourList[1] exists before it
                        // is read.
                        if (templateControlViewModel.ContourList != null && templateControlViewModel.ContourList.Length > 1)
                        {
                            XmlElement contourListConfig = xmlDoc.CreateElement("ContourList");
                            for (int contour_i = 0; contour_i < templateControlViewModel.ContourList[1].Count; contour_i++)
                            {
                                XmlElement contourPointGroup = xmlDoc.CreateElement("ContourPointGroup");
                                foreach (System.Drawing.Point point in templateControlViewModel.ContourList[1][contour_i])
                                {
                                    XmlElement contourPoint = xmlDoc.CreateElement("ContourPoint");
                                    contourPoint.SetAttribute("MarkX", point.X.ToString());
                                    contourPoint.SetAttribute("MarkY", point.Y.ToString());
                                    contourPointGroup.AppendChild(contourPoint);
                                }
                                XmlElement contourInfo = xmlDoc.CreateElement("ContourInfo");
                                contourInfo.SetAttribute("Area", templateControlViewModel.ContourList[1][contour_i].Area.ToString());
                                contourInfo.SetAttribute("AreaWidth", templateControlViewModel.ContourList[1][contour_i].BoundingRectangle.Width.ToString());
                                contourInfo.SetAttribute("AreaHeight", templateControlViewModel.ContourList[1][contour_i].BoundingRectangle.Height.ToString());
                                contourInfo.SetAttribute("Perimeter", templateControlViewModel.ContourList[1][contour_i].Perimeter.ToString());
                                // Back-side contour offsets use the anchors in AnchorSignList[1],
                                // paired by index in the same way as on Page1. That list must hold
                                // at least as many anchors as ContourList[1] has contours.
                                contourInfo.SetAttribute("XOffset", (int.Parse(templateControlViewModel.AnchorSignList[1][contour_i].OriginalMarkPointX) - templateControlViewModel.ContourList[1][contour_i].BoundingRectangle.X).ToString());
                                contourInfo.SetAttribute("YOffset", (int.Parse(templateControlViewModel.AnchorSignList[1][contour_i].OriginalMarkPointY) - templateControlViewModel.ContourList[1][contour_i].BoundingRectangle.Y).ToString());

                                contourPointGroup.AppendChild(contourInfo);
                                contourListConfig.AppendChild(contourPointGroup);
                            }
                            Page2.AppendChild(contourListConfig);
                        } 
                        #endregion
                        #region 创建选择题Scan_Questions Area
                        // ObjectSignList must have a second slot here. Choices on the back side
                        // are written in the same shape as on Page1.
                        if (templateControlViewModel.ObjectSignList[1] != null)
                        {
                            XmlElement choiceConfig = xmlDoc.CreateElement("ChoiceConfig");
                            foreach (ObjectViewModel objectInfo in templateControlViewModel.ObjectSignList[1])
                            {
                                XmlElement choice = xmlDoc.CreateElement("Choice");
                                choice.SetAttribute("MarkName", objectInfo.MarkPointName);
                                choice.SetAttribute("MarkX", objectInfo.OriginalMarkPointX);
                                choice.SetAttribute("MarkY", objectInfo.OriginalMarkPointY);
                                choice.SetAttribute("MarkWidth", objectInfo.OriginalMarkPointWidth);
                                choice.SetAttribute("MarkHeight", objectInfo.OriginalMarkPointHeight);
                                choice.SetAttribute("QuestionNum", objectInfo.QuestionNum);
                                choice.SetAttribute("IsHasSmallQuestion", objectInfo.IsHasSmallQuestion.ToString());
                                choice.SetAttribute("ColumnCount", objectInfo.ColumnCount.ToString());
                                foreach (ObjectItemViewModel objectItemInfo in objectInfo.ObjectItemList)
                                {
                                    XmlElement choiceItem = xmlDoc.CreateElement("ChoiceItem");
                                    choiceItem.SetAttribute("MarkName", objectItemInfo.MarkPointName);
                                    choiceItem.SetAttribute("MarkX", objectItemInfo.OriginalMarkPointX);
                                    choiceItem.SetAttribute("MarkY", objectItemInfo.OriginalMarkPointY);
                                    choiceItem.SetAttribute("MarkWidth", objectItemInfo.OriginalMarkPointWidth);
                                    choiceItem.SetAttribute("MarkHeight", objectItemInfo.OriginalMarkPointHeight);
                                    choice.AppendChild(choiceItem);
                                }
                                choiceConfig.AppendChild(choice);
                            }
                            Page2.AppendChild(choiceConfig);
                        }
                        #endregion
                        #region 创建主观题Scan_Subjective Area
                        // SubjectSignList must likewise have a second slot when Page2 is written.
                        if (templateControlViewModel.SubjectSignList[1] != null)
                        {
                            XmlElement subjectiveConfig = xmlDoc.CreateElement("SubjectiveConfig");
                            foreach (SubjectViewModel subjectInfo in templateControlViewModel.SubjectSignList[1])
                            {
                                XmlElement subjective = xmlDoc.CreateElement("Subjective");
                                subjective.SetAttribute("MarkName", subjectInfo.MarkPointName);
                                subjective.SetAttribute("MarkX", subjectInfo.OriginalMarkPointX);
                                subjective.SetAttribute("MarkY", subjectInfo.OriginalMarkPointY);
                                subjective.SetAttribute("MarkWidth", subjectInfo.OriginalMarkPointWidth);
                                subjective.SetAttribute("MarkHeight", subjectInfo.OriginalMarkPointHeight);
                                subjective.SetAttribute("QuestionNum", subjectInfo.QuestionNum);
                                subjectiveConfig.AppendChild(subjective);
                            }
                            Page2.AppendChild(subjectiveConfig);
                        } 
                        #endregion
                        currentPage.AppendChild(Page2);
                    }
                    #endregion

                    // Pages are appended in loop order, so the ExamPage elements follow view model
                    // order 0 to n-1.
                    examPageConfig.AppendChild(currentPage);
                }
                root.AppendChild(examPageConfig);
                // Root is attached only after its subtree is complete. An XmlDocument accepts only
                // one document element.
                xmlDoc.AppendChild(root);

                // The document is saved beside the full template path first, and the old file
                // (File.Delete does nothing when it is absent) is replaced only once that save has
                // succeeded, so an exception in this method keeps the previous template. The file
                // name is the template name together with whatever extension the caller included.
                xmlDoc.Save(exTemplatePath + ".tmp");
                // File.Move throws when the destination already exists, which is why the old file
                // is deleted between the save and the move. The temporary name appends ".tmp" to
                // the full path, extension included; for example, "Math.xml" becomes
                // "Math.xml.tmp".
                File.Delete(exTemplatePath);
                File.Move(exTemplatePath + ".tmp", exTemplatePath);

                #endregion
            }
            catch (Exception ex)
            {
                // The full exception text, including the stack trace, is logged under
                // "Template_Log", and the same text is shown in a message box before the caller
                // receives false.
                Log.WriteLog("Template_Log", "模板功能出错, 原因如下：" + ex.ToString());
                MessageBox.Show(ex.ToString());
                return false;
            }

            // Reached only when the document was built, saved and moved without any exception.
            return true;
        }
        #endregion
    }
}
