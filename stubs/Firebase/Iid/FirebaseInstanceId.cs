// Stand-in for Firebase.Iid.FirebaseInstanceId: the device's instance-id token, made once and kept
// under $HOME.
using System;
using System.IO;
using System.Linq;

namespace Firebase.Iid
{
    public partial class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        public string Token
        {
            get
            {
                lock (this)
                {
                    string file = Firebase.Store.DeviceFile("token");
                    // The token is made at once here; the real getter can give null until a token
                    // has been generated.
                    if (!File.Exists(file))
                    {
                        const string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz-_";
                        Func<int, string> random = length => new string(Enumerable.Range(0, length).Select(i => chars[Random.Shared.Next(chars.Length)]).ToArray());
                        File.WriteAllText(file, random(11) + ":APA91b" + random(134));
                    }
                    return File.ReadAllText(file);
                }
            }
        }
    }
}
