namespace TorteVo.Core.Data
{
    /// <summary>
    /// 购买信息
    /// </summary>
    public class PurchaseInfo
    {
        /// <summary>
        /// 是否已购买
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// 未购买时显示的信息
        /// </summary>
        public string Message { get; set; }
    }
}
