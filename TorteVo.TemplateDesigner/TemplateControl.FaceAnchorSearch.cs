/*
 * Searches the front page image of one exam sheet for dark rectangular marks to use as anchor
 * points. FindSpecialSignsFace first merges the stored rectangles of the admission area, the first
 * objective list and the first subjective list into one bounding box. It then scans up to four
 * strips of the page outside that box (left, right, above and below). Each strip is cropped,
 * converted to gray, inverse-thresholded and searched for outer contours, and contours that pass
 * size and CheckOverLay tests become anchor labels through LabelFactory. The page's anchor list is
 * cleared first, and the contours are stored in ContourList[0] only when at least three are found.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using GalaSoft.MvvmLight.Messaging;
using TorteVo.Core;
using TorteVo.Core.ViewModel;
using TorteVo.TemplateDesigner.ViewModel;
using Point = System.Drawing.Point;

namespace TorteVo.TemplateDesigner
{
    public partial class TemplateControl : UserControl
    {
        #region mark points positioning
        /// <summary>
        /// Returns true when three or more candidate marks were found and recorded for page 0 of
        /// the sheet at examPage. Returns false after showing a message box when the sheet's view
        /// model is null, when no area rectangles exist, or when too few marks are found. Anchor
        /// labels created before a false return are not removed here.
        /// </summary>
        private bool FindSpecialSignsFace(int examPage)
        {
            // examPage indexes TemplateControlVMList directly, so it must lie inside that list's
            // range; only a null entry is handled.
            var tcViewModel = TemplateControlVMList[examPage];
            if (tcViewModel == null)
            {
                // The message shows the one-based sheet number, so examPage 0 is shown as 1.
                MessageBox.Show("第" + (examPage + 1) + "张试卷的数据初始化失败");
                return false;
            }

            //记录下特殊mask的边界，降低角点误差
            int specialMasksX = Int32.MaxValue;
            // The X/Y pair starts at the extreme int values so that the first rectangle read
            // replaces both ends. With no rectangles at all, X2 stays below X, and the check after
            // the loops relies on that.
            int specialMasksX2 = Int32.MinValue;
            int specialMasksY = Int32.MaxValue;
            int specialMasksY2 = Int32.MinValue;
            // Each area stores its position and size as strings. Int32.Parse throws on an empty or
            // non-numeric value, and such an exception leaves this method at once. Example: X
            // "100" and width "40" extend the right edge to at least 140.
            foreach (AdmissionViewModel markPoint in tcViewModel.AdmissionSignList)
            {
                int pointX = Int32.Parse(markPoint.OriginalMarkPointX);
                int pointWidth = Int32.Parse(markPoint.OriginalMarkPointWidth);
                int pointY = Int32.Parse(markPoint.OriginalMarkPointY);
                int pointHeight = Int32.Parse(markPoint.OriginalMarkPointHeight);
                if (specialMasksX > pointX)
                {
                    specialMasksX = pointX;
                }
                if (specialMasksX2 < pointX + pointWidth)
                {
                    specialMasksX2 = pointX + pointWidth;
                }
                if (specialMasksY > pointY)
                {
                    specialMasksY = pointY;
                }
                if (specialMasksY2 < pointY + pointHeight)
                {
                    specialMasksY2 = pointY + pointHeight;
                }
            }
            // Only the first entry of ObjectSignList is read, so objective areas in other entries
            // do not widen the box. This loop applies the same min/max rule as the admission loop.
            foreach (ObjectViewModel markPoint in tcViewModel.ObjectSignList[0])
            {
                int pointX = Int32.Parse(markPoint.OriginalMarkPointX);
                int pointWidth = Int32.Parse(markPoint.OriginalMarkPointWidth);
                int pointY = Int32.Parse(markPoint.OriginalMarkPointY);
                int pointHeight = Int32.Parse(markPoint.OriginalMarkPointHeight);
                if (specialMasksX > pointX)
                {
                    specialMasksX = pointX;
                }
                if (specialMasksX2 < pointX + pointWidth)
                {
                    specialMasksX2 = pointX + pointWidth;
                }
                if (specialMasksY > pointY)
                {
                    specialMasksY = pointY;
                }
                if (specialMasksY2 < pointY + pointHeight)
                {
                    specialMasksY2 = pointY + pointHeight;
                }
            }
            // Like the objective loop, this reads only SubjectSignList[0]. After this loop the box
            // spans from (specialMasksX, specialMasksY) to (specialMasksX2, specialMasksY2) in
            // page pixels.
            foreach (SubjectViewModel markPoint in tcViewModel.SubjectSignList[0])
            {
                int pointX = Int32.Parse(markPoint.OriginalMarkPointX);
                int pointWidth = Int32.Parse(markPoint.OriginalMarkPointWidth);
                int pointY = Int32.Parse(markPoint.OriginalMarkPointY);
                int pointHeight = Int32.Parse(markPoint.OriginalMarkPointHeight);
                if (specialMasksX > pointX)
                {
                    specialMasksX = pointX;
                }
                if (specialMasksX2 < pointX + pointWidth)
                {
                    specialMasksX2 = pointX + pointWidth;
                }
                if (specialMasksY > pointY)
                {
                    specialMasksY = pointY;
                }
                if (specialMasksY2 < pointY + pointHeight)
                {
                    specialMasksY2 = pointY + pointHeight;
                }
            }

            // Without an admission, objective or subjective area there is no box to search around.
            if (specialMasksX2 < specialMasksX)
            {
                // The same text is shown when too few marks are found at the end, so both failures
                // look alike to the user.
                MessageBox.Show("第" + (examPage + 1) + "张试卷正面信息不足，请尝试手动定位");
                return false;
            }
            // pointList collects the accepted contours from every strip. Their points stay
            // relative to the strip they were found in, not to the page; only the label view
            // models receive page coordinates.
            List<Contour<Point>> pointList = new List<Contour<Point>>();
            // Clearing before the search means anchors from an earlier search of this sheet are
            // gone even if this search later fails.
            tcViewModel.AnchorSignList[0].Clear();

            // left part
            int startx = 0;
            int starty = 0;
            int roiW = 1;
            int roiH = 1;
            // CurrentPage is set to 0 before any label is made, since every search below works on
            // pageImageSource[0] and CreatLabel receives tcViewModel.
            tcViewModel.CurrentPage = 0;
            // The left strip is searched only when the box starts more than 50 pixels from the
            // left edge, which leaves at least one pixel of width after the 50-pixel margin.
            if (specialMasksX > 50)
            {
                startx = 50;
                starty = 20;
                // Example: box left at 300 gives a strip from x 50 to x 300, width 250.
                roiW = specialMasksX - startx;
                // The strip skips 20 pixels at the top and 20 at the bottom. For a page 2000 high,
                // the crop is rows 20 to 1980.
                roiH = tcViewModel.pageImageSource[0].Height - 40;
                // Clone copies the rectangle into a new Bitmap with the source pixel format. The
                // Emgu image, gray image and binary image are then derived from that copy.
                Bitmap bitmapInRoi = tcViewModel.pageImageSource[0].Clone(new System.Drawing.Rectangle(startx, starty, roiW, roiH), tcViewModel.pageImageSource[0].PixelFormat);
                Image<Bgr, byte> imageInRoi = new Image<Bgr, byte>(bitmapInRoi);

                Image<Gray, byte> grayImage = imageInRoi.Convert<Gray, byte>();
                // ThresholdBinaryInv turns pixels above 128 to 0 and the rest to 255, so dark
                // print becomes white foreground for FindContours.
                Image<Gray, byte> binaryWhiteImage = grayImage.ThresholdBinaryInv(new Gray(128), new Gray(255));
                // CV_RETR_EXTERNAL keeps only outermost contours, so holes or marks inside a
                // larger dark shape are not reported. The result is the head of a chain linked by
                // HNext, or null when the strip has no foreground.
                Contour<Point> markPointTemp = binaryWhiteImage.FindContours(CHAIN_APPROX_METHOD.CV_CHAIN_APPROX_SIMPLE, RETR_TYPE.CV_RETR_EXTERNAL);
                // All four images are disposed as soon as the contours are found; later code reads
                // only the returned contours.
                bitmapInRoi.Dispose();
                imageInRoi.Dispose();
                grayImage.Dispose();
                binaryWhiteImage.Dispose();
                if (markPointTemp != null)
                {
                    // Acceptance needs a bounding width over 25, a bounding height over 15, a true
                    // CheckOverLay result and a contour area over 20 pixels. Example: a filled 30
                    // by 20 block passes, while a 30 by 2 line fails on height.
                    if (markPointTemp.BoundingRectangle.Width > 25)
                    {
                        // CheckOverLay is given the page's anchor list, the contour and the strip
                        // offset. It is called only after width and height pass, and area is
                        // tested only when it returns true.
                        if (markPointTemp.BoundingRectangle.Height > 15
                            && CheckOverLay(tcViewModel.AnchorSignList[0], markPointTemp, startx, starty)
                            && markPointTemp.Area > 20)
                        {
                            pointList.Add(markPointTemp);
                            // The mark type is set to anchor before each CreatLabel call, which
                            // receives tcViewModel. The label starts at (0,0), and its view model
                            // is positioned below.
                            tcViewModel.CurrentMarkPointType = TemplateControlViewModel.MarkPointType.AnchorPoint;
                            var redLabel = LabelFactory.CreatLabel(tcViewModel, TemplateControlVMList, new System.Windows.Point());
                            var vm = redLabel.DataContext as AnchorViewModel;
                            // Adding the strip origin turns strip coordinates into page
                            // coordinates. Example: a mark at x 12 in the left strip lands at page
                            // x 62.
                            vm.MarkPointX = (markPointTemp.BoundingRectangle.X + startx).ToString();
                            vm.MarkPointY = (markPointTemp.BoundingRectangle.Y + starty).ToString();
                            vm.MarkPointWidth = markPointTemp.BoundingRectangle.Width.ToString();
                            vm.MarkPointHeight = markPointTemp.BoundingRectangle.Height.ToString();
                        }
                    }

                    // The head contour is checked above; this loop walks the rest of the HNext
                    // chain with the same test. When it ends, markPointTemp refers to the last
                    // contour in the chain.
                    while (markPointTemp.HNext != null)
                    {
                        markPointTemp = markPointTemp.HNext;
                        if (markPointTemp.BoundingRectangle.Width > 25)
                        {
                            if (markPointTemp.BoundingRectangle.Height > 15
                                && CheckOverLay(tcViewModel.AnchorSignList[0], markPointTemp, startx, starty)
                                && markPointTemp.Area > 20)
                            {
                                pointList.Add(markPointTemp);
                                tcViewModel.CurrentMarkPointType = TemplateControlViewModel.MarkPointType.AnchorPoint;
                                var redLabel = LabelFactory.CreatLabel(tcViewModel, TemplateControlVMList, new System.Windows.Point());
                                var vm = redLabel.DataContext as AnchorViewModel;
                                vm.MarkPointX = (markPointTemp.BoundingRectangle.X + startx).ToString();
                                vm.MarkPointY = (markPointTemp.BoundingRectangle.Y + starty).ToString();
                                vm.MarkPointWidth = markPointTemp.BoundingRectangle.Width.ToString();
                                vm.MarkPointHeight = markPointTemp.BoundingRectangle.Height.ToString();
                            }
                        }
                    }
                }
            }

            // right part
            if (specialMasksX2 < tcViewModel.pageImageSource[0].Width - 50)
            {
                // The right strip begins at the right edge of the box and stops 50 pixels short of
                // the page edge. It is skipped when the box already reaches into that margin.
                startx = specialMasksX2;
                starty = 20;
                // Example: page width 1600 and box right edge 1300 give a strip from x 1300 to x
                // 1550, width 250, using the same 20-pixel top and bottom trims as the left strip.
                roiW = tcViewModel.pageImageSource[0].Width - 50 - specialMasksX2;
                roiH = tcViewModel.pageImageSource[0].Height - 40;
                Bitmap bitmapInRoi = tcViewModel.pageImageSource[0].Clone(new System.Drawing.Rectangle(startx, starty, roiW, roiH), tcViewModel.pageImageSource[0].PixelFormat);
                Image<Bgr, byte> imageInRoi = new Image<Bgr, byte>(bitmapInRoi);

                Image<Gray, byte> grayImage = imageInRoi.Convert<Gray, byte>();
                Image<Gray, byte> binaryWhiteImage = grayImage.ThresholdBinaryInv(new Gray(128), new Gray(255));
                Contour<Point> markPointTemp = binaryWhiteImage.FindContours(CHAIN_APPROX_METHOD.CV_CHAIN_APPROX_SIMPLE, RETR_TYPE.CV_RETR_EXTERNAL);
                bitmapInRoi.Dispose();
                imageInRoi.Dispose();
                grayImage.Dispose();
                binaryWhiteImage.Dispose();
                if (markPointTemp != null)
                {
                    if (markPointTemp.BoundingRectangle.Width > 25)
                    {
                        if (markPointTemp.BoundingRectangle.Height > 15
                            && CheckOverLay(tcViewModel.AnchorSignList[0], markPointTemp, startx, starty)
                            && markPointTemp.Area > 20)
                        {
                            pointList.Add(markPointTemp);
                            tcViewModel.CurrentMarkPointType = TemplateControlViewModel.MarkPointType.AnchorPoint;
                            var redLabel = LabelFactory.CreatLabel(tcViewModel, TemplateControlVMList, new System.Windows.Point());
                            var vm = redLabel.DataContext as AnchorViewModel;
                            vm.MarkPointX = (markPointTemp.BoundingRectangle.X + startx).ToString();
                            vm.MarkPointY = (markPointTemp.BoundingRectangle.Y + starty).ToString();
                            vm.MarkPointWidth = markPointTemp.BoundingRectangle.Width.ToString();
                            vm.MarkPointHeight = markPointTemp.BoundingRectangle.Height.ToString();
                        }
                    }

                    while (markPointTemp.HNext != null)
                    {
                        markPointTemp = markPointTemp.HNext;
                        if (markPointTemp.BoundingRectangle.Width > 25)
                        {
                            if (markPointTemp.BoundingRectangle.Height > 15
                                && CheckOverLay(tcViewModel.AnchorSignList[0], markPointTemp, startx, starty)
                                && markPointTemp.Area > 20)
                            {
                                pointList.Add(markPointTemp);
                                tcViewModel.CurrentMarkPointType = TemplateControlViewModel.MarkPointType.AnchorPoint;
                                var redLabel = LabelFactory.CreatLabel(tcViewModel, TemplateControlVMList, new System.Windows.Point());
                                var vm = redLabel.DataContext as AnchorViewModel;
                                vm.MarkPointX = (markPointTemp.BoundingRectangle.X + startx).ToString();
                                vm.MarkPointY = (markPointTemp.BoundingRectangle.Y + starty).ToString();
                                vm.MarkPointWidth = markPointTemp.BoundingRectangle.Width.ToString();
                                vm.MarkPointHeight = markPointTemp.BoundingRectangle.Height.ToString();
                            }
                        }
                    }
                }
            }

            // upper part
            if (specialMasksY > 20)
            {
                // The upper strip covers the full width except 50 pixels on each side, so its ends
                // overlap the left and right strips. A mark in a corner can therefore come up in
                // two strips; CheckOverLay is the only test applied to such a repeat.
                startx = 50;
                starty = 20;
                roiW = tcViewModel.pageImageSource[0].Width - 100;
                // The strip runs from y 20 to 100 pixels below the top of the box, so it reaches
                // into the box area. Example: box top 200 gives height 280 (rows 20 to 300), and
                // the Math.Min caps the bottom at the page height.
                roiH = Math.Min(specialMasksY - starty + 100, tcViewModel.pageImageSource[0].Height - starty);
                Bitmap bitmapInRoi2 = tcViewModel.pageImageSource[0].Clone(new System.Drawing.Rectangle(startx, starty, roiW, roiH), tcViewModel.pageImageSource[0].PixelFormat);
                Image<Bgr, byte> imageInRoi2 = new Image<Bgr, byte>(bitmapInRoi2);

                Image<Gray, byte> grayImage2 = imageInRoi2.Convert<Gray, byte>();
                Image<Gray, byte> binaryWhiteImage2 = grayImage2.ThresholdBinaryInv(new Gray(128), new Gray(255));
                Contour<Point> markPointTemp2 = binaryWhiteImage2.FindContours(CHAIN_APPROX_METHOD.CV_CHAIN_APPROX_SIMPLE, RETR_TYPE.CV_RETR_EXTERNAL);
                bitmapInRoi2.Dispose();
                imageInRoi2.Dispose();
                grayImage2.Dispose();
                binaryWhiteImage2.Dispose();
                if (markPointTemp2 != null)
                {
                    if (markPointTemp2.BoundingRectangle.Width > 25)
                    {
                        if (markPointTemp2.BoundingRectangle.Height > 15
                            && CheckOverLay(tcViewModel.AnchorSignList[0], markPointTemp2, startx, starty)
                            && markPointTemp2.Area > 20)
                        {
                            pointList.Add(markPointTemp2);
                            tcViewModel.CurrentMarkPointType = TemplateControlViewModel.MarkPointType.AnchorPoint;
                            Label redLabel = LabelFactory.CreatLabel(tcViewModel, TemplateControlVMList, new System.Windows.Point());
                            AnchorViewModel vm = redLabel.DataContext as AnchorViewModel;
                            vm.MarkPointX = (markPointTemp2.BoundingRectangle.X + startx).ToString();
                            vm.MarkPointY = (markPointTemp2.BoundingRectangle.Y + starty).ToString();
                            vm.MarkPointWidth = markPointTemp2.BoundingRectangle.Width.ToString();
                            vm.MarkPointHeight = markPointTemp2.BoundingRectangle.Height.ToString();
                        }
                    }

                    while (markPointTemp2.HNext != null)
                    {
                        markPointTemp2 = markPointTemp2.HNext;
                        if (markPointTemp2.BoundingRectangle.Width > 25)
                        {
                            if (markPointTemp2.BoundingRectangle.Height > 15
                                && CheckOverLay(tcViewModel.AnchorSignList[0], markPointTemp2, startx, starty)
                                && markPointTemp2.Area > 20)
                            {
                                pointList.Add(markPointTemp2);
                                tcViewModel.CurrentMarkPointType = TemplateControlViewModel.MarkPointType.AnchorPoint;
                                Label redLabel = LabelFactory.CreatLabel(tcViewModel, TemplateControlVMList, new System.Windows.Point());
                                AnchorViewModel vm = redLabel.DataContext as AnchorViewModel;
                                vm.MarkPointX = (markPointTemp2.BoundingRectangle.X + startx).ToString();
                                vm.MarkPointY = (markPointTemp2.BoundingRectangle.Y + starty).ToString();
                                vm.MarkPointWidth = markPointTemp2.BoundingRectangle.Width.ToString();
                                vm.MarkPointHeight = markPointTemp2.BoundingRectangle.Height.ToString();
                            }
                        }
                    }
                }
            }

            // lower part
            if (specialMasksY2 < tcViewModel.pageImageSource[0].Height - 20)
            {
                startx = 50;
                // The lower strip starts at the bottom edge of the box and ends 20 pixels above
                // the page bottom. Unlike the upper strip, it does not reach into the box.
                starty = specialMasksY2;
                roiW = tcViewModel.pageImageSource[0].Width - 100;
                // Example: page height 2000 and box bottom 1800 give height 180 (rows 1800 to
                // 1980). The guard above keeps this value at one or more.
                roiH = tcViewModel.pageImageSource[0].Height - 20 - specialMasksY2;
                Bitmap bitmapInRoi2 = tcViewModel.pageImageSource[0].Clone(new System.Drawing.Rectangle(startx, starty, roiW, roiH), tcViewModel.pageImageSource[0].PixelFormat);
                Image<Bgr, byte> imageInRoi2 = new Image<Bgr, byte>(bitmapInRoi2);

                Image<Gray, byte> grayImage2 = imageInRoi2.Convert<Gray, byte>();
                Image<Gray, byte> binaryWhiteImage2 = grayImage2.ThresholdBinaryInv(new Gray(128), new Gray(255));
                Contour<Point> markPointTemp2 = binaryWhiteImage2.FindContours(CHAIN_APPROX_METHOD.CV_CHAIN_APPROX_SIMPLE, RETR_TYPE.CV_RETR_EXTERNAL);
                bitmapInRoi2.Dispose();
                imageInRoi2.Dispose();
                grayImage2.Dispose();
                binaryWhiteImage2.Dispose();
                if (markPointTemp2 != null)
                {
                    if (markPointTemp2.BoundingRectangle.Width > 25)
                    {
                        if (markPointTemp2.BoundingRectangle.Height > 15
                            && CheckOverLay(tcViewModel.AnchorSignList[0], markPointTemp2, startx, starty)
                            && markPointTemp2.Area > 20)
                        {
                            pointList.Add(markPointTemp2);
                            tcViewModel.CurrentMarkPointType = TemplateControlViewModel.MarkPointType.AnchorPoint;
                            Label redLabel = LabelFactory.CreatLabel(tcViewModel, TemplateControlVMList, new System.Windows.Point());
                            AnchorViewModel vm = redLabel.DataContext as AnchorViewModel;
                            vm.MarkPointX = (markPointTemp2.BoundingRectangle.X + startx).ToString();
                            vm.MarkPointY = (markPointTemp2.BoundingRectangle.Y + starty).ToString();
                            vm.MarkPointWidth = markPointTemp2.BoundingRectangle.Width.ToString();
                            vm.MarkPointHeight = markPointTemp2.BoundingRectangle.Height.ToString();
                        }
                    }

                    // Same chain walk and acceptance rule as the other strips; offsets now use
                    // starty set to the box bottom.
                    while (markPointTemp2.HNext != null)
                    {
                        markPointTemp2 = markPointTemp2.HNext;
                        if (markPointTemp2.BoundingRectangle.Width > 25)
                        {
                            if (markPointTemp2.BoundingRectangle.Height > 15
                                && CheckOverLay(tcViewModel.AnchorSignList[0], markPointTemp2, startx, starty)
                                && markPointTemp2.Area > 20)
                            {
                                pointList.Add(markPointTemp2);
                                tcViewModel.CurrentMarkPointType = TemplateControlViewModel.MarkPointType.AnchorPoint;
                                Label redLabel = LabelFactory.CreatLabel(tcViewModel, TemplateControlVMList, new System.Windows.Point());
                                AnchorViewModel vm = redLabel.DataContext as AnchorViewModel;
                                vm.MarkPointX = (markPointTemp2.BoundingRectangle.X + startx).ToString();
                                vm.MarkPointY = (markPointTemp2.BoundingRectangle.Y + starty).ToString();
                                vm.MarkPointWidth = markPointTemp2.BoundingRectangle.Width.ToString();
                                vm.MarkPointHeight = markPointTemp2.BoundingRectangle.Height.ToString();
                            }
                        }
                    }
                }
            }

            // Every accepted contour across the four strips is counted here. Fewer than three
            // leaves any labels already created in place and does not touch ContourList.
            if (pointList.Count < 3)
            {
                MessageBox.Show("第" + (examPage + 1) + "张试卷正面信息不足，请尝试手动定位");
                return false;
            }
            // The list replaces whatever ContourList[0] held before, keeping strip-relative
            // coordinates in the order left, right, upper, lower.
            tcViewModel.ContourList[0] = pointList;
            return true;
        }
        #endregion
    }
}
