/*
 * Validates the template's front-side anchor marks, its identification area and its
 * admission-number marks before they are accepted. Each check takes one TemplateControlViewModel,
 * either from TemplateControlVMList by page index or from the control's DataContext. It shows a
 * Chinese message box for the first problem it finds and returns false; true means the data
 * passed. The anchor and identification-area checks crop the front image around each mark and use
 * AForge blob counting to confirm the crop holds something. They then threshold a window enlarged
 * by 50 pixels with Emgu CV and keep the largest external contour, rejecting it when its area is
 * below 180. Passing checks write results back to the view model: anchor and admission lists
 * sorted left to right, contours in ContourList[0] and SignAreaContour, and the page orientation
 * flag.
 */
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using GalaSoft.MvvmLight.Messaging;
using TorteVo.Core.Common;
using TorteVo.Core.Imaging;
using TorteVo.Core.ViewModel;
using TorteVo.TemplateDesigner.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Serialization;

namespace TorteVo.TemplateDesigner
{
    /// <summary>
    /// TemplateControl.xaml 的交互逻辑
    /// </summary>
    public partial class TemplateControl : UserControl
    {

        /// <summary>
        /// Checks the front side (index 0) of the page at examPage. It needs exactly two manual
        /// anchors, each of whose crop and enlarged window holds a dark shape large enough to
        /// locate. In auto-anchor mode it needs no anchors at all. As a side effect it sets the
        /// orientation flag and, on success in manual mode, replaces ContourList[0] and
        /// AnchorSignList[0].
        /// </summary>
        private bool CheckAnchorFace(int examPage)
        {
            TemplateControlViewModel templateControlVm = TemplateControlVMList[examPage];
            if (templateControlVm == null)
            {
                MessageBox.Show("第" + (examPage + 1) + "张试卷的数据初始化失败");
                return false;
            }
            if (templateControlVm.pageImageSource[0] == null)
            {
                MessageBox.Show("第" + (examPage + 1) + "张试卷的正面图片未载入");
                return false;
            }
            // Only width strictly less than height counts as portrait, so a square image such as
            // 1000 by 1000 is marked horizontal. The flag is set before any anchor test, so it is
            // updated even when the check later fails.
            if (templateControlVm.pageImageSource[0].Width < templateControlVm.pageImageSource[0].Height)
            {
                templateControlVm.TemplateFile.IsExamPageHorizontal = false;
            }
            else
            {
                templateControlVm.TemplateFile.IsExamPageHorizontal = true;
            }
            // The count rule is enforced only in manual mode. In auto mode execution falls through
            // to the else branch further down, which instead rejects any defined anchor.
            if (templateControlVm.AnchorSignList[0] == null || templateControlVm.AnchorSignList[0].Count != 2)
            {
                if (!templateControlVm.TemplateFile.IsAutoAnchor)
                {
                    if (templateControlVm.AnchorSignList[0] == null || templateControlVm.AnchorSignList[0].Count == 0)
                    {
                        MessageBox.Show("第" + (examPage + 1) + "张试卷的正面未定义定位点");
                        return false;
                    }
                    else
                    {
                        MessageBox.Show("第" + (examPage + 1) + "张试卷的正面定位点个数错误");
                        return false;
                    }
                }
            }
            if (!templateControlVm.TemplateFile.IsAutoAnchor)
            {
                List<AnchorViewModel> anchorSignList = new List<AnchorViewModel>();
                // Sorting by parsed X makes index 0 the leftmost anchor and index 1 the rightmost,
                // which all later steps and the written-back list rely on. int.Parse throws on a
                // coordinate string such as "12.5", and anchors with equal X keep their original
                // order because OrderBy is stable.
                var q = from sortItem in templateControlVm.AnchorSignList[0]
                        orderby int.Parse(sortItem.OriginalMarkPointX)
                        select sortItem;
                anchorSignList = new List<AnchorViewModel>(q);
                //将试卷样式图转为灰度图
                System.Drawing.Bitmap cvtGrayImage = SelfUnmanagedImage.ConvertToGray(templateControlVm.pageImageSource[0],true,false);
                //clone左侧定位点
                System.Drawing.Bitmap cloneBmp = cvtGrayImage.Clone
                                                    (new System.Drawing.Rectangle(int.Parse(anchorSignList[0].OriginalMarkPointX),
                                                                                    int.Parse(anchorSignList[0].OriginalMarkPointY),
                                                                                    int.Parse(anchorSignList[0].OriginalMarkPointWidth),
                                                                                    int.Parse(anchorSignList[0].OriginalMarkPointHeight)),
                                                    cvtGrayImage.PixelFormat);
                //对剪裁过的左侧定位点进行本身不能有效区域的判断
                AForge.Imaging.BlobCounter blobCounter = new AForge.Imaging.BlobCounter();
                // Blob filtering is switched on without changing the counter's size limits from
                // their constructed values. The same counter instance is reused for the right
                // anchor below.
                blobCounter.FilterBlobs = true;
                blobCounter.ProcessImage(cloneBmp);
                // The crop is disposed once it has been processed, and the counter's results are
                // read afterwards.
                cloneBmp.Dispose();
                AForge.Imaging.Blob[] blobs = blobCounter.GetObjectsInformation();
                // An empty blob result means the drawn left rectangle does not cover a detectable
                // mark. The grey page is released on this path because it would otherwise stay
                // undisposed.
                if (blobs == null || blobs.Count() == 0)
                {
                    cvtGrayImage.Dispose();
                    MessageBox.Show("第" + (examPage + 1) + "张试卷的正面左侧定位点位置错误");
                    return false;
                }
                //clone右侧定位点
                cloneBmp = cvtGrayImage.Clone
                                            (new System.Drawing.Rectangle(int.Parse(anchorSignList[1].OriginalMarkPointX),
                                                                            int.Parse(anchorSignList[1].OriginalMarkPointY),
                                                                            int.Parse(anchorSignList[1].OriginalMarkPointWidth),
                                                                            int.Parse(anchorSignList[1].OriginalMarkPointHeight)),
                                                            cvtGrayImage.PixelFormat);
                // The grey page is disposed here, after the right crop is taken, because no later
                // step reads from it.
                cvtGrayImage.Dispose();
                //对剪裁过的右侧定位点进行本身不能有效区域的判断
                blobCounter.ProcessImage(cloneBmp);
                cloneBmp.Dispose();
                blobs = blobCounter.GetObjectsInformation();
                if (blobs == null || blobs.Count() == 0)
                {
                    MessageBox.Show("第" + (examPage + 1) + "张试卷的正面右侧定位点位置错误");
                    return false;
                }

                //将Bitmap转为Image<Bgr, byte>，并提取原图左侧定位符内部区域
                int x1, y1, width1, height1;
                // Builds a window 50 pixels larger on every side, clamped to the image. For an
                // anchor at X=30, Y=20, 40 by 40 on a 1000-pixel-wide page, x1 = max(-20,0) = 0
                // and y1 = max(-30,0) = 0, giving a 140 by 140 window. Near the right edge, X=950
                // and W=40 give x1 = 900 and width1 = min(140, 100) = 100. The window is taken
                // from the original colour image, not the grey copy.
                x1 = Math.Max(int.Parse(anchorSignList[0].OriginalMarkPointX) - 50, 0);
                y1 = Math.Max(int.Parse(anchorSignList[0].OriginalMarkPointY) - 50, 0);
                width1 = Math.Min(int.Parse(anchorSignList[0].OriginalMarkPointWidth) + 100, templateControlVm.pageImageSource[0].Width - x1);
                height1 = Math.Min(int.Parse(anchorSignList[0].OriginalMarkPointHeight) + 100, templateControlVm.pageImageSource[0].Height - y1);
                System.Drawing.Bitmap anchorWindow = templateControlVm.pageImageSource[0].Clone(new System.Drawing.Rectangle(x1, y1, width1, height1), templateControlVm.pageImageSource[0].PixelFormat);
                Emgu.CV.Image<Bgr, byte> SrcBgrimage = new Emgu.CV.Image<Bgr, byte>(anchorWindow);
                Emgu.CV.Image<Gray, byte> SrcGrayimage = SrcBgrimage.Convert<Gray, byte>();
                // The inverted binary threshold turns pixels at or below 128 into 255 and brighter
                // ones into 0. This makes dark printed marks the foreground that FindContours
                // traces.
                Emgu.CV.Image<Gray, byte> EntyThresholdImg = SrcGrayimage.ThresholdBinaryInv(new Gray(128), new Gray(255));
                //左侧定位符在原始图像上的边框
                Contour<System.Drawing.Point> contourAnchorLeft = EntyThresholdImg.FindContours(CHAIN_APPROX_METHOD.CV_CHAIN_APPROX_SIMPLE, RETR_TYPE.CV_RETR_EXTERNAL);
                anchorWindow.Dispose();
                SrcBgrimage.Dispose();
                SrcGrayimage.Dispose();
                EntyThresholdImg.Dispose();
                // Clearing first guarantees the left contour sits at index 0 and the right one,
                // appended later, at index 1. The left check must therefore run before the right.
                templateControlVm.ContourList[0].Clear();
                templateControlVm.ContourList[0].Add(contourAnchorLeft);
                // Walks the sibling chain and keeps the largest-area contour at index 0. The head
                // stays there when no later sibling is larger.
                while (contourAnchorLeft != null && contourAnchorLeft.HNext != null)
                {
                    contourAnchorLeft = contourAnchorLeft.HNext;
                    if (templateControlVm.ContourList[0][0].Area < contourAnchorLeft.Area)
                    {
                        templateControlVm.ContourList[0][0] = contourAnchorLeft;
                    }
                }
                // A null or small largest contour fails. For example, an outline enclosing 12 by
                // 12 = 144 square units is below 180, while 14 by 14 = 196 passes. Areas are
                // measured in the window's pixels.
                if (templateControlVm.ContourList[0][0] == null || templateControlVm.ContourList[0][0].Area < 180)
                {
                    MessageBox.Show("第" + (examPage + 1) + "张试卷的正面左侧定位点特征信息不足，请更换定位点");
                    return false;
                }
                //将Bitmap转为Image<Bgr, byte>，并提取原图右侧定位符内部区域
                x1 = Math.Max(int.Parse(anchorSignList[1].OriginalMarkPointX) - 50, 0);
                y1 = Math.Max(int.Parse(anchorSignList[1].OriginalMarkPointY) - 50, 0);
                width1 = Math.Min(int.Parse(anchorSignList[1].OriginalMarkPointWidth) + 100, templateControlVm.pageImageSource[0].Width - x1);
                height1 = Math.Min(int.Parse(anchorSignList[1].OriginalMarkPointHeight) + 100, templateControlVm.pageImageSource[0].Height - y1);
                anchorWindow = templateControlVm.pageImageSource[0].Clone(new System.Drawing.Rectangle(x1, y1, width1, height1), templateControlVm.pageImageSource[0].PixelFormat);
                SrcBgrimage = new Emgu.CV.Image<Bgr, byte>(anchorWindow);
                SrcGrayimage = SrcBgrimage.Convert<Gray, byte>();
                EntyThresholdImg = SrcGrayimage.ThresholdBinaryInv(new Gray(128), new Gray(255));
                //右侧定位符在原始图像上的边框
                contourAnchorLeft = EntyThresholdImg.FindContours(CHAIN_APPROX_METHOD.CV_CHAIN_APPROX_SIMPLE, RETR_TYPE.CV_RETR_EXTERNAL);
                anchorWindow.Dispose();
                SrcBgrimage.Dispose();
                SrcGrayimage.Dispose();
                EntyThresholdImg.Dispose();
                // Appended after the left contour, so it occupies index 1, which the loop and size
                // test below index directly.
                templateControlVm.ContourList[0].Add(contourAnchorLeft);
                while (contourAnchorLeft != null && contourAnchorLeft.HNext != null)
                {
                    contourAnchorLeft = contourAnchorLeft.HNext;
                    if (templateControlVm.ContourList[0][1].Area < contourAnchorLeft.Area)
                    {
                        templateControlVm.ContourList[0][1] = contourAnchorLeft;
                    }
                }
                if (templateControlVm.ContourList[0][1] == null || templateControlVm.ContourList[0][1].Area < 180)
                {
                    MessageBox.Show("第" + (examPage + 1) + "张试卷的正面右侧定位点特征信息不足，请更换定位点");
                    return false;
                }
                // The X-sorted copy replaces the stored list only after both anchors pass, so a
                // failed check leaves the caller's order unchanged.
                templateControlVm.AnchorSignList[0] = new List<AnchorViewModel>(anchorSignList);
                return true;
            }
            else
            {
                // In auto mode any manually defined front anchor is an error. A null or empty list
                // passes without any image work.
                if (templateControlVm.AnchorSignList[0] != null && templateControlVm.AnchorSignList[0].Count > 0)
                {
                    MessageBox.Show("第" + (examPage + 1) + "张试卷正面在自动定位时定义了定位点");
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Checks the identification area on the front image of the page at examPage, using the
        /// same crop, blob and largest-contour steps as the anchor check. It stores the chosen
        /// contour in SignAreaContour. Unlike the anchor check, it runs regardless of the
        /// auto-anchor setting.
        /// </summary>
        private bool CheckSignArea(int examPage)
        {
            TemplateControlViewModel templateControlVm = TemplateControlVMList[examPage];
            if (templateControlVm == null)
            {
                MessageBox.Show("第" + (examPage + 1) + "张试卷的数据初始化失败");
                return false;
            }
            if (templateControlVm.pageImageSource[0] == null)
            {
                MessageBox.Show("第" + (examPage + 1) + "张试卷的正面图片未载入");
                return false;
            }
            // The area's rectangle comes from its Original* string fields. Each is parsed with
            // int.Parse, so a non-integer value throws instead of producing a message.
            SignAreaViewModel signAreaVm = templateControlVm.SignAreaSign;
            //将试卷样式图转为灰度图
            System.Drawing.Bitmap cvtGrayImage = SelfUnmanagedImage.ConvertToGray(templateControlVm.pageImageSource[0],true,false);
            //clone标识区区域
            System.Drawing.Bitmap cloneBmp = cvtGrayImage.Clone
                                                (new System.Drawing.Rectangle(int.Parse(signAreaVm.OriginalMarkPointX),
                                                                                int.Parse(signAreaVm.OriginalMarkPointY),
                                                                                int.Parse(signAreaVm.OriginalMarkPointWidth),
                                                                                int.Parse(signAreaVm.OriginalMarkPointHeight)),
                                                cvtGrayImage.PixelFormat);
            //对剪裁过的标识区进行本身不能有效区域的判断
            AForge.Imaging.BlobCounter blobCounter = new AForge.Imaging.BlobCounter();
            blobCounter.FilterBlobs = true;
            blobCounter.ProcessImage(cloneBmp);
            AForge.Imaging.Blob[] blobs = blobCounter.GetObjectsInformation();
            // No blob in the crop means the drawn identification rectangle does not cover a
            // detectable mark.
            if (blobs == null || blobs.Count() == 0)
            {
                MessageBox.Show("第" + (examPage + 1) + "张试卷的标识区位置错误");
                return false;
            }

            //将Bitmap转为Image<Bgr, byte>，并提取原图标识区内部区域
            int x1, y1, width1, height1;
            // The same clamped 50-pixel enlargement as for anchors. An area at X=10 gets x1 = 0,
            // and its width is capped by the page width minus x1.
            x1 = Math.Max(int.Parse(signAreaVm.OriginalMarkPointX) - 50, 0);
            y1 = Math.Max(int.Parse(signAreaVm.OriginalMarkPointY) - 50, 0);
            width1 = Math.Min(int.Parse(signAreaVm.OriginalMarkPointWidth) + 100, templateControlVm.pageImageSource[0].Width - x1);
            height1 = Math.Min(int.Parse(signAreaVm.OriginalMarkPointHeight) + 100, templateControlVm.pageImageSource[0].Height - y1);
            Emgu.CV.Image<Bgr, byte> SrcBgrimage = new Emgu.CV.Image<Bgr, byte>(templateControlVm.pageImageSource[0].Clone(new System.Drawing.Rectangle(x1, y1, width1, height1), templateControlVm.pageImageSource[0].PixelFormat));
            Emgu.CV.Image<Gray, byte> SrcGrayimage = SrcBgrimage.Convert<Gray, byte>();
            Emgu.CV.Image<Gray, byte> EntyThresholdImg = SrcGrayimage.ThresholdBinaryInv(new Gray(128), new Gray(255));
            //标识区在原始图像上的边框
            Contour<System.Drawing.Point> signAreaContour = EntyThresholdImg.FindContours(CHAIN_APPROX_METHOD.CV_CHAIN_APPROX_SIMPLE, RETR_TYPE.CV_RETR_EXTERNAL);
            // The chain head is stored first so the loop can compare every sibling against the
            // current largest. The stored value is overwritten even if the check later fails.
            templateControlVm.SignAreaContour = signAreaContour;
            while (signAreaContour != null && signAreaContour.HNext != null)
            {
                signAreaContour = signAreaContour.HNext;
                if (templateControlVm.SignAreaContour.Area < signAreaContour.Area)
                {
                    templateControlVm.SignAreaContour = signAreaContour;
                }
            }
            // The same 180-area floor as for anchors applies to the identification area's largest
            // contour.
            if (templateControlVm.SignAreaContour == null || templateControlVm.SignAreaContour.Area < 180)
            {
                MessageBox.Show("第" + (examPage + 1) + "张试卷的标识区特征信息不足，请更换定位点");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Validates admission-number marks for the view model bound as DataContext. The rules
        /// depend on whether the template has no admission number, uses bubble columns, or uses a
        /// barcode. On success in bubble mode it re-sorts AdmissionSignList left to right.
        /// </summary>
        private bool CheckAdmission()
        {
            TemplateControlViewModel templateControlVm = this.DataContext as TemplateControlViewModel;
            if (templateControlVm == null)
            {
                MessageBox.Show("数据初始化失败");
                return false;
            }
            // With no admission number, any defined admission mark is an error. Even with none
            // defined, the page whose ExamCurrentPageCount is exactly the string "1" is still
            // required to have one.
            if (templateControlVm.TemplateFile.IsNoAdmission)
            {
                if (templateControlVm.AdmissionSignList != null && templateControlVm.AdmissionSignList.Count != 0)
                {
                    MessageBox.Show("模板类型为不包含考号，但定义了考号标记");
                    return false;
                }
                else
                {
                    // This is an ordinal string comparison, so only "1" matches; a value such as
                    // "01" would not trigger this rule.
                    if (templateControlVm.TemplateFile.ExamCurrentPageCount == "1")
                    {
                        MessageBox.Show("第1张考卷必须定义考号");
                        return false;
                    }
                    return true;
                }
            }
            else
            {
                // When IsNotBarCode is set, the admission number is read from separate columns of
                // marks, and their count and geometry are checked.
                if (templateControlVm.TemplateFile.IsNotBarCode)
                {
                    // AdmissionNumCount is parsed as a double and only a lower bound is enforced.
                    // With a count of 8, seven columns fail while eight or nine pass on to the
                    // geometry tests.
                    if (templateControlVm.AdmissionSignList == null || templateControlVm.AdmissionSignList.Count < double.Parse(templateControlVm.TemplateFile.AdmissionNumCount))
                    {
                        if (templateControlVm.AdmissionSignList == null || templateControlVm.AdmissionSignList.Count == 0)
                        {
                            MessageBox.Show("准考证号未定义");
                            return false;
                        }
                        else
                        {
                            MessageBox.Show("准考证号数目错误");
                            return false;
                        }
                    }
                    else
                    {
                        // The first entry, in current list order before sorting, is the reference
                        // that every column's Y, width and height are compared against.
                        double firstAdmissionY = double.Parse(templateControlVm.AdmissionSignList[0].OriginalMarkPointY);
                        double firstAdmissionWidth = double.Parse(templateControlVm.AdmissionSignList[0].OriginalMarkPointWidth);
                        double firstAdmissionHeight = double.Parse(templateControlVm.AdmissionSignList[0].OriginalMarkPointHeight);
                        foreach (var admission in templateControlVm.AdmissionSignList)
                        {
                            // Every column must have exactly 10 sub-items. Nine or eleven fail,
                            // naming the column by its MarkPointName.
                            if (admission.AdmissionItemList.Count != 10)
                            {
                                MessageBox.Show(admission.MarkPointName + "的准考证号子项数目错误");
                                return false;
                            }
                            // Columns must line up within 8 units. With a reference Y of 200, a
                            // column at 208 passes but one at 209 fails. Width and height use the
                            // same tolerance below.
                            if (Math.Abs(double.Parse(admission.OriginalMarkPointY) - firstAdmissionY) > 8)
                            {
                                MessageBox.Show(admission.MarkPointName + "的位置错误");
                                return false;
                            }
                            if (Math.Abs(double.Parse(admission.OriginalMarkPointWidth) - firstAdmissionWidth) > 8)
                            {
                                MessageBox.Show(admission.MarkPointName + "的宽度错误");
                                return false;
                            }
                            if (Math.Abs(double.Parse(admission.OriginalMarkPointHeight) - firstAdmissionHeight) > 8)
                            {
                                MessageBox.Show(admission.MarkPointName + "的高度错误");
                                return false;
                            }
                        }
                        List<AdmissionViewModel> admissionList = new List<AdmissionViewModel>();
                        // Sorted by parsed X so the list runs left to right. Ties keep their prior
                        // order because OrderBy is stable.
                        var q = from item in templateControlVm.AdmissionSignList
                                orderby double.Parse(item.OriginalMarkPointX)
                                select item;
                        admissionList.AddRange(q);
                        // A new list replaces the stored one only after every column has passed.
                        templateControlVm.AdmissionSignList = new List<AdmissionViewModel>(admissionList);
                        return true;
                    }
                }
                else
                {
                    // In barcode mode exactly one admission area must exist. Zero or null gives
                    // the "not defined" message, and two or more give the count message.
                    if (templateControlVm.AdmissionSignList == null || templateControlVm.AdmissionSignList.Count != 1)
                    {
                        if (templateControlVm.AdmissionSignList == null || templateControlVm.AdmissionSignList.Count == 0)
                        {
                            MessageBox.Show("准考证号未定义");
                            return false;
                        }
                        else
                        {
                            MessageBox.Show("准考证条码区个数错误");
                            return false;
                        }
                    }
                    return true;
                }
            }
        }
        /// <summary>
        /// Applies the same admission rules to the view model at examPage in TemplateControlVMList
        /// instead of the DataContext. Messages carry the page number, except the page-1
        /// requirement message, which is worded as in the parameterless version.
        /// </summary>
        private bool CheckAdmission(int examPage)
        {
            TemplateControlViewModel templateControlVm = TemplateControlVMList[examPage];
            if (templateControlVm == null)
            {
                MessageBox.Show("第" + (examPage + 1) + "张试卷的数据初始化失败");
                return false;
            }
            // The same no-admission rules apply here, tied to this page's own TemplateFile
            // settings.
            if (templateControlVm.TemplateFile.IsNoAdmission)
            {
                if (templateControlVm.AdmissionSignList != null && templateControlVm.AdmissionSignList.Count != 0)
                {
                    MessageBox.Show("第" + (examPage + 1) + "张试卷的模板类型为不包含考号，但定义了考号标记");
                    return false;
                }
                else
                {
                    if (templateControlVm.TemplateFile.ExamCurrentPageCount == "1")
                    {
                        MessageBox.Show("第1张考卷必须定义考号");
                        return false;
                    }
                    return true;
                }
            }
            else
            {
                if (templateControlVm.TemplateFile.IsNotBarCode)
                {
                    // The same lower-bound count test applies. A null list and an empty list both
                    // give the "not defined" message for this page.
                    if (templateControlVm.AdmissionSignList == null || templateControlVm.AdmissionSignList.Count < double.Parse(templateControlVm.TemplateFile.AdmissionNumCount))
                    {
                        if (templateControlVm.AdmissionSignList == null || templateControlVm.AdmissionSignList.Count == 0)
                        {
                            MessageBox.Show("第" + (examPage + 1) + "张试卷的准考证号未定义");
                            return false;
                        }
                        else
                        {
                            MessageBox.Show("第" + (examPage + 1) + "张试卷的准考证号数目错误");
                            return false;
                        }
                    }
                    else
                    {
                        double firstAdmissionY = double.Parse(templateControlVm.AdmissionSignList[0].OriginalMarkPointY);
                        double firstAdmissionWidth = double.Parse(templateControlVm.AdmissionSignList[0].OriginalMarkPointWidth);
                        double firstAdmissionHeight = double.Parse(templateControlVm.AdmissionSignList[0].OriginalMarkPointHeight);
                        // Each column is checked for 10 sub-items and for Y, width and height
                        // within 8 of this page's first column.
                        foreach (var admission in templateControlVm.AdmissionSignList)
                        {
                            if (admission.AdmissionItemList.Count != 10)
                            {
                                MessageBox.Show("第" + (examPage + 1) + "张试卷的" + admission.MarkPointName + "的准考证号子项数目错误");
                                return false;
                            }
                            if (Math.Abs(double.Parse(admission.OriginalMarkPointY) - firstAdmissionY) > 8)
                            {
                                MessageBox.Show("第" + (examPage + 1) + "张试卷的" + admission.MarkPointName + "的位置错误");
                                return false;
                            }
                            if (Math.Abs(double.Parse(admission.OriginalMarkPointWidth) - firstAdmissionWidth) > 8)
                            {
                                MessageBox.Show("第" + (examPage + 1) + "张试卷的" + admission.MarkPointName + "的宽度错误");
                                return false;
                            }
                            if (Math.Abs(double.Parse(admission.OriginalMarkPointHeight) - firstAdmissionHeight) > 8)
                            {
                                MessageBox.Show("第" + (examPage + 1) + "张试卷的" + admission.MarkPointName + "的高度错误");
                                return false;
                            }
                        }
                        List<AdmissionViewModel> admissionList = new List<AdmissionViewModel>();
                        var q = from item in templateControlVm.AdmissionSignList
                                orderby double.Parse(item.OriginalMarkPointX)
                                select item;
                        admissionList.AddRange(q);
                        // Only this page's view model receives the X-sorted list.
                        templateControlVm.AdmissionSignList = new List<AdmissionViewModel>(admissionList);
                        return true;
                    }
                }
                else
                {
                    // Exactly one barcode area per page is required in barcode mode.
                    if (templateControlVm.AdmissionSignList == null || templateControlVm.AdmissionSignList.Count != 1)
                    {
                        if (templateControlVm.AdmissionSignList == null || templateControlVm.AdmissionSignList.Count == 0)
                        {
                            MessageBox.Show("第" + (examPage + 1) + "张试卷的准考证号未定义");
                            return false;
                        }
                        else
                        {
                            MessageBox.Show("第" + (examPage + 1) + "张试卷的准考证条码区个数错误");
                            return false;
                        }
                    }
                    return true;
                }
            }
        }
    }
}
