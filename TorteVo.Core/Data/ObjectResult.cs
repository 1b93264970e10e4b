/*
 * Holds one question's objective answer for a scanned sheet as an XML-serializable,
 * change-notifying MVVM object. Each setter stores the value and raises PropertyChanged with that
 * property's own name, so bound views refresh. Instances are collected in
 * PaperScanInfoData.ObjectResultList.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using GalaSoft.MvvmLight;

namespace TorteVo.Core.Data
{
    [Serializable]
    public class ObjectResult : ViewModelBase  
    {
        //题型索引
        private string questionNum;
        [XmlElement("QuestionNum")]
        public string QuestionNum
        {
            get { return questionNum; }
            set { questionNum = value; RaisePropertyChanged("QuestionNum"); }
        }

        //小题索引
        private string smallQuestionNum = "1";
        /// <summary>
        /// Defaults to "1", so a result without sub-questions still carries sub-question index 1
        /// unless it is set.
        /// </summary>
        [XmlElement("SmallQuestionNum")]
        public string SmallQuestionNum
        {
            get { return smallQuestionNum; }
            set { smallQuestionNum = value; RaisePropertyChanged("SmallQuestionNum"); }
        }

        //题型结果
        private List<string> questionResult = new List<string>();
        /// <summary>
        /// Serializes as a QuestionResult element with one ResultItem child per string.
        /// </summary>
        [XmlArray("QuestionResult")]
        [XmlArrayItemAttribute("ResultItem")]
        public List<string> QuestionResult
        {
            get { return questionResult; }
            // Only replacing the whole list raises a notification; Add or Remove on the existing
            // list raises none, because List<string> reports no changes.
            set { questionResult = value; RaisePropertyChanged("QuestionResult"); }
        }

        //选项个数,必须于QuestionResult里的item个数相同
        private int choiceCount;
        [XmlElement("ChoiceCount")]
        public int ChoiceCount
        {
            get { return choiceCount; }
            set { choiceCount = value; RaisePropertyChanged("ChoiceCount"); }
        }

        private bool isHasSmallQuestion = false;
        [System.Xml.Serialization.XmlElement("IsHasSmallQuestion")]
        public bool IsHasSmallQuestion
        {
            get { return isHasSmallQuestion; }
            set { isHasSmallQuestion = value; RaisePropertyChanged("IsHasSmallQuestion"); }
        }
      
    }
}
