/*
 * Hands out colors from a fixed 13-entry table, either by stepping a shared static index that
 * wraps to zero or by direct lookup with a kollinr index, and wraps them in drawables used as
 * button backgrounds.
 */
using System.Linq;

namespace Logistik.Common.Helpers
{
    public static class ColorHelper
    {
        #region FIELDS

        /// <summary>
        /// Every caller shares this index: GetNextColor advances it and GetSetCurrectColor reads
        /// it, so calls from different screens affect each other's sequence.
        /// </summary>
        public static int ColorIndex;

        #endregion

        #region METHODS

        // Gå till färgtabell och returnera nästa färg i indexordning, gå till 0 om vi passerat längden av färgtabellen.
        public static int GetNextColor()
        {
            // Är vi kommit fram till sista platsen i havstabellen?
            if (++ColorIndex >= Colors.Count()) ColorIndex = 0;

            // The index is incremented before it is used, so starting from 0 the first color
            // handed out is index 1; at 12 the increment reaches 13, which equals the table
            // length, so the index wraps to 0.
            return ColorIndex;
        }

        // Gå till färgtabell och returnera och returner nästa färg i indexordning
        public static Android.Graphics.Color GetSetNextColor()
        {
            // Advances the shared index and then returns the color at the new position.
            return new Android.Graphics.Color(Colors[GetNextColor()]);
        }

        // Gå till färgtabell och returnera aktuell färg
        public static Android.Graphics.Color GetSetCurrectColor()
        {
            // Reads the current index without moving it, so repeated calls return the same color.
            return new Android.Graphics.Color(Colors[ColorIndex]);
        }

        /// <summary>
        /// Ovalt knapp med kolli text, ingen kant, bara färg
        /// </summary>
        public static Android.Graphics.Drawables.GradientDrawable SetColorandOvalBtn(Android.Graphics.Color color)
        {
            var gradientDrawable = new Android.Graphics.Drawables.GradientDrawable();
            
            gradientDrawable.SetColor(color);
            
            gradientDrawable.SetCornerRadius(10);
            
            gradientDrawable.SetShape(Android.Graphics.Drawables.ShapeType.Oval);
            
            // Gives the drawable an intrinsic size of 30 by 30 pixels.
            gradientDrawable.SetSize(30, 30);

            return gradientDrawable;
        }

        /// <summary>
        /// Skapar en rektangulär bakgrund i färgen för kollinumret.
        /// </summary>
        public static Android.Graphics.Drawables.GradientDrawable SetKolliOnBtnByKolliNr(int kollinr)
        {
            // kollinr is used directly as a table index, so it must be 0 to 12; 0 gives Gray and
            // any other value throws.
            var color = new Android.Graphics.Color(Colors[kollinr]);
            
            var gradientDrawable = new Android.Graphics.Drawables.GradientDrawable();
            
            gradientDrawable.SetColor(color);
            
            gradientDrawable.SetCornerRadius(5);
            
            gradientDrawable.SetShape(Android.Graphics.Drawables.ShapeType.Rectangle);

            return gradientDrawable;
        }

        /// <summary>
        /// Scales red, green and blue by factor and keeps alpha unchanged; for example, factor 0.8
        /// turns a channel of 200 into 160, and negative results are clamped to 0.
        /// </summary>
        public static int darker(int color, float factor)
        {
            int a = Android.Graphics.Color.GetAlphaComponent(color);
            int r = Android.Graphics.Color.GetRedComponent(color);
            int g = Android.Graphics.Color.GetGreenComponent(color);
            int b = Android.Graphics.Color.GetBlueComponent(color);

            return Android.Graphics.Color.Argb(a, System.Math.Max((int)(r * factor), 0), System.Math.Max((int)(g * factor), 0), System.Math.Max((int)(b * factor), 0));
        }

        /// <summary>
        /// Uses the same direct table lookup as SetKolliOnBtnByKolliNr, with the same 0 to 12
        /// range.
        /// </summary>
        internal static Android.Graphics.Color GetColorByKolliNr(int kollinr)
        {
            return new Android.Graphics.Color(Colors[kollinr]);
        }

        /// <summary>
        /// 1. Gray
        /// 2. Forestgreen
        /// 3. Orange
        /// 4. Purple
        /// 5. Cornflower
        /// 6. Red
        /// 7. Lime
        /// 8. Blue
        /// 9. Darkred
        /// 10. Cyan
        /// 11. Indigo
        /// 12. Yellow
        /// 13. Darkgreen
        /// </summary>
        public static int[] Colors = new int[]
        {
            Android.Graphics.Color.Gray,
            Android.Graphics.Color.ForestGreen,
            Android.Graphics.Color.Orange,
            Android.Graphics.Color.Purple,
            Android.Graphics.Color.CornflowerBlue,
            Android.Graphics.Color.Red,
            Android.Graphics.Color.Lime,
            Android.Graphics.Color.Blue,
            Android.Graphics.Color.DarkRed,
            Android.Graphics.Color.Cyan,
            Android.Graphics.Color.Indigo,
            Android.Graphics.Color.Yellow,
            Android.Graphics.Color.DarkGreen
        };

        #endregion //ENDOFMETHODS
    }
}
