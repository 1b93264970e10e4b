namespace TorteVo.Core.Data
{
    /// <summary>
    /// 一场考试（服务器返回的 JSON 键不区分大小写：id, ksmc, kslb, kssj, xn, xq, ksnjName）
    /// </summary>
    public class ExamItem
    {
        /// <summary>
        /// 考试ID
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// 考试名称
        /// </summary>
        public string KSMC { get; set; }
        /// <summary>
        /// 考试类别
        /// </summary>
        public string KSLB { get; set; }
        /// <summary>
        /// 考试时间 yyyy-MM-dd
        /// </summary>
        public string KSSJ { get; set; }
        /// <summary>
        /// 学年
        /// </summary>
        public string XN { get; set; }
        /// <summary>
        /// 学期
        /// </summary>
        public string XQ { get; set; }
        /// <summary>
        /// 年级名称，以“;”或“；”分隔
        /// </summary>
        public string KSNJNAME { get; set; }
    }
}
