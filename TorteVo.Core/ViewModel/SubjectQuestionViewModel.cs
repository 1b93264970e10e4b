/*
 * View models for a numbered question and its items, each item holding a flag and a rectangle.
 * Setting QuestionNum, ItemList or IsBack raises PropertyChanged with that property's name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GalaSoft.MvvmLight;
using System.Xml.Serialization;


namespace TorteVo.Core.ViewModel
{
    public class SubjectQuestionViewModel : ViewModelBase
    {
        private int questionNum = 
            0;
        public int QuestionNum
        {
            get { return this.questionNum; }
            set
            {
                this.questionNum = value;
                this.RaisePropertyChanged("QuestionNum");
            }
        }

        private List<SubjectQuestionItemViewModel> itemList = new List<SubjectQuestionItemViewModel>();
        /// <summary>
        /// Only replacing the whole list raises ItemList. Adding or removing items in place raises
        /// nothing, since List&lt;T&gt; sends no change notification.
        /// </summary>
        public List<SubjectQuestionItemViewModel> ItemList
        {
            get { return this.itemList; }
            set
            {
                this.itemList = value;
                this.RaisePropertyChanged("ItemList");
            }
        }

    }

    public class SubjectQuestionItemViewModel : ViewModelBase
    {
        private Boolean isBack = false;
        public Boolean IsBack
        {
            get { return this.isBack; }
            set
            {
                this.isBack = value;
                this.RaisePropertyChanged("IsBack");
            }
        }
        /// <summary>
        /// Rec is a public field, not a property, so assigning it raises no PropertyChanged.
        /// </summary>
        public Rectangle Rec = new Rectangle();
    }
}
