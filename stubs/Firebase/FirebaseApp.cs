// Stand-in for Firebase.FirebaseApp: the one default app; the replacement's store needs no setup.
namespace Firebase
{
    public partial class FirebaseApp : Java.Lang.Object
    {
        public static FirebaseApp Instance { get; } = new FirebaseApp();
    }
}
