/*
 * Edits picklist options: whether picking writes to order rows or kolli rows, how kolli are
 * created, and whether the delivery module opens after picking. When the Figurator ERP is active,
 * it also offers a freight-export choice. That choice is stored on the active server record in
 * SQLite, not in shared preferences. OnCreate sets which sections are visible, loads the active
 * server and the stored preferences, and PopulateDefaultRadioByState restores the radio buttons
 * and Globals. Saving writes preferences, Globals and, for Figurator, the server record. The kolli
 * radio group is visible only while kolli rows are selected.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Android.OS;
using Android.Views;
using Android.Widget;
using Logistik.Common.Enums;
using Logistik.Controllers;
using Logistik.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using static Logistik.Defs;

namespace Logistik.Activities.Settings
{
    [Activity(Label = "@string/PicklistDashSettings")]
    public class PicklistSettings : Activity
    {
        /// <summary>
        /// Write-mode buttons; their choice is stored under PicklistSettingsWriteMode as a
        /// PickListSettingsWritMode name.
        /// </summary>
        private RadioButton writetoOrderRows;     
        private RadioButton writeToKolliRows;

        private ISharedPreferences _prefs;
        private ISharedPreferencesEditor _editor;
        private CheckBox openDeliveryModuleChk;

        /// <summary>
        /// Holds the two kolli-creation buttons; shown only when writing to kolli rows.
        /// </summary>
        private RadioGroup kolliRadioGroup;
        private RadioButton createManuallyKolli;
        private RadioButton createAutomaticalyKolli;

        private LinearLayout linearLayout7;
        private LinearLayout Printerlayout;
        private LinearLayout usingFraktExportLayout;
        /// <summary>
        /// Same two strings, in the same order, as the spinner entries built in
        /// SetUsingFraktExportSpinner, so an index here is a spinner position.
        /// </summary>
        private List<string> UsingFraktExportSettings = new List<string> { "Nej", "Ja" };
        private List<string> usingFraktExportOptions;
        private Spinner spinner_used_with_frakt_export;
        /// <summary>
        /// Loaded only when Figurator is active; the save handler changes and stores this same
        /// instance.
        /// </summary>
        private Logistik.Feature.Settings.SettingsServerModel activeServerModel;


        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.PicklistSettingsLayout);
            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);
            writetoOrderRows = FindViewById<RadioButton>(Resource.Id.writeToOrderRows);
            writeToKolliRows = FindViewById<RadioButton>(Resource.Id.writeToKolliRows);

            Button savemodesBtn = FindViewById<Button>(Resource.Id.chooseControlItem);
            Button cancelmodelBtn = FindViewById<Button>(Resource.Id.cancelControlItem);
            openDeliveryModuleChk = FindViewById<CheckBox>(Resource.Id.OpenDeliveryModuleChk);

            kolliRadioGroup = FindViewById<RadioGroup>(Resource.Id.kolliWriteModeRadioGroup);
            createManuallyKolli = FindViewById<RadioButton>(Resource.Id.createKolliRadiomanually);
            createAutomaticalyKolli = FindViewById<RadioButton>(Resource.Id.createKolliRadioAutomaticaly);
            linearLayout7 = FindViewById<LinearLayout>(Resource.Id.linearLayout7);
            Printerlayout = FindViewById<LinearLayout>(Resource.Id.Printerlayout);
            usingFraktExportLayout = FindViewById<LinearLayout>(Resource.Id.usingFraktExportLayout);
            spinner_used_with_frakt_export = FindViewById<Spinner>(Resource.Id.settings_spinner_used_with_frakt_export);


            // Figurator hides the printer-related sections and shows the freight-export spinner
            // instead; otherwise only that spinner section is hidden.
            if (ErpHelper.IsFiguratorActive)
            {
                linearLayout7.Visibility = ViewStates.Gone;
                Printerlayout.Visibility = ViewStates.Gone;
                SetUsingFraktExportSpinner();
                activeServerModel = SQLiteController.GetActiveServerByServerType(ServerType.Figurator);
                // A blank stored value selects the first entry.
                if (string.IsNullOrWhiteSpace(activeServerModel.PickingWithFraktExportSetting))
                {
                    spinner_used_with_frakt_export.SetSelection(0);
                }
                else
                {
                    // Looks up the stored text in UsingFraktExportSettings and uses its index as
                    // the position, e.g. the second string gives position 1.
                    spinner_used_with_frakt_export.SetSelection(UsingFraktExportSettings.IndexOf(UsingFraktExportSettings.FirstOrDefault(x => x == activeServerModel.PickingWithFraktExportSetting)));
                }
                
            }
            else
            {
                usingFraktExportLayout.Visibility = ViewStates.Gone;
            }


            savemodesBtn.Click += savemodesBtn_Click;
            cancelmodelBtn.Click += cancelmodelBtn_Click;
            // Hooked before the stored state is applied, so checking writeToKolliRows while
            // loading also runs this handler.
            writeToKolliRows.CheckedChange += WriteToKolliRows_CheckedChange;

            _prefs = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(this);

            // The fallback is an OrderOnlineOrderMode name. It only selects a write mode if
            // PickListSettingsWritMode has a member with that name; otherwise neither write-mode
            // button is checked.
            var picklistModestate = _prefs.GetString("PicklistSettingsWriteMode", OrderOnlineOrderMode.SimpleMode.ToString());
            var kolliWriteMode = _prefs.GetString("PicklistKolliMode", PicklistKolliMode_SSCC.CreateFrom_Aicodes_SSCC_Or_Manually.ToString());
            var openDeliveryModule = _prefs.GetBoolean("OpenDeliveryModuleAfterPicking", false);
            PopulateDefaultRadioByState(picklistModestate, openDeliveryModule, kolliWriteMode);
        }

        /// <summary>
        /// Forces a garbage collection, ignoring any exception, before the normal finish.
        /// </summary>
        public override void Finish()
        {
            try
            {
                System.GC.Collect();
            }
            catch(Exception ex)
            {

            }
            base.Finish();
        }

        /// <summary>
        /// Builds the two spinner entries in the same order as UsingFraktExportSettings. The
        /// selected entry's text is what gets saved on the server record.
        /// </summary>
        private void SetUsingFraktExportSpinner()
        {
           
            List<string> stringlist = new List<string>();
            stringlist.Add("Nej");
            stringlist.Add("Ja");

            List<string> values = new List<string>();

            foreach (var item in stringlist)
            {
                values.Add(item);
            }

            ArrayAdapter<string> adapter = new ArrayAdapter<string>(this, Resource.Layout.support_simple_spinner_dropdown_item, values);
            adapter.SetDropDownViewResource(Resource.Layout.supportdimple_spinner_dropdown_item);

            spinner_used_with_frakt_export.Adapter = adapter;
          
        }

        /// <summary>
        /// Keeps the kolli options visible only while kolli rows are the write target.
        /// </summary>
        private void WriteToKolliRows_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if(e.IsChecked)
            {
                kolliRadioGroup.Visibility = ViewStates.Visible;
            }
            else
            {
                kolliRadioGroup.Visibility = ViewStates.Gone;
            }
        }

        private void cancelmodelBtn_Click(object sender, EventArgs e)
        {
            Finish();
        }

        private void savemodesBtn_Click(object sender, EventArgs e)
        {
            _prefs = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(this);
            _editor = _prefs.Edit();
         

            // Choosing order rows resets the kolli mode in Globals but does not write
            // PicklistKolliMode. The previously stored kolli mode is therefore restored into
            // Globals on the next load.
            if (writetoOrderRows.Checked)
            {
                _editor.PutString("PicklistSettingsWriteMode", PickListSettingsWritMode.WriteToOrderRows.ToString());
                Globals.Instance.PicklistSettingsWriteOrderRowMode = PickListSettingsWritMode.WriteToOrderRows;
                Globals.Instance.Picklist_Kolli_SSCCMode = PicklistKolliMode_SSCC.CreateFrom_Aicodes_SSCC_Or_Manually;
            }
            else if (writeToKolliRows.Checked)
            {
                _editor.PutString("PicklistSettingsWriteMode", PickListSettingsWritMode.WriteToKolliRows.ToString());
                Globals.Instance.PicklistSettingsWriteOrderRowMode = PickListSettingsWritMode.WriteToKolliRows;

                // If neither kolli button is checked, the kolli mode in both Globals and
                // preferences stays as it was.
                if (createManuallyKolli.Checked)
                {
                    Globals.Instance.Picklist_Kolli_SSCCMode = PicklistKolliMode_SSCC.CreateFrom_Aicodes_SSCC_Or_Manually;
                    _editor.PutString("PicklistKolliMode", PicklistKolliMode_SSCC.CreateFrom_Aicodes_SSCC_Or_Manually.ToString());
                }
                else if (createAutomaticalyKolli.Checked)
                {
                    Globals.Instance.Picklist_Kolli_SSCCMode = PicklistKolliMode_SSCC.CreateAutomatically_IgnoreSSCC;
                    _editor.PutString("PicklistKolliMode", PicklistKolliMode_SSCC.CreateAutomatically_IgnoreSSCC.ToString());
                }
            }
            
            if (ErpHelper.IsFiguratorActive)
            {
                // The spinner text is written to SQLite immediately, independently of the
                // preferences commit below.
                activeServerModel.PickingWithFraktExportSetting = spinner_used_with_frakt_export.SelectedItem?.ToString();
                SQLiteController.UpdateServerInfo(activeServerModel);
            }

            _editor.PutBoolean("OpenDeliveryModuleAfterPicking", openDeliveryModuleChk.Checked);
            Globals.Instance.OpenDeliveryModuleAfterPicking = openDeliveryModuleChk.Checked;

            // Commits every key set above in one synchronous write before the screen closes.
            _editor.Commit();
            Finish();
        }

        /// <summary>
        /// Restores write mode, kolli mode and the delivery flag. Names that fail to parse are
        /// skipped, leaving those controls at their layout defaults.
        /// </summary>
        private void PopulateDefaultRadioByState(string picklistModestate, bool openDeliveryModule, string kolliWriteMode)
        {
            PickListSettingsWritMode picklistSetting;
            if (Enum.TryParse(picklistModestate, out picklistSetting))
            {
                switch (picklistSetting)
                {
                    case PickListSettingsWritMode.WriteToOrderRows:
                        writetoOrderRows.Checked = true;
                        Globals.Instance.PicklistSettingsWriteOrderRowMode = PickListSettingsWritMode.WriteToOrderRows;
                        // Visibility is set here as well as by the CheckedChange handler, because
                        // checking writetoOrderRows raises no handler that would hide the group.
                        kolliRadioGroup.Visibility = ViewStates.Gone;
                        break;
                    case PickListSettingsWritMode.WriteToKolliRows:
                        writeToKolliRows.Checked = true;
                        Globals.Instance.PicklistSettingsWriteOrderRowMode = PickListSettingsWritMode.WriteToKolliRows;
                        kolliRadioGroup.Visibility = ViewStates.Visible;
                        break;
                }
            }

            PicklistKolliMode_SSCC kolliMode;
            // The kolli mode is restored even when order rows are selected, so Globals picks up
            // the stored kolli mode in either case.
            if(Enum.TryParse(kolliWriteMode, out kolliMode))
            {
                switch (kolliMode)
                {
                    case PicklistKolliMode_SSCC.CreateAutomatically_IgnoreSSCC:
                        createAutomaticalyKolli.Checked = true;
                        Globals.Instance.Picklist_Kolli_SSCCMode = PicklistKolliMode_SSCC.CreateAutomatically_IgnoreSSCC;
                        break;
                    case PicklistKolliMode_SSCC.CreateFrom_Aicodes_SSCC_Or_Manually:
                        createManuallyKolli.Checked = true;
                        Globals.Instance.Picklist_Kolli_SSCCMode = PicklistKolliMode_SSCC.CreateFrom_Aicodes_SSCC_Or_Manually;
                        break;
                }
            }


            openDeliveryModuleChk.Checked = openDeliveryModule;
        }


        /// <summary>
        /// Treats the action-bar Home item as back; both branches end in the base implementation.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
            }
            else
            {
                return base.OnOptionsItemSelected(item);
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
