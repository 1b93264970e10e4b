/*
 * Reads answer sheets against a parsed template. AlignImage finds the template's solid anchor
 * blocks on each scanned image and stores offset, angle and anchor on its PaperImageClass.
 * ReadResult then uses those to read the admission number, absence and violation boxes, objective
 * choices and subjective regions into psiVMTemp. ParentVM, PaperImageList and psiVMTemp must be
 * set first, and AlignImage must succeed before ReadResult, which neither checks pageCount nor
 * realigns. During ReadResult the side fields hold the image and alignment of the side being read,
 * and Cut, Map and IsMarked read them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using TorteVo.Core.Config;
using TorteVo.Core.Data;
using TorteVo.Core.Imaging;
using TorteVo.Core.ViewModel;
using TorteVo.PaperScanner.ViewModel;

namespace TorteVo.Core.CoreOperation.PaperOperation
{
    /// <summary>
    /// 试卷识别：按模板的定位点对齐扫描图片，再读出准考证号、缺考、违纪、客观题答案和主观题区域
    /// </summary>
    public class PaperScanClass
    {
        /// <summary>
        /// 识别结果写入的试卷
        /// </summary>
        public PaperScanInfoViewModel psiVMTemp;

        /// <summary>
        /// 持有已解析模板(ExamPageList)的扫描视图模型
        /// </summary>
        public PaperScanViewModel ParentVM;

        /// <summary>
        /// 一个考生的试卷图片，每张试卷一项，pageCount为其在模板中的序号
        /// </summary>
        public List<PaperImageClass> PaperImageList;

        #region 当前读取的图片面
        /// <summary>
        /// sideAnchor is the centre of the side's first template anchor, the pivot that Cut and Map
        /// rotate about.
        /// </summary>
        private Bitmap sideImage;
        private Point sideAnchor;
        private int sideOffsetX;
        private int sideOffsetY;
        private double sideAngle;
        #endregion

        /// <summary>
        /// 在每张图片上找到模板的定位点，设置偏移、旋转角度和定位点。
        /// A two-sided sheet whose sides only fit the template the other way round is marked
        /// isFace = false; MatchExamPageAndFaceOrBack turns it round.
        /// </summary>
        /// <returns>false when an image lacks the template's anchors</returns>
        public bool AlignImage()
        {
            foreach (PaperImageClass paper in PaperImageList)
            {
                // pageCount picks the template page. An index outside ExamPageList, or a missing
                // front image, stops the whole alignment with false and leaves earlier sheets
                // already aligned.
                if (paper.pageCount < 0 || paper.pageCount >= ParentVM.ExamPageList.Count || paper.examImage1 == null)
                {
                    return false;
                }
                List<TemplatePageSide> sides = ParentVM.ExamPageList[paper.pageCount].Sides;
                // Both images are replaced on the PaperImageClass by 24bpp versions, so later
                // reads see the converted bitmaps.
                paper.examImage1 = To24bpp(paper.examImage1);
                if (paper.examImage2 != null)
                {
                    paper.examImage2 = To24bpp(paper.examImage2);
                }
                // The straight try matches image 1 to side 0 and image 2 to the last side: side 1
                // on a two-sided page, side 0 again on a one-sided one. && stops at the first
                // failed anchor search, and a success never runs the turned try.
                bool straight = Align(paper.examImage1, sides[0], out paper.offsetX1, out paper.offsetY1, out paper.angle1, out paper.anchorP1)
                    && (paper.examImage2 == null || Align(paper.examImage2, sides[sides.Count - 1], out paper.offsetX2, out paper.offsetY2, out paper.angle2, out paper.anchorP2));
                // The turned try runs only for two images on a two-sided page. It matches image 1
                // to side 1 and image 2 to side 0, overwriting whatever the failed straight try
                // left in the out fields.
                bool turned = !straight && sides.Count > 1 && paper.examImage2 != null
                    && Align(paper.examImage1, sides[1], out paper.offsetX1, out paper.offsetY1, out paper.angle1, out paper.anchorP1)
                    && Align(paper.examImage2, sides[0], out paper.offsetX2, out paper.offsetY2, out paper.angle2, out paper.anchorP2);
                if (!straight && !turned)
                {
                    return false;
                }
                // The images and offsets stay where they are; isFace alone records that image 1
                // matched the back side.
                paper.isFace = straight;
            }
            return true;
        }

        /// <summary>
        /// 读取识别结果：准考证号、缺考、违纪、客观题答案与主观题区域，提示以"；"结尾
        /// </summary>
        /// <returns>false when the sheet is abnormal</returns>
        public bool ReadResult()
        {
            // Earlier results on psiVMTemp are cleared first, so a sheet read again keeps nothing
            // from its previous reading.
            string tips = "";
            psiVMTemp.AdmissionNumber = null;
            psiVMTemp.AdmissionNumberList = new List<string>();
            psiVMTemp.LackTest = null;
            psiVMTemp.Violation = null;
            List<ObjectResult> objectResults = new List<ObjectResult>();
            List<SubjectRec> subjectRecs = new List<SubjectRec>();

            foreach (PaperImageClass paper in PaperImageList)
            {
                // No range check here; AlignImage has already checked pageCount.
                TemplateExamPage page = ParentVM.ExamPageList[paper.pageCount];
                for (int side = 0; side < page.Sides.Count; side++)
                {
                    TemplatePageSide template = page.Sides[side];
                    // Side 0 reads examImage1 with the first offsets and angle, and any other side
                    // reads examImage2 with the second ones. Sides lacking an image or anchors are
                    // skipped.
                    sideImage = side == 0 ? paper.examImage1 : paper.examImage2;
                    if (sideImage == null || template.Anchors.Count == 0)
                    {
                        continue;
                    }
                    sideAnchor = Centre(template.Anchors[0]);
                    sideOffsetX = side == 0 ? paper.offsetX1 : paper.offsetX2;
                    sideOffsetY = side == 0 ? paper.offsetY1 : paper.offsetY2;
                    sideAngle = side == 0 ? paper.angle1 : paper.angle2;

                    #region 准考证号
                    if (!page.IsNoAdmission && template.AdmissionColumns.Count > 0)
                    {
                        string number = "";
                        Rectangle area = template.AdmissionColumns[0][0];
                        foreach (List<Rectangle> column in template.AdmissionColumns)
                        {
                            List<int> marked = new List<int>();
                            for (int digit = 0; digit < column.Count; digit++)
                            {
                                // area grows to the union of all boxes. With 4 px added on each
                                // edge by Inflate, it becomes the admission picture, which is cut
                                // whether or not the number was read.
                                area = Rectangle.Union(area, column[digit]);
                                if (IsMarked(column[digit]))
                                {
                                    marked.Add(digit);
                                }
                            }
                            // Each column gives the index of its single marked box, 0 to 9, so
                            // marks at 3, 0 and 7 give "307". A column with no mark or with two
                            // marks makes number null, and it stays null for the remaining
                            // columns.
                            number = (number == null || marked.Count != 1) ? null : number + marked[0];
                        }
                        area.Inflate(4, 4);
                        paper.AdmissionImage = Cut(area);
                        if (number == null)
                        {
                            tips += "准考证号识别失败；";
                        }
                        else
                        {
                            // When several sides carry an admission block, AdmissionNumber keeps
                            // the last number read and AdmissionNumberList collects all of them.
                            psiVMTemp.AdmissionNumber = number;
                            psiVMTemp.AdmissionNumberList.Add(number);
                        }
                    }
                    #endregion

                    #region 缺考与违纪
                    if (!template.LackTest.IsEmpty)
                    {
                        // A marked box gives "是" and an unmarked one "否". A side without the box
                        // leaves the value alone, and the last side that has one wins.
                        psiVMTemp.LackTest = IsMarked(template.LackTest) ? "是" : "否";
                    }
                    if (!template.Violation.IsEmpty)
                    {
                        psiVMTemp.Violation = IsMarked(template.Violation) ? "是" : "否";
                    }
                    #endregion

                    #region 客观题
                    foreach (ObjectQuestionViewModel question in template.Questions)
                    {
                        ObjectResult result = new ObjectResult();
                        result.QuestionNum = question.QuestionNum.ToString();
                        result.SmallQuestionNum = question.SmallQuestionNum.ToString();
                        result.IsHasSmallQuestion = question.IsHasSmallQuestion;
                        result.ChoiceCount = question.ItemList.Count;
                        for (int option = 0; option < question.ItemList.Count; option++)
                        {
                            if (IsMarked(question.ItemList[option].Rec))
                            {
                                // Options are lettered by index, so a mark in the third box adds
                                // "C". Several marks add several letters; no mark adds nothing.
                                result.QuestionResult.Add(((char)('A' + option)).ToString());
                            }
                        }
                        objectResults.Add(result);
                    }
                    #endregion

                    #region 主观题
                    foreach (SubjectRec subject in template.Subjects)
                    {
                        // Only the region's top-left corner is mapped onto the image. Width and
                        // Height are copied unchanged, and the side's angle goes along as Angle.
                        Point now = Map(subject.Xbefore, subject.Ybefore);
                        SubjectRec rec = new SubjectRec();
                        rec.BlockNum = subject.BlockNum;
                        rec.Xbefore = subject.Xbefore;
                        rec.Ybefore = subject.Ybefore;
                        rec.Width = subject.Width;
                        rec.Height = subject.Height;
                        rec.Xnow = now.X;
                        rec.Ynow = now.Y;
                        rec.IsBack = side == 1;
                        rec.PageCount = paper.pageCount;
                        rec.Angle = sideAngle;
                        subjectRecs.Add(rec);
                    }
                    #endregion
                }
            }

            psiVMTemp.ObjectResultList = objectResults;
            psiVMTemp.SubjectRecs = subjectRecs;
            psiVMTemp.OtherTip = tips;
            // Only a failed admission number adds a tip, so that is the only case that gives "异常"
            // and returns false.
            psiVMTemp.StateDescribe = tips == "" ? null : "异常";
            return tips == "";
        }

        /// <summary>
        /// Finds every anchor of the side on the image. The offset is that of the first anchor's
        /// centre, the angle that of the line from the first to the last anchor.
        /// </summary>
        private bool Align(Bitmap image, TemplatePageSide template, out int offsetX, out int offsetY, out double angle, out Point anchorP)
        {
            // The outs are zeroed first, so a failure, including a side with no anchors, never
            // leaves stale values.
            offsetX = 0;
            offsetY = 0;
            angle = 0;
            anchorP = new Point();
            if (template.Anchors.Count == 0)
            {
                return false;
            }
            List<Point> found = new List<Point>();
            foreach (Rectangle anchor in template.Anchors)
            {
                Point centre;
                // Failing to find any one anchor fails the whole side.
                if (!FindAnchor(image, anchor, out centre))
                {
                    return false;
                }
                found.Add(centre);
            }
            Point first = Centre(template.Anchors[0]);
            Point last = Centre(template.Anchors[template.Anchors.Count - 1]);
            int n = found.Count - 1;
            // Example: template centres (100,100) and (1100,100), found at (110,95) and
            // (1110,112), give offset (10,-5). The angle is atan2(17,1000) minus 0, about 0.97
            // degrees. A single anchor leaves the angle at 0.
            offsetX = found[0].X - first.X;
            offsetY = found[0].Y - first.Y;
            if (n > 0)
            {
                angle = (Math.Atan2(found[n].Y - found[0].Y, found[n].X - found[0].X) - Math.Atan2(last.Y - first.Y, last.X - first.X)) * 180.0 / Math.PI;
            }
            anchorP = found[0];
            return true;
        }

        /// <summary>
        /// Looks around the anchor's place for a solid dark block of about its size and gives the
        /// centre of the one nearest to where the template has it.
        /// </summary>
        private static bool FindAnchor(Bitmap image, Rectangle anchor, out Point centre)
        {
            centre = new Point();
            Rectangle window = anchor;
            // Each edge of the search window grows by twice the anchor's longer side plus a
            // twentieth of the image's shorter side. A 40x30 anchor on a 2480x3508 image grows by
            // 80 + 124 = 204 per edge, giving 448x438 before clipping to the image.
            window.Inflate(Math.Max(anchor.Width, anchor.Height) * 2 + Math.Min(image.Width, image.Height) / 20, Math.Max(anchor.Width, anchor.Height) * 2 + Math.Min(image.Width, image.Height) / 20);
            window.Intersect(new Rectangle(0, 0, image.Width, image.Height));
            if (window.Width <= 0 || window.Height <= 0)
            {
                return false;
            }
            int width;
            int height;
            byte[] ink;
            using (Bitmap part = image.Clone(window, PixelFormat.Format24bppRgb))
            {
                ink = InkMask(part, out width, out height);
            }
            Point expected = Centre(anchor);
            double bestDistance = double.MaxValue;
            Stack<int> stack = new Stack<int>();
            for (int start = 0; start < ink.Length; start++)
            {
                if (ink[start] != 255)
                {
                    continue;
                }
                // Each dark region is walked once and marked as seen (1).
                int left = width, top = height, right = -1, bottom = -1, count = 0;
                ink[start] = 1;
                // The fill follows left, right, up and down neighbours only, so blocks touching
                // just at a corner are separate regions. The bounding box and pixel count are
                // gathered as it goes.
                stack.Push(start);
                while (stack.Count > 0)
                {
                    int p = stack.Pop();
                    int x = p % width;
                    int y = p / width;
                    count++;
                    left = Math.Min(left, x);
                    right = Math.Max(right, x);
                    top = Math.Min(top, y);
                    bottom = Math.Max(bottom, y);
                    if (x > 0 && ink[p - 1] == 255) { ink[p - 1] = 1; stack.Push(p - 1); }
                    if (x < width - 1 && ink[p + 1] == 255) { ink[p + 1] = 1; stack.Push(p + 1); }
                    if (y > 0 && ink[p - width] == 255) { ink[p - width] = 1; stack.Push(p - width); }
                    if (y < height - 1 && ink[p + width] == 255) { ink[p + width] = 1; stack.Push(p + width); }
                }
                int w = right - left + 1;
                int h = bottom - top + 1;
                // A region is kept only if its box is between half and one and a half times the
                // anchor's size in each direction and ink covers at least half of the box. For a
                // 40x30 anchor that means 20 to 60 wide and 15 to 45 high.
                if (w < anchor.Width / 2 || w > anchor.Width * 3 / 2 || h < anchor.Height / 2 || h > anchor.Height * 3 / 2 || count * 2 < w * h)
                {
                    continue;
                }
                // The centre is moved back to image coordinates and compared with the template
                // position by squared distance, so the closest accepted block wins. If no block is
                // accepted, bestDistance stays at MaxValue and the method returns false.
                Point c = new Point(window.X + (left + right) / 2, window.Y + (top + bottom) / 2);
                double distance = Math.Pow(c.X - expected.X, 2) + Math.Pow(c.Y - expected.Y, 2);
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    centre = c;
                }
            }
            return bestDistance != double.MaxValue;
        }

        /// <summary>
        /// A box counts as filled when at least Compensation percent of it is dark under the
        /// colour thresholds.
        /// </summary>
        private bool IsMarked(Rectangle rec)
        {
            Bitmap part = Cut(rec);
            if (part == null)
            {
                return false;
            }
            int width;
            int height;
            byte[] ink = InkMask(part, out width, out height);
            part.Dispose();
            int count = 0;
            foreach (byte b in ink)
            {
                if (b == 255)
                {
                    count++;
                }
            }
            // Integer test of dark share against Compensation percent: a 20x10 box has 200 pixels,
            // so with Compensation at 30 it needs 60 dark ones.
            return count * 100 >= ink.Length * MainConstantConfig.Compensation;
        }

        /// <summary>
        /// 从对齐后的当前图片面上切出模板区域(越界时为null)
        /// </summary>
        private Bitmap Cut(Rectangle rec)
        {
            // rec is in template coordinates. The pivot, offsets, angle and image come from the
            // side fields that ReadResult set for the current side.
            return new RotateExtraction().RotateAndExtractionImage(sideAnchor.X, sideAnchor.Y, rec.X, rec.Y, rec.Width, rec.Height,
                sideOffsetX, sideOffsetY, sideAngle, sideImage);
        }

        /// <summary>
        /// 模板坐标在当前图片面上的位置
        /// </summary>
        private Point Map(int x, int y)
        {
            // Rotates the point about the template anchor centre by sideAngle degrees, then shifts
            // it by the found offset. With anchor (100,100), point (200,100) and 90 degrees, dx
            // 100 and dy 0 give (0,100), so the result is (100,200) plus the offsets. At 0 degrees
            // it is just (x+offsetX, y+offsetY).
            double a = sideAngle * Math.PI / 180.0;
            int dx = x - sideAnchor.X;
            int dy = y - sideAnchor.Y;
            return new Point((int)Math.Round(dx * Math.Cos(a) - dy * Math.Sin(a)) + sideAnchor.X + sideOffsetX,
                (int)Math.Round(dx * Math.Sin(a) + dy * Math.Cos(a)) + sideAnchor.Y + sideOffsetY);
        }

        /// <summary>
        /// Dark pixels (every channel at or below its threshold) as 255, the rest as 0, one byte a
        /// pixel without row padding.
        /// </summary>
        private static byte[] InkMask(Bitmap bm, out int width, out int height)
        {
            using (Bitmap gray = SelfUnmanagedImage.ConvertToGray(bm))
            {
                width = gray.Width;
                height = gray.Height;
                // The 0/255 values are whatever ConvertToGray writes into its 8bpp image; this
                // method only copies the rows out. Rows are copied one at a time to drop stride
                // padding: a 101-pixel row sits in a 104-byte stride, so 3 bytes per row are
                // skipped.
                BitmapData data = gray.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);
                byte[] ink = new byte[width * height];
                for (int y = 0; y < height; y++)
                {
                    Marshal.Copy(data.Scan0 + y * data.Stride, ink, y * width, width);
                }
                gray.UnlockBits(data);
                return ink;
            }
        }

        private static Point Centre(Rectangle rec)
        {
            // Integer halves round down, so (10,10,5,5) gives (12,12).
            return new Point(rec.X + rec.Width / 2, rec.Y + rec.Height / 2);
        }

        /// <summary>
        /// Sheets are cut out by RotateExtraction as 24bpp colour images.
        /// </summary>
        private static Bitmap To24bpp(Bitmap bm)
        {
            // An image already in 24bpp is returned as it is; any other is drawn onto a new 24bpp
            // bitmap of the same size.
            if (bm.PixelFormat == PixelFormat.Format24bppRgb)
            {
                return bm;
            }
            Bitmap copy = new Bitmap(bm.Width, bm.Height, PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(copy))
            {
                g.DrawImage(bm, 0, 0, bm.Width, bm.Height);
            }
            return copy;
        }
    }
}
