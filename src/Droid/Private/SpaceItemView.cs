using Android.Content;
using Android.Views;
using Ghost.Droid.Util;

namespace Ghost.Droid.Private
{
    /// <summary>
    /// Empty strip that separates two groups of rows.
    /// </summary>
    public class SpaceItemView : View
    {
        public SpaceItemView(Context context) : base(context)
        {
            LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, PXConvertor.GetInstance().ToPX(10));
        }
    }
}
