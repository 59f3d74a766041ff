/*
 * Decrypts byte arrays with a symmetric key using Rijndael in ECB mode with PKCS7 padding. Any
 * failure returns null instead of throwing.
 */
using System;
using System.Security.Cryptography;

namespace Ghost.Shared.Util
{
    public class DecryptAES
    {
        readonly byte[] key;

        public DecryptAES(byte[] key)
        {
            this.key = key;
        }

        /// <summary>
        /// Decrypts the whole array in one TransformFinalBlock call. The input must be whole
        /// 16-byte blocks with valid padding, otherwise the exception is caught and null is
        /// returned.
        /// </summary>
        public byte[] Decrypt(byte[] data)
        {
            try
            {
                RijndaelManaged provider = new RijndaelManaged();
                provider.Key = key;
                provider.Mode = CipherMode.ECB;
                provider.Padding = PaddingMode.PKCS7; // 입력의 길이가 블록 암호의 블록 크기의 배수가 아닌 경우 해결방안
                ICryptoTransform transform = provider.CreateDecryptor(); // 복호화
                byte[] decrypted = transform.TransformFinalBlock(data, 0, data.Length);
                return decrypted;
            }
            catch (Exception e)
            {
                Logger.Write("<Exception>[DecryptAES, " + e.ToString() + "]");
                return null;
            }
        }

        /// <summary>
        /// Same as the overload above, but only the first length bytes of data are decrypted, so a
        /// larger buffer can be passed.
        /// </summary>
        public byte[] Decrypt(byte[] data, int length)
        {
            try
            {
                RijndaelManaged provider = new RijndaelManaged();
                provider.Key = key;
                provider.Mode = CipherMode.ECB;
                provider.Padding = PaddingMode.PKCS7;
                ICryptoTransform transform = provider.CreateDecryptor();
                byte[] decrypted = transform.TransformFinalBlock(data, 0, length);
                return decrypted;
            }
            catch (Exception e)
            {
                Logger.Error("DecryptAES", e.ToString());
                return null;
            }
        }
    }
}
