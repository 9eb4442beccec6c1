/*
 * Lets the user choose the app language from three fixed names and stores the choice on the active
 * Galbemex server record through SQLiteController. OnCreate loads that record, fills the spinner
 * and selects the stored language, or the first entry when none is stored. Save writes the spinner
 * text back and closes the activity, and Cancel closes it without writing.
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
using Logistik.Controllers;
using Logistik.Feature.Settings;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Logistik.Activities.Settings
{
    [Activity(Label = "Språk - inställningar")]
    public class LanguageSettings : Activity
    {
        ISharedPreferences _prefs;
        ISharedPreferencesEditor _editor;
        /// <summary>
        /// The order sets the spinner positions, and index 0 is the default. A stored language is
        /// matched against these names as exact text; for example, a stored "English" selects index
        /// 1.
        /// </summary>
        List<string> LanguagesList = new List<string>() { "Svenska", "English", "Dansk" };
        Spinner spinner_used_with_for_language;
        SettingsServerModel activeServerModel;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.settingsModeUsedWithView);
            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            spinner_used_with_for_language = FindViewById<Spinner>(Resource.Id.settings_used_with_for_value);

            Button SaveModeBtn = FindViewById<Button>(Resource.Id.settingsSavemodesBtn);
            Button CancelModelBtn = FindViewById<Button>(Resource.Id.settingsCancelmodelBtn);

            SaveModeBtn.Click += SavemodesBtn_Click;
            CancelModelBtn.Click += CancelmodelBtn_Click;

            // The language is stored on the active Galbemex server record, not in preferences. If
            // there is none, the language is not saved.
            activeServerModel = SQLiteController.GetActiveServerByServerType(Common.Enums.ServerType.Galbemex);

            SetupLanguageSpinner();

            if (String.IsNullOrWhiteSpace(activeServerModel?.Language))
            {
                spinner_used_with_for_language.SetSelection(0);
            }
            else spinner_used_with_for_language.SetSelection(LanguagesList.IndexOf(LanguagesList.FirstOrDefault(x => x == activeServerModel.Language)));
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

        /// <summary>
        /// Closes without writing anything, so the spinner choice is discarded.
        /// </summary>
        private void CancelmodelBtn_Click(object sender, EventArgs e)
        {
            Finish();
        }

        /// <summary>
        /// Copies the names into a new list, so the adapter gets its own list rather than the
        /// field.
        /// </summary>
        private void SetupLanguageSpinner()
        {
            List<string> languageList = new List<string>();

            foreach (var lang in LanguagesList)
            {
                languageList.Add(lang);
            }
            

            ArrayAdapter<string> dataAdapter = new ArrayAdapter<string>(this, Resource.Layout.support_simple_spinner_dropdown_item, languageList);
            dataAdapter.SetDropDownViewResource(Resource.Layout.support_simple_spinner_dropdown_item);
            spinner_used_with_for_language.Adapter = dataAdapter;
        }

        private void SavemodesBtn_Click(object sender, EventArgs e)
        {
            _prefs = PreferenceManager.GetDefaultSharedPreferences(this);
            _editor = _prefs.Edit();

            // With no active server record, nothing is stored and the activity still closes.
            if (activeServerModel != null)
            {
                activeServerModel.Language = spinner_used_with_for_language.SelectedItem?.ToString();

                SQLiteController.UpdateServerInfo(activeServerModel);
            }
            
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
