/*
 * Holds the alignment data of one student's scanned sheets in a form XmlSerializer can write under
 * a PaperImageData root, leaving the bitmaps out. The list constructor copies each
 * PaperImageClass, in enumeration order, through PaperImageDate's copying constructor. Both types
 * keep parameterless constructors, which XmlSerializer needs when reading the XML back.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using TorteVo.Core.ViewModel;

namespace TorteVo.Core.Data
{
    /// <summary>
    /// 一名学生各张试卷的图像数据（不含图片本身）
    /// </summary>
    [Serializable]
    [XmlRoot("PaperImageData")]
    public class PaperImageDateAll
    {
        private List<PaperImageDate> paperImages = new List<PaperImageDate>();
        [XmlArray("PaperImages")]
        [XmlArrayItem("PaperImage")]
        public List<PaperImageDate> PaperImages
        {
            get { return paperImages; }
            set { paperImages = value; }
        }

        public PaperImageDateAll()
        {
        }

        /// <summary>
        /// images must not be null; an empty sequence leaves PaperImages empty.
        /// </summary>
        public PaperImageDateAll(IEnumerable<PaperImageClass> images)
        {
            foreach (PaperImageClass image in images)
            {
                paperImages.Add(new PaperImageDate(image));
            }
        }
    }

    /// <summary>
    /// PaperImageClass 中除图片以外的数据
    /// </summary>
    [Serializable]
    public class PaperImageDate
    {
        public int offsetX1;
        public int offsetX2;
        public int offsetY1;
        public int offsetY2;
        public bool isMatched;
        public int pageCount;
        public double angle1;
        public double angle2;
        public int anchorP1X;
        public int anchorP1Y;
        public int anchorP2X;
        public int anchorP2Y;
        /// <summary>
        /// These defaults hold only for objects made by the parameterless constructor, for example
        /// when XmlSerializer reads an element that lacks these fields.
        /// </summary>
        public double probe1 = 1f;
        public double probe2 = 1f;
        public string imageFilePath1 = "";
        public string imageFilePath2 = "";
        public bool isFace = true;

        public PaperImageDate()
        {
        }

        public PaperImageDate(PaperImageClass image)
        {
            offsetX1 = image.offsetX1;
            offsetX2 = image.offsetX2;
            offsetY1 = image.offsetY1;
            offsetY2 = image.offsetY2;
            isMatched = image.isMatched;
            pageCount = image.pageCount;
            angle1 = image.angle1;
            angle2 = image.angle2;
            // The anchor Points are flattened into separate public X and Y fields, and those
            // fields are what get serialized.
            anchorP1X = image.anchorP1.X;
            anchorP1Y = image.anchorP1.Y;
            anchorP2X = image.anchorP2.X;
            anchorP2Y = image.anchorP2.Y;
            probe1 = image.probe1;
            probe2 = image.probe2;
            imageFilePath1 = image.imageFilePath1;
            imageFilePath2 = image.imageFilePath2;
            isFace = image.isFace;
        }
    }
}
