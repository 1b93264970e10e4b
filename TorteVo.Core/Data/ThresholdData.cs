/*
 * Holds colour threshold settings for XML persistence. There are three per-channel thresholds
 * defaulting to 170, a second hard set defaulting to 205, and a compensation value defaulting to
 * 45. Each property is a plain wrapper over its field with an XmlElement name, so XmlSerializer
 * writes one element per property under a ThresholdData root. A loaded file missing an element
 * keeps that default. No setter enforces a range.
 */
using System;
using System.Xml.Serialization;
using TorteVo.Core.Data;
using TorteVo.Core.ViewModel;


namespace TorteVo.Core.Data
{
    [Serializable]
    [XmlRoot("ThresholdData")]
    public class ThresholdData
    {
        private int redThreshold = 170;

        [XmlElement("RedThreshold")]
        public int RedThreshold
        {
            get { return redThreshold; }
            set { redThreshold = value; }
        }
        private int greenThreshold = 170;

        [XmlElement("GreenThreshold")]
        public int GreenThreshold
        {
            get { return greenThreshold; }
            set { greenThreshold = value; }
        }
        private int blueThreshold = 170;

        [XmlElement("BlueThreshold")]
        public int BlueThreshold
        {
            get { return blueThreshold; }
            set { blueThreshold = value; }
        }

        /// <summary>
        /// The hard set starts 35 above the ordinary set (205 versus 170). Once values are changed,
        /// nothing here keeps one set above the other.
        /// </summary>
        private int hardRedThreshold = 205;

        [XmlElement("HardRedThreshold")]
        public int HardRedThreshold
        {
            get { return hardRedThreshold; }
            set { hardRedThreshold = value; }
        }
        private int hardGreenThreshold = 205;

        [XmlElement("HardGreenThreshold")]
        public int HardGreenThreshold
        {
            get { return hardGreenThreshold; }
            set { hardGreenThreshold = value; }
        }
        private int hardBlueThreshold = 205;

        [XmlElement("HardBlueThreshold")]
        public int HardBlueThreshold
        {
            get { return hardBlueThreshold; }
            set { hardBlueThreshold = value; }
        }
        private int compensation = 45;

        /// <summary>
        /// 补偿差
        /// </summary>
        [XmlElement("Compensation")]
        public int Compensation
        {
            get { return compensation; }
            set { compensation = value; }
        }
    }
}
