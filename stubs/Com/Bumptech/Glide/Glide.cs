// Stand-in for Glide (Com.Bumptech.Glide: Glide, RequestManager, RequestBuilder): loads a local picture, upright
// and at the asked size, through the Bitmap stand-in; the result reaches the ImageView or target on the main
// thread. Decoded pictures stay in a memory cache (LRU by bytes) that ClearMemory and TrimMemory empty.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.OS;
using Android.Widget;
using Com.Bumptech.Glide.Request;
using Com.Bumptech.Glide.Request.Target;

namespace Com.Bumptech.Glide
{
    public partial class Glide : Java.Lang.Object
    {
        private static readonly Glide instance = new Glide();

        /// <summary>Twice a full screen of ARGB pixels (1080 x 1920 x 4 bytes).</summary>
        private const long MaxCacheBytes = 2L * 1080 * 1920 * 4;

        private readonly LinkedList<KeyValuePair<string, Bitmap>> cache = new LinkedList<KeyValuePair<string, Bitmap>>();

        private long cacheBytes;

        public static Glide Get(Context context) => instance;

        /// <summary>
        /// A new manager is made on each call and follows no activity lifecycle, whereas Glide's
        /// manager pauses and clears its requests with the lifecycle.
        /// </summary>
        public static RequestManager With(Context context) => new RequestManager(context);

        internal static int CachedCount
        {
            get
            {
                lock (instance.cache)
                {
                    return instance.cache.Count;
                }
            }
        }

        /// <summary>
        /// This runs on any thread here, whereas Glide's clearMemory must be called on the main
        /// thread.
        /// </summary>
        public void ClearMemory() => TrimToSize(0);

        /// <summary>Any trim level empties the memory cache, as ClearMemory does.</summary>
        public void TrimMemory(int level) => ClearMemory();

        private void TrimToSize(long size)
        {
            lock (cache)
            {
                while (cacheBytes > size && cache.Count > 0)
                {
                    cacheBytes -= cache.Last.Value.Value.ByteCount;
                    cache.RemoveLast();
                }
            }
        }

        internal Bitmap Cached(string key)
        {
            lock (cache)
            {
                for (var node = cache.First; node != null; node = node.Next)
                {
                    if (node.Value.Key == key)
                    {
                        cache.Remove(node);
                        cache.AddFirst(node);
                        return node.Value.Value;
                    }
                }
                return null;
            }
        }

        internal void Put(string key, Bitmap bitmap)
        {
            lock (cache)
            {
                cache.AddFirst(new KeyValuePair<string, Bitmap>(key, bitmap));
                cacheBytes += bitmap.ByteCount;
            }
            TrimToSize(MaxCacheBytes);
        }
    }

    public partial class RequestManager : Java.Lang.Object
    {
        private readonly Context context;

        internal RequestManager(Context context)
        {
            this.context = context;
        }

        public RequestBuilder Load(Android.Net.Uri uri) => new RequestBuilder(context, uri, false);

        /// <summary>
        /// The string is always treated as a file path, whereas Glide's string loader also fetches
        /// http and https URLs.
        /// </summary>
        public RequestBuilder Load(string path) => Load(Android.Net.Uri.Parse("file://" + path));

    }

    public partial class RequestBuilder : Java.Lang.Object
    {
        /// <summary>The latest request of each ImageView or target, so a superseded load never lands.</summary>
        private static readonly ConditionalWeakTable<object, object> latest = new ConditionalWeakTable<object, object>();

        private readonly Context context;
        private Android.Net.Uri uri;
        private readonly bool asBitmap;
        private RequestOptions options = new RequestOptions();

        internal RequestBuilder(Context context, Android.Net.Uri uri, bool asBitmap)
        {
            this.context = context;
            this.uri = uri;
            this.asBitmap = asBitmap;
        }

        public RequestBuilder Load(Android.Net.Uri uri)
        {
            this.uri = uri;
            return this;
        }

        public RequestBuilder Apply(RequestOptions requestOptions)
        {
            options = options.Merge(requestOptions);
            return this;
        }

        /// <summary>Shows the placeholder, then the picture (as a BitmapDrawable) fitted in the override size.</summary>
        public void Into(ImageView view)
        {
            // With no placeholder the view keeps its old picture until the result lands, whereas
            // Glide clears the view when the load starts.
            if (options.Placeholder != 0)
            {
                view.SetImageResource(options.Placeholder);
            }
            Run(view, options.Width, options.Height, resource =>
            {
                if (resource is Bitmap bitmap)
                {
                    view.SetImageBitmap(bitmap);
                }
                else
                {
                    view.SetImageDrawable((Drawable)resource);
                }
            }, () => { });
        }

        public ITarget Into(ITarget target)
        {
            var sized = target as SimpleTarget;
            target.OnLoadStarted(null);
            // The target is always told of a null placeholder, even when options carry one.
            Run(target, sized?.Width ?? -1, sized?.Height ?? -1, resource => target.OnResourceReady(resource, null), () => target.OnLoadFailed(null));
            return target;
        }

        private void Run(object target, int width, int height, Action<Java.Lang.Object> ready, Action failed)
        {
            var request = new object();
            latest.AddOrUpdate(target, request);
            string key = uri + "|" + width + "x" + height;
            bool useCache = options.SkipMemoryCache != true;
            Bitmap bitmap = useCache ? Glide.Get(context).Cached(key) : null;
            if (bitmap == null)
            {
                // Decoding runs on the calling thread before the result is posted, whereas Glide
                // decodes on background threads.
                try
                {
                    bitmap = Decode(width, height);
                }
                catch (Exception)
                {
                    bitmap = null;
                }
                if (bitmap != null && useCache)
                {
                    Glide.Get(context).Put(key, bitmap);
                }
            }
            new Handler(Looper.MainLooper).Post(() =>
            {
                if (!latest.TryGetValue(target, out object current) || current != request)
                {
                    return;
                }
                if (bitmap == null)
                {
                    failed();
                }
                else
                {
                    ready(asBitmap ? (Java.Lang.Object)bitmap : new BitmapDrawable(context?.Resources, bitmap));
                }
            });
        }

        private Stream Open() => uri.Scheme == "content" ? context.ContentResolver.OpenInputStream(uri) : File.OpenRead(uri.Path);

        /// <summary>Decodes with the largest power-of-two sample that keeps the picture at least the asked size,
        /// turns it upright by its EXIF orientation and shrinks it to fit inside the asked size.</summary>
        private Bitmap Decode(int width, int height)
        {
            int orientation;
            using (var stream = Open())
            {
                orientation = new ExifInterface(stream).GetAttributeInt(ExifInterface.TagOrientation, 1);
            }
            var bounds = new BitmapFactory.Options { InJustDecodeBounds = true };
            using (var stream = Open())
            {
                BitmapFactory.DecodeStream(stream, bounds);
            }
            if (bounds.OutWidth <= 0)
            {
                return null;
            }
            bool turned = orientation >= 5;
            int uprightWidth = turned ? bounds.OutHeight : bounds.OutWidth;
            int uprightHeight = turned ? bounds.OutWidth : bounds.OutHeight;
            bool sized = width > 0 && height > 0;
            int sample = 1;
            while (sized && uprightWidth / (sample * 2) >= width && uprightHeight / (sample * 2) >= height)
            {
                sample *= 2;
            }
            Bitmap bitmap;
            using (var stream = Open())
            {
                bitmap = BitmapFactory.DecodeStream(stream, new BitmapFactory.Options { InSampleSize = sample });
            }
            if (bitmap == null)
            {
                return null;
            }
            if (orientation > 1 && orientation <= 8)
            {
                bitmap = Replace(bitmap, Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, Matrix.ForExifOrientation(orientation), true));
            }
            float scale = sized ? Math.Min((float)width / bitmap.Width, (float)height / bitmap.Height) : 1;
            if (scale < 1)
            {
                int w = Math.Max(1, (int)Math.Round(bitmap.Width * scale));
                int h = Math.Max(1, (int)Math.Round(bitmap.Height * scale));
                bitmap = Replace(bitmap, Bitmap.CreateScaledBitmap(bitmap, w, h, true));
            }
            return bitmap;
        }

        private static Bitmap Replace(Bitmap old, Bitmap result)
        {
            if (result != old)
            {
                old.Recycle();
            }
            return result;
        }
    }
}
