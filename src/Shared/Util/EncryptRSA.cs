/*
 * Wraps RSACryptoServiceProvider for keys carried as XML strings. EncryptRSA encrypts with a
 * public key and DecryptRSA decrypts with the private key, both with PKCS#1 v1.5 padding;
 * RSAKeyGenerator creates a 2048-bit pair and exports it as XML. The encrypt and decrypt classes
 * load the key anew on each call and return null after logging any exception.
 */
using System;
using System.Security.Cryptography;

namespace Ghost.Shared.Util
{
    public class EncryptRSA
    {
        readonly string key;
        
        public EncryptRSA( string key )
        {
            this.key = key;
        }

        public byte[] Encrypt( byte[] data )
        {
            try
            {
                using var rsa = new RSACryptoServiceProvider();
                rsa.FromXmlString( key );

                // The padding must match on both sides; Pkcs1 here pairs with Pkcs1 in DecryptRSA.
                return rsa.Encrypt( data, RSAEncryptionPadding.Pkcs1 );
            }
            catch( Exception ex )
            {
                Logger.Error( "EncryptRSA", ex.ToString() );
                return null;
            }
        }
    } 

    public class DecryptRSA
    {
        readonly string key;

        public DecryptRSA( string key )
        {
            this.key = key;
        }

        public byte[] Decrypt( byte[] data )
        {
            try
            {
                using var rsa = new RSACryptoServiceProvider();
                rsa.FromXmlString( key );

                return rsa.Decrypt( data, RSAEncryptionPadding.Pkcs1 );
            }
            catch( Exception ex )
            {
                Logger.Error( "DecryptRSA", ex.ToString() );
                return null;
            }
        }
    } 

    public class RSAKeyGenerator
    {
        readonly RSACryptoServiceProvider rsa;

        public RSAKeyGenerator()
        {
            // The pair is generated once here, so both getters export the same key, one
            // public-only and one with the private parameters.
            rsa = new RSACryptoServiceProvider( 2048 );
        }

        public string GetPublicKey()
        {
            return rsa.ToXmlString( false );
        }

        public string GetPrivateKey()
        {
            return rsa.ToXmlString( true );
        }
    }
}
