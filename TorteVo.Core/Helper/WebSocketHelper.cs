/*
 * Uploads a file over a WebSocket in steps driven by the server. UploadFile sends a JSON header
 * with the name, size and a block limit, then blocks its thread until the wait ends. Meanwhile
 * ws_OnMessage answers each reply by sending the requested bytes from the open file, until a reply
 * marked complete returns the stored path. Open must succeed first, because UploadFile returns
 * false unless the socket is already open. The wait flags, the silence counter, the file stream
 * and the path are shared by the waiting thread, the socket callbacks and a one-second timer.
 */
using System;
using WebSocketSharp;
using TorteVo.Core.Config;
using TorteVo.Core.Common;
using System.IO;
using System.Threading;

namespace TorteVo.Core.Helper
{
    public class WebSocketHelper
    {
        public WebSocket ws;
        private bool isComplete;
        private bool isSuccess;
        private System.Threading.Timer timer;
        private int timerCounter = 0;//每秒计数一次，超过10次无接收，退出
        
        /// <summary>
        /// Opened once per upload and read in sequence by ws_OnMessage, so each chunk continues
        /// from where the previous read stopped; a reply's startByte is not used to seek.
        /// </summary>
        private FileStream fileFS;

        private string imagePath;

        public WebSocketHelper()
        {
            ws = new WebSocket(MainConstantConfig.UploadImage_URL);
            ws.WaitTime = TimeSpan.FromSeconds(10);//超时时间
            // OnMessage is not hooked here; UploadFile attaches it only for the length of one
            // upload.
            ws.OnError += ws_OnError;
            ws.OnOpen += ws_OnOpen;
        }

        /// <summary>
        /// A failed connection is logged, not thrown, so callers see it only when UploadFile finds
        /// the socket not open and returns false.
        /// </summary>
        public void Open()
        {
            try
            {
                if (ws != null)
                {
                    ws.Connect();
                }
            }
            catch (Exception e)
            {
                Log.WriteLog("Websocket_Log", "Websocket出错, 原因如下：" + e.ToString());
            }
        }

        public void Close()
        {
            try
            {
                if (ws != null)
                {
                    ws.Close();
                }
            }
            catch (Exception e)
            {
                Log.WriteLog("Websocket_Log", "Websocket出错, 原因如下：" + e.ToString());
            }
        }

        /// <summary>
        /// Returns true only when a reply marked complete arrives first; an error, a null or
        /// unreadable reply, or too long a silence returns false. Path is null unless a complete
        /// reply set it.
        /// </summary>
        public bool UploadFile(FileInfo fileInfo, string fileName, out string Path)
        {
            Path = null;
            // Cleared so a path from an earlier upload cannot come back as this upload's result.
            imagePath = null;

            try
            {
                if (ws != null && ws.ReadyState == WebSocketState.Open)
                {

                    System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                    FileInfoClass fic = new FileInfoClass();
                    fic.name = fileName;
                    fic.opcode = "1";//上传
                    fic.size = fileInfo.Length;
                    fic.blob = 1023992;//文件数据流块大小上限 
                    isComplete = false;
                    isSuccess = true;
                    string message = serializer.Serialize(fic);
                   
                    // Attached before the header is sent so the first reply is not missed, and
                    // removed after the wait so repeated uploads do not stack handlers.
                    ws.OnMessage += ws_OnMessage;
                    fileFS = new FileStream(fileInfo.FullName, FileMode.Open);

                    ws.Send(message);

                    // The timer first ticks after one second, then every second; with no reply at
                    // all, the eleventh tick ends the wait, about eleven seconds after the send.
                    timerCounter = 0;
                    timer = new System.Threading.Timer(tick, null, 1000, 1000);
                    // Polls every 50 ms; isComplete is set from the socket callbacks or the timer
                    // thread, and nothing else ends this loop.
                    while (!isComplete)
                    {
                        Thread.Sleep(50);
                    }
                    fileFS.Close();
                    ws.OnMessage -= ws_OnMessage;
                    Path = imagePath;
                    timer.Dispose();
                    return isSuccess;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                // A failed open or send releases the handler and the file, as the wait loop does.
                ws.OnMessage -= ws_OnMessage;
                if (fileFS != null)
                {
                    fileFS.Close();
                }
                Log.WriteLog("Websocket_Log", "Websocket出错, 原因如下：" + e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Runs on a timer thread; every reply resets the counter, so only an unbroken silence of
        /// more than ten ticks fails the upload.
        /// </summary>
        void tick(object o)
        {
            timerCounter++;
            if (timerCounter > 10)
            {
                isComplete = true;
                isSuccess = false;
            }
        }

        void ws_OnError(object sender, WebSocketSharp.ErrorEventArgs e)
        {
            isComplete = true;
            isSuccess = false;
            Log.WriteLog("Websocket_Log", "Websocket出错, 原因如下：" + e.ToString());
        }

        /// <summary>
        /// Each reply either finishes the upload or asks for the next chunk, and any reply counts
        /// as activity for the silence timer. A null reply or a parse or send exception ends the
        /// wait as a failure.
        /// </summary>
        void ws_OnMessage(object sender, MessageEventArgs e)
        {
            timerCounter = 0;
            System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            try
            {
                RetClass ret = serializer.Deserialize<RetClass>(e.Data);
                if (ret != null)
                {
                    if (ret.complete)
                    {
                        this.imagePath = ret.path;
                        isComplete = true;
                        isSuccess = true;
                    }
                    else
                    {
                        // The chunk length is stopByte minus startByte; for example, startByte 0
                        // and stopByte 1023992 sends one full block of 1023992 bytes.
                        byte[] buffer = new byte[ret.stopByte - ret.startByte];
                        fileFS.Read(buffer, 0, buffer.Length);
                        ws.Send(buffer);
                    }
                }
                else
                {
                    isComplete = true;
                    isSuccess = false;
                }
            }
            catch (Exception ex)
            {
                isComplete = true;
                isSuccess = false;
                Log.WriteLog("Websocket_Log", "Websocket出错, 原因如下：" + ex.ToString());
            }
        }
        void ws_OnOpen(object sender, EventArgs e)
        {
            timerCounter = 0;
            Log.WriteLog("Websocket_Log", "打开连接成功");
        }
    }

    /// <summary>
    /// Serialized as the upload header, with the property names as JSON keys.
    /// </summary>
    [Serializable]
    public class FileInfoClass
    {
        public string opcode { get; set; }
        public string name { get; set; }
        public long size { get; set; }
        public int blob { get; set; }
    }

    /// <summary>
    /// Shape of each server reply, read by ws_OnMessage.
    /// </summary>
    [Serializable]
    public class RetClass
    {
        public long startByte { get; set; }
        public long stopByte { get; set; }
        public bool complete { get; set; }
        public string path { get; set; }
    }
}
