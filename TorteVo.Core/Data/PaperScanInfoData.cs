/*
 * A plain XML-serializable record of one scanned answer sheet. It holds the admission number,
 * absence and violation flags, objective answers and rectangle positions, plus string status and
 * time fields for scanning, matching, scoring, score return and upload. Properties only store
 * values and raise no notifications. Flags and times are kept as text, so their allowed values are
 * set by whatever writes them. Records are grouped in PaperScanInfoDataAll.Students, and
 * PaperScanInfoUpLoadData carries a reduced subset under other element names.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TorteVo.Core.Data
{
    [Serializable]
    [XmlRoot("PaperScanInfoData")]
    public class PaperScanInfoData
    {
        //准考证
        private string admissionNumber;
        /// <summary>
        /// The single admission number is stored apart from AdmissionNumberList, and nothing in
        /// this class ties the two together.
        /// </summary>
        [XmlElement("AdmissionNumber")]
        public string AdmissionNumber
        {
            get { return admissionNumber; }
            set { admissionNumber = value; }
        }

        //准考证List
        private List<string> admissionNumberList = new List<string>();
        /// <summary>
        /// XmlElement on a list writes each entry as its own AdmissionNumberList element directly
        /// under the root, with no wrapping element, unlike ObjectResultList, which uses XmlArray.
        /// </summary>
        [XmlElement("AdmissionNumberList")]
        public List<string> AdmissionNumberList
        {
            get { return admissionNumberList; }
            set { admissionNumberList = value; }
        }

        //缺考标识
        private string lackTest;
        [XmlElement("LackTest")]
        public string LackTest
        {
            get { return lackTest; }
            set { lackTest = value; }
        }

        //违纪标志
        private string violation;
        [XmlElement("Violation")]
        public string Violation
        {
            get { return violation; }
            set { violation = value; }
        }

        //客观结果
        private List<ObjectResult> objectResultList = new List<ObjectResult>();
        /// <summary>
        /// Wrapped in one ObjectResultList element with an ObjectResult child per item; the field
        /// is initialized so a new record can be filled with Add without a null check.
        /// </summary>
        [XmlArray("ObjectResultList")]
        [XmlArrayItemAttribute("ObjectResult")]
        public List<ObjectResult> ObjectResultList
        {
            get { return objectResultList; }
            set { objectResultList = value; }
        }

        //客观结果转XML字符串
        private string objectResultStr;
        /// <summary>
        /// Nothing here keeps this string in step with ObjectResultList; both are serialized side
        /// by side, and whoever fills one must fill the other.
        /// </summary>
        [XmlElement("ObjectResultStr")]
        public string ObjectResultStr
        {
            get { return objectResultStr; }
            set { objectResultStr = value; }
        }

        //扫描状态
        private string scanState;
        [XmlElement("ScanState")]
        public string ScanState
        {
            get { return scanState; }
            set { scanState = value; }
        }

        //扫描描述
        private string stateDescribe;
        [XmlElement("StateDescribe")]
        public string StateDescribe
        {
            get { return stateDescribe; }
            set { stateDescribe = value; }
        }

        //答卷类型
        private string cardType;
        /// <summary>
        /// The property is named CardType but is serialized as PaperType, so XML readers must look
        /// for PaperType.
        /// </summary>
        [XmlElement("PaperType")]
        public string CardType
        {
            get { return cardType; }
            set { cardType = value; }
        }

        //其他提示
        private string otherTip;
        [XmlElement("OtherTip")]
        public string OtherTip
        {
            get { return otherTip; }
            set { otherTip = value; }
        }

        //扫描时间
        private string scanTime;
        /// <summary>
        /// Time is kept as free text; no format is enforced or parsed here.
        /// </summary>
        [XmlElement("ScanTime")]
        public string ScanTime
        {
            get { return scanTime; }
            set { scanTime = value; }
        }

        //考号状态标志
        private string admissionState;
        [XmlElement("AdmissionState")]
        public string AdmissionState
        {
            get { return admissionState; }
            set { admissionState = value; }
        }

        //流程状态标志
        private string processState;
        [XmlElement("ProcessState")]
        public string ProcessState
        {
            get { return processState; }
            set { processState = value; }
        }

        //评分人
        private string checkPerson;
        [XmlElement("CheckPerson")]
        public string CheckPerson
        {
            get { return checkPerson; }
            set { checkPerson = value; }
        }

        //评分时间
        private string checkTime;
        [XmlElement("CheckTime")]
        public string CheckTime
        {
            get { return checkTime; }
            set { checkTime = value; }
        }

        //回分状态标志
        private string distributionState;
        [XmlElement("DistributionState")]
        public string DistributionState
        {
            get { return distributionState; }
            set { distributionState = value; }
        }

        //回分时间
        private string distributionTime;
        [XmlElement("DistributionTime")]
        public string DistributionTime
        {
            get { return distributionTime; }
            set { distributionTime = value; }
        }

        //数据库上传
        private string isUpLoad;
        /// <summary>
        /// Database upload and image upload are tracked by two separate flags, so one can be set
        /// while the other is not.
        /// </summary>
        [XmlElement("IsUpLoad")]
        public string IsUpLoad
        {
            get { return isUpLoad; }
            set { isUpLoad = value; }
        }

        //图片上传
        private string isImageUpLoad;
        [XmlElement("IsImageUpLoad")]
        public string IsImageUpLoad
        {
            get { return isImageUpLoad; }
            set { isImageUpLoad = value; }
        }

        //记录是否已经匹配信息

        private string isMatched;
        [XmlElement("IsMatched")]
        public string IsMatched
        {
            get { return isMatched; }
            set { isMatched = value; }
        }

        private List<SubjectRec> subjectRecs = new List<SubjectRec>();
        /// <summary>
        /// Serialized as a subjectRecs wrapper with lower-case subjectRec items, the same names
        /// PaperScanInfoUpLoadData uses, so rectangle data has one XML shape in both forms.
        /// </summary>
        [XmlArrayItem("subjectRec")]
        [XmlArray("subjectRecs")]
        public List<SubjectRec> SubjectRecs
        {
            get { return subjectRecs; }
            set { subjectRecs = value; }
        }
        
        //图片路径
        private string sourcePath;
        [XmlElement("SourcePath")]
        public string SourcePath
        {
            get { return sourcePath; }
            set { sourcePath = value; }
        }
    }
}
