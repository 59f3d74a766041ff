/*
 * Feeds the gallery ViewPager one fragment per row, chosen by the row's format. Video rows get a
 * video fragment; image rows and any other format get an image fragment. The state-saving base
 * class creates fragments as their pages are reached and can destroy those far from view.
 */
using Android.Support.V4.App;
using Ghost.Shared.Core;
using System.Collections.Generic;

namespace Ghost.Droid.Gallery
{
    // ページャー用アダプタ
    public class PagerAdapter : FragmentStatePagerAdapter
    {
        private readonly List<Row> list;

        public PagerAdapter(FragmentManager manager, List<Row> list) : base(manager)
        {
            this.list = list;
        }

        public override int Count {
            get {
                return list.Count;
            }
        }

        public override Android.Support.V4.App.Fragment GetItem(int position)
        {
            var row = list[position];
            if (row.Format == Row.FormatEnum.Image) {
                return new GalleryImageFragment(list[position]);
            } else if (row.Format == Row.FormatEnum.Video) {
                return new GalleryVideoFragment(list[position]);
            }
            return new GalleryImageFragment(list[position]);
        }
    }
}
