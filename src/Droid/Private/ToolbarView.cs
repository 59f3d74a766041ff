/*
 * Builds a toolbar whose height is taken from the theme's action bar size. Its only child, added
 * at construction, is an overflow view that receives the peer ID and the toggle callback
 * unchanged.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using Ghost.Shared.Core;
using static Ghost.Droid.Private.RowItemViewType;
using static Ghost.Shared.Core.Row;

namespace Ghost.Droid.Private
{
    public class ToolbarView : Android.Support.V7.Widget.Toolbar
    {
        private readonly string peerID;
        private readonly Action<bool> toggleEvent;

        public ToolbarView(Context context, string peerID, Action<bool> toggleEvent) : base(context)
        {
            this.peerID = peerID;
            this.toggleEvent = toggleEvent;
            InitView();
        }

        private void InitView()
        {
            int[] attribute = new int[] { Resource.Attribute.actionBarSize };
            var styled = Context.ObtainStyledAttributes(attribute);
            // A theme without actionBarSize yields -1, which as a layout height means match
            // parent.
            int actionBarSize = styled.GetDimensionPixelSize(0, -1);
            // Recycle frees the styled attributes, so it has to come after the read.
            styled.Recycle();

            LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, actionBarSize);
            AddView(CreateOverflow());
        }

        private OverflowView CreateOverflow()
        {
            return new OverflowView(Context, peerID, toggleEvent);
        }
    }
}
