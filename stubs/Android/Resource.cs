// Stand-in for Android.Resource: the framework's resource ids the app names.
namespace Android
{
    public partial class Resource
    {
        public partial class Id
        {
            public const int Content = 16908290;
            public const int Home = 16908332;
        }

        public partial class Attribute
        {
            public const int ActionBarSize = 16843499;
        }
    }
}
