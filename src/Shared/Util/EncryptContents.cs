/*
 * Implements hybrid encryption of text. A 16-byte AES key, either random or supplied, encrypts the
 * UTF-8 text, and the key itself is encrypted with an RSA public key so it can travel with the
 * data; both results are Base64. DecryptContents reverses this, recovering the AES key with the
 * RSA private key and then the text. A null from either crypto layer is passed on as null, while
 * malformed Base64 input still throws from Convert.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Ghost.Shared.Util
{
    public class EncryptContents
    {
        readonly string publicKey;
        readonly byte[] aesKey;
       
        public EncryptContents( string publicKey )
        {
            this.publicKey = publicKey;
            // A key made here is fresh and random, so AESKey or Base64AESKey must be taken before
            // the instance is dropped, or the data cannot be decrypted.
            this.aesKey = this.CreateAESKey();
        }

        public EncryptContents( string publicKey, byte[] aesKey )
        {
            this.publicKey = publicKey;
            this.aesKey = aesKey;
        }

        /// <summary>
        /// Only the AES key goes through RSA; the result is null if the RSA step fails.
        /// </summary>
        public string Base64AESKey()
        {
            var encriptedAesKey = new EncryptRSA( publicKey ).Encrypt( aesKey );
            if( encriptedAesKey == null )
            {
                return null;
            }

            return Convert.ToBase64String( encriptedAesKey ); 
        }

        public string Encrypt( string contents )
        {
            // Text is encoded to UTF-8 before AES, and DecryptContents decodes with UTF-8 to
            // match.
            var encripted = new EncryptAES( aesKey ).Encrypt( new UTF8Encoding().GetBytes( contents ) );
            if( encripted == null )
            {
                return null;
            }

            return Convert.ToBase64String( encripted ); 
        }
        
        public byte[] AESKey()
        {
            return aesKey;
        }

        byte[] CreateAESKey()
        {
            // Sixteen bytes give an AES-128 key, filled from a cryptographic random generator.
            byte[] r = new byte[16];
            using( var rng = RandomNumberGenerator.Create() )
            {
                rng.GetBytes( r );
            }
            return r;
        }
    }

    public class DecryptContents
    {
        private readonly string privateKey;

        public DecryptContents(string privateKey)
        {
            this.privateKey = privateKey;
        }

        /// <summary>
        /// Returns just the raw AES key, the form the DecryptFile constructor takes.
        /// </summary>
        public byte[] Decrypt(string base64Key)
        {
            byte[] rawKey = Convert.FromBase64String(base64Key);
            return new DecryptRSA(privateKey).Decrypt(rawKey);
        }

        public string Decrypt( string base64Key, string base64Contents )
        {
            byte[] rawKey = Convert.FromBase64String( base64Key );
            byte[] rawContents = Convert.FromBase64String( base64Contents );
            
            // The key comes first, because the contents cannot be decrypted until the RSA layer
            // yields the AES key.
            byte[] aesKey = new DecryptRSA( privateKey ).Decrypt( rawKey );
            if( aesKey == null )
            {
                return null;
            }

            byte[] decripted = new DecryptAES( aesKey ).Decrypt( rawContents );
            if( decripted == null )
            {
                return null;
            }

            return new UTF8Encoding().GetString( decripted ); 
        }
    }
}
