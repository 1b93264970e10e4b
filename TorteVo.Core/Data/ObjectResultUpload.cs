/*
 * The upload form of a question's answer, serialized with the short element names qno, answer and
 * qco. Unlike ObjectResult, the answer is a single string rather than a list, and there is no
 * sub-question index. Each setter raises PropertyChanged, and items fill
 * PaperScanInfoUpLoadData.ObjectResultList.
 */
using System;
using System.Xml.Serialization;
using GalaSoft.MvvmLight;

namespace TorteVo.Core.Data
{
    /// <summary>
    /// 上传
    /// </summary>
    [Serializable]
    public class ObjectResultUpload : ViewModelBase  
    {
        //题型索引
        private string questionNum;
        [XmlElement("qno")]
        public string QuestionNum
        {
            get { return questionNum; }
            set { questionNum = value; RaisePropertyChanged("QuestionNum"); }
        }

        //题型结果
        private string questionResult;
        [XmlElement("answer")]
        public string QuestionResult
        {
            get { return questionResult; }
            set { questionResult = value; RaisePropertyChanged("QuestionResult"); }
        }

        //选项个数,必须于QuestionResult里的item个数相同
        private int choiceCount;
        [XmlElement("qco")]
        public int ChoiceCount
        {
            get { return choiceCount; }
            set { choiceCount = value; RaisePropertyChanged("ChoiceCount"); }
        }
    }
}
