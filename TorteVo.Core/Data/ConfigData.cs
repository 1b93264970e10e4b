/*
 * Holds application settings for XML round-tripping. Each public property wraps a private field
 * and carries an XmlElement name, so XmlSerializer reads and writes one element per property under
 * a ConfigData root. No setter checks its input. Field initializers give the defaults that remain
 * when a loaded file lacks an element.
 */
using System;
using System.Xml.Serialization;

namespace TorteVo.Core.Data
{
    [Serializable]
    [XmlRoot("ConfigData")]
    public class ConfigData
    {
        private string version;
        [XmlElement("Version")]
        public string Version
        {
            get { return version; }
            set { version = value; }
        }

        private string httpServerIP;
        [XmlElement("HttpServerIP")]
        public string HttpServerIP
        {
            get { return httpServerIP; }
            set { httpServerIP = value; }
        }

        /// <summary>
        /// The port is kept as text, so nothing here rejects a non-numeric value; any numeric use
        /// needs parsing first.
        /// </summary>
        private string httpServerPort;
        [XmlElement("HttpServerPort")]
        public string HttpServerPort
        {
            get { return httpServerPort; }
            set { httpServerPort = value; }
        }

        private string pT_CONTEXTPATH;
        [XmlElement("PT_CONTEXTPATH")]
        public string PT_CONTEXTPATH
        {
            get { return pT_CONTEXTPATH; }
            set { pT_CONTEXTPATH = value; }
        }

        private string sERVER_CONTEXTPATH;
        [XmlElement("SERVER_CONTEXTPATH")]
        public string SERVER_CONTEXTPATH
        {
            get { return sERVER_CONTEXTPATH; }
            set { sERVER_CONTEXTPATH = value; }
        }
        /// <summary>
        /// 工作目录
        /// </summary>

        private string userTempDirect;

        [XmlElement("UserTempDirect")]
        public string UserTempDirect
        {
            get { return userTempDirect; }
            set { userTempDirect = value; }
        }

        /// <summary>
        /// Defaults to 8 when the XML omits MaxThreadCount; zero or negative values are stored
        /// unchanged.
        /// </summary>
        private int maxThreadCount = 8;
        [XmlElement("MaxThreadCount")]
        public int MaxThreadCount
        {
            get { return maxThreadCount; }
            set { maxThreadCount = value; }
        }

        /// <summary>
        /// 是否启用扫描仪
        /// </summary>
        private bool isUseScanner = true;

        /// <summary>
        /// Both scanner flags default to true, so a file without them enables the scanner and its
        /// settings window.
        /// </summary>
        [XmlElement("IsUseScanner")]
        public bool IsUseScanner
        {
            get { return isUseScanner; }
            set { isUseScanner = value; }
        }

        /// <summary>
        /// 是否显示扫描仪配置界面
        /// </summary>
        private bool showScanConfigWindow = true;

        [XmlElement("ShowScanConfigWindow")]
        public bool ShowScanConfigWindow
        {
            get { return showScanConfigWindow; }
            set { showScanConfigWindow = value; }
        }

        /// <summary>
        /// 图片存储文件夹
        /// </summary>
        private string pictureDirect = "";

        /// <summary>
        /// The other string settings start as null, and XmlSerializer leaves null strings out. This
        /// one starts empty, so a fresh instance writes an empty PictureDirect element.
        /// </summary>
        [XmlElement("PictureDirect")]
        public string PictureDirect
        {
            get { return pictureDirect; }
            set { pictureDirect = value; }
        }
    }

}
