using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using TorteVo.Core;
using TorteVo.Core.Data;
using Xunit;

namespace TorteVo.Tests
{
    /// <summary>
    /// The server jobs of HttpProxy against the scoring server stand-in, which each test starts
    /// in-process on a free loopback port; ConfigData.xml points the client at it.
    /// </summary>
    public class ServerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test has its own server, stopped in
        /// Dispose.
        /// </summary>
        readonly TestServer testServer = new TestServer();
        ScoringServer.Server server { get { return testServer.Server; } }

        public ServerTests()
        {
            Assert.NotNull(TestEnv.AppData);
        }

        public void Dispose()
        {
            testServer.Dispose();
        }

        static void SignIn()
        {
            HttpResult result;
            // The later calls are refused without a signed-in session.
            Assert.True(HttpProxy.Proxy.Login("wangfang", "123456", out result));
        }

        [Fact]
        public void SignInKeepsTheUserAndTheSession()
        {
            HttpResult result;
            Assert.True(HttpProxy.Proxy.Login("wangfang", "123456", out result));
            Assert.Equal(HttpStatusCode.OK, result.StatusCode);
            Assert.True(HttpProxy.Proxy.UserInfo.login);
            Assert.Equal("王芳", HttpProxy.Proxy.UserInfo.userName);
            Assert.Equal("8a8a80b94a2f3c1e014a2f4b6c7d0001", HttpProxy.Proxy.UserInfo.userId);
            Assert.Equal("123456", HttpProxy.Proxy.UserInfo.password);
            // The session cookie comes back in the result.
            Assert.StartsWith("JSESSIONID=", result.Cookie);
        }

        [Fact]
        public void ExamsAreListedNewestFirst()
        {
            SignIn();
            ExamJson exams;
            HttpResult result;
            Assert.True(HttpProxy.Proxy.GetExamInformation(out exams, out result));
            // Newest first: KSSJ descends.
            Assert.Equal(new[] { "2015-01-20", "2014-12-16", "2014-11-12" }, exams.ExamItems.Select(e => e.KSSJ));
            Assert.Equal("2014-2015第一学期初中1年级期末考试", exams.ExamItems[0].KSMC);
            Assert.Equal("082a0037406144ab999e388a072ee31b", exams.ExamItems[0].ID);
            // The list is also kept on the proxy as the very same object.
            Assert.Same(exams, HttpProxy.Proxy.ExamInfos);
        }

        [Fact]
        public void AnExamsGradesStudentsAndSubjectsAreRead()
        {
            SignIn();
            ExamJson exams;
            ExamDetailInfo detail;
            HttpResult result;
            Assert.True(HttpProxy.Proxy.GetExamInformation(out exams, out result));
            ExamItem exam = exams.ExamItems.Single(e => e.ID == "5cb38327b6f84370b754a553ddbb81f2");
            Assert.True(HttpProxy.Proxy.GetExamDetailInformation(exam, out detail, out result));

            Assert.Equal(new[] { "小学-1年级", "小学-3年级" }, detail.GradeDetals.Select(g => g.Name));
            Assert.Equal(new[] { "10001001", "10001002", "10001003", "10001004" }, detail.GradeDetals[0].Stu);
            DisciplineDetail subject = detail.GradeDetals[1].Kc.Single();
            Assert.Equal("20666ea48c3f44979bb82c9e6e7583fc", subject.PaperID);
            Assert.Equal("数学", subject.Kcmc);
            Assert.Equal("3", subject.Count);
            Assert.Equal("0", subject.Complete);
            Assert.Equal("1,2,3,4,5,6", subject.thtmlx_1);
            Assert.Equal("7,8", subject.thtmlx_2);
            Assert.Same(detail, HttpProxy.Proxy.ExamDetailInfo);
        }

        [Fact]
        public void ANewExamIsListedWithItsIdAndItsGradesDetail()
        {
            SignIn();
            // The fields as CreateExamWindow's 新建 fills them.
            ExamItem created = new ExamItem { KSMC = "初一数学周测", KSLB = "平时考试", KSSJ = "2015-03-02", XN = "2014-2015", XQ = "第二学期", KSNJNAME = "初中-1年级；" };
            // KSNJNAME ends with a full-width semicolon, which the listed grade name below no
            // longer carries.
            Assert.True(HttpProxy.Proxy.UploadNewExam(created));
            // UploadNewExam sets ID on the item it is given.
            Assert.False(string.IsNullOrEmpty(created.ID));

            ExamJson exams;
            ExamDetailInfo detail;
            HttpResult result;
            Assert.True(HttpProxy.Proxy.GetExamInformation(out exams, out result));
            ExamItem listed = exams.ExamItems.Single(e => e.ID == created.ID);
            Assert.Equal("初一数学周测", listed.KSMC);
            Assert.True(HttpProxy.Proxy.GetExamDetailInformation(listed, out detail, out result));
            Assert.Equal("初中-1年级", detail.GradeDetals.Single().Name);
            Assert.Contains(detail.GradeDetals[0].Kc, k => k.Kcmc == "数学");
        }

        [Fact]
        public void ASignedLinkCarriesTheLinkWithItsOwnParameters()
        {
            SignIn();
            string url = ServiceUtils.getSecurityUrl("paper/view.do?id=7&page=2");
            // The link's own '&' and '=' must come through encoded. Read back, the url parameter
            // holds the whole link, not just the part before "&page=2".
            Assert.Equal("paper/view.do?id=7&page=2", HttpUtility.ParseQueryString(new Uri(url).Query)["url"]);
        }

        [Fact]
        public void FailuresGiveFalseAndNoThrow()
        {
            HttpResult result;
            ExamJson exams;
            ExamDetailInfo detail;

            // No session of this server yet: refused.
            Assert.False(HttpProxy.Proxy.GetExamInformation(out exams, out result));
            // result is filled even when the call fails, so its status code can be read.
            Assert.NotEqual(HttpStatusCode.OK, result.StatusCode);

            SignIn();
            Assert.False(HttpProxy.Proxy.GetExamDetailInformation(new ExamItem { ID = "no-such-exam" }, out detail, out result));

            // With the server stopped, the call fails on the connection and still returns false
            // rather than throwing.
            server.Stop();
            Assert.False(HttpProxy.Proxy.GetExamInformation(out exams, out result));
            Assert.NotEqual(HttpStatusCode.OK, result.StatusCode);
        }
    }
}
