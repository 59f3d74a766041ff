/*
 * Enumerates nine options; only the first has an explicit value, so the rest count up from zero to
 * eight.
 */
namespace Ghost.Droid.Private
{
    public enum RowItemResolutionType
    {
        High_Wrap_Fit = 0,
        Wrap_High_Fit,
        Mid_Wrap_Fit,
        Wrap_Mid_Fit,
        Low_Wrap_Fit,
        Wrap_Low_Fit,
        High_Low_Crop,
        Low_High_Crop,
        No_Resolution,
    }
}
