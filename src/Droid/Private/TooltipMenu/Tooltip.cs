/*
 * Shows a popup action menu for one message row as a transparent overlay that fills the current
 * activity. Construction builds the menu, a panel of icon buttons plus an arrow pointing at the
 * anchor view, and shifts it vertically to sit just below or above the anchor. Show attaches the
 * overlay to the activity and Dismiss detaches it. A button tap dismisses the overlay and then
 * reports its SelectType to the callback, while any other tap the overlay receives only dismisses
 * it. Coordinates records a view's on-screen rectangle for the placement math.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Ghost.Droid.Util;
using Ghost.Shared.Core;

namespace Ghost.Droid.Private.TooltipMenu
{
    public class Tooltip : LinearLayout
    {
        private readonly Action<SelectType> selectEvent;
        private readonly View anchorView;
        private readonly Row row;

        /// <summary>
        /// The context must be an Activity, since ActionBarHeight and Show cast it, and the
        /// anchor's parent must be a ViewGroup. Placement is computed here, once, from the anchor's
        /// current screen position and size.
        /// </summary>
        public Tooltip(Context context, View anchorView, Row row, Action<SelectType> selectEvent) : base(context)
        {
            this.selectEvent = selectEvent;
            this.anchorView = anchorView;
            this.row = row;
            InitView();
        }

        private void InitView()
        {
            SetBackgroundColor(Color.Transparent);
            Click += ClickEvent;
            Orientation = Orientation.Vertical;
            

            // The menu is added before it is positioned, and measured with unspecified specs (0) so
            // its height is known.
            LinearLayout menu = CreateDialog();
            AddView(menu);

            Coordinates anchor = new Coordinates(anchorView);
            Coordinates parent = new Coordinates((ViewGroup)anchorView.Parent);
            menu.Measure(0, 0);
            int height = menu.MeasuredHeight;
            // Both offsets are measured from the parent's top plus the action bar height. Below
            // the anchor, the menu's top meets the anchor's bottom; above it, the menu's bottom
            // meets the anchor's top. Example: an anchor 400 px below the parent, a 150 px action
            // bar and a 200 px tall menu give 400 + 150 - 200 = 350.
            if (IsUpArrow())
            {
                menu.TranslationY = anchor.Top - parent.Top + ActionBarHeight() + anchor.Height;
            }
            else
            {
                menu.TranslationY = anchor.Top - parent.Top + ActionBarHeight() - height;
            }
        }

        /// <summary>
        /// Resolves the theme's actionBarSize attribute to pixels, and returns 0 when the theme
        /// does not define it.
        /// </summary>
        private int ActionBarHeight()
        {
            Android.App.Activity activity = (Android.App.Activity)Context;
            TypedValue typedValue = new TypedValue();
            int height = 0;
            if (activity.Theme.ResolveAttribute(Android.Resource.Attribute.ActionBarSize, typedValue, true))
            {
                height = TypedValue.ComplexToDimensionPixelSize(typedValue.Data, activity.Resources.DisplayMetrics);
            }
            return height;
        }

        /// <summary>
        /// Adds a button and a divider for each allowed action in the fixed order Copy, Open,
        /// Cancel, Resume, Remove. It then hides the last divider so that dividers sit only between
        /// buttons. Copy is offered only for text rows, and with no allowed action the panel is
        /// empty.
        /// </summary>
        private LinearLayout CreateBody()
        {
            LinearLayout layout = new LinearLayout(Context)
            {
                Orientation = Orientation.Horizontal
            };
            layout.SetBackgroundResource(Resource.Drawable.Panel);
            layout.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

            LinearLayout split = null;
            if (IsCopyable())
            {
                layout.AddView(CreateButton(Context, "Copy", Resource.Drawable.Split_Copy, Tooltip.SelectType.Copy));
                split = CreateSplit(Context);
                layout.AddView(split);
            }
            if (row.IsOpenable())
            {
                layout.AddView(CreateButton(Context, "Open", Resource.Drawable.Split_Open, Tooltip.SelectType.Open));
                split = CreateSplit(Context);
                layout.AddView(split);
            }
            if (row.IsCancelable())
            {
                layout.AddView(CreateButton(Context, "Cancel", Resource.Drawable.Split_Close, Tooltip.SelectType.Cancel));
                split = CreateSplit(Context);
                layout.AddView(split);
            }
            if (row.IsResumeable())
            {
                layout.AddView(CreateButton(Context, "Resume", Resource.Drawable.Split_Resume, Tooltip.SelectType.Resume));
                split = CreateSplit(Context);
                layout.AddView(split);
            }
            if (IsRemovable())
            {
                layout.AddView(CreateButton(Context, "Remove", Resource.Drawable.Split_Remove, Tooltip.SelectType.Remove));
                split = CreateSplit(Context);
                layout.AddView(split);
            }
            if (split != null)
            {
                split.Visibility = ViewStates.Gone;
            }
            return layout;
        }

        /// <summary>
        /// Stacks the arrow and the panel so the arrow sits on the anchor's side: above the panel
        /// when the menu opens below the anchor, and below it otherwise. IsUpArrow is called again
        /// here and recomputes both coordinate sets on each call.
        /// </summary>
        private LinearLayout CreateDialog()
        {
            LinearLayout layout = new LinearLayout(Context);
            LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            layout.LayoutParameters = layoutParams;
            layout.Orientation = Orientation.Vertical;

            LinearLayout menu = CreateBody();
            ImageView arrow = CreateArrow(IsUpArrow());

            if (IsUpArrow())
            {
                layout.AddView(arrow);
                layout.AddView(menu);
            }
            else
            {
                layout.AddView(menu);
                layout.AddView(arrow);
            }

            
            // Outbound rows pin the arrow and the whole menu to the right edge, and all other rows
            // to the left. The arrow is inset by ToPX(10) and the menu by ToPX(5). The cast holds
            // because CreateArrow gives the arrow LinearLayout parameters.
            if (row.Flow == Row.FlowEnum.OutBound)
            {
                ((LinearLayout.LayoutParams)arrow.LayoutParameters).Gravity = GravityFlags.Right;
                arrow.SetPadding(0, 0, PXConvertor.GetInstance().ToPX(10), 0);
                layoutParams.Gravity = GravityFlags.Right;
                layout.SetPadding(0, 0, PXConvertor.GetInstance().ToPX(5), 0);
            }
            else
            {
                ((LinearLayout.LayoutParams)arrow.LayoutParameters).Gravity = GravityFlags.Left;
                arrow.SetPadding(PXConvertor.GetInstance().ToPX(10), 0, 0, 0);
                layoutParams.Gravity = GravityFlags.Left;
                layout.SetPadding(PXConvertor.GetInstance().ToPX(5), 0, 0, 0);
            }

            return layout;
        }

        /// <summary>
        /// Returns true when the anchor's top is no more than ToPX(62) below its parent's top, so
        /// the menu opens below anchors near the top and above all others.
        /// </summary>
        private bool IsUpArrow()
        {
            Coordinates anchor = new Coordinates(anchorView);
            Coordinates parent = new Coordinates((ViewGroup)anchorView.Parent);

            if (anchor.Top - parent.Top > PXConvertor.GetInstance().ToPX(62))
            {
                return false;
            }

            return true;
        }

        private ImageView CreateArrow(bool up)
        {
            ImageView arrow = new ImageView(Context);
            arrow.SetBackgroundColor(Color.Transparent);
            if (up)
            {
                arrow.SetImageResource(Resource.Drawable.Top_Arrow);
            }
            else
            {
                arrow.SetImageResource(Resource.Drawable.Bottom_Arrow);
            }
            arrow.SetScaleType(ImageView.ScaleType.Center);
            LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            arrow.LayoutParameters = layoutParams;
            return arrow;
        }

        /// <summary>
        /// Builds a black ToPX(2)-wide line inside a wrapper that matches the panel's height.
        /// </summary>
        private LinearLayout CreateSplit(Context context)
        {
            LinearLayout layout = new LinearLayout(context);
            LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
            layout.LayoutParameters = layoutParams;
            layout.SetPadding(0, 0, 0, 0);
            View view = new View(context);
            view.SetBackgroundColor(Color.Black);
            LinearLayout.LayoutParams imageLayoutParams = new LinearLayout.LayoutParams(PXConvertor.GetInstance().ToPX(2), ViewGroup.LayoutParams.WrapContent);
            view.LayoutParameters = imageLayoutParams;
            layout.AddView(view);
            return layout;
        }

        private bool IsCopyable()
        {
            if (row.Format == Row.FormatEnum.Text)
            {
                return true;
            }
            return false;
        }

        private bool IsRemovable()
        {
            // Relies on the state enum order: any state ordered before Completed cannot be removed.
            if (row.State < Row.StateEnum.Completed)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stacks the icon over its label. The click handler removes the overlay before invoking
        /// the callback, so the callback runs with the tooltip already detached, and a null
        /// callback only dismisses.
        /// </summary>
        private LinearLayout CreateButton(Context context, string text, int resID, SelectType type)
        {
            LinearLayout layout = new LinearLayout(context);
            LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            layout.LayoutParameters = layoutParams;
            layout.SetPadding(0, 0, 0, 0);
            layout.SetBackgroundColor(Color.Transparent);
            layout.Orientation = Orientation.Vertical;
            layout.SetGravity(GravityFlags.Center);
            TextView title = new TextView(context);
            LinearLayout.LayoutParams titleLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            int padding = PXConvertor.GetInstance().ToPX(5);
            title.SetPadding(0, 0, 0, padding);
            title.Text = text;
            title.LayoutParameters = titleLayoutParams;
            title.SetTextColor(Color.White);
            title.SetTextSize(Android.Util.ComplexUnitType.Sp, 11);

            ImageView image = new ImageView(context);
            image.SetBackgroundColor(Color.Transparent);
            image.SetImageResource(resID);
            image.SetScaleType(ImageView.ScaleType.Center);
            image.SetPadding(0, padding, 0, 0);

            LinearLayout.LayoutParams imageLayoutParams = new LinearLayout.LayoutParams(
                PXConvertor.GetInstance().ToPX(52),
                PXConvertor.GetInstance().ToPX(30));

            image.LayoutParameters = imageLayoutParams;

            layout.AddView(image);
            layout.AddView(title);


            layout.Click += (sender, e) =>
            {
                Dismiss();
                selectEvent?.Invoke(type);
            };

            return layout;
        }

        /// <summary>
        /// Adds the overlay as extra activity content filling the window. Call this once per
        /// instance, because Android rejects adding a view that already has a parent.
        /// </summary>
        public void Show()
        {
            Android.Widget.FrameLayout.LayoutParams layoutParams = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            ((Android.App.Activity)Context).AddContentView(this, layoutParams);
        }

        /// <summary>
        /// Requires the overlay to be attached. Before Show or after an earlier Dismiss, Parent is
        /// null, so RemoveView is called on null and throws.
        /// </summary>
        public void Dismiss()
        {
            ((ViewGroup)Parent).RemoveView(this);
        }

        /// <summary>
        /// Taps not consumed by a button reach the overlay and close the menu without calling the
        /// callback.
        /// </summary>
        private void ClickEvent(object sender, EventArgs e)
        {
            Dismiss();
        }

        public enum SelectType
        {
            Open, Resume, Cancel, Copy, Remove
        }
    }

    /// <summary>
    /// Takes a snapshot of a view's screen rectangle in pixels at construction time; it does not
    /// follow later moves or resizes.
    /// </summary>
    public class Coordinates
    {
        public int Left { get; set; }
        public int Right { get; set; }
        public int Top { get; set; }
        public int Bottom { get; set; }

        public int Width => Right - Left;
        public int Height => Bottom - Top;

        /// <summary>
        /// GetLocationOnScreen gives the top-left corner, and right and bottom add the view's
        /// current size, so a view not yet laid out yields zero width and height.
        /// </summary>
        public Coordinates(View view)
        {
            int[] offset = new int[2];
            view.GetLocationOnScreen(offset);
            Left = offset[0];
            Right = Left + view.Width;
            Top = offset[1];
            Bottom = Top + view.Height;
        }
    }
}
