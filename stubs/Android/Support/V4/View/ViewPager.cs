// Stand-in for Android.Support.V4.View.ViewPager and PagerAdapter: shows one page, the current one, which it
// asks of its adapter (StartUpdate, InstantiateItem, SetPrimaryItem, DestroyItem of the old page,
// FinishUpdate); a swipe changes CurrentItem. The first layout happens on the main loop after the adapter is set.
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace Android.Support.V4.View
{
    public partial class ViewPager : ViewGroup
    {
        private PagerAdapter adapter;
        private int current;
        private Java.Lang.Object page;
        private int pagePosition = -1;
        private bool laidOut;
        private readonly List<IOnPageChangeListener> listeners = new List<IOnPageChangeListener>();

        public ViewPager(Context context) : base(context) { }

        /// <summary>
        /// The margin is only stored; no layout in this stub uses it.
        /// </summary>
        public int PageMargin { get; set; }

        public PagerAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null && page != null)
                {
                    adapter.DestroyItem(this, pagePosition, page);
                    page = null;
                }
                adapter = value;
                current = 0;
                laidOut = false;
                new Android.OS.Handler().Post(() =>
                {
                    if (adapter == value && !laidOut)
                    {
                        laidOut = true;
                        Populate();
                    }
                });
            }
        }

        public int CurrentItem
        {
            get => current;
            set => SetCurrentItem(value, false);
        }

        /// <summary>
        /// smoothScroll is ignored, and OnPageScrollStateChanged is never called, whereas Android
        /// animates the change and reports the scroll states.
        /// </summary>
        public void SetCurrentItem(int item, bool smoothScroll)
        {
            if (adapter == null || adapter.Count == 0)
            {
                return;
            }
            item = System.Math.Max(0, System.Math.Min(item, adapter.Count - 1));
            bool selected = item != current;
            current = item;
            if (selected)
            {
                foreach (var l in listeners.ToArray())
                {
                    l.OnPageSelected(item);
                }
            }
            if (laidOut && (selected || page == null))
            {
                Populate();
            }
        }

        public void AddOnPageChangeListener(IOnPageChangeListener listener) => listeners.Add(listener);

        private void Populate()
        {
            if (adapter == null || adapter.Count == 0)
            {
                return;
            }
            adapter.StartUpdate(this);
            var old = page;
            // Only the current page exists, whereas Android also keeps OffscreenPageLimit pages
            // (one by default) on each side.
            if (page == null || pagePosition != current)
            {
                page = adapter.InstantiateItem(this, current);
            }
            adapter.SetPrimaryItem(this, current, page);
            if (old != null && old != page)
            {
                adapter.DestroyItem(this, pagePosition, old);
            }
            pagePosition = current;
            adapter.FinishUpdate(this);
            foreach (var l in listeners.ToArray())
            {
                // This is reported once per populate with no offset, not continuously while a
                // swipe moves.
                l.OnPageScrolled(current, 0, 0);
            }
        }

        public interface IOnPageChangeListener
        {
            void OnPageScrollStateChanged(int state);

            void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);

            void OnPageSelected(int position);
        }
    }

    public abstract partial class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }

        public abstract bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object);

        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => null;

        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) { }

        public virtual void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object) { }

        public virtual void StartUpdate(ViewGroup container) { }

        public virtual void FinishUpdate(ViewGroup container) { }
    }
}
