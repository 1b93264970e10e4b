/*
 * Locates the square registration marks on a page image and, from them, the rectangular block
 * frames printed between the marks; it also offers a fallback mark search and an XML export
 * handler. GetRefRec reads the page from the view model on the UI thread and converts it to gray.
 * It passes three crops of that page to FindAnchorPoint, which returns the best mark relative to
 * its crop. GetRefRec then shifts each mark onto the full page and uses the marks as vertical
 * limits for an Emgu CV contour search. FindAnchorPointManual returns its result in the same
 * crop-relative form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Drawing;
using System.Drawing.Imaging;
using AForge.Imaging;
using AForge.Math.Geometry;
using AForge;
using System.Windows.Media;
using TorteVo.TemplateDesigner.ViewModel;
using TorteVo.Core.Common;

namespace TorteVo.TemplateDesigner
{
    /// <summary>
    /// TemplateControl.xaml 的交互逻辑
    /// </summary>
    public partial class TemplateControl : UserControl
    {
        /// <summary>
        /// 找到扫描定位点寻找最相似的角点的，只需要其中一个角点，其余角点就作为定位使用
        /// </summary>
        /// <param name="side">上下左右中的某一个角</param>
        /// <param name="rec">返回找到的角点区域</param>
        /// <param name="findCorners">返回的角点集合（用于校正图片）</param>
        private bool FindAnchorPoint(Bitmap bm, int xOffset, int yOffset,int width,int height,string side, out Rectangle rec, out List<IntPoint> findCorners)
        {
            bool found = false;
            // rec and findCorners are out parameters, so they are set before any return; on
            // failure the caller receives an empty Rectangle and an empty list.
            rec = new Rectangle();
            List<IntPoint> scanCorners = new List<IntPoint>();
            findCorners = new List<IntPoint>();
            // type only names the edge in the message texts; the switch accepts just the four
            // exact, case-sensitive side strings and returns false for anything else before any
            // image work.
            string type = "顶端";
            switch (side)
            {
                case "Top":
                    type = "顶端";
                    break;
                case "Left":
                    type = "左侧";
                    break;
                case "Right":
                    type = "右侧";
                    break;
                case "Bottom":
                    type = "底端";
                    break;
                default:
                    System.Windows.MessageBox.Show("搜索边沿定义错误");
                    return found;
            }

           //裁切传入的图片块，只查找需要的边沿
            System.Drawing.Bitmap curBitmap = bm.Clone(new System.Drawing.Rectangle(xOffset,yOffset,width,height), bm.PixelFormat);
            BlobCounter blobCounter = new BlobCounter();
            //定位点的尺寸范围是自定义的
            blobCounter.FilterBlobs = true;
            // Only blobs whose bounding box is 35 to 45 pixels on each side are kept, so a mark
            // scanned at another scale is not found here; FindAnchorPointManual sets no such
            // limits.
            blobCounter.MinHeight = 35;
            blobCounter.MinWidth = 35;
            blobCounter.MaxHeight = 45;
            blobCounter.MaxWidth = 45;
            blobCounter.ProcessImage(curBitmap);
            // The crop can be released here because the loop below asks blobCounter, not the
            // bitmap, for edge points.
            curBitmap.Dispose();
            Blob[] blobs = blobCounter.GetObjectsInformation();
            if (blobs == null || blobs.Count() == 0)
            {
                System.Windows.MessageBox.Show("扫描" + type + "定位点相似区块失败");
                return found;
            }

            //如果没有找到最相似的，就用第一个代替
            Blob bestBlob = blobs[0];
            SimpleShapeChecker shapeChecker = new SimpleShapeChecker();
            foreach (Blob blob in blobs)
            {
                // Edge points and the corners derived from them are in crop coordinates.
                List<IntPoint> edgePoints = blobCounter.GetBlobsEdgePoints(blob);
                //返回的角点集合
                List<IntPoint> corners;
                //判断斑块的形状是不是凸多边形以及是否是正方形或者矩形
                if (shapeChecker.IsConvexPolygon(edgePoints, out corners))
                {
                    PolygonSubType subType = shapeChecker.CheckPolygonSubType(corners);
                    if (subType == PolygonSubType.Square || subType == PolygonSubType.Rectangle)
                    {
                        //如果高度与宽度的差的绝对值小于3，就认为该定位点为正方形
                        if (Math.Abs(blob.Rectangle.Height - blob.Rectangle.Width) < 3)
                        {
                            //第一块正方形的区域
                            if (!found)
                            {
                                // The first square-like blob sets found and becomes the baseline;
                                // a later one replaces it only when it lies nearer the searched
                                // edge.
                                found = true;
                                bestBlob = blob;
                                scanCorners = corners;
                            }
                            else
                            {
                                //返回最靠近搜索边沿的定位点
                                if (side == "Top" && bestBlob.Rectangle.Top > blob.Rectangle.Top)
                                {
                                    // For Top the smaller Rectangle.Top wins: a best at Top 30 is
                                    // replaced by a square at Top 12, and a later square at Top 20
                                    // leaves it. Left keeps the smallest Left, while Right and
                                    // Bottom keep the largest Right and Bottom; on a tie the
                                    // earlier blob stays.
                                    bestBlob = blob;
                                    scanCorners = corners;
                                    continue;
                                }
                                if (side == "Left" && bestBlob.Rectangle.Left > blob.Rectangle.Left)
                                {
                                    bestBlob = blob;
                                    scanCorners = corners;
                                    continue;                                    
                                }
                                if (side == "Right" && bestBlob.Rectangle.Right < blob.Rectangle.Right)
                                {
                                    bestBlob = blob;
                                    scanCorners = corners;
                                    continue;
                                }
                                if (side == "Bottom" && bestBlob.Rectangle.Bottom < blob.Rectangle.Bottom)
                                {
                                    bestBlob = blob;
                                    scanCorners = corners;
                                    continue;
                                }
                            }
                        }
                    }
                }
                else//如果没有符合的多边形块， 上下左右只有一张时判断为有效
                {
                    // This else pairs with IsConvexPolygon, so a convex blob that fails the square
                    // tests never reaches it; a non-convex blob is accepted only when it is the
                    // sole blob in the strip, and its bounding box then stands in for polygon
                    // corners.
                    if (blobs.Count() == 1)
                    {
                        //否则直接返回该区块的坐标（正常不会运行到此处）
                        found = true;
                        bestBlob = blob;

                        IntPoint startPoint = new IntPoint(blob.Rectangle.X, blob.Rectangle.Y);
                        IntPoint endPoint = new IntPoint(blob.Rectangle.Right, blob.Rectangle.Y);
                        IntPoint startPointA = new IntPoint(blob.Rectangle.X, blob.Rectangle.Bottom);
                        IntPoint endPointA = new IntPoint(blob.Rectangle.Right, blob.Rectangle.Bottom);

                        // Added as top-left, top-right, bottom-left, bottom-right; OrderBy is
                        // stable, so sorting by Y below keeps that order.
                        scanCorners.Add(startPoint);
                        scanCorners.Add(endPoint);
                        scanCorners.Add(startPointA);
                        scanCorners.Add(endPointA);
                    }
                }
            }

            //没有找到相似区块，扫描失败
            if (!found)
            {
                // The message is shown when no blob passed either branch, even though bestBlob
                // still holds blobs[0].
                System.Windows.MessageBox.Show(type + "相似区块匹配失败");
                return found;
            }
            else
            {
                //按照坐标Y值从小到大排列corner
                var sortCorners = scanCorners.OrderBy(corner => corner.Y);
                //返回的坐标点集合
                findCorners = new List<IntPoint>(sortCorners);
                // The rectangle and the corners are relative to the cropped strip, not to the
                // whole sheet. A caller has to add xOffset and yOffset to place them on the full
                // image.
                rec.X = bestBlob.Rectangle.X;
                rec.Y = bestBlob.Rectangle.Y;
                rec.Width = bestBlob.Rectangle.Width;
                rec.Height = bestBlob.Rectangle.Height;
                return found;
            }
        }

        /// <summary>
        /// Finds, on the current page of a sheet from exam composition, the three anchors and the
        /// block frames that IdentifyMarkPoint recognises from. Each anchor is the square mark
        /// nearest the page edge in its quarter of the page: [2] top left (the reference of the
        /// admission, violation and absence marks), [0] bottom left, [1] bottom right. The blocks
        /// are the closed rectangular frames between the top anchor and the bottom ones, top to
        /// bottom, each counted once (a frame line gives an outer and an inner contour). Runs off
        /// the UI thread; returns 0 when all three anchors are found.
        /// </summary>
        private int GetRefRec(out Rectangle[] anchorRectangles, out List<Rectangle> objectBlokRecList)
        {
            // Both outputs exist before any return; on failure, anchors not yet found stay empty
            // rectangles.
            anchorRectangles = new Rectangle[3];
            objectBlokRecList = new List<Rectangle>();
            Bitmap page = null;
            // DataContext belongs to the UI thread, so the page reference is read there and Invoke
            // blocks until it is available.
            this.Dispatcher.Invoke(new Action(delegate
            {
                page = ((TemplateControlViewModel)DataContext).PageImageSource;
            }));
            if (page == null)
            {
                // 1 means failure, both for a missing page and for a missing anchor.
                return 1;
            }
            Bitmap grayImage = TorteVo.Core.Imaging.SelfUnmanagedImage.ConvertToGray(page, true, false);
            // For a 2480x3508 page each crop is 1240x877, and the origins are (0,2631),
            // (1240,2631) and (0,0).
            int width = page.Width / 2, height = page.Height / 4;
            System.Drawing.Point[] origins = { new System.Drawing.Point(0, page.Height - height), new System.Drawing.Point(page.Width - width, page.Height - height), new System.Drawing.Point(0, 0) };
            string[] sides = { "Bottom", "Bottom", "Top" };
            for (int i = 0; i < 3; i++)
            {
                List<IntPoint> corners;
                // FindAnchorPoint shows its own message on failure; the corner list is not used
                // here.
                if (!FindAnchorPoint(grayImage, origins[i].X, origins[i].Y, width, height, sides[i], out anchorRectangles[i], out corners))
                {
                    // The gray bitmap is released on both the failure path and the success path.
                    grayImage.Dispose();
                    return 1;
                }
                // Offset moves the crop-relative rectangle onto the full page; for example, a mark
                // at (40,700) in the strip at (0,2631) becomes (40,3331). The frame filter
                // compares against full-page contour boxes, so it depends on this shift.
                anchorRectangles[i].Offset(origins[i]);
            }
            grayImage.Dispose();

            // The inverted threshold turns pixels at or below 128 into 255 and lighter ones into
            // 0, so dark print becomes the foreground whose outlines FindContours traces. The
            // original page is used here, not the gray bitmap already disposed.
            Emgu.CV.Image<Emgu.CV.Structure.Gray, byte> binaryImage = new Emgu.CV.Image<Emgu.CV.Structure.Bgr, byte>(page).Convert<Emgu.CV.Structure.Gray, byte>().ThresholdBinaryInv(new Emgu.CV.Structure.Gray(128), new Emgu.CV.Structure.Gray(255));
            List<Rectangle> frames = new List<Rectangle>();
            // CV_RETR_LIST returns every contour as one flat chain walked through HNext, so both
            // the outer and the inner outline of a frame line appear.
            for (Emgu.CV.Contour<System.Drawing.Point> contour = binaryImage.FindContours(Emgu.CV.CvEnum.CHAIN_APPROX_METHOD.CV_CHAIN_APPROX_SIMPLE, Emgu.CV.CvEnum.RETR_TYPE.CV_RETR_LIST); contour != null; contour = contour.HNext)
            {
                Rectangle box = contour.BoundingRectangle;
                // A frame must be wider than 100 and taller than 45 pixels and narrower than nine
                // tenths of the page (2232 for width 2480, by integer division). It must lie
                // strictly below the top anchor and above the bottom-left anchor. Its contour must
                // fill over 90 percent of its box, for example more than 90,000 for a 500x200 box,
                // which keeps near-rectangles.
                if (box.Width > 100 && box.Height > 45 && box.Width < page.Width * 9 / 10
                    && box.Top > anchorRectangles[2].Bottom && box.Bottom < anchorRectangles[0].Top
                    && contour.Area > 0.9 * box.Width * box.Height)
                {
                    frames.Add(box);
                }
            }
            // Largest first, so an outer outline is kept before its inner one; Rectangle.Contains
            // includes edges, so any box inside an already kept box, whether an inner outline or a
            // nested frame, is dropped.
            foreach (Rectangle box in frames.OrderByDescending(frame => frame.Width * frame.Height))
            {
                if (!objectBlokRecList.Exists(frame => frame.Contains(box)))
                {
                    objectBlokRecList.Add(box);
                }
            }
            // Reading order: by Top, then by Left for frames starting on the same row.
            objectBlokRecList = objectBlokRecList.OrderBy(frame => frame.Top).ThenBy(frame => frame.Left).ToList();
            return 0;
        }

        /// <summary>
        /// 定位点扫描失败时手动查找
        /// </summary>
        private bool FindAnchorPointManual(Bitmap bm, Rectangle parentRec, out Rectangle rec, out List<IntPoint> findCorners)
        {
            bool found = false;
            rec = new Rectangle();
            List<IntPoint> scanCorners = new List<IntPoint>();
            findCorners = new List<IntPoint>();
            //裁切传入的图片块，只查找需要的边沿
            System.Drawing.Bitmap curBitmap = bm.Clone(parentRec, bm.PixelFormat);
            BlobCounter blobCounter = new BlobCounter();
            //定位点手动查找，不进行尺寸过滤
            blobCounter.FilterBlobs = true;
            // No size bounds are set here, so blobs of any size reach the selection below.
            blobCounter.ProcessImage(curBitmap);
            curBitmap.Dispose();
            Blob[] blobs = blobCounter.GetObjectsInformation();
            if (blobs == null || blobs.Count() == 0)
            {
                return found;
            }

            // found becomes true as soon as any blob exists; the size check below can still return
            // false.
            found = true;
            //如果没有找到最相似的，就用第一个代替
            Blob bestBlob = blobs[0];
            SimpleShapeChecker shapeChecker = new SimpleShapeChecker();
            foreach (Blob blob in blobs)
            {
                //尺寸最大的作为标记点
                if (bestBlob.Area < blob.Area)
                {
                    bestBlob = blob;
                }
            }

            //标记点太小时也不认为找到
            if (bestBlob.Rectangle.Width < 10 || bestBlob.Rectangle.Height < 10)
            {
                return false;
            }

            // Corners come from the axis-aligned bounding box, not from the blob outline, so a
            // tilted mark still gives a rectangle.
            IntPoint point1 = new IntPoint(bestBlob.Rectangle.X, bestBlob.Rectangle.Y);
            IntPoint point2 = new IntPoint(bestBlob.Rectangle.Right, bestBlob.Rectangle.Y);
            IntPoint point3 = new IntPoint(bestBlob.Rectangle.X, bestBlob.Rectangle.Bottom);
            IntPoint point4 = new IntPoint(bestBlob.Rectangle.Right, bestBlob.Rectangle.Bottom);

            scanCorners.Add(point1);
            scanCorners.Add(point2);
            scanCorners.Add(point3);
            scanCorners.Add(point4);
            //按照坐标Y值从小到大排列corner
            var sortCorners = scanCorners.OrderBy(corner => corner.Y);
            //返回的坐标点集合
            findCorners = new List<IntPoint>(sortCorners);
            rec.X = bestBlob.Rectangle.X;
            rec.Y = bestBlob.Rectangle.Y;
            rec.Width = bestBlob.Rectangle.Width;
            rec.Height = bestBlob.Rectangle.Height;
            return found;
        }

        #region 导出与保存Xml
        private void btnExportXml_Click(object sender, RoutedEventArgs e)
        {
            var saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog.Filter = "xml files (*.xml)|*.xml";
            saveFileDialog.RestoreDirectory = true;

            TemplateControlViewModel model = this.DataContext as TemplateControlViewModel;
            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string fileName = saveFileDialog.FileName.Substring(saveFileDialog.FileName.LastIndexOf("\\") + 1);
                string path = saveFileDialog.FileName;
                // IsDirty is cleared only when SaveXmlDocument reports success; a cancelled dialog
                // or a failed save leaves it unchanged.
                if (SaveXmlDocument(model, fileName, path))
                {
                    //保存成功
                    model.IsDirty = false;
                    System.Windows.MessageBox.Show("保存完成");
                }
            }
        }

        #endregion

    }
}
