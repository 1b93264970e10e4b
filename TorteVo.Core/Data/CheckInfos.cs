/*
 * XML-serializable list of per-paper check flags. Each CheckInfoItem pairs a PaperID with an
 * IsChecked boolean inside a CheckInfoItemList array.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TorteVo.Core.Data
{
    /// <summary>
    /// The root element name is "PaperScanInfoData", not the class name, so only documents with
    /// that root deserialize into this type.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "PaperScanInfoData")]
    public class CheckInfos
    {
        /// <summary>
        /// Null until set or deserialized; a new instance has no list.
        /// </summary>
        private List<CheckInfoItem> checkInfoItemList;

        /// <summary>
        ///试卷数据
        /// </summary>
        [XmlArray("CheckInfoItemList")]
        [XmlArrayItem("CheckInfoItem")]
        public List<CheckInfoItem> CheckInfoItemList
        {
            get
            {
                return checkInfoItemList;
            }
            set
            {
                checkInfoItemList = value;
            }
        }
    }
    [Serializable]
    public class CheckInfoItem
    {
        private string paperID;
        [XmlElement(ElementName = "PaperID")]
        public string PaperID
        {
            get
            {
                return paperID;
            }
            set
            {
                paperID = value;
            }
        }

        private bool isChecked;
        [XmlElement(ElementName = "IsChecked")]
        public bool IsChecked
        {
            get
            {
                return isChecked;
            }
            set
            {
                isChecked = value;
            }
        }
    }
}
