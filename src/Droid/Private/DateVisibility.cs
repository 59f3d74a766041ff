/*
 * Boxes one immutable bool in a Java.Lang.Object; it is set at construction and read back through
 * Visibility().
 */
namespace Ghost.Droid.Private
{
    public class DateVisibility : Java.Lang.Object
    {
        private readonly bool visibility;

        public DateVisibility(bool visibility)
        {
            this.visibility = visibility;
        }

        public bool Visibility()
        {
            return visibility;
        }
    }
}
