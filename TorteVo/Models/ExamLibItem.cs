/*
 * Wraps an ExamItem as a bindable row for an exam list. The constructor copies six of the item's
 * fields into backing fields and keeps the item itself. Each property setter raises a change
 * notification so bound views refresh. IsChecked starts false and holds the row's selection state.
 */
using GalaSoft.MvvmLight;
using TorteVo.Core.Data;

namespace TorteVo.Models
{
    public class ExamLibItem:ViewModelBase
    {
        /// <summary>
        /// Ends up referencing the item passed to the constructor; the display properties are
        /// copies taken at construction, so their setters never write back to it.
        /// </summary>
        public ExamItem ExamItem = new ExamItem();
        private bool isChecked;
        private string examName;
        private string examType;
        private string examTime;
        private string academicYear;
        private string semester;
        private string grade;
        /// <summary>
        /// Each display value is read once here, so later changes to examItem do not show; a null
        /// examItem throws on first field access.
        /// </summary>
        public ExamLibItem(ExamItem examItem)
        {
            isChecked = false;
            examName = examItem.KSMC;
            examType = examItem.KSLB;
            examTime = examItem.KSSJ;
            academicYear = examItem.XN;
            semester = examItem.XQ;
            grade = examItem.KSNJNAME;
            ExamItem = examItem;
        }

        /// <summary>
        /// The name string given to RaisePropertyChanged must match the property name exactly, or
        /// bindings will not refresh; renaming a property means renaming its string too.
        /// </summary>
        public bool IsChecked {
            get { return isChecked; }
            set {
                isChecked = value;
                RaisePropertyChanged("IsChecked");
            }
        }

        public string ExamName {
            get { return examName; }
            set {
                examName = value;
                RaisePropertyChanged("ExamName");
            }
        }

        public string ExamType {
            get { return examType; }
            set {
                examType = value;
                RaisePropertyChanged("ExamType");
            }
        }

        public string ExamTime {
            get { return examTime; }
            set {
                examTime = value;
                RaisePropertyChanged("ExamTime");
            }
        }

        public string AcademicYear {
            get { return academicYear; }
            set {
                academicYear = value;
                RaisePropertyChanged("AcademicYear");
            }
        }

        public string Semester {
            get { return semester; }
            set {
                semester = value;
                RaisePropertyChanged("Semester");
            }
        }
        public string Grade {
            get { return grade; }
            set {
                grade = value;
                RaisePropertyChanged("Grade");
            }
        }

    }
}
