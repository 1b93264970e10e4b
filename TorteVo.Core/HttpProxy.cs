/*
 * Wraps the calls a desktop client makes to a scoring server: logging in, fetching the exam list
 * and per-exam grade details, creating exams, reading purchase info and server time, uploading
 * objective-question results, and notifying the server about uploaded images or data to clear.
 * Every method sends through the same HttpHelper and HttpItem, so Login must run first; it stores
 * the session cookie on that HttpItem and fills UserInfo, which later requests depend on. The
 * login reply is read as XML, while the exam list, exam details, purchase info and created exam
 * are parsed from JSON. Most methods catch exceptions, log them with Log.WriteLog and report false
 * or null instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using TorteVo.Core.Config;
using TorteVo.Core.Data;
using System.Web.Script.Serialization;
using System.Xml;
using TorteVo.Core.Common;

namespace TorteVo.Core
{
    /// <summary>
    /// Single client shared through the static Proxy field; the HttpItem is reused by every
    /// request, so the cookie saved at login and each ResultType set here carry over to later
    /// calls.
    /// </summary>
    public class HttpProxy
    {
        /// <summary>
        /// Sends every request made by this class; the requests differ only in URL, form fields and
        /// the state of _httpitem.
        /// </summary>
        HttpHelper _httphelper = new HttpHelper();
        /// <summary>
        /// Mutated in place by the methods below (ResultType, Cookie), so a setting made by one
        /// call is still there for the next call, which may not set it again.
        /// </summary>
        HttpItem _httpitem = new HttpItem(); 

        /// <summary>
        /// Replaced on every login reply that deserialises, including one whose login flag is
        /// false, because GetUserInfo assigns it before checking that flag.
        /// </summary>
        private HttpUserInfo userInfo;
        public HttpUserInfo UserInfo
        {
            get { return userInfo; }
            set { userInfo = value; }
        }

        /// <summary>
        /// Holds the sorted list from the last successful GetExamInformation; a failed call leaves
        /// the previous list in place.
        /// </summary>
        private ExamJson examInfos;
        public ExamJson ExamInfos
        {
            get { return examInfos; }
            private set { examInfos = value; }
        }

        /// <summary>
        /// Holds the grade details from the last successful GetExamDetailInformation; a failed call
        /// leaves the previous value in place.
        /// </summary>
        private ExamDetailInfo examDetailInfo;
        public ExamDetailInfo ExamDetailInfo
        {
            get { return examDetailInfo; }
            private set { examDetailInfo = value; }
        }

        /// <summary>
        /// Login writes the password into Proxy.UserInfo rather than this.UserInfo, so a separately
        /// created HttpProxy would not keep it.
        /// </summary>
        public static readonly HttpProxy Proxy = new HttpProxy();

        /// <summary>
        /// 登录
        /// </summary>
        /// <param name="UserName"></param>
        /// <param name="Password"></param>
        /// <returns></returns>
        public bool Login(String UserName, String Password, out HttpResult result)
        {
            // Returns false on a non-OK status, on a reply whose login flag is false, or on any
            // exception, which is logged; result keeps the raw reply when one arrived.
            result = null;
            try
            {
                // Form fields are keyed by the parameter names the login endpoint expects.
                Hashtable htPost = new Hashtable();
                htPost.Add("username", UserName);
                htPost.Add("password", Password);
                // On a repeated login this request still carries the previous cookie and whatever
                // ResultType the last call set.
                HttpResult ret = _httphelper.PostHtml(MainConstantConfig.ScoringSystemLogin, _httpitem, htPost);
                result = ret;

                // A non-OK reply stops here, before any parsing, and result still holds it for the
                // caller to inspect.
                if (result.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    return false;
                }

                //如果是乐学服务器版本则解析实际服务器地址
                if (MainConstantConfig._SERVER_CONTEXTPATH == "/cloudlexueserver")
                {
                    // Only for this context path the login reply is first scanned for a
                    // schoolLexueUrl element, which redirects all later traffic to another server
                    // address.
                    XmlDocument doc = new XmlDocument();
                    // No external entities or DTDs are resolved while parsing the server's XML.
                    doc.XmlResolver = null;
                    doc.LoadXml(result.Html);
                    // Only the document's top-level nodes are checked, so the element named result
                    // must be the root for its children to be read.
                    foreach (XmlNode head in doc.ChildNodes)
                    {
                        if (head.Name == "result")
                        {

                            foreach (XmlNode node in head.ChildNodes)
                            {
                                // The child-count check ensures FirstChild is not null before its
                                // Value is read.
                                if (node.Name == "schoolLexueUrl" &&
                                    node.ChildNodes != null &&
                                    node.ChildNodes.Count != 0)
                                {
                                    MainConstantConfig.Server = node.FirstChild.Value == null
                                        ? MainConstantConfig.Server : "http://" + node.FirstChild.Value;
                                }
                            }
                        }
                    }
                }

                // Deserialising the reply into HttpUserInfo throws on malformed XML, which lands
                // in the catch and returns false.
                if (this.GetUserInfo(ret.Html) == false)
                {
                    return false;
                }
                // The password and cookie are stored only after a successful login, so a failed
                // attempt leaves the previous session cookie in place.
                Proxy.UserInfo.password = Password;
                // Later requests carry this cookie through the shared HttpItem, which is how they
                // stay in the logged-in session.
                _httpitem.Cookie = ret.Cookie;
            }
            catch (Exception ex)
            {
                // The full exception text goes to the log, while the caller only sees false and
                // whatever reply result already holds.
                Log.WriteLog("Remote_Log", "httpLogin登陆失败, 原因如下：" + ex.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// xml字符串转对象
        /// </summary>
        /// <param name="strXml"></param>
        /// <returns></returns>
        private bool GetUserInfo(string strXml)
        {
            // XmlSerializer throws InvalidOperationException when the root element does not match
            // the HttpUserInfo mapping; Login's catch turns that into false.
            XmlSerializer serializer = new XmlSerializer(typeof(HttpUserInfo));
            MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(strXml));
            // UserInfo is assigned before the flag check, so a rejected login still overwrites the
            // previous user data.
            UserInfo = (HttpUserInfo)serializer.Deserialize(stream);
            if (UserInfo.login == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 获取考试信息列表
        /// </summary>
        /// <param name="Json">考试信息列表Json</param>
        /// <returns></returns>
        public bool GetExamInformation(out ExamJson Json,out HttpResult result)
        {
            Json = null;
            result = null;
            try
            {
                // The reply body is wanted as text, because it is parsed as JSON below.
                _httpitem.ResultType = TorteVo.Core.ResultType.String;
                // GET request; it relies on the cookie that Login stored on the shared HttpItem.
                HttpResult ret = _httphelper.GetHtml(MainConstantConfig.ExamInformations, _httpitem);
                result = ret;

                if (result.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    JavaScriptSerializer serializer = new JavaScriptSerializer();

                    //通过返回的Json判断,考试信息列表是否为空
                    ExamJson[] jsonArray = serializer.Deserialize<ExamJson[]>(ret.Html);
                    if (jsonArray == null || jsonArray.Length == 0)
                    {
                        return false;
                    }

                    //对考试信息按照考试时间进行排序（倒序）
                    var query = from examItem in jsonArray[0].ExamItems
                                orderby examItem.KSSJ descending
                                select examItem;

                    // Only the sorted ExamItems are carried into the new ExamJson; any other data
                    // in the server's first element is not copied.
                    Json = new ExamJson();
                    Json.ExamItems = new List<ExamItem>(query).ToArray();
                }
                else
                {
                    return false;
                }
                
            }
            catch (Exception ex)
            {
                Log.WriteLog("Remote_Log", "获取考试信息失败, 原因如下：" + ex.ToString());
                return false;
            }
            // The cache is updated only on this success path, after Json has been fully built.
            this.examInfos = Json;
            return true;
        }

        /// <summary>
        /// Returns null on a non-OK status or an exception; UserInfo must already be set by Login,
        /// or reading userId throws and is logged.
        /// </summary>
        public PurchaseInfo GetGetPurchaseInfo()
        { 
            PurchaseInfo Json = null;
            HttpResult result = null;
            try
            {
                Hashtable htPost = new Hashtable();
                // The userId comes from the UserInfo that Login filled.
                htPost.Add("userId", UserInfo.userId);
                htPost.Add("appId", "YOUR_APP_ID");
                // ResultType is not set here, so the reply is read with whatever ResultType the
                // previous call left on the shared HttpItem.
                HttpResult ret = _httphelper.PostHtml(MainConstantConfig.GetPurchaseInfo, _httpitem, htPost);
                result = ret;
                if (result.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    // Json is still null at this point, so a non-OK status returns null.
                    return Json;
                }

                JavaScriptSerializer serializer = new JavaScriptSerializer();
                // The reply body is parsed as a single PurchaseInfo object.
                Json = serializer.Deserialize<PurchaseInfo>(ret.Html);
                
                return Json;
            }
            catch (Exception ex)
            {
                Log.WriteLog("Remote_Log", "GetGetPurchaseInfo获取购买信息, 原因如下：" + ex.ToString());
                return Json;
            }
        }


        /// <summary>
        /// 上传新建考试; the server's reply is the created exam, whose id is set on examItem
        /// </summary>
        public bool UploadNewExam(ExamItem examItem)
        {
            try
            {
                // The form field names match the ExamItem property names sent to the server.
                Hashtable htPost = new Hashtable();
                htPost.Add("KSMC", examItem.KSMC);
                htPost.Add("KSLB", examItem.KSLB);
                htPost.Add("KSSJ", examItem.KSSJ);
                htPost.Add("XN", examItem.XN);
                htPost.Add("XQ", examItem.XQ);
                htPost.Add("KSNJNAME", examItem.KSNJNAME);
                // The reply must come back as text so it can be parsed as JSON below.
                _httpitem.ResultType = TorteVo.Core.ResultType.String;
                HttpResult ret = _httphelper.PostHtml(MainConstantConfig.UploadNewExam, _httpitem, htPost);
                if (ret.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    return false;
                }

                // The reply is parsed as one ExamItem describing the exam the server created.
                ExamItem created = new JavaScriptSerializer().Deserialize<ExamItem>(ret.Html);
                // A reply without an ID counts as a failure, and the caller's examItem is left
                // unchanged.
                if (created == null || string.IsNullOrEmpty(created.ID))
                {
                    return false;
                }
                // Only the server-assigned ID is copied back; other fields in the reply are
                // ignored.
                examItem.ID = created.ID;
            }
            catch (Exception ex)
            {
                Log.WriteLog("Remote_Log", "上传新建考试失败, 原因如下：" + ex.ToString());
                return false;
            }

            return true;
        }

        string testStr1 = @"[{""ExamItems"":[{""id"":""082a0037406144ab999e388a072ee31b"",""ksmc"":""考号测试4"",""kslb"":""期末考试"",""xn"":""2014-2015"",""kssj"":""2014-12-21"",""ksnjName"":""初中-1年级"",""xq"":""第一学期""},{""id"":""118be568adfa4a1889839604db50d1b2"",""ksmc"":""111"",""kslb"":""期中考试"",""xn"":""2014-2015"",""kssj"":""2015-01-02"",""ksnjName"":""小学-1年级"",""xq"":""第一学期""},{""id"":""132af7f2fec749c6816f9a83156987ea"",""ksmc"":""小学数学考试（阅卷，不组卷）"",""kslb"":""期末考试"",""xn"":""2014-2015"",""kssj"":""2014-12-16"",""ksnjName"":""小学-1年级;小学-3年级"",""xq"":""第一学期""},{""id"":""175c864fce714d42815f8e0025058df1"",""ksmc"":""一个年级两科考试"",""kslb"":""期末考试"",""xn"":""2014-2015"",""kssj"":""2014-12-20"",""ksnjName"":""小学-1年级"",""xq"":""第一学期""},{""id"":""2503180fb5484ecc9283cb3972ef4933"",""ksmc"":""考号测试1"",""kslb"":""期末考试"",""xn"":""2014-2015"",""kssj"":""2014-12-21"",""ksnjName"":""初中-1年级"",""xq"":""第一学期""},{""id"":""2ba0eb8625a9487aaccf6a7c66a2cd3f"",""ksmc"":""zyn"",""kslb"":""期中考试"",""xn"":""2014-2015"",""kssj"":""2014-12-19"",""ksnjName"":""小学-1年级"",""xq"":""第一学期""},{""id"":""2ebf9f0d804645709c7daeda33c2516c"",""ksmc"":""111"",""kslb"":""平时考试"",""xn"":""2014-2015"",""kssj"":""2014-12-22"",""ksnjName"":""初中-3年级（理）;初中-2年级"",""xq"":""第一学期""},{""id"":""383ef24299e74402ac397f9f158decf9"",""ksmc"":""孙华阅卷1"",""kslb"":""期末考试"",""xn"":""2014-2015"",""kssj"":""2014-12-18"",""ksnjName"":""初中-1年级"",""xq"":""第一学期""},{""id"":""50087ef038d743e2be217fd6100c96e4"",""ksmc"":""测试阅卷流程-孙华"",""kslb"":""期中考试"",""xn"":""2014-2015"",""kssj"":""2014-12-17"",""ksnjName"":""小学-1年级"",""xq"":""第一学期""},{""id"":""5cb38327b6f84370b754a553ddbb81f2"",""ksmc"":""12.18高中1年级期末考试（阅卷 钱芳）"",""kslb"":""期末考试"",""xn"":""2014-2015"",""kssj"":""2014-12-22"",""ksnjName"":""高中-1年级"",""xq"":""第一学期""},{""id"":""657d23aeb801403d95573808320d9813"",""ksmc"":""考号测试3"",""kslb"":""期末考试"",""xn"":""2014-2015"",""kssj"":""2014-12-21"",""ksnjName"":""初中-1年级"",""xq"":""第一学期""},{""id"":""66037689e01b463eb1dff3a0eb44fb02"",""ksmc"":""新建考试121801"",""kslb"":""期中考试"",""xn"":""2014-2015"",""kssj"":""2014-12-18"",""ksnjName"":""初中-1年级"",""xq"":""第一学期""},{""id"":""7392e506a52d4ec697aff5c830d9dd63"",""ksmc"":""小学一年级数学考试（阅卷，不组卷）"",""kslb"":""期末考试"",""xn"":""2014-2015"",""kssj"":""2014-12-20"",""ksnjName"":""小学-1年级"",""xq"":""第一学期""},{""id"":""8264a706afde4c959d01560d167f9e33"",""ksmc"":""考号测试2"",""kslb"":""期末考试"",""xn"":""2014-2015"",""kssj"":""2014-12-21"",""ksnjName"":""初中-1年级"",""xq"":""第一学期""},{""id"":""a5c18d2f9f6a4bc7b5c593fdc2007101"",""ksmc"":""孙华阅卷2"",""kslb"":""期末考试"",""xn"":""2014-2015"",""kssj"":""2014-12-18"",""ksnjName"":""初中-1年级"",""xq"":""第一学期""},{""id"":""b35726a97e3e4e78a6c85ecfc1a14380"",""ksmc"":""高中二年级"",""kslb"":""期末考试"",""xn"":""2014-2015"",""kssj"":""2014-12-21"",""ksnjName"":""高中-2年级"",""xq"":""第一学期""},{""id"":""b6ed083aa0eb493e8c39d0307a99b873"",""ksmc"":""2014-2015第一学期高中1年级期中考试（阅卷）"",""kslb"":""期中考试"",""xn"":""2014-2015"",""kssj"":""2014-12-18"",""ksnjName"":""高中-1年级"",""xq"":""第一学期""},{""id"":""bb8aa8e841ac48d4a60be7e8710ef40d"",""ksmc"":""两个年级一科考试"",""kslb"":""期末考试"",""xn"":""2014-2015"",""kssj"":""2014-12-20"",""ksnjName"":""小学-1年级;小学-3年级"",""xq"":""第一学期""},{""id"":""c4da0ad4e5e24b1a884e8efa9c6f06f2"",""ksmc"":""孙华阅卷3"",""kslb"":""期末考试"",""xn"":""2014-2015"",""kssj"":""2014-12-18"",""ksnjName"":""初中-1年级"",""xq"":""第一学期""},{""id"":""d5eb2b8a7df041178ddf8596021aac24"",""ksmc"":""zy再试试"",""kslb"":""期末考试"",""xn"":""2014-2015"",""kssj"":""2014-12-17"",""ksnjName"":""初中-1年级"",""xq"":""第一学期""},{""id"":""d65047ab46124675ae63caaeef8a83dc"",""ksmc"":""一个年级一科考试"",""kslb"":""期末考试"",""xn"":""2014-2015"",""kssj"":""2014-12-20"",""ksnjName"":""小学-1年级"",""xq"":""第一学期""},{""id"":""db40a6f95132411f8766fd736bcedf06"",""ksmc"":""两个年级两个科目"",""kslb"":""期末考试"",""xn"":""2014-2015"",""kssj"":""2014-12-21"",""ksnjName"":""小学-1年级;小学-3年级"",""xq"":""第一学期""},{""id"":""f2db36d3806d4ea291cbdef81d24f3a9"",""ksmc"":""初中数学考试"",""kslb"":""期末考试"",""xn"":""2014-2015"",""kssj"":""2014-12-20"",""ksnjName"":""初中-1年级"",""xq"":""第一学期""},{""id"":""f7cc081e4aa94052b417cc6a45d68e3a"",""ksmc"":""测试阅卷-吴静"",""kslb"":""期中考试"",""xn"":""2014-2015"",""kssj"":""2014-12-16"",""ksnjName"":""小学-2年级"",""xq"":""第一学期""},{""id"":""dc689cc454254164ac39d81544755e69"",""ksmc"":""新建考试121701"",""kslb"":""期中考试"",""xn"":""2014-2015"",""kssj"":""2014-12-17"",""ksnjName"":""初中-1年级"",""xq"":""第一学期""}]}]";
        string testStr = @"{""ExamItems"": [{""ID"":""1"",""KSMC"":""2013-2014第二学期初三期中考试（一模）"",""KSLB"":""平时考试"",""KSSJ"":""2014-04-09"",""XN"":""2013-2014"",""XQ"":""第二学期"",""KSNJNAME"":""初中-1年级；初中-2年级；初中-3年级；""},{""ID"":""2"",""KSMC"":""2013-2014第二学期高三期中考试（二模）"",""KSLB"":""模拟考试"",""KSSJ"":""2014-04-09"",""XN"":""2013-2014"",""XQ"":""第二学期"",""KSNJNAME"":""高中-1年级；高中-2年级；高中-3年级；""}]}";

        string testDetailStr1 = @"[{""id"":""5f222fb3d2fa406fb0af7c7bd1760b0c"",""stu"":[""11368479"",""11368540"",""11368528"",""11368432"",""11368472"",""11368529"",""11368483"",""11368508"",""11368513"",""11368539"",""11368534"",""11368516"",""11368531"",""11368527"",""11368525"",""11368464"",""11368428"",""11368429"",""11368462"",""11368490"",""11368512"",""11368435"",""11368434"",""11368510"",""11368440"",""11368498"",""11368535"",""11368436"",""11368457"",""11368461"",""11368449"",""11368541"",""11368459"",""11368477"",""11368423"",""11368524"",""11368484"",""11368500"",""11368455"",""11368458"",""11368473"",""11368453"",""11368494"",""11368478"",""11368518"",""11368470"",""11368533"",""11368523"",""11368456"",""11368493"",""11368463"",""11368439"",""11368519"",""11368475"",""11368497"",""11368469"",""11368467"",""11368511"",""11368421"",""11368517"",""11368446"",""11368443"",""11368476"",""11368530"",""11368488"",""11368460"",""11368496"",""11368431"",""11368507"",""11368426"",""11368501"",""11368495"",""11368520"",""11368466"",""11368521"",""11368537"",""11368532"",""11368451"",""11368499"",""11368481"",""11368538"",""11368465"",""11368522"",""11368506"",""11368482"",""11368424"",""11368427"",""11368471"",""11368447"",""11368444"",""11368536"",""11368515"",""11368491"",""11368492"",""11368433"",""11368442"",""11368422"",""11368509"",""11368445"",""11368441"",""11368502"",""11368468"",""11368452"",""11368542"",""11368480"",""11368454"",""11368450"",""11368489"",""11368448"",""11368487"",""11368437"",""11368425"",""11368503"",""11368514"",""11368438"",""11368486"",""11368505"",""11368430"",""11368504"",""11368485"",""11368526"",""11368474""],""kc"":[{""paperId"":""61e7c3c104bb4f43a270987e43489887"",""count"":""18"",""complete"":""4"",""kcmc"":""语文"",""kcId"":""554a080a0a394627ba31360496ce4079"",""th"":null}],""name"":""初中-1年级""}]";
        string testDetailStr = @"{""GradeDetals"": [{""id"":""21044d06d3cd4f6285a32c20ca331745"",""name"":""小学-1年级"",""stu"": [""10001007"",""10001001"",""10001005"",""10001010"",""10001008"",""10001009"",""10001006"",""10001004"",""10001003"",""10001002"",""10001012"",""10001011"",""10001013""],""kc"": [{""paperid"":""0d9d98850556405481344b7107a96572"",""kcmc"":""测试删除22"",""kcid"":""0faa4a081a6842efb16f4ece8e07917e,""TotalBlocks"": 10,""ScoredBlocks"": 5},{""paperid"":""20666ea48c3f44979bb82c9e6e7583fc"",""kcmc"":""物理自习"",""kcid"":""6f6eef8785f944b48c37592b012fc678,""TotalBlocks"": 10,""ScoredBlocks"": 5}]},]}";

        /// <summary>
        /// 获取考试详情
        /// </summary>
        /// <returns></returns>
        public bool GetExamDetailInformation(ExamItem examItem, out ExamDetailInfo Json,out HttpResult result)
        {
            Json = null;
            result = null;
            try
            {
                Hashtable htPost = new Hashtable();
                // Identifies the exam by the ID the server assigned, for example the one
                // UploadNewExam copied onto the item.
                htPost.Add("examId", examItem.ID);
                // The details are read as text and then parsed as JSON.
                _httpitem.ResultType = TorteVo.Core.ResultType.String;
                HttpResult ret = _httphelper.PostHtml(MainConstantConfig.ExamDetailInformations, _httpitem, htPost);
                result = ret;
                if (result.StatusCode == System.Net.HttpStatusCode.OK && ret != null && ret.Html != null)
                {
                    JavaScriptSerializer serializer = new JavaScriptSerializer();

                    // The reply is a JSON array of GradeDetail objects, which is wrapped below as
                    // the GradeDetals of a new ExamDetailInfo.
                    GradeDetail[] jsonArray = serializer.Deserialize<GradeDetail[]>(ret.Html);
                    Json = new ExamDetailInfo();
                    Json.GradeDetals = jsonArray;
                    // Json was just created, so only the array checks can fail here.
                    if (Json == null || Json.GradeDetals == null || Json.GradeDetals.Length == 0)
                    {
                        // An empty or null array returns false, and ExamDetailInfo keeps its
                        // previous value.
                        return false;
                    }

                }
                else
                {
                    // A non-OK status or a missing body both lead here; result still holds the
                    // reply.
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("Remote_Log", "获取考试详细信息失败, 原因如下：" + ex.ToString());
                return false;
            }

            // The cached detail is replaced only after the array has passed the checks above.
            this.examDetailInfo = Json;
            return true;
        }

        /// <summary>
        /// 获取服务器时间
        /// </summary>
        /// <returns></returns>
        public String GetServerTime()
        {
            HttpResult result = null;
            try
            {
                // No ResultType is set and the status is not checked, so the body is returned even
                // when the server reports an error.
                result = _httphelper.GetHtml(MainConstantConfig.CLICK_APP_GET_TIME, _httpitem);
                // Only trailing '\n' characters are removed, so "text\n\n" becomes "text" while a
                // trailing '\r' remains.
                result.Html = result.Html.TrimEnd('\n');
            }
            catch (Exception ex)
            {
                Log.WriteLog("Remote_Log", "获取服务器时间失败, 原因如下：" + ex.ToString());
            }

            // Null is returned when GetHtml threw before result was assigned.
            return result == null ? null : result.Html;
        }

        /// <summary>
        /// 通知服务端图片已经上传
        /// </summary>
        public bool NotifyServerToCopyImage(List<String> imagePathList, String paths, out HttpResult result)
        {
            result = null;
            try
            {
                Hashtable htPost = new Hashtable();
                // All file paths are sent together as one form field, in whatever format the
                // caller built.
                htPost.Add("filePaths", paths);
                _httpitem.ResultType = TorteVo.Core.ResultType.String;
                // The method returns true whenever no exception is thrown, whatever the status
                // code; callers must check result.StatusCode themselves.
                result = _httphelper.PostHtml(MainConstantConfig.NotifyServer_URL, _httpitem, htPost);
            }
            catch (Exception ex)
            {
                Log.WriteLog("Remote_Log", "通知服务端图片已经上传失败, 原因如下：" + ex.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// 上传客观题结果
        /// </summary>
        /// <param name="uploadData">UploadData.xml的内容</param>
        /// <returns>true when the server took it (200)</returns>
        public bool UploadObjectResult(String uploadData, out HttpResult result)
        {
            result = null;
            try
            {
                Hashtable htPost = new Hashtable();
                // The whole UploadData.xml content is sent as the value of a single form field.
                htPost.Add("uploadData", uploadData);
                _httpitem.ResultType = TorteVo.Core.ResultType.String;
                result = _httphelper.PostHtml(MainConstantConfig.UploadObjectResult, _httpitem, htPost);
                // Any status other than 200 returns false, and result still holds the reply.
                if (result.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("Remote_Log", "上传客观题结果失败, 原因如下：" + ex.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// 通知服务端清除数据
        /// </summary>
        /// <param name="paperID"></param>
        /// <returns></returns>
        public bool NotifyServerToClearData(String paperID, String examID, out HttpResult result)
        {
            result = null;
            try
            {
                Hashtable htPost = new Hashtable();
                htPost.Add("paperId", paperID);
                htPost.Add("examId", examID);
                _httpitem.ResultType = TorteVo.Core.ResultType.String;
                // As with NotifyServerToCopyImage, only an exception gives false; the status code
                // is left for the caller to check in result.
                result = _httphelper.PostHtml(MainConstantConfig.ClearServerData_URL, _httpitem, htPost);
            }
            catch (Exception ex)
            {
                Log.WriteLog("Remote_Log", "通知服务端清除数据失败, 原因如下：" + ex.ToString());
                return false;
            }

            return true;
        }

    }
}
