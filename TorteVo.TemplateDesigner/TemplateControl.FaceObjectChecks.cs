/*
 * Checks and reorders the objective-question blocks on a template page, and tests whether a
 * detected contour collides with existing anchors. Both CheckObjectFace overloads first reject any
 * block whose sub-item count does not fit its column count. They then group blocks into rows by
 * vertical overlap, split the rows into a left and right half of the page image, and rewrite
 * ObjectSignList[0] in reading order. CheckOverLay is a standalone rectangle-intersection test
 * against a list of anchors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

using TorteVo.TemplateDesigner.ViewModel;
using TorteVo.Core.ViewModel;
using Emgu.CV;
using Emgu.CV.Structure;
using Emgu.CV.CvEnum;
using System.Drawing;
namespace TorteVo.TemplateDesigner
{
    /// <summary>
    /// TemplateControl.xaml 的交互逻辑
    /// </summary>
    public partial class TemplateControl : UserControl
    {
        #region 属性
        #endregion
        #region 检查函数
        /// <summary>
        /// 检查对象脸标志的子项排列
        /// </summary>
        private bool CheckObjectFace()
        {
            // This overload works on the page bound as DataContext; the int overload does the same
            // steps for a page taken from TemplateControlVMList.
            TemplateControlViewModel vm = this.DataContext as TemplateControlViewModel;
            if (vm == null)
            {
                MessageBox.Show("数据初始化失败");
                return false;
            }
            // A null or empty first sign list skips all work and still returns true.
            if (vm.ObjectSignList[0] != null && vm.ObjectSignList[0].Count > 0)
            {
                foreach (ObjectViewModel itemObject in vm.ObjectSignList[0])
                {
                    // Each block needs a positive item count that is an exact multiple of
                    // ColumnCount, e.g. 12 items in 4 columns passes, 10 in 4 fails. ColumnCount
                    // is tested for zero before the modulo so the division cannot throw. A failure
                    // returns before the list is touched.
                    if (itemObject.ObjectItemList == null || itemObject.ObjectItemList.Count == 0 || itemObject.ColumnCount == 0 || itemObject.ObjectItemList.Count % itemObject.ColumnCount != 0)
                    {
                        MessageBox.Show(itemObject.MarkPointShowName + "的子项数目错误");
                        return false;
                    }
                }
                // Each inner list is one visual row, seeded with the first block.
                List<List<ObjectViewModel>> objectList = new List<List<ObjectViewModel>>();
                List<ObjectViewModel> objectRow = new List<ObjectViewModel>();
                objectRow.Add(vm.ObjectSignList[0][0]);
                objectList.Add(objectRow);
                // Each remaining block joins the first existing row it overlaps, or starts a new
                // row. Rows are tried in creation order.
                for (int i = 1; i < vm.ObjectSignList[0].Count; i++)
                {
                    bool isFind = false;
                    foreach (List<ObjectViewModel> item in objectList)
                    {
                        // Overlap is tested only against the row's first block, using the
                        // half-open Y ranges. Example: a block at Y=100, height 30, against a row
                        // head at Y=110, height 20: 100 < 130 and 130 > 110, so it joins that row.
                        // Blocks that only touch edges do not join.
                        if (double.Parse(vm.ObjectSignList[0][i].OriginalMarkPointY) < double.Parse(item[0].OriginalMarkPointY) + double.Parse(item[0].OriginalMarkPointHeight) &&
                            double.Parse(vm.ObjectSignList[0][i].OriginalMarkPointY) + double.Parse(vm.ObjectSignList[0][i].OriginalMarkPointHeight) > double.Parse(item[0].OriginalMarkPointY))
                        {
                            item.Add(vm.ObjectSignList[0][i]);
                            isFind = true;
                            break;
                        }
                    }
                    // No row matched, so this block becomes the head of a new row.
                    if (!isFind)
                    {
                        List<ObjectViewModel> objectRowNew = new List<ObjectViewModel>();
                        objectRowNew.Add(vm.ObjectSignList[0][i]);
                        objectList.Add(objectRowNew);
                    }
                }
                List<List<ObjectViewModel>> objectListNew = new List<List<ObjectViewModel>>();
                // A row belongs to the left column when its head block's X is below half the width
                // of the first page image, e.g. X=450 on a 1000-wide page. Left rows are sorted
                // top to bottom by the head's Y.
                IOrderedEnumerable<List<ObjectViewModel>> itemRow = objectList.Where(item => (double.Parse(item[0].OriginalMarkPointX) < vm.pageImageSource[0].Width / 2)).OrderBy(item => double.Parse(item[0].OriginalMarkPointY));
                if (itemRow != null && itemRow.Count() != 0)
                {
                    objectListNew.AddRange(itemRow);
                }
                // The right column is the rows whose first block starts at or right of the
                // midpoint, also ordered by Y and appended after the left column.
                itemRow = objectList.Where(item => (double.Parse(item[0].OriginalMarkPointX) >= vm.pageImageSource[0].Width / 2)).OrderBy(item => double.Parse(item[0].OriginalMarkPointY));
                if (itemRow != null && itemRow.Count() != 0)
                {
                    objectListNew.AddRange(itemRow);
                }
                // The shared list is replaced rather than cleared, then refilled row by row.
                vm.ObjectSignList[0] = new List<ObjectViewModel>();
                foreach (List<ObjectViewModel> item in objectListNew)
                {
                    // Within a row, blocks are sorted left to right by X. The final order is all
                    // left-column rows, then all right-column rows.
                    IOrderedEnumerable<ObjectViewModel> itemResult = item.OrderBy(itemChild => double.Parse(itemChild.OriginalMarkPointX));
                    vm.ObjectSignList[0].AddRange(itemResult);
                }
            }
            return true;
        }
        /// <summary>
        /// The page index selects the view model, and error messages carry the one-based sheet
        /// number.
        /// </summary>
        private bool CheckObjectFace(int examPage)
        {
            TemplateControlViewModel vm = TemplateControlVMList[examPage];
            if (vm == null)
            {
                MessageBox.Show("第" + (examPage + 1).ToString() + "张试卷的数据初始化失败");
                return false;
            }
            if (vm.ObjectSignList[0] != null && vm.ObjectSignList[0].Count > 0)
            {
                foreach (ObjectViewModel itemObject in vm.ObjectSignList[0])
                {
                    if (itemObject.ObjectItemList == null || itemObject.ObjectItemList.Count == 0 || itemObject.ColumnCount == 0 || itemObject.ObjectItemList.Count % itemObject.ColumnCount != 0)
                    {
                        MessageBox.Show("第" + (examPage + 1).ToString() + "张试卷的" + itemObject.MarkPointShowName + "的子项数目错误");
                        return false;
                    }
                }
                List<List<ObjectViewModel>> objectList = new List<List<ObjectViewModel>>();
                List<ObjectViewModel> objectRow = new List<ObjectViewModel>();
                objectRow.Add(vm.ObjectSignList[0][0]);
                objectList.Add(objectRow);
                for (int i = 1; i < vm.ObjectSignList[0].Count; i++)
                {
                    bool isFind = false;
                    foreach (List<ObjectViewModel> item in objectList)
                    {
                        if (double.Parse(vm.ObjectSignList[0][i].OriginalMarkPointY) < double.Parse(item[0].OriginalMarkPointY) + double.Parse(item[0].OriginalMarkPointHeight) &&
                            double.Parse(vm.ObjectSignList[0][i].OriginalMarkPointY) + double.Parse(vm.ObjectSignList[0][i].OriginalMarkPointHeight) > double.Parse(item[0].OriginalMarkPointY))
                        {
                            item.Add(vm.ObjectSignList[0][i]);
                            isFind = true;
                            break;
                        }
                    }
                    if (!isFind)
                    {
                        List<ObjectViewModel> objectRowNew = new List<ObjectViewModel>();
                        objectRowNew.Add(vm.ObjectSignList[0][i]);
                        objectList.Add(objectRowNew);
                    }
                }
                List<List<ObjectViewModel>> objectListNew = new List<List<ObjectViewModel>>();
                // Same column split as the DataContext overload, using this page's first image
                // width.
                IOrderedEnumerable<List<ObjectViewModel>> itemRow = objectList.Where(item => (double.Parse(item[0].OriginalMarkPointX) < vm.pageImageSource[0].Width / 2)).OrderBy(item => double.Parse(item[0].OriginalMarkPointY));
                if (itemRow != null && itemRow.Count() != 0)
                {
                    objectListNew.AddRange(itemRow);
                }
                itemRow = objectList.Where(item => (double.Parse(item[0].OriginalMarkPointX) >= vm.pageImageSource[0].Width / 2)).OrderBy(item => double.Parse(item[0].OriginalMarkPointY));
                if (itemRow != null && itemRow.Count() != 0)
                {
                    objectListNew.AddRange(itemRow);
                }
                vm.ObjectSignList[0] = new List<ObjectViewModel>();
                foreach (List<ObjectViewModel> item in objectListNew)
                {
                    IOrderedEnumerable<ObjectViewModel> itemResult = item.OrderBy(itemChild => double.Parse(itemChild.OriginalMarkPointX));
                    vm.ObjectSignList[0].AddRange(itemResult);
                }
            }
            return true;
        }
        //检查区域位置是否合法(与已有定位区域是否有重叠)
        private bool CheckOverLay(List<AnchorViewModel> autoAnchorList, Contour<System.Drawing.Point> contourTemp, int xOffset, int yOffset)
        {
            // Returns false on the first anchor whose rectangle intersects the contour's bounding
            // rectangle shifted by xOffset and yOffset. An empty anchor list returns true.
            foreach (AnchorViewModel itemAnchor in autoAnchorList)
            {
                // The four axis checks are nested so later fields are parsed only while an overlap
                // is still possible. All comparisons are strict, so shared edges do not count as
                // overlap.
                int x1 = (int.Parse(itemAnchor.OriginalMarkPointX));                
                if (x1 < contourTemp.BoundingRectangle.Right + xOffset)
                {
                    // Example: an anchor at X=100, width 50, ends at 150. A contour whose shifted
                    // Left is 150 fails 150 > 150, so these two do not overlap.
                    int x2 = (int.Parse(itemAnchor.OriginalMarkPointX) + int.Parse(itemAnchor.OriginalMarkPointWidth));
                    if (x2 > contourTemp.BoundingRectangle.Left + xOffset)
                    {
                        int y1 = (int.Parse(itemAnchor.OriginalMarkPointY));
                        if (y1 < contourTemp.BoundingRectangle.Bottom + yOffset)
                        {
                            int y2 = (int.Parse(itemAnchor.OriginalMarkPointY) + int.Parse(itemAnchor.OriginalMarkPointHeight));
                            if (y2 > contourTemp.BoundingRectangle.Top + yOffset)
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            // No anchor intersected the shifted rectangle, so the region is accepted.
            return true;
        }
        #endregion
    }
}
