/*
 * Static helpers that build signed links to the server context path and open them in the default
 * browser. The key builders join a user identity, an MD5 of a fixed string and a server time
 * string with semicolons. getAuthenticationSecurity appends the parameters, encrypts the result
 * with CryptUtil and places it after CLICK_APP_URL. The server time is cached in the static time
 * field; checkDate refetches it at most once per ten minutes, using systemTime as the shared
 * stamp. defaultOpenBrowse hands the final URL to Process.Start and only logs failures.
 */
using TorteVo.Core.Common;
using TorteVo.Core.Config;
using TorteVo.Core.Data;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TorteVo.Core
{
    /// <summary>
    /// 对应java中的ServerUtils,gJavaRemoting中的服务类
    /// </summary>
    public class ServiceUtils
    {
        /// <summary>
        /// The private constructor allows no instances; every member is static.
        /// </summary>
        private ServiceUtils()
        {

        }
        private static string appUrl = null;

        /// <summary>
        /// Millisecond stamp of the last server-time fetch, held as a float. Its start value 0
        /// makes the first checkDate call return true.
        /// </summary>
        private static float systemTime = 0;

        /// <summary>
        /// Last fetched server time. Both key builders share it, and it stays empty until the first
        /// refresh.
        /// </summary>
        private static string time = "";
        private static readonly string THIRDPARTY_AUTO_LOGIN_SECRETY_KEY = "THIRDPARTY_LOGIN_SECRET_PLACEHOLDER";

        //带菜单
        public static void openBrowseByMenuIdWithFrame(String menuId, String menuName)
        {
            string[] args = { menuId };
            string url = getAuthenticationSecurity(args);
        }

        public static void openBrowseByAppIdWithFrame(String url, String menuName)
        {

        }

        //菜单id
        public static void openBrowseByMenuId(String menuId)
        {
            string[] args = { menuId };
            string url = getAuthenticationSecurity(args);
            defaultOpenBrowse(url);
        }

        //应用id
        public static void openBrowseByAppId(String appId)
        {
            // The app id goes in the third slot, after two empty ones. For an authKey K and an app
            // id 42, the encrypted plaintext is "K;;;42;".
            string[] args = { "", "", appId };
            string url = getAuthenticationSecurity(args);
            defaultOpenBrowse(url);
        }

        public static void openBrowseByUrl(String linkUrl)
        {
            String serverUrl = MainConstantConfig.SERVER_CONTEXTPATH + "/authentication/thirdpartyLogin.do?";
            String username = HttpProxy.Proxy.UserInfo.accountId;
            // The sign hashes the username plus the same literal that
            // THIRDPARTY_AUTO_LOGIN_SECRETY_KEY holds, so it equals GetMD5String(username). The
            // forwardUrl is escaped so that its own ?, & and = do not split the outer query.
            String param = "username=" + username
                                + "&sign=" + GetMD5Hash(username + "THIRDPARTY_LOGIN_SECRET_PLACEHOLDER")
                                + "&forwardUrl=" + Uri.EscapeDataString(linkUrl);
            serverUrl += param;
            defaultOpenBrowse(serverUrl);
        }

        /**
    * 使用加密方式打开菜单
    * @param text 显示名称
    * @param linkUrl 超链接
    */
        public static void openBrowseByEncodedUrl(String linkUrl, String text)
        {
            //防止乱码
            if (string.IsNullOrEmpty(text))
                text = "";
            // A UTF-8 encode and decode round trip gives back the same text, except that unpaired
            // surrogates become U+FFFD. Any exception is swallowed and the text is kept.
            if (!string.IsNullOrWhiteSpace(text))
            {
                try
                {
                    text = Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(text));//每次解码都和之前一样，和值相关，
                }
                catch (Exception ex)
                {
                    ex.ToString();
                }
            }

            //恢复路径
            linkUrl = linkUrl.Replace("%2F", "/");
            linkUrl = linkUrl.Replace("%3F", "?");
            linkUrl = linkUrl.Replace("%3D", "=");
            linkUrl = linkUrl.Replace("%26", "&");
            linkUrl = linkUrl.Replace("%23", "#");

            // The plaintext becomes "key;text;url;". The display text comes before the link.
            string[] args = { text, linkUrl };
            string urlstr = getAuthenticationSecurity(args);
            defaultOpenBrowse(urlstr);
        }

        /**
    * 使用非加密方式打开菜单
    * @param text 显示名称
    * @pramm linkUrl 超链接
    */
        public static void openBrowseByUrlNotSecurity(String linkUrl, String text)
        {
            if (linkUrl != null && (linkUrl.IndexOf("http://") != -1 || linkUrl.IndexOf("https://") != -1))
            {
                defaultOpenBrowse(linkUrl);
                return;
            }

            //防止乱码
            if (string.IsNullOrEmpty(text))
                text = "";
            if (!string.IsNullOrWhiteSpace(text))
            {
                try
                {
                    text = Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(text));//每次解码都和之前一样，和值相关，
                    // The link is joined with "&", so the text extends an existing query string.
                    // The escaped text is escaped again later inside the url parameter, so "%E6"
                    // arrives as "%25E6".
                    linkUrl = linkUrl + "&t=" + Uri.EscapeDataString(text);
                }
                catch (Exception ex)
                {
                    ex.ToString();
                }
            }

            String urlstr = getSecurityUrl(linkUrl);
            defaultOpenBrowse(urlstr);
        }

        /**
         * 打开超链接web网页
         * @param linkUrl 超链接
         */
        public static void openWebBrowse(String linkUrl)
        {
            // A null link shows a message box and opens nothing.
            if (linkUrl == null)
            {
                System.Windows.MessageBox.Show("linkUrl是空的!");
                return;
            }

            if (linkUrl.IndexOf("http://") == -1 && linkUrl.IndexOf("https://") == -1)
            {
                linkUrl = "http://" + linkUrl;
            }

            defaultOpenBrowse(linkUrl);
        }

        /**
    * 使用安全验证打开菜单
    * @param linkUrl 超链接
    */
        public static string getSecurityUrl(String linkUrl)
        {
            string securityKey = getSecurityKey();
            // The key "accountId;md5;time" is appended without escaping, so its semicolons travel
            // as raw characters. Only the target link is escaped.
            return getAppURL() + "/authentication/signLogin.do?key=" + securityKey + "&url=" + Uri.EscapeDataString(linkUrl);
        }

        /**
        * 使用授权打开菜单
        * @param linkUrl 超链接
        */
        public static string getAuthenticationSecurity(string[] Params)
        {
            // The key is requested unencrypted because the whole joined string is encrypted once,
            // below.
            string authKey = getAuthenticationSecurityKey(false);
            string paramstr = "";

            foreach (string str in Params)
            {
                // Each parameter is followed by a semicolon, the last one included: {"a","b"}
                // gives "a;b;".
                paramstr = paramstr + str + ";"; //Params的最后一个参数多一个分号
            }

            string val = authKey + ";" + paramstr;
            val = CryptUtil.Encrypt(val);
            // The encrypted value is appended to the path without URL escaping.
            return getAppURL() + MainConstantConfig.CLICK_APP_URL + val;

        }

        //授权验证加密
        private static String getSecurityKey()
        {
            String username = HttpProxy.Proxy.UserInfo.accountId;
            // checkDate both decides and records the refresh. A call from this method or from
            // getAuthenticationSecurityKey restarts the ten-minute window for both.
            if (checkDate())
            {
                time = HttpProxy.Proxy.GetServerTime();
            }
            // The MD5 part hashes a fixed literal, so it is the same for every user. Only the
            // account id and the time vary.
            return username + ";" + GetMD5Hash("SIGN_SECRET_PLACEHOLDER") + ";" + time;
        }
        private static String getAuthenticationSecurityKey(Boolean cipher)
        {
            if (checkDate())
            {
                time = HttpProxy.Proxy.GetServerTime();
            }
            // Same layout as getSecurityKey, but it uses userId instead of accountId.
            String key = HttpProxy.Proxy.UserInfo.userId
                    + ";" + GetMD5Hash("SIGN_SECRET_PLACEHOLDER") + ";" + time;
            // Only when cipher is true is the key encrypted here; getAuthenticationSecurity passes
            // false.
            if (cipher)
            {
                key = CryptUtil.Encrypt(key);
            }

            return key;
        }

        /**
    * 使用用户名生成thirdparty自动登录的的密钥
    * @param username 用户名
    * @return String
    */
        public static String getAuthenticationAtuoLoginSecurityKey(String username)
        {
            // Produces the 32-character lowercase hex MD5 of the username plus the fixed key, then
            // encrypts that hex text with CryptUtil.
            String key = GetMD5Hash(username + THIRDPARTY_AUTO_LOGIN_SECRETY_KEY);
            key = CryptUtil.Encrypt(key);
            return key;
        }

        /**
    * 使用用户名生成thirdparty自动登录的的密钥
    * @param username 用户名
    * @return String
    */
        public static String GetMD5String(String username)
        {
            // The same hash as getAuthenticationAtuoLoginSecurityKey, returned without the
            // CryptUtil step.
            return GetMD5Hash(username + THIRDPARTY_AUTO_LOGIN_SECRETY_KEY);
        }


        public static String getAuthPassword(String authPassword)
        {
            return CryptUtil.ThreeDesDecryptHEX(authPassword);
        }

        private static void defaultOpenBrowse(String uriStr)
        {
            Uri uri = null;
            // The TryCreate result is ignored. If parsing fails, uri stays null, and the
            // NullReferenceException from uri.ToString() lands in the catch below and is only
            // logged.
            Uri.TryCreate(uriStr, UriKind.RelativeOrAbsolute, out uri);
            try
            {
                System.Diagnostics.Process.Start(uri.ToString());
            }
            catch (Exception ex)
            {
                Log.WriteLog("Remote_Log", "打开网页失败, 原因如下：" + ex.ToString());
            }

        }

        /**
    *
    * @Title: getAppURL
    * @Description: 获取项目路径
    * @return: String
    */
        public static String getAppURL()
        {
            return MainConstantConfig.SERVER_CONTEXTPATH;
        }

        private static Boolean checkDate()
        {
            // Ticks are 100 ns units, so dividing by 10000 gives milliseconds since 1970-01-01,
            // measured on local time from DateTime.Now.
            long epoch = (DateTime.Now.Subtract(new DateTime(1970, 1, 1)).Ticks / (10000));
            // 10 * 60 * 1000 = 600000 ms, or ten minutes. With a last stamp of 1,000,000 and a
            // current value of 1,400,000, the gap of 400,000 is inside the window, so the cached
            // time is reused.
            if ((epoch - systemTime) <= 10 * 60 * 1000.0f)
            {
                return false;
            }
            // The stamp is set before the caller fetches the time. If GetServerTime then throws,
            // time keeps its old value and the next refresh still waits ten minutes.
            systemTime = epoch;
            return true;
        }

        #region  MD5
        /// <summary>
        /// MD5加密字符串
        /// </summary>
        /// <param name="strInput">源字符串</param>
        /// <returns>加密后字符串</returns>
        private static string GetMD5Hash(string strInput)
        {
            MD5 md5 = MD5.Create();
            // Encoding.Default depends on the runtime and machine settings. ASCII input hashes the
            // same everywhere, but non-ASCII input may not.
            byte[] data = md5.ComputeHash(Encoding.Default.GetBytes(strInput));

            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < data.Length; i++)
            {
                // "x2" writes two lowercase hex digits per byte, so the 16-byte digest becomes 32
                // characters.
                sb.Append(data[i].ToString("x2"));//以十六进制的形式返回加密编码
            }
            return sb.ToString();
        }

        //字符串校验
        private static bool VerifyMD5Hash(string strInput, string strHash)
        {
            // 加密我们的输入字符串
            string strInputHash = GetMD5Hash(strInput);

            // 创建StringComparer用为 比较两个字符串
            StringComparer comparer = StringComparer.OrdinalIgnoreCase;

            // The comparison ignores case, so an upper-case hex hash also matches the lowercase
            // output of GetMD5Hash.
            if (0 == comparer.Compare(strInputHash, strHash))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion
    }
}
