/*
 * Runs as a hidden WPF window that answers OCR requests sent over a named pipe. Each request is
 * one JSON line naming a method and carrying that method's arguments as a second JSON string. Each
 * reply is one line: "Yes", "No", or the argument object serialized back with its result fields
 * filled in. Init comes first: it decodes the image into bm, creates the shared Tesseract engine
 * and clears bmDoubled, and the locate methods all read bm or its doubled copy through that
 * engine. They find answer-sheet marks by reading windows placed at fixed pixel offsets from an
 * anchor or a user-drawn box, and fall back to generated boxes of a template size when the found
 * marks do not line up as a grid.
 */
using TorteVo.Core.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using tessnet2;
using System.Windows;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Drawing.Drawing2D;
using System.IO.Pipes;
using System.Windows.Controls;
using System.Web.Script.Serialization;
using TorteVo.Core.Common;

namespace TorteVo.OcrProcesss
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {

        #region 外部变量

        /// <summary>
        /// Created anew by every Init with the character whitelist and language data set there,
        /// then shared by every recognition call on the pipe thread.
        /// </summary>
        private Tesseract ocr;
        /// <summary>
        /// The working page as 24-bit RGB, replaced by each Init. Coordinates sent by the client
        /// are in this image's pixels, and the doubled-scale methods multiply them by two before
        /// reading.
        /// </summary>
        private Bitmap bm;
        /// <summary>
        /// Twice-size copy of bm for GetObjectItemRecList. It is null after each Init and built on
        /// the first such request, so it always matches the current page.
        /// </summary>
        private Bitmap bmDoubled;

        /// <summary>
        /// The pipe allows up to 4 server instances, but only this one stream is created and waited
        /// on, so one client is served at a time. Message mode with async options is needed for
        /// BeginWaitForConnection.
        /// </summary>
        NamedPipeServerStream pipeServer = new NamedPipeServerStream("ocrProcessPipe", PipeDirection.InOut, 4,
                                                                PipeTransmissionMode.Message,
                                                                PipeOptions.Asynchronous);
        //私有的JSON字符串解析器
        private JavaScriptSerializer ser = new JavaScriptSerializer();
        /// <summary>
        /// Reader over the connected pipe, created once in the connection callback; the same pipe
        /// stream is reused for later clients after Disconnect, so this reader keeps wrapping it.
        /// </summary>
        private StreamReader sr;
        /// <summary>
        /// Writer used for every reply; it is not auto-flushing, which is why each WriteLine in
        /// ParseSerialString is followed by Flush.
        /// </summary>
        private StreamWriter sw;
        #endregion

        #region 初始化

        public MainWindow()
        {
            InitializeComponent();
        }


        /// <summary>
        /// 加载时生成管道
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The window hides as soon as it loads, so the process runs with no visible UI; only
            // the MessageBox dialogs shown on errors appear.
            this.Hide();
            // Raises the default JSON size limit so large requests, such as the image bytes sent
            // with Init, can be deserialized instead of throwing.
            ser.MaxJsonLength = Int32.MaxValue;

            // Pipe work starts from a thread-pool item so the window's own thread never waits on
            // the pipe; the connection callback then keeps its thread in the read loop below.
            ThreadPool.QueueUserWorkItem(state =>
            {
                // The callback runs once, when the first client connects. After that, the thread
                // stays in the read loop below and serves one client at a time.
                pipeServer.BeginWaitForConnection(asyncResult =>
            {
                // The stream arrives as the async state passed to BeginWaitForConnection, which is
                // the same object as the pipeServer field.
                NamedPipeServerStream pipeServerTemp = (NamedPipeServerStream)asyncResult.AsyncState;
                // Completes the asynchronous wait; it must be called before the stream is read,
                // and it throws if the connection failed.
                pipeServerTemp.EndWaitForConnection(asyncResult);
                //初始化一个管道连接的客户端的连接信息读取器与写入器
                sr = new System.IO.StreamReader(pipeServerTemp);
                // The writer shares the stream with the reader, so replies go back on the same
                // pipe the request came in on.
                sw = new System.IO.StreamWriter(pipeServerTemp);

                string Json = null;//读取客户端发送过来的字符串
                pipeServerTemp.GetImpersonationUserName();
                // Requests are handled strictly one at a time and in order: this thread reads a
                // line, processes it and writes the reply before reading the next.
                while (true)//保持管道持续联通状态不断接收客户端信息
                {
                    // ReadLine returns null once the client has closed its end: the pipe is then
                    // freed and the next client is waited for on this thread.
                    Json = sr.ReadLine();
                    if (Json == null)
                    {
                        // Disconnect must come before WaitForConnection, because a server stream
                        // cannot wait for a new client while the old connection is still open.
                        pipeServerTemp.Disconnect();
                        // Blocks this thread until the next client connects; the same reader and
                        // writer then serve it.
                        pipeServerTemp.WaitForConnection();
                        continue;
                    }
                    // Every non-null line, including an empty one, goes to the dispatcher, which
                    // writes one reply line for it.
                    ParseSerialString(Json);
                }
            }, pipeServer);
            });
        }


        /// <summary>
        /// 解析客户端传过来的字符串序列
        /// </summary>
        /// <param name="Json"></param>
        public void ParseSerialString(string Json)
        {
            // Any exception inside the dispatch, such as malformed JSON or a locate call made
            // before Init, ends in the catch below, which logs it, shows it and answers "No".
            try
            {
                // A blank or whitespace-only line is answered "Yes" with no other effect; nothing
                // is deserialized.
                if (string.IsNullOrWhiteSpace(Json))
                {
                    sw.WriteLine("Yes");
                    sw.Flush();
                    return;
                }

                //解析成字符串成功，判断函数为何函数
                SerializeClass model = ser.Deserialize<SerializeClass>(Json);
                // Method names are matched case-sensitively against fixed strings. If the outer
                // JSON parses to null, reading MethodName throws and the catch replies "No".
                switch (model.MethodName)
                {
                    case "Init":
                        {
                            if (string.IsNullOrWhiteSpace(model.MethodArg))
                            {
                                sw.WriteLine("No");
                                sw.Flush();
                                break;
                            }

                            // MethodArg is itself a JSON string, so each request is parsed twice:
                            // once into SerializeClass and once into the argument type of the
                            // chosen case.
                            ImageMemoryStream arg = ser.Deserialize<ImageMemoryStream>(model.MethodArg);

                            if (arg != null)
                            {
                                // Init replaces the page and the engine. Bytes that are not a
                                // decodable image throw inside Init, and the catch answers "No"
                                // instead of "Yes".
                                Init(arg.ImageDate);
                                sw.WriteLine("Yes");
                                sw.Flush();
                            }                         
                            else
                            {
                                sw.WriteLine("No");
                                sw.Flush();
                            }
                            break;
                        }
                    case "GetAdmissionRecList":
                        {
                            if (string.IsNullOrWhiteSpace(model.MethodArg))
                            {
                                sw.WriteLine("No");
                                sw.Flush();
                                break;
                            }

                            GetAdmissionClass arg = ser.Deserialize<GetAdmissionClass>(model.MethodArg);

                            if (arg != null)
                            {
                                List<System.Windows.Rect> result = new List<System.Windows.Rect>();
                                // A return of 0 means the boxes were found; any other value is
                                // answered "No". The out parameter replaces the list created just
                                // above.
                                int res = GetAdmissionRecList(arg.AnchorRectangle, out result);
                                //调用相应的函数解析
                                if (res != 0)
                                {
                                    sw.WriteLine("No");
                                    sw.Flush();                                 
                                }
                                else
                                {
                                    // The found boxes go into the argument object, which is sent
                                    // back whole, so the client gets its own input together with
                                    // the result.
                                    arg.RecList = result;

                                    // 序列化

                                    //写到服务器上
                                    sw.WriteLine(ser.Serialize(arg));
                                    sw.Flush();
                                }
                            }                         
                            else
                            {
                                sw.WriteLine("No");
                                sw.Flush();
                            }
                            break;
                        }
                    case "GetViolationRec":
                        {
                            if (string.IsNullOrWhiteSpace(model.MethodArg))
                            {
                                sw.WriteLine("No");
                                sw.Flush();
                                break;
                            }

                            GetViolationClass arg = ser.Deserialize<GetViolationClass>(model.MethodArg);

                            if (arg != null)
                            {
                                Rectangle result;
                                // FindTop and FindRight bound the search area; GetViolationRec
                                // uses the anchor only for its right edge.
                                int res = GetViolationRec(arg.AnchorRectangle, arg.FindTop, arg.FindRight,out result);
                                //调用相应的函数解析
                                if (res != 0)
                                {
                                    sw.WriteLine("No");
                                    sw.Flush();                                    
                                }
                                else
                                {
                                    // The result is a System.Drawing.Rectangle, so its integer
                                    // position and size are what the client receives.
                                    arg.ViolationRec = result;

                                    // 序列化

                                    //写到服务器上
                                    sw.WriteLine(ser.Serialize(arg));
                                    sw.Flush();
                                }
                            }                           
                            else
                            {
                                sw.WriteLine("No");
                                sw.Flush();
                            }
                            break;
                        }
                    case "GetLackTestRec":
                        {
                            if (string.IsNullOrWhiteSpace(model.MethodArg))
                            {
                                sw.WriteLine("No");
                                sw.Flush();
                                break;
                            }

                            GetLackTestClass arg = ser.Deserialize<GetLackTestClass>(model.MethodArg);

                            if (arg != null)
                            {
                                Rectangle result;
                                // The search for the lack-test mark is placed relative to the
                                // violation box given in the argument, so that box must hold real
                                // page coordinates for the search to find anything.
                                int res = GetLackTestRec(arg.AnchorRectangle, arg.ViolationRec, out result);
                                //调用相应的函数解析
                                if (res != 0)
                                {
                                    sw.WriteLine("No");
                                    sw.Flush();
                                }
                                else
                                {
                                    arg.LackTestRec = result;

                                    // 序列化

                                    //写到服务器上
                                    sw.WriteLine(ser.Serialize(arg));
                                    sw.Flush();
                                }
                            }                           
                            else
                            {
                                sw.WriteLine("No");
                                sw.Flush();
                            }
                            break;
                        }
                    case "GetObjectItemRecList":
                        {
                            if (!string.IsNullOrWhiteSpace(model.MethodArg))
                            {
                                GetObjectItemClass arg = ser.Deserialize<GetObjectItemClass>(model.MethodArg);

                                if (arg != null)
                                {
                                    // A null result is answered "No"; an empty list is still
                                    // serialized and sent, which happens when nothing in the block
                                    // could be grouped.
                                    List<System.Windows.Rect> result = null;
                                    // GetObjectItemRecList reads bmDoubled, a doubled copy of the sheet,
                                    // so it must exist before the call. It is built on the first
                                    // request after each new image (Init drops the previous one).
                                    if (bmDoubled == null)
                                    {
                                        bmDoubled = ResizeBitmap(this.bm, new Rectangle(0, 0, bm.Width, bm.Height),
                                                                    new Rectangle(0, 0, bm.Width * 2, bm.Height * 2));
                                    }
                                    // The block rectangle is in page coordinates;
                                    // GetObjectItemRecList doubles it to read bmDoubled and
                                    // returns boxes at page scale.
                                    result = GetObjectItemRecList(arg.ObjectBlokRec);
                                    if (result == null)
                                    {
                                        sw.WriteLine("No");
                                        sw.Flush();
                                    }
                                    else
                                    {
                                        arg.RecList = result;

                                        // 序列化
                                        //写到服务器上
                                        sw.WriteLine(ser.Serialize(arg));
                                        sw.Flush();
                                    }


                                }
                                else
                                {
                                    sw.WriteLine("No");
                                    sw.Flush();
                                }
                            }
                            else
                            {
                                sw.WriteLine("No");
                                sw.Flush();
                            }
                            break;
                        }
                    case "BoxCHooseIdentify":
                        {
                            if (string.IsNullOrWhiteSpace(model.MethodArg))
                            {
                                sw.WriteLine("No");
                                sw.Flush();
                                break;
                            }

                            GetManualObjectItemClass arg = ser.Deserialize<GetManualObjectItemClass>(model.MethodArg);

                            if (arg != null)
                            {
                                List<System.Windows.Rect> result = null;
                                // RecItem is the user's box around one mark; the method uses that
                                // mark's size as the template for the whole page.
                                result = GetManualObjectItemRecList(arg.RecItem);
                                if (result == null)
                                {
                                    sw.WriteLine("No");
                                    sw.Flush();
                                }
                                else
                                {
                                    arg.RecList = result;

                                    // 序列化
                                    //写到服务器上
                                    sw.WriteLine(ser.Serialize(arg));
                                    sw.Flush();
                                }
                            }
                            else
                            {
                                sw.WriteLine("No");
                                sw.Flush();
                            }

                            break;

                        }
                    case "BoxAdminIdentify":
                        {
                            if (string.IsNullOrWhiteSpace(model.MethodArg))
                            {
                                sw.WriteLine("No");
                                sw.Flush();
                                break;
                            }

                            GetManualAdmissionClass arg = ser.Deserialize<GetManualAdmissionClass>(model.MethodArg);

                            if (arg != null)
                            {
                                List<System.Windows.Rect> result = null;
                                // Same flow as the case above, but through the admission routine,
                                // which reads the user's box at double scale.
                                result = GetManualAdmissionRecList(arg.RecItem);
                                if (result == null)
                                {
                                    sw.WriteLine("No");
                                    sw.Flush();
                                }
                                else
                                {
                                    arg.RecList = result;

                                    // 序列化
                                    //写到服务器上
                                    sw.WriteLine(ser.Serialize(arg));
                                    sw.Flush();
                                }
                            }
                            else
                            {
                                sw.WriteLine("No");
                                sw.Flush();
                            }

                            break;

                        }
                    default:
                        // An unknown method still gets one reply line, so the client's read returns.
                        sw.WriteLine("No");
                        sw.Flush();
                        break;
                }
            }
            catch (Exception ec)
            {
                Log.WriteLog("Template_Log", "模板功能出错, 原因如下：" + ec.ToString());
                // MessageBox.Show blocks the pipe thread until the dialog is closed, so the "No"
                // reply to the client waits for that.
                MessageBox.Show(ec.ToString());
                //编辑功能发生异常，告诉客户端
                sw.WriteLine("No");
                sw.Flush();
            }


        }
        #endregion

        #region 初始化解析引擎模块



        /// <summary>
        /// 初始化解析引擎模块
        /// </summary>
        /// <param name="msbytes"></param>
        public void Init(byte[] msbytes)
        {
            //改为图片流方式写入Bitmap
            MemoryStream mem = new MemoryStream();
            // The bytes are copied into a memory stream because Bitmap decodes from a stream; the
            // stream's position is left at the end after Write.
            mem.Write(msbytes, 0, msbytes.Length);
            // Decoding reads the data that was just written to the stream.
            Bitmap decoded = new Bitmap(mem);
            // A Bitmap built from a stream needs that stream open for its whole life under GDI+;
            // copying it into a new Bitmap lets the stream and the decoded image be released
            // below.
            bm = new Bitmap(decoded);
            // Converting to 24-bit RGB gives every later crop, clone and resize the same pixel
            // format, whatever format the client's image used.
            bm = bm.Clone(new Rectangle(0, 0, bm.Width, bm.Height), PixelFormat.Format24bppRgb);
            //释放内存
            mem.Close();
            mem.Dispose();
            decoded.Dispose();
            // The doubled copy of the previous image is dropped; GetObjectItemRecList rebuilds it from this one.
            this.bmDoubled = null;

            // Each Init builds a fresh engine, so the whitelist and data path below apply to every
            // call until the next Init.
            ocr = new Tesseract();

            // Recognition is limited to these characters; the locate methods then test words for
            // W, Q, the brackets and the digit 1 from this set.
            ocr.SetVariable("tessedit_char_whitelist", @"0123456789ABCDQW[]");
            // The "eng" language data is loaded from the tmpe folder under the program's startup
            // folder.
            ocr.Init(System.Windows.Forms.Application.StartupPath + @"\tmpe", "eng", false);
            return;

        }
        #endregion

        #region 准入复核解析引擎模块

        /// <summary>
        /// 获取准入检验的方块区域
        /// </summary>
        /// <param name="anchorRectangle">基准块区域</param>
        /// <param name="recList">检验基准</param>
        public int GetAdmissionRecList(Rectangle anchorRectangle, out List<System.Windows.Rect> recList)
        {
            // The out list starts empty, so every failure path leaves the caller with an empty
            // list and a return of 1.
            recList = new List<System.Windows.Rect>();


            try
            { 
                List<Word> result = new List<Word>();

                // Cuts a fixed 350 by 350 window that starts 740 px right of the anchor's right
                // edge and 20 px above its top; for example, anchor Right=100 and Top=200 give a
                // window at (840,180). A window that crosses the page edge makes Clone throw, and
                // 1 is returned.
                Bitmap crop = this.bm.Clone(new Rectangle(anchorRectangle.Right + 740, anchorRectangle.Top - 20, 350, 350), bm.PixelFormat);

                // Every generated box gets this fixed 30 by 20 size, whatever size the recognised
                // characters have.
                double width = 30, height = 20;

                // Rectangle.Empty has the engine read the whole crop; positions in the result are
                // relative to the crop.
                result = ocr.DoOCR(crop, Rectangle.Empty);

                // One box is made per character that does not overlap an earlier box, placed at
                // that character's top-left corner in crop coordinates.
                List<System.Windows.Rect> resultSuppose = SupposeAdmissionRec(result, width, height);
                if (resultSuppose != null && resultSuppose.Count != 0)
                {
                    foreach (var rec in resultSuppose)
                    {
                        // Adding the same offsets used for the crop brings each box back to page
                        // coordinates; for example, a box at (12,30) in a crop taken at (840,180)
                        // becomes (852,210).
                        System.Windows.Rect newRect = new System.Windows.Rect(rec.X + anchorRectangle.Right + 740,
                            rec.Y + anchorRectangle.Top - 20,
                            rec.Width,
                            rec.Height);
                        recList.Add(newRect);
                    }
                    return 0;
                }
            }
            catch (Exception ec)
            {
                Log.WriteLog("Template_Log", "模板功能出错, 原因如下：" + ec.ToString());
                MessageBox.Show(ec.ToString());

                return 1;
            }

            // Reached when nothing was recognised in the crop, so no boxes could be generated.
            return 1;
        }



        /// <summary>
        /// 判断是否识别的点为分数值
        /// </summary>
        /// <param name="identifyX">分数值点的相对偏移量X值</param>
        /// <param name="identifyY">分数值点的相对偏移量Y值</param>
        /// <param name="wordList">缓存的识别结果</param>
        /// <param name="recRow">返回一个X轴的结果</param>
        /// <param name="recCol">返回一个Y轴的结果</param>
        /// <returns></returns>
        private bool CheckTypicalWord(int identifyX, int identifyY, List<List<Word>> wordList,
                                        out List<System.Windows.Rect> recRow, out List<System.Windows.Rect> recCol)
        {
            recRow = new List<System.Windows.Rect>();
            recCol = new List<System.Windows.Rect>();
            // wordList is a grid of recognised words: the first row must hold at least two words
            // and there must be at least two rows. The lookups below run before the try, so a
            // smaller grid throws to the caller.
            if (wordList == null || wordList.Count == 0)
            {
                return false;
            }

            //获得代表字符串
            Word refWord = wordList[0][0];
            // The reference word's size is the template; every later match must be within 8 px of
            // it in both width and height.
            int recWidth = refWord.Right - refWord.Left;
            int recHeight = refWord.Bottom - refWord.Top;
            // Column pitch from the first two words of the first row; for example, lefts of 100
            // and 140 give 40.
            int identifyWidth = wordList[0][1].Left - wordList[0][0].Left;//10个X的区域总宽
            // Row pitch from the first words of the first two rows.
            int identifyHeight = wordList[1][0].Top - wordList[0][0].Top;//10个Y的区域总宽
            // The walk starts at the reference word shifted by identifyX and identifyY.
            int currentLeft = refWord.Left + identifyX;
            int currentTop = refWord.Top + identifyY;
            List<Word> result = new List<Word>();
            Rectangle rect = new System.Drawing.Rectangle();
            
            //分析X轴
            recRow.Add(new System.Windows.Rect(currentLeft, currentTop, recWidth, recHeight));
            recCol.Add(new System.Windows.Rect(currentLeft, currentTop, recWidth, recHeight));
            try
            {
                // Walks left one pitch at a time. Each step reads a window one pitch to the left,
                // 2 px taller above and below; if no word of the template size is there, it tries
                // the same window one row higher.
                while (true)
                {
                    bool res = false;
                    result = ocr.DoOCR(bm, new Rectangle(currentLeft - identifyWidth - 5, currentTop - 2, identifyWidth, identifyHeight + 4));
                    foreach (var item in result)
                    {
                        if (Math.Abs(item.Right - item.Left - recWidth) < 8 &&
                            Math.Abs(item.Bottom - item.Top - recHeight) < 8)
                        {
                            // Word positions are relative to the window, so the window's left edge
                            // is added back to get the page position of the match.
                            currentLeft = currentLeft - identifyWidth - 5 + item.Left;
                            recRow.Add(new System.Windows.Rect(currentLeft, currentTop, item.Right - item.Left, recHeight));
                            res = true;
                            break;
                        }
                    }

                    if (!res)
                    {
                        result = ocr.DoOCR(bm, new Rectangle(currentLeft - identifyWidth - 5, currentTop - 2 - identifyHeight, identifyWidth, identifyHeight + 4));
                        foreach (var item in result)
                        {
                            if (Math.Abs(item.Right - item.Left - recWidth) < 8 &&
                                Math.Abs(item.Bottom - item.Top - recHeight) < 8)
                            {
                                currentLeft = currentLeft - identifyWidth - 5 + item.Left;
                                recRow.Add(new System.Windows.Rect(currentLeft, currentTop, item.Right - item.Left, recHeight));
                                res = true;
                                break;
                            }
                        }

                        // The leftward walk stops when neither the level window nor the one above
                        // holds a match.
                        if (!res) break;
                    }
                }

                // The leftmost match found becomes the left edge of the overall area.
                rect.X = currentLeft;

                currentLeft = refWord.Left + identifyX;

                // The same walk to the right, starting again from the start point.
                while (true)
                {
                    bool res = false;
                    result = ocr.DoOCR(bm, new Rectangle(currentLeft + identifyWidth - 5, currentTop - 2, identifyWidth, identifyHeight + 4));
                    foreach (var item in result)
                    {
                        if (Math.Abs(item.Right - item.Left - recWidth) < 8 &&
                            Math.Abs(item.Bottom - item.Top - recHeight) < 8)
                        {
                            currentLeft = currentLeft + identifyWidth - 5 + item.Left;
                            recRow.Add(new System.Windows.Rect(currentLeft, currentTop, item.Right - item.Left, recHeight));
                            res = true;
                            break;
                        }
                    }

                    if (!res)
                    {
                        result = ocr.DoOCR(bm, new Rectangle(currentLeft + identifyWidth - 5, currentTop - 2 - identifyHeight, identifyWidth, identifyHeight + 4));
                        foreach (var item in result)
                        {
                            if (Math.Abs(item.Right - item.Left - recWidth) < 8 &&
                                Math.Abs(item.Bottom - item.Top - recHeight) < 8)
                            {
                                currentLeft = currentLeft + identifyWidth - 5 + item.Left;
                                recRow.Add(new System.Windows.Rect(currentLeft, currentTop, item.Right - item.Left, recHeight));
                                res = true;
                                break;
                            }
                        }

                        if (!res) break;
                    }
                }
                // The width runs from the leftmost match to the far edge of the last window read
                // on the right.
                rect.Width = currentLeft + identifyWidth - 5 - rect.X;
                //分析Y轴
                currentLeft = refWord.Left + identifyX;
                // Walks up the start column one row pitch at a time, trying one extra row higher
                // when the next one holds no match.
                while (true)
                {
                    bool res = false;
                    result = ocr.DoOCR(bm, new Rectangle(currentLeft, currentTop - identifyHeight - 5, identifyWidth, identifyHeight));
                    foreach (var item in result)
                    {
                        if (Math.Abs(item.Right - item.Left - recWidth) < 8 &&
                            Math.Abs(item.Bottom - item.Top - recHeight) < 8)
                        {
                            currentTop = currentTop - identifyHeight - 5 + item.Top;
                            recCol.Add(new System.Windows.Rect(currentLeft, currentTop, recWidth, item.Bottom - item.Top));
                            res = true;
                            break;
                        }
                    }

                    if (!res)
                    {
                        result = ocr.DoOCR(bm, new Rectangle(currentLeft, currentTop - identifyHeight - identifyHeight - 5, identifyWidth, identifyHeight));
                        foreach (var item in result)
                        {
                            if (Math.Abs(item.Right - item.Left - recWidth) < 8 &&
                                Math.Abs(item.Bottom - item.Top - recHeight) < 8)
                            {
                                currentTop = currentTop - identifyHeight - 5 + item.Top;
                                recCol.Add(new System.Windows.Rect(currentLeft, currentTop, recWidth, item.Bottom - item.Top));

                                currentTop = currentTop - identifyHeight - identifyHeight - 5 + item.Top;
                                recCol.Add(new System.Windows.Rect(currentLeft, currentTop, recWidth, item.Bottom - item.Top));
                                res = true;
                                break;
                            }
                        }

                        if (!res) break;
                    }
                }

                // The highest match found becomes the top of the overall area.
                rect.Y = currentTop;

                currentTop = refWord.Top + identifyY;
                // Walks down from the start point; when the next row and the one after are both
                // empty, it tries one pitch to the right before stopping.
                while (true)
                {
                    bool res = false;
                    result = ocr.DoOCR(bm, new Rectangle(currentLeft, currentTop + identifyHeight - 5, identifyWidth, identifyHeight));
                    foreach (var item in result)
                    {
                        if (Math.Abs(item.Right - item.Left - recWidth) < 8 &&
                            Math.Abs(item.Bottom - item.Top - recHeight) < 8)
                        {
                            currentTop = currentTop + identifyHeight - 5 + item.Top;
                            recCol.Add(new System.Windows.Rect(currentLeft, currentTop, recWidth, item.Bottom - item.Top));
                            res = true;
                            break;
                        }
                    }

                    if (!res)
                    {
                        result = ocr.DoOCR(bm, new Rectangle(currentLeft, currentTop + identifyHeight + identifyHeight - 5, identifyWidth, identifyHeight));
                        foreach (var item in result)
                        {
                            if (Math.Abs(item.Right - item.Left - recWidth) < 8 &&
                                Math.Abs(item.Bottom - item.Top - recHeight) < 8)
                            {
                                currentTop = currentTop + identifyHeight - 5 + item.Top;
                                recCol.Add(new System.Windows.Rect(currentLeft, currentTop, recWidth, item.Bottom - item.Top));

                                currentTop = currentTop + identifyHeight - 5 + item.Top;
                                recCol.Add(new System.Windows.Rect(currentLeft, currentTop, recWidth, item.Bottom - item.Top));
                                res = true;
                                break;
                            }
                        }

                        if (!res)
                        {
                            result = ocr.DoOCR(bm, new Rectangle(currentLeft + identifyWidth, currentTop + identifyHeight - 5, identifyWidth, identifyHeight));
                            foreach (var item in result)
                            {
                                if (Math.Abs(item.Right - item.Left - recWidth) < 8 &&
                                    Math.Abs(item.Bottom - item.Top - recHeight) < 8)
                                {
                                    currentTop = currentTop + identifyHeight - 5 + item.Top;
                                    recCol.Add(new System.Windows.Rect(currentLeft, currentTop, recWidth, item.Bottom - item.Top));
                                    res = true;
                                    break;
                                }
                            }

                            if (!res) break;
                        }
                    }
                }
                rect.Height = currentTop + identifyHeight - 5 - rect.Top;
                // Succeeds only when exactly ten boxes, the start box included, were collected
                // down the column.
                if (recCol.Count != 10)
                {
                    return false;
                }
                // Both lists are returned in page order: left to right for the row and top to
                // bottom for the column.
                recRow = new System.Collections.Generic.List<System.Windows.Rect>(recRow.OrderBy(item => item.X));

                recCol = new System.Collections.Generic.List<System.Windows.Rect>(recCol.OrderBy(item => item.Y));

                return true;
            }
            catch (Exception ec)
            {
                Log.WriteLog("Template_Log", "模板功能出错, 原因如下：" + ec.ToString());
                MessageBox.Show(ec.ToString());
                return false;
            }
        }


        /// <summary>
        /// 获取准入检验的方块区域人工识别模式
        /// </summary>
        /// <param name="recItem">检验基准</param>
        public System.Collections.Generic.List<System.Windows.Rect> GetManualAdmissionRecList(Rectangle recItem)
        {
            // Boxes are found on a doubled copy of the page and halved back to page scale at the
            // end.
            List<System.Windows.Rect> recList = new List<System.Windows.Rect>();

            try
            {
                //扩大一倍识别
                Bitmap BitmapOrigin = ResizeBitmap(bm, new Rectangle(0, 0, bm.Width, bm.Height),
                                            new Rectangle(0, 0, bm.Width * 2, bm.Height * 2));
                // The user's box is doubled to match the enlarged copy; for example, (50,60,30,20)
                // becomes (100,120,60,40).
                Rectangle recNew = new Rectangle(recItem.X * 2, recItem.Y * 2, recItem.Width * 2, recItem.Height * 2);
                List<Word> result = new List<Word>();
                // Only the user's box is read at first; it has to hold the single mark used as the
                // template.
                result = ocr.DoOCR(BitmapOrigin, recNew);


                //*******************第一次识别**********************//
                List<Word> wordTemp = new List<Word>();
                // The template is the single word found in the user's box, halved back to page
                // scale. Integer division rounds it down, so a doubled width of 61 gives 30.
                double recWidth = 0, recHeight = 0;
                //①优先识别是否扩大一倍识别，发现结果为1
                if (result != null && result.Count == 1)
                {
                    recWidth = (result[0].Right - result[0].Left) / 2;
                    if (recWidth > 0)
                    {
                        recHeight = (result[0].Bottom - result[0].Top) / 2;
                        if (recHeight > 0)
                        {
                            // The whole doubled page is then read for every mark of that kind.
                            result = ocr.DoOCR(BitmapOrigin, System.Drawing.Rectangle.Empty);

                            // wordTemp is the same list as result, so when result is cleared and
                            // refilled below, the later fallbacks receive the regrouped boxes.
                            wordTemp = result;
                            // A word count that is a multiple of ten is used as it is; any other
                            // count is rebuilt from the individual characters.
                            if ((result.Count % 10) != 0)
                            {
                               List<Character> CharWordList = new List<Character>();
                                foreach (var item in result)
                                {
                                    CharWordList.AddRange(item.CharList);
                                }
                                // Fewer than ten characters can't fill ten rows, so the generated
                                // boxes are returned at once.
                                if (CharWordList.Count < 10)//说明不足10分
                                {
                                    return SupposeWordList(wordTemp, recWidth, recHeight);
                                }
                                //去除掉重复的字母
                                List<Character> CharWordListParse = new List<Character>();
                                // Characters whose boxes touch or overlap are merged: a later
                                // character widens every kept box it meets instead of being added,
                                // and only a character that meets none is kept as a new entry.
                                CharWordListParse.Add(CharWordList[0]);
                                for (int j = 1; j < CharWordList.Count; j++)
                                {
                                    bool isBreak = false;
                                    foreach (Character charWord in CharWordListParse)
                                    {
                                        //除重复
                                        if (((CharWordList[j].Left <= charWord.Right) &&
                                            (CharWordList[j].Right >= charWord.Left) &&
                                            (CharWordList[j].Top <= charWord.Bottom) &&
                                            (CharWordList[j].Bottom >= charWord.Top)))
                                        {
                                            charWord.Left = Math.Min(charWord.Left, CharWordList[j].Left);
                                            charWord.Right = Math.Max(charWord.Right, CharWordList[j].Right);
                                            charWord.Top = Math.Min(charWord.Top, CharWordList[j].Top);
                                            charWord.Bottom = Math.Max(charWord.Bottom, CharWordList[j].Bottom);
                                            isBreak = true;
                                        }
                                    }
                                    if (!isBreak) CharWordListParse.Add(CharWordList[j]);
                                }
                                //判断是否可以生成标志
                                if (CharWordListParse.Count % 30 == 0)
                                {
                                    // The merged characters are regrouped only when their count is
                                    // a multiple of 30, so the number of three-character boxes is
                                    // a multiple of ten; for example, 90 characters give 30 boxes.
                                    result.Clear();
                                    //根据3个字母生成一个区域
                                    for (int i = 0; i < CharWordListParse.Count; i += 3)
                                    {
                                        // Each box covers three consecutive characters in
                                        // recognition order, and its bounds are the union of
                                        // theirs.
                                        Word charTempWord = new Word();
                                        charTempWord.Left = CharWordListParse[i].Left;
                                        charTempWord.Right = CharWordListParse[i].Right;
                                        charTempWord.Top = CharWordListParse[i].Top;
                                        charTempWord.Bottom = CharWordListParse[i].Bottom;
                                        charTempWord.CharList = new List<Character>();
                                        charTempWord.CharList.Add(CharWordListParse[i]);
                                        for (int j = 1; j < 3; j++)
                                        {
                                            charTempWord.Left = Math.Min(charTempWord.Left, CharWordListParse[i + j].Left);
                                            charTempWord.Right = Math.Max(charTempWord.Right, CharWordListParse[i + j].Right);
                                            charTempWord.Top = Math.Min(charTempWord.Top, CharWordListParse[i + j].Top);
                                            charTempWord.Bottom = Math.Max(charTempWord.Bottom, CharWordListParse[i + j].Bottom);
                                            charTempWord.CharList.Add(CharWordListParse[i + j]);
                                        }

                                        result.Add(charTempWord);
                                    }
                                }
                                else
                                {
                                    // A merged character count that does not split into ten rows
                                    // of three-character boxes falls back to generated boxes.
                                    return SupposeWordList(wordTemp, recWidth, recHeight);

                                }
                            }
                            //判断是否可以对区块进行生成
                            foreach (var item in result)
                            {
                                // Found boxes are at double scale, so the template size is doubled
                                // before applying the tolerance of 14, about 7 on the page. Any box
                                // far from the template size sends the whole region to the
                                // generated fallback.
                                if (Math.Abs((item.Right - item.Left) - recWidth * 2) > 14)
                                {
                                    //用手动生成一个table
                                    return SupposeWordList(wordTemp, recWidth, recHeight);
                                }
                                // Heights are held to the same tolerance as widths; one box of the
                                // wrong size sends the whole page to the generated fallback.
                                if (Math.Abs((item.Bottom - item.Top) - recHeight * 2) > 14)
                                {
                                    return SupposeWordList(wordTemp, recWidth, recHeight);
                                }
                            }

                            // ParseList splits any word of more than three characters into
                            // three-character pieces, so the count can grow here.
                            result = ParseList(result);
                            //识别10行
                            int row = result.Count / 10;
                            // The list is taken as ten rows in order of recognition, each of
                            // Count/10 boxes. Every box in a row must have its top and bottom
                            // within 14 doubled pixels of the row's first box; for example, 50
                            // boxes give rows of 5.
                            for (int i = 0; i < 10; i++)
                            {
                                double topOrigin = result[i * row].Top;
                                double bottomOrigin = result[i * row].Bottom;
                                for (int j = 1; j < row; j++)
                                {
                                    if (Math.Abs(result[i * row + j].Top - topOrigin) > 14)
                                    {
                                        return SupposeWordList(wordTemp, recWidth, recHeight);
                                    }
                                    if (Math.Abs(result[i * row + j].Bottom - bottomOrigin) > 14)
                                    {
                                        return SupposeWordList(wordTemp, recWidth, recHeight);
                                    }
                                }
                            }
                            //识别5行
                            for (int i = 0; i < row; i++)
                            {
                                // Each column, made of the boxes at the same index in every row,
                                // must have its left and right edges within 14 doubled pixels of
                                // the box in the first row.
                                double leftOrigin = result[i].Left;
                                double rightOrigin = result[i].Right;
                                for (int j = 1; j < 10; j++)
                                {
                                    if (Math.Abs(result[i + j * row].Left - leftOrigin) > 14)
                                    {
                                        //宽未对齐
                                        return SupposeWordList(wordTemp, recWidth, recHeight);
                                    }
                                    if (Math.Abs(result[i + j * row].Right - rightOrigin) > 14)
                                    {
                                        return SupposeWordList(wordTemp, recWidth, recHeight);
                                    }
                                }
                            }
                            foreach (var item in result)
                            {
                                System.Windows.Rect Rec = new System.Windows.Rect();
                                // Whole-number halving brings each box back to page scale.
                                Rec.X = item.Left / 2;
                                Rec.Y = item.Top / 2;
                                Rec.Width = (item.Right - item.Left) / 2;
                                Rec.Height = (item.Bottom - item.Top) / 2;
                                recList.Add(Rec);
                            }
                            return recList;
                        }
                    }
                }


                // Reached when the user's box held no word, or more than one word, or a word whose
                // halved width or height is zero.
                System.Windows.MessageBox.Show("模板区块识别失败");

                return null;
            }
            catch (Exception ec)
            {
                Log.WriteLog("Template_Log", "模板功能出错, 原因如下：" + ec.ToString());
                MessageBox.Show(ec.ToString());
                return null;
            }

        }


        #endregion

        #region 客观页解析引擎模块

        /// <summary>
        /// 获取违章行的坐标
        /// </summary>
        /// <param name="anchorRectangle">基准块区域</param>
        /// <param name="findTop"></param>
        /// <param name="findRight"></param>
        /// <param name="violationRec"></param>
        public int GetViolationRec(Rectangle anchorRectangle, int findTop, int findRight, out Rectangle violationRec)
        {
            // The out rectangle starts empty and stays so when no mark is found.
            violationRec = new Rectangle();
            try
            {
                List<Word> result = new List<Word>();
                int posXTemp = 0; int posYTemp = 0;
                // The column count leaves a 50 px margin after the anchor. For example, with
                // findRight=500 and anchor Right=100, columns=(500-100-50)/32=10, so windows start at
                // x=438 down to x=150. Zero or fewer columns mean nothing is scanned and 1 is
                // returned.
                int columns = (findRight - anchorRectangle.Right - 50) / 32;
                // Six rows 24 px apart from findTop; for example, findTop=300 starts the windows
                // at y=300 through y=420. Each window is 64 by 48, so it overlaps its neighbours
                // by half in both directions.
                int rows = 6;
                bool isBreak = false;

                // The scan runs column by column from right to left and top to bottom within each
                // column; the first match ends both loops, so the rightmost column that holds a
                // mark decides.
                for (int j = columns - 1; j >= 0 && !isBreak; j--)
                {
                    for (int i = 0; i < rows && !isBreak; i++)
                    {
                        //设置偏移量
                        posXTemp = j * 32 + anchorRectangle.Right + 50;
                        // Rows start at findTop itself; the anchor's vertical position plays no
                        // part in this search.
                        posYTemp = findTop + i * 24;
                        //识别
                        result = ocr.DoOCR(bm, new Rectangle(posXTemp, posYTemp, 64, 48));

                        foreach (Word value in result)
                        {
                            // A match is a word of exactly three characters that contains W. It
                            // also needs a positive top and left inside the window, which excludes
                            // a word touching the window's top or left edge.
                            if (value.CharList.Count == 3 && value.Text.Contains("W") && value.Top > 0 && value.Left > 0)
                            {
                                violationRec.X = value.Left + posXTemp;
                                violationRec.Y = value.Top + posYTemp;
                                violationRec.Width = value.Right - value.Left;
                                violationRec.Height = value.Bottom - value.Top;
                                isBreak = true;
                                break;
                            }
                        }
                    }
                }

                // Returns 0 with the mark's page position and size, or 1 when no window held a
                // match.
                if (isBreak)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            catch (Exception ec)
            {
                Log.WriteLog("Template_Log", "模板功能出错, 原因如下：" + ec.ToString());
                MessageBox.Show(ec.ToString());
                return 1;
            }

        }



        /// <summary>
        /// 获取少选行的坐标
        /// </summary>
        /// <param name="anchorRectangle">基准块区域</param>
        /// <param name="violationRec">违章行区域</param>
        /// <param name="lackTestRec"></param>
        public int GetLackTestRec(Rectangle anchorRectangle, Rectangle violationRec, out Rectangle lackTestRec)
        {
            // The out rectangle starts empty and stays so when no mark is found.
            lackTestRec = new Rectangle();
            try
            {
                List<Word> result = new List<Word>();
                int posXTemp = 0; int posYTemp = 0;
                // 120 px before the violation mark is left unscanned. For example, with violation
                // Left=600 and anchor Right=100, columns=(600-100-120)/32=11, so windows start at x=420
                // down to x=100. Unlike the violation search, no margin is added after the anchor.
                int columns = (violationRec.Left - anchorRectangle.Right - 120) / 32;
                bool isBreak = false;

                for (int j = columns - 1; j >= 0 && !isBreak; j--)
                {
                    //设置偏移量
                    posXTemp = j * 32 + anchorRectangle.Right;
                    // A single row of windows, starting 5 px above the violation box and 10 px
                    // taller, so the search stays level with that box.
                    posYTemp = violationRec.Top - 5;
                    //识别
                    result = ocr.DoOCR(bm, new Rectangle(posXTemp, posYTemp, 64, violationRec.Height + 10));
                    // Word positions are relative to the window and are shifted back to page
                    // coordinates when a match is taken.
                    foreach (Word value in result)
                    {
                        //[，Q，]，1
                        if (value.CharList.Count == 3 &&
                            ((value.Text.Contains("Q") ||
                            (Math.Abs(value.Right - value.Left - violationRec.Width) < 8 &&　//违规问题规定X宽度和高度误差小于8
                            Math.Abs(value.Bottom - value.Top - violationRec.Height) < 8))))
                        {
                            // A candidate has three characters and either contains Q or matches
                            // the violation box's size within 8 px; it is accepted only if it
                            // contains a bracket, Q or 1. As in the violation search, the
                            // rightmost window with a match wins.
                            if (value.Text.Contains("[") ||
                                value.Text.Contains("]") ||
                                value.Text.Contains("Q") ||
                                value.Text.Contains("1"))
                            {
                                lackTestRec.X = value.Left + posXTemp;
                                lackTestRec.Y = value.Top + posYTemp;
                                lackTestRec.Width = value.Right - value.Left;
                                lackTestRec.Height = value.Bottom - value.Top;
                                isBreak = true;
                                break;
                            }
                        }
                    }
                }

                if (isBreak)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            catch (Exception ec)
            {
                Log.WriteLog("Template_Log", "模板功能出错, 原因如下：" + ec.ToString());
                MessageBox.Show(ec.ToString());
                return 1;
            }
        }

        /// <summary>
        /// 获取客观题每个方块的坐标1
        /// </summary>
        /// <param name="objectBlokRec"></param>
        /// <returns></returns>
        public List<System.Windows.Rect> GetObjectItemRecList(Rectangle objectBlokRec)
        {
            List<System.Windows.Rect> recList = new List<System.Windows.Rect>();
            try
            {
                // Requires bmDoubled, which the pipe dispatcher builds before calling; the block
                // is doubled to match it.
                List<Word> result = new List<Word>();
                //改成两倍尺寸识别
                result = ocr.DoOCR(bmDoubled, new Rectangle(objectBlokRec.Left * 2, objectBlokRec.Top * 2, objectBlokRec.Width * 2, objectBlokRec.Height * 2));
                //对识别的结果进行归类
                result = ParseWordList(result);
                // Fixed template size for the generated boxes, at page scale.
                double recWidth = 25, recHeight = 20;
                if (result != null)
                {
                    // The boxes are generated from each grouped character, not taken from the
                    // grouped words: a character that overlaps a box already made, 50 by 40 at
                    // double scale, adds nothing, so a three-character mark usually yields one
                    // box.
                    return SupposeWordList(result, recWidth, recHeight);
                }
            }
            catch (Exception ec)
            {
                Log.WriteLog("Template_Log", "模板功能出错, 原因如下：" + ec.ToString());
                MessageBox.Show(ec.ToString());
                return null;
            }
            // Reached only when nothing in the block could be grouped, which gives an empty list
            // rather than null.
            return recList;
        }
        /// <summary>
        /// 手动模式识别软件人
        /// </summary>
        /// <param name="recItem"></param>
        /// <returns></returns>
        public System.Collections.Generic.List<System.Windows.Rect> GetManualObjectItemRecList(Rectangle recItem)
        {
            List<System.Windows.Rect> recList = new List<System.Windows.Rect>();
            try
            {
                List<Word> result = new List<Word>();
                List<Word> wordtemp = new List<Word>();
                // Unlike the admission routine, the user's box is read on the page at normal
                // scale.
                result = ocr.DoOCR(bm, recItem);
                if (result != null && result.Count == 1)
                {
                    // The template is the single mark's size at page scale; the checks below
                    // compare it doubled with the boxes from the enlarged copy.
                    double recWidth = result[0].Right - result[0].Left;
                    double recHeight = result[0].Bottom - result[0].Top;
                    // A new doubled copy is made on each call, separate from the cached bmDoubled.
                    Bitmap BitmapOrigin = ResizeBitmap(this.bm, new Rectangle(0, 0, bm.Width, bm.Height),
                                                                new Rectangle(0, 0, bm.Width * 2, bm.Height * 2));
                    result = ocr.DoOCR(BitmapOrigin, System.Drawing.Rectangle.Empty);



                    wordtemp = result;

                    // If no grouping by width happens, ParseWordList clears and refills this same
                    // list, so wordtemp then holds the three-character boxes used by the
                    // fallbacks.
                    result = ParseWordList(result);

                    //处理result==null的情况
                    if (result == null)
                    {
                        return SupposeWordList(wordtemp, recWidth, recHeight);//识别不到点，返回从分数点直接生成的框

                    }

                    // The column count is the number of words that overlap the topmost word
                    // vertically, that word included.
                    int colum = GetColums(result);
                    // The words must fill whole rows; for example, 20 words with 4 columns give 5
                    // rows, while 21 words fall back to generated boxes.
                    if (!(colum != 0 && result.Count % colum == 0))
                    {
                        return SupposeWordList(wordtemp, recWidth, recHeight);//识别不到点，返回从分数点直接生成的框
                    }
                    foreach (var item in result)
                    {
                        if (Math.Abs((item.Right - item.Left) - recWidth * 2) > 14)
                        {
                            return SupposeWordList(wordtemp, recWidth, recHeight);

                        }
                        if (Math.Abs((item.Bottom - item.Top) - recHeight * 2) > 14)
                        {
                            return SupposeWordList(wordtemp, recWidth, recHeight);

                        }
                    }

                    // Sort orders the words top to bottom and each row left to right, so index
                    // i*colum+j is row i, column j.
                    result = Sort(result, result.Count / colum, colum);

                    //识别10行
                    for (int i = 0; i < result.Count / colum; i++)
                    {
                        // Every box in a row must have its top and bottom within 14 doubled pixels
                        // of the row's first box.
                        double topOrigin = result[i * colum].Top;
                        double bottomOrigin = result[i * colum].Bottom;
                        for (int j = 1; j < colum; j++)
                        {
                            if (Math.Abs(result[i * colum + j].Top - topOrigin) > 14)
                            {
                                return SupposeWordList(wordtemp, recWidth, recHeight);

                            }
                            if (Math.Abs(result[i * colum + j].Bottom - bottomOrigin) > 14)
                            {
                                return SupposeWordList(wordtemp, recWidth, recHeight);

                            }
                        }
                    }
                    //识别5行
                    for (int i = 0; i < colum; i++)
                    {
                        // Every box in a column must have its left and right edges within 14
                        // doubled pixels of the box in the first row.
                        double leftOrigin = result[i].Left;
                        double rightOrigin = result[i].Right;
                        for (int j = 1; j < result.Count / colum; j++)
                        {
                            if (Math.Abs(result[i + j * colum].Left - leftOrigin) > 14)
                            { return SupposeWordList(wordtemp, recWidth, recHeight); }
                            if (Math.Abs(result[i + j * colum].Right - rightOrigin) > 14)
                            {
                                return SupposeWordList(wordtemp, recWidth, recHeight);

                            }
                        }
                    }
                    foreach (var item in result)
                    {
                        System.Windows.Rect Rec = new System.Windows.Rect();
                        // Halving in whole numbers rounds down the position; for example, a doubled
                        // Left of 205 becomes 102.
                        Rec.X = item.Left / 2;
                        Rec.Y = item.Top / 2;
                        Rec.Width = (item.Right - item.Left) / 2;
                        Rec.Height = (item.Bottom - item.Top) / 2;
                        recList.Add(Rec);
                    }
                    return recList;
                }
                MessageBox.Show("模板区块识别失败");
                return null;

            }
            catch (Exception ec)
            {
                Log.WriteLog("Template_Log", "模板功能出错, 原因如下：" + ec.ToString());
                MessageBox.Show(ec.ToString());
                return null;
            }

        }
        #endregion

        #region 通用模块

        /// <summary>
        /// 将Bitmap转换到新的大小
        /// </summary>
        /// <param name="bmp"></param>
        /// <param name="oldRec"></param>
        /// <param name="newRec"></param>
        /// <returns></returns>
        private Bitmap ResizeBitmap(Bitmap bmp, Rectangle oldRec, Rectangle newRec)
        {
            try
            {
                // The new bitmap gets the size of newRec; only its width and height are used, and
                // the image is always drawn at (0,0).
                Bitmap result = new Bitmap(newRec.Width, newRec.Height);
                Graphics g = System.Drawing.Graphics.FromImage(result);
                // Bicubic interpolation smooths the enlarged strokes compared with a plain pixel
                // copy.
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                // The oldRec region of the source is stretched to fill the whole new bitmap.
                g.DrawImage(bmp, new Rectangle(0, 0, newRec.Width, newRec.Height), new Rectangle(oldRec.X, oldRec.Y, oldRec.Width, oldRec.Height), GraphicsUnit.Pixel);
                g.Dispose();
                return result;
            }
            catch
            {
                // Any failure, such as a bitmap too large to allocate, gives null instead of an
                // exception.
                return null;
            }
        }

        /// <summary>
        /// 将识别的结果进行归类排序
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        private List<Word> ParseWordList(List<Word> result)
        {
            // Null or empty input gives null; callers treat null as nothing to group.
            if (result == null || result.Count == 0)
            {
                return null;
            }
            // Characters from all words are gathered in recognition order, since the grouping
            // below works on characters, not words.
            List<Character> CharWordList = new List<Character>();
            foreach (var item in result)
            {
                CharWordList.AddRange(item.CharList);
            }
            //判断是否可以生成标志
            if (((CharWordList.Count % 3) != 0) || CharWordList.Count == 0)
            {
                // When the characters don't split evenly into threes, the words are first grouped
                // by width and only the largest group is kept; fewer than five words give null.
                if (result.Count < 5)
                {
                    return null;
                }

                //去除列高的对齐
                List<List<Word>> wordTemp = new List<List<Word>>();
                List<Word> wordTempSingle = new List<Word>();
                // A word joins the first group whose first word's width is within 8 px of its own;
                // for example, widths 40, 43 and 60 give the groups {40, 43} and {60}.
                wordTempSingle.Add(result[0]);
                wordTemp.Add(wordTempSingle);
                for (int i = 1; i < result.Count; i++)
                {
                    bool isBreak = false;
                    foreach (var item in wordTemp)
                    {
                        if (Math.Abs(result[i].Right - result[i].Left - (item[0].Right - item[0].Left)) < 8)
                        {
                            isBreak = true;
                            item.Add(result[i]);
                            break;
                        }
                    }
                    if (!isBreak)
                    {
                        wordTempSingle = new List<Word>();
                        wordTempSingle.Add(result[i]);
                        wordTemp.Add(wordTempSingle);
                    }
                }
                //取数量最大的作为基基准
                result = wordTemp[0];
                foreach (var item in wordTemp)
                {
                    if (item.Count > result.Count)
                    {
                        result = item;
                    }
                }

                //第2次判断是否可以生成标志
                CharWordList = new List<Character>();
                foreach (var item in result)
                {
                    CharWordList.AddRange(item.CharList);
                }
                // If the kept group still doesn't split into threes, it is returned as it is
                // without regrouping; a group with no characters gives null.
                if ((CharWordList.Count % 3) != 0 || CharWordList.Count == 0)
                {
                    if (CharWordList.Count == 0)
                    {
                        return null;
                    }
                    else
                    {
                        return result;
                    }
                }
            }

            // When no grouping by width happened, result is the caller's own list, so it is
            // emptied and refilled in place.
            result.Clear();
            //根据3个字母生成一个区域
            for (int i = 0; i < CharWordList.Count; i += 3)
            {
                // Each new word covers three consecutive characters, with bounds that are the
                // union of theirs; for example, 12 characters give 4 words.
                Word charTempWord = new Word();
                charTempWord.Left = CharWordList[i].Left;
                charTempWord.Right = CharWordList[i].Right;
                charTempWord.Top = CharWordList[i].Top;
                charTempWord.Bottom = CharWordList[i].Bottom;
                charTempWord.CharList = new List<Character>();
                charTempWord.CharList.Add(CharWordList[i]);
                for (int j = 1; j < 3; j++)
                {
                    charTempWord.Left = Math.Min(charTempWord.Left, CharWordList[i + j].Left);
                    charTempWord.Right = Math.Max(charTempWord.Right, CharWordList[i + j].Right);
                    charTempWord.Top = Math.Min(charTempWord.Top, CharWordList[i + j].Top);
                    charTempWord.Bottom = Math.Max(charTempWord.Bottom, CharWordList[i + j].Bottom);
                    charTempWord.CharList.Add(CharWordList[i + j]);
                }
                result.Add(charTempWord);
            }

            return result;

        }

        /// <summary>
        /// 根据识别到的字符串,按照宽高生成对应准入字符位置
        /// </summary>
        /// <param name="result"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        private List<System.Windows.Rect> SupposeAdmissionRec(List<Word> result, double width, double height)
        {
            // Null or empty input gives null, which GetAdmissionRecList treats as a failure.
            if (result == null || result.Count == 0)
            {
                return null;
            }
            List<System.Windows.Rect> recList = new List<System.Windows.Rect>();
            foreach (var value in result)
            {
                foreach (Character charWord in value.CharList)
                {
                    // A character gets a new box at its top-left corner unless it overlaps a box
                    // already made; for example, with width 30, characters at x=10 and x=25 on the
                    // same line give one box at x=10.
                    var item = recList.Where(item1 =>
                    ((charWord.Left < item1.Right) &&
                                (charWord.Right > item1.Left) &&
                                (charWord.Top < item1.Bottom) &&
                                (charWord.Bottom > item1.Top)));
                    if (item == null || item.Count() == 0)
                    {
                        var rect = new System.Windows.Rect(charWord.Left, charWord.Top, width, height);
                        recList.Add(rect);
                    }
                }
            }

            // Positions stay in the coordinates of the input words; the caller shifts them to the
            // page.
            return recList;
        }

        /// <summary>
        /// 根据识别到的字符串,按照宽高生成对应位置
        /// </summary>
        /// <param name="result"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        private List<System.Windows.Rect> SupposeWordList(List<Word> result, double width, double height)
        {
            if (result == null || result.Count == 0)
            {
               return null;
            }

           
            // The boxes are first built at double scale, because the input words come from a
            // doubled image.
            List<System.Windows.Rect> recList = new List<System.Windows.Rect>();
            foreach (var value in result)
            {
                foreach (Character charWord in value.CharList)
                {
                    // A character that overlaps any box already made is skipped, so each mark
                    // yields one box, placed at its first character.
                    var item = recList.Where(item1 =>
                    ((charWord.Left < item1.Right) &&
                                (charWord.Right > item1.Left) &&
                                (charWord.Top < item1.Bottom) &&
                                (charWord.Bottom > item1.Top)));
                    if (item == null || item.Count() == 0)
                    {
                        var rect = new System.Windows.Rect(charWord.Left, charWord.Top, width * 2, height * 2);//人为2代放大了
                        recList.Add(rect);
                    }
                }
            }
            List<System.Windows.Rect> recListRes = new List<System.Windows.Rect>();
            foreach (var value in recList)
            {
                // Positions are halved to page scale and sizes set to the template. The division
                // is in floating point, so a character at doubled (205,400) with a 25 by 20
                // template gives (102.5,200,25,20).
                var rect = new System.Windows.Rect(value.X / 2, value.Y / 2, width, height);
                recListRes.Add(rect);
            }
            return recListRes;

        }


        /// <summary>
        /// 手工识别中判断选项个数
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public int GetColums(List<Word> source)
        {
            // Null gives 0, which callers treat as a shape they can't use.
            if (source == null) return 0;
            List<Word> temp = new List<Word>();
            // The topmost word is the reference; every word that overlaps its vertical span is
            // counted as part of the first row.
            var list = source.OrderBy(item => item.Top);
            if (list != null && list.Count() != 0)
            {
                Word refWord = list.ElementAt(0);
                var result = list.Where(item => (item.Top < refWord.Bottom) &&
                                                (item.Bottom > refWord.Top));
                if (result != null && result.Count() != 0)
                {
                    return result.Count();
                }
                else return 0;
            }
            return 0;
        }

        /// <summary>
        /// 将识别的结果按行列排序
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public List<Word> Sort(List<Word> source, int row, int colum)
        {
            // Words are ordered by Top and cut into slices of colum words, each sorted by Left.
            // row times colum must not exceed the word count, or ElementAt throws; an empty source
            // gives null.
            List<Word> res = new List<Word>();
            var list = source.OrderBy(item => item.Top);
            if (list != null && list.Count() != 0)
            {
                for (int i = 0; i < row; i++)
                {
                    List<Word> resTemp = new List<Word>();
                    for (int j = 0; j < colum; j++)
                    {
                        resTemp.Add(list.ElementAt(j + i * colum));
                    }
                    var resTempOrigin = resTemp.OrderBy(itemTemp => itemTemp.Left);
                    res.AddRange(resTempOrigin);
                }
                return res;
            }
            else return null;

        }

        /// <summary>
        /// 切割处理手工模式处理的分数值所在行
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public List<Word> ParseList(List<Word> source)
        {

            // Words of up to three characters pass through unchanged; longer ones are split into
            // consecutive groups of three, the last possibly shorter. For example, 7 characters
            // give groups of 3, 3 and 1.
            List<Word> res = new List<Word>();
            foreach (var item in source)
            {
                if (item.CharList.Count <= 3)
                {
                    res.Add(item);
                }
                else
                {
                    // (Count + 2) / 3 rounds up, giving one piece for each started group of three.
                    for (int i = 0; i < ((item.CharList.Count + 2) / 3); i++)
                    {
                        Word word = new Word();
                        word.CharList = new List<Character>();
                        // The extreme starting values let the first character of the group set all
                        // four bounds.
                        int top = int.MaxValue;
                        int bottom = 0;
                        int left = int.MaxValue;
                        int right = 0;
                        for (int j = 0; j < 3 && j + i * 3 < item.CharList.Count; j++)
                        {
                            if (item.CharList[j + i * 3].Top < top) top = item.CharList[j + i * 3].Top;
                            if (item.CharList[j + i * 3].Bottom > bottom) bottom = item.CharList[j + i * 3].Bottom;
                            if (item.CharList[j + i * 3].Left < left) left = item.CharList[j + i * 3].Left;
                            if (item.CharList[j + i * 3].Right > right) right = item.CharList[j + i * 3].Right;
                            word.CharList.Add(item.CharList[j + i * 3]);
                        }
                        word.Top = top;
                        word.Bottom = bottom;
                        word.Left = left;
                        word.Right = right;
                        res.Add(word);
                    }
                }
            }
            return res;


        }
        #endregion
    }

}
