/*
 * Sends GET and form-encoded POST requests with HttpWebRequest and packs the outcome into an
 * HttpResult instead of throwing. GetHtml and PostHtml both go through Send, which adds the
 * HttpItem's Cookie header, writes any body and hands the response to ReadResponse. ReadResponse
 * copies the status, reduces Set-Cookie to name=value pairs that a later HttpItem.Cookie can
 * reuse, and decodes the body when ResultType is String. Error statuses come back as ordinary
 * results. A request that gets no response at all yields NotFound, with the exception message in
 * Html.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace TorteVo.Core
{
    /// <summary>
    /// 一次请求的参数，HttpProxy 的所有请求共用同一个实例
    /// </summary>
    public class HttpItem
    {
        /// <summary>
        /// 返回内容的类型，String 时解码到 Html
        /// </summary>
        public ResultType ResultType { get; set; }

        /// <summary>
        /// 不为空时作为 Cookie 请求头发送
        /// </summary>
        public string Cookie { get; set; }
    }

    /// <summary>
    /// 请求结果：失败时 StatusCode 不是 OK，Html 为错误信息
    /// </summary>
    public class HttpResult
    {
        public HttpStatusCode StatusCode { get; set; }

        public string Html { get; set; }

        /// <summary>
        /// 返回的 Set-Cookie 中的 name=value，可原样作为 Cookie 请求头
        /// </summary>
        public string Cookie { get; set; }
    }

    /// <summary>
    /// 基于 HttpWebRequest 的 GET/POST，从不抛出异常也从不返回 null
    /// </summary>
    public class HttpHelper
    {
        public HttpResult GetHtml(string url, HttpItem item)
        {
            return Send(url, item, "GET", null);
        }

        public HttpResult PostHtml(string url, HttpItem item, Hashtable postData)
        {
            // Pairs are joined as key=value&key=value in the Hashtable's own order, each side
            // UTF-8 URL-encoded. For example, name "a b" becomes name=a+b, and a null value gives
            // name=. A null or empty table still sends a POST with an empty body.
            StringBuilder body = new StringBuilder();
            if (postData != null)
            {
                foreach (DictionaryEntry entry in postData)
                {
                    if (body.Length > 0)
                    {
                        body.Append('&');
                    }
                    body.Append(HttpUtility.UrlEncode(Convert.ToString(entry.Key), Encoding.UTF8));
                    body.Append('=');
                    body.Append(HttpUtility.UrlEncode(Convert.ToString(entry.Value), Encoding.UTF8));
                }
            }
            return Send(url, item, "POST", Encoding.UTF8.GetBytes(body.ToString()));
        }

        private HttpResult Send(string url, HttpItem item, string method, byte[] body)
        {
            HttpResult result = new HttpResult();
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = method;
                // Redirects are not followed, so a 3xx response comes back itself, with its status
                // and any Set-Cookie it carries.
                request.AllowAutoRedirect = false;
                if (!string.IsNullOrEmpty(item.Cookie))
                {
                    request.Headers[HttpRequestHeader.Cookie] = item.Cookie;
                }
                if (body != null)
                {
                    request.ContentType = "application/x-www-form-urlencoded";
                    request.ContentLength = body.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(body, 0, body.Length);
                    }
                }

                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException ex) when (ex.Response is HttpWebResponse)
                {
                    // GetResponse throws WebException for error statuses such as 404 or 500, and
                    // taking its Response lets those be read like any other reply. Failures
                    // without a response fall to the outer catch.
                    response = (HttpWebResponse)ex.Response;
                }
                using (response)
                {
                    ReadResponse(response, item, result);
                }
            }
            catch (Exception ex)
            {
                // 连接失败或读取失败：不是 OK 的状态
                result.StatusCode = HttpStatusCode.NotFound;
                result.Html = ex.Message;
            }
            return result;
        }

        private static void ReadResponse(HttpWebResponse response, HttpItem item, HttpResult result)
        {
            result.StatusCode = response.StatusCode;
            string setCookie = response.Headers[HttpResponseHeader.SetCookie];
            if (!string.IsNullOrEmpty(setCookie))
            {
                StringBuilder cookie = new StringBuilder();
                // CookieContainer parses the combined header and drops attributes, so "sid=1;
                // Path=/, lang=en" turns into "sid=1; lang=en". A header it rejects throws
                // CookieException, which Send turns into a NotFound result.
                foreach (Cookie c in ParseSetCookie(setCookie, response.ResponseUri))
                {
                    if (cookie.Length > 0)
                    {
                        cookie.Append("; ");
                    }
                    cookie.Append(c.Name).Append('=').Append(c.Value);
                }
                result.Cookie = cookie.ToString();
            }

            MemoryStream data = new MemoryStream();
            using (Stream stream = response.GetResponseStream())
            {
                stream.CopyTo(data);
            }
            // The body is read in full either way, but only String results fill Html; any other
            // ResultType leaves it null.
            if (item.ResultType == ResultType.String)
            {
                Encoding encoding = Encoding.UTF8;
                try
                {
                    // The name CharacterSet reports is tried first. A name Encoding.GetEncoding
                    // does not know throws ArgumentException, and UTF-8 stays in use.
                    if (!string.IsNullOrEmpty(response.CharacterSet))
                    {
                        encoding = Encoding.GetEncoding(response.CharacterSet);
                    }
                }
                catch (ArgumentException)
                {
                }
                result.Html = encoding.GetString(data.ToArray());
            }
        }

        private static CookieCollection ParseSetCookie(string setCookie, Uri uri)
        {
            CookieContainer container = new CookieContainer();
            container.SetCookies(uri, setCookie);
            return container.GetCookies(uri);
        }
    }
}
