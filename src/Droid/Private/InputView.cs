/*
 * Builds the input row that BottomView places at the bottom of its frame. InitView stacks a
 * divider from CreateLine over a horizontal layout. That layout holds one ImageButton per TypeEnum
 * value, each made by its own Create method with a drawable, a transparent background and weight
 * 1. The view keeps no state beyond the callback, so everything a tap triggers is decided by
 * whoever receives the TypeEnum.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using System;

using Ghost.Droid.Util;

namespace Ghost.Droid.Private
{
    /// <summary>
    /// Row of six equal-weight buttons under a 1 dp grey divider; each tap reports its
    /// TypeEnum through inputEvent.
    /// </summary>
    public class InputView : LinearLayout
    {
        /// <summary>
        /// Receives every tap. If it is null, the ?. calls make all buttons do nothing.
        /// </summary>
        private readonly Action<TypeEnum> inputEvent;

        /// <summary>
        /// The declared order is the reverse of the on-screen order in a left-to-right layout:
        /// InitView adds RecordAudio leftmost and Text rightmost.
        /// </summary>
        public enum TypeEnum { Text, PickPhoto, PickFile, TakePhoto, RecordVideo, RecordAudio };
        public InputView(Context context, Action<TypeEnum> inputEvent) : base(context)
        {
            this.inputEvent = inputEvent;
            InitView();
        }
        private View CreateLine()
        {
            // The divider fills the width, with its height taken from PXConvertor.ToPX(1).
            var view = new View(Context)
            {
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, PXConvertor.GetInstance().ToPX(1))
            };
            view.SetBackgroundColor(new Color(170, 170, 170));
            return view;
        }
        private void InitView()
        {
            // Vertical, so the divider sits above the button row.
            this.Orientation = Orientation.Vertical;
            var lineUI = new LinearLayout(Context)
            {
                Orientation = Orientation.Horizontal,
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
            };
            // Add order fixes each button's position from left to right.
            lineUI.AddView(CreateRecordAudio());
            lineUI.AddView(CreateRecordVideo());
            lineUI.AddView(CreateTakePhoto());
            lineUI.AddView(CreatePickFile());
            lineUI.AddView(CreatePickPhoto());
            lineUI.AddView(CreateText());

            AddView(CreateLine());
            AddView(lineUI);
            SetBackgroundColor(Android.Graphics.Color.White);
            // FrameLayout params, because BottomView, the FrameLayout that adds this view, is its
            // parent; wrap height keeps the row at its buttons' height.
            LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
        }
        private ImageButton CreateText()
        {
            var imagButton = new ImageButton(Context);
            imagButton.SetImageResource(Resource.Drawable.text);
            imagButton.SetBackgroundColor(Android.Graphics.Color.Transparent);
            // With WrapContent width and weight 1, each button gets its icon width plus an equal
            // share of the leftover space. Icons of different widths therefore give buttons of
            // slightly different widths.
            var layout = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
            {
                Weight = 1
            };
            imagButton.LayoutParameters = layout;
            imagButton.Click += (e, m) =>
            {
                // BottomView opens its text panel for this value.
                inputEvent?.Invoke(TypeEnum.Text);
            };
            return imagButton;
        }
        private ImageButton CreatePickPhoto()
        {
            var imagButton = new ImageButton(Context);
            imagButton.SetImageResource(Resource.Drawable.picker);
            imagButton.SetBackgroundColor(Android.Graphics.Color.Transparent);
            var layout = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
            {
                Weight = 1
            };
            imagButton.LayoutParameters = layout;
            imagButton.Click += (e, m) =>
            {
                // BottomView opens an image-only picker for this value.
                inputEvent?.Invoke(TypeEnum.PickPhoto);
            };
            return imagButton;
        }
        private ImageButton CreatePickFile()
        {
            var imagButton = new ImageButton(Context);
            imagButton.SetImageResource(Resource.Drawable.file);
            imagButton.SetBackgroundColor(Android.Graphics.Color.Transparent);
            var layout = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
            {
                Weight = 1
            };
            imagButton.LayoutParameters = layout;
            imagButton.Click += (e, m) =>
            {
                // BottomView checks storage read permission before opening a picker for any file
                // type.
                inputEvent?.Invoke(TypeEnum.PickFile);
            };
            return imagButton;
        }
        private ImageButton CreateTakePhoto()
        {
            var imagButton = new ImageButton(Context);
            imagButton.SetImageResource(Resource.Drawable.take);
            imagButton.SetBackgroundColor(Android.Graphics.Color.Transparent);
            var layout = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
            {
                Weight = 1
            };
            imagButton.LayoutParameters = layout;
            imagButton.Click += (e, m) =>
            {
                // BottomView starts the camera with a new temp file as output.
                inputEvent?.Invoke(TypeEnum.TakePhoto);
            };
            return imagButton;
        }
        private ImageButton CreateRecordVideo()
        {
            var imagButton = new ImageButton(Context);
            imagButton.SetImageResource(Resource.Drawable.video);
            imagButton.SetBackgroundColor(Android.Graphics.Color.Transparent);
            var layout = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
            {
                Weight = 1
            };
            imagButton.LayoutParameters = layout;
            imagButton.Click += (e, m) =>
            {
                // BottomView starts video capture with a new temp file as output.
                inputEvent?.Invoke(TypeEnum.RecordVideo);
            };
            return imagButton;
        }
        private ImageButton CreateRecordAudio()
        {
            var imagButton = new ImageButton(Context);
            imagButton.SetImageResource(Resource.Drawable.audio);
            imagButton.SetBackgroundColor(Android.Graphics.Color.Transparent);
            var layout = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
            {
                Weight = 1
            };
            imagButton.LayoutParameters = layout;
            imagButton.Click += (e, m) =>
            {
                // BottomView checks record permission before showing its audio panel.
                inputEvent?.Invoke(TypeEnum.RecordAudio);
            };
            return imagButton;
        }
    }
}
