namespace Ghost.Shared.Core
{
    /// <summary>
    /// A list entry that could not be shown as a row.
    /// </summary>
    public class Error
    {
    }
}
