/*
 * Shows or hides the on-screen keyboard through the activity's input method service, first moving
 * focus to or away from the given view.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Views.InputMethods;

namespace Logistik.Common.Helpers
{
    public class ShowHideKeyboard
    {
        /// <summary>
        /// Visar upp ett tangentbord för input. 
        /// </summary>
        public static void ShowKeyboard(View pView, Activity activity) 
        {
            // Focus goes to the view first so that typed input reaches it; the next call toggles,
            // so a keyboard that is already open may close.
            pView.RequestFocus();
            
            ((InputMethodManager)activity.GetSystemService(Context.InputMethodService)).ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.ImplicitOnly);
        }

        /// <summary>
        /// Döljer tangentbordet ifrån brukaren.
        /// </summary>
        public static void HideKeyboard(View pview, Activity activity) 
        {
            // Removes focus, then hides the keyboard for the window that holds the view.
            pview.ClearFocus();
            
            // https://stackoverflow.com/questions/963783/android-hiding-virtual-keyboard
            ((InputMethodManager)activity.GetSystemService(Context.InputMethodService)).HideSoftInputFromWindow(pview.WindowToken, 0);
        }

        /// <summary>
        /// Döljer tangentbordet ifrån brukaren med endast med en aktivitet skickad
        /// </summary>
        public static void HideKeybordFromActivity(Activity activity)
        {
            // Without a focused view there is no window token to use, so nothing is done.
            View view = activity.CurrentFocus;
            if (view != null)
            {
                view.ClearFocus();

                // https://stackoverflow.com/questions/963783/android-hiding-virtual-keyboard
                ((InputMethodManager)activity.GetSystemService(Context.InputMethodService)).HideSoftInputFromWindow(view.WindowToken, 0);
            }
        }
    }
}
