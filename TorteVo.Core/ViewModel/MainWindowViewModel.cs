/*
 * Main window state for one exam. The constructor records the exam, builds one DetailGradeInfo per
 * grade detail, and publishes the exam's ID through a static field. CurrentExamName combines the
 * exam name with the chosen semester. The setters of both inputs raise its change notice, so the
 * displayed name follows either edit.
 */
using TorteVo.Core.Config;
using TorteVo.Core.Data;
using System;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;


namespace TorteVo.Core.ViewModel
{
    public class MainWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Static and never assigned in this class.
        /// </summary>
        public static IntPtr hwnd;
        private ObservableCollection<DetailGradeInfo> detailGradeInfoList = new ObservableCollection<DetailGradeInfo>();
        private ExamInfoViewModel examInfo;
        private string appShowName = "";
        private Core.Data.ExamDetailInfo examDetailInfo;
        private string grade;
        private string selectSemester;
        private DetailGradeInfo selectGrade;

        public ObservableCollection<DetailGradeInfo> DetailGradeInfoList
        {
            get { return detailGradeInfoList; }
            set
            {
                detailGradeInfoList = value;
                RaisePropertyChanged("DetailGradeInfoList");
            }
        }

        /// <summary>
        /// Static, so any code can read the current exam's ID without an instance; each
        /// construction overwrites it, and the most recently built view model wins.
        /// </summary>
        public static string ExamID = null;

        public MainWindowViewModel(ExamInfoViewModel examInfo, Core.Data.ExamDetailInfo examDetailInfo)
        {
            ExamID = examInfo.ExamItem.ID;
            // Fixed at construction from the version constant; AppShowName has no setter.
            this.appShowName = "阅卷系统客户端" + MainConstantConfig.Version;
            this.examInfo = examInfo;
            this.examDetailInfo = examDetailInfo;

            // Fields are set directly here, so no PropertyChanged is raised; the list holds grades
            // in the order of examDetailInfo.GradeDetals.
            detailGradeInfoList = new ObservableCollection<DetailGradeInfo>();
            foreach (var item in examDetailInfo.GradeDetals)
            {
                var info = new DetailGradeInfo(item);
                detailGradeInfoList.Add(info);
            }
        }

        public string AppShowName
        {
            get { return appShowName; }
        }

        public ExamInfoViewModel ExamInfo
        {
            get { return examInfo; }
            set { examInfo = value; RaisePropertyChanged("ExamInfo"); RaisePropertyChanged("CurrentExamName"); }
        }

        public Core.Data.ExamDetailInfo ExamDetailInfo
        {
            get { return examDetailInfo; }
            // Replacing ExamDetailInfo does not rebuild DetailGradeInfoList, which still reflects
            // the details given to the constructor.
            set { examDetailInfo = value; RaisePropertyChanged("ExamDetailInfo"); }
        }

        public string Grade
        {
            get { return grade; }
            set
            {
                grade = value;
                RaisePropertyChanged("Grade");
            }
        }

        public string SelectSemester
        {
            get { return selectSemester; }
            set
            {
                selectSemester = value;
                RaisePropertyChanged("SelectSemester");
                RaisePropertyChanged("CurrentExamName");
            }
        }

        public string CurrentExamName
        {
            // Concatenation treats a null semester as empty: with ExamName "Final" and no semester
            // chosen, the result is "Final". If ExamInfo is null, this getter throws.
            get { return ExamInfo.ExamName + SelectSemester; }
        }

        public DetailGradeInfo SelectGrade
        {
            get { return selectGrade; }
            set
            {
                selectGrade = value;
                RaisePropertyChanged("SelectGrade");
            }
        }

    }
}
