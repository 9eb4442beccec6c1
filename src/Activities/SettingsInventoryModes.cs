/*
 * Lets the user choose between normal and offline stock-take mode, stored in the default shared
 * preferences under Defs.SharedPrefs.InventoryModes as 1 for normal and 2 for offline. OnCreate
 * reads the stored value, checks the matching radio button and sets
 * InventoryActivity.inventoryModeState. Saving writes the choice and updates the same static. It
 * also asks SQLiteController to delete the history of the mode being left, then finishes. Cancel
 * only finishes.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Views;
using Android.Widget;
using Logistik.Controllers;
using Logistik.Helpers;
using Logistik.Models;

namespace Logistik.Activities
{
    [Activity(Label = "@string/StockTake")]
    public class SettingsInventoryModes : Activity
    {
        #region "Fields"

        RadioButton normalmodeRadio;
        RadioButton offlinemodeRadio;
        ISharedPreferences _prefs;
        ISharedPreferencesEditor _editor;
        #endregion

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.InventorySettings_Activity);

            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            normalmodeRadio = FindViewById<RadioButton>(Resource.Id.normalradiobtn);
            offlinemodeRadio = FindViewById<RadioButton>(Resource.Id.offlineradiobtn);
            var savemodesBtn = FindViewById<Button>(Resource.Id.savebtn);
            // This button acts as Cancel: it closes the screen without saving.
            var cancelmodesBtn = FindViewById<Button>(Resource.Id.logoutBtn);

            savemodesBtn.Click += savemodesBtn_Click;
            cancelmodesBtn.Click += cancelmodelBtn_Click;

            _prefs = PreferenceManager.GetDefaultSharedPreferences(this);
            // A missing key yields 1, so a first run shows normal mode.
            var state = _prefs.GetInt(Defs.SharedPrefs.InventoryModes, 1);
            // Opening this screen also sets the static mode, even if the user cancels.
            PopulateDefaultRadioByState(state);
        }




        void cancelmodelBtn_Click(object sender, EventArgs e)
        {
            Finish();
        }

        public override void Finish()
        {
            try
            {
                // Perform garbage collection
                GC.Collect();
            }
            catch { }
            base.Finish();
        }



        /// <summary>
        /// Saves the selected inventory mode and closes the activity.
        /// </summary>
        void savemodesBtn_Click(object sender, EventArgs e)
        {
            _prefs = PreferenceManager.GetDefaultSharedPreferences(this);
            _editor = _prefs.Edit();
            
            // Whenever the normal radio is not checked, the choice is saved as offline.
            if (normalmodeRadio.Checked)
            {
                _editor.PutInt(Defs.SharedPrefs.InventoryModes, 1);
                InventoryActivity.inventoryModeState = Defs.InventoryModeStates.NormalState;
                // Deletes the history of the mode being left; choosing normal deletes offline
                // history and the other branch does the reverse. This runs even when the mode did
                // not change.
                SQLiteController.DeleteHistoryWhenInventoryModesChanged(Defs.InventoryModeStates.OfflineState);
            }
            else
            {
                _editor.PutInt(Defs.SharedPrefs.InventoryModes, 2);
                InventoryActivity.inventoryModeState = Defs.InventoryModeStates.OfflineState;
                SQLiteController.DeleteHistoryWhenInventoryModesChanged(Defs.InventoryModeStates.NormalState);
            }
            

            // Commit writes synchronously, so the value is stored before Finish.
            _editor.Commit();
            
            Finish();
        }

        void PopulateDefaultRadioByState(int state)
        {
            // A stored value other than 1 or 2 leaves both radios unchecked and the static
            // unchanged; saving from that state stores 2.
            switch (state)
            {
                case 1:
                    normalmodeRadio.Checked = true;
                    InventoryActivity.inventoryModeState = Defs.InventoryModeStates.NormalState;
                    break;
                case 2:
                    offlinemodeRadio.Checked = true;
                    InventoryActivity.inventoryModeState = Defs.InventoryModeStates.OfflineState;
                    break;
            }

            
        }


        /// <summary>
        /// Home (up) is enabled in OnCreate and acts as Back here; the base handler still runs
        /// afterwards.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    OnBackPressed();
                    break;

                default:
                    return base.OnOptionsItemSelected(item);
            }

            return base.OnOptionsItemSelected(item);
        }

    }
}
