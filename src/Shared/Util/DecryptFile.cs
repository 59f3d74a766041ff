/*
 * Reverses the framed layout that EncryptFile writes. The source is read as a series of records,
 * each a six-byte header holding a length followed by that many bytes of ciphertext; each record
 * is decrypted separately and appended to the output. The Cancel flag can stop the loop between
 * records. After a cancel, a bad header, a short read or a failed decryption, the partial output
 * is deleted and false is returned; exceptions are logged and the output is removed through
 * FileRemover.
 */
using System;
using System.IO;

namespace Ghost.Shared.Util
{
	public class DecryptFile
	{
        readonly byte[] aesKey;
        
        public DecryptFile(byte[] aesKey)
        {
            this.aesKey = aesKey;
        }

        public bool Cancel { get; set; }
        
        /// <summary>
        /// Accepts only a six-byte header that starts with 0x0D and ends with 0x0A, and returns -1
        /// otherwise; the middle four bytes are a little-endian Int32, so 0D 10 00 00 00 0A gives
        /// 16.
        /// </summary>
        int ExtractLength( byte[] lengthInfo )
        {
            if( 6 != lengthInfo.Length || lengthInfo[ 0 ] != 0x0D || lengthInfo[ lengthInfo.Length - 1 ] != 0x0A )
            {
                return -1;
            }

            byte[] length = new byte[ 4 ];
            Buffer.BlockCopy( lengthInfo, 1, length, 0, 4 );
            // The length is stored little-endian; on a big-endian host the bytes are reversed so
            // that BitConverter reads the same value.
            if( BitConverter.IsLittleEndian == false )
            {
                Array.Reverse( length );
            }

            return BitConverter.ToInt32( length, 0 );
        }

        public bool Decrypt(string srcPath, string dstPath)
		{
			try
			{
                // Reset so that a Cancel left set by an earlier run does not stop this one at
                // once.
                Cancel = false;
                
                FileInfo file = new FileInfo(dstPath);
                if (!file.Directory.Exists)
                {
                    file.Directory.Create();
                }

                using FileStream outFile = new FileStream( dstPath, FileMode.Create, FileAccess.ReadWrite );
                using FileStream inFile = new FileStream( srcPath, FileMode.Open, FileAccess.Read );

                bool success = true;
                while( true )
                {
                    if( Cancel == true )
                    {
                        break;
                    }
                    
                    // Header : Length
                    byte[] lengthInfo = new byte[ 6 ]; 
                    int readSize = inFile.Read( lengthInfo, 0, lengthInfo.Length );
                    // Zero bytes at a record boundary means the input ended cleanly; a partial
                    // header of 1 to 5 bytes leaves the last byte zero, so ExtractLength rejects
                    // it.
                    if( readSize == 0 )
                    {
                        break;
                    }

                    int length = this.ExtractLength( lengthInfo ); 
					if( length == -1 )
					{
                        success = false;
						break;
					}

                    // Contents
                    byte[] contents = new byte[ length ];
                    readSize = inFile.Read( contents, 0, length ); 
					// Any count other than length ends the run as a failure; a zero length fails
					// here too, and a negative length other than -1 throws when the array is
					// created and lands in the catch block.
					if( readSize == 0 || length != readSize )
					{
                        success = false;
						break;
					}

					byte[] decripted = new DecryptAES( aesKey ).Decrypt( contents, readSize );
					if( decripted == null )
					{
                        success = false;
						break;
					}

                    outFile.Write( decripted, 0, decripted.Length );
                }

                // Both streams are closed before the delete below, so the output file is no longer
                // held open.
                inFile.Close();
                outFile.Close();

                if( Cancel == true || success == false )
                {
                    if( file.Exists == true )
                    {
                        file.Delete();
                    }

                    return false;
                }

                return true;
			}
			catch( Exception ex )
			{
                Logger.Error( "DecryptFile", ex.ToString(), srcPath ); 
                // The using declarations end with the try block, so both streams are already
                // disposed when this runs; Remove returns false quietly if no output exists.
                FileRemover.GetInstance().Remove( dstPath );
				return false;
			}
		}
	}
}
