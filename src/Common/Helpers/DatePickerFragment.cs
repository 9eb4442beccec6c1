/*
 * Shows a date picker dialog that opens on today's date and reports the chosen date through a
 * callback, and also parses six-digit yyMMdd strings into yyyy-MM-dd text.
 */
using System;
using Android.App;
using Android.OS;
using Android.Util;
using Android.Widget;
using AndroidX.Fragment.App;

namespace Logistik.Common.Helpers
{
    /// <summary>
    /// Found this here https://developer.xamarin.com/recipes/android/controls/date_picker/use_datepicker_in_a_dialogfragment/
    /// </summary>
    public class DatePickerFragment: AndroidX.Fragment.App.DialogFragment, DatePickerDialog.IOnDateSetListener
    {
        #region FIELDS

        public static readonly string TAG = "X:" + typeof(DatePickerFragment).Name.ToUpper();
        /// <summary>
        /// Starts as an empty delegate so OnDateSet can call it even when the fragment was created
        /// without NewInstance.
        /// </summary>
        Action<DateTime> _dateSelectedHandler = delegate {};

        #endregion

        #region METHODS

        public static DatePickerFragment NewInstance(Action<DateTime> onDateSelected)
        {
            DatePickerFragment frag = new DatePickerFragment();
            frag._dateSelectedHandler = onDateSelected;
            return frag;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            DateTime currentTime = DateTime.Now;
            // The picker counts months from 0, so the current month is passed as Month - 1.
            DatePickerDialog dialog = new DatePickerDialog(Activity, this, currentTime.Year, currentTime.Month - 1, currentTime.Day);
            return dialog;
        }

        public void OnDateSet(DatePicker view, int year, int monthOfYear, int dayOfMonth) 
        {
            // Adds 1 back to the 0-based month, so 11 from the picker becomes December.
            var selectedDate = new DateTime(year, monthOfYear + 1, dayOfMonth);
            Log.Debug(TAG, selectedDate.ToLongDateString());
            _dateSelectedHandler(selectedDate);
        }

        /// <summary>
        /// Converts 6 chars to 2006-01-01
        /// </summary>
        public static string GetDateByFormat(string date)
        {
            try
            {
                // The two-digit year is expanded by the current culture's calendar, so "141221"
                // becomes 2014-12-21; input that does not match throws and is handled below.
                DateTime dateTime = DateTime.ParseExact(date, "yyMMdd", null);
                return dateTime.ToString("yyyy-MM-dd"); // Will result in an input format of 2014-12-21 (yyyy-MM-dd).            
            }
            catch (Exception ex)
            {
                Log.Error("Logistik-GetDateByFormat", ex.Message);
            }

            // Invalid or null input is logged and yields an empty string.
            return string.Empty;
        }

        #endregion
    }
}
