using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TorteVo.Core.ViewModel;
using TorteVo.TemplateDesigner.ViewModel;

namespace TorteVo.TemplateDesigner
{
    /// <summary>
    /// Makes the red-framed Label of a mark together with its view model, linked both ways
    /// (DataContext and LabelControl), at the point p of the page grid with size 0. The caller adds
    /// the label to a grid and hooks its mouse handlers.
    /// </summary>
    public static class LabelFactory
    {
        /// <summary>
        /// A mark of vm.CurrentMarkPointType, recorded in vm's list or single sign of that type and
        /// named after its type and the type's running count. The counts are static, so numbering
        /// runs on over all the sheets in all.
        /// </summary>
        public static Label CreatLabel(TemplateControlViewModel vm, List<TemplateControlViewModel> all, Point p = default(Point))
        {
            MarkPointViewModel mark;
            switch (vm.CurrentMarkPointType)
            {
                case TemplateControlViewModel.MarkPointType.AnchorPoint:
                    mark = Numbered(new AnchorViewModel(), vm.CurrentAnchorSignList, AnchorViewModel.AddCountTemp++);
                    break;
                case TemplateControlViewModel.MarkPointType.SignArea:
                    mark = vm.SignAreaSign = new SignAreaViewModel();
                    break;
                case TemplateControlViewModel.MarkPointType.LackTest:
                    mark = vm.LackTestSign = new LackTestViewModel();
                    break;
                case TemplateControlViewModel.MarkPointType.Violation:
                    mark = vm.ViolationSign = new ViolationViewModel();
                    break;
                case TemplateControlViewModel.MarkPointType.Admission:
                    mark = Numbered(new AdmissionViewModel(), vm.AdmissionSignList, AdmissionViewModel.AddCountTemp++);
                    break;
                case TemplateControlViewModel.MarkPointType.Object:
                    mark = Numbered(new ObjectViewModel(), vm.CurrentObjectSignList, ObjectViewModel.AddCountTemp++);
                    break;
                case TemplateControlViewModel.MarkPointType.Subjective:
                    mark = Numbered(new SubjectViewModel(), vm.CurrentSubjectSignList, SubjectViewModel.AddCountTemp++);
                    break;
                default:
                    throw new ArgumentException("no mark type chosen: " + vm.CurrentMarkPointType);
            }
            if (string.IsNullOrEmpty(mark.MarkPointName))
            {
                mark.MarkPointName = mark.MarkPointType;
            }
            return CreatLabel(mark, p);
        }

        /// <summary>
        /// An item (option box or admission digit) of the objective or admission region whose label
        /// is parent, added to that region's item list.
        /// </summary>
        public static Label CreatLabel(Label parent, TemplateControlViewModel vm, Point p = default(Point))
        {
            ObjectViewModel objectMark = parent.DataContext as ObjectViewModel;
            if (objectMark != null)
            {
                return CreatLabel(Numbered(new ObjectItemViewModel { Parent = objectMark }, objectMark.ObjectItemList, ObjectItemViewModel.AddCountTemp++), p);
            }
            AdmissionViewModel admission = (AdmissionViewModel)parent.DataContext;
            return CreatLabel(Numbered(new AdmissionItemViewModel { Parent = admission }, admission.AdmissionItemList, AdmissionItemViewModel.AddCountTemp++), p);
        }

        private static T Numbered<T>(T mark, ICollection<T> list, int count) where T : MarkPointViewModel
        {
            mark.MarkPointName = mark.MarkPointType + count;
            list.Add(mark);
            return mark;
        }

        private static Label CreatLabel(MarkPointViewModel mark, Point p)
        {
            Label label = new Label
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                BorderThickness = new Thickness(1.5),
                BorderBrush = Brushes.Red,
                Margin = new Thickness(p.X, p.Y, 0, 0),
                Width = 0,
                Height = 0
            };
            label.DataContext = mark;
            mark.LabelControl = label;
            mark.SetLabelOriginalMarginAndWH(p.X, p.Y, 0, 0);
            return label;
        }
    }
}
