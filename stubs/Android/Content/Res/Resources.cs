// Stand-in for Android.Content.Res: Resources (display metrics, configuration, drawables and
// the app's Resource class), the theme and TypedArray. Portrait 1080 x 1920, density 3.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Android.Content.Res
{
    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2,
        Square = 3,
    }

    public partial class Configuration : Java.Lang.Object
    {
        public Orientation Orientation { get; set; } = Orientation.Portrait;
    }

    public partial class Resources : Java.Lang.Object
    {
        internal static readonly Resources System = new Resources();

        private readonly Configuration configuration = new Configuration();

        public Configuration Configuration => configuration;

        public Android.Util.DisplayMetrics DisplayMetrics => new Android.Util.DisplayMetrics();

        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => ResourceName("Drawable", id) != null ? new Android.Graphics.Drawables.Drawable() : throw new NotFoundException("Drawable resource ID #0x" + id.ToString("x"));

        public Theme NewTheme() => new Theme(this);

        /// <summary>The name of a resource id in the app's generated Resource class (its nested class kind), or null.</summary>
        internal static string ResourceName(string kind, int id)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type;
                try
                {
                    type = assembly.GetTypes().FirstOrDefault(t => t.FullName != null && t.FullName.EndsWith("Resource+" + kind, StringComparison.Ordinal));
                }
                catch (ReflectionTypeLoadException)
                {
                    continue;
                }
                var field = type?.GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => f.FieldType == typeof(int) && (int)f.GetValue(null) == id);
                if (field != null)
                    return field.Name;
            }
            return null;
        }

        public partial class NotFoundException : Java.Lang.Exception
        {
            public NotFoundException(string message) : base(message) { }
        }

        /// <summary>The theme of the app's activities: it knows the action bar's height (56 dp).</summary>
        public partial class Theme : Java.Lang.Object
        {
            private readonly Resources resources;

            internal Theme(Resources resources)
            {
                this.resources = resources;
            }

            /// <summary>The theme's value of an attribute in pixels, or null when the theme does not set it.</summary>
            internal int? Dimension(int attribute)
            {
                if (attribute == Android.Resource.Attribute.ActionBarSize || ResourceName("Attribute", attribute) == "actionBarSize")
                    return (int)(56 * resources.DisplayMetrics.Density);
                return null;
            }

            public bool ResolveAttribute(int resid, Android.Util.TypedValue outValue, bool resolveRefs)
            {
                if (Dimension(resid) == null)
                    return false;
                // A complex dimension: 56 in the mantissa (bits 8-31), radix 0, unit dip (1).
                outValue.Data = (56 << 8) | 1;
                return true;
            }

            public TypedArray ObtainStyledAttributes(int[] attrs) => new TypedArray(attrs.Select(Dimension).ToArray());
        }
    }

    public partial class TypedArray : Java.Lang.Object
    {
        private readonly IList<int?> dimensions;

        internal TypedArray(IList<int?> dimensions)
        {
            this.dimensions = dimensions;
        }

        public int GetDimensionPixelSize(int index, int defValue) => dimensions[index] ?? defValue;

        public void Recycle()
        {
        }
    }
}
