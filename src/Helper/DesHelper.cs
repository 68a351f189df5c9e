/*
 * Encrypts and decrypts strings with DES, using a key and an optional IV that are read once from
 * the DesKey and DesIv app settings into static fields. Encryption turns the text into UTF-8
 * bytes, passes them through a CryptoStream over a MemoryStream and returns Base64, and decryption
 * reverses each step. Both methods pick their branch from whether the IV setting is empty, so a
 * value decrypts back only when both sides use the same key and IV settings.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Socket测试工具.Tools
{
    public class DesHelper
    {
        /// <summary>
        /// Read when the class is first used; a missing setting leaves it null, and
        /// Encoding.UTF8.GetBytes then throws on every call. DES accepts only 8 key bytes, so the
        /// UTF-8 byte length is what counts: "12345678" works, while four Chinese characters give
        /// 12 bytes and setting Key throws.
        /// </summary>
        static string Key = ConfigurationManager.AppSettings["DesKey"];//密钥，必须为8位，在 App.config 中配置
        static string Iv = ConfigurationManager.AppSettings["DesIv"];//向量，必须为8位,可为空
        /// <summary>
        /// DES解密字符串
        /// </summary>
        /// <param name="encryptedValue"></param>
        /// <returns></returns>
        public static string DESDecrypt(string encryptedValue)
        {

            // An empty or missing IV setting takes this branch, which assigns only the key and
            // leaves the provider's own IV in place.
            if (string.IsNullOrEmpty(Iv))
            {
                #region 不含向量
                using (DESCryptoServiceProvider desCryptoService = new DESCryptoServiceProvider())
                {
                    desCryptoService.Key = Encoding.UTF8.GetBytes(Key);
                    using (ICryptoTransform desEncrypt = desCryptoService.CreateDecryptor())
                    {

                        // Input that is not valid Base64 throws FormatException here, before any
                        // decryption runs.
                        byte[] byt = Convert.FromBase64String(encryptedValue);
                        using (MemoryStream ms = new MemoryStream())
                        {
                            using (CryptoStream cs = new CryptoStream(ms, desEncrypt, CryptoStreamMode.Write))
                            {
                                cs.Write(byt, 0, byt.Length);
                                // FlushFinalBlock processes the last block and strips its padding;
                                // without it the final bytes would never reach ms. A wrong key or
                                // IV can fail here with a CryptographicException.
                                cs.FlushFinalBlock();
                            }
                            // This still works after the CryptoStream has been disposed, because
                            // MemoryStream.ToArray returns the content of a closed stream.
                            return Encoding.UTF8.GetString(ms.ToArray());
                        }
                    }
                }
                #endregion
            }
            else
            {
                #region 含向量
                using (DESCryptoServiceProvider desCryptoService = new DESCryptoServiceProvider())
                {
                    desCryptoService.Key = Encoding.UTF8.GetBytes(Key);
                    // Like the key, the IV must encode to exactly 8 UTF-8 bytes, or this
                    // assignment throws.
                    desCryptoService.IV = Encoding.UTF8.GetBytes(Iv);

                    using (ICryptoTransform desEncrypt = desCryptoService.CreateDecryptor())
                    {
                        byte[] byt = Convert.FromBase64String(encryptedValue);
                        using (MemoryStream ms = new MemoryStream())
                        {
                            using (CryptoStream cs = new CryptoStream(ms, desEncrypt, CryptoStreamMode.Write))
                            {
                                cs.Write(byt, 0, byt.Length);
                                cs.FlushFinalBlock();
                            }
                            return Encoding.UTF8.GetString(ms.ToArray());
                        }
                    }
                }
                #endregion
            }
        }

 

        /// <summary>
        /// DES加密字符串
        /// </summary>
        /// <param name="originalValue"></param>
        /// <returns></returns>
        public static string DESEncrypt(string originalValue)
        {

            if (string.IsNullOrEmpty(Iv))
            {
                #region 不含向量
                using (DESCryptoServiceProvider desCryptoService = new DESCryptoServiceProvider())
                {
                    desCryptoService.Key = Encoding.UTF8.GetBytes(Key);

                    using (ICryptoTransform desEncrypt = desCryptoService.CreateEncryptor())
                    {

                        // A null input throws here; an empty string still produces one full block
                        // of padding.
                        byte[] byt = Encoding.UTF8.GetBytes(originalValue);
                        using (MemoryStream ms = new MemoryStream())
                        {
                            using (CryptoStream cs = new CryptoStream(ms, desEncrypt, CryptoStreamMode.Write))
                            {
                                cs.Write(byt, 0, byt.Length);
                                cs.FlushFinalBlock();
                            }
                            // Padding rounds the output up to the next multiple of 8 bytes and
                            // always adds at least one byte. "hello" (5 bytes) gives 8 bytes and
                            // 12 Base64 characters, while an 8-byte input gives 16 bytes and 24
                            // characters.
                            return Convert.ToBase64String(ms.ToArray());
                        }
                    }
                }
                #endregion
            }
            else
            {
                #region 含向量
                using (DESCryptoServiceProvider desCryptoService = new DESCryptoServiceProvider())
                {
                    desCryptoService.Key = Encoding.UTF8.GetBytes(Key);
                    desCryptoService.IV = Encoding.UTF8.GetBytes(Iv);

                    using (ICryptoTransform desEncrypt = desCryptoService.CreateEncryptor())
                    {

                        byte[] byt = Encoding.UTF8.GetBytes(originalValue);
                        using (MemoryStream ms = new MemoryStream())
                        {
                            using (CryptoStream cs = new CryptoStream(ms, desEncrypt, CryptoStreamMode.Write))
                            {
                                cs.Write(byt, 0, byt.Length);
                                cs.FlushFinalBlock();
                            }
                            return Convert.ToBase64String(ms.ToArray());
                        }
                    }
                }
                #endregion
            }
        }
    }
}
