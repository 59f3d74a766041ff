/*
 * Encrypts a byte buffer in one call with Rijndael in ECB mode and PKCS7 padding, under the key
 * given at construction. The two overloads differ only in how much of the buffer they use and in
 * how a failure is logged; both return null instead of throwing.
 */
using System;
using System.Security.Cryptography;

namespace Ghost.Shared.Util
{
    public class EncryptAES
    {
        readonly byte[] key;

        public EncryptAES( byte[] key )
        {
            this.key = key;
        }

        public byte[] Encrypt( byte[] data )
        {
            try 
            {
                var rm = new RijndaelManaged
                {
                    Key = key,
                    Mode = CipherMode.ECB,
                    Padding = PaddingMode.PKCS7
                };

                // PKCS7 always adds padding, so the output is the input rounded up to the next
                // multiple of 16: 5 bytes become 16, and 16 bytes become 32.
                return rm.CreateEncryptor().TransformFinalBlock( data, 0, data.Length ); 
            }
            catch( Exception ex )
            {
                Logger.Write( "<Error>[EncryptAES, " + ex.ToString() + "]" );
                return null;
            }
        }

        public byte[] Encrypt( byte[] data, int length )
        {
            try 
            {
                var rm = new RijndaelManaged
                {
                    Key = key,
                    Mode = CipherMode.ECB,
                    Padding = PaddingMode.PKCS7
                };

                // Only the first length bytes are encrypted, which lets a caller reuse one larger
                // buffer; EncryptFile passes its 2,000,000-byte buffer with the count just read.
                return rm.CreateEncryptor().TransformFinalBlock( data, 0, length ); 
            }
            catch( Exception ex )
            {
                Logger.Error( "EncryptAES", ex.ToString() );
                return null;
            }
        }
    }
}
