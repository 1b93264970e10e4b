using System;
using System.IO;
using System.Linq;
using System.Threading;
using TorteVo.Core;
using TorteVo.Core.Config;
using TorteVo.Core.Data;
using TorteVo.Core.Helper;
using TorteVo.ViewModel;
using Xunit;

namespace TorteVo.Tests
{
    /// <summary>
    /// The sign-in job through LoginWindowViewModel as LoginWindow drives it, against the scoring
    /// server stand-in started on a free loopback port that ConfigData.xml points the client at.
    /// </summary>
    public class StartTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test has its own server, stopped in
        /// Dispose.
        /// </summary>
        readonly TestServer testServer = new TestServer();
        ScoringServer.Server server { get { return testServer.Server; } }

        public StartTests()
        {
            Assert.NotNull(TestEnv.AppData);
        }

        public void Dispose()
        {
            testServer.Dispose();
        }

        /// <summary>
        /// The view model with its events hooked as LoginWindow hooks them: a sign-in that succeeds
        /// goes on to read the exam list; the last event's result and message are kept.
        /// </summary>
        class LoginDriver
        {
            public readonly LoginWindowViewModel Vm = new LoginWindowViewModel();
            readonly ManualResetEventSlim done = new ManualResetEventSlim();
            public bool? LoginResult, ExamResult;
            public string Message;

            public LoginDriver()
            {
                Vm.BeginLogin += () => { };
                Vm.HttpLoginComplete += (ok, message) =>
                {
                    LoginResult = ok;
                    Message = message;
                    if (ok)
                    {
                        // done is set only after the exam list event, so one wait covers both
                        // steps.
                        Vm.AsyncGetExamInformation();
                    }
                    else
                    {
                        // A failed sign-in never goes on to the exam list.
                        done.Set();
                    }
                };
                Vm.HttpGetExamInfoComplete += (ok, message) =>
                {
                    ExamResult = ok;
                    Message = message;
                    done.Set();
                };
            }

            public string SignIn(string userName, string password)
            {
                // Reset first, so a Set left by an earlier sign-in does not end this wait at once.
                done.Reset();
                Vm.UserName = userName;
                Vm.Password = password;
                Vm.AsyncLogin();
                Wait();
                return Message;
            }

            public void Wait()
            {
                // The wait is capped at 30 seconds, so a missing event fails the test instead of
                // hanging it.
                Assert.True(done.Wait(TimeSpan.FromSeconds(30)), "the sign-in raised no event");
            }
        }

        [Fact]
        public void SignInListsTheExamsNumberedFromOne()
        {
            LoginDriver login = new LoginDriver();
            // After both steps succeed, the message is null.
            Assert.Null(login.SignIn("wangfang", "123456"));
            Assert.True(login.LoginResult);
            Assert.True(login.ExamResult);

            StartWindowViewModel vm = new StartWindowViewModel();
            Assert.True(vm.InitData(HttpProxy.Proxy.ExamInfos));
            // SN numbers the listed exams from 1, in list order.
            Assert.Equal(new[] { "1", "2", "3" }, vm.ExamInfoList.Select(e => e.SN));
            Assert.Equal("2014-2015第一学期初中1年级期末考试", vm.ExamInfoList[0].ExamName);

            // What the create-exam window reads on open: the new exam's choices.
            Assert.Contains("期末考试", vm.NewExam.Examtypes);
            Assert.Contains(vm.NewExam.ExamSubjects, g => g.ExamGrade == "初中-1年级" && g.Subjects.Contains("数学"));
        }

        [Fact]
        public void SignInFailuresGiveTheirMessages()
        {
            LoginDriver login = new LoginDriver();
            // A password of one space counts as missing, as does the empty account.
            Assert.Equal("*请输入账号和密码。", login.SignIn("", " "));
            Assert.Equal("*请输入账号。", login.SignIn("", "123456"));
            Assert.Equal("*请输入密码。", login.SignIn("wangfang", ""));
            Assert.Equal("*账号或密码错误。", login.SignIn("wangfang", "wrong"));
            // None of the failed sign-ins went on to the exam list.
            Assert.Null(login.ExamResult);

            server.Stop();
            Assert.Equal("*连接服务器失败。", login.SignIn("wangfang", "123456"));
            Assert.False(login.LoginResult);
        }

        [Fact]
        public void TheCloudServerRefusesAnUnpaidSignIn()
        {
            // The context path with which the sign-in asks the purchase check.
            ConfigData cfg = new ConfigData();
            MainConstantConfig.SetConfigData(cfg);
            cfg.SERVER_CONTEXTPATH = "/cloudlexueserver";
            XmlSerializerHelper<ConfigData>.Serialize(Path.Combine(TestEnv.TorteVoDir, "ConfigData.xml"), cfg);

            LoginDriver login = new LoginDriver();
            Assert.Equal("您还未购买此应用。", login.SignIn("wangfang", "123456"));
            Assert.False(login.LoginResult);
            // The refused sign-in never asks for the exam list.
            Assert.Null(login.ExamResult);
        }

        [Fact]
        public void TheSavedAutoLoginFlagIsReadAgainAndSignsIn()
        {
            LoginDriver first = new LoginDriver();
            first.Vm.UserName = "wangfang";
            first.Vm.Password = "123456";
            first.Vm.AutoLogin = true;
            // SetAutoLogin saves the flag together with the account.
            first.Vm.SetAutoLogin();

            LoginDriver next = new LoginDriver();
            // InitData reads the saved settings and, with the flag set, starts the sign-in itself.
            // Nothing calls SignIn, so Wait waits for that sign-in.
            next.Vm.InitData();
            Assert.True(next.Vm.AutoLogin);
            Assert.Equal("wangfang", next.Vm.UserName);
            next.Wait();
            Assert.True(next.ExamResult);

            // The tray's 取消自动登录: the next start fills in the account only and does not sign in.
            next.Vm.AutoLogin = false;
            // Clearing the flag is saved the same way.
            next.Vm.SetAutoLogin();
            LoginDriver last = new LoginDriver();
            last.Vm.InitData();
            Assert.False(last.Vm.AutoLogin);
            Assert.Equal("wangfang", last.Vm.UserName);
            // No sign-in event has been raised for the last driver.
            Assert.Null(last.LoginResult);
        }
    }
}
