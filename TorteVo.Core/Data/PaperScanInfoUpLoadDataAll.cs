/*
 * Upload-side counterparts of PaperScanInfoDataAll and PaperScanInfoData, with lower-case element
 * names such as examId, students/student, sno, absent and groupType. The field set is reduced to
 * the admission number, absence and violation flags, per-question answers as ObjectResultUpload,
 * rectangles and card type. The scan record's status, timing and upload-tracking fields have no
 * place here, and the root element is again PaperScanInfoData.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using GalaSoft.MvvmLight;

namespace TorteVo.Core.Data
{
    /// <summary>
    /// 上传集合
    /// </summary>
    [Serializable]
    [XmlRoot("PaperScanInfoData")]
    public class PaperScanInfoUpLoadDataAll
    {
        private string examId;
        [XmlElement("examId")]
        public string ExamId
        {
            get { return examId; }
            set { examId = value; }
        }

        private string paperId;
        [XmlElement("paperId")]
        public string PaperId
        {
            get { return paperId; }
            set { paperId = value; }
        }

        /// <summary>
        /// Not initialized, so Students is null until assigned, while each student's lists below
        /// start empty.
        /// </summary>
        private List<PaperScanInfoUpLoadData> students;
        [XmlArrayItem("student")]
        [XmlArray("students")]
        public List<PaperScanInfoUpLoadData> Students
        {
            get { return students; }
            set { students = value; }
        }
    }
    /// <summary>
    /// 上传
    /// </summary>
    [Serializable]
    public class PaperScanInfoUpLoadData
    {
        //准考证
        private string admissionNumber;
        [XmlElement("sno")]
        public string AdmissionNumber
        {
            get { return admissionNumber; }
            set { admissionNumber = value; }
        }

        //缺考标识
        private string lackTest;
        [XmlElement("absent")]
        public string LackTest
        {
            get { return lackTest; }
            set { lackTest = value; }
        }

        //违纪标志
        private string violation;
        [XmlElement("violation")]
        public string Violation
        {
            get { return violation; }
            set { violation = value; }
        }

        //客观结果
        private List<ObjectResultUpload> objectResultList = new List<ObjectResultUpload>();
        /// <summary>
        /// Each answer is written as a question element inside questions and carries qno, answer
        /// and qco.
        /// </summary>
        [XmlArray("questions")]
        [XmlArrayItemAttribute("question")]
        public List<ObjectResultUpload> ObjectResultList
        {
            get { return objectResultList; }
            set { objectResultList = value; }
        }

        //矩形匹配块
        private List<SubjectRec> subjectRecs = new List<SubjectRec>();
        [XmlArray("subjectRecs")]
        [XmlArrayItem("subjectRec")]
        public List<SubjectRec> SubjectRecs
        {
            get { return subjectRecs; }
            set { subjectRecs = value; }
        }

        //答卷类型
        private string cardType;
        /// <summary>
        /// CardType is serialized as groupType here but as PaperType in PaperScanInfoData, so
        /// converting between the two must copy it by property, not by element name.
        /// </summary>
        [XmlElement("groupType")]
        public string CardType
        {
            get { return cardType; }
            set { cardType = value; }
        }
    }  
}
