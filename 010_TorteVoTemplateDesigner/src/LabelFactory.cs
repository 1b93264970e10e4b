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
                    AnchorViewModel anchor = new AnchorViewModel();
                    anchor.MarkPointName = anchor.MarkPointType + AnchorViewModel.AddCountTemp++;
                    vm.CurrentAnchorSignList.Add(anchor);
                    mark = anchor;
                    break;
                case TemplateControlViewModel.MarkPointType.SignArea:
                    vm.SignAreaSign = new SignAreaViewModel();
                    mark = vm.SignAreaSign;
                    break;
                case TemplateControlViewModel.MarkPointType.LackTest:
                    vm.LackTestSign = new LackTestViewModel();
                    mark = vm.LackTestSign;
                    break;
                case TemplateControlViewModel.MarkPointType.Violation:
                    vm.ViolationSign = new ViolationViewModel();
                    mark = vm.ViolationSign;
                    break;
                case TemplateControlViewModel.MarkPointType.Admission:
                    AdmissionViewModel admission = new AdmissionViewModel();
                    admission.MarkPointName = admission.MarkPointType + AdmissionViewModel.AddCountTemp++;
                    vm.AdmissionSignList.Add(admission);
                    mark = admission;
                    break;
                case TemplateControlViewModel.MarkPointType.Object:
                    ObjectViewModel objectMark = new ObjectViewModel();
                    objectMark.MarkPointName = objectMark.MarkPointType + ObjectViewModel.AddCountTemp++;
                    vm.CurrentObjectSignList.Add(objectMark);
                    mark = objectMark;
                    break;
                case TemplateControlViewModel.MarkPointType.Subjective:
                    SubjectViewModel subject = new SubjectViewModel();
                    subject.MarkPointName = subject.MarkPointType + SubjectViewModel.AddCountTemp++;
                    vm.CurrentSubjectSignList.Add(subject);
                    mark = subject;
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
            MarkPointViewModel mark;
            ObjectViewModel objectMark = parent.DataContext as ObjectViewModel;
            if (objectMark != null)
            {
                ObjectItemViewModel item = new ObjectItemViewModel { Parent = objectMark };
                item.MarkPointName = item.MarkPointType + ObjectItemViewModel.AddCountTemp++;
                objectMark.ObjectItemList.Add(item);
                mark = item;
            }
            else
            {
                AdmissionViewModel admission = (AdmissionViewModel)parent.DataContext;
                AdmissionItemViewModel item = new AdmissionItemViewModel { Parent = admission };
                item.MarkPointName = item.MarkPointType + AdmissionItemViewModel.AddCountTemp++;
                admission.AdmissionItemList.Add(item);
                mark = item;
            }
            return CreatLabel(mark, p);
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
