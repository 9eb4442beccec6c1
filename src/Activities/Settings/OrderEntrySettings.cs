/*
 * Lets the user choose how orders are entered: an order mode, a kolli mode, an automatic kolli
 * mode and whether the delivery module opens. The values are kept in the default shared
 * preferences and copied into Globals.Instance. OnCreate reads the stored strings and
 * PopulateDefaultUIControlsByState checks the matching radio buttons. The save handler writes the
 * current UI state back to both places, commits, and finishes. Enum values are stored by name, so
 * a stored name that no longer parses leaves its radio buttons as the layout set them and leaves
 * Globals unchanged.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using static Logistik.Defs;

namespace Logistik.Activities.Settings
{
    [Activity(Label = "@string/Settings")]
    public class OrderEntrySettings : Activity
    {
        /// <summary>
        /// Order-mode buttons. Only these two are read on save, so if neither is checked the stored
        /// order mode is left untouched.
        /// </summary>
        private RadioButton orderNormalMode;
        private RadioButton orderGroupedMode;
        /// <summary>
        /// The four kolli-mode buttons, checked in this order on save; the first checked one wins.
        /// </summary>
        private RadioButton dontUseKolli;
        private RadioButton useKolliManually;
        private RadioButton useKolliCreateOne;
        private RadioButton useKollicreateAutomatically;
        /// <summary>
        /// The spinner position is cast straight to KolliAutomaticMode, so the order of the string
        /// array resource must match the enum order.
        /// </summary>
        private Spinner createKolliAutSpinner;

        private ISharedPreferences _prefs;
        /// <summary>
        /// Created only in the save handler, from a freshly fetched preferences object.
        /// </summary>
        private ISharedPreferencesEditor _editor;
        private CheckBox openDeliveryModuleChk;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.OrderEntrySettingsLayout);
            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            orderNormalMode = FindViewById<RadioButton>(Resource.Id.radioButton1);
            orderGroupedMode = FindViewById<RadioButton>(Resource.Id.GroupedMode);
            dontUseKolli = FindViewById<RadioButton>(Resource.Id.radioButton3);
            useKolliManually = FindViewById<RadioButton>(Resource.Id.useKolliManually);
            useKolliCreateOne = FindViewById<RadioButton>(Resource.Id.useKolliCreateOne);
            useKollicreateAutomatically = FindViewById<RadioButton>(Resource.Id.useKollicreateAutomatically);
            createKolliAutSpinner = FindViewById<Spinner>(Resource.Id.createKolliAutomaticallySpinner);
            
            Button savemodesBtn = FindViewById<Button>(Resource.Id.chooseControlItem);
            Button cancelmodelBtn = FindViewById<Button>(Resource.Id.cancelControlItem);

            savemodesBtn.Click += savemodesBtn_Click;
            cancelmodelBtn.Click += cancelmodelBtn_Click;

            openDeliveryModuleChk = FindViewById<CheckBox>(Resource.Id.OpenDeliveryModuleChk);
            
            // Same default preferences file as the picklist settings screen; the keys below are
            // read with fallbacks when absent.
            _prefs = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(this);

            // Fallbacks are SimpleMode, None and false, stored and compared as enum names.
            var orderModestate = _prefs.GetString("OrderOnlineOrderMode", OrderOnlineOrderMode.SimpleMode.ToString());
            var useKolliMode = _prefs.GetString("OrderOnlineUseKolliMode", OrderOnlineUseKolliMode.None.ToString());
            var open_delivery = _prefs.GetBoolean("OpenDeliveryModule", false);

            // Besides checking buttons, this pushes the stored values into Globals, so opening the
            // screen refreshes them even if the user cancels.
            PopulateDefaultUIControlsByState(orderModestate, useKolliMode, open_delivery);

            // The spinner is filled from a string array resource; its selection is the automatic
            // kolli mode.
            PopulateSpinner();
            // Only a stored name that parses moves the spinner; otherwise it keeps the position
            // PopulateSpinner left it at.
            if (Enum.TryParse(_prefs.GetString("OrderOnlineKolliAutomaticMode", string.Empty), out KolliAutomaticMode automaticMode))
            {
                // The enum's integer value is used as the position, so a stored mode whose value
                // is 2 selects the third array entry.
                createKolliAutSpinner.SetSelection((int)automaticMode);
            }
        }

        /// <summary>
        /// Forces a garbage collection before closing; any exception from it is swallowed so
        /// base.Finish still runs.
        /// </summary>
        public override void Finish()
        {
            try
            {
                System.GC.Collect();
            }
            catch (Exception ex)
            {
               
            }
            base.Finish();
        }

        private void PopulateSpinner()
        {
            // The closed spinner and its drop-down list use two different item layouts.
            ArrayAdapter  adapter = ArrayAdapter.CreateFromResource(
                this, Resource.Array.CreateKolliAutomatically, Resource.Layout.support_simple_spinner_dropdown_item);

            adapter.SetDropDownViewResource(Resource.Layout.supportdimple_spinner_dropdown_item);

            createKolliAutSpinner.Adapter = adapter;
        }
        private void cancelmodelBtn_Click(object sender, EventArgs e)
        {
         
            Finish();
        }
        private void savemodesBtn_Click(object sender, EventArgs e)
        {
            // Preferences are fetched again here rather than reusing the field set in OnCreate.
            _prefs = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(this);
            _editor = _prefs.Edit();

            if (orderNormalMode.Checked)
            {
                _editor.PutString("OrderOnlineOrderMode", OrderOnlineOrderMode.SimpleMode.ToString());
                Globals.Instance.OrderOnline_OrderMode= OrderOnlineOrderMode.SimpleMode;
            }
            else if (orderGroupedMode.Checked)
            {
                _editor.PutString("OrderOnlineOrderMode", OrderOnlineOrderMode.GroupedMode.ToString());
                Globals.Instance.OrderOnline_OrderMode = OrderOnlineOrderMode.GroupedMode;
            }

            // Same pattern as the order mode: with no button checked, neither the key nor
            // Globals.CreateKolliMode changes.
            if(dontUseKolli.Checked)
            {
                _editor.PutString("OrderOnlineUseKolliMode", OrderOnlineUseKolliMode.None.ToString());
                Globals.Instance.CreateKolliMode = OrderOnlineUseKolliMode.None;
            }else if(useKolliManually.Checked)
            {

                _editor.PutString("OrderOnlineUseKolliMode", OrderOnlineUseKolliMode.UseManually.ToString());
                Globals.Instance.CreateKolliMode = OrderOnlineUseKolliMode.UseManually;
            }
            else if (useKolliCreateOne.Checked)
            {

                _editor.PutString("OrderOnlineUseKolliMode", OrderOnlineUseKolliMode.UseManuallyCreateOne.ToString());
                Globals.Instance.CreateKolliMode = OrderOnlineUseKolliMode.UseManuallyCreateOne;
            }
            else if (useKollicreateAutomatically.Checked)
            {

                _editor.PutString("OrderOnlineUseKolliMode", OrderOnlineUseKolliMode.CreateAutomatically.ToString());
                Globals.Instance.CreateKolliMode = OrderOnlineUseKolliMode.CreateAutomatically;
            }
            // Saved whatever kolli mode was picked. The position is turned back into the enum by
            // cast, e.g. position 1 is stored as the name of the member whose value is 1.
            _editor.PutString("OrderOnlineKolliAutomaticMode", ((KolliAutomaticMode)createKolliAutSpinner.SelectedItemPosition).ToString());
            Globals.Instance.KolliAutomaticMode = (KolliAutomaticMode)createKolliAutSpinner.SelectedItemPosition;

            _editor.PutBoolean("OpenDeliveryModule", openDeliveryModuleChk.Checked);
            Globals.Instance.OpenDeliveryModule = openDeliveryModuleChk.Checked;
            // Commit writes synchronously, so the values are on disk before Finish closes the
            // screen.
            _editor.Commit();
        

            Finish();
        }

        /// <summary>
        /// Takes the raw stored strings, so a name that fails Enum.TryParse is skipped quietly and
        /// its controls stay at their layout defaults.
        /// </summary>
        private void PopulateDefaultUIControlsByState(string orderModestate, string useKolliMode, bool open_delivery)
        {

            OrderOnlineOrderMode ordermodeResult;
            if(Enum.TryParse(orderModestate, out ordermodeResult ))
            {
                switch (ordermodeResult)
                {
                    // Each case both checks the button and sets Globals, keeping the UI and the
                    // global state in step.
                    case OrderOnlineOrderMode.SimpleMode: orderNormalMode.Checked = true;
                        Globals.Instance.OrderOnline_OrderMode = OrderOnlineOrderMode.SimpleMode;
                        break;
                    case OrderOnlineOrderMode.GroupedMode: orderGroupedMode.Checked = true;
                        Globals.Instance.OrderOnline_OrderMode= OrderOnlineOrderMode.GroupedMode;
                        break;
                    
                }
            }

            OrderOnlineUseKolliMode kollimodeResult;
            if(Enum.TryParse(useKolliMode, out kollimodeResult))
            {
                switch (kollimodeResult)
                {
                    // All four OrderOnlineUseKolliMode members handled here map one-to-one to the
                    // four radio buttons.
                    case OrderOnlineUseKolliMode.None: Globals.Instance.CreateKolliMode= OrderOnlineUseKolliMode.None;
                        dontUseKolli.Checked = true;
                        break;
                    case OrderOnlineUseKolliMode.UseManually: Globals.Instance.CreateKolliMode= OrderOnlineUseKolliMode.UseManually;
                        useKolliManually.Checked = true;
                        break;
                    case OrderOnlineUseKolliMode.UseManuallyCreateOne: Globals.Instance.CreateKolliMode= OrderOnlineUseKolliMode.UseManuallyCreateOne;
                        useKolliCreateOne.Checked = true;
                        break;
                    case OrderOnlineUseKolliMode.CreateAutomatically: Globals.Instance.CreateKolliMode= OrderOnlineUseKolliMode.CreateAutomatically;
                        useKollicreateAutomatically.Checked = true;
                        break;
                }
            }

            // The flag is shown but, unlike the modes, not copied to Globals here.
            openDeliveryModuleChk.Checked = open_delivery;

        }
  
        /// <summary>
        /// Home is the up arrow enabled in OnCreate; it behaves like the back button, and both
        /// branches still end in the base implementation.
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
