// Stand-in for Android.Support.V4.App: Fragment, FragmentActivity, FragmentManager and
// FragmentStatePagerAdapter (a ViewPager asks it for each page's fragment and that fragment's view).
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.Support.V4.App
{
    public partial class Fragment : Java.Lang.Object
    {
        public Fragment() { }

        public FragmentActivity Activity { get; internal set; }

        public Context Context => Activity;

        public Android.Views.View View { get; private set; }

        public virtual bool UserVisibleHint { get; set; } = true;

        public virtual Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnDestroyView() { }

        internal Android.Views.View PerformCreateView(ViewGroup container)
        {
            // OnCreateView is called at once with no saved state, and none of Android's other
            // lifecycle callbacks run around it.
            View = OnCreateView(LayoutInflater.From(Activity), container, null);
            return View;
        }

        internal void PerformDestroy()
        {
            if (View != null)
            {
                OnDestroyView();
                View = null;
            }
            Activity = null;
        }
    }

    public partial class FragmentManager : Java.Lang.Object
    {
        private readonly FragmentActivity activity;
        private readonly List<Fragment> fragments = new List<Fragment>();

        internal FragmentManager(FragmentActivity activity)
        {
            this.activity = activity;
        }

        internal void Add(Fragment fragment)
        {
            fragment.Activity = activity;
            fragments.Add(fragment);
        }

        internal void Remove(Fragment fragment)
        {
            fragments.Remove(fragment);
            fragment.PerformDestroy();
        }

        internal void DestroyAll()
        {
            foreach (var fragment in fragments.ToArray())
                Remove(fragment);
        }
    }

    public partial class FragmentActivity : Android.App.Activity
    {
        private FragmentManager fragmentManager;

        public FragmentManager SupportFragmentManager => fragmentManager ??= new FragmentManager(this);

        protected override void OnDestroy()
        {
            fragmentManager?.DestroyAll();
            base.OnDestroy();
        }
    }

    /// <summary>Makes a page's fragment when the pager shows it and destroys it when the page goes.</summary>
    public abstract partial class FragmentStatePagerAdapter : Android.Support.V4.View.PagerAdapter
    {
        private readonly FragmentManager manager;
        private Fragment primary;

        protected FragmentStatePagerAdapter(FragmentManager manager)
        {
            this.manager = manager;
        }

        public abstract Fragment GetItem(int position);

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            var fragment = GetItem(position);
            manager.Add(fragment);
            fragment.UserVisibleHint = false;
            // The view is made and added to the container here, whereas the support library waits
            // until FinishUpdate commits the transaction.
            var view = fragment.PerformCreateView(container);
            if (view != null)
                container.AddView(view);
            return fragment;
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            var fragment = (Fragment)@object;
            if (fragment.View != null)
                container.RemoveView(fragment.View);
            if (primary == fragment)
                primary = null;
            // No state is saved, so a page made again starts fresh; the support library restores a
            // destroyed page's saved state.
            manager.Remove(fragment);
        }

        public override void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            var fragment = (Fragment)@object;
            if (fragment == primary)
                return;
            if (primary != null)
                primary.UserVisibleHint = false;
            primary = fragment;
            if (fragment != null)
                fragment.UserVisibleHint = true;
        }

        public override bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object) => ((Fragment)@object).View == view;
    }
}
