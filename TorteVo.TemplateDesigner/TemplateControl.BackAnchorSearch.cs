/*
 * Searches the back side (page index 1) of one exam sheet's template image for anchor marks that
 * lie outside the box enclosing its object and subject marks. It builds that box from the marks'
 * stored original coordinates. It then cuts up to four strips (left, right, top, bottom) between
 * the box and a page margin, binarizes each strip, and walks its contour list. Each contour that
 * passes the size, area and CheckOverLay tests becomes an anchor label made through LabelFactory,
 * with its position shifted back into page coordinates. With two or more anchors the contours are
 * stored in ContourList[1]; otherwise the user may switch to virtual positioning, a choice
 * recorded on this sheet and on the first sheet's template file.
 */
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using TorteVo.Core.ViewModel;
using TorteVo.TemplateDesigner.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace TorteVo.TemplateDesigner
{
    public partial class TemplateControl : UserControl
    {
        //寻找背面按钮定点
        bool FindSpecialSignsBack(int examPage)
        {
            // examPage indexes TemplateControlVMList directly and is zero-based, which is why the
            // messages show examPage + 1 as the sheet number. A null entry ends the search with
            // false before any state is touched.
            TemplateControlViewModel currentTemplate = TemplateControlVMList[examPage];
            if (currentTemplate == null)
            {
                MessageBox.Show("第" + (examPage + 1) + "张试卷的数据初始化失败");
                return false;
            }
            // The min values start at Int32.MaxValue and the max values at Int32.MinValue, so the
            // first mark always replaces them. If both mark lists are empty, maxX stays below
            // minX, and the check further down relies on that.
            int minX, maxX, minY, maxY, markX, markY, markWidth, markHeight;
            minX = Int32.MaxValue;
            maxX = Int32.MinValue;
            minY = Int32.MaxValue;
            maxY = Int32.MinValue;
            // Index 1 of each per-page list is the back side. Coordinates are kept as strings and
            // parsed with Int32.Parse, so a non-numeric value throws FormatException here. Each
            // mark widens the box to its right edge x+width and its bottom edge y+height. Example:
            // marks at x=120 width 40 and x=300 width 60 give minX 120 and maxX 360.
            foreach (var item in currentTemplate.ObjectSignList[1])
            {
                markX = Int32.Parse(item.OriginalMarkPointX);
                markWidth = Int32.Parse(item.OriginalMarkPointWidth);
                markY = Int32.Parse(item.OriginalMarkPointY);
                markHeight = Int32.Parse(item.OriginalMarkPointHeight);
                if (minX > markX)
                    minX = markX;
                if (maxX < markX + markWidth)
                    maxX = markX + markWidth;
                if (minY > markY)
                    minY = markY;
                if (maxY < markY + markHeight)
                    maxY = markY + markHeight;
            }
            // Subject marks widen the same box as the object marks, so the strips below avoid both
            // kinds at once.
            foreach (var item in currentTemplate.SubjectSignList[1])
            {
                markX = Int32.Parse(item.OriginalMarkPointX);
                markWidth = Int32.Parse(item.OriginalMarkPointWidth);
                markY = Int32.Parse(item.OriginalMarkPointY);
                markHeight = Int32.Parse(item.OriginalMarkPointHeight);
                if (minX > markX)
                    minX = markX;
                if (maxX < markX + markWidth)
                    maxX = markX + markWidth;
                if (minY > markY)
                    minY = markY;
                if (maxY < markY + markHeight)
                    maxY = markY + markHeight;
            }
            // Without an object or subject mark there is no box to search around.
            if (maxX < minX)
            {
                MessageBox.Show("第" + (examPage + 1) + "张试卷背面信息不足，请尝试手动定位");
                return false;
            }
            //判断边角定点周围是否存在密集点阵
            //左边是否存在定点
            List<Contour<System.Drawing.Point>> anchorContourList = new List<Contour<System.Drawing.Point>>();
            // Earlier back-side anchors are cleared before the search, so the list that
            // CheckOverLay receives starts empty on every run.
            currentTemplate.AnchorSignList[1].Clear();
            int startX = 0, startY = 0, roiWidth = 1, roiHeight = 1;
            // CreatLabel below receives currentTemplate, so its CurrentPage is set to the back
            // side, and its CurrentMarkPointType to AnchorPoint, before any label is made.
            currentTemplate.CurrentPage = 1;
            // The left strip is searched only when the box starts more than 50 px from the left
            // edge. It runs from x=50 to minX and from y=20 to height-20. Example: minX 120 on a
            // page 1000 px tall gives the rectangle (50, 20, 70, 960).
            if (minX > 50)
            {
                startX = 50;
                startY = 20;
                roiWidth = minX - startX;
                roiHeight = currentTemplate.pageImageSource[1].Height - 40;
                // Clone copies only the strip and keeps the source pixel format. After conversion
                // to gray, the inverse binary threshold at 128 turns dark ink into 255 and light
                // paper into 0, so contours trace the printed marks. CV_RETR_LIST returns every
                // contour in a flat sequence linked through HNext, with no parent or child
                // structure.
                System.Drawing.Bitmap stripImage = currentTemplate.pageImageSource[1].Clone(new System.Drawing.Rectangle(startX, startY, roiWidth, roiHeight), currentTemplate.pageImageSource[1].PixelFormat);
                Image<Bgr, Byte> imgOffset = new Image<Bgr, byte>(stripImage);
                Image<Gray, Byte> gray = imgOffset.Convert<Gray, Byte>();
                Image<Gray, Byte> threshImg = gray.ThresholdBinaryInv(new Gray(128), new Gray(255));
                Contour<System.Drawing.Point> contoursWithoutHole = threshImg.FindContours(CHAIN_APPROX_METHOD.CV_CHAIN_APPROX_SIMPLE, RETR_TYPE.CV_RETR_LIST);
                stripImage.Dispose();
                imgOffset.Dispose();
                gray.Dispose();
                threshImg.Dispose();
                // A null result means the strip held no ink at all. Otherwise the first contour is
                // tested here and the rest in the loop that follows.
                if (contoursWithoutHole != null)
                {
                    // A contour is kept only if its bounding box is wider than 25 and taller than
                    // 15, CheckOverLay returns true when given the current back anchors and the
                    // strip offset, and its area exceeds 20. A thin line or a small speck fails
                    // the first tests.
                    if (contoursWithoutHole.BoundingRectangle.Width > 25)
                    {
                        if (contoursWithoutHole.BoundingRectangle.Height > 15)
                        {
                            if (CheckOverLay(currentTemplate.AnchorSignList[1], contoursWithoutHole, startX, startY))
                            {
                                if (contoursWithoutHole.Area > 20)
                                {
                                    anchorContourList.Add(contoursWithoutHole);
                                    currentTemplate.CurrentMarkPointType = TemplateControlViewModel.MarkPointType.AnchorPoint;
                                    // The new label's DataContext is read with 'as', so anything
                                    // other than an AnchorViewModel gives null here.
                                    Label lbl = LabelFactory.CreatLabel(currentTemplate, TemplateControlVMList, new System.Windows.Point());
                                    AnchorViewModel anchorPoint = lbl.DataContext as AnchorViewModel;
                                    // Bounding rectangle coordinates are relative to the strip, so
                                    // startX and startY are added back to place the anchor on the
                                    // page; width and height need no shift. Example: a contour at
                                    // (10, 400) in the left strip becomes (60, 420).
                                    anchorPoint.MarkPointX = (contoursWithoutHole.BoundingRectangle.X + startX).ToString();
                                    anchorPoint.MarkPointY = (contoursWithoutHole.BoundingRectangle.Y + startY).ToString();
                                    anchorPoint.MarkPointWidth = contoursWithoutHole.BoundingRectangle.Width.ToString();
                                    anchorPoint.MarkPointHeight = contoursWithoutHole.BoundingRectangle.Height.ToString();
                                }
                            }
                        }
                    }
                    // The loop moves to the next contour before testing it, because the head of
                    // the sequence was already handled above. It stops when HNext is null.
                    while (contoursWithoutHole.HNext != null)
                    {
                        contoursWithoutHole = contoursWithoutHole.HNext;
                        if (contoursWithoutHole.BoundingRectangle.Width > 25)
                        {
                            if (contoursWithoutHole.BoundingRectangle.Height > 15)
                            {
                                if (CheckOverLay(currentTemplate.AnchorSignList[1], contoursWithoutHole, startX, startY))
                                {
                                    if (contoursWithoutHole.Area > 20)
                                    {
                                        anchorContourList.Add(contoursWithoutHole);
                                        currentTemplate.CurrentMarkPointType = TemplateControlViewModel.MarkPointType.AnchorPoint;
                                        Label lbl = LabelFactory.CreatLabel(currentTemplate, TemplateControlVMList, new System.Windows.Point());
                                        AnchorViewModel anchorPoint = lbl.DataContext as AnchorViewModel;
                                        anchorPoint.MarkPointX = (contoursWithoutHole.BoundingRectangle.X + startX).ToString();
                                        anchorPoint.MarkPointY = (contoursWithoutHole.BoundingRectangle.Y + startY).ToString();
                                        anchorPoint.MarkPointWidth = contoursWithoutHole.BoundingRectangle.Width.ToString();
                                        anchorPoint.MarkPointHeight = contoursWithoutHole.BoundingRectangle.Height.ToString();
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //右边是否存在定点
            if (maxX < currentTemplate.pageImageSource[1].Width - 50)
            {
                // The right strip is searched only when the box ends more than 50 px before the
                // right edge. It runs from maxX to width-50. Example: width 800 and maxX 700 give
                // the rectangle (700, 20, 50, height-40).
                startX = maxX;
                startY = 20;
                roiWidth = currentTemplate.pageImageSource[1].Width - 50 - maxX;
                roiHeight = currentTemplate.pageImageSource[1].Height - 40;
                System.Drawing.Bitmap stripImage = currentTemplate.pageImageSource[1].Clone(new System.Drawing.Rectangle(startX, startY, roiWidth, roiHeight), currentTemplate.pageImageSource[1].PixelFormat);
                Image<Bgr, Byte> imgOffset = new Image<Bgr, byte>(stripImage);
                Image<Gray, Byte> gray = imgOffset.Convert<Gray, Byte>();
                Image<Gray, Byte> threshImg = gray.ThresholdBinaryInv(new Gray(128), new Gray(255));
                Contour<System.Drawing.Point> contoursWithoutHole = threshImg.FindContours(CHAIN_APPROX_METHOD.CV_CHAIN_APPROX_SIMPLE, RETR_TYPE.CV_RETR_LIST);
                stripImage.Dispose();
                imgOffset.Dispose();
                gray.Dispose();
                threshImg.Dispose();
                if (contoursWithoutHole != null)
                {
                    // This is the same filter chain as the left strip, written as nested ifs
                    // without braces. The offset startX is now maxX, so page positions come out as
                    // maxX plus the contour's x.
                    if (contoursWithoutHole.BoundingRectangle.Width > 25)
                        if (contoursWithoutHole.BoundingRectangle.Height > 15)
                            if (CheckOverLay(currentTemplate.AnchorSignList[1], contoursWithoutHole, startX, startY))
                                if (contoursWithoutHole.Area > 20)
                                {
                                    anchorContourList.Add(contoursWithoutHole);
                                    currentTemplate.CurrentMarkPointType = TemplateControlViewModel.MarkPointType.AnchorPoint;
                                    Label lbl = LabelFactory.CreatLabel(currentTemplate, TemplateControlVMList, new System.Windows.Point());
                                    AnchorViewModel anchorPoint = lbl.DataContext as AnchorViewModel;
                                    anchorPoint.MarkPointX = (contoursWithoutHole.BoundingRectangle.X + startX).ToString();
                                    anchorPoint.MarkPointY = (contoursWithoutHole.BoundingRectangle.Y + startY).ToString();
                                    anchorPoint.MarkPointWidth = contoursWithoutHole.BoundingRectangle.Width.ToString();
                                    anchorPoint.MarkPointHeight = contoursWithoutHole.BoundingRectangle.Height.ToString();
                                }
                    // This loop sits inside the null check, so an empty right strip never
                    // dereferences HNext.
                    while (contoursWithoutHole.HNext != null)
                    {
                        contoursWithoutHole = contoursWithoutHole.HNext;
                        if (contoursWithoutHole.BoundingRectangle.Width > 25)
                            if (contoursWithoutHole.BoundingRectangle.Height > 15)
                                if (CheckOverLay(currentTemplate.AnchorSignList[1], contoursWithoutHole, startX, startY))
                                    if (contoursWithoutHole.Area > 20)
                                    {
                                        anchorContourList.Add(contoursWithoutHole);
                                        currentTemplate.CurrentMarkPointType = TemplateControlViewModel.MarkPointType.AnchorPoint;
                                        Label lbl = LabelFactory.CreatLabel(currentTemplate, TemplateControlVMList, new System.Windows.Point());
                                        AnchorViewModel anchorPoint = lbl.DataContext as AnchorViewModel;
                                        anchorPoint.MarkPointX = (contoursWithoutHole.BoundingRectangle.X + startX).ToString();
                                        anchorPoint.MarkPointY = (contoursWithoutHole.BoundingRectangle.Y + startY).ToString();
                                        anchorPoint.MarkPointWidth = contoursWithoutHole.BoundingRectangle.Width.ToString();
                                        anchorPoint.MarkPointHeight = contoursWithoutHole.BoundingRectangle.Height.ToString();
                                    }
                    }
                }
            }
            //上边是否存在定点
            if (minY > 20)
            {
                // The top strip spans x from 50 to width-50 and y from 20 to minY. Example: minY
                // 150 gives the rectangle (50, 20, width-100, 130). It also covers the corners
                // above the left and right strips, so a corner mark can be reached by two strips.
                // Each sighting goes through CheckOverLay against the anchors held at that moment.
                startX = 50;
                startY = 20;
                roiWidth = currentTemplate.pageImageSource[1].Width - 100;
                roiHeight = minY - 20;
                System.Drawing.Bitmap stripImage = currentTemplate.pageImageSource[1].Clone(new System.Drawing.Rectangle(startX, startY, roiWidth, roiHeight), currentTemplate.pageImageSource[1].PixelFormat);
                Image<Bgr, Byte> imgOffset = new Image<Bgr, byte>(stripImage);
                Image<Gray, Byte> gray = imgOffset.Convert<Gray, Byte>();
                Image<Gray, Byte> threshImg = gray.ThresholdBinaryInv(new Gray(128), new Gray(255));
                Contour<System.Drawing.Point> contoursWithoutHole = threshImg.FindContours(CHAIN_APPROX_METHOD.CV_CHAIN_APPROX_SIMPLE, RETR_TYPE.CV_RETR_LIST);
                stripImage.Dispose();
                imgOffset.Dispose();
                gray.Dispose();
                threshImg.Dispose();
                if (contoursWithoutHole != null)
                {
                    // This is the same size, CheckOverLay and area test as the side strips, with
                    // startX 50 and startY 20 added back for page coordinates.
                    if (contoursWithoutHole.BoundingRectangle.Width > 25)
                        if (contoursWithoutHole.BoundingRectangle.Height > 15)
                            if (CheckOverLay(currentTemplate.AnchorSignList[1], contoursWithoutHole, startX, startY))
                                if (contoursWithoutHole.Area > 20)
                                {
                                    anchorContourList.Add(contoursWithoutHole);
                                    currentTemplate.CurrentMarkPointType = TemplateControlViewModel.MarkPointType.AnchorPoint;
                                    Label lbl = LabelFactory.CreatLabel(currentTemplate, TemplateControlVMList, new System.Windows.Point());
                                    AnchorViewModel anchorPoint = lbl.DataContext as AnchorViewModel;
                                    anchorPoint.MarkPointX = (contoursWithoutHole.BoundingRectangle.X + startX).ToString();
                                    anchorPoint.MarkPointY = (contoursWithoutHole.BoundingRectangle.Y + startY).ToString();
                                    anchorPoint.MarkPointWidth = contoursWithoutHole.BoundingRectangle.Width.ToString();
                                    anchorPoint.MarkPointHeight = contoursWithoutHole.BoundingRectangle.Height.ToString();
                                }
                    // This walks the rest of the top strip's contours in the same way as the side
                    // strips.
                    while (contoursWithoutHole.HNext != null)
                    {
                        contoursWithoutHole = contoursWithoutHole.HNext;
                        if (contoursWithoutHole.BoundingRectangle.Width > 25)
                            if (contoursWithoutHole.BoundingRectangle.Height > 15)
                                if (CheckOverLay(currentTemplate.AnchorSignList[1], contoursWithoutHole, startX, startY))
                                    if (contoursWithoutHole.Area > 20)
                                    {
                                        anchorContourList.Add(contoursWithoutHole);
                                        currentTemplate.CurrentMarkPointType = TemplateControlViewModel.MarkPointType.AnchorPoint;
                                        Label lbl = LabelFactory.CreatLabel(currentTemplate, TemplateControlVMList, new System.Windows.Point());
                                        AnchorViewModel anchorPoint = lbl.DataContext as AnchorViewModel;
                                        anchorPoint.MarkPointX = (contoursWithoutHole.BoundingRectangle.X + startX).ToString();
                                        anchorPoint.MarkPointY = (contoursWithoutHole.BoundingRectangle.Y + startY).ToString();
                                        anchorPoint.MarkPointWidth = contoursWithoutHole.BoundingRectangle.Width.ToString();
                                        anchorPoint.MarkPointHeight = contoursWithoutHole.BoundingRectangle.Height.ToString();
                                    }
                    }
                }
            }
            //下面是否存在定点
            if (maxY < currentTemplate.pageImageSource[1].Height - 20)
            {
                // The bottom strip runs from maxY to height-20 and keeps the 50 px side margins.
                // Example: height 1100 and maxY 1000 give the rectangle (50, 1000, width-100, 80).
                startX = 50;
                startY = maxY;
                roiWidth = currentTemplate.pageImageSource[1].Width - 100;
                roiHeight = currentTemplate.pageImageSource[1].Height - 20 - maxY;
                System.Drawing.Bitmap stripImage = currentTemplate.pageImageSource[1].Clone(new System.Drawing.Rectangle(startX, startY, roiWidth, roiHeight), currentTemplate.pageImageSource[1].PixelFormat);
                Image<Bgr, Byte> imgOffset = new Image<Bgr, byte>(stripImage);
                Image<Gray, Byte> gray = imgOffset.Convert<Gray, Byte>();
                Image<Gray, Byte> threshImg = gray.ThresholdBinaryInv(new Gray(128), new Gray(255));
                Contour<System.Drawing.Point> contoursWithoutHole = threshImg.FindContours(CHAIN_APPROX_METHOD.CV_CHAIN_APPROX_SIMPLE, RETR_TYPE.CV_RETR_LIST);
                stripImage.Dispose();
                imgOffset.Dispose();
                gray.Dispose();
                threshImg.Dispose();
                if (contoursWithoutHole != null)
                {
                    // Here startY is maxY, so a contour at y=5 in this strip is recorded at page y
                    // maxY+5.
                    if (contoursWithoutHole.BoundingRectangle.Width > 25)
                        if (contoursWithoutHole.BoundingRectangle.Height > 15)
                            if (CheckOverLay(currentTemplate.AnchorSignList[1], contoursWithoutHole, startX, startY))
                                if (contoursWithoutHole.Area > 20)
                                {
                                    anchorContourList.Add(contoursWithoutHole);
                                    currentTemplate.CurrentMarkPointType = TemplateControlViewModel.MarkPointType.AnchorPoint;
                                    Label lbl = LabelFactory.CreatLabel(currentTemplate, TemplateControlVMList, new System.Windows.Point());
                                    AnchorViewModel anchorPoint = lbl.DataContext as AnchorViewModel;
                                    anchorPoint.MarkPointX = (contoursWithoutHole.BoundingRectangle.X + startX).ToString();
                                    anchorPoint.MarkPointY = (contoursWithoutHole.BoundingRectangle.Y + startY).ToString();
                                    anchorPoint.MarkPointWidth = contoursWithoutHole.BoundingRectangle.Width.ToString();
                                    anchorPoint.MarkPointHeight = contoursWithoutHole.BoundingRectangle.Height.ToString();
                                }
                    // This walks the remaining bottom-strip contours; it is the last strip
                    // searched, so anchorContourList is complete after it.
                    while (contoursWithoutHole.HNext != null)
                    {
                        contoursWithoutHole = contoursWithoutHole.HNext;
                        if (contoursWithoutHole.BoundingRectangle.Width > 25)
                            if (contoursWithoutHole.BoundingRectangle.Height > 15)
                                if (CheckOverLay(currentTemplate.AnchorSignList[1], contoursWithoutHole, startX, startY))
                                    if (contoursWithoutHole.Area > 20)
                                    {
                                        anchorContourList.Add(contoursWithoutHole);
                                        currentTemplate.CurrentMarkPointType = TemplateControlViewModel.MarkPointType.AnchorPoint;
                                        Label lbl = LabelFactory.CreatLabel(currentTemplate, TemplateControlVMList, new System.Windows.Point());
                                        AnchorViewModel anchorPoint = lbl.DataContext as AnchorViewModel;
                                        anchorPoint.MarkPointX = (contoursWithoutHole.BoundingRectangle.X + startX).ToString();
                                        anchorPoint.MarkPointY = (contoursWithoutHole.BoundingRectangle.Y + startY).ToString();
                                        anchorPoint.MarkPointWidth = contoursWithoutHole.BoundingRectangle.Width.ToString();
                                        anchorPoint.MarkPointHeight = contoursWithoutHole.BoundingRectangle.Height.ToString();
                                    }
                    }
                }
            }
            // This sheet's flag is reset before the decision, so it stays false whenever enough
            // anchors are found.
            currentTemplate.TemplateFile.IsVirtualAnchor = false;
            // With zero or one accepted contour, ContourList[1] is left unchanged and virtual
            // positioning is considered instead.
            if (anchorContourList.Count < 2)
            {
                // The first sheet's template file carries a shared choice. Once its flag is true,
                // later sheets with too few anchors skip the prompt and switch straight to virtual
                // positioning. Answering No returns false, and this sheet's flag stays false.
                if (TemplateControlVMList[0].TemplateFile.IsVirtualAnchor == false)
                {
                    if (MessageBox.Show("第" + (examPage + 1) + "张试卷背面信息不足,是否启用虚拟定位功能", "操作提示", MessageBoxButton.YesNo) == MessageBoxResult.No)
                        return false;
                    TemplateControlVMList[0].TemplateFile.IsVirtualAnchor = true;
                }
                // In virtual mode the method reports success even though no contours were stored
                // for the back side.
                currentTemplate.TemplateFile.IsVirtualAnchor = true;
                return true;
            }
            else
            {
                // This replaces the back-side contour list with the accepted contours in search
                // order: left, right, top, then bottom strip, each in sequence order. Their points
                // stay relative to the strip they came from; only the labels received the page
                // offset.
                currentTemplate.ContourList[1] = anchorContourList;
                return true;
            }
        }
    }
}
