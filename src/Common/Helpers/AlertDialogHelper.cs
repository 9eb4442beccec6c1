/*
 * Builds alert dialogs: one method returns a titled builder for the caller to finish, and the
 * other returns a finished two-button dialog that cannot be cancelled.
 */
using System;
using Android.App;
using Android.Content;

namespace Logistik.Common.Helpers
{
    public class AlertDialogHelper
    {
        #region SearchDialog

        /// <summary>
        /// Returns the builder rather than a dialog so the caller can still add buttons, an input
        /// view or other settings before creating it.
        /// </summary>
        public AlertDialog.Builder CreateSearchDialog(Context context, string title, string message)
        {
            var alert = new AlertDialog.Builder(context);

            alert.SetTitle(title);
            alert.SetMessage(message);

            return alert;
        }

        #endregion

        #region Dialog

        public Dialog CreateDialog(Context context, string title, string message, string positiveButtonTitle,
            EventHandler<DialogClickEventArgs> positiveButtonEvent, string negativeButtonTitle,
            EventHandler<DialogClickEventArgs> negativeButtonEvent)
        {
            var alert = new AlertDialog.Builder(context);

            alert.SetTitle(title);
            alert.SetMessage(message);
            alert.SetPositiveButton(positiveButtonTitle, positiveButtonEvent);
            alert.SetNegativeButton(negativeButtonTitle, negativeButtonEvent);
            // Back presses and outside taps cannot close it, so one of the two buttons must be
            // pressed.
            alert.SetCancelable(false);
            alert.SetIcon(17301659);

            var dialog = alert.Create();

            return dialog;
        }

        #endregion
    }
}
