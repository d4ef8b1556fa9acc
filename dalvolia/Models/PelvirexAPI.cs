/*
 * Holds the app's API settings as public mutable static strings and supplies helpers for calls to
 * that API. The helpers give a Unix-seconds timestamp, Base64-to-UTF-8 decoding, AES encryption
 * and decryption with the ciphertext carried as Base64, and a lowercase hex SHA-512 digest. The
 * helpers keep no state: key and IV are passed in on each call rather than read from the fields.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using Newtonsoft.Json;

namespace dalvolia.Models
{
    public static class PelvirexAPI
    {
        public static string AppMode = "F";
        public static string AppName = "pelvirex-app-member-dalvolia";
        public static string AppVersion = "1.x.23060101";

        public static string TestWebUrl = "https://memberapp-test.example";
        public static string TestApiUrl = "https://mmsapi-test.example";
                
        public static string DefaultWebUrl = "https://appweb.example";
        public static string ApiUrl = "https://appapi.example";
        /// <summary>
        /// Second base address; AppClass posts here only after the first address throws or returns
        /// empty.
        /// </summary>
        public static string ApiUrl2 = "https://appapi2.example";

        public static string ApiToken = "YOUR_API_TOKEN";
        public static string ApiKey = "YOUR_API_KEY";
        public static string ApiIV = "YOUR_API_IV";
        public static string ApiSaltKey = "YOUR_API_SALT_KEY";

        public static string RegMsg = "歡迎註冊會員，您的手機驗證碼為：{@VERIFYCODE}，請立即回填此資訊以進行註冊程序，勿將簡訊轉發或告知他人以確保您的帳戶安全。";

        /// <summary>
        /// 取得時間戳記
        /// </summary>
        public static string GetTimestamp()
        {

            DateTime dt = new DateTime(1970, 1, 1);  //使用 1970 年 1 月 1 日午夜格林威治標準時間 (GMT) 做為起點

            // Counts seconds from the Unix epoch to now in UTC. For example, at 90.6 seconds after
            // the epoch, Convert.ToInt32 rounds to 91 and the method returns "91".
            return Convert.ToInt32(DateTime.UtcNow.Subtract(dt).TotalSeconds).ToString();

        }

        /// <summary>
        /// Base64轉字串
        /// </summary>
        /// <param name="ABase64">base64編碼字串</param>
        /// <returns></returns>
        public static string Base64Decode(string ABase64)

        {

            // Invalid Base64 throws FormatException; the decoded bytes are read as UTF-8.
            return Encoding.UTF8.GetString(Convert.FromBase64String(ABase64));

        }

        /// <summary> 
        /// 解密AES256
        /// </summary> 
        public static string DecryptAES256_STD(string toDecrypt, string key, string iv)

        {

            string result = string.Empty;

            using (Aes aes = Aes.Create())
            {
                // Key and IV are the raw UTF-8 bytes of the strings, so the key must encode to 16,
                // 24 or 32 bytes and the IV to 16 bytes, or setting them throws
                // CryptographicException. The default CBC mode with PKCS7 padding applies, which
                // matches EncryptAES256_STD.
                aes.Key = Encoding.UTF8.GetBytes(key);
                aes.IV = Encoding.UTF8.GetBytes(iv);

                ICryptoTransform decrypt = aes.CreateDecryptor(aes.Key, aes.IV);
                using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(toDecrypt)))
                {
                    using (CryptoStream cs = new CryptoStream(ms, decrypt, CryptoStreamMode.Read))
                    {
                        using (StreamReader sr = new StreamReader(cs))
                        {
                            result = sr.ReadToEnd();//從加解密串流讀取
                        }
                    }
                }
                
            }


            return result;

        }


        /// <summary> 
        /// 加密AES256
        /// </summary> 

        public static string EncryptAES256_STD(string toEncrypt, string key, string iv)
        {

            string result = string.Empty;

            using (Aes aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes(key);
                aes.IV = Encoding.UTF8.GetBytes(iv);

            
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(aes.Key, aes.IV), CryptoStreamMode.Write))
                    {
                        using (StreamWriter sr = new StreamWriter(cs))
                        {
                            sr.Write(toEncrypt);
                        }
                        // The ciphertext is read only after the StreamWriter is disposed, because
                        // disposing it closes the CryptoStream, which writes the final padded
                        // block; reading earlier would miss that block.
                        result = Convert.ToBase64String(ms.ToArray());
                    }
                }

            }


            return result;


        }


        /// <summary> 
        /// SHA512_X2
        /// </summary>         
        public static string EncryptSHA512_X2(string strData)
        {
            byte[] fromData = Encoding.UTF8.GetBytes(strData);

            try
            {
                SHA512CryptoServiceProvider sha = new SHA512CryptoServiceProvider();

                byte[] hashValue = sha.ComputeHash(fromData);

                StringBuilder builder = new StringBuilder();

                for (int i = 0; i < hashValue.Length; i++)
                {

                    // Each of the 64 hash bytes becomes two lowercase hex digits, so 0x0A becomes
                    // "0a" and the result is a 128-character string.
                    builder.Append(hashValue[i].ToString("x2"));

                }

                return builder.ToString();

            }
            catch (Exception ex)
            {
                throw new Exception("GetSHA512HashFromString() fail,error:" + ex.Message);
            }

        }

    }

}
