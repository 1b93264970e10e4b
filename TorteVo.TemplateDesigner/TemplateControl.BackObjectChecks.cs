/*
 * Validates a template before it is used: the back-side objective marks at index 1 of
 * ObjectSignList, and the front-side anchor marks at index 0 of AnchorSignList. Each check shows a
 * message box and returns false at the first problem. The two CheckObjectBack overloads do the
 * same work; one takes its view model from DataContext and the other from TemplateControlVMList by
 * page. Each checks every mark's item count against its column count, groups marks into rows by
 * vertical overlap and rewrites the list in reading order. CheckAnchorFace runs blob and contour
 * tests on the front image for manual anchors and stores the largest contour of each anchor in
 * ContourList[0].
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using AForge.Imaging;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using TorteVo.Core.Imaging;
using TorteVo.Core.ViewModel;
using TorteVo.TemplateDesigner.ViewModel;
using MessageBox = System.Windows.MessageBox;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using Point = System.Windows.Point;

namespace TorteVo.TemplateDesigner
{
    /// <summary>
    /// TemplateControl.xaml 的交互逻辑
    /// </summary>
    public partial class TemplateControl : UserControl
    {
        #region 成员变量
        #endregion

        #region 检查方法
        /// <summary>
        /// 检验反面所有带有子项的ObjectSign
        /// </summary>
        /// <returns></returns>
        private bool CheckObjectBack()
        {
            // The `as` cast yields null when DataContext is not a TemplateControlViewModel, which
            // ends the check with a failure instead of an exception.
            var vm = DataContext as TemplateControlViewModel;
            if (vm == null)
            {
                MessageBox.Show("数据初始化失败");
                return false;
            }
            // A null or empty list skips every check, so the method returns true with nothing
            // reordered.
            if (vm.ObjectSignList[1] != null && vm.ObjectSignList[1].Count != 0)
            {
                foreach (ObjectViewModel item in vm.ObjectSignList[1])
                {
                    // Items must fill whole rows. For example, 12 items in 4 columns pass, but 10
                    // items in 4 columns fail because 10 % 4 = 2. The ColumnCount == 0 test comes
                    // before the modulo, and short-circuit || keeps it from dividing by zero.
                    if (item.ObjectItemList == null || item.ObjectItemList.Count == 0 ||
                        item.ColumnCount == 0 || item.ObjectItemList.Count % item.ColumnCount != 0)
                    {
                        MessageBox.Show(item.MarkPointShowName + "的子项数目错误");
                        return false;
                    }
                }
                //对客观题标记按Y坐标从小至大排序
                List<List<ObjectViewModel>> objectList = new List<List<ObjectViewModel>>
                {
                    new List<ObjectViewModel>() {vm.ObjectSignList[1][0]}
                };
                // Greedy row grouping: each later mark is compared only with the first mark of
                // each existing group, and it joins the first group whose vertical span it
                // overlaps. For example, a first mark at Y=100 with H=20 spans 100..120. A mark at
                // Y=115, H=20 joins it (115<120 and 135>100), but a mark at Y=120 starts a new
                // group because 120<120 is false. Which group a mark joins therefore depends on
                // the original list order.
                for (int i = 1; i < vm.ObjectSignList[1].Count; i++)
                {
                    bool isGetIn = false;
                    foreach (var item in objectList)
                    {
                        // The coordinates are strings parsed with double.Parse, so a value that is
                        // not numeric throws FormatException rather than producing a message.
                        if (
                            double.Parse(vm.ObjectSignList[1][i].OriginalMarkPointY) <
                            double.Parse(item[0].OriginalMarkPointY) +
                            double.Parse(item[0].OriginalMarkPointHeight)
                            &&
                            double.Parse(vm.ObjectSignList[1][i].OriginalMarkPointY) +
                            double.Parse(vm.ObjectSignList[1][i].OriginalMarkPointHeight) >
                            double.Parse(item[0].OriginalMarkPointY))
                        {
                            item.Add(vm.ObjectSignList[1][i]);
                            isGetIn = true;
                            break;
                        }
                    }
                    // A mark that overlaps no existing group starts a row of its own and becomes
                    // that row's reference mark.
                    if (!isGetIn)
                    {
                        objectList.Add(new List<ObjectViewModel>() {vm.ObjectSignList[1][i]});
                    }
                }
                List<List<ObjectViewModel>> objectRowList = new List<List<ObjectViewModel>>();
                // Rows are split by whether their reference mark's X lies left of half the back
                // image width. Rows in the left half come first, ordered top to bottom by Y, then
                // rows in the right half, so a two-column page reads down the left column before
                // the right.
                List<List<ObjectViewModel>> objectRowLeftList = objectList.Where(
                    item => double.Parse(item[0].OriginalMarkPointX) < vm.pageImageSource[1].Width/2)
                    .OrderBy(item => double.Parse(item[0].OriginalMarkPointY))
                    .ToList();
                if (objectRowLeftList != null && objectRowLeftList.Count() != 0)
                {
                    objectRowList.AddRange(objectRowLeftList);
                }
                List<List<ObjectViewModel>> objectRowRightList = objectList.Where(
                    item => double.Parse(item[0].OriginalMarkPointX) >= vm.pageImageSource[1].Width/2)
                    .OrderBy(item => double.Parse(item[0].OriginalMarkPointY))
                    .ToList();
                if (objectRowRightList != null && objectRowRightList.Count() != 0)
                {
                    objectRowList.AddRange(objectRowRightList);
                }
                // The list is replaced with a new instance rather than cleared, so code still
                // holding the old list keeps the old order. Within each row, marks are sorted by
                // X, giving left column rows top to bottom, each read left to right, then the
                // right column.
                vm.ObjectSignList[1] = new List<ObjectViewModel>();
                foreach (List<ObjectViewModel> item in objectRowList)
                {
                    var temp = item.OrderBy(itemChild => double.Parse(itemChild.OriginalMarkPointX)).ToList();
                    vm.ObjectSignList[1].AddRange(temp);
                }
            }
            return true;
        }

        /// <summary>
        /// 检验反面所有带有子项的ObjectSign
        /// </summary>
        /// <param name="examPage">试卷序号</param>
        /// <returns></returns>
        private bool CheckObjectBack(int examPage)
        {
            // examPage is zero-based; the messages show examPage + 1 so the user sees the sheet
            // counted from one.
            var vm = TemplateControlVMList[examPage];
            if (vm == null)
            {
                MessageBox.Show("第"+(examPage+1)+"张试卷的数据初始化失败");
                return false;
            }
            // From here the steps match the DataContext overload exactly; only the error messages
            // also name the sheet.
            if (vm.ObjectSignList[1] != null && vm.ObjectSignList[1].Count != 0)
            {
                foreach (ObjectViewModel item in vm.ObjectSignList[1])
                {
                    if (item.ObjectItemList == null || item.ObjectItemList.Count == 0 ||
                        item.ColumnCount == 0 || item.ObjectItemList.Count % item.ColumnCount != 0)
                    {
                        MessageBox.Show("第"+(examPage+1)+"张试卷的"+ item.MarkPointShowName + "的子项数目错误");
                        return false;
                    }
                }
                //对客观题标记按Y坐标从小至大排序
                List<List<ObjectViewModel>> objectList = new List<List<ObjectViewModel>>
                {
                    new List<ObjectViewModel>() { vm.ObjectSignList[1][0] }
                };
                // Same row grouping as above: a mark joins the first group whose reference mark's
                // vertical span overlaps its own, otherwise it opens a new group.
                for (int i = 1; i < vm.ObjectSignList[1].Count; i++)
                {
                    bool isGetIn = false;
                    foreach (var item in objectList)
                    {
                        if (
                            double.Parse(vm.ObjectSignList[1][i].OriginalMarkPointY) <
                            double.Parse(item[0].OriginalMarkPointY) + double.Parse(item[0].OriginalMarkPointHeight)
                            &&
                            double.Parse(vm.ObjectSignList[1][i].OriginalMarkPointY) +
                            double.Parse(vm.ObjectSignList[1][i].OriginalMarkPointHeight) >
                            double.Parse(item[0].OriginalMarkPointY))
                        {
                            item.Add(vm.ObjectSignList[1][i]);
                            isGetIn = true;
                            break;
                        }
                    }
                    if (!isGetIn)
                    {
                        objectList.Add(new List<ObjectViewModel>() {vm.ObjectSignList[1][i]});
                    }
                }
                List<List<ObjectViewModel>> objectRowList = new List<List<ObjectViewModel>>();
                List<List<ObjectViewModel>> objectRowLeftList = objectList.Where(
                    item => double.Parse(item[0].OriginalMarkPointX) < vm.pageImageSource[1].Width / 2)
                    .OrderBy(item => double.Parse(item[0].OriginalMarkPointY))
                    .ToList();
                if (objectRowLeftList != null && objectRowLeftList.Count() != 0)
                {
                    objectRowList.AddRange(objectRowLeftList);
                }
                // Right-half rows are appended after all left-half rows, keeping the
                // left-column-first reading order.
                List<List<ObjectViewModel>> objectRowRightList = objectList.Where(
                    item => double.Parse(item[0].OriginalMarkPointX) >= vm.pageImageSource[1].Width / 2)
                    .OrderBy(item => double.Parse(item[0].OriginalMarkPointY))
                    .ToList();
                if (objectRowRightList != null && objectRowRightList.Count() != 0)
                {
                    objectRowList.AddRange(objectRowRightList);
                }
                vm.ObjectSignList[1] = new List<ObjectViewModel>();
                foreach (List<ObjectViewModel> item in objectRowList)
                {
                    var temp = item.OrderBy(itemChild => double.Parse(itemChild.OriginalMarkPointX)).ToList();
                    vm.ObjectSignList[1].AddRange(temp);
                }
            }
            return true;
        }

        /// <summary>
        /// 验证定位点正确性
        /// </summary>
        /// <returns></returns>
        private bool CheckAnchorFace()
        {
            // Anchor validation works only on the front side, index 0 of each per-side list.
            var vm = DataContext as TemplateControlViewModel;
            if(vm == null)
            {
                MessageBox.Show("数据初始化失败");
                return false;
            }
            // The front image is required because both the blob test and the contour test crop it.
            if(vm.pageImageSource[0] == null)
            {
                MessageBox.Show("正面图片未载入");
                return false;
            }
            // A count other than two is an error only for manual anchors; with automatic anchoring
            // any count passes here and is judged in the else branch. A missing or empty list gets
            // a different message from a wrong count.
            if (vm.AnchorSignList[0] == null || vm.AnchorSignList[0].Count != 2)
            {
                if (!vm.TemplateFile.IsAutoAnchor)
                {
                    if (vm.AnchorSignList[0] == null || vm.AnchorSignList[0].Count == 0)
                    {
                        MessageBox.Show("正面未定义定位点");
                        return false;
                    }
                    MessageBox.Show("正面定位点个数错误");
                    return false;
                }
            }
            if (!vm.TemplateFile.IsAutoAnchor)
            {
                List<AnchorViewModel> anchorList = new List<AnchorViewModel>();
                // Anchors are ordered by X, parsed as integers unlike the doubles used for
                // objective marks. After sorting, index 0 is the leftmost anchor and index 1 the
                // other, matching the left and right messages below.
                var temp = vm.AnchorSignList[0].OrderBy(sortItem => int.Parse(sortItem.OriginalMarkPointX));
                anchorList = new List<AnchorViewModel>(temp);

                //获得正面图片灰度化后的位图
                System.Drawing.Bitmap bitmap = SelfUnmanagedImage.ConvertToGray(vm.pageImageSource[0], true, false);
                //对第一个Anchor验证
                System.Drawing.Bitmap cropImage = bitmap.Clone(
                    new System.Drawing.Rectangle(int.Parse(anchorList[0].OriginalMarkPointX),
                        int.Parse(anchorList[0].OriginalMarkPointY),
                        int.Parse(anchorList[0].OriginalMarkPointWidth),
                        int.Parse(anchorList[0].OriginalMarkPointHeight)),
                    bitmap.PixelFormat);
                // Only the presence of at least one blob matters; no size limits are set on the
                // counter, and it is reused for the second anchor.
                BlobCounter blobCounter = new BlobCounter();
                blobCounter.FilterBlobs = true;
                blobCounter.ProcessImage(cropImage);
                var blobs = blobCounter.GetObjectsInformation();
                if (blobs == null || blobs.Count() == 0)
                {
                    MessageBox.Show("正面左侧定位点位置错误");
                    return false;
                }
                //对第二个Anchor验证
                cropImage = bitmap.Clone(
                    new System.Drawing.Rectangle(int.Parse(anchorList[1].OriginalMarkPointX),
                        int.Parse(anchorList[1].OriginalMarkPointY),
                        int.Parse(anchorList[1].OriginalMarkPointWidth),
                        int.Parse(anchorList[1].OriginalMarkPointHeight)),
                    bitmap.PixelFormat);
                blobCounter.ProcessImage(cropImage);
                blobs = blobCounter.GetObjectsInformation();
                if (blobs == null || blobs.Count() == 0)
                {
                    MessageBox.Show("正面右侧定位点位置错误");
                    return false;
                }

                //左侧Anchor特征验证
                int cropStartX = Math.Max(int.Parse(anchorList[0].OriginalMarkPointX) - 50, 0);
                int cropStartY = Math.Max(int.Parse(anchorList[0].OriginalMarkPointY) - 50, 0);
                int cropWidth = Math.Min(int.Parse(anchorList[0].OriginalMarkPointWidth) + 100,
                    vm.pageImageSource[0].Width - cropStartX);
                int cropHeight = Math.Min(int.Parse(anchorList[0].OriginalMarkPointHeight) + 100,
                    vm.pageImageSource[0].Height - cropStartY);
                Image<Bgr, byte> img_bgr = new Image<Bgr, byte>(vm.pageImageSource[0].Clone(
                    new System.Drawing.Rectangle(cropStartX, cropStartY, cropWidth, cropHeight),
                    vm.pageImageSource[0].PixelFormat));
                Image<Gray, byte> img_gray = img_bgr.Convert<Gray, byte>();
                // Inverted threshold: pixels above 128 become 0 and the rest become 255, so dark
                // printed marks become the white foreground that the contour search traces.
                Image<Gray, Byte> img_binary_inv = img_gray.ThresholdBinaryInv(new Gray(128), new Gray(255));
                //图像连通性检查
                #region
                var contour = img_binary_inv.FindContours(CHAIN_APPROX_METHOD.CV_CHAIN_APPROX_SIMPLE,
                    RETR_TYPE.CV_RETR_EXTERNAL); //搜索Contours
                // ContourList[0] is cleared before the left anchor so that slot 0 holds the left
                // result and slot 1 the right. The loop keeps whichever contour has the largest
                // area.
                vm.ContourList[0].Clear();
                vm.ContourList[0].Add(contour);
                while (contour != null && contour.HNext != null)
                {
                    contour = contour.HNext;
                    if (vm.ContourList[0][0].Area < contour.Area)
                            vm.ContourList[0][0] = contour;
                }
                // The null test covers a crop with no contour at all; otherwise the largest
                // contour must have an area of at least 180 for the anchor to be accepted.
                if (vm.ContourList[0][0] == null || vm.ContourList[0][0].Area < 180)
                {
                    MessageBox.Show("正面左侧定位点特征信息不足，请更换定位点");
                    return false;
                }
                #endregion

                //右侧Anchor特征验证
                cropStartX = Math.Max(int.Parse(anchorList[1].OriginalMarkPointX) - 50, 0);
                cropStartY = Math.Max(int.Parse(anchorList[1].OriginalMarkPointY) - 50, 0);
                cropWidth = Math.Min(int.Parse(anchorList[1].OriginalMarkPointWidth) + 100,
                    vm.pageImageSource[0].Width - cropStartX);
                cropHeight = Math.Min(int.Parse(anchorList[1].OriginalMarkPointHeight) + 100,
                    vm.pageImageSource[0].Height - cropStartY);
                img_bgr = new Image<Bgr, byte>(vm.pageImageSource[0].Clone(
                    new System.Drawing.Rectangle(cropStartX, cropStartY, cropWidth, cropHeight),
                    vm.pageImageSource[0].PixelFormat));
                img_gray = img_bgr.Convert<Gray, byte>();
                img_binary_inv = img_gray.ThresholdBinaryInv(new Gray(128), new Gray(255));
                //图像连通性检查
                #region
                contour = img_binary_inv.FindContours(CHAIN_APPROX_METHOD.CV_CHAIN_APPROX_SIMPLE,
                    RETR_TYPE.CV_RETR_EXTERNAL); //搜索Contours
                // Added without clearing, so this contour lands at index 1 after the left anchor's
                // entry.
                vm.ContourList[0].Add(contour);
                while (contour != null && contour.HNext != null)
                {
                    contour = contour.HNext;
                    if (vm.ContourList[0][1].Area < contour.Area)
                        vm.ContourList[0][1] = contour;
                }
                if (vm.ContourList[0][1] == null || vm.ContourList[0][1].Area < 180)
                {
                    MessageBox.Show("正面右侧定位点特征信息不足，请更换定位点");
                    return false;
                }
                #endregion
                // On success the anchors are written back in X order, so later code sees left
                // before right.
                vm.AnchorSignList[0] = new List<AnchorViewModel>(anchorList);
                return true;
            }
            else
            {
                // With automatic anchoring, any defined anchor is rejected and no image checks are
                // run.
                if (vm.AnchorSignList[0] != null && vm.AnchorSignList[0].Count > 0)
                {
                    MessageBox.Show("正面在自动定位时定义了定位点");
                    return false;
                }
                return true;
            }
        }
        #endregion
    }
}
