/*
 * Wraps one exam record for display in a list. It copies the record's fields into bindable string
 * properties that raise change notifications when set, and numbers the row with the given sequence
 * number.
 */
using GalaSoft.MvvmLight;
using System.Collections.Concurrent;
using System.Windows;
using TorteVo.Core.Common;

namespace TorteVo.Core.ViewModel
{
    public class ExamInfoViewModel : ViewModelBase
    {
        /// <summary>
        /// Most values go straight into the fields, while Semester and Grade go through their
        /// setters; no binding is attached during construction, so the difference has no visible
        /// effect. For example, number 3 gives SN "3".
        /// </summary>
        public ExamInfoViewModel(int number, Data.ExamItem examItem)
        {
            sn = number.ToString();
            examName = examItem.KSMC;
            examType = examItem.KSLB;
            examTime = examItem.KSSJ;
            academicYear = examItem.XN;
            Semester = examItem.XQ;
            Grade = examItem.KSNJNAME;
            // Operate points at the row itself, which gives a binding on that column access to the
            // whole view model.
            Operate = this;

            ExamItem = examItem;
        }

        private string sn;

        public string SN
        {
            get
            {
                return sn;
            }
            set
            {
                sn = value;
                this.RaisePropertyChanged("SN");
            }
        }

        private string examName;

        public string ExamName
        {
            get
            {
                return examName;
            }
            set
            {
                examName = value;
                this.RaisePropertyChanged("ExamName");
            }
        }

        private string examType;

        public string ExamType
        {
            get
            {
                return examType;
            }
            set
            {
                examType = value;
                this.RaisePropertyChanged("ExamType");
            }
        }

        private string examTime;

        public string ExamTime
        {
            get
            {
                return examTime;
            }
            set
            {
                examTime = value;
                this.RaisePropertyChanged("ExamTime");
            }
        }

        private string academicYear;

        public string AcademicYear
        {
            get
            {
                return academicYear;
            }
            set
            {
                academicYear = value;
                this.RaisePropertyChanged("AcademicYear");
            }
        }

        private string semester;

        public string Semester
        {
            get
            {
                return semester;
            }
            set
            {
                semester = value;
                this.RaisePropertyChanged("Semester");
            }
        }

        private string grade;

        public string Grade
        {
            get
            {
                return grade;
            }
            set
            {
                grade = value;
                this.RaisePropertyChanged("Grade");
            }
        }

        private ExamInfoViewModel operate;

        /// <summary>
        /// The setter raises no change notification, so reassigning it does not refresh bound
        /// views.
        /// </summary>
        public ExamInfoViewModel Operate
        {
            get
            {
                return operate;
            }
            set
            {
                operate = value;
            }
        }

        /// <summary>
        /// Kept as given. Editing the display properties does not change this object, so callers
        /// that read it after an edit see the original values.
        /// </summary>
        public Data.ExamItem ExamItem;

        
    }
}
