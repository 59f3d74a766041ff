/*
 * Declares one method through which an implementer reports a float value.
 */
namespace Ghost.Droid.Private
{
    public interface IPercent
    {
        float GetPercent();
    }
}
