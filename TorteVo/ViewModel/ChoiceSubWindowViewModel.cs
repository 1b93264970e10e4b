/*
 * View model holding the bindable collection of academic-year items for a choice window; the
 * constructor adds nothing, so the list starts empty.
 */
using GalaSoft.MvvmLight;
using TorteVo.Models;
using System.Collections.ObjectModel;

namespace TorteVo.ViewModel
{
    public class ChoiceSubWindowViewModel : ViewModelBase
    {
        public ObservableCollection<AcademicYearItem> AcademicYearList
        {
            get
            {
                return this.academicYearList;
            }

            set
            {
                this.academicYearList = value;
                this.RaisePropertyChanged("AcademicYearList");
            }
        }

        /// <summary>
        /// Initialized inline, so bindings see an empty collection, not null, until it is replaced.
        /// </summary>
        private ObservableCollection<AcademicYearItem> academicYearList = new ObservableCollection<AcademicYearItem>();

        public ChoiceSubWindowViewModel()
        {

        }
    }
}
