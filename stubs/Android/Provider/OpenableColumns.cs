// Stand-in for Android.Provider.OpenableColumns: the two columns every openable content URI has.
namespace Android.Provider
{
    public static partial class OpenableColumns
    {
        public const string DisplayName = "_display_name";
        public const string Size = "_size";
    }
}
