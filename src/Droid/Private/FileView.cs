/*
 * Renders a file message as a horizontal row: an icon on the left and, to its right, the file name
 * above its size. Update parses the row's Contents as JSON into a FileMeta. Only when that meta is
 * valid does it fill the name and a readable size, then choose the icon from the row's state and
 * flow and the background from the flow. The row's width comes from RowItemViewLength.MidWidth()
 * rather than the parent.
 */
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Net;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Ghost.Droid.Util;
using Ghost.Shared.Core;

namespace Ghost.Droid.Private
{
    public class FileView : LinearLayout
    {
        private TextView nameView;
        private TextView sizeView;
        private ImageView iconView;
        /// <summary>
        /// Drawable resource id shown in place of the transfer icon once the row's state is past
        /// Flowing.
        /// </summary>
        private readonly int thumbResID;
        public FileView(Context context, int thumbResID) : base(context)
        {
            this.thumbResID = thumbResID;
            InitView();
        }
        private void InitView()
        {
            Orientation = Android.Widget.Orientation.Horizontal;
            SetGravity(GravityFlags.Left);

            AddView(CreateIconView());
            AddView(CreateRightView());

            int padding = PXConvertor.GetInstance().ToPX(10);
            SetPadding(padding, padding, padding, padding);
             
            // A fixed mid width lets rows of different flows share one size regardless of name
            // length.
            LayoutParameters = new LayoutParams(RowItemViewLength.MidWidth(), ViewGroup.LayoutParams.WrapContent);
        }

        private TextView CreateName()
        {
            nameView = new TextView(Context);
            nameView.SetTextSize(Android.Util.ComplexUnitType.Sp, 19);
            nameView.SetTextColor(new Color(220, 79, 2));
            nameView.SetSingleLine();
            // With a single line and middle ellipsis, a long name keeps its start and its
            // extension, e.g. "holiday…2019.pdf".
            nameView.Ellipsize = TextUtils.TruncateAt.Middle;
            nameView.SetPadding(0, 0, 0, PXConvertor.GetInstance().ToPX(10));
            // Right gravity aligns the name with the size text below it.
            nameView.Gravity =  GravityFlags.Right;

            return nameView;
        }
        private TextView CreateSize()
        {
            sizeView = new TextView(Context);
            sizeView.SetTextSize(Android.Util.ComplexUnitType.Sp, 19);
            sizeView.SetTextColor(new Color(220, 79, 2));
            sizeView.SetSingleLine();
            sizeView.Gravity = GravityFlags.Right;

            return sizeView;
        }
        private View CreateRightView()
        {
            LinearLayout linearLayout = new LinearLayout(Context)
            {
                Orientation = Android.Widget.Orientation.Vertical,
                LayoutParameters = new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent),
            };

            linearLayout.AddView(CreateName());
            linearLayout.AddView(CreateSize());

            return linearLayout;
        }
        private ImageView CreateIconView()
        {
            iconView = new ImageView(Context);
            // Generic file icon shown until the first valid Update replaces it.
            iconView.SetImageResource(Resource.Drawable.ic_icons8_file_50);
            iconView.SetScaleType(ImageView.ScaleType.Center);
            int padding = PXConvertor.GetInstance().ToPX(10);
            iconView.SetPadding(padding, padding, padding, padding);

            return iconView;
        }
        private void UpdateName(FileMeta meta)
        {
            if (nameView == null)
            {
                return;
            }

            nameView.Text = meta.Name;
        }
        private void UpdateIcon(Row row)
        {
            if (iconView == null)
            {
                return;
            }

            // Relies on the order of Row.StateEnum: states up to Flowing show the transfer
            // arrow, and later states show the thumbnail given to the constructor.
            if (row.State <= Row.StateEnum.Flowing)
            {
                // Up to and including Flowing, outbound rows show the upload icon and inbound rows
                // the download icon.
                iconView.SetImageResource(row.Flow == Row.FlowEnum.OutBound ? Resource.Drawable.tool_upload : Resource.Drawable.tool_download);

            } else
            {
                iconView.SetImageResource(thumbResID);
            }
        }
        private void UpdateBackground(Row row)
        {
            // Outbound rows are amber (252,192,11) and all others white. The colour is reset on
            // each valid Update, so a reused view follows the row it is given.
            SetBackgroundColor(row.Flow == Row.FlowEnum.OutBound ? new Color(252, 192, 11) : Color.White);
        }
        private void UpdateSize(FileMeta meta)
        {
            if (sizeView == null)
            {
                return;
            }

            // A negative size leaves the text as it was. Thresholds are binary and show one
            // decimal with group separators in the current culture: 1023 gives "1023 B", 1536
            // gives "1.5 KB", and 5,242,880 gives "5.0 MB".
            long size = meta.Size;
            if (size >= 0)
            {
                if (size < 1024)
                {
                    sizeView.Text = size + " B";
                }
                else if (size < 1024 * 1024)
                {
                    double kb = size / 1024.00;
                    sizeView.Text = kb.ToString("N1") + " KB";
                }
                else
                {
                    double mb = size / 1024.00 / 1024.00;
                    sizeView.Text = mb.ToString("N1") + " MB";
                }
            }
        }

        public void Update(Row row)
        {
            // When the meta is invalid, Update returns before touching any view, so the row keeps
            // whatever it showed before.
            FileMeta model = FileMeta.ConvertFromJson(row.Contents);
            if (!model.IsValid())
            {
                return;
            }

            UpdateName(model);
            UpdateSize(model);
            // The icon and background depend on the row rather than the meta, but they still only
            // change when the meta is valid.
            UpdateIcon(row);
            UpdateBackground(row);
        }
    }
}
