/*
 * Reports whether the file at the given path begins with a GIF87a or GIF89a signature, reading
 * only its first six bytes.
 */
using System.IO;

namespace Ghost.Droid.Util {
   public class AnimatedGif {

      private readonly string path;

      public AnimatedGif(string path) {
         this.path = path;
      }

      public bool IsAnimated() {
         try {
            if (!File.Exists(path)) {
               return false;
            }
            int headerLength = 6;
            byte[] bytes = new byte[headerLength];
            FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read);
            // A file shorter than six bytes can't hold the signature and gives false, as do a
            // missing file, an unreadable one or any exception.
            if (stream.Read(bytes, 0, headerLength) != headerLength) {
               stream.Close();
               return false;
            }
            stream.Close();
            // Byte values are compared against char literals, and either header version counts as
            // a match.
            if (bytes[0] == 'G' && bytes[1] == 'I' && bytes[2] == 'F' && bytes[3] == '8' && bytes[4] == '9' && bytes[5] == 'a') {
               return true;
            }
            if (bytes[0] == 'G' && bytes[1] == 'I' && bytes[2] == 'F' && bytes[3] == '8' && bytes[4] == '7' && bytes[5] == 'a') {
               return true;
            }

            return false;
         } catch {
            return false;
         }
      }

   }
}
