/*
 * Saves the template held by a TemplateControlViewModel as an XML file at exTemplatePath, and
 * returns true on success or false after logging and showing any exception. The single method
 * builds a root element that holds a TemplateConfig block of flags and counts, a Page1 block, and
 * a Page2 block only when PageCount is the string "2". Each page block is filled section by
 * section from the view model's lists, and a section is left out when its source is null or, for
 * contours, too short. Mark regions become elements with MarkName, MarkX, MarkY, MarkWidth and
 * MarkHeight attributes. Contours become point lists followed by a ContourInfo summary.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TorteVo.Core.ViewModel;
using TorteVo.Core.Common;
using Emgu.CV;
using Emgu.CV.Structure;
using System.Xml;
using System.IO;
using TorteVo.Core;
using System.Windows.Threading;
using System.Drawing;
using TorteVo.TemplateDesigner.ViewModel;
using Point = System.Drawing.Point;

namespace TorteVo.TemplateDesigner
{
    public partial class TemplateControl
    {
        /// <summary>
        /// 保存为xml数据文件
        /// </summary>
        private bool SaveXmlDocument(TemplateControlViewModel vm, string exTemplateName, string exTemplatePath)
        {
            // Every step below runs inside this try, including the directory creation and the list
            // indexing, so any exception ends in the catch and a false result instead of reaching
            // the caller.
            try
            {
                // The folder is the path with the last occurrence of exTemplateName cut off, along
                // with everything after it. For "C:\Tpl\Math\Math.xml" and name "Math.xml",
                // LastIndexOf returns 12 and Remove(12) gives "C:\Tpl\Math\". If the name does not
                // occur in the path, LastIndexOf gives -1, Remove throws, and the catch returns
                // false.
                if (!Directory.Exists(exTemplatePath.Remove(exTemplatePath.LastIndexOf(exTemplateName))))
                {
                    // CreateDirectory also creates any missing parent folders, so a nested new
                    // folder such as "C:\Tpl\New\Sub\" is made in one call.
                    Directory.CreateDirectory(exTemplatePath.Remove(exTemplatePath.LastIndexOf(exTemplateName)));
                }
                XmlDocument xmlDocument = new XmlDocument();
                // The declaration names gb2312 as the encoding and sets standalone to yes.
                // XmlDocument.Save to a path writes with the encoding given in the declaration, so
                // text such as Chinese mark names is stored as GB2312 bytes, not UTF-8.
                XmlNode xmlNode = xmlDocument.CreateXmlDeclaration("1.0", "gb2312", "yes");

                // The declaration has to be the document's first child, which is why it is
                // appended here, while root is appended only after all of its children are built.
                xmlDocument.AppendChild(xmlNode);

                // root stays detached until the end. Every element is created through xmlDocument,
                // so it belongs to this document and can be appended anywhere in its tree.
                XmlElement root = xmlDocument.CreateElement("root");
                #region 模板设置信息
                // TemplateConfig holds one child element per setting, with the value as its text,
                // in the fixed order written below.
                XmlElement singleConfigElement = xmlDocument.CreateElement("TemplateConfig");
                XmlElement eleName = xmlDocument.CreateElement("TemplateName");
                eleName.InnerText = exTemplateName;
                singleConfigElement.AppendChild(eleName);
                XmlElement elePath = xmlDocument.CreateElement("TemplatePath");
                elePath.InnerText = exTemplatePath;
                singleConfigElement.AppendChild(elePath);
                XmlElement eleIsAutoAnchor = xmlDocument.CreateElement("IsAutoAnchor");
                // The flags are written with bool.ToString, so the text is "True" or "False" with
                // a capital letter, which bool.Parse reads back because it ignores case.
                eleIsAutoAnchor.InnerText = vm.TemplateFile.IsAutoAnchor.ToString();
                singleConfigElement.AppendChild(eleIsAutoAnchor);
                XmlElement eleIsVirtualAnchor = xmlDocument.CreateElement("IsVirtualAnchor");
                eleIsVirtualAnchor.InnerText = vm.TemplateFile.IsVirtualAnchor.ToString();
                singleConfigElement.AppendChild(eleIsVirtualAnchor);
                XmlElement eleIsFromCompositionExam = xmlDocument.CreateElement("IsFromCompositionExam");
                eleIsFromCompositionExam.InnerText = vm.TemplateFile.IsFromCompositionExam.ToString();
                singleConfigElement.AppendChild(eleIsFromCompositionExam);
                XmlElement eleIsNoAdmission = xmlDocument.CreateElement("IsNoAdmission");
                eleIsNoAdmission.InnerText = vm.TemplateFile.IsNoAdmission.ToString();
                singleConfigElement.AppendChild(eleIsNoAdmission);
                XmlElement eleIsVerticalBarCode = xmlDocument.CreateElement("IsVerticalBarCode");
                eleIsVerticalBarCode.InnerText = vm.TemplateFile.IsVerticalBarCode.ToString();
                singleConfigElement.AppendChild(eleIsVerticalBarCode);
                XmlElement eleIsNotBarCode = xmlDocument.CreateElement("IsNotBarCode");
                eleIsNotBarCode.InnerText = vm.TemplateFile.IsNotBarCode.ToString();
                singleConfigElement.AppendChild(eleIsNotBarCode);
                XmlElement eleIsExamPageHorizontal = xmlDocument.CreateElement("IsExamPageHorizontal");
                eleIsExamPageHorizontal.InnerText = vm.TemplateFile.IsExamPageHorizontal.ToString();
                singleConfigElement.AppendChild(eleIsExamPageHorizontal);
                XmlElement eleAdmissionCount = xmlDocument.CreateElement("AdmissionCount");
                // AdmissionNumCount, PageCount, ExamPageCount and ExamCurrentPageCount are already
                // strings and are stored unchanged, with no numeric check. The element name here
                // is AdmissionCount, not the property name.
                eleAdmissionCount.InnerText = vm.TemplateFile.AdmissionNumCount;
                singleConfigElement.AppendChild(eleAdmissionCount);
                XmlElement elePageCount = xmlDocument.CreateElement("PageCount");
                // This is the same PageCount string that later decides whether a Page2 element is
                // written.
                elePageCount.InnerText = vm.TemplateFile.PageCount;
                singleConfigElement.AppendChild(elePageCount);
                XmlElement eleExamPageCount = xmlDocument.CreateElement("ExamPageCount");
                eleExamPageCount.InnerText = vm.TemplateFile.ExamPageCount;
                singleConfigElement.AppendChild(eleExamPageCount);
                XmlElement eleExamCurrentPageCount = xmlDocument.CreateElement("ExamCurrentPageCount");
                eleExamCurrentPageCount.InnerText = vm.TemplateFile.ExamCurrentPageCount;
                singleConfigElement.AppendChild(eleExamCurrentPageCount);
                XmlElement eleItemDirect = xmlDocument.CreateElement("ItemDirect");
                eleItemDirect.InnerText = vm.TemplateFile.ItemDirect;
                singleConfigElement.AppendChild(eleItemDirect);
                // The config block is attached before either page, so it is always root's first
                // child.
                root.AppendChild(singleConfigElement);
                #endregion
                #region 第一页
                // Page1 is always appended to root, so a template with no marks on its first page
                // still gets an empty Page1 element.
                XmlElement firstPageElement = xmlDocument.CreateElement("Page1");
                #region 第一页锚点
                // AnchorSignList itself is indexed without a check, so it must be non-null and
                // have an element 0; only a null element skips the section. An empty element still
                // writes an empty AnchorPointConfig.
                if (vm.AnchorSignList[0] != null)
                {
                    XmlElement anchorConfigElement = xmlDocument.CreateElement("AnchorPointConfig");
                    foreach (AnchorViewModel markpoint in vm.AnchorSignList[0])
                    {
                        XmlElement anchor = xmlDocument.CreateElement("AnchorPoint");
                        // Each mark is written as five string attributes copied unchanged from its
                        // Original* properties. Every mark kind below repeats this five-attribute
                        // pattern.
                        anchor.SetAttribute("MarkName", markpoint.MarkPointName);
                        anchor.SetAttribute("MarkX", markpoint.OriginalMarkPointX);
                        anchor.SetAttribute("MarkY", markpoint.OriginalMarkPointY);
                        anchor.SetAttribute("MarkWidth", markpoint.OriginalMarkPointWidth);
                        anchor.SetAttribute("MarkHeight", markpoint.OriginalMarkPointHeight);
                        anchorConfigElement.AppendChild(anchor);
                    }
                    firstPageElement.AppendChild(anchorConfigElement);
                }
                #endregion
                #region 第一页轮廓
                // The outer array is checked for null and length, but its entry at 0 is enumerated
                // directly, so that entry must be non-null for the save to go on.
                if (vm.ContourList != null && vm.ContourList.Length > 0)
                {
                    XmlElement contourListElement = xmlDocument.CreateElement("ContourList");
                    // Each contour becomes one ContourPointGroup. A four-point contour gives four
                    // ContourPoint elements followed by one ContourInfo, so the summary is always
                    // the group's last child.
                    foreach (Contour<Point> contour in vm.ContourList[0])
                    {
                        XmlElement contourPointGroupElement = xmlDocument.CreateElement("ContourPointGroup");
                        foreach (Point p in contour)
                        {
                            XmlElement contourPointElement = xmlDocument.CreateElement("ContourPoint");
                            // Point coordinates are ints, so their text never contains a decimal
                            // separator.
                            contourPointElement.SetAttribute("MarkX", p.X.ToString());
                            contourPointElement.SetAttribute("MarkY", p.Y.ToString());
                            contourPointGroupElement.AppendChild(contourPointElement);
                        }
                        XmlElement contourInfoElement = xmlDocument.CreateElement("ContourInfo");
                        // Area and Perimeter are floating-point values formatted with the current
                        // culture. On a system that uses a comma as the decimal separator, 12.5 is
                        // written as "12,5", so a reader must parse with a matching culture.
                        contourInfoElement.SetAttribute("Area", contour.Area.ToString());
                        // Width and height come from the contour's axis-aligned bounding
                        // rectangle, not from the point list written above.
                        contourInfoElement.SetAttribute("AreaWidth", contour.BoundingRectangle.Width.ToString());
                        contourInfoElement.SetAttribute("AreaHeight", contour.BoundingRectangle.Height.ToString());
                        contourInfoElement.SetAttribute("Perimeter", contour.Perimeter.ToString());
                        contourPointGroupElement.AppendChild(contourInfoElement);
                        contourListElement.AppendChild(contourPointGroupElement);
                    }
                    firstPageElement.AppendChild(contourListElement);
                }
                #endregion
                #region 第一页客观题轮廓
                // The sign area is a single mark, not a list, so SignAreaConfig has exactly one
                // SignArea child when it is written.
                if (vm.SignAreaSign != null)
                {
                    XmlElement objectContourConfig = xmlDocument.CreateElement("SignAreaConfig");
                    XmlElement objectContour = xmlDocument.CreateElement("SignArea");
                    objectContour.SetAttribute("MarkName", vm.SignAreaSign.MarkPointName);
                    objectContour.SetAttribute("MarkX", vm.SignAreaSign.OriginalMarkPointX);
                    objectContour.SetAttribute("MarkY", vm.SignAreaSign.OriginalMarkPointY);
                    objectContour.SetAttribute("MarkWidth", vm.SignAreaSign.OriginalMarkPointWidth);
                    objectContour.SetAttribute("MarkHeight", vm.SignAreaSign.OriginalMarkPointHeight);
                    objectContourConfig.AppendChild(objectContour);
                    firstPageElement.AppendChild(objectContourConfig);
                }
                // Unlike ContourList, these points sit directly under SignAreaContour with no
                // ContourPointGroup wrapper, and the ContourInfo summary again follows all the
                // points. A reader must handle the two layouts separately.
                if (vm.SignAreaContour != null)
                {
                    XmlElement objectContourPointConfig = xmlDocument.CreateElement("SignAreaContour");
                    foreach (Point p in vm.SignAreaContour)
                    {
                        XmlElement objectContourPoint = xmlDocument.CreateElement("ContourPoint");
                        objectContourPoint.SetAttribute("MarkX", p.X.ToString());
                        objectContourPoint.SetAttribute("MarkY", p.Y.ToString());
                        objectContourPointConfig.AppendChild(objectContourPoint);
                    }
                    XmlElement contourInfoElement = xmlDocument.CreateElement("ContourInfo");
                    contourInfoElement.SetAttribute("Area", vm.SignAreaContour.Area.ToString());
                    contourInfoElement.SetAttribute("AreaWidth", vm.SignAreaContour.BoundingRectangle.Width.ToString());
                    contourInfoElement.SetAttribute("AreaHeight", vm.SignAreaContour.BoundingRectangle.Height.ToString());
                    contourInfoElement.SetAttribute("Perimeter", vm.SignAreaContour.Perimeter.ToString());
                    objectContourPointConfig.AppendChild(contourInfoElement);
                    firstPageElement.AppendChild(objectContourPointConfig);
                }
                #endregion
                #region 第一页缺考
                // LackTest is a single mark written like SignArea, wrapped in its own config
                // element and left out when null.
                if (vm.LackTestSign != null)
                {
                    XmlElement lacktestConfigElement = xmlDocument.CreateElement("LackTestConfig");
                    XmlElement lacktestElement = xmlDocument.CreateElement("LackTest");
                    lacktestElement.SetAttribute("MarkName", vm.LackTestSign.MarkPointName);
                    lacktestElement.SetAttribute("MarkX", vm.LackTestSign.OriginalMarkPointX);
                    lacktestElement.SetAttribute("MarkY", vm.LackTestSign.OriginalMarkPointY);
                    lacktestElement.SetAttribute("MarkWidth", vm.LackTestSign.OriginalMarkPointWidth);
                    lacktestElement.SetAttribute("MarkHeight", vm.LackTestSign.OriginalMarkPointHeight);
                    lacktestConfigElement.AppendChild(lacktestElement);
                    firstPageElement.AppendChild(lacktestConfigElement);
                }
                #endregion
                #region 第一页违纪
                // Violation has the same single-mark shape and comes after LackTest inside Page1.
                if (vm.ViolationSign != null)
                {
                    XmlElement violationConfigElement = xmlDocument.CreateElement("ViolationConfig");
                    XmlElement violationElement = xmlDocument.CreateElement("Violation");
                    violationElement.SetAttribute("MarkName", vm.ViolationSign.MarkPointName);
                    violationElement.SetAttribute("MarkX", vm.ViolationSign.OriginalMarkPointX);
                    violationElement.SetAttribute("MarkY", vm.ViolationSign.OriginalMarkPointY);
                    violationElement.SetAttribute("MarkWidth", vm.ViolationSign.OriginalMarkPointWidth);
                    violationElement.SetAttribute("MarkHeight", vm.ViolationSign.OriginalMarkPointHeight);
                    violationConfigElement.AppendChild(violationElement);
                    firstPageElement.AppendChild(violationConfigElement);
                }
                #endregion
                #region 第一页考号
                // AdmissionSignList is not indexed by page, so all of its entries go into Page1,
                // and Page2 has no admission section.
                if (vm.AdmissionSignList != null)
                {
                    XmlElement admissionConfigElement = xmlDocument.CreateElement("AdmissionConfig");
                    foreach (AdmissionViewModel amModel in vm.AdmissionSignList)
                    {
                        XmlElement admissionElement = xmlDocument.CreateElement("Admission");
                        admissionElement.SetAttribute("MarkName", amModel.MarkPointName);
                        admissionElement.SetAttribute("MarkX", amModel.OriginalMarkPointX);
                        admissionElement.SetAttribute("MarkY", amModel.OriginalMarkPointY);
                        admissionElement.SetAttribute("MarkWidth", amModel.OriginalMarkPointWidth);
                        admissionElement.SetAttribute("MarkHeight", amModel.OriginalMarkPointHeight);
                        // AdmissionItemList is enumerated without a null check, so every admission
                        // entry needs a list, which may be empty. Each item becomes an AdminItem
                        // nested under its Admission element.
                        foreach (AdmissionItemViewModel amItemModel in amModel.AdmissionItemList)
                        {
                            XmlElement admissionItemElement = xmlDocument.CreateElement("AdminItem");
                            admissionItemElement.SetAttribute("MarkName", amItemModel.MarkPointName);
                            admissionItemElement.SetAttribute("MarkX", amItemModel.OriginalMarkPointX);
                            admissionItemElement.SetAttribute("MarkY", amItemModel.OriginalMarkPointY);
                            admissionItemElement.SetAttribute("MarkWidth", amItemModel.OriginalMarkPointWidth);
                            admissionItemElement.SetAttribute("MarkHeight", amItemModel.OriginalMarkPointHeight);
                            admissionElement.AppendChild(admissionItemElement);
                        }
                        admissionConfigElement.AppendChild(admissionElement);
                    }
                    firstPageElement.AppendChild(admissionConfigElement);
                }
                #endregion
                #region 第一页选择题
                // Like AnchorSignList, ObjectSignList must itself exist and have an element 0;
                // only a null element skips the choice section.
                if (vm.ObjectSignList[0] != null)
                {
                    XmlElement objectConfigElement = xmlDocument.CreateElement("ChoiceConfig");
                    foreach (ObjectViewModel objModel in vm.ObjectSignList[0])
                    {
                        XmlElement objectElement = xmlDocument.CreateElement("Choice");
                        objectElement.SetAttribute("MarkName", objModel.MarkPointName);
                        objectElement.SetAttribute("MarkX", objModel.OriginalMarkPointX);
                        objectElement.SetAttribute("MarkY", objModel.OriginalMarkPointY);
                        objectElement.SetAttribute("MarkWidth", objModel.OriginalMarkPointWidth);
                        objectElement.SetAttribute("MarkHeight", objModel.OriginalMarkPointHeight);
                        // Besides the five position attributes, a choice carries QuestionNum as
                        // stored, plus IsHasSmallQuestion and ColumnCount converted with ToString,
                        // so the flag reads "True" or "False".
                        objectElement.SetAttribute("QuestionNum", objModel.QuestionNum);
                        objectElement.SetAttribute("IsHasSmallQuestion", objModel.IsHasSmallQuestion.ToString());
                        objectElement.SetAttribute("ColumnCount", objModel.ColumnCount.ToString());
                        // ChoiceItem children are nested under their Choice in list order, so the
                        // item order in the file matches ObjectItemList.
                        foreach (ObjectItemViewModel objItemModel in objModel.ObjectItemList)
                        {
                            XmlElement objectItemElement = xmlDocument.CreateElement("ChoiceItem");
                            objectItemElement.SetAttribute("MarkName", objItemModel.MarkPointName);
                            objectItemElement.SetAttribute("MarkX", objItemModel.OriginalMarkPointX);
                            objectItemElement.SetAttribute("MarkY", objItemModel.OriginalMarkPointY);
                            objectItemElement.SetAttribute("MarkWidth", objItemModel.OriginalMarkPointWidth);
                            objectItemElement.SetAttribute("MarkHeight", objItemModel.OriginalMarkPointHeight);
                            objectElement.AppendChild(objectItemElement);
                        }
                        objectConfigElement.AppendChild(objectElement);
                    }
                    firstPageElement.AppendChild(objectConfigElement);
                }
                #endregion
                #region 第一页主观题
                // Subjective entries have no child items; besides the five position attributes
                // they add only QuestionNum.
                if (vm.SubjectSignList[0] != null)
                {
                    XmlElement subjectivenessConfigElement = xmlDocument.CreateElement("SubjectiveConfig");
                    foreach (SubjectViewModel subModel in vm.SubjectSignList[0])
                    {
                        XmlElement subjectElement = xmlDocument.CreateElement("Subjective");
                        subjectElement.SetAttribute("MarkName", subModel.MarkPointName);
                        subjectElement.SetAttribute("MarkX", subModel.OriginalMarkPointX);
                        subjectElement.SetAttribute("MarkY", subModel.OriginalMarkPointY);
                        subjectElement.SetAttribute("MarkWidth", subModel.OriginalMarkPointWidth);
                        subjectElement.SetAttribute("MarkHeight", subModel.OriginalMarkPointHeight);
                        subjectElement.SetAttribute("QuestionNum", subModel.QuestionNum);
                        subjectivenessConfigElement.AppendChild(subjectElement);
                    }
                    firstPageElement.AppendChild(subjectivenessConfigElement);
                }
                #endregion
                // Page1 is attached after all of its sections. Their order in the file is anchors,
                // contours, sign area, sign area contour, lack test, violation, admission, choices
                // and subjective, and absent sections are simply missing.
                root.AppendChild(firstPageElement);
                #endregion
                #region 第二页
                // This is an exact ordinal string match. "2" writes a second page, while values
                // such as "02", " 2" or "3" do not, and any second-page data in the view model is
                // then left out.
                if (vm.TemplateFile.PageCount == "2")
                {
                    XmlElement secondPageElement = xmlDocument.CreateElement("Page2");
                    #region 第二页锚点
                    // Page2 holds only anchors, contours, choices and subjective marks. With
                    // PageCount "2", the anchor, choice and subjective lists must have an element
                    // at index 1, or the indexing throws and the save returns false.
                    if (vm.AnchorSignList[1] != null)
                    {
                        XmlElement anchorConfigElement = xmlDocument.CreateElement("AnchorPointConfig");
                        foreach (AnchorViewModel markpoint in vm.AnchorSignList[1])
                        {
                            XmlElement anchor = xmlDocument.CreateElement("AnchorPoint");
                            anchor.SetAttribute("MarkName", markpoint.MarkPointName);
                            anchor.SetAttribute("MarkX", markpoint.OriginalMarkPointX);
                            anchor.SetAttribute("MarkY", markpoint.OriginalMarkPointY);
                            anchor.SetAttribute("MarkWidth", markpoint.OriginalMarkPointWidth);
                            anchor.SetAttribute("MarkHeight", markpoint.OriginalMarkPointHeight);
                            anchorConfigElement.AppendChild(anchor);
                        }
                        secondPageElement.AppendChild(anchorConfigElement);
                    }
                    #endregion
                    #region 第二页轮廓
                    // Length > 1 is required before index 1 is read. If the array holds only the
                    // first page's contours, Page2 simply has no ContourList.
                    if (vm.ContourList != null && vm.ContourList.Length > 1)
                    {
                        XmlElement contourListElement = xmlDocument.CreateElement("ContourList");
                        // Page-two contours use the same ContourPointGroup layout as page one, so
                        // one parser can read both pages.
                        foreach (Contour<Point> contour in vm.ContourList[1])
                        {
                            XmlElement contourPointGroupElement = xmlDocument.CreateElement("ContourPointGroup");
                            foreach (Point p in contour)
                            {
                                XmlElement contourPointElement = xmlDocument.CreateElement("ContourPoint");
                                contourPointElement.SetAttribute("MarkX", p.X.ToString());
                                contourPointElement.SetAttribute("MarkY", p.Y.ToString());
                                contourPointGroupElement.AppendChild(contourPointElement);
                            }
                            XmlElement contourInfoElement = xmlDocument.CreateElement("ContourInfo");
                            contourInfoElement.SetAttribute("Area", contour.Area.ToString());
                            contourInfoElement.SetAttribute("AreaWidth", contour.BoundingRectangle.Width.ToString());
                            contourInfoElement.SetAttribute("AreaHeight", contour.BoundingRectangle.Height.ToString());
                            contourInfoElement.SetAttribute("Perimeter", contour.Perimeter.ToString());
                            contourPointGroupElement.AppendChild(contourInfoElement);
                            contourListElement.AppendChild(contourPointGroupElement);
                        }
                        secondPageElement.AppendChild(contourListElement);
                    }
                    #endregion
                    #region 第二页选择题
                    // Page-two choices are written exactly as on page one, including their nested
                    // ChoiceItem elements.
                    if (vm.ObjectSignList[1] != null)
                    {
                        XmlElement objectConfigElement = xmlDocument.CreateElement("ChoiceConfig");
                        foreach (ObjectViewModel objModel in vm.ObjectSignList[1])
                        {
                            XmlElement objectElement = xmlDocument.CreateElement("Choice");
                            objectElement.SetAttribute("MarkName", objModel.MarkPointName);
                            objectElement.SetAttribute("MarkX", objModel.OriginalMarkPointX);
                            objectElement.SetAttribute("MarkY", objModel.OriginalMarkPointY);
                            objectElement.SetAttribute("MarkWidth", objModel.OriginalMarkPointWidth);
                            objectElement.SetAttribute("MarkHeight", objModel.OriginalMarkPointHeight);
                            objectElement.SetAttribute("QuestionNum", objModel.QuestionNum);
                            objectElement.SetAttribute("IsHasSmallQuestion", objModel.IsHasSmallQuestion.ToString());
                            objectElement.SetAttribute("ColumnCount", objModel.ColumnCount.ToString());
                            foreach (ObjectItemViewModel objItemModel in objModel.ObjectItemList)
                            {
                                XmlElement objectItemElement = xmlDocument.CreateElement("ChoiceItem");
                                objectItemElement.SetAttribute("MarkName", objItemModel.MarkPointName);
                                objectItemElement.SetAttribute("MarkX", objItemModel.OriginalMarkPointX);
                                objectItemElement.SetAttribute("MarkY", objItemModel.OriginalMarkPointY);
                                objectItemElement.SetAttribute("MarkWidth", objItemModel.OriginalMarkPointWidth);
                                objectItemElement.SetAttribute("MarkHeight", objItemModel.OriginalMarkPointHeight);
                                objectElement.AppendChild(objectItemElement);
                            }
                            objectConfigElement.AppendChild(objectElement);
                        }
                        secondPageElement.AppendChild(objectConfigElement);
                    }
                    #endregion
                    #region 第二页主观题
                    // Page-two subjective marks match page one's layout, with QuestionNum as their
                    // only extra attribute.
                    if (vm.SubjectSignList[1] != null)
                    {
                        XmlElement subjectivenessConfigElement = xmlDocument.CreateElement("SubjectiveConfig");
                        foreach (SubjectViewModel subModel in vm.SubjectSignList[1])
                        {
                            XmlElement subjectElement = xmlDocument.CreateElement("Subjective");
                            subjectElement.SetAttribute("MarkName", subModel.MarkPointName);
                            subjectElement.SetAttribute("MarkX", subModel.OriginalMarkPointX);
                            subjectElement.SetAttribute("MarkY", subModel.OriginalMarkPointY);
                            subjectElement.SetAttribute("MarkWidth", subModel.OriginalMarkPointWidth);
                            subjectElement.SetAttribute("MarkHeight", subModel.OriginalMarkPointHeight);
                            subjectElement.SetAttribute("QuestionNum", subModel.QuestionNum);
                            subjectivenessConfigElement.AppendChild(subjectElement);
                        }
                        secondPageElement.AppendChild(subjectivenessConfigElement);
                    }
                    #endregion
                    // Page2 is appended after Page1, so the pages appear in order under root,
                    // after TemplateConfig.
                    root.AppendChild(secondPageElement);
                }
                #endregion
                // The document is saved beside exTemplatePath first, and the old file is replaced
                // only once that save has succeeded, so an exception keeps the previous template.
                // File.Delete does nothing when the file is absent. The same path is also stored
                // inside the file as TemplatePath, so moving the file leaves that stored value stale.
                xmlDocument.AppendChild(root);
                // Save creates or overwrites the ".tmp" file, so a file left over from an earlier
                // failed attempt does not block a new save.
                xmlDocument.Save(exTemplatePath + ".tmp");
                File.Delete(exTemplatePath);
                // File.Move throws when the destination already exists, which is why the old file
                // is deleted just before the move.
                File.Move(exTemplatePath + ".tmp", exTemplatePath);
            }
            catch (Exception ex)
            {
                // The full exception text, including its stack trace, is passed to Log.WriteLog
                // together with the "Template_Log" name.
                Log.WriteLog("Template_Log", "模板功能出错, 原因如下：" + ex.ToString());
                // MessageBox.Show is modal, so the method does not return false until the user
                // closes the box.
                MessageBox.Show(ex.ToString());
                // The exception is not rethrown, so this false result is the only failure signal
                // the caller receives.
                return false;
            }
            // true is reached only after the move has put the new file in place at exTemplatePath.
            return true;
        }
    }
}
