/*
 * View model for the sign-in window: it loads saved credentials, validates input, signs in on a
 * new worker thread and then fetches exam information, reporting each stage through events the
 * window subscribes to. AsyncLogin either raises HttpLoginComplete with a validation error, or
 * raises BeginLogin and starts Login on a thread. Login saves the credentials, initialises config,
 * calls HttpProxy.Proxy.Login, may check purchase information, and raises HttpLoginComplete. The
 * window then calls AsyncGetExamInformation, which raises HttpGetExamInfoComplete. Every failure
 * in Login and both outcomes of the exam fetch set IsBusy false, while a successful sign-in leaves
 * it true for the fetch to clear.
 */
using System;
using System.Threading;

using TorteVo.Core;
using TorteVo.Core.Config;
using TorteVo.Core.Data;
using TorteVo.Core.Common;

using TorteVo.History;

namespace TorteVo.ViewModel
{
    public class LoginWindowViewModel : GalaSoft.MvvmLight.ViewModelBase
    { 
        //http请求登陆返回处理
        public event Action<bool, string> HttpLoginComplete;
        //开始登陆
        public event Action BeginLogin;
        //http请求获取考试信息处理
        public event Action<bool, string> HttpGetExamInfoComplete;

        #region 私有变量
        /// <summary>
        /// Set once in the constructor from the version constant; LoginAppName has no setter.
        /// </summary>
        private string loginAppName = "";
        private string userName = "";
        private string password = "";
        private bool bAutoLogin;
        private string errorTip = "";
        private bool isBusy;
        #endregion

        #region 构造函数
        public LoginWindowViewModel()
        {
            loginAppName = "阅卷系统客户端" + MainConstantConfig.Version;
        }
        #endregion

        #region 公共方法
        //初始化数据
        public void InitData()
        {
            LoginManager loginmanager = new LoginManager();
            // GetLoginConfig writes the backing fields directly through out, which raises no
            // change notification, so both branches assign the properties again to notify
            // bindings. Automatic sign-in starts only when the read succeeds, the flag is set and
            // both fields are non-blank.
            if (loginmanager.GetLoginConfig(out userName, out password, out bAutoLogin))
            {
                UserName = userName;
                Password = password;
                AutoLogin = bAutoLogin;

                if (bAutoLogin && !string.IsNullOrWhiteSpace(userName) && !string.IsNullOrWhiteSpace(password))
                {
                    AsyncLogin();
                }
            }
            else
            {
                UserName = userName;
                Password = password;
                AutoLogin = bAutoLogin;
            }
        }

        #region 属性
        public string LoginAppName
        {
            get { return loginAppName; }
        }

        public string UserName
        {
            get { return userName; }
            set 
            { 
                userName = value;
                RaisePropertyChanged("UserName");
            }
        }

        public string Password
        {
            get { return password; }
            set
            {
                password = value;
                RaisePropertyChanged("Password");
            }
        }

        public bool AutoLogin
        {
            get { return bAutoLogin; }
            set
            {
                bAutoLogin = value;
                RaisePropertyChanged("AutoLogin");
            }
        }

        public string ErrorTip
        {
            get { return errorTip; }
            set
            {
                errorTip = value;
                RaisePropertyChanged("ErrorTip");
            }
        }

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }
        #endregion 属性

        //异步登陆
        public void AsyncLogin()
        {
            // When both fields are blank, one combined message is given; otherwise the message
            // names the missing field. These paths run synchronously on the caller's thread. They
            // write only the errorTip field, which raises no PropertyChanged, so the window's
            // handler sets ErrorTip to display it.
            if (string.IsNullOrWhiteSpace(UserName) && string.IsNullOrWhiteSpace(Password))
            {
                errorTip = "*请输入账号和密码。";

                HttpLoginComplete.Invoke(false, errorTip);
                return;
            }

            if (string.IsNullOrWhiteSpace(UserName))
            {
                errorTip = "*请输入账号。";

                HttpLoginComplete.Invoke(false, errorTip);
                return;
            }

            if (string.IsNullOrWhiteSpace(Password))
            {
                errorTip = "*请输入密码。";

                HttpLoginComplete.Invoke(false, errorTip);
                return;
            }

            // BeginLogin fires on the caller's thread before the worker starts, so the form is
            // hidden before any result can arrive.
            BeginLogin.Invoke();


            // Login runs on a new thread, so every event it raises arrives off the UI thread.
            Thread th = new Thread(Login);
            th.Start();
        }

        //异步获取考试信息
        public void AsyncGetExamInformation()
        {
            HttpResult httpresult = null;
            ExamJson examjson = null;

            //获取考试信息
            if (!HttpProxy.Proxy.GetExamInformation(out examjson, out httpresult))
            {
                // A failed fetch with an OK status is treated as bad data, and any other status as
                // a connection failure. GetExamInformation has to set httpresult even when it
                // fails.
                IsBusy = false;
                if (HttpGetExamInfoComplete != null)
                {
                    string value = string.Empty;
                    if (httpresult.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        value = "*获取考试信息失败。";
                    }
                    else
                    {
                        value = "*连接服务器失败。";
                    }
                    HttpGetExamInfoComplete.Invoke(false, value);
                }
                return;
            }

            IsBusy = false;
            // Success carries a null message; the window then reads the exam list from
            // HttpProxy.Proxy.ExamInfos.
            HttpGetExamInfoComplete.Invoke(true, null);
        }
        #endregion 

        #region 私有方法 
        //线程登陆
        private void Login()
        {
            HttpResult httpresult = null;

            // The credentials and the auto-login flag are saved before the request is sent, so
            // they are kept even when the sign-in fails.
            IsBusy = true;

            //记住账号密码
            SetAutoLogin();

            MainConstantConfig.InitConfig();

            //登陆
            if (!HttpProxy.Proxy.Login(UserName, Password, out httpresult))
            {
                // As with the exam fetch, an OK status on a failed login means the credentials
                // were rejected, and any other status means the server could not be reached.
                IsBusy = false;
                if (HttpLoginComplete != null)
                {
                    string value = string.Empty;
                    if (httpresult.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        value = "*账号或密码错误。";
                    }
                    else
                    {
                        value = "*连接服务器失败。";
                    }
                    HttpLoginComplete.Invoke(false, value);
                }
                return;
            }

            // Purchase information is checked only when the configured server context path equals
            // this value. A missing result or an unsuccessful one ends the sign-in with an error.
            if (MainConstantConfig._SERVER_CONTEXTPATH == "/cloudlexueserver")
            {
                //获取购买信息
                PurchaseInfo purchaseInfo = HttpProxy.Proxy.GetGetPurchaseInfo();
                string value = string.Empty;

                if (purchaseInfo == null && HttpLoginComplete != null)
                {
                    IsBusy = false;
                    value = "*获取购买信息错误。";
                    HttpLoginComplete.Invoke(false, value);
                    return;
                }

                // When HttpLoginComplete is null, a null purchaseInfo falls through to this line
                // and throws.
                if (!purchaseInfo.Success && HttpLoginComplete != null)
                {
                    IsBusy = false;
                    value = purchaseInfo.Message;
                    HttpLoginComplete.Invoke(false, value);
                    return;
                }
            }

            if (HttpLoginComplete != null)
            {
                string value = string.Empty;
                // Even after Login returns true, a non-OK status is reported as a connection
                // failure. With no handler attached, a successful sign-in raises nothing and
                // writes no log entry.
                if (httpresult.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    IsBusy = false;
                    value = "*连接服务器失败。";

                    HttpLoginComplete.Invoke(false, value);
                    return;
                }

                Log.WriteLog("Remote_Log", "http服务器登录成功\r\n");
                HttpLoginComplete.Invoke(true, null);
            }
        }

        //记住账户密码
        public void SetAutoLogin()
        {
            // Called from the worker thread in Login. It stores the current user name, password
            // and auto-login flag through LoginManager, which is where InitData reads them back.
            LoginManager loginmanager = new LoginManager();
            loginmanager.SaveLoginConfig(UserName, Password, AutoLogin);
        }
        #endregion 
    }
}
