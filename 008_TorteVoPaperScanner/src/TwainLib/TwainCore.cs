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
    }}
