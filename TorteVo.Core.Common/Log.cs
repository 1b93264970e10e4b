/*
 * Appends timestamped text entries to per-name log files in TorteVo\Log under the user's
 * application data folder. The static constructor creates that folder and fixes the date string
 * once. WriteLog combines the name and that date into a file path, creates the file if missing,
 * and appends a line with the current time followed by the text. Errors in both are swallowed, so
 * logging does not throw to callers. DeleteLog empties the folder.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace TorteVo.Core.Common
{
    /// <summary>
    /// 日志类, 日志存放于应用数据目录 TorteVo\Log
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// 应用目录路径--应用数据目录\TorteVo
        /// </summary>
        private static string strAppDataDir = null;
        /// <summary>
        /// 日志目录路径--应用数据目录\TorteVo\Log
        /// </summary>
        private static string strAppDataLogDir = null;

        private static string strDate;
        /// <summary>
        /// 构造函数--初始化日志目录
        /// </summary>
        static Log()
        {
            // Captured once on first use of the class; every later WriteLog in the process reuses
            // this date in its file name.
            strDate = DateTime.Now.ToLongDateString();
            // Any failure is swallowed so the type initializer does not throw; the directory
            // fields may then stay null.
            try
            {
                //1.初始化系统当前默认路径
                strAppDataDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\TorteVo";
                //2.如果系统默认路径下的目录应用程序名称的路径不存在, 则创建
                if (!Directory.Exists(strAppDataDir))
                {
                    Directory.CreateDirectory(strAppDataDir);
                }
                //3.初始化Log存储目录
                strAppDataLogDir = strAppDataDir + @"\Log";
                //4.如果Log存储目录不存在, 创建
                if (!Directory.Exists(strAppDataLogDir))
                {
                    Directory.CreateDirectory(strAppDataLogDir);
                    //如果存储目录仍不存在, 直接返回
                    if (!Directory.Exists(strAppDataLogDir))
                    {
                        return;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 写日志到文件
        /// </summary>
        /// <param name="strLogText"> 日志内容 </param>
        public static void WriteLog(String strLogFileName, String strLogText)
        {
            try
            {
                if (strLogFileName.Contains(".log"))
                {
                    // Strips a trailing .log so the suffix is not doubled. The check is
                    // case-sensitive, so CusZip_Log is left unchanged, while app.log becomes app.
                    strLogFileName = strLogFileName.TrimEnd('g').TrimEnd('o').TrimEnd('l').TrimEnd('.'); ;
                }
                //1.构造Log日志文件路径, 主要就是按每天存储日志
                String strLogPath = strAppDataLogDir + "\\" + strLogFileName + "_" + strDate + ".log";

                //2.检查日志文件是否存在, 不存在则创建 
                if (!File.Exists(strLogPath))
                {
                    // The new file is closed at once because the append below reopens it with
                    // FileMode.Open, which needs the file to exist.
                    FileStream fs = File.Create(strLogPath);
                    if (fs != null)
                    {
                        fs.Close();
                    }
                    if (!File.Exists(strLogPath))
                    {
                        return;
                    }
                }

                //3.1构造每次记录的字符串
                String strCurLogText = string.Format("---------------{0}--------------\r\n{1}\r\n", DateTime.Now.ToString(), strLogText);

                //3.2写文件
                using (FileStream fs = File.Open(strLogPath, FileMode.Open))
                {

                    // Bytes use Encoding.Default, so the file's encoding depends on the platform's
                    // default.
                    byte[] bArr = System.Text.Encoding.Default.GetBytes(strCurLogText);
                    if (bArr != null && bArr.Length > 0)
                    {
                        // The stream is at 0 after File.Open, so seeking fs.Length from the
                        // current position reaches the end and the entry is appended.
                        fs.Seek(fs.Length, SeekOrigin.Current);
                        fs.Write(bArr, 0, bArr.Length);
                    }

                    fs.Close();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 获取日志文件路径
        /// </summary>
        private static string GetCurrentLogPath(String strLogFileName, int iCount)
        {
            return strAppDataLogDir + "\\" + strLogFileName + "\\" + DateTime.Now.ToLongDateString() + ".log";
        }

        /// <summary>
        /// 清除文本日志
        /// </summary>
        public static void DeleteLog()
        {

            if (Directory.Exists(strAppDataLogDir))
            {
                // Deletes the Log folder with all its files, then makes it again for later logs.
                Directory.Delete(strAppDataLogDir, true);
                Directory.CreateDirectory(strAppDataLogDir);
            }
        }
    }
}
