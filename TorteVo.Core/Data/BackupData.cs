/*
 * Describes a backup catalogue for XML serialization. BackupData is the root element and holds an
 * ExamDatas array. Each ExamData item carries an exam id, a backup time, a description and a save
 * path, all as plain strings, plus a list of paper ids. The XmlElement and XmlArray names fix the
 * tag names written and read by XmlSerializer. A property can be renamed freely, but changing an
 * attribute's element name stops existing files from mapping onto it.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
namespace TorteVo.Core.Data
{
    [Serializable]
    [XmlRoot(ElementName = "BackupData")]
    public class BackupData
    {
        /// <summary>
        /// Stays null until it is assigned or filled by deserialization, so callers must check it
        /// before iterating.
        /// </summary>
        private List<BackupExamData> examDatas;


        /// <summary>
        ///试卷数据
        /// </summary>
        [XmlArray("ExamDatas")]
        [XmlArrayItem("ExamData")]
        public List<BackupExamData> ExamDatas
        {
            get
            {
                return examDatas;
            }
            set
            {
                examDatas = value;
            }
        }
    }

    [Serializable]

    public class BackupExamData
    {
        private string examId;
        /// <summary>
        /// Element names mix casing ("examId", "backupTime", "discription", "SavePath").
        /// XmlSerializer matches them case-sensitively, so they must stay exactly as written.
        /// </summary>
        [XmlElement(ElementName = "examId")]
        public string ExamId
        {
            get
            {
                return examId;
            }
            set
            {
                examId = value;
            }
        }
        private string backupTime;
        [XmlElement(ElementName = "backupTime")]
        public string BackupTime
        {
            get
            {
                return backupTime;
            }
            set
            {
                backupTime = value;
            }
        }
        private string discription;
        [XmlElement(ElementName = "discription")]

        public string Discription
        {
            get
            {
                return discription;
            }
            set
            {
                discription = value;
            }
        }
        private string savePath;
        [XmlElement(ElementName = "SavePath")]

        public string SavePath
        {
            get
            {
                return savePath;
            }
            set
            {
                savePath = value;
            }
        }
        /// <summary>
        /// Starts as an empty list, so a new instance can be added to at once. A document without a
        /// paperIDList element leaves it empty rather than null.
        /// </summary>
        private List<string> paperIDList = new List<string>();
        [XmlArray("paperIDList")]
        [XmlArrayItem("paperID")]
        public List<string> PaperIDList
        {
            get
            {
                return paperIDList;
            }
            set
            {
                paperIDList = value;
            }
        }
    }
}
