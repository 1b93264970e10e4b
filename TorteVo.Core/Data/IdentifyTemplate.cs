/*
 * Holds one recognition template's settings as bindable properties. Each setter stores the value
 * and raises PropertyChanged under the property's own name so bound views refresh. The three count
 * properties keep text but accept only strings that parse as integers in their range. Any other
 * input is dropped silently with no notification, so the model keeps its previous value.
 * ExamCurrentPageCount is the exception: it stores anything and never notifies.
 */
using System.Windows;

namespace TorteVo.Core.Data
{
    public class IdentifyTemplate : GalaSoft.MvvmLight.ViewModelBase
    {
        string templateName;
        public string TemplateName
        {
            get { return templateName; }
            set { templateName = value; RaisePropertyChanged("TemplateName"); }
        }

        string templatePath;
        public string TemplatePath
        {
            get { return templatePath; }
            set { templatePath = value; RaisePropertyChanged("TemplatePath"); }
        }

        /// <summary>
        /// Kept as text for binding, starting at "8"; the setter accepts only whole numbers of 1 or
        /// more, so "0", "-3" or "abc" leave the stored value unchanged and raise no change.
        /// </summary>
        private string admissionNumCount = "8";
        public string AdmissionNumCount
        {
            get { return admissionNumCount; }
            set
            {
                int num = 0;
                // A value that fails to parse is ignored without any error, so the getter keeps
                // returning the last accepted text.
                if (int.TryParse(value, out num))
                {
                    if (num < 1)
                    {
                        return;
                    }

                    // The original text is stored, not the parsed number: int.TryParse allows
                    // surrounding spaces and a sign, so " 08" passes and is kept as " 08".
                    admissionNumCount = value;
                    RaisePropertyChanged("AdmissionNumCount");
                }
            }
        }

        /// <summary>
        /// Only values parsing to 1 or 2 pass the range check; for example "3" fails num &gt; 2 and
        /// "0" fails num &lt; 1, and both leave the old text in place.
        /// </summary>
        string pageCount = "2";
        public string PageCount
        {
            get { return pageCount; }
            set
            {
                int num = 0;
                if (int.TryParse(value, out num))
                {
                    if (num > 2 || num < 1)
                    {
                        return;
                    }

                    pageCount = value;
                    RaisePropertyChanged("PageCount");
                }
            }
        }

        /// <summary>
        /// Accepts any whole number from 1 up, with no upper bound, unlike PageCount.
        /// </summary>
        private string examPageCount = "1";
        public string ExamPageCount
        {
            get { return examPageCount; }
            set
            {
                int num = 0;
                if (int.TryParse(value, out num))
                {
                    if (num < 1)
                    {
                        return;
                    }

                    examPageCount = value;
                    RaisePropertyChanged("ExamPageCount");
                }
            }
        }

        private string examCurrentPageCount = "1";
        public string ExamCurrentPageCount
        {
            get { return examCurrentPageCount; }
            // Stores any string without parsing or range checks and raises no PropertyChanged, so
            // bound views do not see changes made through this setter.
            set { examCurrentPageCount = value; }
        }

        bool isFromCompositionExam;
        public bool IsFromCompositionExam
        {
            get { return isFromCompositionExam; }
            set { isFromCompositionExam = value; RaisePropertyChanged("IsFromCompositionExam"); }
        }

        bool isNoAdmission;
        public bool IsNoAdmission
        {
            get { return isNoAdmission; }
            set { isNoAdmission = value; RaisePropertyChanged("IsNoAdmission"); }
        }

        bool isVerticalBarCode;
        public bool IsVerticalBarCode
        {
            get { return isVerticalBarCode; }
            set { isVerticalBarCode = value; RaisePropertyChanged("IsVerticalBarCode"); }
        }

        /// <summary>
        /// Starts true, unlike the other flags here, which start false.
        /// </summary>
        bool isNotBarCode = true;
        public bool IsNotBarCode
        {
            get { return isNotBarCode; }
            set { isNotBarCode = value; RaisePropertyChanged("IsNotBarCode"); }
        }

        bool isAutoAnchor;
        public bool IsAutoAnchor
        {
            get { return isAutoAnchor; }
            set { isAutoAnchor = value; RaisePropertyChanged("IsAutoAnchor"); }
        }

        bool isVirtualAnchor;
        public bool IsVirtualAnchor
        {
            get { return isVirtualAnchor; }
            set { isVirtualAnchor = value; RaisePropertyChanged("IsVirtualAnchor"); }
        }

        /// <summary>
        /// Defaults to the string "横向"; the setter accepts any string without checking it against a
        /// fixed set.
        /// </summary>
        string itemDirect = "横向";
        public string ItemDirect
        {
            get { return itemDirect; }
            set { itemDirect = value; RaisePropertyChanged("ItemDirect"); }
        }

        bool isExamPageHorizontal = true;
        public bool IsExamPageHorizontal
        {
            get { return isExamPageHorizontal; }
            set { isExamPageHorizontal = value; RaisePropertyChanged("IsExamPageHorizontal"); }
        }
    }
}
