using System;

namespace TorteVo.Core
{
    /// <summary>
    /// WEB 结果返回枚举项
    /// </summary>
    public enum ResultType : int
    {
        /// <summary>
        /// 字符串格式
        /// </summary>
        String = 0,

        /// <summary>
        /// 二进制格式，经常用来下载文件
        /// </summary>
        Byte = 1
    };

    /// <summary>
    /// COOKIE 返回类型枚举项
    /// </summary>
    public enum ResultCookieType : int
    {
        /// <summary>
        /// 返回COOKIE的字符串格式
        /// </summary>
        String = 0,

        /// <summary>
        /// 返回全部的COOKIE
        /// </summary>
        CookieCollection = 1
    };

    /// <summary>
    /// POST 数据类型枚举项
    /// </summary>
    public enum PostDataType : int
    {
        /// <summary>
        /// 字符串类型
        /// </summary>
        String = 0,

        /// <summary>
        /// 二进制类型,包括文件类型
        /// </summary>
        Byte = 1,

        /// <summary>
        /// 文件类型
        /// </summary>
        FilePath = 2,

        /// <summary>
        /// Table类型
        /// </summary>
        Table = 3
    }
}
