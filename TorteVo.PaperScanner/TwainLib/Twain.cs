/*
 * Drives one scanner through the TWAIN data source manager in twain_32.dll. Init opens the manager
 * and picks the default source; Acquire opens and enables the source. The caller then feeds every
 * window message to PassMessage and, on TransferReady, calls TransferPictures or
 * AutoTransferPictures, which pull native DIBs and save them as BMP files in the temp folder.
 * CloseSrc and Finish undo these steps in reverse. Three flags record manager open, source open
 * and source enabled, so teardown only undoes what was done, and each opening call first closes
 * what was open.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using TorteVo.PaperScanner.ViewModel;

namespace TwainLib
{
    /// <summary>
    /// 扫描仪驱动类：通过TWAIN数据源管理器(twain_32.dll)打开扫描仪、设置能力、启动扫描并以本地方式传输图片。
    /// Every call must run on the thread of the window whose handle Init received, because the
    /// source posts its events to that window.
    /// </summary>
    public class Twain
    {
        /// <summary>
        /// Window handle from Init; the manager is opened and closed with it, and the source's own
        /// window is parented to it.
        /// </summary>
        private IntPtr hwnd;
        private TwIdentity appid;
        /// <summary>
        /// Identity of the chosen source, filled by the manager on GetDefault or UserSelect; a null
        /// or empty ProductName means no source is known.
        /// </summary>
        private TwIdentity srcds;
        /// <summary>
        /// Event record handed to the source; its EventPtr points at unmanaged memory for one
        /// WINMSG, allocated once in the constructor and freed in the finalizer.
        /// </summary>
        private TwEvent evtmsg;
        private WINMSG winmsg;
        private bool dsmOpen;
        private bool srcOpen;
        private bool srcEnabled;
        /// <summary>
        /// Static, so names stay distinct across instances even within one clock tick.
        /// </summary>
        private static int fileCount;

        public Twain()
        {
            appid = new TwIdentity();
            appid.Version.MajorNum = 1;
            appid.Version.Language = 13;
            appid.Version.Country = 1;
            appid.Version.Info = "TorteVo";
            appid.ProtocolMajor = 1;
            appid.ProtocolMinor = 9;
            appid.SupportedGroups = (int)(TwDG.Image | TwDG.Control);
            appid.Manufacturer = "TorteVo";
            appid.ProductFamily = "TorteVo";
            appid.ProductName = "TorteVo";
            srcds = new TwIdentity();
            evtmsg.EventPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINMSG)));
        }

        ~Twain()
        {
            Marshal.FreeHGlobal(evtmsg.EventPtr);
        }

        /// <summary>
        /// 显示器位深(每像素位数 × 位面数)
        /// </summary>
        public static int ScreenBitDepth
        {
            get
            {
                IntPtr screenDC = CreateDC("DISPLAY", null, null, IntPtr.Zero);
                int bitDepth = GetDeviceCaps(screenDC, 12) * GetDeviceCaps(screenDC, 14);
                DeleteDC(screenDC);
                return bitDepth;
            }
        }

        /// <summary>
        /// 打开数据源管理器，并取得默认扫描仪
        /// </summary>
        public void Init(IntPtr hwndp)
        {
            // Finish closes any earlier manager and source first, so Init can be called again.
            Finish();
            hwnd = hwndp;
            // On failure dsmOpen stays false, and the later calls return early or report false.
            TwRC rc = DSMparent(appid, IntPtr.Zero, (int)TwDG.Control, TwDAT.Parent, TwMSG.OpenDSM, ref hwndp);
            if (rc != TwRC.Success)
            {
                return;
            }
            dsmOpen = true;
            // With no default source ProductName is cleared, so CheckConnect reports no
            // connection.
            rc = DSMident(appid, IntPtr.Zero, (int)TwDG.Control, TwDAT.Identity, TwMSG.GetDefault, srcds);
            if (rc != TwRC.Success)
            {
                srcds.ProductName = null;
            }
        }

        /// <summary>
        /// 检查扫描仪能否打开；之后扫描仪回到关闭状态，可以再调用Acquire
        /// </summary>
        public bool CheckConnect()
        {
            if (!dsmOpen || string.IsNullOrEmpty(srcds.ProductName))
            {
                return false;
            }
            // The source is closed first so the probe starts from the closed state.
            CloseSrc();
            if (DSMident(appid, IntPtr.Zero, (int)TwDG.Control, TwDAT.Identity, TwMSG.OpenDS, srcds) != TwRC.Success)
            {
                return false;
            }
            // Closed at once and srcOpen is never set, so the probe leaves no state behind.
            DSMident(appid, IntPtr.Zero, (int)TwDG.Control, TwDAT.Identity, TwMSG.CloseDS, srcds);
            return true;
        }

        /// <summary>
        /// 打开数据源管理器的扫描仪选择对话框
        /// </summary>
        public void Select()
        {
            CloseSrc();
            if (dsmOpen)
            {
                // The manager writes the user's choice into srcds, which Acquire and CheckConnect
                // then use.
                DSMident(appid, IntPtr.Zero, (int)TwDG.Control, TwDAT.Identity, TwMSG.UserSelect, srcds);
            }
        }

        /// <summary>
        /// 打开扫描仪并开始扫描
        /// </summary>
        /// <param name="showUI">1 shows the scanner's own settings window</param>
        /// <param name="pixelType">TWAIN pixel type: 0 black and white, 1 grey, 2 colour</param>
        /// <param name="vm">given for sheet scanning: the document feeder is turned on</param>
        public void Acquire(int showUI, int pixelType, PaperScanViewModel vm = null)
        {
            CloseSrc();
            if (!dsmOpen)
            {
                return;
            }
            if (DSMident(appid, IntPtr.Zero, (int)TwDG.Control, TwDAT.Identity, TwMSG.OpenDS, srcds) != TwRC.Success)
            {
                return;
            }
            // Set before the capabilities and enabling, so a failed enable still lets CloseSrc
            // close the source.
            srcOpen = true;

            // A source that lacks a capability keeps its own setting, so the results are not
            // checked.
            SetCapability(TwCap.XferCount, -1, TwType.Int16);
            SetCapability(TwCap.IPixelType, pixelType, TwType.UInt16);
            // Feeder and auto-feed are asked for only in sheet scanning, so the source pulls pages
            // from the document feeder one after another.
            if (vm != null)
            {
                SetCapability(TwCap.CAP_FEEDERENABLED, 1, TwType.Bool);
                SetCapability(TwCap.CAP_AUTOFEED, 1, TwType.Bool);
            }

            TwUserInterface guif = new TwUserInterface();
            guif.ShowUI = (short)showUI;
            // ModalUI asks for a modal settings window when ShowUI is 1; with ShowUI 0 the source
            // scans without showing one.
            guif.ModalUI = 1;
            guif.ParentHand = hwnd;
            // If enabling fails, the source is closed again and srcEnabled stays false.
            if (DSuserif(appid, srcds, (int)TwDG.Control, TwDAT.UserInterface, TwMSG.EnableDS, guif) != TwRC.Success)
            {
                CloseSrc();
                return;
            }
            srcEnabled = true;
        }

        /// <summary>
        /// 把窗口消息交给扫描仪，返回其中的扫描仪事件
        /// </summary>
        public TwainCommand PassMessage(ref Message m)
        {
            // With no open source, every message is ordinary window traffic.
            if (!srcOpen)
            {
                return TwainCommand.Not;
            }
            // GetMessagePos packs x in the low and y in the high 16 bits; the short casts keep
            // them signed, so negative coordinates on extra monitors survive.
            int pos = GetMessagePos();
            winmsg.hwnd = m.HWnd;
            winmsg.message = m.Msg;
            winmsg.wParam = m.WParam;
            winmsg.lParam = m.LParam;
            winmsg.time = GetMessageTime();
            winmsg.x = (short)pos;
            winmsg.y = (short)(pos >> 16);
            // The source reads the message through EventPtr, so the struct is copied there;
            // Message is zeroed so an old reply is not read as a new event.
            Marshal.StructureToPtr(winmsg, evtmsg.EventPtr, false);
            evtmsg.Message = 0;

            TwRC rc = DSevent(appid, srcds, (int)TwDG.Control, TwDAT.Event, TwMSG.ProcessEvent, ref evtmsg);
            // Any other code means the message belonged to the source; evtmsg.Message then tells
            // which event it raised, and Null means none.
            if (rc == TwRC.NotDSEvent)
            {
                return TwainCommand.Not;
            }
            switch ((TwMSG)evtmsg.Message)
            {
                case TwMSG.XFerReady:
                    return TwainCommand.TransferReady;
                case TwMSG.CloseDSReq:
                    return TwainCommand.CloseRequest;
                case TwMSG.CloseDSOK:
                    return TwainCommand.CloseOk;
                case TwMSG.DeviceEvent:
                    return TwainCommand.DeviceEvent;
                default:
                    return TwainCommand.Null;
            }
        }

        /// <summary>
        /// 关闭扫描仪
        /// </summary>
        public void CloseSrc()
        {
            // The TWAIN states are left in reverse order: pending images are dropped and the
            // source disabled before it is closed.
            if (srcEnabled)
            {
                DSpxfer(appid, srcds, (int)TwDG.Control, TwDAT.PendingXfers, TwMSG.Reset, new TwPendingXfers());
                TwUserInterface guif = new TwUserInterface();
                DSuserif(appid, srcds, (int)TwDG.Control, TwDAT.UserInterface, TwMSG.DisableDS, guif);
                srcEnabled = false;
            }
            if (srcOpen)
            {
                DSMident(appid, IntPtr.Zero, (int)TwDG.Control, TwDAT.Identity, TwMSG.CloseDS, srcds);
                srcOpen = false;
            }
        }

        /// <summary>
        /// 传输扫描仪中所有待传的图片，每张存为一个BMP文件
        /// </summary>
        /// <returns>the files, in scanning order</returns>
        public ArrayList TransferPictures()
        {
            // pending starts at 1 only to enter the loop. The loop ends when the source reports
            // none left or a transfer fails, and the files saved so far are still returned. E.g.
            // three pages give counts 2, 1, 0 and three files.
            ArrayList pics = new ArrayList();
            int pending = 1;
            while (pending != 0)
            {
                string file = TransferPicture(out pending);
                if (file == null)
                {
                    break;
                }
                pics.Add(file);
            }
            return pics;
        }

        /// <summary>
        /// 传输一张答题卡的正反两面，每面存为一个BMP文件
        /// </summary>
        /// <returns>true when both sides came</returns>
        public bool AutoTransferPictures(out string filePath1, out string filePath2)
        {
            int pending;
            // A failed transfer gives null, turned into "" here. The back is tried only when the
            // face came and more are pending; e.g. face saved with pending 0 returns false, with
            // only filePath1 set.
            filePath1 = TransferPicture(out pending) ?? "";
            filePath2 = "";
            if (filePath1 != "" && pending != 0)
            {
                filePath2 = TransferPicture(out pending) ?? "";
            }
            return filePath2 != "";
        }

        /// <summary>
        /// 关闭扫描仪和数据源管理器
        /// </summary>
        public void Finish()
        {
            CloseSrc();
            if (dsmOpen)
            {
                DSMparent(appid, IntPtr.Zero, (int)TwDG.Control, TwDAT.Parent, TwMSG.CloseDSM, ref hwnd);
                dsmOpen = false;
            }
        }

        /// <summary>
        /// Takes one image by native transfer and writes it as a BMP file: the DIB the source hands
        /// over only lacks the 14-byte file header.
        /// </summary>
        private string TransferPicture(out int pending)
        {
            // pending stays 0 on every failure path, so the callers' loops stop.
            pending = 0;
            if (!srcEnabled)
            {
                return null;
            }
            IntPtr hbitmap = IntPtr.Zero;
            // Only XferDone counts as success; anything else returns null.
            if (DSixfer(appid, srcds, (int)TwDG.Image, TwDAT.ImageNativeXfer, TwMSG.Get, ref hbitmap) != TwRC.XferDone)
            {
                return null;
            }
            TwPendingXfers pxfr = new TwPendingXfers();
            // EndXfer acknowledges the image and returns how many remain; any non-zero count,
            // including the TWAIN value -1 for unknown, makes the callers continue.
            DSpxfer(appid, srcds, (int)TwDG.Control, TwDAT.PendingXfers, TwMSG.EndXfer, pxfr);
            pending = pxfr.Count;

            // The handle is a global memory block holding the DIB; it is copied whole, then
            // unlocked and freed here, because after a native transfer the application owns it.
            IntPtr dibPtr = GlobalLock(hbitmap);
            byte[] dib = new byte[(int)GlobalSize(hbitmap)];
            Marshal.Copy(dibPtr, dib, 0, dib.Length);
            GlobalUnlock(hbitmap);
            GlobalFree(hbitmap);

            // BITMAPINFOHEADER fields: header size at offset 0, biBitCount at 14, biCompression at
            // 16, biClrUsed at 32.
            int headerSize = BitConverter.ToInt32(dib, 0);
            int bitCount = BitConverter.ToInt16(dib, 14);
            int colorsUsed = BitConverter.ToInt32(dib, 32);
            // A zero biClrUsed means a full table up to 8 bits and none above; e.g. 8-bit gives
            // 256 entries, 24-bit gives 0.
            int colors = colorsUsed != 0 ? colorsUsed : (bitCount <= 8 ? 1 << bitCount : 0);
            // Compression 3 (BI_BITFIELDS) with a 40-byte header puts three 4-byte colour masks
            // after the header; larger headers hold the masks inside.
            int masks = (BitConverter.ToInt32(dib, 16) == 3 && headerSize == 40) ? 12 : 0;

            // Ticks plus the shared counter keep names unique; the files stay in the temp folder
            // until the caller deletes them.
            string file = Path.Combine(Path.GetTempPath(), "TorteVoScan_" + DateTime.Now.Ticks + "_" + (++fileCount) + ".bmp");
            using (BinaryWriter writer = new BinaryWriter(File.Create(file)))
            {
                writer.Write((byte)'B');
                writer.Write((byte)'M');
                // bfSize covers this header and the whole DIB; the next Write(0) fills both 2-byte
                // reserved fields with one int.
                writer.Write(14 + dib.Length);
                writer.Write(0);
                // bfOffBits, where the pixels start. E.g. 8-bit grey with a 40-byte header: 14 +
                // 40 + 0 + 256 × 4 = 1078; 24-bit: 14 + 40 = 54.
                writer.Write(14 + headerSize + masks + colors * 4);
                writer.Write(dib);
            }
            return file;
        }

        /// <summary>
        /// Builds a one-value capability container, sends it to the open source and frees it; the
        /// result code is ignored.
        /// </summary>
        private void SetCapability(TwCap cap, int value, TwType type)
        {
            TwCapability capability = new TwCapability(cap, value, type);
            DScap(appid, srcds, (int)TwDG.Control, TwDAT.Capability, TwMSG.Set, capability);
            capability.Free();
        }

        #region 外部函数

        /// <summary>
        /// Every DSM_Entry import binds the same manager entry point and differs only in the type
        /// of its last argument; the first two pass IntPtr.Zero as destination to address the
        /// manager itself, the others address the source.
        /// </summary>
        [DllImport("twain_32.dll", EntryPoint = "DSM_Entry")]
        private static extern TwRC DSMparent([In, Out] TwIdentity origin, IntPtr zeroptr, int dg, TwDAT dat, TwMSG msg, ref IntPtr refptr);

        [DllImport("twain_32.dll", EntryPoint = "DSM_Entry")]
        private static extern TwRC DSMident([In, Out] TwIdentity origin, IntPtr zeroptr, int dg, TwDAT dat, TwMSG msg, [In, Out] TwIdentity idds);

        [DllImport("twain_32.dll", EntryPoint = "DSM_Entry")]
        private static extern TwRC DSuserif([In, Out] TwIdentity origin, [In, Out] TwIdentity dest, int dg, TwDAT dat, TwMSG msg, TwUserInterface guif);

        [DllImport("twain_32.dll", EntryPoint = "DSM_Entry")]
        private static extern TwRC DSevent([In, Out] TwIdentity origin, [In, Out] TwIdentity dest, int dg, TwDAT dat, TwMSG msg, ref TwEvent evt);

        [DllImport("twain_32.dll", EntryPoint = "DSM_Entry")]
        private static extern TwRC DScap([In, Out] TwIdentity origin, [In, Out] TwIdentity dest, int dg, TwDAT dat, TwMSG msg, [In, Out] TwCapability capa);

        [DllImport("twain_32.dll", EntryPoint = "DSM_Entry")]
        private static extern TwRC DSixfer([In, Out] TwIdentity origin, [In, Out] TwIdentity dest, int dg, TwDAT dat, TwMSG msg, ref IntPtr hbitmap);

        [DllImport("twain_32.dll", EntryPoint = "DSM_Entry")]
        private static extern TwRC DSpxfer([In, Out] TwIdentity origin, [In, Out] TwIdentity dest, int dg, TwDAT dat, TwMSG msg, [In, Out] TwPendingXfers pxfr);

        [DllImport("kernel32.dll")]
        internal static extern IntPtr GlobalAlloc(int flags, int size);

        [DllImport("kernel32.dll")]
        internal static extern IntPtr GlobalLock(IntPtr handle);

        [DllImport("kernel32.dll")]
        internal static extern bool GlobalUnlock(IntPtr handle);

        [DllImport("kernel32.dll")]
        internal static extern IntPtr GlobalFree(IntPtr handle);

        [DllImport("kernel32.dll")]
        private static extern UIntPtr GlobalSize(IntPtr handle);

        [DllImport("user32.dll")]
        private static extern int GetMessagePos();

        [DllImport("user32.dll")]
        private static extern int GetMessageTime();

        [DllImport("gdi32.dll")]
        private static extern IntPtr CreateDC(string driver, string device, string output, IntPtr initData);

        [DllImport("gdi32.dll")]
        private static extern bool DeleteDC(IntPtr hdc);

        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(IntPtr hdc, int index);

        #endregion
    }
}
