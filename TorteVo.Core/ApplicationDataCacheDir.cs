/*
 * Resolves the cache directory once, in the static constructor. It takes
 * MainConstantConfig.UserTempDirect, or a TorteVo folder under the roaming application data path
 * when that value is blank, and creates the folder if it is absent. Any failure is logged and
 * leaves AppDataCacheDir as it was last assigned.
 */
using System;
using System.IO;
using TorteVo.Core.Config;
using TorteVo.Core.Common;

namespace TorteVo.Core
{
    /// <summary>
    /// 应用程序缓存目录
    /// </summary>
    public class ApplicationDataCacheDir
    {
        /// <summary>
        /// 获得或者设置应用程序缓存目录
        /// </summary>
        public static string AppDataCacheDir { get; set; }
        /// <summary>
        /// 静态构造方法
        /// </summary>
        static ApplicationDataCacheDir()
        {
            try
            {
                AppDataCacheDir = MainConstantConfig.UserTempDirect;
                if (string.IsNullOrWhiteSpace(AppDataCacheDir))
                {
                    AppDataCacheDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\TorteVo";
                }
                if (!Directory.Exists(AppDataCacheDir))
                {
                    Directory.CreateDirectory(AppDataCacheDir);
                }
            }
            catch (Exception e)
            {
                // The exception is swallowed, so first access to the class still succeeds even if
                // AppDataCacheDir is null.
                Log.WriteLog("Config_Log", "创建缓存目录失败"+e.ToString());
            }
        }
    }
}
