// Stand-in for Xamarin.MP4Transcoder: no encoder is served here, so a conversion copies the source into the
// output in steps, reporting progress from 0 to 1 on the worker thread, then completes its task.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.MP4Transcoder
{
    public partial class Transcoder
    {
        private const int Steps = 20;

        private Transcoder()
        {
        }

        public static Transcoder For720pFormat(int bitrateMbps) => new Transcoder();

        public static Transcoder For960x540Format() => new Transcoder();

        public Task ConvertAsync(Java.IO.File inputFile, Java.IO.File outputFile, Action<double> progressCallback)
        {
            string input = inputFile.AbsolutePath;
            string output = outputFile.AbsolutePath;
            return Task.Run(() =>
            {
                using (var source = File.OpenRead(input))
                using (var target = new FileStream(output, FileMode.Create))
                {
                    long length = source.Length;
                    var buffer = new byte[Math.Max(4096, (int)Math.Min(int.MaxValue, (length + Steps - 1) / Steps))];
                    long done = 0;
                    progressCallback?.Invoke(0);
                    int read;
                    while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        target.Write(buffer, 0, read);
                        done += read;
                        progressCallback?.Invoke((double)done / length);
                    }
                }
            });
        }
    }
}
