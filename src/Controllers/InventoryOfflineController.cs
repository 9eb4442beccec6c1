/*
 * Sends each offline inventory record queued in SQLite and updates the local store by outcome. A
 * reported record has its history flag reset and is deleted. A failed record is flagged as failed
 * in both the history and inventory tables so it remains for a later pass.
 */
using Android.Content;
using Android.Util;
using Android.Widget;
using Logistik.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Logistik.Controllers
{
    public class InventoryOfflineController
    {
        /// <summary>
        /// Returns the count from GetAllFailedToReportOfflineInventory after a pass. It returns -2
        /// when nothing was queued, after showing a toast, and -1 when an exception is caught.
        /// </summary>
        public static async Task<int> ReportToGalbemexOfflineInventoriedProducts(Context context)
        {
            try
            {
                var allProductsToReport = new List<InventoryModel>();

                var sqlitecontroller = new SQLiteController();
                allProductsToReport = sqlitecontroller.GetAllProductsOfflineInventoryToReport();

                if(allProductsToReport.Count > 0)
                {
                    var appController = new ApplicationController();

                    foreach(var product in allProductsToReport)
                    {
                        // Records are awaited one at a time, so an exception here ends the pass.
                        // Records handled before it keep their updated flags.
                        var isReported = await appController.ReportProductInventoryToGalbemex(product, context);

                        if (isReported)
                        {
                            sqlitecontroller.ResetFlagHistoryTableInventory(product);
                            sqlitecontroller.DeleteReportedOfflineProduct(product);
                        }
                        else
                        {
                            sqlitecontroller.ResetFlagHistoryTableFailedToReport(product);
                            sqlitecontroller.ResetFlagInventoryModelToReportToFailed(product);
                        }

                    }
                    return sqlitecontroller.GetAllFailedToReportOfflineInventory();
                }
                else
                {
                    Toast.MakeText(context, "Det finns ingen artikel att återrapportera", ToastLength.Short).Show();
                    return -2;
                }
                    
            }
            catch (Exception ex)
            {
                Log.Error("Report_To_Galbemex_Offline_Inventoried_articles", ex.Message);
            }

            return -1;
        }
    }
}
