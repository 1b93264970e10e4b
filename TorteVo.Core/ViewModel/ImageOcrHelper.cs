/*
 * Drives a separate OCR helper process over a named pipe, sending one text line per message. The
 * constructor ends any running process with the helper's name, starts a new one, connects, and
 * sends the page image with "Init". Each later method sends one request about a rectangle of that
 * image and blocks until it reads one reply line. A request is a SerializeClass whose MethodArg
 * holds the JSON of an argument class. A good reply is the JSON of that same class with its result
 * fields filled. IsYes records whether the latest exchange succeeded, and Close ends both the pipe
 * and the helper.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Pipes;
using System.Windows;
using TorteVo.Core.Common;
using System.Diagnostics;
using System.Web;
using System.Web.Script.Serialization;
using System.Security.Principal;

namespace TorteVo.Core.ViewModel
{
    public class ImageOcrHelper
    {
        /// <summary>
        /// Set by the constructor from the "Init" reply and by each request method. It becomes true
        /// on success and false on a "No" reply, a null reply at end of stream, or a null
        /// deserialized result. When a request method catches an exception, IsYes keeps its
        /// previous value.
        /// </summary>
        public bool IsYes;
        /// <summary>
        /// The writer and reader are created only after the pipe connects and are reused by every
        /// request. All methods share this one pipe, so each reply must be read before the next
        /// request is written; two calls running at once would interleave their lines.
        /// </summary>
        StreamWriter sw = null;
        StreamReader sr = null;
        /// <summary>
        /// The helper started by the constructor, which Close kills.
        /// </summary>
        Process ocrProcess = null;

        /// <summary>
        /// Addresses the helper's pipe on the local machine. The object is created with the
        /// instance but is opened only by the Connect call in the constructor.
        /// </summary>
        NamedPipeClientStream pipeClient = new NamedPipeClientStream("127.0.0.1", "ocrProcessPipe",
               PipeDirection.InOut, PipeOptions.Asynchronous, TokenImpersonationLevel.None);

        /// <summary>
        /// One serializer reused for every message; the constructor raises its length limit before
        /// any request is sent.
        /// </summary>
        JavaScriptSerializer ser = new JavaScriptSerializer();
        /// <summary>
        /// Starts a fresh helper and sends it the image in ms with "Init". Later calls work on that
        /// image. An exception in the exchange, such as a connect timeout, closes the pipe and the
        /// started helper and then reaches the caller, which holds no instance to close.
        /// </summary>
        public ImageOcrHelper(MemoryStream ms)
        {
            // Kills every running process with this name first, so the connection below reaches
            // the helper started here rather than one left from earlier.
            Process[] ps = Process.GetProcessesByName("TorteVo.OcrProcesss");
            if (ps != null && ps.Length > 0)
            {
                foreach (Process p in ps)
                {
                    p.Kill();
                }
            }

            // The helper executable is expected in the application's startup folder.
            ocrProcess = Process.Start(System.Windows.Forms.Application.StartupPath + "\\" +
                "TorteVo.OcrProcesss.exe"
                );

            SerializeClass sClass = new SerializeClass();

            ImageMemoryStream isClass = new ImageMemoryStream();
            ms.Flush();
            // ToArray copies the whole buffer whatever the stream's Position is, so the full image
            // is sent even if the caller has just written to it.
            isClass.ImageDate = ms.ToArray();

            sClass.MethodName = "Init";
            // The image bytes can make the JSON far longer than the serializer's default limit, so
            // the limit is raised to the largest int before serializing.
            ser.MaxJsonLength = int.MaxValue;
            // Two-level encoding: the argument object is serialized to a JSON string, and that
            // string is then embedded as a value in the outer JSON of sClass.
            sClass.MethodArg = ser.Serialize(isClass);

            string toSend = ser.Serialize(sClass);

            try
            {
                // Waits up to 3000 ms for the helper's pipe server; if none is listening by then,
                // Connect throws and the catch below runs.
                pipeClient.Connect(3000);

                sw = new StreamWriter(pipeClient);
                sr = new StreamReader(pipeClient);
                // AutoFlush is off so that each request is pushed with one explicit Flush after
                // the whole line has been written.
                sw.AutoFlush = false;

                sw.WriteLine(toSend);

                sw.Flush();

                // Any reply other than exactly "Yes", including null at end of stream, only sets
                // IsYes to false; no exception is thrown, and the caller must check IsYes.
                if (sr.ReadLine() == "Yes")
                {
                    IsYes = true;
                }
                else
                {
                    IsYes = false;
                }
            }
            catch
            {
                Close();
                throw;
            }

        }


        /// <summary>
        /// 获取准考证所有数字的矩形
        /// </summary>
        /// <param name="anchorRectangle">OCR开始识别的图片</param>
        /// <param name="recList">准考证所有数字的矩形列表</param>
        /// <returns></returns>
        public int GetAdmissionRecList(System.Drawing.Rectangle anchorRectangle, out List<Rect> recList)
        {
            // Every failure path returns 1 and leaves recList as this empty list, so callers never
            // receive null here.
            recList = new List<Rect>();
            try
            {
                SerializeClass sClass = new SerializeClass();
                sClass.MethodName = "GetAdmissionRecList";

                GetAdmissionClass gClass = new GetAdmissionClass();
                gClass.AnchorRectangle = anchorRectangle;

                sClass.MethodArg = ser.Serialize(gClass);

                string toSend = ser.Serialize(sClass);

                sw.WriteLine(toSend);
                sw.Flush();

                string Back = sr.ReadLine();

                if (Back == null || Back == "No")
                {
                    IsYes = false;
                    return 1;
                }

                gClass = ser.Deserialize<GetAdmissionClass>(Back);

                // This method is stricter than the others: a reply that parses but carries a
                // missing or empty list also counts as failure and returns 1.
                if (gClass == null || gClass.RecList == null || gClass.RecList.Count == 0)
                {
                    IsYes = false;
                    return 1;
                }

                recList = gClass.RecList;

                IsYes = true;
                return 0;
            }
            catch (Exception ex)
            {
                Log.WriteLog("Template_Log", "模板功能出错, 原因如下："
                        + ex.ToString());
                MessageBox.Show(ex.ToString());
                return 1;
            }
        }

        /// <summary>
        /// 组合考试获取手工标记的准考证列表
        /// </summary>
        /// <param name="recItem"></param>
        /// <returns></returns>
        public List<Rect> GetManualAdmissionRecList(Rectangle recItem)
        {
            List<Rect> recList = new List<Rect>();

            try
            {
                SerializeClass sClass = new SerializeClass();
                // The operation name sent on the wire differs from this method's name, and the
                // helper dispatches on this string.
                sClass.MethodName = "BoxAdminIdentify";

                GetManualAdmissionClass gClass = new GetManualAdmissionClass();
                gClass.RecItem = recItem;

                sClass.MethodArg = ser.Serialize(gClass);

                string toSend = ser.Serialize(sClass);

                sw.WriteLine(toSend);
                sw.Flush();

                string Back = sr.ReadLine();

                if (Back == null || Back == "No")
                {
                    IsYes = false;
                    return null;
                }

                gClass = ser.Deserialize<GetManualAdmissionClass>(Back);

                // Only a null result is rejected here. On success the returned list is whatever
                // the reply carries and may itself be null or empty, so callers must check both
                // null cases.
                if (gClass == null)
                {
                    IsYes = false;
                    return null;
                }

                recList = gClass.RecList;

                IsYes = true;
                return recList;
            }
            catch (Exception ex)
            {
                Log.WriteLog("Template_Log", "模板功能出错, 原因如下："
                        + ex.ToString());
                MessageBox.Show(ex.ToString());
                return null;
            }

        }
        /// <summary>
        /// 找到违纪标记的矩形
        /// </summary>
        /// <param name="anchorRectangle">OCR开始识别的图片</param>
        /// <param name="violationRec">违纪标记的矩形</param>
        /// <returns></returns>
        public int GetViolationRec(System.Drawing.Rectangle anchorRectangle, int findTop, int findRight, out Rectangle violationRec)
        {
            // On any failure the out value stays an empty Rectangle and the method returns 1; it
            // returns 0 only after a parsed reply.
            violationRec = new Rectangle();

            try
            {
                SerializeClass sClass = new SerializeClass();
                sClass.MethodName = "GetViolationRec";

                GetViolationClass gClass = new GetViolationClass();
                gClass.AnchorRectangle = anchorRectangle;
                // findTop and findRight are passed to the helper unchanged, and no check is made
                // on their values here.
                gClass.FindTop = findTop;
                gClass.FindRight = findRight;

                sClass.MethodArg = ser.Serialize(gClass);

                string toSend = ser.Serialize(sClass);

                sw.WriteLine(toSend);
                sw.Flush();

                string Back = sr.ReadLine();

                if (Back == null || Back == "No")
                {
                    IsYes = false;
                    return 1;
                }

                gClass = ser.Deserialize<GetViolationClass>(Back);

                if (gClass == null)
                {
                    IsYes = false;
                    return 1;
                }

                violationRec = gClass.ViolationRec;

                IsYes = true;
                return 0;
            }
            catch (Exception ex)
            {
                Log.WriteLog("Template_Log", "模板功能出错, 原因如下："
                        + ex.ToString());
                MessageBox.Show(ex.ToString());
                return 1;
            }
        }
        /// <summary>
        /// 由违纪标记找到缺考标记的矩形
        /// </summary>
        /// <param name="anchorRectangle">OCR开始识别的图片</param>
        /// <param name="violationRec">违纪标记的矩形</param>
        /// <param name="lackTestRec">缺考标记的矩形</param>
        /// <returns></returns>
        public int GetLackTestRec(System.Drawing.Rectangle anchorRectangle, Rectangle violationRec, out Rectangle lackTestRec)
        {
            // Follows the same contract as GetViolationRec: 0 with the rectangle from the reply,
            // or 1 with an empty Rectangle.
            lackTestRec = new Rectangle();

            try
            {
                SerializeClass sClass = new SerializeClass();
                sClass.MethodName = "GetLackTestRec";

                GetLackTestClass gClass = new GetLackTestClass();
                gClass.AnchorRectangle = anchorRectangle;
                // The request carries both the anchor area and the violation rectangle, so the
                // helper receives the violation mark's position with this call.
                gClass.ViolationRec = violationRec;

                sClass.MethodArg = ser.Serialize(gClass);

                string toSend = ser.Serialize(sClass);

                sw.WriteLine(toSend);
                sw.Flush();

                string Back = sr.ReadLine();

                if (Back == null || Back == "No")
                {
                    IsYes = false;
                    return 1;
                }

                gClass = ser.Deserialize<GetLackTestClass>(Back);

                if (gClass == null)
                {
                    IsYes = false;
                    return 1;
                }

                lackTestRec = gClass.LackTestRec;

                IsYes = true;
                return 0;
            }
            catch (Exception ex)
            {
                Log.WriteLog("Template_Log", "模板功能出错, 原因如下："
                        + ex.ToString());
                MessageBox.Show(ex.ToString());
                return 1;
            }
        }

        /// <summary>
        /// 获取客观题题目的列表
        /// </summary>
        /// <param name="objectBlokRec">需要OCR识别的矩形</param>
        /// <returns></returns>
        public List<Rect> GetObjectItemRecList(Rectangle objectBlokRec)
        {
            // Returns null on any failure rather than this empty list. A caller must test for
            // null, and also for a null RecList coming back in a reply that parsed.
            List<Rect> recList = new List<Rect>();

            try
            {
                SerializeClass sClass = new SerializeClass();
                sClass.MethodName = "GetObjectItemRecList";

                GetObjectItemClass gClass = new GetObjectItemClass();
                gClass.ObjectBlokRec = objectBlokRec;

                sClass.MethodArg = ser.Serialize(gClass);

                string toSend = ser.Serialize(sClass);

                sw.WriteLine(toSend);
                sw.Flush();

                string Back = sr.ReadLine();

                if (Back == null || Back == "No")
                {
                    IsYes = false;
                    return null;
                }

                gClass = ser.Deserialize<GetObjectItemClass>(Back);

                if (gClass == null)
                {
                    IsYes = false;
                    return null;
                }

                recList = gClass.RecList;

                IsYes = true;
                return recList;
            }
            catch (Exception ex)
            {
                Log.WriteLog("Template_Log", "模板功能出错, 原因如下："
                        + ex.ToString());
                MessageBox.Show(ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Sends the manual objective-item request for one rectangle and returns the helper's
        /// rectangles. It returns null on a "No" reply, a null reply or an exception, which follow
        /// the same rules as the other request methods.
        /// </summary>
        public List<Rect> BoxCHooseIdentify(Rectangle recItem)
        {
            List<Rect> recList = new List<Rect>();

            try
            {
                SerializeClass sClass = new SerializeClass();
                sClass.MethodName = "BoxCHooseIdentify";

                GetManualObjectItemClass gClass = new GetManualObjectItemClass();
                gClass.RecItem = recItem;

                sClass.MethodArg = ser.Serialize(gClass);

                string toSend = ser.Serialize(sClass);

                sw.WriteLine(toSend);
                sw.Flush();

                string Back = sr.ReadLine();

                if (Back == null || Back == "No")
                {
                    IsYes = false;
                    return null;
                }

                gClass = ser.Deserialize<GetManualObjectItemClass>(Back);

                if (gClass == null)
                {
                    IsYes = false;
                    return null;
                }

                recList = gClass.RecList;

                IsYes = true;
                return recList;
            }
            catch (Exception ex)
            {
                Log.WriteLog("Template_Log", "模板功能出错, 原因如下："
                        + ex.ToString());
                MessageBox.Show(ex.ToString());
                return null;
            }

        }

        /// <summary>
        /// Closes the pipe before killing the helper. Neither field is cleared, so request methods
        /// called afterwards fail on the disposed pipe and take their catch path.
        /// </summary>
        public void Close()
        {
            if (pipeClient != null)
            {
                pipeClient.Close();
                pipeClient.Dispose();
            }
            if (ocrProcess != null)
            {
                ocrProcess.Kill();
            }
        }
    }

    /// <summary>
    /// The envelope of every request: MethodName picks the helper operation, and MethodArg carries
    /// the JSON text of that operation's argument class.
    /// </summary>
    [Serializable]
    public class SerializeClass
    {
        private string methodName = null;
        public String MethodName
        {
            get { return methodName; }
            set { methodName = value; }
        }

        private string methodArg;
        public string MethodArg
        {
            get { return methodArg; }
            set { methodArg = value; }
        }
    }

    /// <summary>
    /// Carries the raw image bytes sent with "Init".
    /// </summary>
    [Serializable]
    public class ImageMemoryStream
    {
        byte[] imageDate = null;

        public byte[] ImageDate
        {
            get { return imageDate; }
            set { imageDate = value; }
        }
    }

    /// <summary>
    /// Serves as both request and reply: the request fills AnchorRectangle, and the reply is parsed
    /// back into the same class with RecList filled.
    /// </summary>
    [Serializable]
    public class GetAdmissionClass
    {
        Rectangle anchorRectangle;

        /// <summary>
        /// 定位点开始识别的矩形
        /// </summary>
        public Rectangle AnchorRectangle
        {
            get { return anchorRectangle; }
            set { anchorRectangle = value; }
        }

        List<Rect> recList;
        /// <summary>
        /// 准考证所有数字的矩形
        /// </summary>
        public List<Rect> RecList
        {
            get { return recList; }
            set { recList = value; }
        }
    }

    /// <summary>
    /// Request and reply shape for "GetViolationRec": the first three properties are sent, and
    /// ViolationRec is read from the reply.
    /// </summary>
    [Serializable]
    public class GetViolationClass
    {
        Rectangle anchorRectangle;
        /// <summary>
        /// 定位点开始识别的矩形
        /// </summary>
        public Rectangle AnchorRectangle
        {
            get { return anchorRectangle; }
            set { anchorRectangle = value; }
        }

        private int findTop;

        public int FindTop
        {
            get { return findTop; }
            set { findTop = value; }
        }

        private int findRight;

        public int FindRight
        {
            get { return findRight; }
            set { findRight = value; }
        }

        Rectangle violationRec;

        /// <summary>
        /// 违纪标记的矩形
        /// </summary>
        public Rectangle ViolationRec
        {
            get { return violationRec; }
            set { violationRec = value; }
        }
    }

    /// <summary>
    /// Request and reply shape for "GetLackTestRec": the anchor and violation rectangles go out,
    /// and LackTestRec comes back.
    /// </summary>
    [Serializable]
    public class GetLackTestClass
    {
        Rectangle anchorRectangle;
        /// <summary>
        /// 定位点开始识别的矩形
        /// </summary>
        public Rectangle AnchorRectangle
        {
            get { return anchorRectangle; }
            set { anchorRectangle = value; }
        }

        Rectangle violationRec;
        /// <summary>
        /// 违纪标记的矩形
        /// </summary>
        public Rectangle ViolationRec
        {
            get { return violationRec; }
            set { violationRec = value; }
        }

        Rectangle lackTestRec;

        /// <summary>
        /// 缺考标记的矩形
        /// </summary>
        public Rectangle LackTestRec
        {
            get { return lackTestRec; }
            set { lackTestRec = value; }
        }
    }

    /// <summary>
    /// Request and reply shape for "GetObjectItemRecList"; RecList is read from the reply.
    /// </summary>
    [Serializable]
    public class GetObjectItemClass
    {
        Rectangle objectBlokRec;

        /// <summary>
        /// 需要OCR识别的矩形
        /// </summary>
        public Rectangle ObjectBlokRec
        {
            get { return objectBlokRec; }
            set { objectBlokRec = value; }
        }

        List<Rect> recList;
        /// <summary>
        /// 结果
        /// </summary>
        public List<Rect> RecList
        {
            get { return recList; }
            set { recList = value; }
        }
    }

    /// <summary>
    /// Request and reply shape for "BoxCHooseIdentify"; it has the same fields as
    /// GetManualAdmissionClass but a different operation name.
    /// </summary>
    [Serializable]
    public class GetManualObjectItemClass
    {
        Rectangle recItem;

        /// <summary>
        /// 需要OCR识别的矩形
        /// </summary>
        public Rectangle RecItem
        {
            get { return recItem; }
            set { recItem = value; }
        }

        List<Rect> recList;
        /// <summary>
        /// 结果
        /// </summary>
        public List<Rect> RecList
        {
            get { return recList; }
            set { recList = value; }
        }
    }

    /// <summary>
    /// 手工识别准考证的识别列表
    /// </summary>
    [Serializable]
    public class GetManualAdmissionClass
    {
        Rectangle recItem;

        /// <summary>
        /// 需要OCR识别的矩形
        /// </summary>
        public Rectangle RecItem
        {
            get { return recItem; }
            set { recItem = value; }
        }

        List<Rect> recList;
        /// <summary>
        /// 结果
        /// </summary>
        public List<Rect> RecList
        {
            get { return recList; }
            set { recList = value; }
        }
    }
}
