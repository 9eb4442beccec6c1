/*
 * Shows a settings menu as a list of labels and opens the matching settings activity when one is
 * tapped. Which labels appear depends on ErpHelper.IsFiguratorActive: three entries when it is set
 * and eight otherwise. The options menu can jump to a main view chosen from global app status
 * flags, or act as back navigation.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using Android.Content.PM;
using Logistik.Helpers;

namespace Logistik {
    [Activity(Label = "Inställningar", Icon = "@drawable/icon")]
    public class UserSettings : Activity {
        ArrayAdapter adapter;
        /// <summary>
        /// Labels in display order. The position of a tap indexes this array to find the label to
        /// dispatch on.
        /// </summary>
        string[] Values;


        /// <summary>
        /// Each constant is both the text shown in the list and the key OnItemClick compares
        /// against, so a label needs no separate mapping to its screen.
        /// </summary>
        const string MAGIC_STRING_OOSETTINGS = "OrderOnline";
        const string MAGIC_STRING_SERVER_SETTINGS = "Server";
        const string MAGIC_STRING_PICKLIST_SETTINGS = "Plocklista";
        const string MAGIC_STRING_DELIVERY_SETTINGS = "Leverans";
        const string MAGIC_STRING_ABOUT = "Om oss";
        const string MAGIC_STRING_INVENTORY_SETTINGS = "Inventering";
        const string MAGIC_STRING_MANUAL_IN_OUT_SETTINGS = "In/utleverans";
        const string MAGIC_STRING_LANGUAGE = "Språk";

        protected override void OnCreate(Bundle bundle) {
            base.OnCreate(bundle);

            // Window features must be requested before SetContentView.
            RequestWindowFeature(WindowFeatures.ActionBar);

            SetContentView(Resource.Layout.UserSettingsLayout);

            ActionBar.NavigationMode = ActionBarNavigationMode.Standard;
            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            ListView listView = FindViewById<ListView>(Resource.Id.UserSettingsListView);
            // With Figurator active, only the server, picklist and about entries appear.
            Values = Helpers.ErpHelper.IsFiguratorActive ?
                new string[]
                    {
                    MAGIC_STRING_SERVER_SETTINGS,
                    MAGIC_STRING_PICKLIST_SETTINGS,
                    MAGIC_STRING_ABOUT
        } :
    new string[]
        {
            MAGIC_STRING_SERVER_SETTINGS,
            MAGIC_STRING_INVENTORY_SETTINGS,
            MAGIC_STRING_OOSETTINGS,
            MAGIC_STRING_PICKLIST_SETTINGS,
            MAGIC_STRING_DELIVERY_SETTINGS,
            MAGIC_STRING_MANUAL_IN_OUT_SETTINGS,
            MAGIC_STRING_LANGUAGE,
            MAGIC_STRING_ABOUT
        };

            adapter = new ArrayAdapter(this, Android.Resource.Layout.SimpleListItem1, Values);
            listView.Adapter = adapter;

            listView.ItemClick += OnItemClick;
        }

        public override void Finish() {
            try {
                GC.Collect();
            } catch (Exception ex) {

            }
            base.Finish();
        }

        /// <summary>
        /// Dispatches by comparing the tapped label with the constants, and every label placed in
        /// Values has a branch. The delivery label opens PrinterSettings.
        /// </summary>
        protected void OnItemClick(object sender, AdapterView.ItemClickEventArgs e) {


            var tom = Values[e.Position];
            if (tom.Equals(MAGIC_STRING_SERVER_SETTINGS)) {
                // The server entry opens GalbemexServerSettings.
                Intent intent = new Intent(this, typeof(GalbemexServerSettings));
                StartActivity(intent);

                // Only the server branch finishes this menu, so the menu is not left on the back
                // stack under the server screen.
                Finish();
                return;
            }
            if (tom.Equals(MAGIC_STRING_OOSETTINGS)) {
                Intent intent = new Intent(this, typeof(Logistik.Activities.Settings.OrderEntrySettings));
                StartActivity(intent);
                return;
            }
            if (tom.Equals(MAGIC_STRING_INVENTORY_SETTINGS)) {
                Intent intent = new Intent(this, typeof(Logistik.Activities.SettingsInventoryModes));
                StartActivity(intent);
                return;
            }
            if (tom.Equals(MAGIC_STRING_PICKLIST_SETTINGS)) {
                Intent intent = new Intent(this, typeof(Logistik.Activities.Settings.PicklistSettings));
                StartActivity(intent);
                return;
            }
            if (tom.Equals(MAGIC_STRING_ABOUT)) {
                Intent intent = new Intent(this, typeof(Logistik.Activities.About));
                StartActivity(intent);
                return;
            }
            if (tom.Equals(MAGIC_STRING_DELIVERY_SETTINGS)) {
                Intent intent = new Intent(this, typeof(Logistik.Activities.Settings.PrinterSettings));
                StartActivity(intent);
                return;
            }
            if (tom.Equals(MAGIC_STRING_MANUAL_IN_OUT_SETTINGS)) {
                Intent intent = new Intent(this, typeof(Logistik.Activities.Settings.ManualInOutSettings));
                StartActivity(intent);
                return;
            }
            if (tom.Equals(MAGIC_STRING_LANGUAGE)) {
                Intent intent = new Intent(this, typeof(Logistik.Activities.Settings.LanguageSettings));
                StartActivity(intent);
                return;
            }
        }

        /// <summary>
        /// Returning true shows the inflated menu.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu) {
            base.OnCreateOptionsMenu(menu);
            MenuInflater.Inflate(Resource.Menu.UserSettingsMenu, menu);

            return true;
        }

        /// <summary>
        /// Every item is reported as handled by returning true, and the base result is ignored.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item) {
            base.OnOptionsItemSelected(item);
            switch (item.ItemId) {
                case Resource.Id.MainMenu:
                    // LogistikAppStatus is checked first, so it wins when both flags are set; with
                    // neither set, nothing opens.
                    if (Globals.Instance.ServerGeneralSettings.LogistikAppStatus) {
                        Intent intent = new Intent(this, typeof(MainActivity));
                        StartActivity(intent);
                    } else if (Globals.Instance.ServerGeneralSettings.OrderOnlineAppStatus) {
                        Intent intent = new Intent(this, typeof(OrderEntryMainView));
                        StartActivity(intent);
                    }
                    break;
                case Android.Resource.Id.Home:
                    OnBackPressed();
                    break;
                // The QR config item is consumed without doing anything.
                case Resource.Id.UserSettingsMenu_QRconfig:
                    break;

            }
            return true;
        }

    }
}
