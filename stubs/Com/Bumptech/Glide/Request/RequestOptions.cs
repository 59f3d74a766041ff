// Stand-in for Glide's request options, decode format, targets and transitions (Com.Bumptech.Glide.Request,
// .Load, .Request.Target, .Request.Transition): they carry what the caller asked for; RequestBuilder does the work.
using System;
using Android.Graphics.Drawables;

namespace Com.Bumptech.Glide.Request
{
    public partial class RequestOptions : Java.Lang.Object
    {
        internal int Width = -1;
        internal int Height = -1;
        internal int Placeholder;
        internal bool? SkipMemoryCache;
        internal Load.DecodeFormat Format;

        public static RequestOptions OverrideOf(int width, int height) => new RequestOptions { Width = width, Height = height };

        public static RequestOptions PlaceholderOf(int resourceId) => new RequestOptions { Placeholder = resourceId };

        /// <summary>
        /// The format is stored, but RequestBuilder never reads it, whereas Glide's PreferRgb565
        /// asks for RGB_565 pixels.
        /// </summary>
        public static RequestOptions FormatOf(Load.DecodeFormat format) => new RequestOptions { Format = format };

        public static RequestOptions SkipMemoryCacheOf(bool skipMemoryCache) => new RequestOptions { SkipMemoryCache = skipMemoryCache };

        /// <summary>The options set in other override those set here, as Glide's Apply does.</summary>
        internal RequestOptions Merge(RequestOptions other)
        {
            return new RequestOptions
            {
                Width = other.Width >= 0 ? other.Width : Width,
                Height = other.Height >= 0 ? other.Height : Height,
                Placeholder = other.Placeholder != 0 ? other.Placeholder : Placeholder,
                SkipMemoryCache = other.SkipMemoryCache ?? SkipMemoryCache,
                Format = other.Format ?? Format
            };
        }
    }
}

namespace Com.Bumptech.Glide.Load
{
    public sealed partial class DecodeFormat : Java.Lang.Object
    {
        private DecodeFormat()
        {
        }

        public static readonly DecodeFormat PreferArgb8888 = new DecodeFormat();

        public static readonly DecodeFormat PreferRgb565 = new DecodeFormat();

        public static readonly DecodeFormat Default = PreferArgb8888;
    }
}

namespace Com.Bumptech.Glide.Request.Transition
{
    public interface ITransition
    {
    }
}

namespace Com.Bumptech.Glide.Request.Target
{
    public interface ITarget
    {
        void OnLoadStarted(Drawable placeholder);

        void OnLoadFailed(Drawable errorDrawable);

        void OnResourceReady(Java.Lang.Object resource, Transition.ITransition transition);
    }

    /// <summary>A target of a fixed size (or the picture's own size); the subclass takes the resource.</summary>
    public abstract partial class SimpleTarget : Java.Lang.Object, ITarget
    {
        internal readonly int Width;
        internal readonly int Height;

        protected SimpleTarget() : this(-1, -1)
        {
        }

        protected SimpleTarget(int width, int height)
        {
            Width = width;
            Height = height;
        }

        protected SimpleTarget(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : this(-1, -1)
        {
        }

        public virtual void OnLoadStarted(Drawable placeholder)
        {
        }

        public virtual void OnLoadFailed(Drawable errorDrawable)
        {
        }

        public abstract void OnResourceReady(Java.Lang.Object resource, Transition.ITransition transition);
    }
}
