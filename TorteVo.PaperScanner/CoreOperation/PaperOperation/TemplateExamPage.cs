using System.Collections.Generic;
using System.Drawing;
using TorteVo.Core.Data;
using TorteVo.Core.ViewModel;

namespace TorteVo.Core.CoreOperation.PaperOperation
{
    /// <summary>
    /// 模板中的一张试卷(ExamPage)：正面(Page1)与可选的反面(Page2)
    /// </summary>
    public class TemplateExamPage
    {
        /// <summary>
        /// 该张试卷不含准考证号
        /// </summary>
        public bool IsNoAdmission;

        /// <summary>
        /// [0] 正面, [1] 反面
        /// </summary>
        public List<TemplatePageSide> Sides = new List<TemplatePageSide>();
    }

    /// <summary>
    /// 试卷一面的标记区域，坐标为模板图片的像素坐标
    /// </summary>
    public class TemplatePageSide
    {
        /// <summary>
        /// 定位点
        /// </summary>
        public List<Rectangle> Anchors = new List<Rectangle>();

        /// <summary>
        /// 准考证号：每列一位，每列依次为0到9的填涂框
        /// </summary>
        public List<List<Rectangle>> AdmissionColumns = new List<List<Rectangle>>();

        /// <summary>
        /// 缺考标记(没有时为空矩形)
        /// </summary>
        public Rectangle LackTest = Rectangle.Empty;

        /// <summary>
        /// 违纪标记(没有时为空矩形)
        /// </summary>
        public Rectangle Violation = Rectangle.Empty;

        /// <summary>
        /// 客观题，每题的选项框按A、B、C...排列
        /// </summary>
        public List<ObjectQuestionViewModel> Questions = new List<ObjectQuestionViewModel>();

        /// <summary>
        /// 主观题区域(Xbefore/Ybefore/Width/Height/BlockNum)
        /// </summary>
        public List<SubjectRec> Subjects = new List<SubjectRec>();
    }
}
