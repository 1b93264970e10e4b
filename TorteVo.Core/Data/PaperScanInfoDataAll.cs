/*
 * A batch wrapper for one exam paper that holds the exam and paper ids plus the scanned student
 * records, each written as a Student element inside Students. Its root element is named
 * PaperScanInfoData, the same as the single-record class.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TorteVo.Core.Data
{
    /// <summary>
    /// 学生客观题和扫描状态的结果集合
    /// </summary>
    [Serializable]
    [XmlRoot("PaperScanInfoData")]
    public class PaperScanInfoDataAll
    {
        private string examId;
        [XmlElement("ExamId")]
        public string ExamId
        {
            get { return examId; }
            set { examId = value; }
        }

        private string paperId;
        [XmlElement("PaperId")]
        public string PaperId
        {
            get { return paperId; }
            set { paperId = value; }
        }

        /// <summary>
        /// Students has no initializer, so it is null until it is set.
        /// </summary>
        private List<PaperScanInfoData> students;
        [XmlArray("Students")]
        [XmlArrayItem("Student")]
        public List<PaperScanInfoData> Students
        {
            get { return students; }
            set { students = value; }
        }
    }
}
