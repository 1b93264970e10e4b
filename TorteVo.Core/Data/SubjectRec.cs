/*
 * Describes one cut rectangle on a scanned sheet: its block number, its top-left corner and size
 * in the source image, and where that corner landed after matching into the new image. It also
 * carries a back-side flag and a page count. Every field except Angle is serialized under a
 * lower-case element name; Angle is XmlIgnore, so a rotation angle is lost on a round trip through
 * XML.
 */
using System;
using System.Xml.Serialization;

namespace TorteVo.Core.Data
{
    [Serializable]
    public class SubjectRec
    {
        //矩形块要切割的切割区域的编号
        private int blockNum;
        [XmlElement("blockNum")]
        public int BlockNum
        {
            get { return blockNum; }
            set { blockNum = value; }
        }

        //原图像的中切割矩形块的左上角横坐标
        private int xbefore;
        [XmlElement("xbefore")]
        public int Xbefore
        {
            get { return xbefore; }
            set { xbefore = value; }
        }
        
        //原图像的中切割矩形块的左上角纵坐标
        private int ybefore;
        [XmlElement("ybefore")]
        public int Ybefore
        {
            get { return ybefore; }
            set { ybefore = value; }
        }

        //切割出 的矩形区域的宽
        private int width;
        /// <summary>
        /// Width and Height give the cut size and apply to both the before and now positions; no
        /// separate size is stored after matching.
        /// </summary>
        [XmlElement("width")]
        public int Width
        {
            get { return width; }
            set { width = value; }
        }

        //切割出 的矩形区域的长
        private int height;
        [XmlElement("height")]
        public int Height
        {
            get { return height; }
            set { height = value; }
        }

        //矩形匹配到新的图像后，该矩形块的左上角横坐标
        private int xnow;
        [XmlElement("xnow")]
        public int Xnow
        {
            get { return xnow; }
            set { xnow = value; }
        }

        //矩形匹配到新的图像后，该矩形块的左上角纵坐标
        private int ynow;
        [XmlElement("ynow")]
        public int Ynow
        {
            get { return ynow; }
            set { ynow = value; }
        }

        //是否为背面矩形
        private bool isBack;
        /// <summary>
        /// A missing isBack element leaves the default false, so such rectangles read back as front
        /// side.
        /// </summary>
        [XmlElement("isBack")]
        public bool IsBack
        {
            get { return isBack; }
            set { isBack = value; }
        }

        //用于记录子切图在原图像中位置的变换情况
        private int pageCount;
        [XmlElement("pageCount")]
        public int PageCount
        {
            get { return pageCount; }
            set { pageCount = value; }
        }
        
        //记录旋转角度
        private double angle;
        [XmlIgnore]
        public double Angle
        {
            get { return angle; }
            set { angle = value; }
        }
    }
}
