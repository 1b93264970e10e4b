/*
 * Plain data holders form a three-level tree: an ExamDetailInfo holds an array of GradeDetail, and
 * each GradeDetail holds a DisciplineDetail array. Every leaf value, including Count and Complete,
 * is kept as a string.
 */
namespace TorteVo.Core.Data
{
    public class ExamDetailInfo
    {
        public GradeDetail[] GradeDetals { set; get; }
       
    }

    public class GradeDetail
    {
        public string ID { set; get; }

        public string[] Stu { set; get; }

        public string Name { set; get; }

        public DisciplineDetail[] Kc { set; get; }
       
    }

    public class DisciplineDetail
    {
        public string PaperID { set; get; }
        public string Kcmc { set; get; }
        public string KcID { set; get; }
        public string Count { set; get; }
        public string Complete { set; get; }
        public string thtmlx_1 { set; get; }
        public string thtmlx_2 { set; get; }
    }



}
