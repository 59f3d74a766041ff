// Stand-in for the device around the app: the network, the microphone, what was shown (toasts,
// dialogs, popups, notifications) and what other apps were asked. The host example and the tests
// read and drive the app through it. Each area of the stand-ins adds its part in its own file.
using System.Collections.Generic;

namespace Stubs
{
    public static partial class Device
    {
        /// <summary>The network is up unless the host says offline.</summary>
        public static bool Online = true;

        /// <summary>The sound file the microphone records next (host command `mic FILE`).</summary>
        public static string MicrophoneFile;

        /// <summary>Toasts shown since the host last looked.</summary>
        public static readonly List<string> Toasts = new List<string>();
    }
}
