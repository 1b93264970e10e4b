/*
 * Turns text into uppercase-hex 3DES ciphertext and back, using one key and IV held in static
 * fields. Encrypt only forwards to ThreeDesEncryptHEX, and ThreeDesDecryptHEX reverses it. Text
 * survives a round trip only when both directions use these same Key and IV bytes.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace TorteVo.Core.Common
{
    /// <summary>
    /// 3DES 加解密，密文为十六进制字符串
    /// </summary>
    public static class CryptUtil
    {
        /// <summary>
        /// TripleDES takes a 16- or 24-byte key and an 8-byte IV; CreateEncryptor and
        /// CreateDecryptor throw on other lengths.
        /// </summary>
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("TorteVoClientCryptKey024");
        private static readonly byte[] IV = Encoding.ASCII.GetBytes("TorteVo8");

        /// <summary>
        /// 加密（用于授权参数）
        /// </summary>
        public static string Encrypt(string text)
        {
            return ThreeDesEncryptHEX(text);
        }

        /// <summary>
        /// 3DES 加密为十六进制字符串；空串得空串
        /// </summary>
        public static string ThreeDesEncryptHEX(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }
            byte[] data = Encoding.UTF8.GetBytes(text);
            using (TripleDES des = TripleDES.Create())
            using (ICryptoTransform transform = des.CreateEncryptor(Key, IV))
            {
                // With the default CBC mode and PKCS7 padding, the cipher is the UTF-8 length
                // rounded up to the next multiple of 8. So 5 bytes give 8 and 8 bytes give 16, and
                // the hex text is 16 or 32 characters.
                byte[] cipher = transform.TransformFinalBlock(data, 0, data.Length);
                StringBuilder hex = new StringBuilder(cipher.Length * 2);
                foreach (byte b in cipher)
                {
                    hex.Append(b.ToString("X2"));
                }
                return hex.ToString();
            }
        }

        /// <summary>
        /// 解密十六进制的 3DES 密文；空串得空串
        /// </summary>
        public static string ThreeDesDecryptHEX(string hex)
        {
            if (string.IsNullOrEmpty(hex))
            {
                return "";
            }
            // Halving drops an odd trailing hex digit. A non-hex pair makes Convert.ToByte throw,
            // and ciphertext made with other key bytes fails on padding in TransformFinalBlock.
            byte[] cipher = new byte[hex.Length / 2];
            for (int i = 0; i < cipher.Length; i++)
            {
                cipher[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            using (TripleDES des = TripleDES.Create())
            using (ICryptoTransform transform = des.CreateDecryptor(Key, IV))
            {
                byte[] data = transform.TransformFinalBlock(cipher, 0, cipher.Length);
                return Encoding.UTF8.GetString(data);
            }
        }
    }
}
