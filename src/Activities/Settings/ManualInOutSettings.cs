/*
 * Shows eight checkboxes that mirror eight boolean preferences, four under ManualDeliveryIn_ keys
 * and four under ManualDeliveryOut_ keys. OnCreate reads each flag from the default shared
 * preferences, using its default when the key is missing. Save writes all eight back in one Commit
 * and closes the activity. Cancel closes it without writing, so unsaved ticks are lost.
 */
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;


namespace Logistik.Activities.Settings
{
    [Activity(Label = "Manuell In/ut - inställningar")]
    public class ManualInOutSettings : Activity
    {
        /// <summary>
        /// Each checkbox is tied to one preference key. OnCreate and SavemodesBtn_Click must use
        /// the same key for a box, or a saved value would not show up again.
        /// </summary>
        CheckBox prefsRemInProjectCB;
        CheckBox prefsInRemProfitCentreCB;
        CheckBox prefsInRemCommentCB;
        CheckBox prefsInRemAccountCB;
        CheckBox prefsOutRemAccountCB;
        CheckBox prefsOutRemProjectCB;
        CheckBox prefsOutRemProfitCentreCB;
        CheckBox prefsOutRemCommentCB;
        ISharedPreferences _prefs;
        ISharedPreferencesEditor _editor;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.settingsManualInOutView);
            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            prefsRemInProjectCB = FindViewById<CheckBox>(Resource.Id.settings_in_rem_Project_CB);
            prefsInRemProfitCentreCB = FindViewById<CheckBox>(Resource.Id.settings_in_rem_ProfitCentre_CB);
            prefsInRemCommentCB = FindViewById<CheckBox>(Resource.Id.settings_in_rem_comment_CB);
            prefsInRemAccountCB = FindViewById<CheckBox>(Resource.Id.settings_in_rem_account_CB);

            prefsOutRemProjectCB = FindViewById<CheckBox>(Resource.Id.settings_OutRemProject_CB);
            prefsOutRemProfitCentreCB = FindViewById<CheckBox>(Resource.Id.settings_OutRemProfitCentre_CB);
            prefsOutRemCommentCB = FindViewById<CheckBox>(Resource.Id.settings_OutRemComment_CB);
            prefsOutRemAccountCB = FindViewById<CheckBox>(Resource.Id.settings_OutRemAccount_CB);

            Button SaveModeBtn = FindViewById<Button>(Resource.Id.settingsSavemodesBtn);
            Button CancelModelBtn = FindViewById<Button>(Resource.Id.settingsCancelmodelBtn);

            SaveModeBtn.Click += SavemodesBtn_Click;
            CancelModelBtn.Click += CancelmodelBtn_Click;

            // Missing keys fall back to true for project and profit centre, and to false for
            // comments and account. For example, on a first run both project boxes start checked
            // and both comment boxes start unchecked.
            _prefs = PreferenceManager.GetDefaultSharedPreferences(this);
            prefsRemInProjectCB.Checked = _prefs.GetBoolean("ManualDeliveryIn_RememberProject", true);
            prefsInRemProfitCentreCB.Checked = _prefs.GetBoolean("ManualDeliveryIn_RememberProfitCentre", true);
            prefsInRemCommentCB.Checked = _prefs.GetBoolean("ManualDeliveryIn_RememberComments", false);
            prefsInRemAccountCB.Checked = _prefs.GetBoolean("ManualDeliveryIn_RememberAccount", false);

            prefsOutRemProjectCB.Checked = _prefs.GetBoolean("ManualDeliveryOut_RememberProject", true);
            prefsOutRemProfitCentreCB.Checked = _prefs.GetBoolean("ManualDeliveryOut_RememberProfitCentre", true);
            prefsOutRemCommentCB.Checked = _prefs.GetBoolean("ManualDeliveryOut_RememberComments", false);
            prefsOutRemAccountCB.Checked = _prefs.GetBoolean("ManualDeliveryOut_RememberAccount", false);
        }

        /// <summary>
        /// Forces a garbage collection before closing. The empty catch keeps base.Finish running
        /// even if the collect throws.
        /// </summary>
        public override void Finish()
        {
            try
            {
                // Korrigerar OutOfMemory Exception.
                // Orsakar en hel del korv i minnet som inte verkar städas så svinet städas efter ett tag.
                System.GC.Collect();
            }
            catch { }
            base.Finish();
        }

        private void CancelmodelBtn_Click(object sender, EventArgs e)
        {
            Finish();
        }
        /// <summary>
        /// Takes the state of all eight checkboxes at once, so a box the user never touched is also
        /// written with its shown value, which turns a default into a stored key.
        /// </summary>
        private void SavemodesBtn_Click(object sender, EventArgs e)
        {
            _prefs = PreferenceManager.GetDefaultSharedPreferences(this);
            _editor = _prefs.Edit();

            _editor.PutBoolean("ManualDeliveryIn_RememberProject", prefsRemInProjectCB.Checked);
            _editor.PutBoolean("ManualDeliveryIn_RememberProfitCentre", prefsInRemProfitCentreCB.Checked);
            _editor.PutBoolean("ManualDeliveryIn_RememberComments", prefsInRemCommentCB.Checked);
            _editor.PutBoolean("ManualDeliveryIn_RememberAccount", prefsInRemAccountCB.Checked);

            _editor.PutBoolean("ManualDeliveryOut_RememberProject", prefsOutRemProjectCB.Checked);
            _editor.PutBoolean("ManualDeliveryOut_RememberProfitCentre", prefsOutRemProfitCentreCB.Checked);
            _editor.PutBoolean("ManualDeliveryOut_RememberComments", prefsOutRemCommentCB.Checked);
            _editor.PutBoolean("ManualDeliveryOut_RememberAccount", prefsOutRemAccountCB.Checked);

            // Commit writes synchronously, so the values are stored before Finish closes the
            // activity.
            _editor.Commit();

            Finish();
        }
        /// <summary>
        /// Home acts as Back. Both branches return the base class's result for the item.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            var id = item.ItemId;
            if (id == Android.Resource.Id.Home)
            {
                OnBackPressed();
            }
            else return base.OnOptionsItemSelected(item);
            return base.OnOptionsItemSelected(item);
        }
    }
}
