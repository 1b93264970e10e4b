/*
 * Holds the client's process-wide settings in static fields and builds the service URLs from them.
 * The static constructor loads the general settings from ConfigData.xml under roaming AppData.
 * When that file is absent it reads them from the executable's appSettings and then writes
 * ConfigData.xml, so later starts read that file instead. Colour thresholds come from
 * ThresholdData.xml in the same way. GetConfigData/SetConfigData and
 * GetThresholdConfigData/SetThresholdConfigData copy fields between the statics and the
 * serializable data objects, and every load or save path goes through them. Most URL properties
 * are rebuilt on each read from strServer, so a change to Server takes effect at once.
 */
using TorteVo.Core.Data;
using TorteVo.Core.Helper;
using System;
using System.Configuration;
using System.Linq;
using System.Windows.Forms;
using System.IO;

namespace TorteVo.Core.Config
{
    /// <summary>
    /// 主要配置
    /// </summary>
    public static class MainConstantConfig
    {
        /// <summary>
        /// 端口
        /// </summary>
        static string strPort = "8080";
        /// <summary>
        /// Read-only outside this class and changed only by loading config. UploadImage_URL and
        /// GetPurchaseInfo use it directly, not through Server.
        /// </summary>
        public static string IP
        {
            get
            {
                return strIP;
            }
        }
        /// <summary>
        ///  IP
        /// </summary>
        static string strIP = "127.0.0.1";
        public static string Port
        {
            get
            {
                return strPort;
            }
        }

        /// <summary>
        /// 服务器地址
        /// </summary>
        static string strServer = "http://127.0.0.1:8080";
        /// <summary>
        /// Set once Server is assigned; from then on the loaders keep the assigned address instead
        /// of rebuilding it from IP and port. The static constructor always runs before the setter
        /// can, so the flag only matters to later explicit calls to InitConfig, GetConfigData,
        /// GetMaxThread or ChangeUserDirect.
        /// </summary>
        static bool reDirect = false;
        public static string Server
        {
            get
            {
                return strServer;
            }
            set
            {
                strServer = value;
                reDirect = true;
            }
        }

        /// <summary>
        /// 版本信息
        /// </summary>
        static string version = "V1.0";
        /// <summary>
        /// Defaults to "V1.0". A value taken from appSettings is lower-cased, so "V2.3" becomes
        /// "v2.3", while a value from ConfigData.xml is used as stored.
        /// </summary>
        public static string Version
        {
            get
            {
                return version;
            }
        }

        static string _PT_CONTEXTPATH = "/datacenter";
        /// <summary>
        /// Defaults to "/datacenter". No URL built in this class reads it; it is only loaded and
        /// saved with the other settings.
        /// </summary>
        public static string PT_CONTEXTPATH
        {
            get
            {
                return _PT_CONTEXTPATH;
            }
        }
        /// <summary>
        /// Default per-user cache folder under roaming AppData; ChangeUserDirect appends "\TorteVo"
        /// to whatever folder the user picks.
        /// </summary>
        static string userTempDirect = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\TorteVo";
        /// <summary>
        /// Public and writable, unlike the other backing fields. SERVER_CONTEXTPATH reads it on
        /// every access, so assigning it changes those URLs at once.
        /// </summary>
        public static string _SERVER_CONTEXTPATH = "lexueserver";
        /// <summary>
        /// The setter stores the value as given, with no "\TorteVo" suffix. InitConfig and
        /// GetConfigData go through it, while ChangeUserDirect writes the field directly with the
        /// suffix added.
        /// </summary>
        public static string UserTempDirect
        {
            get
            {
                return userTempDirect;
            }
            set
            {
                userTempDirect = value;
            }
        }

        /// <summary>
        /// Any integer that parses is kept, including zero or negative values; no range is enforced
        /// here.
        /// </summary>
        static int maxThreadCount = 8;

        public static string SERVER_CONTEXTPATH
        {
            get
            {
                return strServer + "/" + _SERVER_CONTEXTPATH;
            }
        }

        public static int MaxThreadCount
        {
            get
            {
                return maxThreadCount;
            }
        }

        

        /// <summary>
        /// Both flags default to true. Their appSettings values are parsed with bool.TryParse
        /// straight into the fields, so any text other than true or false (in any case) sets the
        /// flag to false rather than keeping the default.
        /// </summary>
        static bool isUseScanner = true;
        static bool showScanConfigWindow = true;
        /// <summary>
        /// Stays empty unless a non-blank appSettings value or ConfigData.xml supplies one.
        /// </summary>
        static string pictureDirect = "";

        /// <summary>
        /// 使用扫描仪
        /// </summary>
        public static bool IsUseScanner
        {
            get
            {
                return isUseScanner;
            }
        }

        /// <summary>
        /// 显示扫描配置窗口
        /// </summary>
        public static bool ShowScanConfigWindow
        {
            get
            {
                return showScanConfigWindow;
            }
        }

        /// <summary>
        /// 扫描文件路径
        /// </summary>
        public static string PictureDirect
        {
            get
            {
                return pictureDirect;
            }
        }


        /// <summary>
        /// The three per-channel thresholds default to 170. Their setters accept any int with no
        /// range check and do not persist anything, so SaveThresholdConfigData must be called to
        /// keep a change across runs.
        /// </summary>
        static int redThreshold = 170;

        public static int RedThreshold
        {
            get
            {
                return redThreshold;
            }
            set
            {
                redThreshold = value;
            }
        }
        static int greenThreshold = 170;

        public static int GreenThreshold
        {
            get
            {
                return greenThreshold;
            }
            set
            {
                greenThreshold = value;
            }
        }


        static int blueThreshold = 170;

        public static int BlueThreshold
        {
            get
            {
                return blueThreshold;
            }
            set
            {
                blueThreshold = value;
            }
        }

        /// <summary>
        /// The initial 40 only remains if ThresholdData.xml exists but yields no object. When the
        /// file is missing, GetThresholdData sets 45 and saves that.
        /// </summary>
        static int compensation = 40;

        public static int Compensation
        {
            get
            {
                return compensation;
            }
            set
            {
                compensation = value;
            }
        }

        /// <summary>
        /// Same pattern as the plain thresholds, with default 205. Both sets are loaded and saved
        /// together in ThresholdData.xml.
        /// </summary>
        static int hardRedThreshold = 205;

        public static int HardRedThreshold
        {
            get
            {
                return hardRedThreshold;
            }
            set
            {
                hardRedThreshold = value;
            }
        }
        static int hardGreenThreshold = 205;

        public static int HardGreenThreshold
        {
            get
            {
                return hardGreenThreshold;
            }
            set
            {
                hardGreenThreshold = value;
            }
        }


        static int hardBlueThreshold = 205;

        public static int HardBlueThreshold
        {
            get
            {
                return hardBlueThreshold;
            }
            set
            {
                hardBlueThreshold = value;
            }
        }


        /// <summary>
        /// Runs once, before the first use of any member, so even reading IP triggers file and
        /// configuration I/O. InitConfig runs first and logs and swallows its own exceptions.
        /// GetThresholdData has no catch, so an exception there escapes as a
        /// TypeInitializationException, and every later access to the class throws it again.
        /// </summary>
        static MainConstantConfig()
        {
            InitConfig();
            GetThresholdData();
        }
        

        /// <summary>
        /// 初始化配置文件
        /// </summary>
        public static void InitConfig()
        {
            // Either branch leaves the fields loaded, but only the else branch creates
            // ConfigData.xml. From the next start on, appSettings is not read at all, and edits to
            // it have no effect while that file exists.
            try
            {
                // A fixed path under roaming AppData that does not depend on UserTempDirect, so
                // moving the cache folder does not move this file.
                string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\TorteVo\\ConfigData.xml";
                if (File.Exists(appData))
                {
                    ConfigData cfgData = null;
                    XmlSerializerHelper<ConfigData>.DeSerialize(appData, out cfgData);
                    // A file that deserialises to null leaves every field at its current value and
                    // is not rewritten.
                    if (cfgData != null)
                    {
                        GetConfigData(cfgData);
                    }
                }
                else
                {
                    
                    // Each key is applied only if present; a missing key keeps the field default.
                    // Version, IP, port and both context paths accept blank values, while the
                    // later keys are skipped when blank.
                    var cfa = ConfigurationManager.OpenExeConfiguration(Application.ExecutablePath);
                    if (cfa.AppSettings.Settings.AllKeys.Contains("Version"))
                    {
                        version = cfa.AppSettings.Settings["Version"].Value.ToLower();
                    }
                    if (cfa.AppSettings.Settings.AllKeys.Contains("HttpServerIP"))
                    {
                        strIP = cfa.AppSettings.Settings["HttpServerIP"].Value;
                    }
                    if (cfa.AppSettings.Settings.AllKeys.Contains("HttpServerPort"))
                    {
                        strPort = cfa.AppSettings.Settings["HttpServerPort"].Value;
                    }
                    if (cfa.AppSettings.Settings.AllKeys.Contains("PT_CONTEXTPATH"))
                    {
                        _PT_CONTEXTPATH = cfa.AppSettings.Settings["PT_CONTEXTPATH"].Value;
                    }
                    if (cfa.AppSettings.Settings.AllKeys.Contains("SERVER_CONTEXTPATH"))
                    {
                        _SERVER_CONTEXTPATH = cfa.AppSettings.Settings["SERVER_CONTEXTPATH"].Value;
                    }
                    if (cfa.AppSettings.Settings.AllKeys.Contains("UserTempDirect") && !string.IsNullOrWhiteSpace(cfa.AppSettings.Settings["UserTempDirect"].Value))
                    {
                        // Taken as given, without the "\TorteVo" suffix that ChangeUserDirect
                        // adds.
                        UserTempDirect = cfa.AppSettings.Settings["UserTempDirect"].Value;
                    }
                    if (cfa.AppSettings.Settings.AllKeys.Contains("MaxThreadCount") && !string.IsNullOrWhiteSpace(cfa.AppSettings.Settings["MaxThreadCount"].Value))
                    {
                        // A value that is not an integer keeps the default 8.
                        int count;
                        if (int.TryParse(cfa.AppSettings.Settings["MaxThreadCount"].Value, out count))
                        {
                            maxThreadCount = count;
                        }
                    }
                    if (cfa.AppSettings.Settings.AllKeys.Contains("IsUseScanner") && !string.IsNullOrWhiteSpace(cfa.AppSettings.Settings["IsUseScanner"].Value))
                    {
                        bool.TryParse(cfa.AppSettings.Settings["IsUseScanner"].Value, out isUseScanner);
                    }
                    if (cfa.AppSettings.Settings.AllKeys.Contains("ShowScanConfigWindow") && !string.IsNullOrWhiteSpace(cfa.AppSettings.Settings["ShowScanConfigWindow"].Value))
                    {
                        bool.TryParse(cfa.AppSettings.Settings["ShowScanConfigWindow"].Value, out showScanConfigWindow);
                    }
                    if (cfa.AppSettings.Settings.AllKeys.Contains("PictureDirect") && !string.IsNullOrWhiteSpace(cfa.AppSettings.Settings["PictureDirect"].Value))
                    {
                        pictureDirect = cfa.AppSettings.Settings["PictureDirect"].Value;
                    }
                    if (!reDirect)
                    {
                        strServer = string.Format("http://{0}:{1}", strIP, strPort);
                    }
                    // Snapshots the merged values into ConfigData.xml so the next start takes the
                    // first branch; cfa.Save then writes the executable's configuration file.
                    ConfigData cfgData = new ConfigData();
                    SetConfigData(cfgData);
                    XmlSerializerHelper<ConfigData>.Serialize(appData, cfgData);
                    cfa.Save();
                }



            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed. Fields assigned before the failure keep their
                // new values, and the rest keep their defaults.
                Common.Log.WriteLog("Config_Log", "读取配置信息出错, 原因如下: " + ex.ToString());
            }
        }

        /// <summary>
        /// Copies every field from the data object without validation, so a null or empty value in
        /// the file replaces the default. Server is rebuilt from the new IP and port unless it was
        /// assigned. Threshold values are not part of this object.
        /// </summary>
        public static void GetConfigData(ConfigData cfgData)
        {
            version = cfgData.Version;
            strIP = cfgData.HttpServerIP;
            strPort = cfgData.HttpServerPort;
            _PT_CONTEXTPATH = cfgData.PT_CONTEXTPATH;
            UserTempDirect = cfgData.UserTempDirect;
            maxThreadCount = cfgData.MaxThreadCount;
            _SERVER_CONTEXTPATH = cfgData.SERVER_CONTEXTPATH;
            if (!reDirect)
            {
                strServer = string.Format("http://{0}:{1}", strIP, strPort);
            }
            isUseScanner = cfgData.IsUseScanner;
            showScanConfigWindow = cfgData.ShowScanConfigWindow;
            pictureDirect = cfgData.PictureDirect;
        }

        /// <summary>
        /// The exact inverse of GetConfigData over the same ten fields. strServer itself is not
        /// stored, only IP and port, so an assigned Server is not kept across restarts.
        /// </summary>
        public static void SetConfigData(ConfigData cfgData)
        {
            cfgData.Version = version;
            cfgData.HttpServerIP = strIP;
            cfgData.HttpServerPort = strPort;
            cfgData.PT_CONTEXTPATH = _PT_CONTEXTPATH;
            cfgData.UserTempDirect = UserTempDirect;
            cfgData.MaxThreadCount = maxThreadCount;
            cfgData.SERVER_CONTEXTPATH = _SERVER_CONTEXTPATH;
            cfgData.IsUseScanner = isUseScanner;
            cfgData.ShowScanConfigWindow = showScanConfigWindow;
            cfgData.PictureDirect = pictureDirect;
        }

        /// <summary>
        /// Mirrors InitConfig for ThresholdData.xml, but without appSettings and without a
        /// try/catch. An existing file is loaded; a missing one is created from the defaults set
        /// below.
        /// </summary>
        public static void GetThresholdData()
        {
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\TorteVo\\ThresholdData.xml";
            if (File.Exists(appData))
            {
                ThresholdData thrData = null;
                XmlSerializerHelper<ThresholdData>.DeSerialize(appData, out thrData);
                if (thrData != null)
                {
                    GetThresholdConfigData(thrData);
                }
            }
            else
            {
                // Assigned through the setters, which only store the values. Compensation becomes
                // 45 here, not the field default of 40.
                RedThreshold = 170;
                GreenThreshold = 170;
                BlueThreshold = 170;
                HardRedThreshold = 205;
                HardGreenThreshold = 205;
                HardBlueThreshold = 205;
                Compensation = 45;

                ThresholdData thrData = new ThresholdData();
                SetThresholdConfigData(thrData);
                XmlSerializerHelper<ThresholdData>.Serialize(appData, thrData);
            }
        }

        /// <summary>
        /// Copies all seven threshold values as stored, with no range check; SetThresholdConfigData
        /// is its exact inverse.
        /// </summary>
        public static void GetThresholdConfigData(ThresholdData thrData)
        {
            redThreshold = thrData.RedThreshold;
            greenThreshold = thrData.GreenThreshold;
            blueThreshold = thrData.BlueThreshold;
            hardRedThreshold = thrData.HardRedThreshold;
            hardGreenThreshold = thrData.HardGreenThreshold;
            hardBlueThreshold = thrData.HardBlueThreshold;
            compensation = thrData.Compensation;
        }

        public static void SetThresholdConfigData(ThresholdData thrData)
        {
            thrData.RedThreshold = redThreshold;
            thrData.GreenThreshold = greenThreshold;
            thrData.BlueThreshold = blueThreshold;
            thrData.HardRedThreshold = hardRedThreshold;
            thrData.HardGreenThreshold = hardGreenThreshold;
            thrData.HardBlueThreshold = hardBlueThreshold;
            thrData.Compensation = compensation;
        }

        /// <summary>
        /// The only method here that persists threshold changes. It overwrites ThresholdData.xml
        /// with the current values without reading the file first.
        /// </summary>
        public static void SaveThresholdConfigData()
        {
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\TorteVo\\ThresholdData.xml";
            ThresholdData thrData = new ThresholdData();
            SetThresholdConfigData(thrData);
            XmlSerializerHelper<ThresholdData>.Serialize(appData, thrData);
        }

        /// <summary>
        /// 获取最大线程数
        /// </summary>
        public static void GetMaxThread()
        {
            // When ConfigData.xml exists, this reloads every general setting, not only the thread
            // count. Otherwise it reads just MaxThreadCount from appSettings and, unlike
            // InitConfig, writes no ConfigData.xml.
            try
            {
                string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\TorteVo\\ConfigData.xml";
                if (File.Exists(appData))
                {
                    ConfigData cfgData = null;
                    XmlSerializerHelper<ConfigData>.DeSerialize(appData, out cfgData);
                    if (cfgData != null)
                    {
                        GetConfigData(cfgData);
                    }
                }
                else
                {
                    var cfa = ConfigurationManager.OpenExeConfiguration(Application.ExecutablePath);
                    if (cfa.AppSettings.Settings.AllKeys.Contains("MaxThreadCount") && !string.IsNullOrWhiteSpace(cfa.AppSettings.Settings["MaxThreadCount"].Value))
                    {
                        int count;
                        if (int.TryParse(cfa.AppSettings.Settings["MaxThreadCount"].Value, out count))
                        {
                            maxThreadCount = count;
                        }
                    }
                    cfa.Save();
                }

            }
            catch (Exception ex)
            {
                Common.Log.WriteLog("Config_Log", "读取配置信息出错, 原因如下: " + ex.ToString());
            }
        }

        /// <summary>
        /// 改变用户缓存路径
        /// </summary>
        /// <param name="newDirect"></param>
        /// <returns></returns>
        public static bool ChangeUserDirect(string newDirect)
        {
            // Returns false only when an exception is caught and logged. A ConfigData.xml that
            // deserialises to null changes nothing, yet the method still returns true.
            try
            {
                string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\TorteVo\\ConfigData.xml";
                if (File.Exists(appData))
                {
                    ConfigData cfgData = null;
                    XmlSerializerHelper<ConfigData>.DeSerialize(appData, out cfgData);
                    if (cfgData != null)
                    {
                        // Reloads the file first so that the other stored values are written back
                        // unchanged. This also rebuilds Server from IP and port unless Server was
                        // assigned.
                        GetConfigData(cfgData);
                        // "\TorteVo" is always appended, e.g. "D:\Cache" becomes
                        // "D:\Cache\TorteVo".
                        userTempDirect = newDirect + "\\TorteVo";
                        SetConfigData(cfgData);
                        XmlSerializerHelper<ConfigData>.Serialize(appData, cfgData);
                    }
                }
                else
                {
                    // Without ConfigData.xml, the new folder goes into appSettings, adding the key
                    // if absent, and the in-memory value is updated to match. A null newDirect
                    // yields just "\TorteVo".
                    var cfa = ConfigurationManager.OpenExeConfiguration(Application.ExecutablePath);
                    if (cfa.AppSettings.Settings.AllKeys.Contains("UserTempDirect"))
                    {
                        cfa.AppSettings.Settings["UserTempDirect"].Value = newDirect + "\\TorteVo";
                    }
                    else
                    {
                        cfa.AppSettings.Settings.Add("UserTempDirect", newDirect + "\\TorteVo");
                    }
                    userTempDirect = newDirect + "\\TorteVo" ;
                    cfa.Save();
                }


            }
            catch (Exception ex)
            {
                Common.Log.WriteLog("Config_Log", "改变缓存路径出错, 原因如下: " + ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// 扫描相关URL开始
        /// </summary>

        /// <summary>
        /// 扫阅登录url
        /// </summary>
        public static string ScoringSystemLogin
        {
            get
            {
                // The trailing "&" lets callers append more query parameters. This URL includes
                // the context path because it is built on SERVER_CONTEXTPATH, unlike the cjfx URLs
                // below, which hang directly off strServer.
                return string.Format("{0}/pad/login/security.do?dataType=xml&", SERVER_CONTEXTPATH);
            }
        }

        /// <summary>
        /// 考试信息url
        /// </summary>
        public static string ExamInformations
        {
            get
            {
                // Rebuilt on every read, so it follows later changes to Server.
                return string.Format("{0}/cjfx/commonPortFroClient/getExam.do", strServer);
            }
        }

        /// <summary>
        /// 考试详细信息url
        /// </summary>
        public static string ExamDetailInformations
        {
            get
            {
                // Ends with "?" so the caller can append the query string.
                return string.Format("{0}/cjfx/commonPortFroClient/getExamInfo.do?", strServer);
            }
        }

        public static string UploadObjectResult
        {
            get {
                return string.Format("{0}/cjfx/commonPortFroClient/uploadObjectiveAnswer.do", strServer);
            }
        }

        public static string UploadNewExam
        {
            get {
                return string.Format("{0}/cjfx/commonPortFroClient/createExam.do", strServer);
            }
        }

        public static string GoBackground
        {
            get {
                return string.Format("{0}/cjfx/application/yj/index.jsp", strServer);
            }
        }
        /// <summary>
        /// 扫阅相关URL结束
        /// </summary>

        /// <summary>
        /// 点击Airclass扫阅获取身份验证url开始
        /// </summary>
        public static string CLICK_APP_URL
        {
            get
            {
                // A relative path with no host; the caller prefixes a server address and appends
                // the sid value after "sid=".
                return "/authentication2/signLogin.do?encode=gb2312&sid=";
            }
        }
        /// <summary>
        /// 点击Airclass扫阅获取身份验证url结束
        /// </summary>

        /// <summary>
        /// 使用接口获取时间的url 开始
        /// </summary>
        public static string CLICK_APP_GET_TIME
        {
            get
            {
                return SERVER_CONTEXTPATH + "/authentication/getSystemTime.do";
            }
        }
        /// <summary>
        /// 使用接口获取时间的url 结束
        /// </summary>


        /// <summary>
        /// 上传图片url开始
        /// </summary>
        public static string UploadImage_URL
        {
            get
            {
                // Uses IP, not Server, with the fixed port 2425, so neither an assigned Server nor
                // a changed HTTP port moves this WebSocket endpoint.
                return "ws://" + IP + ":2425/websocket";
            }
        }
        /// <summary>
        /// 上传图片url结束
        /// </summary>

        /// <summary>
        /// 扫阅完成URL开始
        /// </summary>
        public static string NotifyServer_URL
        {
            get
            {
                return string.Format("{0}/cjfx/commonPortFroClient/moveFiles.do", strServer);
            }
        }
        /// <summary>
        /// 扫阅完成URL结束
        /// </summary>

        /// <summary>
        /// 清除服务器图片URL开始
        /// </summary>
        public static string ClearServerData_URL
        {
            get 
            {
                return string.Format("{0}/cjfx/commonPortFroClient/removePaperInfo.do", strServer);
            }
        }
        /// <summary>
        /// 清除服务器图片URL结束
        /// </summary>

        public static string GetPurchaseInfo
        {
            get
            {
                // Built directly from IP and port with its own fixed context path, so neither an
                // assigned Server nor SERVER_CONTEXTPATH affects it.
                return string.Format("http://{0}:{1}/cloudlexueserver/cloud/getAppHaveBuy.do", strIP, strPort);
            }
        }

    }


}
