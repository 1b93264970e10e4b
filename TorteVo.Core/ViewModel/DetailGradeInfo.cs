/*
 * Wraps one grade for display. The constructor builds one DetailDisciplineInfo per course entry of
 * a GradeDetail, and the view tracks the chosen one through SelectDiscipline.
 */
using TorteVo.Core.Data;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Collections.Generic;

namespace TorteVo.Core.ViewModel
{
    public class DetailGradeInfo : ViewModelBase
    {
        string grade;
        private List<DetailDisciplineInfo> detailDisciplineInfoList = new List<DetailDisciplineInfo>();
        private DetailDisciplineInfo selectDiscipline;

        public List<DetailDisciplineInfo> DetailDisciplineInfoList
        {
            get { return detailDisciplineInfoList; }
            set
            {
                detailDisciplineInfoList = value;
                RaisePropertyChanged("DetailDisciplineInfoList");
            }
        }

        /// <summary>
        /// Takes the grade name from gradeDetail.Name, then adds one DetailDisciplineInfo per entry
        /// in gradeDetail.Kc, in order. Each entry is given that grade name and the same
        /// gradeDetail.Stu value. Fields are set directly, so no PropertyChanged is raised during
        /// construction.
        /// </summary>
        public DetailGradeInfo(GradeDetail gradeDetail)
        {
            grade = gradeDetail.Name;
            detailDisciplineInfoList.Clear();
            foreach (var item in gradeDetail.Kc)
            {
                DetailDisciplineInfo info = new DetailDisciplineInfo(grade, item, gradeDetail.Stu);
                detailDisciplineInfoList.Add(info);
            }
        }

        public string Grade
        {
            get { return grade; }
            set
            {
                // Changing Grade later does not rebuild the discipline list, so every existing
                // DetailDisciplineInfo still holds the grade name it was constructed with.
                grade = value;
                RaisePropertyChanged("Grade");
            }
        }
        public DetailDisciplineInfo SelectDiscipline
        {
            get { return selectDiscipline; }
            set
            {
                selectDiscipline = value;
                RaisePropertyChanged("SelectDiscipline");
            }
        }
    }
}
