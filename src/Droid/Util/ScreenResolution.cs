/*
 * Lazily measures the real display size through the window manager and caches it in one shared
 * instance. Whichever of Width or Height runs first fills both fields, and later calls reuse those
 * values without measuring again.
 */
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Content;
using Android.Views;

namespace Ghost.Droid.Util {
   public class ScreenResolution {

      private static ScreenResolution instance;
      /// <summary>
      /// -1 marks a size that has not been measured yet.
      /// </summary>
      private int screenWidth = -1;
      private int screenHeight = -1;

      private ScreenResolution() {
      }

      public static ScreenResolution GetInstance() {
         if (instance == null) {
            instance = new ScreenResolution();
         }
         return instance;
      }

      private void SetResolution() {
         IWindowManager wm = App.GetInstance().BaseContext.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
         DisplayMetrics displayMetrics = new DisplayMetrics();
         wm.DefaultDisplay.GetRealMetrics(displayMetrics);
         // In landscape the measured sides are swapped, so the values stay in portrait terms: a
         // 1080x2340 display measured as 2340 wide in landscape still gives Width 1080 and Height
         // 2340.
         if (!IsLandscape()) {
            screenHeight = displayMetrics.HeightPixels;
            screenWidth = displayMetrics.WidthPixels;
         } else {
            screenWidth = displayMetrics.HeightPixels;
            screenHeight = displayMetrics.WidthPixels;
         }
      }

      private bool IsLandscape() {
         if (App.GetInstance().BaseContext.Resources.Configuration.Orientation == Android.Content.Res.Orientation.Landscape) {
            return true;
         }
         return false;
      }

      public int Width() {
         if (screenWidth == -1) {
            SetResolution();
         }
         return screenWidth;
      }

      public int Height() {
         if (screenHeight == -1) {
            SetResolution();
         }
         return screenHeight;
      }
   }
}
