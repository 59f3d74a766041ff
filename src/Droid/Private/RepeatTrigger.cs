/*
 * Empty Java.Lang.Object subclass with no fields and no members beyond its constructor.
 */
namespace Ghost.Droid.Private
{
    public class RepeatTrigger : Java.Lang.Object
    {
        public RepeatTrigger()
        {
        }
    }
}
