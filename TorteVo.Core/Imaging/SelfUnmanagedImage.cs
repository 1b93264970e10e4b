using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using TorteVo.Core.Config;
// ReSharper disable once CheckNamespace


#pragma warning disable 659
namespace TorteVo.Core.Imaging
{
    /// <summary>
    /// Represents unmanaged image in memory.
    /// </summary>
    /// <remarks>The class is used to represent unmanaged image, which was locked from <see cref="Bitmap"/>
    /// class using <b>LockBits</b> method (<see cref="Bitmap.LockBits(Rectangle, ImageLockMode, PixelFormat)"/>).
    /// </remarks>
    /// 
    public class SelfUnmanagedImage : IDisposable
    {
        private bool mustBeDisposed = false;
        private IntPtr imageData;
        private int width;
        private int height;
        private int stride;
        private PixelFormat pixelFormat;

        /// <summary>
        /// Pointer to image data in memory.
        /// </summary>
        /// 
        public IntPtr ImageData
        {
            get { return imageData; }
        }

        /// <summary>
        /// Image width in pixels.
        /// </summary>
        /// 
        public int Width
        {
            get { return width; }
        }

        /// <summary>
        /// Image height in pixels.
        /// </summary>
        /// 
        public int Height
        {
            get { return height; }
        }


        /// <summary>
        /// Image stride (line size) in bytes.
        /// </summary>
        /// 
        public int Stride
        {
            get { return stride; }
        }

        /// <summary>
        /// Image pixel format.
        /// </summary>
        /// 
        public PixelFormat PixelFormat
        {
            get { return pixelFormat; }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="SelfUnmanagedImage"/> class.
        /// </summary>
        /// <param name="imageData">Pointer to unmanaged image memory.</param>
        /// <param name="width">Image width in pixels.</param>
        /// <param name="height">Image height in pixels.</param>
        /// <param name="stride">Image stride (line size) in bytes.</param>
        /// <param name="pixelFormat">Image pixel format.</param>
        /// <remarks>The <b>New</b> instance is initialized using specified values, but does not
        /// copy image data from the specified pointer. Instead it substitutes pointer
        /// to image data with the <b>imageData</b> value.
        /// </remarks>
        /// 
        public SelfUnmanagedImage(IntPtr imageData, int width, int height, int stride, PixelFormat pixelFormat)
        {
            // No pixels are copied; the pointer has to stay valid for as long as this instance is
            // used.
            this.imageData = imageData;
            this.width = width;
            this.height = height;
            this.stride = stride;
            this.pixelFormat = pixelFormat;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SelfUnmanagedImage"/> class.
        /// </summary>
        /// <param name="bitmapData">Locked bitmap data.</param>
        /// <remarks>The <b>New</b> instance is initialized using values from the specified
        /// <see cref="BitmapData"/> instance, which should be locked from an
        /// instance of <see cref="Bitmap"/> class using
        /// <see cref="Bitmap.LockBits(Rectangle, ImageLockMode, PixelFormat)"/>
        /// method.
        /// </remarks>
        /// 
        public SelfUnmanagedImage(BitmapData bitmapData)
        {
            // Scan0 is only valid until the bitmap is unlocked, so this instance must not outlive
            // UnlockBits.
            this.imageData = bitmapData.Scan0;
            this.width = bitmapData.Width;
            this.height = bitmapData.Height;
            this.stride = bitmapData.Stride;
            this.pixelFormat = bitmapData.PixelFormat;
        }

        /// <summary>
        /// <see cref="SelfUnmanagedImage"/> class destructor.
        /// </summary>
        /// 
        ~SelfUnmanagedImage()
        {
            Dispose(false);
        }

        /// <summary>
        /// Dispose the object.
        /// </summary>
        /// 
        public void Dispose()
        {
            Dispose(true);
            // remove me from the Finalization queue 
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose the object.
        /// </summary>
        /// <param name="disposing">Indicates if disposing was initiated manually.</param>
        /// 
        protected virtual void Dispose(bool disposing)
        {
            // Memory is released only when this instance owns it; with mustBeDisposed false the
            // buffer belongs to the caller and Dispose leaves it alone.
            if ((mustBeDisposed) && (imageData != IntPtr.Zero))
            {
                Marshal.FreeHGlobal(imageData);
                // The pressure removed is the full buffer size, stride times height, padding
                // included.
                GC.RemoveMemoryPressure(stride * height);
                // Clearing the pointer makes a second Dispose, or the finalizer after Dispose, a
                // no-op.
                imageData = IntPtr.Zero;
            }
        }

        // ********************************************************* 
        // This part is for processing of the image
        // *********************************************************
        /// <param name="invert"> if true, 彩到黑(正常二值图)；若false,彩到白(形态学高帽变换)</param>
        public static Bitmap ConvertToGray(Bitmap bm,bool invert = true,bool harder = false)
        {
            return RgbToGrayScale(bm, invert:invert, harder: harder);
        }

        public static Bitmap ConvertToGray(Bitmap bm,int redThreshold,int greenThreshold,int blueThreshold)
        {
            return RgbToGrayScale(bm, redThreshold, greenThreshold, blueThreshold);
        }

        public static Bitmap RgbToGrayScale(Bitmap original,bool invert,bool harder)
        {
            // A null bitmap yields null rather than an exception.
            if (original != null)
            {
                Rectangle srcRect=new Rectangle(0,0,original.Width,original.Height);
                // Locking as Format24bppRgb gives 3 bytes per pixel in blue, green, red order
                // whatever the source format, which is why index is blue, index + 1 green and
                // index + 2 red.
                BitmapData srcData = original.LockBits(srcRect,ImageLockMode.ReadOnly,PixelFormat.Format24bppRgb);
                int width = srcData.Width, height = srcData.Height;
                int stride = srcData.Stride;
                // Padding bytes at the end of each source row, skipped after every row. For
                // example, width 5 gives 15 bytes of pixels; the stride is rounded up to a
                // multiple of 4, so 16, and offset is 1.
                int offset = stride - width*3;
                IntPtr buffer = srcData.Scan0;
                int length = stride*height;
                int index = 0, resultIndex = 0;
                var imgBytesArr = new byte[length];
                Marshal.Copy(buffer,imgBytesArr,0,length);

                // The result is tightly packed with no row padding; BuildGrayBitmap adds the
                // padding the 8-bit bitmap needs.
                var resultBytesArr = new byte[width*height];
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        // invert is checked first, so harder only has effect when invert is false.
                        if(invert)
                        {
                            // A pixel ends as 255 only if blue, green and red are all at or below
                            // their thresholds; any brighter channel makes it 0.
                            resultBytesArr[resultIndex] = (byte)(imgBytesArr[index] > MainConstantConfig.BlueThreshold ? 0 : 255);
                            resultBytesArr[resultIndex] = (byte)(imgBytesArr[index + 1] <= MainConstantConfig.GreenThreshold ? resultBytesArr[resultIndex] : 0);
                            resultBytesArr[resultIndex] = (byte)(imgBytesArr[index + 2] <= MainConstantConfig.RedThreshold ? resultBytesArr[resultIndex] : 0);
                        }
                        else if(harder)
                        {
                            // Here the rule is reversed: 255 only if all three channels are above
                            // their thresholds, otherwise 0.
                            resultBytesArr[resultIndex] = (byte)(imgBytesArr[index] > MainConstantConfig.HardBlueThreshold ? 255 : 0);
                            resultBytesArr[resultIndex] = (byte)(imgBytesArr[index + 1] <= MainConstantConfig.HardGreenThreshold ? 0 : resultBytesArr[resultIndex]);
                            resultBytesArr[resultIndex] = (byte)(imgBytesArr[index + 2] <= MainConstantConfig.HardRedThreshold ? 0 : resultBytesArr[resultIndex]);
                        }
                        else
                        {
                            resultBytesArr[resultIndex] = (byte)(imgBytesArr[index] > MainConstantConfig.BlueThreshold ? 255 : 0);
                            resultBytesArr[resultIndex] = (byte)(imgBytesArr[index + 1] <= MainConstantConfig.GreenThreshold ? 0 : resultBytesArr[resultIndex]);
                            resultBytesArr[resultIndex] = (byte)(imgBytesArr[index + 2] <= MainConstantConfig.RedThreshold ? 0 : resultBytesArr[resultIndex]);
                        }
                        index += 3;
                        resultIndex++;
                    }
                    index += offset;
                }
                Marshal.Copy(imgBytesArr, 0, buffer, length);
                // The source must be unlocked before it can be locked or drawn again.
                original.UnlockBits(srcData);
                return BuildGrayBitmap(resultBytesArr, width, height);
            }
            return null;
        }
        //设置自定义阈值
        public static Bitmap RgbToGrayScale(Bitmap original, int redThreshold, int greenThreshold, int blueThreshold)
        {
            if (original != null)
            {
                var srcRectangle = new Rectangle(0, 0, original.Width, original.Height);
                var srcData = original.LockBits(srcRectangle, ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                var width = srcData.Width;
                var height = srcData.Height;

                var stride = srcData.Stride;
                var offset = stride - width * 3;
                var buffer = srcData.Scan0;
                var length = stride * height;
                var index = 0;
                var resultIndex = 0;
                var imgBytesArr = new byte[length];
                Marshal.Copy(buffer, imgBytesArr, 0, length);

                var resultBytesArr = new byte[width * height];
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        // Same rule as the invert path, but with the caller's thresholds: 255 only
                        // when every channel is at or below its threshold.
                        resultBytesArr[resultIndex] = (byte)(imgBytesArr[index] > blueThreshold ? 0 : 255);
                        resultBytesArr[resultIndex] = (byte)(imgBytesArr[index + 1] <= greenThreshold ? resultBytesArr[resultIndex] : 0);
                        resultBytesArr[resultIndex] = (byte)(imgBytesArr[index + 2] <= redThreshold ? resultBytesArr[resultIndex] : 0);
                        index += 3;
                        resultIndex++;
                    }
                    index += offset;
                }
                Marshal.Copy(imgBytesArr, 0, buffer, length);
                original.UnlockBits(srcData);

                return BuildGrayBitmap(resultBytesArr, width, height);
            }
            return null;
        }


        /// <summary>
        /// rawValues must hold exactly width * height bytes, one row after another without padding.
        /// </summary>
        private static Bitmap BuildGrayBitmap(byte[] rawValues, int width, int height)
        {
            //first build the pic info
            Bitmap bmpTemp = new Bitmap(width, height, PixelFormat.Format8bppIndexed);
            BitmapData bmpData = bmpTemp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            // The 8-bit stride is also rounded up to a multiple of 4. For example, width 5 gives
            // stride 8, so 3 padding bytes are skipped per row.
            int offset = bmpData.Stride - bmpData.Width;
            IntPtr ptr = bmpData.Scan0;
            int length = bmpData.Stride * bmpData.Height;
            var dstBytesArr = new byte[length];
            int index = 0;
            int resultIndex = 0;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    dstBytesArr[resultIndex++] = rawValues[index++];

                }
                resultIndex += offset;
            }
            Marshal.Copy(dstBytesArr, 0, ptr, length);
            bmpTemp.UnlockBits(bmpData);

            ColorPalette cp;
            // ColorPalette has no public constructor, so a palette is taken from a throwaway 8-bit
            // bitmap.
            using (var img = new Bitmap(1, 1, PixelFormat.Format8bppIndexed))
                cp = img.Palette;


            // An identity gray ramp makes each byte value its own gray level: 0 is black and 255
            // is white.
            for (int i = 0; i < 256; i++)
            {
                cp.Entries[i] = Color.FromArgb(i, i, i);
            }
            // Palette returns a copy, so the edited palette has to be assigned back for it to take
            // effect.
            bmpTemp.Palette = cp;

            return bmpTemp;
        }
    }
}
