using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace TwainLib
{
    /// <summary>
    /// TWAIN data group: document image, control or both. DOC, DSM CTRL or DSM DOC. 
    /// </summary>
    [Flags]
    internal enum TwDG : short
    {
        /// <summary>
        /// The enum is marked Flags so groups can be combined, for example Control|Image gives 3.
        /// </summary>
        Control = 0x0001,
        Image = 0x0002,
        Audio = 0x0004
    }

    /// <summary>
    /// TWAIN container type: Array of Type, Enumeration of Type or Range of Type, see TW_ARRAY, TW_ENUMERATION or TW_RANGE for more information on each container type.
    /// </summary>
    internal enum TwOn : short
    {
        /// <summary>
        /// A Container of Type: TW_ARRAY. 
        /// </summary>
        Array = 0x0003,
        /// <summary>
        /// A Container of Type: TW_ENUMERATION. 
        /// </summary>
        Enum = 0x0004,
        /// <summary>
        /// A Container of Type: TW_ONEVALUE. 
        /// </summary>
        One = 0x0005,
        /// <summary>
        /// A Container of Type: TW_RANGE. 
        /// </summary>
        Range = 0x0006,
        /// <summary>
        /// A value of -1 fits in the short underlying type. It lies outside the container codes 3
        /// to 6.
        /// </summary>
        DontCare = -1
    }

    /// <summary>
    /// TWAIN capability identifier.
    /// </summary>
    internal enum TwCap : short
    {
        /// <summary>Supported transfer count: The number of images to be transferred when doing a multi transfer. (Default is 1).</summary>
        XferCount = 0x0001,
        /// <summary>
        /// Capability IDs are fixed by the TWAIN standard. They are passed to the data source as
        /// they are, so the values must not change.
        /// </summary>
        ICompression = 0x0100,
        /// <summary>Pixel type attribute: Type of pixel data. (Default is BW).</summary>
        IPixelType = 0x0101,
        /// <summary>Unit of measure attribute: Unit of measurement for all linear values, ie non-pixel, resolution is always in DPI. (Default is inches).</summary>
        IUnits = 0x0102,
        /// <summary>Transfer mechanism attribute: Supported methods of transferring image data to the application.(Default is memory).
        ///              This cap is specially not supported in WIA2.0.
        /// </summary>
        IXferMech = 0x0103,

        /// <summary>Indicates whether ADF is loaded. </summary>
        CAP_AUTOFEED = 0x1007,
        /// <summary>Is automatic capture supported? </summary>
        CAP_AUTOSCAN = 0x1010,
        /// <summary>Is ADF supported? </summary>
        CAP_FEEDERENABLED = 0x1002
    }

    /// <summary>
    /// Pack=2 matches the 2-byte structure packing TWAIN expects. Changing it shifts Message and
    /// breaks marshaling.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    internal struct TwEvent
    {
        public IntPtr EventPtr;
        public short Message;
    }

    /// <summary>
    /// This enum is public, unlike the other TWAIN types here, so callers outside the assembly can
    /// act on the result. Not (-1) is kept distinct from Null (0).
    /// </summary>
    public enum TwainCommand
    {
        Not = -1,
        Null = 0,
        TransferReady = 1,
        CloseRequest = 2,
        CloseOk = 3,
        DeviceEvent = 4
    }

    /// <summary>TWAIN data argument type (DAT_*).</summary>
    internal enum TwDAT : short
    {
        Capability = 0x0001,
        Event = 0x0002,
        Identity = 0x0003,
        Parent = 0x0004,
        PendingXfers = 0x0005,
        UserInterface = 0x0009,
        ImageNativeXfer = 0x0104
    }

    /// <summary>TWAIN message (MSG_*).</summary>
    internal enum TwMSG : short
    {
        Get = 0x0001,
        GetDefault = 0x0003,
        Set = 0x0006,
        Reset = 0x0007,
        XFerReady = 0x0101,
        CloseDSReq = 0x0102,
        CloseDSOK = 0x0103,
        DeviceEvent = 0x0104,
        OpenDSM = 0x0301,
        CloseDSM = 0x0302,
        OpenDS = 0x0401,
        CloseDS = 0x0402,
        UserSelect = 0x0403,
        DisableDS = 0x0501,
        EnableDS = 0x0502,
        ProcessEvent = 0x0601,
        EndXfer = 0x0701
    }

    /// <summary>TWAIN return code (TWRC_*).</summary>
    internal enum TwRC : short
    {
        Success = 0x0000,
        Failure = 0x0001,
        CheckStatus = 0x0002,
        Cancel = 0x0003,
        DSEvent = 0x0004,
        NotDSEvent = 0x0005,
        XferDone = 0x0006,
        EndOfList = 0x0007
    }

    /// <summary>TWAIN item type of a capability value (TWTY_*).</summary>
    internal enum TwType : short
    {
        Int16 = 0x0001,
        UInt16 = 0x0004,
        Bool = 0x0006
    }

    [StructLayout(LayoutKind.Sequential, Pack = 2, CharSet = CharSet.Ansi)]
    internal class TwIdentity
    {
        public int Id;
        public TwVersion Version;
        public short ProtocolMajor;
        public short ProtocolMinor;
        public int SupportedGroups;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 34)]
        public string Manufacturer;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 34)]
        public string ProductFamily;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 34)]
        public string ProductName;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 2, CharSet = CharSet.Ansi)]
    internal struct TwVersion
    {
        public short MajorNum;
        public short MinorNum;
        public short Language;
        public short Country;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 34)]
        public string Info;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    internal class TwUserInterface
    {
        public short ShowUI;
        public short ModalUI;
        public IntPtr ParentHand;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    internal class TwPendingXfers
    {
        public short Count;
        public int EOJ;
    }

    /// <summary>
    /// TW_CAPABILITY holding a TW_ONEVALUE container in global memory: the value travels as the
    /// item type followed by a 32-bit item.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    internal class TwCapability
    {
        public short Cap;
        public short ConType;
        public IntPtr Handle;

        public TwCapability(TwCap cap, int value, TwType type)
        {
            Cap = (short)cap;
            ConType = (short)TwOn.One;
            Handle = Twain.GlobalAlloc(0x42, 6);
            IntPtr pv = Twain.GlobalLock(Handle);
            Marshal.WriteInt16(pv, 0, (short)type);
            Marshal.WriteInt32(pv, 2, value);
            Twain.GlobalUnlock(Handle);
        }

        public void Free()
        {
            Twain.GlobalFree(Handle);
        }
    }

    /// <summary>Windows MSG, handed to the source through TW_EVENT.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct WINMSG
    {
        public IntPtr hwnd;
        public int message;
        public IntPtr wParam;
        public IntPtr lParam;
        public int time;
        public int x;
        public int y;
    }
}
