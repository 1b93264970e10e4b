namespace TorteVo.PaperScanner.ViewModel
{
    /// <summary>
    /// 小题高宽
    /// </summary>
    public class SubQuestionHeightWidth
    {
        /// <summary>
        /// 题号
        /// </summary>
        public int QuestionNum;
        /// <summary>
        /// 高度
        /// </summary>
        public int Height;
        /// <summary>
        /// 宽度
        /// </summary>
        public int Width;
    }
}
