using System;
using Android.Content;
using Ghost.Shared.Core;

namespace Ghost.Droid.Private
{
    /// <summary>
    /// Conversation item for a video: the image item with a play icon over its thumbnail.
    /// </summary>
    public class RowItemVideoView : RowItemImageView
    {
        public RowItemVideoView(Context context, Row.FlowEnum flow, RowItemResolutionType type, Action<string, Row.FlowEnum> openEvent) : base(context, flow, type, openEvent)
        {
        }

        protected override GlideView CreateGlidView()
        {
            glideView = new GlideView(Context, type, Resource.Drawable.video_play_icon);

            return glideView;
        }
    }
}
