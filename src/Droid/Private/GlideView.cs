/*
 * Shows a thumbnail for a row's file, sized from the file's stored resolution and the row item's
 * resolution type. Three ImageViews are stacked: the thumbnail that Glide loads into, an optional
 * overlay icon on a dimmed backdrop, and a fallback icon shown when no URI exists. Update(Row)
 * parses the row's FileMeta and asks UriProvider for a URI. It then either loads the image and
 * shows the thumbnail and overlay, or hides them and shows the fallback. The resolution type is
 * fixed at construction and drives the layout params, the scale type and the decoded size, which
 * must agree for the image to fill its slot.
 */
using Android.Graphics;
using Android.Net;
using Android.Widget;
using Com.Bumptech.Glide;
using Com.Bumptech.Glide.Load;
using Com.Bumptech.Glide.Request;
using Ghost.Droid.Util;
using Ghost.Shared.Core;

namespace Ghost.Droid.Private
{
    public class GlideView : FrameLayout
    {
        /// <summary>
        /// Target of the Glide load; its scale type comes from CreateScaleType.
        /// </summary>
        private ImageView thumbView;
        /// <summary>
        /// Stays null when no overlay resource was given, which is why UpdateVisibility checks it
        /// before use.
        /// </summary>
        private ImageView overlayView;
        /// <summary>
        /// Hidden at creation and shown only when UpdateVisibility(false) runs because no URI was
        /// found.
        /// </summary>
        private ImageView emptyView;
        private readonly RowItemResolutionType type;
        /// <summary>
        /// -1 marks that no overlay is wanted; InitView skips creating the overlay view on that
        /// value.
        /// </summary>
        private readonly int overlayResId = -1;

        public GlideView(Android.Content.Context context, RowItemResolutionType type, int overlayResId) : base(context)
        {
            this.type = type;
            this.overlayResId = overlayResId;

            // Runs after both fields are set because each creation step reads type or
            // overlayResId.
            InitView();
        }

        public GlideView(Android.Content.Context context, RowItemResolutionType type) : base(context)
        {
            this.type = type;
            this.overlayResId = -1;

            // Same setup as the other constructor, with no overlay view.
            InitView();
        }

        private void InitView()
        {
            // FrameLayout draws later children on top, so this order puts the overlay over the
            // thumbnail and the fallback icon over both.
            AddView(CreateThumbView());

            if (overlayResId != -1)
            {
                AddView(CreateOverlayView());
            }

            AddView(CreateEmptyView());

            // Fixes one side to a row length and leaves the other as WrapContent, so the view
            // takes the size Glide decodes on that side.
            LayoutParameters = CreateGlideParams();
        }

        private ImageView CreateOverlayView()
        {
            overlayView = new ImageView(Context);
            overlayView.SetImageResource(overlayResId);

            if (overlayResId != -1)
            {
                // Alpha 64 of 255 lays a light black veil over the thumbnail beneath the centered
                // overlay icon.
                overlayView.SetBackgroundColor(new Color(0, 0, 0, 64));
            }

            // Center draws the icon at its own size in the middle of the frame, without scaling
            // it.
            overlayView.SetScaleType(ImageView.ScaleType.Center);

            return overlayView;
        }

        private ImageView CreateEmptyView()
        {
            emptyView = new ImageView(Context);
            emptyView.SetImageResource(Resource.Drawable.ic_nothing);
            emptyView.SetScaleType(ImageView.ScaleType.Center);
            // Gone at start, so a fresh view shows only the thumbnail until a missing URI turns
            // this on.
            emptyView.Visibility = Android.Views.ViewStates.Gone;

            return emptyView;
        }

        private Android.Views.View CreateThumbView()
        {
            thumbView = new ImageView(Context);
            thumbView.SetScaleType(CreateScaleType());

            return thumbView;
        }

        /// <summary>
        /// Computes the pixel size Glide decodes to. For the Fit types one side is a fixed row
        /// length and the other follows the file's aspect ratio. For the Crop types and
        /// No_Resolution both sides are fixed and the stored resolution is not read.
        /// </summary>
        private void Update(Uri uri, Resolution resolution)
        {
            int width = 0, height = 0;
            switch (type)
            {
                case RowItemResolutionType.High_Wrap_Fit:
                    width = RowItemViewLength.HighWidth();
                    // The product is taken before the float cast. Example: if HighWidth() returned
                    // 600 for a 1920x1080 file, height = 600 * 1080 / 1920 = 337.5, truncated to
                    // 337.
                    height = (int)((float)(width * resolution.Height) / (float)resolution.Width);
                    break;
                case RowItemResolutionType.Wrap_High_Fit:
                    height = RowItemViewLength.HighHeight();
                    // Here height is fixed and width follows: a 1080x1920 file with a height of
                    // 400 gives width = 400 * 1080 / 1920 = 225.
                    width = (int)((float)(height * resolution.Width) / (float)resolution.Height);
                    break;
                case RowItemResolutionType.Mid_Wrap_Fit:
                    width = RowItemViewLength.MidWidth();
                    height = (int)((float)(width * resolution.Height) / (float)resolution.Width);
                    break;
                case RowItemResolutionType.Wrap_Mid_Fit:
                    height = RowItemViewLength.MidHeight();
                    width = (int)((float)(height * resolution.Width) / (float)resolution.Height);
                    break;
                case RowItemResolutionType.Low_Wrap_Fit:
                    width = RowItemViewLength.LowWidth();
                    height = (int)((float)(width * resolution.Height) / (float)resolution.Width);
                    break;
                case RowItemResolutionType.Wrap_Low_Fit:
                    height = RowItemViewLength.LowHeight();
                    width = (int)((float)(height * resolution.Width) / (float)resolution.Height);
                    break;
                case RowItemResolutionType.High_Low_Crop:
                    // Both sides fixed, so the image does not keep its aspect ratio here; the
                    // CenterCrop scale type from CreateScaleType trims it to this box.
                    width = RowItemViewLength.HighWidth();
                    height = RowItemViewLength.LowHeight();
                    break;
                case RowItemResolutionType.Low_High_Crop:
                    height = RowItemViewLength.HighHeight();
                    width = RowItemViewLength.LowWidth();
                    break;
                case RowItemResolutionType.No_Resolution:
                    width = RowItemViewLength.HighWidth();
                    height = RowItemViewLength.MidHeight();
                    break;
            }

            // OverrideOf asks Glide to decode at width x height, ic_loader shows until the load
            // finishes, and RGB_565 uses 2 bytes per pixel instead of the 4 of ARGB_8888, with no
            // alpha.
            Glide.With(Context).Load(uri).Apply(RequestOptions.OverrideOf(width, height)).Apply(RequestOptions.PlaceholderOf(Resource.Drawable.ic_loader)).Apply(RequestOptions.FormatOf(DecodeFormat.PreferRgb565)).Into(thumbView);
            // Visibility changes at once, not when the load finishes, so the placeholder is what
            // shows while loading.
            UpdateVisibility(true);
        }

        /// <summary>
        /// true shows the thumbnail and overlay and hides the fallback; false does the reverse. The
        /// null checks matter for the overlay, which exists only when an overlay resource was
        /// given.
        /// </summary>
        private void UpdateVisibility(bool visibility)
        {
            if (overlayView != null)
            {
                overlayView.Visibility = visibility ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
            }

            if (thumbView != null)
            {
                thumbView.Visibility = visibility ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
            }

            if (emptyView != null)
            {
                emptyView.Visibility = visibility ? Android.Views.ViewStates.Gone : Android.Views.ViewStates.Visible;
            }
        }

        /// <summary>
        /// Fit types keep the whole image inside the view; the Crop types and No_Resolution fill
        /// the view and trim the overflow, matching the fixed boxes chosen in Update.
        /// </summary>
        private ImageView.ScaleType CreateScaleType()
        {
            if(type == RowItemResolutionType.High_Wrap_Fit || type == RowItemResolutionType.Wrap_High_Fit )
            {
                return ImageView.ScaleType.FitCenter;
            }
            else if (type == RowItemResolutionType.Mid_Wrap_Fit || type == RowItemResolutionType.Wrap_Mid_Fit)
            {
                return ImageView.ScaleType.FitCenter;
            }
            else if (type == RowItemResolutionType.Low_Wrap_Fit || type == RowItemResolutionType.Wrap_Low_Fit)
            {
                return ImageView.ScaleType.FitCenter;
            }
            else if (type == RowItemResolutionType.High_Low_Crop || type == RowItemResolutionType.Low_High_Crop)
            {
                return ImageView.ScaleType.CenterCrop;
            }
            else if (type == RowItemResolutionType.No_Resolution)
            {
                return ImageView.ScaleType.CenterCrop;
            }

            // Reached only for a type that none of the branches above names.
            return ImageView.ScaleType.FitCenter; ;
        }

        /// <summary>
        /// An invalid FileMeta returns without touching visibility, so whatever the previous call
        /// showed stays on screen. A null URI instead switches to the fallback icon.
        /// </summary>
        public void Update(Row row)
        {
            FileMeta fileMeta = FileMeta.ConvertFromJson(row.Contents);
            if (fileMeta.IsValid() == false)
            {
                return;
            }

            Uri uri = new UriProvider(row).Provide();
            if (uri == null)
            {
                UpdateVisibility(false);
                return;
            }

            Update(uri, fileMeta.Resolution);
        }

        /// <summary>
        /// Each Fit type pins the same side that Update fixes. The Crop types and No_Resolution pin
        /// one side and wrap the other, leaving the size decoded in Update to decide the wrapped
        /// side.
        /// </summary>
        private FrameLayout.LayoutParams CreateGlideParams()
        {
            switch (type)
            {
                case RowItemResolutionType.High_Wrap_Fit:
                    return new FrameLayout.LayoutParams(RowItemViewLength.HighWidth(), FrameLayout.LayoutParams.WrapContent);
                case RowItemResolutionType.Wrap_High_Fit:
                    return new FrameLayout.LayoutParams(FrameLayout.LayoutParams.WrapContent, RowItemViewLength.HighHeight());
                case RowItemResolutionType.Mid_Wrap_Fit:
                    return new FrameLayout.LayoutParams(RowItemViewLength.MidWidth(), FrameLayout.LayoutParams.WrapContent);
                case RowItemResolutionType.Wrap_Mid_Fit:
                    return new FrameLayout.LayoutParams(FrameLayout.LayoutParams.WrapContent, RowItemViewLength.MidHeight());
                case RowItemResolutionType.Low_Wrap_Fit:
                    return new FrameLayout.LayoutParams(RowItemViewLength.LowWidth(), FrameLayout.LayoutParams.WrapContent);
                case RowItemResolutionType.Wrap_Low_Fit:
                    return new FrameLayout.LayoutParams(FrameLayout.LayoutParams.WrapContent, RowItemViewLength.LowHeight());
                case RowItemResolutionType.High_Low_Crop:
                    return new FrameLayout.LayoutParams(RowItemViewLength.HighWidth(), FrameLayout.LayoutParams.WrapContent);
                case RowItemResolutionType.Low_High_Crop:
                    return new FrameLayout.LayoutParams(FrameLayout.LayoutParams.WrapContent, RowItemViewLength.HighHeight());
                case RowItemResolutionType.No_Resolution:
                    return new FrameLayout.LayoutParams(RowItemViewLength.HighWidth(), FrameLayout.LayoutParams.WrapContent);
                default:
                    return new FrameLayout.LayoutParams(RowItemViewLength.HighWidth(), FrameLayout.LayoutParams.WrapContent);
            }
        }
    }
}
