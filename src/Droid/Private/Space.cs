namespace Ghost.Droid.Private
{
    /// <summary>
    /// A spacer entry between two groups of rows.
    /// </summary>
    public class Space
    {
    }
}
