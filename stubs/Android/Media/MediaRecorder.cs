// Stand-in for Android.Media.MediaRecorder and its enums: the microphone "records" the sound file the host gives
// (Stubs.Device.MicrophoneFile); Stop writes it to the output file, cut at the maximum file size if one is set.
using System;
using System.IO;
using Android.OS;

namespace Android.Media
{
    public enum AudioSource
    {
        Default = 0,
        Mic = 1
    }

    public enum OutputFormat
    {
        Default = 0,
        ThreeGpp = 1,
        Mpeg4 = 2,
        AmrNb = 3,
        AmrWb = 4,
        AacAdts = 6
    }

    public enum AudioEncoder
    {
        Default = 0,
        AmrNb = 1,
        AmrWb = 2,
        Aac = 3
    }

    public enum MediaRecorderError
    {
        Unknown = 1,
        ServerDied = 100
    }

    public enum MediaRecorderInfo
    {
        Unknown = 1,
        MaxDurationReached = 800,
        MaxFilesizeReached = 801
    }

    public partial class MediaRecorder : Java.Lang.Object
    {
        private string outputFile;
        private string microphoneFile;
        private long maxFileSize;
        private bool prepared;
        private bool recording;
        private IOnErrorListener errorListener;
        private IOnInfoListener infoListener;

        /// <summary>
        /// This setter and the next three are ignored: the output is a byte copy of the host's
        /// sound file, whatever format, encoder or rate is set.
        /// </summary>
        public void SetAudioSource(AudioSource audioSource)
        {
        }

        public void SetOutputFormat(OutputFormat outputFormat)
        {
        }

        public void SetAudioEncoder(AudioEncoder audioEncoder)
        {
        }

        public void SetAudioSamplingRate(int samplingRate)
        {
        }

        public void SetOutputFile(string path) => outputFile = path;

        public void SetMaxFileSize(long maxFilesizeBytes) => maxFileSize = maxFilesizeBytes;

        /// <summary>
        /// The error listener is kept but never called here.
        /// </summary>
        public void SetOnErrorListener(IOnErrorListener listener) => errorListener = listener;

        public void SetOnInfoListener(IOnInfoListener listener) => infoListener = listener;

        public void Prepare()
        {
            if (outputFile == null)
            {
                throw new InvalidOperationException("No output file");
            }
            File.OpenWrite(outputFile).Dispose();
            prepared = true;
        }

        /// <summary>Takes the host's microphone sound; one larger than the maximum size reaches it, and the info
        /// listener hears so on the main thread.</summary>
        public void Start()
        {
            if (!prepared)
            {
                throw new InvalidOperationException("start called in an invalid state");
            }
            microphoneFile = Stubs.Device.MicrophoneFile;
            recording = true;
            if (maxFileSize > 0 && microphoneFile != null && File.Exists(microphoneFile) && new FileInfo(microphoneFile).Length > maxFileSize)
            {
                // Android stops the recorder when the size is reached, while here recording goes
                // on until Stop, which cuts the copy at the maximum.
                new Handler(Looper.MainLooper).Post(() => infoListener?.OnInfo(this, MediaRecorderInfo.MaxFilesizeReached, 0));
            }
        }

        public void Stop()
        {
            if (!recording)
            {
                throw new InvalidOperationException("stop called in an invalid state");
            }
            recording = false;
            prepared = false;
            using (var output = new FileStream(outputFile, FileMode.Create))
            {
                if (microphoneFile != null && File.Exists(microphoneFile))
                {
                    using (var input = File.OpenRead(microphoneFile))
                    {
                        long left = maxFileSize > 0 ? maxFileSize : long.MaxValue;
                        var buffer = new byte[81920];
                        int read;
                        while (left > 0 && (read = input.Read(buffer, 0, (int)Math.Min(buffer.Length, left))) > 0)
                        {
                            output.Write(buffer, 0, read);
                            left -= read;
                        }
                    }
                }
            }
        }

        public void Reset()
        {
            recording = false;
            prepared = false;
            outputFile = null;
        }

        public void Release()
        {
            recording = false;
            prepared = false;
        }

        public interface IOnErrorListener
        {
            void OnError(MediaRecorder mr, MediaRecorderError what, int extra);
        }

        public interface IOnInfoListener
        {
            void OnInfo(MediaRecorder mr, MediaRecorderInfo what, int extra);
        }
    }
}
