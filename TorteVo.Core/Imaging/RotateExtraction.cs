using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace TorteVo.Core.Imaging
{
    /// <summary>
    /// 实现旋转和提取的算法
    /// 函数参数
    /// int refx, int refy, //旋转的参考点
    /// int tarx, int tary, //提取图像的左上角位置
    /// int width, int height, //提取图像的大小
    /// int offsetX, int offsetY, //提取图像偏移量
    /// double angle, //旋转的角度
    /// Bitmap image // 被提取的图像
    /// 返回值：提取后的图像(返回空值表示越界)
    /// </summary>
    public class RotateExtraction
    {
        /// <summary>
        /// Walks every target pixel, rotates it about (refx, refy), then adds the offset to find
        /// the source pixel. It returns null as soon as any source pixel falls outside the image.
        /// </summary>
        public Bitmap RotateAndExtractionImage(int refx, int refy, //旋转的参考点
            int tarx, int tary, //提取图像的左上角位置
            int width, int height, //提取图像的大小
            int offsetX, int offsetY, //提取图像偏移量
            double angle, //旋转的角度
            Bitmap image // 被提取的图像
            )
        {
            // 锁定位图数据
            BitmapData imageData = image.LockBits(
                new Rectangle(0, 0, image.Width, image.Height),
                ImageLockMode.ReadOnly, image.PixelFormat);

            Bitmap returnBitmap = new Bitmap(width, height, image.PixelFormat);
            bool extracted = false;
            try
            {
                BitmapData returnBitmapData = returnBitmap.LockBits(new Rectangle(0, 0,
                returnBitmap.Width, returnBitmap.Height), ImageLockMode.ReadWrite, returnBitmap.PixelFormat);
                try
                {
                    // The angle is negated so the mapping goes from output back to source, which
                    // is the inverse of the sheet's rotation.
                    angle = -1 * angle;

                    // Target corner expressed relative to the rotation reference point.
                    int xd = tarx - refx;
                    int yd = tary - refy;

                    double anglex = angle * Math.PI / 180.0;

                    unsafe
                    {
                        byte* sourcePtr = (byte*)imageData.Scan0;
                        byte* returnPtr = (byte*)returnBitmapData.Scan0;

                        // Padding bytes at the end of each row. For example, width 10 at 3 bytes
                        // per pixel gives 30 bytes; with a stride of 32, 2 bytes are skipped.
                        // Every format other than 8bpp indexed takes the bytes per pixel of its
                        // format, 3 for 24bpp and 4 for 32bpp.
                        int bytesPerPixel = Image.GetPixelFormatSize(returnBitmapData.PixelFormat) / 8;
                        int skip_offset = returnBitmapData.Stride -
                            (returnBitmapData.PixelFormat == PixelFormat.Format8bppIndexed ? returnBitmapData.Width : returnBitmapData.Width * bytesPerPixel);

                        #region 处理单色
                        if (returnBitmapData.PixelFormat == PixelFormat.Format8bppIndexed)
                        {
                            for (int i = 0; i < height; i++)
                            {
                                for (int j = 0; j < width; j++)
                                {
                                    double newx = (xd + j) * Math.Cos(anglex) + (yd + i) * Math.Sin(anglex);
                                    double newy = -1 * (xd + j) * Math.Sin(anglex) + (yd + i) * Math.Cos(anglex);

                                    // Banker's rounding, so 2.5 becomes 2 and 3.5 becomes 4.
                                    int newxi = (int)Math.Round(newx, MidpointRounding.ToEven) + offsetX + refx;
                                    int newyi = (int)Math.Round(newy, MidpointRounding.ToEven) + offsetY + refy;

                                    // A single out-of-range pixel aborts the whole extraction. The
                                    // finally blocks still unlock both bitmaps and dispose the
                                    // result bitmap.
                                    if (newxi < 0 || newxi > imageData.Width - 1 || newyi < 0 || newyi > imageData.Height - 1)
                                    {
                                        return null; //如果越界，返回空
                                    }

                                    // Rows are addressed by stride, not by width, because rows are
                                    // padded.
                                    long pos_source = newyi * imageData.Stride;


                                    //单一的单色带调色板图像方式的赋值型是非常快的
                                    //但是一旦不是单色图像，用当前的赋值方式就容易溢出
                                    //此处智能为Format1bppIndexed/Format4bppIndexed/Format8bppIndexed
                                    *returnPtr = *(sourcePtr + newxi + pos_source);

                                    returnPtr += 1;
                                }//end of j
                                returnPtr += skip_offset;
                            }//end of i
                        }
                        #endregion
                        #region 处理彩色
                        else
                        {
                            for (int i = 0; i < height; i++)
                            {
                                for (int j = 0; j < width; j++)
                                {
                                    double newx = (xd + j) * Math.Cos(anglex) + (yd + i) * Math.Sin(anglex);
                                    double newy = -1 * (xd + j) * Math.Sin(anglex) + (yd + i) * Math.Cos(anglex);

                                    int newxi = (int)Math.Round(newx, MidpointRounding.ToEven) + offsetX + refx;
                                    // Byte offset of the pixel within its row.
                                    int newxDrawColor = newxi * bytesPerPixel;
                                    int newyi = (int)Math.Round(newy, MidpointRounding.ToEven) + offsetY + refy;

                                    if (newxi < 0 || newxi > imageData.Width - 1 || newyi < 0 || newyi > imageData.Height - 1)
                                    {
                                        return null; //如果越界，返回空
                                    }

                                    long pos_source = newyi * imageData.Stride;

                                    //多彩图像赋值方式必须要小心，一定要每个字节逐一进行赋值


                                    for (int k = 0; k < bytesPerPixel; k++)
                                    {
                                        *(returnPtr + k) = *(sourcePtr + newxDrawColor + pos_source + k);
                                    }

                                    returnPtr += bytesPerPixel;
                                }//end of j
                                returnPtr += skip_offset;
                            }//end of i
                        }
                        #endregion
                        #region 设置像素密度
                        // The source DPI is copied only when both values are positive, since
                        // SetResolution needs positive values.
                        if (image.HorizontalResolution > 0 && image.VerticalResolution > 0)
                        {
                            returnBitmap.SetResolution(image.HorizontalResolution, image.VerticalResolution);
                        }
                        #endregion
                    }//end of unsafe
                }
                finally
                {
                    returnBitmap.UnlockBits(returnBitmapData);
                }
                extracted = true;
            }
            finally
            {
                image.UnlockBits(imageData);
                if (!extracted)
                {
                    returnBitmap.Dispose();
                }
            }

            return returnBitmap;
        }//end of function
    }//end of class
}
