/*
 * Builds a two-row playback control bar for a VideoPlayerView. The top row holds backward, play
 * and forward buttons, and the bottom row shows elapsed time, a seek bar and total time. The
 * constructor creates every child view at once and keeps the widgets in fields, which Update later
 * refreshes with the position, duration and playing state passed in from outside. Button clicks
 * and seek bar drags act on the player directly, calling ShowController first. The nested
 * ChangeListener turns a drag into SeekTo calls, pausing the player for the length of the touch
 * and starting it again on release.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Ghost.Droid.Util;

namespace Ghost.Droid.Gallery
{
	public class VideoControllerView : LinearLayout
	{
		private SeekBar seekBar;
		private TextView totalTime, currentTime;
		private readonly VideoPlayerView playerView;
		private ImageButton playButton, forwardButton, backwardButton;

		public VideoControllerView(Context context, VideoPlayerView playerView) : base(context)
		{
			// The player is stored before InitView runs, because the button handlers and
			// ChangeListener created there capture it.
			this.playerView = playerView;
			this.InitView();
		}

		private void InitView()
		{
			this.Orientation = Android.Widget.Orientation.Vertical;
			// Rows are added in this order, so the buttons sit above the time and seek bar row.
			this.AddView(this.CreateUpper());
			this.AddView(this.CreateLower());

			return;
		}

		private LinearLayout CreateUpper()
		{
			LinearLayout baseLayout = new LinearLayout(base.Context)
			{
				Orientation = Android.Widget.Orientation.Horizontal
			};

			LayoutParams layoutParams = new LayoutParams(
				LayoutParams.MatchParent,
				LayoutParams.MatchParent);
			layoutParams.SetMargins(0, 0, 0, PXConvertor.GetInstance().ToPX(20));
			baseLayout.LayoutParameters = layoutParams;

			baseLayout.AddView(this.CreateBackward());
			baseLayout.AddView(this.CreatePlay());
			baseLayout.AddView(this.CreateForward());

			return baseLayout;
		}

		private LinearLayout CreateLower()
		{
			LinearLayout baseLayout = new LinearLayout(base.Context)
			{
				Orientation = Android.Widget.Orientation.Horizontal
			};
			baseLayout.SetGravity(GravityFlags.CenterVertical);

			LayoutParams layoutParams = new LayoutParams(
				LayoutParams.MatchParent,
				LayoutParams.WrapContent);
			layoutParams.SetMargins(0, 0, 0, PXConvertor.GetInstance().ToPX(20));
			baseLayout.LayoutParameters = layoutParams;

			baseLayout.AddView(this.CreateCurrentTime());
			baseLayout.AddView(this.CreateSeekBar());
			baseLayout.AddView(this.CreateTotalTime());

			return baseLayout;
		}

		private TextView CreateCurrentTime()
		{
			this.currentTime = new TextView(base.Context);
			this.currentTime.Text = "00:00";
			this.currentTime.SetTextColor(Color.White);
			this.currentTime.SetTextSize(ComplexUnitType.Sp, 15f);

			LayoutParams layoutParams = new LayoutParams(
				LayoutParams.WrapContent,
				LayoutParams.WrapContent);
			// In the lower row both time labels take weight 0 and the seek bar takes weight 1, so
			// the seek bar fills whatever width the labels leave.
			layoutParams.Weight = 0f;
			this.currentTime.LayoutParameters = layoutParams;

			int px = PXConvertor.GetInstance().ToPX(20);
			this.currentTime.SetPadding(px, 0, 0, 0);

			return this.currentTime;
		}

		private TextView CreateTotalTime()
		{
			this.totalTime = new TextView(base.Context);
			this.totalTime.Text = "00:00";
			this.totalTime.SetTextColor(Color.White);
			this.totalTime.SetTextSize(ComplexUnitType.Sp, 15f);

			LayoutParams layoutParams = new LayoutParams(
				LayoutParams.WrapContent,
				LayoutParams.WrapContent)
			{
				Weight = 0f
			};
			this.totalTime.LayoutParameters = layoutParams;

			int px = PXConvertor.GetInstance().ToPX(20);
			this.totalTime.SetPadding(0, 0, px, 0);

			return this.totalTime;
		}

		private SeekBar CreateSeekBar()
		{
			this.seekBar = new SeekBar(base.Context);

			LayoutParams layoutParams = new LayoutParams(
				LayoutParams.MatchParent,
				LayoutParams.WrapContent)
			{
				Weight = 1f
			};
			this.seekBar.LayoutParameters = layoutParams;

			// A Max of 1000 gives progress in tenths of a percent; UpdateProgress and
			// ChangeListener both scale against seekBar.Max, so they stay consistent if this
			// changes.
			this.seekBar.Max = 1000;

			this.seekBar.SetThumb(base.Context.GetDrawable(Resource.Drawable.thumb));
			this.seekBar.ProgressDrawable = base.Context.GetDrawable(Resource.Drawable.progress);

			this.seekBar.SetOnSeekBarChangeListener(new ChangeListener(this.playerView));

			return this.seekBar;
		}

		private ImageButton CreatePlay()
		{
			this.playButton = new ImageButton(base.Context);
			this.playButton.SetImageResource(Resource.Drawable.play);
			this.playButton.SetBackgroundColor(Color.Transparent);
			// The click only pauses or starts the player; the icon switches between play and stop
			// on the next Update call, through UpdateState.
			this.playButton.Click += (object sender, EventArgs ev) =>
			{
				if (this.playerView == null)
				{
					return;
				}

				this.playerView.ShowController();
				if (this.playerView.IsPlaying())
				{
					this.playerView.Pause();
				}
				else
				{
					this.playerView.Start();
				}
			};

			LayoutParams layoutParams = new LayoutParams(
				LayoutParams.MatchParent,
				LayoutParams.WrapContent)
			{
				Weight = 1f,
				Gravity = GravityFlags.Center
			};
			this.playButton.LayoutParameters = layoutParams;

			return this.playButton;
		}

		private ImageButton CreateForward()
		{
			this.forwardButton = new ImageButton(base.Context);
			this.forwardButton.SetImageResource(Resource.Drawable.forward);
			this.forwardButton.SetBackgroundColor(Color.Transparent);
			this.forwardButton.Click += (object sender, EventArgs ev) =>
			{
				if (this.playerView == null)
				{
					return;
				}

				this.playerView.ShowController();
				if (this.playerView.CanSeekForward())
				{
					// Jumps 3000 ahead only when the target stays strictly before Duration; at
					// 58000 of 60000, for example, nothing happens rather than clamping to the
					// end.
					int seekSize = 3000;
					if (this.playerView.CurrentPosition() + seekSize < this.playerView.Duration())
					{
						this.playerView.SeekTo(this.playerView.CurrentPosition() + seekSize);
					}
				}
			};

			LayoutParams layoutParams = new LayoutParams(
				LayoutParams.WrapContent,
				LayoutParams.WrapContent)
			{
				Weight = 0f,
				Gravity = GravityFlags.Right
			};

			layoutParams.SetMargins(0, 0, PXConvertor.GetInstance().ToPX(20), 0);
			this.forwardButton.LayoutParameters = layoutParams;

			return this.forwardButton;
		}

		private ImageButton CreateBackward()
		{
			this.backwardButton = new ImageButton(base.Context);
			this.backwardButton.SetImageResource(Resource.Drawable.backward);
			this.backwardButton.SetBackgroundColor(Color.Transparent);
			this.backwardButton.Click += (object sender, EventArgs ev) =>
			{
				if (this.playerView == null)
				{
					return;
				}

				this.playerView.ShowController();
				if (this.playerView.CanSeekBackward())
				{
					int seekSize = 3000;
					// Backward seeks clamp at the start: at 2000, 2000 - 3000 is below 0, so it
					// seeks to 0.
					if (this.playerView.CurrentPosition() - seekSize < 0)
					{
						this.playerView.SeekTo(0);
					}
					else
					{
						this.playerView.SeekTo(this.playerView.CurrentPosition() - seekSize);
					}
				}
			};

			LayoutParams layoutParams = new LayoutParams(
				LayoutParams.WrapContent,
				LayoutParams.WrapContent)
			{
				Weight = 0f,
				Gravity = GravityFlags.Left
			};

			layoutParams.SetMargins(PXConvertor.GetInstance().ToPX(20), 0, 0, 0);
			this.backwardButton.LayoutParameters = layoutParams;

			return this.backwardButton;
		}

		private void UpdateTotal(int total)
		{
			if (this.totalTime == null)
			{
				return;
			}

			// Splits milliseconds with integer division: 125000 gives 2 minutes and 5 seconds,
			// shown as "02:05". Minutes are not wrapped into hours, so 3700000 shows "61:40".
			int minute = total / 1000 / 60;
			int second = total / 1000 % 60;

			this.totalTime.Text = string.Format("{0:00}", minute) + ":" + string.Format("{0:00}", second);

			return;
		}

		private void UpdateCurrent(int current)
		{
			if (this.currentTime == null)
			{
				return;
			}

			int minute = current / 1000 / 60;
			int second = current / 1000 % 60;

			this.currentTime.Text = string.Format("{0:00}", minute) + ":" + string.Format("{0:00}", second);

			return;
		}

		private void UpdateProgress(int current, int total)
		{
			if (this.seekBar == null)
			{
				return;
			}

			int progress = 0;
			// A total of zero or less leaves progress at 0 instead of dividing by zero.
			if (total > 0)
			{
				// The long cast keeps Max * current from overflowing int once current passes about
				// 2147483. Example: Max 1000, current 45000, total 180000 gives 1000 * 45000 /
				// 180000 = 250.
				progress = (int)((long)this.seekBar.Max * current / total);
			}

			// SetProgress with the animate flag exists only from API level 24 (N), so older
			// devices set Progress directly.
			if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
			{
				this.seekBar.SetProgress(progress, true);
			}
			else
			{
				this.seekBar.Progress = progress;
			}

			return;
		}

		/// <summary>
		/// Lets the owner push the player's state in one call; both time labels format their values
		/// as milliseconds.
		/// </summary>
		public void Update(int current, int total, bool isPlaying)
		{
			this.UpdateProgress(current, total);
			this.UpdateTotal(total);
			this.UpdateCurrent(current);
			this.UpdateState(isPlaying);

			return;
		}

		private void UpdateState(bool isPlaying)
		{
			if (this.playButton == null)
			{
				return;
			}

			if (isPlaying)
			{
				this.playButton.SetImageResource(Resource.Drawable.stop);
			}
			else
			{
				this.playButton.SetImageResource(Resource.Drawable.play);
			}

			return;
		}

		private class ChangeListener : Java.Lang.Object, SeekBar.IOnSeekBarChangeListener
		{
			private readonly VideoPlayerView playerView;
			/// <summary>
			/// True between OnStartTrackingTouch and OnStopTrackingTouch, which marks a drag in
			/// progress.
			/// </summary>
			private bool touched;

			public ChangeListener(VideoPlayerView playerView)
			{
				this.playerView = playerView;
			}

			public void OnProgressChanged(SeekBar seekBar, int progress, bool fromUser)
			{
				if (this.playerView == null)
				{
					return;
				}

				// Progress changes are ignored while the player is playing. OnStartTrackingTouch
				// pauses it first, so during a drag this check passes and the drag can seek.
				if (this.playerView.IsPlaying())
				{
					return;
				}

				// Only the user's own changes during a drag bracketed by OnStartTrackingTouch/
				// OnStopTrackingTouch seek; progress set by Update while the view reports state
				// arrives with fromUser false and is ignored, so it cannot feed back into SeekTo.
				if (!this.touched || !fromUser)
				{
					return;
				}

				this.playerView.ShowController();

				// Inverts the scaling in UpdateProgress: progress 250 of Max 1000 with Duration
				// 180000 seeks to 45000. The long cast again prevents int overflow.
				int pos = (int)((long)this.playerView.Duration() * progress / seekBar.Max);
				this.playerView.SeekTo(pos);
			}

			public void OnStartTrackingTouch(SeekBar seekBar)
			{
				// The flag is set before the null check, so it follows the gesture even when there
				// is no player.
				this.touched = true;
				if (this.playerView == null)
				{
					return;
				}

				this.playerView.Pause();
			}

			public void OnStopTrackingTouch(SeekBar seekBar)
			{
				this.touched = false;
				if (this.playerView == null)
				{
					return;
				}

				// Releasing the thumb always starts playback, whether or not the video was playing
				// before the drag.
				this.playerView.Start();
			}
		}
	}
}
