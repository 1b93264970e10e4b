/*
 * Builds one flat list of every discipline across all grades of the main view model and numbers
 * the entries for display. DisciplineInfoList holds the full set, and ShowList starts as a
 * separate list over the same objects. The two lists can therefore change membership
 * independently, while edits to a discipline show in both.
 */
using System.Windows;
using GalaSoft.MvvmLight;
using TorteVo.Core.ViewModel;
using System.Collections.Generic;

namespace TorteVo.PaperScanner.ViewModel
{
    public class PaperProcessViewModel : ViewModelBase
    {
        public MainWindowViewModel MainVM;
        private List<DetailDisciplineInfo> disciplineInfoList = new List<DetailDisciplineInfo>();
        public List<DetailDisciplineInfo> DisciplineInfoList
        {
            get { return this.disciplineInfoList; }
            set
            {
                this.disciplineInfoList = value;
                RaisePropertyChanged("DisciplineInfoList");
            }
        }

        private List<DetailDisciplineInfo> showList = new List<DetailDisciplineInfo>();
        public List<DetailDisciplineInfo> ShowList
        {
            get { return this.showList; }
            set
            {
                this.showList = value;
                RaisePropertyChanged("ShowList");
            }
        }

        public PaperProcessViewModel(MainWindowViewModel mainVM)
        {
            this.MainVM = mainVM;
            this.DisciplineInfoList.Clear();
            int i = 1;
            foreach (DetailGradeInfo item in mainVM.DetailGradeInfoList)
            {
                foreach (DetailDisciplineInfo info in item.DetailDisciplineInfoList)
                {
                    // SN keeps counting across grades without restarting, so two grades with 2 and
                    // 3 disciplines get 1 to 5. The number is written onto the shared objects and
                    // replaces any earlier SN.
                    info.SN = i;
                    this.DisciplineInfoList.Add(info);
                    i++;
                }
            }
            showList = new List<DetailDisciplineInfo>(DisciplineInfoList); 
        }
    }

}
