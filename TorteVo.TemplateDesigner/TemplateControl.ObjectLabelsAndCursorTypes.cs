/*
 * Draws the on-screen marks for a template object and its items. CreateObjectLabels builds one
 * outline label for the object block and one child label for each rectangle in result, then puts
 * them on the current grid. Child rectangles are positioned relative to the block, so the block's
 * top-left corner is added to each one. All coordinates are multiplied by MarkPointViewModel.scale
 * and stored as strings. MouseCursorType names the positions a cursor can take over a mark.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using TorteVo.Core.ViewModel;
using TorteVo.TemplateDesigner.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using TorteVo.Core;

namespace TorteVo.TemplateDesigner
{
    /// <summary>
    /// TemplateControl.xaml 的交互逻辑
    /// </summary>
    public partial class TemplateControl : UserControl
    {
        private sealed partial class ColumnBuildContext
        {
            //遍历模板,生成标记点
            public void CreateObjectLabels()
            {
                // The type must be set before LabelFactory is called, so that the factory creates
                // an object label and not some other kind of mark.
                ViewModel.CurrentMarkPointType = TemplateControlViewModel.MarkPointType.Object;
                Label objLabel = LabelFactory.CreatLabel(ViewModel, Control.TemplateControlVMList);
                ObjectViewModel objVM = objLabel.DataContext as ObjectViewModel;
                objVM.IsClearButtonVisible = Visibility.Visible;
                objVM.ColumnCount = this.columCount;

                int posOffsetX = objectBlokRec.Left;
                int posOffsetY = objectBlokRec.Top;
                // The outline is grown by 2 on each side before scaling, so it surrounds the block
                // instead of covering its edge. Example: X=10, Width=50, scale 2 gives MarkPointX
                // "16" and MarkPointWidth "108".
                objVM.MarkPointX = ((objectBlokRec.X - 2) * MarkPointViewModel.scale).ToString();
                objVM.MarkPointY = ((objectBlokRec.Y - 2) * MarkPointViewModel.scale).ToString();
                objVM.MarkPointWidth = ((objectBlokRec.Width + 4) * MarkPointViewModel.scale).ToString();
                objVM.MarkPointHeight = ((objectBlokRec.Height + 4) * MarkPointViewModel.scale).ToString();

                // Only the object outline gets mouse handlers here; the item labels created below
                // get none in this method.
                objLabel.MouseDown += Control.ObjectLabel_MouseDown;
                objLabel.MouseMove += Control.ObjectLabel_MouseMove;

                foreach (Rect rect in result)
                {
                    //生成矩形,将MarkPoint对象添加到集合vol中
                    Label itemLabel = LabelFactory.CreatLabel(objLabel, ViewModel);
                    ObjectItemViewModel itemVM = itemLabel.DataContext as ObjectItemViewModel;
                    // Each rect is relative to the block, so it is shifted by the block's Left/Top
                    // before scaling. Example: rect.X=5, Left=10, scale 2 gives "30".
                    itemVM.MarkPointX = ((rect.X + posOffsetX) * MarkPointViewModel.scale).ToString();
                    itemVM.MarkPointY = ((rect.Y + posOffsetY) * MarkPointViewModel.scale).ToString();
                    itemVM.MarkPointWidth = ((rect.Width) * MarkPointViewModel.scale).ToString();
                    itemVM.MarkPointHeight = ((rect.Height) * MarkPointViewModel.scale).ToString();
                    ViewModel.CurrentGrid.Children.Add(itemLabel);
                }
                objVM.IsCloneButtonVisible = Visibility.Visible;
                // The outline is added after its items, so in the Grid it is drawn above them.
                ViewModel.CurrentGrid.Children.Add(objLabel);
            }
        }

        /// <summary>
        /// Names the positions over a mark that a cursor can take: the body, each corner, each
        /// edge, or none of these.
        /// </summary>
        public enum MouseCursorType
        {
            Mouse_Move,
            Mouse_LeftTop,
            Mouse_RightTop,
            Mouse_LeftBottom,
            Mouse_RightBottom,
            Mouse_Left,
            Mouse_Top,
            Mouse_Right,
            Mouse_Bottom,
            Mouse_Default
        }
        private delegate void voidDelegate();

    }
}
