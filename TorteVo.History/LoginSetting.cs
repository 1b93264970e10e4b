/*
 * Shape of the login settings: a list of users, each with a user name and password as 3DES hex
 * text, the form CryptUtil produces, plus an auto-login flag.
 */
using System;
using System.Collections.Generic;

namespace TorteVo.History
{
    /// <summary>
    /// LoginSetting.xml 的内容
    /// </summary>
    [Serializable]
    public class LoginSetting
    {
        public List<UserCfg> Users { get; set; }
    }

    /// <summary>
    /// 一个用户的登录配置；用户名与密码为 3DES 十六进制密文
    /// </summary>
    [Serializable]
    public class UserCfg
    {
        public string UserName { get; set; }

        public string Password { get; set; }

        public bool AutoLogin { get; set; }
    }
}
