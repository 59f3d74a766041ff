/*
 * Shows a full-screen, swipeable gallery of rows passed as JSON in the launching intent, opened at
 * an optional start index. OnCreate decodes the list and closes at once if it is absent. Otherwise
 * it sets up a hidden overlay action bar and a ViewPager whose adapter builds one image or video
 * fragment per row. A page-change listener keeps the bar's title set to the date of the page being
 * scrolled, while the fragments show and hide the bar on taps.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.App;
using Ghost.Shared.Core;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Ghost.Droid.Gallery
{
    [Activity(Label = "GalleryActivity", 
            Theme = "@style/GalleryTheme", 
            ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class GalleryActivity : FragmentActivity
    {
        /// <summary>
        /// Decoded once in OnCreate and shared by the adapter and the page listener, so both index
        /// the same rows.
        /// </summary>
        private List<Row> list;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            list = GetRowList();
            // A missing "rowList" extra ends the activity before any view is built.
            if (list == null) {
                Finish();
                return;
            }
            InitView();
        }

        private void InitView()
        {
            // The overlay feature must be requested before SetContentView, so the pager draws
            // beneath the action bar instead of being pushed below it.
            Window.RequestFeature(Android.Views.WindowFeatures.ActionBarOverlay);
            ActionBar.SetBackgroundDrawable(new Android.Graphics.Drawables.ColorDrawable(Android.Graphics.Color.ParseColor("#2E000000")));
            ActionBar.SetDisplayHomeAsUpEnabled(true);
            ActionBar.SetDisplayShowHomeEnabled(false);
            ActionBar.SetHomeAsUpIndicator(Resource.Drawable.ic_gallery_arrow);
            // The bar starts hidden; taps in the fragments show it for three seconds.
            ActionBar.Hide();
            Window.SetFlags(Android.Views.WindowManagerFlags.Fullscreen, Android.Views.WindowManagerFlags.Fullscreen);
            SetContentView(CreatePager());
        }

        public override bool OnOptionsItemSelected(Android.Views.IMenuItem item)
        {
            // The up arrow set in InitView simply closes the gallery.
            if (item.ItemId == Android.Resource.Id.Home) {
                Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        private List<Row> GetRowList()
        {
            string rowListJson = Intent.Extras.GetString("rowList");
            if (rowListJson == null) {
                return null;
            }
            return JsonConvert.DeserializeObject<List<Row>>(rowListJson);
        }

        private int FindIndex()
        {
            // With no "index" extra the result is -1 and the pager stays on its first page;
            // otherwise the extra must be numeric text, e.g. "3" opens the fourth page.
            string index = Intent.Extras.GetString("index");
            if (index == null) {
                return -1;
            }
            return int.Parse(index);
        }

        private Android.Support.V4.View.ViewPager CreatePager()
        {
            var view = new Android.Support.V4.View.ViewPager(this) {
                Id = Android.Views.View.GenerateViewId(),
                PageMargin = Util.PXConvertor.GetInstance().ToPX(8),
                Adapter = new PagerAdapter(SupportFragmentManager, list)
            };
            view.SetBackgroundColor(Android.Graphics.Color.Black);
            view.AddOnPageChangeListener(new PageChangedListener(list, ActionBar));
            int index = FindIndex();
            if (index != -1) {
                view.CurrentItem = index;
            }
            return view;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Clears Glide's in-memory cache when the gallery is destroyed.
            Com.Bumptech.Glide.Glide.Get(this).ClearMemory();
        }

        // 画面遷移リスナー
        private class PageChangedListener : Java.Lang.Object, Android.Support.V4.View.ViewPager.IOnPageChangeListener
        {
            private readonly List<Row> list;
            private Android.App.ActionBar actionBar;

            public PageChangedListener(List<Row> list, Android.App.ActionBar actionBar)
            {
                this.list = list;
                this.actionBar = actionBar;
            }

            public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
            {
                // During a drag, position is the page at the left edge; a position past the end of
                // the list is ignored.
                if (list.Count <= position) {
                    return;
                }
                Row row = list[position];
                actionBar.Title = TextFromTimeStamp(row.Timestamp);
            }

            private string TextFromTimeStamp(long timeStamp)
            {
                // The timestamp is read as milliseconds since the Unix epoch. For example, 0 is 1
                // Jan 1970 UTC, shown as "Thu, 01/01" on a device set to UTC. Day names are always
                // English, whatever the device locale.
                System.DateTime utc = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
                System.DateTime time = utc.AddMilliseconds(timeStamp).ToLocalTime();
                return time.ToString("ddd, dd/MM", System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
            }

            public void OnPageScrollStateChanged(int state)
            {
            }

            public void OnPageSelected(int position)
            {
            }
        }
    }
}
