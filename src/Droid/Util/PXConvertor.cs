namespace Ghost.Droid.Util {
   /// <summary>
   /// Converts density-independent units to pixels by the display density.
   /// </summary>
   public class PXConvertor {

      private static PXConvertor instance;

      private PXConvertor() {
      }

      public static PXConvertor GetInstance() {
         if (instance == null) {
            instance = new PXConvertor();
         }
         return instance;
      }

      public int ToPX(int dp) {
         float density = App.GetInstance().Resources.DisplayMetrics.Density;
         return (int)(dp * density + 0.5f);
      }
   }
}
