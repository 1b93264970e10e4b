/*
 * Subjective-area mark point: it fixes its type and label text and builds its display name from
 * the inherited name and question number.
 */
using System.Windows;

namespace TorteVo.Core.ViewModel
{
    public class SubjectViewModel : MarkPointViewModel
    {

        public static int AddCountTemp = 1;

        private string markPointType = "主观题标记";

        public override string MarkPointType
        {
            get { return markPointType; }
        }


        public override string MarkPointShowName
        {
            // For example, MarkPointName "A" and QuestionNum 3 give "A区域(3)".
            get { return MarkPointName + "区域(" + QuestionNum + ")"; }
        }

        private string pointOrAreaText = "标记区域名称：";
        /// <summary>
        /// 标记点的文本内容
        /// </summary>
        public override string PointOrAreaText
        {
            get { return pointOrAreaText; }
        }
    }
}
