/*
 * Plain data holder: its ExamItems array is a public field with no logic.
 */
namespace TorteVo.Core.Data
{
    public class ExamJson
    {
        public ExamItem[] ExamItems;
    }
}
