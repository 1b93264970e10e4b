/*
 * Holds one checked paper's image in a single public field; it has no logic.
 */
using TorteVo.Core.ViewModel;

namespace TorteVo.PaperScanner.ViewModel
{
    /// <summary>
    /// 核查中一张试卷的图片数据，在考生的试卷列表中的位置即其pageCount
    /// </summary>
    public class SignDataClass
    {
        public PaperImageClass paperImageClass;
    }
}
