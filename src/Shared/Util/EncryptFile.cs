/*
 * Encrypts a file in chunks of up to 2,000,000 bytes, encrypting each chunk separately and writing
 * it as a six-byte length header followed by its ciphertext, the layout DecryptFile reads back.
 * Cancel is checked before each chunk. A cancelled or failed run deletes the output and returns
 * false, and exceptions are logged with the output removed through FileRemover.
 */
using System;
using System.IO;

namespace Ghost.Shared.Util
{
	public class EncryptFile
	{
        readonly byte[] aesKey;
        
        public EncryptFile(byte[] aesKey)
		{
            this.aesKey = aesKey;
		}

        public bool Cancel { get; set; }

        /// <summary>
        /// The header is 0x0D, the size as four little-endian bytes, then 0x0A; a size of 2,000,016
        /// yields 0D 90 84 1E 00 0A.
        /// </summary>
        byte[] MakeLengthInfo(int size)
        {
            byte[] length = BitConverter.GetBytes(size);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(length);
            }

            byte[] ret = new byte[1 + 4 + 1];
            ret[0] = 0x0D;
            Buffer.BlockCopy(length, 0, ret, 1, 4);
            ret[ret.Length - 1] = 0x0A;
            return ret;
        }

        public bool Encrypt(string srcPath, string dstPath)
		{
			try
			{
                Cancel = false;
                
                FileInfo file = new FileInfo(dstPath);
                if (!file.Directory.Exists)
                {
                    file.Directory.Create();
                }
                
				using FileStream outFile = new FileStream( dstPath, FileMode.Create, FileAccess.ReadWrite );
                using FileStream inFile = new FileStream( srcPath, FileMode.Open, FileAccess.Read );

                // Each chunk is padded on its own: a full chunk grows from 2,000,000 to 2,000,016
                // bytes, so the output exceeds the input by up to 22 bytes per chunk, header
                // included.
                byte[] srcData = new byte[ 2000000 ]; // 2M 
                bool success = true;
                while( true )
                {
                    if( Cancel == true )
                    {
                        break;
                    }

                    int readSize = inFile.Read( srcData, 0, srcData.Length ); 
					if (readSize == 0)
					{
						break;
					}

					// Passing readSize limits encryption to the bytes just read, so data left in
					// srcData from the previous chunk is ignored.
					byte[] encripted = new EncryptAES( aesKey ).Encrypt( srcData, readSize );
					if( encripted == null )
					{
                        success = false;
						break;
					}

                    // Header : Length
                    byte[] lengthInfo = MakeLengthInfo( encripted.Length );
                    // The header goes before the ciphertext so that DecryptFile knows how many
                    // bytes to read for each record.
                    outFile.Write( lengthInfo, 0, lengthInfo.Length );

                    // Contents
					outFile.Write( encripted, 0, encripted.Length );
                }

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
                Logger.Error( "EncryptFile", ex.ToString(), srcPath ); 
                FileRemover.GetInstance().Remove( dstPath );
				return false;
			}
		}
	}
}
