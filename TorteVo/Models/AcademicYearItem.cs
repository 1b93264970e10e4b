/*
 * Bindable models for a two-level checklist. An AcademicYearItem holds an ExamGrade label, its own
 * check state and a list of SubItem children, and each SubItem has a check state and text. Every
 * setter stores the value and raises PropertyChanged with the property's name, even when the value
 * is unchanged.
 */
namespace TorteVo.Models
{
    using GalaSoft.MvvmLight;
    using System.Collections.Generic;

    public class AcademicYearItem : ViewModelBase
    {
        private string examGrade;

        public string ExamGrade
        {
            get { return this.examGrade; }
            set
            {
                this.examGrade = value;
                this.RaisePropertyChanged("ExamGrade");
            }
        }

        /// <summary>
        /// This is a plain List, so adding or removing children in place raises no notification;
        /// only assigning a new list updates bindings.
        /// </summary>
        private List<SubItem> subItems;

        public List<SubItem> SubItems
        {
            get { return this.subItems; }
            set
            {
                this.subItems = value;
                this.RaisePropertyChanged("SubItems");
            }
        }
        private bool isCheck;

        public bool IsCheck
        {
            get { return this.isCheck; }
            set
            {
                this.isCheck = value;
                this.RaisePropertyChanged("IsCheck");
            }
        }
    }

    public class SubItem : ViewModelBase
    {
        private bool isCheck;

        public bool IsCheck
        {
            get { return this.isCheck; }
            set
            {
                this.isCheck = value;
                this.RaisePropertyChanged("IsCheck");
            }
        }

        private string text;

        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                this.RaisePropertyChanged("Text");
            }
        }
    }
}
