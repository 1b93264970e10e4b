/*
 * Plain data shapes for exam choices: lists of exam types, years and semesters, plus one
 * AcademicYear per grade naming that grade's subjects.
 */
namespace TorteVo.Core.Data
{
    public class ExamNew
    {
        public string[] Examtypes { get; set; }
        public string[] ExamYear { get; set; }
        public string[] ExamSemesters { get; set; }
        public AcademicYear[] ExamSubjects { get; set; }
    }

    public class AcademicYear
    {
        public string ExamGrade { get; set; }
        public string[] Subjects { get; set; }
    }
}
