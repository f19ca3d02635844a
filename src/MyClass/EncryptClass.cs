using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace seltalor.MyClass
{
    /// <summary>
    /// DES 加密解密（密钥与向量各 8 个字符，由调用者给出）及 MD5 摘要
    /// </summary>
    class EncryptClass
    {
        /// <summary>
        /// DES 加密，返回 Base64 字符串
        /// </summary>
        public static string DESEncrypt(string strText, string strKey, string strIV)
        {
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            using (MemoryStream ms = new MemoryStream())
            {
                // DES needs exactly 8 bytes of key and IV. Any text whose UTF-8 form is not 8
                // bytes, such as one with non-ASCII characters, makes this throw.
                using (CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(Encoding.UTF8.GetBytes(strKey), Encoding.UTF8.GetBytes(strIV)), CryptoStreamMode.Write))
                {
                    byte[] bytesText = Encoding.UTF8.GetBytes(strText);
                    cs.Write(bytesText, 0, bytesText.Length);
                }
                // The array is read only after cs is disposed, because disposing writes the last
                // padded block.
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>
        /// DES 解密 DESEncrypt 得到的 Base64 字符串
        /// </summary>
        public static string DESDecrypt(string strEncrypted, string strKey, string strIV)
        {
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(Encoding.UTF8.GetBytes(strKey), Encoding.UTF8.GetBytes(strIV)), CryptoStreamMode.Write))
                {
                    // Text that is not valid Base64 throws a FormatException. A wrong key or IV
                    // usually fails on the padding when cs is disposed.
                    byte[] bytesEncrypted = Convert.FromBase64String(strEncrypted);
                    cs.Write(bytesEncrypted, 0, bytesEncrypted.Length);
                }
                // As in encryption, the final block is in ms only after cs has been disposed.
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        /// <summary>
        /// MD5 摘要，小写十六进制；intLength 为 16 时取 32 位的中间 16 位
        /// </summary>
        public static string GetMd5(string strText, int intLength)
        {
            StringBuilder sb = new StringBuilder();
            using (MD5 md5 = MD5.Create())
            {
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(strText)))
                {
                    sb.Append(b.ToString("x2"));
                }
            }
            if (intLength == 16)
                return sb.ToString().Substring(8, 16);
            return sb.ToString();
        }
    }
}
