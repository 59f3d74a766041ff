/*
 * Horizontal banner with a "New message received" label and a down-arrow image. It is padded by 10
 * on every side and has 10 margins on the left, right and bottom, each value converted through
 * PXConvertor. Its layout parameters are FrameLayout ones with bottom gravity, so in a FrameLayout
 * parent it sits on the bottom edge at full width.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Util;
using Android.Graphics;
using Ghost.Droid;
using Ghost.Droid.Util;

public class ScollToBottomView : LinearLayout
{
	public ScollToBottomView(Context context) : base(context)
	{
		InitView();
	}

	public void InitView()
	{
		var layout = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
		{
			Gravity = GravityFlags.Bottom
		};

		var offset = PXConvertor.GetInstance().ToPX(10);

		SetPadding(offset, offset, offset, offset);

		Orientation = Orientation.Horizontal;

		layout.SetMargins(PXConvertor.GetInstance().ToPX(10),
			0,
			PXConvertor.GetInstance().ToPX(10),
			PXConvertor.GetInstance().ToPX(10)
		);

		LayoutParameters = layout;

		SetBackgroundResource(Resource.Drawable.scroll_bottom_background);

		AddView(CreateText());
		AddView(CreateArrow());
	}

	private TextView CreateText()
	{
		var view = new TextView(Context)
		{
			Text = "New message received"
		};

		view.SetTextSize(ComplexUnitType.Sp, 24);
		view.SetTextColor(new Color(252, 158, 11));

		var layout = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

		// Weight 1 lets the label take all the spare width, which pushes the arrow to the right
		// end.
		layout.Weight = 1;

		view.LayoutParameters = layout;

		return view;
	}

	private ImageView CreateArrow()
	{
		var view = new ImageView(Context);

		view.SetBackgroundColor(Color.Transparent);
		view.SetImageResource(Resource.Drawable.arrow_down);
		view.SetScaleType(ImageView.ScaleType.Center);

		// Weight 0 keeps the arrow at its natural size, and the gravity centres it vertically
		// beside the label.
		var layout = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent)
		{
			Weight = 0,
			Gravity = GravityFlags.CenterVertical | GravityFlags.Right
		};

		view.LayoutParameters = layout;

		return view;
	}
}
