/*
 * Keeps one saved login in LoginSetting.xml under the roaming ApplicationData folder and reads it
 * back. SaveLoginConfig passes the user name and password through CryptUtil and replaces the user
 * list with a single entry. GetLoginConfig deserializes the file into the shared loginSet field
 * and decodes the first entry. LoginSet exposes that field, which stays null until either method
 * assigns it.
 */
using System;
using System.IO;
using System.Collections.Generic;

using TorteVo.Core;
using TorteVo.Core.Helper;
using TorteVo.Core.Common;

namespace TorteVo.History
{
    public class LoginManager
    {
        /// <summary>
        /// 记录登录数据
        /// </summary>
        private LoginSetting loginSet;

        /// <summary>
        /// 登录的配置文件的路径
        /// </summary>
        private string strLoginSettingFilePath;

        public LoginSetting LoginSet
        {
            get
            {
                return loginSet;
            }
        }

        public LoginManager()
        {
            strLoginSettingFilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)
                                       + "\\TorteVo\\LoginSetting.xml";
        }

        /// <summary>
        /// 获取登录配置
        /// </summary>
        public bool GetLoginConfig(out string strUserName, out string strPassword, out bool bAutoLogin)
        {
            strUserName = null;
            strPassword = null;
            bAutoLogin = false;

            try
            {
                // A missing file returns false, with the out values left as null, null and false.
                if (!File.Exists(strLoginSettingFilePath))
                {
                    return false;
                }

                // loginSet is overwritten here, even with null, so LoginSet reflects the last
                // read.
                XmlSerializerHelper<LoginSetting>.DeSerialize(strLoginSettingFilePath, out loginSet);

                // A null result still returns true with empty out values. A Users list with no
                // entries makes Users[0] throw, which is logged and returns false.
                if (null != loginSet)
                {
                    strUserName = CryptUtil.ThreeDesDecryptHEX(loginSet.Users[0].UserName);
                    strPassword = CryptUtil.ThreeDesDecryptHEX(loginSet.Users[0].Password);
                    bAutoLogin = loginSet.Users[0].AutoLogin;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("Config_Log", ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        ///  保存登录配置
        /// </summary>
        public bool SaveLoginConfig(string strUserName, string strPassword, bool bAutoLogin)
        {
            try
            {
                // The TorteVo folder must already exist, because this method doesn't create it and
                // File.Create would throw into the catch.
                if (!File.Exists(strLoginSettingFilePath))
                {
                    FileStream fileStream = File.Create(strLoginSettingFilePath);
                    if (null != fileStream)
                    {
                        fileStream.Close();
                    }
                }

                strUserName = CryptUtil.ThreeDesEncryptHEX(strUserName);
                strPassword = CryptUtil.ThreeDesEncryptHEX(strPassword);

                // A loginSet already loaded by GetLoginConfig is reused, so only its Users list is
                // replaced.
                if (null == loginSet)
                {
                    loginSet = new LoginSetting();
                }

                loginSet.Users = new List<UserCfg>();   // 清空数据  保存不需要多个Users
                UserCfg user = new UserCfg();

                // Without auto-login only the user name is kept and the password is stored as an
                // empty string, which a later GetLoginConfig passes to the decrypt call.
                if (bAutoLogin)
                {
                    user.UserName = strUserName;
                    user.Password = strPassword;
                    user.AutoLogin = true;
                }
                else
                {
                    user.UserName = strUserName;
                    user.Password = "";
                    user.AutoLogin = false;
                }
                loginSet.Users.Add(user);

                // The helper's return value isn't checked, so true comes back unless an exception
                // is thrown.
                XmlSerializerHelper<LoginSetting>.Serialize(strLoginSettingFilePath, loginSet);
            }
            catch (Exception ex)
            {
                Log.WriteLog("Config_Log", ex.ToString());
                return false;
            }
            return true;
        }
    }
}
