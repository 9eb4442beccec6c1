/*
 * Keeps the app's local working data in one SQLite file through sqlite-net. The data covers
 * picking lines, packages and package rows, per-line submodules, delivery and inventory history,
 * purchase lines, order-entry orders with heads and lines, favourite articles, the logged-in user,
 * printers and server settings. Most methods open a fresh connection through GetLogistikDbConn,
 * call CreateTable so the table exists, run a LINQ query that sqlite-net turns into SQL, and
 * dispose the connection before returning, so no connection or transaction spans two calls. Rows
 * are mostly found by business keys such as order, line and product numbers and removed by their
 * integer primary key. Most failures are logged with Android Log.Error and turned into an empty
 * list, null, 0, -1 or false, while several order-entry methods log and rethrow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.Content;
using Logistik.Models;
using Android.App;
using Logistik.Activities;
using System.IO;
using SQLite;
using Android.Widget;
using Logistik.Models.OrderEntry;
using Logistik.Helpers;
using Android.Util;
using Logistik.Feature.Printer;
using Logistik.Feature.Settings;
using Logistik.Common;


namespace Logistik.Controllers
{
    /// <summary>
    /// Mixes static and instance methods, but no method keeps per-object state, so any instance
    /// behaves like any other. The only shared values are MaxHistory, the database path and the
    /// package list that SaveKolliInSQLite pushes into OrderController.Instance.
    /// </summary>
    public class SQLiteController
    {

		/// <summary>
		/// Upper bound on the rows returned by GetDeliveryInHistory and GetDeliveryOutHistory; rows
		/// past this count, newest first, are deleted in the background. It is a public mutable
		/// static, so changing it affects both histories at once.
		/// </summary>
		public static int MaxHistory = 50;
		#region Databas Order
		/// <summary>
		/// Deletes every OrderLineModel row whose OrderNo equals orderNo, one primary-key delete
		/// per row. Errors are logged and swallowed, so a caller cannot tell a failure from an
		/// order with no lines. Unlike DeleteOrdersSQLiteByOrderNo, the order's submodule rows
		/// stay.
		/// </summary>
		public static void DeleteOrderItemsForOrder(string orderNo)
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					// Rows are loaded first and then deleted by Id in a loop with no transaction,
					// so a failure midway leaves the earlier deletes committed.
					List<OrderLineModel> remlist = conn.Table<OrderLineModel>().Where(v => v.OrderNo == orderNo).ToList();
					if (remlist.Any())
					{
						foreach (OrderLineModel item in remlist)
						{
							conn.Delete<OrderLineModel>(item.Id);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("RaderaOrderRadSQLite", ex.Message);
			}
		}

		#endregion
		#region Databas OrderLIne
		/// <summary>
		/// Replaces the stored picking row for prod's OrderNo, OrderLineNo and ProductNo with a
		/// fresh row whose PickedItems is a running total, and returns that total. The base is the
		/// stored PickedItems while it still equals qtyAlreadyPicked, otherwise the caller's
		/// pickedBefore, and 0 with no stored row. Example: stored 3, qtyAlreadyPicked "3",
		/// pickedNow 2 and 10 ordered give 5 picked and 5 left; with qtyAlreadyPicked "4" and
		/// pickedBefore 5 the result is 7 picked and 3 left.
		/// </summary>
		public static double SaveOrderLineModelSqlite_SimpleView(double pickedBefore, double pickedNow, string qtyAlreadyPicked, OrderLineModel prod)
		{
			double pickedNowSummarized;
			double pickedBeforeChanges = 0;
			// There is no CreateTable call and no catch here, so the table must already exist and
			// any SQLite error reaches the caller.
			using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
			{
				// Non-unique index on the three key columns used by the lookup below. sqlite-net
				// issues it as create index if not exists, so repeating it on every call is
				// harmless.
				conn.CreateIndex("OrderLineNo", "OrderLineModel", new List<string>() { "OrderNo", "OrderLineNo", "ProductNo" }.ToArray(), false);
				// Only the first match is used; further rows with the same three keys stay
				// untouched.
				var itemsBefore = (from db in conn.Table<OrderLineModel>()
								   where db.OrderNo == prod.OrderNo
								   where db.OrderLineNo == prod.OrderLineNo
								   where db.ProductNo == prod.ProductNo
								   select db).FirstOrDefault();
				if (itemsBefore != null)
				{
					decimal outParse;
					outParse = 0;
					// A qtyAlreadyPicked that is not a number leaves outParse at 0, so the stored
					// value is taken only when it is itself 0.
					decimal.TryParse(qtyAlreadyPicked, out outParse);
					// Equality means the stored row still shows the quantity the caller saw as
					// already picked, so the stored value is used. Otherwise the caller's
					// pickedBefore wins.
					if (itemsBefore.PickedItems == outParse)
					{
						pickedBeforeChanges = Convert.ToDouble(itemsBefore.PickedItems);
					}
					else
					{
						pickedBeforeChanges = pickedBefore;
					}

					// The old row is deleted and a new one inserted rather than updated, so the
					// line gets a new primary key on every save.
					conn.Delete<OrderLineModel>(itemsBefore.Id);
				}
				pickedNowSummarized = pickedBeforeChanges + pickedNow;

				// Copies the descriptive fields from prod and sets ChangesMade. Unlike
				// SaveOrderLineInSqlite, ExternalId is not copied, and fields not listed start at
				// their defaults.
				conn.Insert(new OrderLineModel()
				{
					OrderNo = prod.OrderNo,
					OrderLineNo = prod.OrderLineNo,
					ProductNo = prod.ProductNo,
					ProductName = prod.ProductName,
					ProductName_X = prod.ProductName_X,
					PickedItems = Convert.ToDecimal(pickedNowSummarized),
					QuantityLeftToPick = prod.QuantityOrdered - pickedNowSummarized,
					QuantityOrdered = prod.QuantityOrdered,
					BarCode = prod.BarCode,
					ChangesMade = true,
					StockPlace = prod.StockPlace,
					QtyOrderedOriginal = prod.QtyOrderedOriginal,
					QtyDeliveredOriginal = prod.QtyDeliveredOriginal,
					MyTexts = prod.MyTexts,
					Unit = prod.Unit,
					Weight = prod.Weight,
					IsEmptyRows = prod.IsEmptyRows
				});

			}

			// The returned value is the same total written to PickedItems, as a double.
			return pickedNowSummarized;

		}

		/// <summary>
		/// Deletes the first OrderLineModel row matching prod's order, line and product numbers;
		/// further rows with the same keys survive. There is no try block, so errors reach the
		/// caller.
		/// </summary>
		public static void DeleteOrderLineInSqlite(OrderLineModel prod)
		{
			using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
			{
				conn.CreateIndex("OrderLineNo", "OrderLineModel", new List<string>() { "OrderNo", "OrderLineNo", "ProductNo" }.ToArray(), false);
				var linesBefore = (from db in conn.Table<OrderLineModel>() where db.OrderNo == prod.OrderNo where db.OrderLineNo == prod.OrderLineNo where db.ProductNo == prod.ProductNo select db).FirstOrDefault();
				if (linesBefore != null)
				{
					conn.Delete<OrderLineModel>(linesBefore.Id);
				}

			}

		}

		/// <summary>
		/// Upsert by delete and insert: the stored row for prod's three keys, if any, is removed
		/// and a new row is written from prod with ChangesMade set. QuantityLeftToPick is
		/// recomputed from prod, e.g. 10 ordered and 4 picked stores 6. Errors propagate since
		/// there is no try block.
		/// </summary>
		public static void SaveOrderLineInSqlite(OrderLineModel prod)
		{
			using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
			{
				conn.CreateIndex("OrderLineNo", "OrderLineModel", new List<string>() { "OrderNo", "OrderLineNo", "ProductNo" }.ToArray(), false);
				var itemsBefore = (from db in conn.Table<OrderLineModel>() where db.OrderNo == prod.OrderNo where db.OrderLineNo == prod.OrderLineNo where db.ProductNo == prod.ProductNo select db).FirstOrDefault();
				if (itemsBefore != null)
				{
					conn.Delete<OrderLineModel>(itemsBefore.Id);
				}

				conn.Insert(new OrderLineModel()
				{
					OrderNo = prod.OrderNo,
					OrderLineNo = prod.OrderLineNo,
					ProductNo = prod.ProductNo,
					ProductName = prod.ProductName,
					ProductName_X = prod.ProductName_X,
					PickedItems = prod.PickedItems,
					QuantityLeftToPick = prod.QuantityOrdered - Convert.ToDouble(prod.PickedItems),
					QuantityOrdered = prod.QuantityOrdered,
					BarCode = prod.BarCode,
					ChangesMade = true,
					StockPlace = prod.StockPlace,
					QtyOrderedOriginal = prod.QtyOrderedOriginal,
					QtyDeliveredOriginal = prod.QtyDeliveredOriginal,
					MyTexts = prod.MyTexts,
					Unit = prod.Unit,
					Weight = prod.Weight,
					IsEmptyRows = prod.IsEmptyRows,
					ExternalId = prod.ExternalId
				});

			}

		}


		/// <summary>
		/// Inserts the given lines one by one without looking for existing rows, so rows with the
		/// same keys are duplicated unless the order was cleared first. A failure is logged, and
		/// rows inserted before it remain.
		/// </summary>
		public static void SaveOrderLineItemsSQLite(List<OrderLineModel> orderitems)
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					// sqlite-net's CreateTable creates the table when it is missing and adds new
					// model columns to an existing one, so calling it before each query keeps
					// older database files usable.
					conn.CreateTable<OrderLineModel>();
					conn.CreateIndex("OrderLineNo", "OrderLineModel", new List<string>() { "OrderNo", "OrderLineNo", "ProductNo" }.ToArray(), false);

					foreach (OrderLineModel item in orderitems)
					{
						conn.Insert(item);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("SparaSQLiteOrderLInes", ex.Message, ex);
			}
		}
		/// <summary>
		/// Inserts one line exactly as given; the catch only rethrows, so any error reaches the
		/// caller.
		/// </summary>
		public static void AddNewOrderLineSqlite(OrderLineModel line)
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<OrderLineModel>();
					conn.CreateIndex("OrderLineNo", "OrderLineModel", new List<string>() { "OrderNo", "OrderLineNo", "ProductNo" }.ToArray(), false);
					conn.Insert(line);
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Sets PickedItems, ChangesMade and ActivityCall on the first row with model's three keys
		/// and updates it in place, keeping its Id. QuantityLeftToPick is left as stored. With no
		/// matching row nothing is written and nothing is reported.
		/// </summary>
		public static void Update_OrderLine_Quantity(decimal quantity, OrderLineModel model, bool changesMade)
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<OrderLineModel>();
					conn.CreateIndex("OrderLineNo", "OrderLineModel", new List<string>() { "OrderNo", "OrderLineNo", "ProductNo" }.ToArray(), false);
					OrderLineModel uline = conn.Table<OrderLineModel>()
														   .Where(v => v.OrderNo == model.OrderNo)
														   .Where(v => v.OrderLineNo == model.OrderLineNo)
														   .Where(v => v.ProductNo == model.ProductNo)
														   .FirstOrDefault();
					if (uline != null)
					{
						uline.PickedItems = quantity;
						uline.ChangesMade = changesMade;
						uline.ActivityCall = model.ActivityCall;
						conn.Update(uline);
					}

				}
			}
			catch (Exception ex)
			{
				Log.Error("DeleteOrder", ex.Message);
			}
		}

		/// <summary>
		/// Uses the same lookup as Update_OrderLine_Quantity, but writes quantity into PickedItems,
		/// QtyDeliveredOriginal and QtyOrderedOriginal, so all three are equal afterwards.
		/// </summary>
		internal static void Update_OrderLine_Quantity_QtyDeliveredOriginal(decimal quantity, OrderLineModel model, bool changesMade)
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<OrderLineModel>();
					conn.CreateIndex("OrderLineNo", "OrderLineModel", new List<string>() { "OrderNo", "OrderLineNo", "ProductNo" }.ToArray(), false);
					OrderLineModel uline = conn.Table<OrderLineModel>()
														   .Where(v => v.OrderNo == model.OrderNo)
														   .Where(v => v.OrderLineNo == model.OrderLineNo)
														   .Where(v => v.ProductNo == model.ProductNo)
														   .FirstOrDefault();
					if (uline != null)
					{
						uline.PickedItems = quantity;
						uline.QtyDeliveredOriginal = quantity;
						uline.QtyOrderedOriginal = quantity;
						uline.ChangesMade = changesMade;
						uline.ActivityCall = model.ActivityCall;
						conn.Update(uline);
					}

				}
			}
			catch (Exception ex)
			{
				Log.Error("DeleteOrder", ex.Message);
			}
		}

		/// <summary>
		/// Removes every OrderLineModel row for order.OrderNo. It matches DeleteOrderItemsForOrder
		/// except that it makes sure the table exists first.
		/// </summary>
		public static void DeleteOrderFromSqlite(OrderModel order)
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<OrderLineModel>();
					List<OrderLineModel> remlist = conn.Table<OrderLineModel>().Where(v => v.OrderNo == order.OrderNo).ToList();
					if (remlist.Any())
					{
						foreach (OrderLineModel item in remlist)
						{
							conn.Delete<OrderLineModel>(item.Id);
						}
					}

				}
			}
			catch (Exception ex)
			{
				Log.Error("DeleteOrder", ex.Message);
			}
		}

		/// <summary>
		/// Returns the order's stored picking lines, or an empty list when there are none or the
		/// read fails; it never returns null.
		/// </summary>
		public List<OrderLineModel> GetOrderSqlite(OrderModel order)
		{
			List<OrderLineModel> listitem = new List<OrderLineModel>();

			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<OrderLineModel>();
					List<OrderLineModel> datalistItems = conn.Table<OrderLineModel>().Where(v => v.OrderNo == order.OrderNo).ToList();
					if (datalistItems.Any())
					{
						listitem = datalistItems;
						return listitem;
					}

				}
			}
			catch (Exception ex)
			{
				Log.Error("GetOrderInfoSqlite", ex.Message);
			}

			return listitem;
		}

		/// <summary>
		/// Deletes every OrderLineModel row whose ExternalId equals externalId. The table is not
		/// created first, so a missing table ends in the logged catch.
		/// </summary>
		public static void DeleteOrderLine(string externalId)
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					List<OrderLineModel> datalistItems = conn.Table<OrderLineModel>().Where(v => v.ExternalId == externalId).ToList();
					if (datalistItems != null && datalistItems.Count() > 0)
					{
						foreach (var item in datalistItems)
						{
							conn.Delete<OrderLineModel>(item.Id);
						}
					}

				}
			}
			catch (Exception ex)
			{
				Log.Error("GetOrdersByNrEX", ex.Message);
			}

		}


		/// <summary>
		/// Clears an order from the picking tables: its OrderLineModel rows and then its
		/// OrderSubModule rows. The two loops share no transaction, so an error in the second
		/// leaves the lines already deleted.
		/// </summary>
		public static void DeleteOrdersSQLiteByOrderNo(string orderNo)
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					List<OrderLineModel> datalistItems = conn.Table<OrderLineModel>().Where(v => v.OrderNo == orderNo).ToList();
					if (datalistItems != null && datalistItems.Count() > 0)
					{
						foreach (var item in datalistItems)
						{
							conn.Delete<OrderLineModel>(item.Id);
						}
					}
					// OrderSubModule keeps the same order number in a column named Ordernr.
					List<OrderSubModule> orderModules = conn.Table<OrderSubModule>().Where(v => v.Ordernr == orderNo).ToList();
					if (orderModules != null && orderModules.Count() > 0)
					{
						foreach (var item in orderModules)
						{
							conn.Delete<OrderSubModule>(item.Id);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("GetOrdersByNrEX", ex.Message);
			}
		}
		/// <summary>
		/// Stores a new package row copied from kolli, so it gets its own Id, then reloads every
		/// package with the same OrderNo into OrderController.Instance.ListKolli. This keeps that
		/// shared list in step with the database after each save.
		/// </summary>
		public static void SaveKolliInSQLite(KolliModel kolli)
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<KolliModel>();
					conn.Insert(new KolliModel()
					{
						NrOfPackages = kolli.NrOfPackages,
						PackageType = kolli.PackageType,
						BruttoWeight = kolli.BruttoWeight,
						BruttoVolume = kolli.BruttoVolume,
						NettoWeight = kolli.NettoWeight,
						NettoVolume = kolli.NettoVolume,
						PackageIdentity = kolli.PackageIdentity,
						BatchNumber = kolli.BatchNumber,
						BestBefore = kolli.BestBefore,
						OrderNo = kolli.OrderNo,
						flakmeter = kolli.flakmeter,
						Length = kolli.Length,
						Width = kolli.Width,
						Height = kolli.Height,
						SendingDate = kolli.SendingDate,
						OrderId = kolli.OrderId,
						KolliNr = kolli.KolliNr
						

					});
					// ToList never returns null, so the shared list is replaced after every
					// successful insert.
					List<KolliModel> kollis = conn.Table<KolliModel>().Where(v => v.OrderNo == kolli.OrderNo).ToList();
					if (kollis != null)
					{
						OrderController.Instance.ListKolli = (kollis);
					}

				}
			}
			catch (Exception ex)
			{
				Log.Error("ErrorSavingPackage", ex.Message);
			}
		}

		/// <summary>
		/// Returns all packages stored for orderNo, possibly none. Null comes back only when the
		/// query throws, and that error is swallowed without logging.
		/// </summary>
		internal static List<KolliModel> GetKolliByOrderNo(string orderNo)
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<KolliModel>();
					List<KolliModel> kollis = conn.Table<KolliModel>().Where(v => v.OrderNo == orderNo).ToList();
					if (kollis != null)
					{
						return kollis;

					}

				}
			}
			catch (Exception)
			{
			}

			return null;
		}
		/// <summary>
		/// Deletes every package row for orderNo. With no try block, SQLite errors reach the
		/// caller.
		/// </summary>
		public static void DeleteKolliForOrder(string orderNo)
		{
			using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
			{
				conn.CreateTable<KolliModel>();
				List<KolliModel> myArtNr = conn.Table<KolliModel>().Where(v => v.OrderNo == orderNo).ToList();
				if (myArtNr != null)
				{
					foreach (var item in myArtNr)
					{
						conn.Delete<KolliModel>(item.Id);
					}
				}
			}
		}
		/// <summary>
		/// Replaces one order's package rows: the OrderId comes from the first element, all stored
		/// rows with that OrderId are deleted, then every given row is inserted. Rows carrying
		/// another OrderId are inserted without clearing their old rows. An empty list makes
		/// FirstOrDefault return null, so the NullReferenceException is logged and nothing changes.
		/// </summary>
		internal static void SaveKolliRowsInSqlite(List<KolliRowModel> kolliRows)
		{
			try
			{
				var orderid = kolliRows.FirstOrDefault().OrderId;
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<KolliRowModel>();

					// Deleting first makes the insert below a full replacement rather than an
					// append.
					List<KolliRowModel> remlist = conn.Table<KolliRowModel>().Where(v => v.OrderId == orderid).ToList();
					if (remlist.Any())
					{
						foreach (KolliRowModel item in remlist)
						{
							conn.Delete<KolliRowModel>(item.id);
						}
					}
					foreach (KolliRowModel kitem in kolliRows)
					{
						conn.Insert(kitem);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("save kollirows in sqlite", ex.Message);
			}
		}

		/// <summary>
		/// Upsert keyed by OrderId, KolliNr and Articlenr. An existing row receives quantity,
		/// serial, row number, order number, weight, due date and unit and keeps its Id; otherwise
		/// model itself is inserted.
		/// </summary>
		internal static void SaveUpdateKolliRowInSqlite(KolliRowModel model)
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<KolliRowModel>();
					KolliRowModel kmodel = conn.Table<KolliRowModel>()
						.Where(v => v.OrderId == model.OrderId)
						.Where(v => v.KolliNr == model.KolliNr)
						.Where(v => v.Articlenr == model.Articlenr).FirstOrDefault();
					// The three key fields are not rewritten because they are what matched the
					// row.
					if (kmodel != null)
					{
						kmodel.Quantity = model.Quantity;
						kmodel.Serial = model.Serial;
						kmodel.GalbemexRowNumber = model.GalbemexRowNumber;
						kmodel.OrderNo = model.OrderNo;
						kmodel.Weight = model.Weight;
						kmodel.DueDate = model.DueDate;
						kmodel.Unit = model.Unit;
						conn.Update(kmodel);
					}
					else
					{
						conn.Insert(model);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("save/update kollirow in sqlite", ex.Message);
			}
		}

		/// <summary>
		/// Deletes the first row matching model's order, package and article. It also deletes the
		/// first row of the same order and package whose Articlenr is empty. Either delete is
		/// skipped when its row is missing.
		/// </summary>
		internal static void DeleteKolliRowSqlite(KolliRowModel model)
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<KolliRowModel>();
					KolliRowModel kmodel = conn.Table<KolliRowModel>()
						.Where(v => v.OrderId == model.OrderId)
						.Where(v => v.KolliNr == model.KolliNr)
						.Where(v => v.Articlenr == model.Articlenr).FirstOrDefault();

					if (kmodel != null)
					{
						conn.Delete<KolliRowModel>(kmodel.id);
					}
					// This second lookup targets a row with no article number in the same package;
					// only one such row is removed per call.
					KolliRowModel kmodelWeightNull = conn.Table<KolliRowModel>()
						.Where(v => v.OrderId == model.OrderId)
						.Where(v => v.KolliNr == model.KolliNr)
						.Where(v => v.Articlenr == string.Empty).FirstOrDefault();
					if (kmodelWeightNull != null)
					{
						conn.Delete<KolliRowModel>(kmodelWeightNull.id);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("delete kollirow from sqlite", ex.Message);
			}
		}

		/// <summary>
		/// Deletes all package rows for the local order id. DeleteAllKolliRowsByOrderNo does the
		/// same on the int OrderNo column.
		/// </summary>
		internal static void DeleteAllKolliRowsSqlite(int orderid)
		{
			try
			{
				using (SQLiteConnection conn = GetLogistikDbConn())
				{
					conn.CreateTable<KolliRowModel>();

					List<KolliRowModel> remlist = conn.Table<KolliRowModel>().Where(v => v.OrderId == orderid).ToList();
					if (remlist != null)
					{
						foreach(KolliRowModel item in remlist)
						{
							conn.Delete<KolliRowModel>(item.id);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("delete kollirow from sqlite", ex.Message);
			}
		}

		/// <summary>
		/// Same as DeleteAllKolliRowsSqlite, but keyed on KolliRowModel.OrderNo, which is an int
		/// column.
		/// </summary>
		internal static void DeleteAllKolliRowsByOrderNo(int orderno)
		{
			try
			{
				using (SQLiteConnection conn = GetLogistikDbConn())
				{
					conn.CreateTable<KolliRowModel>();

					List<KolliRowModel> remlist = conn.Table<KolliRowModel>().Where(v => v.OrderNo == orderno).ToList();
					if (remlist != null)
					{
						foreach (KolliRowModel item in remlist)
						{
							conn.Delete<KolliRowModel>(item.id);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("delete kollirow from sqlite", ex.Message);
			}
		}
		/// <summary>
		/// Returns the order's package rows, possibly none; null only after a logged failure.
		/// </summary>
		internal static List<KolliRowModel> GetKolliRowsByOrderId(int orderid)
		{
			try
			{
				using (SQLiteConnection conn = GetLogistikDbConn())
				{
					conn.CreateTable<KolliRowModel>();

					List<KolliRowModel> remlist = conn.Table<KolliRowModel>().Where(v => v.OrderId == orderid).ToList();
					if (remlist != null)
					{
						return remlist;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("get kollirows from sqlite", ex.Message);
			}

			return null;
		}

		/// <summary>
		/// Like GetKolliRowsByOrderId, but filtered on the int OrderNo column.
		/// </summary>
		internal static List<KolliRowModel> GetKolliRowsByOrderNo(int orderno)
		{
			try
			{
				using (SQLiteConnection conn = GetLogistikDbConn())
				{
					conn.CreateTable<KolliRowModel>();

					List<KolliRowModel> remlist = conn.Table<KolliRowModel>().Where(v => v.OrderNo == orderno).ToList();
					if (remlist != null)
					{
						return remlist;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("get kollirows from sqlite", ex.Message);
			}

			return null;
		}

		#endregion

		#region Databas OrderSubModuleLine
		/// <summary>
		/// Inserts each submodule row as given, without looking for existing ones. The index on
		/// Ordernr, OrderLineNr and ArtNr is non-unique, so duplicates are accepted. There is no
		/// try block, so errors reach the caller.
		/// </summary>
		public static void SaveOrderSubModule(List<OrderSubModule> modules)
		{
			using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
			{
				conn.CreateTable<OrderSubModule>();
				conn.CreateIndex("OrderSubModuleLineNo", "OrderSubModule", new List<string>() { "Ordernr", "OrderLineNr", "ArtNr" }.ToArray(), false);

				foreach (OrderSubModule item in modules)
				{
					conn.Insert(item);
				}

			}
		}

		/// <summary>
		/// Returns the highest SSCC stored for the order, compared as a number, with the order
		/// number matched case-insensitively. It returns 0 when the order has no submodule rows,
		/// and -1 when the chosen SSCC is not an int or the query fails.
		/// </summary>
		public static int GetOrderSubModule_Max_SSCC(string ordernr)
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<OrderSubModule>();
					var results = conn.Table<OrderSubModule>()
						.Where(v => v.Ordernr.ToUpper() == ordernr.ToUpper())
						.OrderBy(v => v.SSCC).ToList();
					if (results.Any())
					{
						// Sorting by length and then by text puts numeric strings in numeric
						// order: "9", "10", "2" become "2", "9", "10", so the last one gives 10. A
						// null SSCC has a null length and sorts first. The OrderBy in the query
						// above has no effect on this choice.
						if (int.TryParse(results.Select(x => x.SSCC).OrderBy(x => x?.Length).ThenBy(x => x).LastOrDefault(), out int outi))
						{
							return outi;
						}
					}
					else
					{
						return 0;
					}

				}
			}
			catch (Exception ex)
			{
				Log.Error("GetOrderSubModule", ex.Message);
			}
			// Reached after a failure or when the last SSCC does not parse, for instance because
			// it holds letters or exceeds the int range.
			return -1;
		}



		/// <summary>
		/// Returns the submodule rows of one order line. Order and line numbers match exactly and
		/// the article number matches case-insensitively through upper(). Null comes back only
		/// after a logged failure.
		/// </summary>
		public static List<OrderSubModule> GetOrderSubModule(string ordernr, string orderLinenr, string artnr)
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<OrderSubModule>();
					conn.CreateIndex("OrderSubModuleLineNo", "OrderSubModule", new List<string>() { "Ordernr", "OrderLineNr", "ArtNr" }.ToArray(), false);

					return conn.Table<OrderSubModule>()
						.Where(v => v.Ordernr == ordernr)
						.Where(v => v.OrderLineNr == orderLinenr)
						.Where(v => v.ArtNr.ToUpper() == artnr.ToUpper()).ToList();

				}
			}
			catch (Exception ex)
			{
				Log.Error("GetOrderSubModule", ex.Message);
			}

			return null;
		}

		/// <summary>
		/// Deletes every submodule row for the given order, line and product, matched as in
		/// GetOrderSubModule.
		/// </summary>
		public static void DeleteOrderSubModules(string ordernr, string orderlinenr, string productnr)
		{

			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<OrderSubModule>();
					conn.CreateIndex("OrderSubModuleLineNo", "OrderSubModule", new List<string>() { "Ordernr", "OrderLineNr", "ArtNr" }.ToArray(), false);
					List<OrderSubModule> myOsmLineNo = conn.Table<OrderSubModule>()
					.Where(v => v.Ordernr == ordernr)
					.Where(v => v.OrderLineNr == orderlinenr)
					.Where(v => v.ArtNr.ToUpper() == productnr.ToUpper()).ToList();
					if (myOsmLineNo != null)
					{
						foreach (var item in myOsmLineNo)
						{
							conn.Delete(item);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("GetOrderSubModule", ex.Message);
			}

		}

		/// <summary>
		/// Removes every submodule row with module's order, line and article number; nothing is
		/// inserted here.
		/// </summary>
		public static void DeleteOrAddSubModule(OrderSubModule module)
		{

			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<OrderSubModule>();
					conn.CreateIndex("OrderSubModuleLineNo", "OrderSubModule", new List<string>() { "Ordernr", "OrderLineNr", "ArtNr" }.ToArray(), false);
					List<OrderSubModule> list = conn.Table<OrderSubModule>()
				.Where(v => v.Ordernr == module.Ordernr)
				.Where(v => v.OrderLineNr == module.OrderLineNr)
				.Where(v => v.ArtNr.ToUpper() == module.ArtNr.ToUpper()).ToList();
					if (list != null && list.Count > 0)
					{
						foreach (var item in list)
						{
							conn.Delete<OrderSubModule>(item.Id);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("GetOrderSubModule", ex.Message);
			}

		}

		/// <summary>
		/// Every row sharing module's order, line and article number gets batch, serial, picked
		/// quantity, best-before and unit, and is updated in place. With no such row, module is
		/// inserted.
		/// </summary>
		public static void UpdateOrAddSubModule(OrderSubModule module)
		{

			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<OrderSubModule>();
					conn.CreateIndex("OrderSubModuleLineNo", "OrderSubModule", new List<string>() { "Ordernr", "OrderLineNr", "ArtNr" }.ToArray(), false);
					List<OrderSubModule> list = conn.Table<OrderSubModule>()
				.Where(v => v.Ordernr == module.Ordernr)
				.Where(v => v.OrderLineNr == module.OrderLineNr)
				.Where(v => v.ArtNr.ToUpper() == module.ArtNr.ToUpper()).ToList();
					if (list != null && list.Count > 0)
					{
						foreach (var item in list)
						{
							item.BatchNumber = module.BatchNumber;
							item.SerialNumber = module.SerialNumber;
							item.PickedItems = module.PickedItems;
							item.BestBefore = module.BestBefore;
							item.Unit = module.Unit;
							conn.Update(item);
						}
					}
					else
					{
						conn.Insert(module);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("GetOrderSubModule", ex.Message);
			}

		}

		/// <summary>
		/// Deletes all submodule rows of the order, whatever their line or article.
		/// </summary>
		internal static void DeleteOrderSubModules(string orderNo)
		{

			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<OrderSubModule>();
					List<OrderSubModule> myOsmLineNo = conn.Table<OrderSubModule>()
					.Where(v => v.Ordernr == orderNo ).ToList();
					if (myOsmLineNo != null)
					{
						foreach (var item in myOsmLineNo)
						{
							conn.Delete(item);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("GetOrderSubModule", ex.Message);
			}

		}
		#endregion
		#region Databas Order

		/// <summary>
		/// Loads an order-entry order with its head and only those lines that are not removed and
		/// have a positive QuantityOrdered. Returns null for an unknown Id; errors are logged and
		/// rethrown.
		/// </summary>
		internal static Order Get_Loaded_Order_OnlyPicked(int loadedOrderId)
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<Order>();

					Order myOrder = conn.Table<Order>()
						.Where(x => x.Id == loadedOrderId).FirstOrDefault();
					if (myOrder != null)
					{
						Order.OrderHead head = conn.Table<Order.OrderHead>()
										.Where(x => x.orderId == loadedOrderId).FirstOrDefault();


						// Lines with a null QuantityOrdered fail the SQL comparison, so they are
						// left out along with zero and negative quantities.
						List<Order.OrderLine> myOrderLines = conn.Table<Order.OrderLine>().Where(x => x.OrderId == loadedOrderId
						&& x.Removed == false && x.QuantityOrdered > 0).ToList();
						myOrder.OrderLines = myOrderLines;
						myOrder.orderHead = head;
					}

					return myOrder;
				}
			}
			catch (Exception ex)
			{
				Log.Error("SQLLiteController.GetOrder", ex.Message);
				throw;
			}
		}


		#endregion
		#region Databas PurchaseNoticeLine
		
		/// <summary>
		/// Returns delivery-in history newest first, breaking ties on the higher Id. With more than
		/// MaxHistory rows, the first MaxHistory are returned and the rest go to ReduceHistoryToMax
		/// for deletion, e.g. 57 rows return 50 and delete 7. An empty list also comes back after a
		/// logged failure.
		/// </summary>
		public List<ProductDeliveryModel> GetDeliveryInHistory()
		{
			List<ProductDeliveryModel> listitem = new List<ProductDeliveryModel>();

			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<ProductDeliveryModel>();
					conn.Table<ProductDeliveryModel>();
					List<ProductDeliveryModel> datalistItems = conn.Table<ProductDeliveryModel>().Where(v => v.DeliveryIn == true)
					.OrderByDescending(v => v.DateDelivery)
					.ThenByDescending(q => q.Id)
					.ToList();

					if (datalistItems != null)
					{
						if (datalistItems.Count() > MaxHistory)
						{
							var orginal = datalistItems.Take(MaxHistory).ToList();
							// Except removes the returned rows from the full list, leaving only
							// the older rows to delete.
							var toremove = datalistItems.Except(orginal).ToList();
							ReduceHistoryToMax(toremove);
							return orginal;
						}

						return datalistItems;

					}


				}
			}
			catch (Exception ex)
			{
				Log.Error("GettingHistoryDelInEx", ex.Message);
			}

			return listitem;
		}

		/// <summary>
		/// Deletes the given rows on a thread-pool task with its own connection and returns at
		/// once. The task is not awaited, so the caller has its trimmed list before the deletes
		/// finish, and an error inside the task is not logged here.
		/// </summary>
		static void ReduceHistoryToMax(List<ProductDeliveryModel> toremove)
		{
			Task.Run(() =>
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					toremove.ForEach(q => conn.Delete<ProductDeliveryModel>(q.Id));
				}
			});


		}
		/// <summary>
		/// Clears all delivery-in rows; delivery-out rows are kept.
		/// </summary>
		public static void DeleteDeliveryInHistory()
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<ProductDeliveryModel>();
					List<ProductDeliveryModel> dellist = conn.Table<ProductDeliveryModel>().Where(v => v.DeliveryIn == true).ToList();
					if (dellist != null)
					{
						foreach (ProductDeliveryModel item in dellist)
						{
							conn.Delete<ProductDeliveryModel>(item.Id);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("DeleteHistoryDelInEx", ex.Message);
			}
		}

		/// <summary>
		/// Inserts a delivery-in record copied from productToReport. The two direction flags are
		/// set opposite each other, so the row shows up in exactly one history list.
		/// </summary>
		public static void ReportDeliveryInSQLite(ProductDeliveryModel productToReport)
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<ProductDeliveryModel>();

					conn.Insert(new ProductDeliveryModel()
					{
						ProdNo = productToReport.ProdNo,
						ProdName = productToReport.ProdName,
						DeliveryIn = true,
						DeliveryOut = false,
						Quantity = productToReport.Quantity,
						DateDelivery = productToReport.DateDelivery,
					});

				}
			}
			catch (Exception ex)
			{
				Log.Error("ErrorSavingPackage", ex.Message);
			}
		}
		/// <summary>
		/// Delivery-out counterpart of ReportDeliveryInSQLite, with the direction flags reversed.
		/// </summary>
		public static void ReporDeliveryOutSQLite(ProductDeliveryModel productToReport)
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<ProductDeliveryModel>();
					conn.Insert(new ProductDeliveryModel()
					{
						ProdNo = productToReport.ProdNo,
						ProdName = productToReport.ProdName,
						DeliveryIn = false,
						DeliveryOut = true,
						Quantity = productToReport.Quantity,
						DateDelivery = productToReport.DateDelivery,
					});

				}
			}
			catch (Exception ex)
			{
				Log.Error("ReportDelInSQLiteEX", ex.Message);
			}
		}
		/// <summary>
		/// Delivery-out counterpart of GetDeliveryInHistory, with the same newest-first order and
		/// MaxHistory trimming.
		/// </summary>
		public List<ProductDeliveryModel> GetDeliveryOutHistory()
		{
			List<ProductDeliveryModel> listitem = new List<ProductDeliveryModel>();

			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<ProductDeliveryModel>();
					conn.Table<ProductDeliveryModel>();
					List<ProductDeliveryModel> datalistItems = conn.Table<ProductDeliveryModel>().Where(v => v.DeliveryOut == true)
					.OrderByDescending(v=>v.DateDelivery)
					.ThenByDescending(q => q.Id)
					.ToList();
					if (datalistItems != null)
					{
						if (datalistItems.Count() > MaxHistory)
						{
							var orginal = datalistItems.Take(MaxHistory).ToList();
							var toremove = datalistItems.Except(orginal).ToList();
							ReduceHistoryToMax(toremove);
							return orginal;
						}
						
						return datalistItems;
						
					}
						

				}
			}
			catch (Exception ex)
			{
				Log.Error("GettingHistoryDelOutEx", ex.Message);
			}

			return listitem;
		}

		/// <summary>
		/// Clears all delivery-out rows. It opens its connection directly from
		/// SqliteConnectionString rather than through GetLogistikDbConn.
		/// </summary>
		public static void DeleteDeliveryOutHistory()
		{
			try
			{
				var db = new SQLiteConnection(SqliteConnectionString());
				using (db)
				{
					db.CreateTable<ProductDeliveryModel>();
					List<ProductDeliveryModel> dellist = db.Table<ProductDeliveryModel>().Where(v => v.DeliveryOut == true).ToList();
					if (dellist != null)
					{
						foreach (ProductDeliveryModel item in dellist)
						{
							db.Delete<ProductDeliveryModel>(item.Id);
						}
					}
				}
			}
			catch (Exception ex)
			{

				Log.Error("DeleteHistoryDelOutEx", ex.Message);
			}
		}


		#endregion
		#region Databas Purchase
		/// <summary>
		/// Inserts a purchase line with only product number, name, picked quantity and rest; other
		/// columns such as PurchaseNo and RowNr stay at their defaults.
		/// </summary>
		public void SavePuchase(PurchaseLineModel purchaseModel)
		{

			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<PurchaseLineModel>();

					conn.Insert(new PurchaseLineModel()
					{
						ProductNo = purchaseModel.ProductNo,
						ProductName = purchaseModel.ProductName,
						QuantityPicked = purchaseModel.QuantityPicked,
						Rest = purchaseModel.Rest
					});

				}
			}
			catch (Exception ex)
			{
				Log.Error("ErrorSavingPackage", ex.Message);
			}

		}


		/// <summary>
		/// Merges the given purchase lines into storage by ProductNo, PurchaseNo and RowNr. A
		/// single stored match is updated in place; several matches are all deleted and replaced by
		/// one new row; no match inserts a new row. Everything runs on one connection without a
		/// transaction, so a failure partway leaves earlier items saved.
		/// </summary>
		public static void SavePurchaseItemsInSqlite(List<PurchaseLineModel> list)
		{
			try
			{
				using (SQLiteConnection conn = GetLogistikDbConn())
				{
					conn.CreateTable<PurchaseLineModel>();
					foreach (var purchaseModel in list)
					{
						List<PurchaseLineModel> remd = conn.Table<PurchaseLineModel>()
						.Where(v => v.ProductNo == purchaseModel.ProductNo)
						.Where(v => v.PurchaseNo == purchaseModel.PurchaseNo)
						.Where(v => v.RowNr == purchaseModel.RowNr)
						.ToList();
						if (remd != null && remd.Any())
						{
							if (remd.Count == 1)
							{
								// FirstOrDefault returns the same object each time, so all these
								// assignments land on the one row passed to Update.
								remd.FirstOrDefault().QuantityPicked = purchaseModel.QuantityPicked;
								remd.FirstOrDefault().QuantityAlreadyPicked = purchaseModel.QuantityAlreadyPicked;
								remd.FirstOrDefault().Rest = purchaseModel.Rest;
								remd.FirstOrDefault().RestFlagIsSet = purchaseModel.RestFlagIsSet;
								remd.FirstOrDefault().ChangesMade = purchaseModel.ChangesMade;
								remd.FirstOrDefault().RowNr = purchaseModel.RowNr;
								remd.FirstOrDefault().BatchNr = purchaseModel.BatchNr;
								remd.FirstOrDefault().SerialNr = purchaseModel.SerialNr;
								remd.FirstOrDefault().BestBefore = purchaseModel.BestBefore;
								conn.Update(remd.FirstOrDefault());
							}
							else if (remd.Count > 1)
							{
								// Deleting every duplicate and inserting once leaves the key with
								// a single row again, under a new Id.
								foreach (var x in remd)
								{
									conn.Delete<PurchaseLineModel>(x.id);
								}
								conn.Insert(new PurchaseLineModel()
								{
									ProductNo = purchaseModel.ProductNo,
									ProductName = purchaseModel.ProductName,
									QuantityPicked = purchaseModel.QuantityPicked,
									QuantityAlreadyPicked = purchaseModel.QuantityAlreadyPicked,
									Rest = purchaseModel.Rest,
									Barcode = purchaseModel.Barcode,
									PurchaseNo = purchaseModel.PurchaseNo,
									ExtraName = purchaseModel.ExtraName,
									ExpectedNo = purchaseModel.ExpectedNo,
									RowNr = purchaseModel.RowNr,
									ChangesMade = purchaseModel.ChangesMade,
									BatchNr = purchaseModel.BatchNr,
									SerialNr = purchaseModel.SerialNr,
									BestBefore = purchaseModel.BestBefore
								});
							}

						}
						else
						{

							conn.Insert(new PurchaseLineModel()
							{
								ProductNo = purchaseModel.ProductNo,
								ProductName = purchaseModel.ProductName,
								QuantityPicked = purchaseModel.QuantityPicked,
								QuantityAlreadyPicked = purchaseModel.QuantityAlreadyPicked,
								Rest = purchaseModel.Rest,
								Barcode = purchaseModel.Barcode,
								PurchaseNo = purchaseModel.PurchaseNo,
								ExtraName = purchaseModel.ExtraName,
								ExpectedNo = purchaseModel.ExpectedNo,
								RowNr = purchaseModel.RowNr,
								ChangesMade = purchaseModel.ChangesMade,
								BatchNr = purchaseModel.BatchNr,
								SerialNr = purchaseModel.SerialNr,
								BestBefore = purchaseModel.BestBefore
							});


						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("ErrorSavingPackage", ex.Message);
			}
		}

		/// <summary>
		/// Does not read the database. It passes list, the controller's
		/// PurchaseItemsGalbemexOriginal and PurchaseNo sorting to
		/// ApplyLogicalStuffForQuantityAndRest on a new PurchaseController, and returns null after
		/// a logged failure.
		/// </summary>
		public List<PurchaseLineModel> GetOriginalSavedPurchaseSQLite(List<PurchaseLineModel> list)
		{
			try
			{
				PurchaseController purchaseController = new PurchaseController();
				List<PurchaseLineModel> newlist = purchaseController.ApplyLogicalStuffForQuantityAndRest(
					PurchaseController.PurchaseSort.PurchaseNo,
					purchaseController.PurchaseItemsGalbemexOriginal, list);
				return newlist;
			}
			catch (Exception ex)
			{
				Log.Error("GettingPurchasesByProdNo", ex.Message);
			}
			return null;
		}

		/// <summary>
		/// Collects stored purchase lines for each purchase number given as text. The table is not
		/// created first, so a missing table or any other error ends in the logged catch, returning
		/// the lines gathered so far.
		/// </summary>
		public static List<PurchaseLineModel> GetPurchaseLines_AlreadySaved(List<string> bestnrs)
		{
			List<PurchaseLineModel> listitem = new List<PurchaseLineModel>();

			try
			{
				using (SQLiteConnection conn = GetLogistikDbConn())
				{
					foreach (var bestnr in bestnrs)
					{
						double purchaseNr = 0;
						// PurchaseNo is stored as a double, so each text is parsed before the
						// comparison; "1234" becomes 1234, and entries that do not parse are
						// skipped.
						if (double.TryParse(bestnr, out purchaseNr))
						{
							List<PurchaseLineModel> linedatalist = conn.Table<PurchaseLineModel>().Where(v => v.PurchaseNo == purchaseNr).ToList();
							if (linedatalist != null && linedatalist.Any())
							{
								listitem.AddRange(linedatalist);
							}
						}
					}

				}
			}
			catch (Exception ex)
			{
				Log.Error("GettingPurchasesByProdNo", ex.Message);
			}

			return listitem;
		}

		/// <summary>
		/// Deletes all stored lines of each listed purchase. The numbers arrive as text and are
		/// parsed as doubles; entries that do not parse are skipped.
		/// </summary>
		public static void DeleteExistingPurchaseItems(List<string> purchases)
		{
			try
			{
				using (SQLiteConnection conn = GetLogistikDbConn())
				{
					conn.CreateTable<PurchaseLineModel>();


					foreach (var bestnr in purchases)
					{
						double purchaseNr = 0;
						if (double.TryParse(bestnr, out purchaseNr))
						{
							List<PurchaseLineModel> purchdelete = conn.Table<PurchaseLineModel>().Where(v => v.PurchaseNo == purchaseNr).ToList();
							if (purchdelete != null && purchdelete.Any())
							{
								foreach (var item in purchdelete)
								{
									conn.Delete(item);
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("DeleteOldPurchasesSQliteEx", ex.Message);
			}
		}

		/// <summary>
		/// Overload that takes the purchase numbers already as doubles; otherwise it works the same
		/// way.
		/// </summary>
		public static void DeleteExistingPurchaseItems(List<double> purchases)
		{
			try
			{
				using (SQLiteConnection conn = GetLogistikDbConn())
				{
					conn.CreateTable<PurchaseLineModel>();


					foreach (var purchase in purchases)
					{
						List<PurchaseLineModel> purchdelete = conn.Table<PurchaseLineModel>().Where(v => v.PurchaseNo == purchase).ToList();
						if (purchdelete != null && purchdelete.Any())
						{
							foreach (var item in purchdelete)
							{
								conn.Delete(item);
							}
						}

					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("DeleteOldPurchasesSQliteEx", ex.Message);
			}
		}

		/// <summary>
		/// Sets both QuantityPicked and QuantityAlreadyPicked to quantity on the first line
		/// matching model's purchase number, row number and product number, then updates it in
		/// place. The product number is compared case-insensitively.
		/// </summary>
		public static void Update_PurchaseLine(PurchaseLineModel model, double quantity, bool changesMade)
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<PurchaseLineModel>();
					PurchaseLineModel uline = conn.Table<PurchaseLineModel>().Where(v => v.PurchaseNo == model.PurchaseNo)
																			 .Where(v => v.RowNr == model.RowNr)
																			 .Where(v => v.ProductNo.ToUpper() == model.ProductNo.ToUpper()).FirstOrDefault();
					if (uline != null)
					{
						uline.QuantityPicked = quantity;
						uline.QuantityAlreadyPicked = quantity;
						uline.ChangesMade = changesMade;
						conn.Update(uline);
					}

				}
			}
			catch (Exception ex)
			{
				Log.Error("DeleteOrder", ex.Message);
			}
		}

		#endregion
		#region Databas Full Order

		/// <summary>
		/// Inserts a new order-entry order, then its lines, then its head, and returns the Id read
		/// from order after the insert. The order must be inserted first because each line's
		/// OrderId and the head's orderId are taken from that Id. Lines get creation and
		/// modification times of now. With no transaction, a failure such as a null orderHead
		/// leaves the order and lines already written; the error is logged and rethrown.
		/// </summary>
		internal static int CreateOrder(Order order)
		{
			try
			{
				using (SQLiteConnection conn = GetLogistikDbConn())
				{
					conn.CreateTable<Order>();
					conn.Insert(order);
					conn.CreateTable<Order.OrderLine>();
					foreach (Order.OrderLine o in order.OrderLines)
					{
						// This overwrites any OrderId the lines carried in, so they always point
						// at the newly inserted order.
						o.OrderId = order.Id;
						o.CreatedTimestamp = DateTime.Now;
						o.ModifiedTimestamp = DateTime.Now;
						conn.Insert(o);
					}
					conn.CreateTable<Order.OrderHead>();
					order.orderHead.orderId = order.Id;
					conn.Insert(order.orderHead);

					return order.Id;

				}
			}
			catch (Exception ex)
			{
				Log.Error("SQLiteController.CreateOrder", ex.Message);
				throw;
			}

		}

		/// <summary>
		/// Same as CreateOrder, except the head is inserted before the lines; both take their link
		/// from the freshly inserted order's Id.
		/// </summary>
		internal static int Create_Loaded_Order(Order order)
		{
			try
			{
				using (SQLiteConnection conn = GetLogistikDbConn())
				{
					conn.CreateTable<Order>();
					conn.Insert(order);
					order.orderHead.orderId = order.Id;
					conn.CreateTable<Order.OrderHead>();
					conn.Insert(order.orderHead);
					conn.CreateTable<Order.OrderLine>();
					foreach (Order.OrderLine o in order.OrderLines)
					{
						o.OrderId = order.Id;
						o.CreatedTimestamp = DateTime.Now;
						o.ModifiedTimestamp = DateTime.Now;
						conn.Insert(o);
					}
					return order.Id;
				}
			}
			catch (Exception ex)
			{
				Log.Error("SQLiteController.CreateOrder", ex.Message);
				throw;
			}

		}

		/// <summary>
		/// Builds an order-entry Order in memory only from a loaded view order, writing nothing to
		/// the database. The order gets the order number, customer and delivery date; every head
		/// field is copied into a new OrderHead; each line is copied with LineSaveState
		/// SaveToGalbemex. Create_Loaded_Order is the method here that stores such an object and
		/// relinks its head and lines.
		/// </summary>
		public static Order Save_Loaded_Order_FromGalbemex_To_Sqlite(Models.OrderEntry.View.Order order)
		{

			try
			{
				Order o = new Order()
				{
					OrderNr = order.OrderHead.ordernr.ToString(),
					CustomerName = order.OrderHead.kundnamn,
					CustomerNumber = order.OrderHead.kundnr,
					DeliveryDate = order.OrderHead.levdatum,
					OrderLines = new List<Order.OrderLine>()
				};

				// o has not been inserted yet, so orderId receives o's unsaved Id. CreateOrder and
				// Create_Loaded_Order overwrite it after inserting the order.
				o.orderHead = new Order.OrderHead()
				{
					adress = order.OrderHead.adress,
					adress2 = order.OrderHead.adress2,
					anteckning = order.OrderHead.anteckning,
					bcc = order.OrderHead.bcc,
					betalvillkor = order.OrderHead.betalvillkor,
					ej_klar = order.OrderHead.ej_klar,
					epost = order.OrderHead.epost,
					orgNr = order.OrderHead.orgNr,
					erelektronisk_referenskod = order.OrderHead.erelektronisk_referenskod,
					erref = order.OrderHead.erref,
					ertordernr = order.OrderHead.ertordernr,
					extradokument = order.OrderHead.extradokument,
					fakturanr = order.OrderHead.fakturanr,
					fakturerad = order.OrderHead.fakturerad,
					fax = order.OrderHead.fax,
					foljesedel = order.OrderHead.foljesedel,
					kundnamn = order.OrderHead.kundnamn,
					kundnr = order.OrderHead.kundnr,
					land = order.OrderHead.land,
					landkod = order.OrderHead.landkod,
					levadress = order.OrderHead.levadress,
					levadress2 = order.OrderHead.levadress2,
					levdatum = order.OrderHead.levdatum,
					leveranssatt = order.OrderHead.leveranssatt,
					leveransvillkor = order.OrderHead.leveransvillkor,
					levererad = order.OrderHead.levererad,
					levland = order.OrderHead.levland,
					levlandkod = order.OrderHead.levlandkod,
					levnamn = order.OrderHead.levnamn,
					levort = order.OrderHead.levort,
					levpostnr = order.OrderHead.levpostnr,
					levsatt = order.OrderHead.levsatt,
					makulerad = order.OrderHead.makulerad,
					mobil = order.OrderHead.mobil,
					offertnr = order.OrderHead.offertnr,
					ordererkannande = order.OrderHead.ordererkannande,
					orderId = o.Id,
					ordernr = order.OrderHead.ordernr,
					ort = order.OrderHead.ort,
					plocklista = order.OrderHead.plocklista,
					postnr = order.OrderHead.postnr,
					prislista = order.OrderHead.prislista,
					projekt = order.OrderHead.projekt,
					rating = order.OrderHead.rating,
					restordernr = order.OrderHead.restordernr,
					resultatenhet = order.OrderHead.resultatenhet,
					saljare = order.OrderHead.saljare,
					saljare_kod = order.OrderHead.saljare_kod,
					ursrprorder = order.OrderHead.ursrprorder,
					telefon1 = order.OrderHead.telefon1,
					telefon2 = order.OrderHead.telefon2,
					valuta = order.OrderHead.valuta,
					varref = order.OrderHead.varref,
					ordererkannande_bcc = order.OrderHead.ordererkannande_bcc,
					ordererkannande_epost_adress = order.OrderHead.ordererkannande_epost_adress,
					ordererkannande_skicka_epost = order.OrderHead.ordererkannande_skicka_epost.GetValueOrDefault(false),
					ordererkannande_skrivare = order.OrderHead.ordererkannande_skrivare,
					ordererkannande_skriv_ut = order.OrderHead.ordererkannande_skriv_ut,
					plocklista_bcc = order.OrderHead.plocklista_bcc,
					plocklista_epost_adress = order.OrderHead.plocklista_epost_adress,
					plocklista_skicka_epost = order.OrderHead.plocklista_skicka_epost,
					plocklista_skrivare = order.OrderHead.plocklista_skrivare,
					plocklista_skriv_ut = order.OrderHead.plocklista_skriv_ut.GetValueOrDefault(false),
					foljesedel_bcc = order.OrderHead.foljesedel_bcc,
					foljesedel_epost_adress = order.OrderHead.foljesedel_epost_adress,
					foljesedel_skicka_epost = order.OrderHead.foljesedel_skicka_epost,
					foljesedel_skrivare = order.OrderHead.foljesedel_skrivare,
					foljesedel_skriv_ut = order.OrderHead.foljesedel_skriv_ut
				};

				// Lines keep the source's OrderId, prices and GalbemexRowNumber; the OrderId is
				// replaced when the order is inserted.
				foreach (var line in order.OrderLines)
				{
					o.OrderLines.Add(new Order.OrderLine()
					{
						ArtNr = line.ArtNr,
						Description = line.Description,
						RowType = line.RowType,
						Unit = line.Unit,
						Price = line.Price,
						GalbemexPrice = line.GalbemexPrice,
						Discount = line.Discount,
						DiscountType = line.DiscountType,
						TotalSumma = line.TotalSumma,
						QuantityOrdered = line.QuantityOrdered,
						RowNumber = line.RowNumber,
						TextRow = line.TextRow,
						OrderId = line.OrderId,
						LineSaveState = Defs.LineSaveStates.SaveToGalbemex,
						GalbemexRowNumber = line.GalbemexRowNumber,
						Currency = line.Currency,
						GroupNr = line.GroupNr,
						GroupName = line.GroupName,
						CalculatedPrice = line.CalculatedPrice,
						Weight = line.Weight,
						KolliNr = line.KolliNr

					});
				}

				return o;
			}
			catch (Exception ex)
			{
				Log.Error("OrderHelper.CreateOrderAccordingToStrategy", ex.Message);
				throw;
			}

		}

		/// <summary>
		/// Used for Copy, instead of Save_Loaded_Order_FromGalbemex_To_Sqlite
		/// </summary>
		/// <param name="orderToCopySettings"></param>
		/// <returns></returns>
		public static Order Copy_Loaded_Order_FromGalbemex_To_Sqlite(Helpers.OrderHelper.CopyOrder orderToCopySettings)
		{
			try
			{
				// Makes a new order from OrderToCopy. Unlike
				// Save_Loaded_Order_FromGalbemex_To_Sqlite, it leaves out the order number,
				// delivery date and head ordernr, and each line's GalbemexPrice and
				// GalbemexRowNumber. When CopyPrices is false, lines get a zero Amountdiscount,
				// and TotalSumma is recomputed as Price times QuantityOrdered, e.g. 12.50 × 4 =
				// 50.00, or null if either is missing.
				var order = orderToCopySettings.OrderToCopy;

				Order o = new Order()
				{
					CustomerName = order.OrderHead.kundnamn,
					CustomerNumber = order.OrderHead.kundnr,
					OrderLines = new List<Order.OrderLine>()
				};

				o.orderHead = new Order.OrderHead()
				{
					adress = order.OrderHead.adress,
					adress2 = order.OrderHead.adress2,
					anteckning = order.OrderHead.anteckning,
					bcc = order.OrderHead.bcc,
					betalvillkor = order.OrderHead.betalvillkor,
					ej_klar = order.OrderHead.ej_klar,
					epost = order.OrderHead.epost,
					orgNr = order.OrderHead.orgNr,
					erelektronisk_referenskod = order.OrderHead.erelektronisk_referenskod,
					erref = order.OrderHead.erref,
					ertordernr = order.OrderHead.ertordernr,
					extradokument = order.OrderHead.extradokument,
					fakturanr = order.OrderHead.fakturanr,
					fakturerad = order.OrderHead.fakturerad,
					fax = order.OrderHead.fax,
					foljesedel = order.OrderHead.foljesedel,
					kundnamn = order.OrderHead.kundnamn,
					kundnr = order.OrderHead.kundnr,
					land = order.OrderHead.land,
					landkod = order.OrderHead.landkod,
					levadress = order.OrderHead.levadress,
					levadress2 = order.OrderHead.levadress2,
					levdatum = order.OrderHead.levdatum,
					leveranssatt = order.OrderHead.leveranssatt,
					leveransvillkor = order.OrderHead.leveransvillkor,
					levererad = order.OrderHead.levererad,
					levland = order.OrderHead.levland,
					levlandkod = order.OrderHead.levlandkod,
					levnamn = order.OrderHead.levnamn,
					levort = order.OrderHead.levort,
					levpostnr = order.OrderHead.levpostnr,
					levsatt = order.OrderHead.levsatt,
					makulerad = order.OrderHead.makulerad,
					mobil = order.OrderHead.mobil,
					offertnr = order.OrderHead.offertnr,
					ordererkannande = order.OrderHead.ordererkannande,
					orderId = o.Id,
					ort = order.OrderHead.ort,
					plocklista = order.OrderHead.plocklista,
					postnr = order.OrderHead.postnr,
					prislista = order.OrderHead.prislista,
					projekt = order.OrderHead.projekt,
					rating = order.OrderHead.rating,
					restordernr = order.OrderHead.restordernr,
					resultatenhet = order.OrderHead.resultatenhet,
					saljare = order.OrderHead.saljare,
					saljare_kod = order.OrderHead.saljare_kod,
					ursrprorder = order.OrderHead.ursrprorder,
					telefon1 = order.OrderHead.telefon1,
					telefon2 = order.OrderHead.telefon2,
					valuta = order.OrderHead.valuta,
					varref = order.OrderHead.varref,
					ordererkannande_bcc = order.OrderHead.ordererkannande_bcc,
					ordererkannande_epost_adress = order.OrderHead.ordererkannande_epost_adress,
					ordererkannande_skicka_epost = order.OrderHead.ordererkannande_skicka_epost.GetValueOrDefault(false),
					ordererkannande_skrivare = order.OrderHead.ordererkannande_skrivare,
					ordererkannande_skriv_ut = order.OrderHead.ordererkannande_skriv_ut,
					plocklista_bcc = order.OrderHead.plocklista_bcc,
					plocklista_epost_adress = order.OrderHead.plocklista_epost_adress,
					plocklista_skicka_epost = order.OrderHead.plocklista_skicka_epost,
					plocklista_skrivare = order.OrderHead.plocklista_skrivare,
					plocklista_skriv_ut = order.OrderHead.plocklista_skriv_ut.GetValueOrDefault(false),
					foljesedel_bcc = order.OrderHead.foljesedel_bcc,
					foljesedel_epost_adress = order.OrderHead.foljesedel_epost_adress,
					foljesedel_skicka_epost = order.OrderHead.foljesedel_skicka_epost,
					foljesedel_skrivare = order.OrderHead.foljesedel_skrivare,
					foljesedel_skriv_ut = order.OrderHead.foljesedel_skriv_ut
				};

				// Each copied line is marked SaveToGalbemex, as for a loaded order, and keeps its
				// quantity, row number and grouping.
				foreach (var line in order.OrderLines)
				{
					o.OrderLines.Add(new Order.OrderLine()
					{
						ArtNr = line.ArtNr,
						Description = line.Description,
						RowType = line.RowType,
						Unit = line.Unit,
						Price = line.Price,
						Discount = orderToCopySettings.CopyPrices ? line.Discount : 0,
						DiscountType = orderToCopySettings.CopyPrices ? line.DiscountType : OrderHelper.DiscountModel.DiscountType.Amountdiscount,
						TotalSumma = orderToCopySettings.CopyPrices ? line.TotalSumma : line.Price.HasValue && line.QuantityOrdered.HasValue ? line.Price.Value * line.QuantityOrdered.Value : (decimal?)null,
						QuantityOrdered = line.QuantityOrdered,
						RowNumber = line.RowNumber,
						TextRow = line.TextRow,
						OrderId = line.OrderId,
						LineSaveState = Defs.LineSaveStates.SaveToGalbemex,
						Currency = line.Currency,
						GroupNr = line.GroupNr,
						GroupName = line.GroupName,
						CalculatedPrice = line.CalculatedPrice,
						Weight = line.Weight,
						KolliNr = line.KolliNr

					});
				}

				return o;
			}
			catch (Exception ex)
			{
				Log.Error("OrderHelper.CreateOrderAccordingToStrategy", ex.Message);
				throw;
			}

		}


		/// <summary>
		/// Applies changes from order to the stored order row and its head. The order row always
		/// gets a new ModifiedTimestamp, and Removed and GalbemexDocumentNumber change only when
		/// supplied. The head row is then overwritten field by field, keeping the stored customer
		/// name and number when the new ones are empty, or it is inserted if missing. Errors are
		/// logged and rethrown.
		/// </summary>
		internal static void Update_Loaded_Order(Order order)
		{
			try
			{
				using (SQLiteConnection conn = GetLogistikDbConn())
				{
					conn.CreateTable<Order>();
					Order myOrder = conn.Table<Order>()
						.Where(x => x.Id == order.Id).FirstOrDefault();
					if (myOrder != null)
					{
						// The two branches differ only in where the delivery date comes from: the
						// head's levdatum, or order.DeliveryDate, which is copied even when null.
						if (order.orderHead != null)
						{
							if (order.Removed.HasValue)
							{
								myOrder.Removed = order.Removed;
							}
							if (order.GalbemexDocumentNumber.HasValue)
							{
								myOrder.GalbemexDocumentNumber = order.GalbemexDocumentNumber;
							}
							myOrder.ModifiedTimestamp = DateTime.Now;

							// A levdatum of DateTime.MinValue leaves the stored delivery date as
							// it is.
							if (order.orderHead.levdatum != DateTime.MinValue)
							{
								myOrder.DeliveryDate = order.orderHead.levdatum;
							}
						}
						else
						{
							if (order.Removed.HasValue) { myOrder.Removed = order.Removed; }
							if (order.GalbemexDocumentNumber.HasValue) { myOrder.GalbemexDocumentNumber = order.GalbemexDocumentNumber; }
							myOrder.ModifiedTimestamp = DateTime.Now;
							if(order.DeliveryDate == null)
                            {
								myOrder.DeliveryDate = null;
							}							
							else if (order.DeliveryDate != null)
                            {
								myOrder.DeliveryDate = order.DeliveryDate;
							}
								
						}
						conn.Update(myOrder);
					}

					// Without a head only the order row is updated.
					if (order.orderHead == null) { return; }
					conn.CreateTable<Order.OrderHead>();
					Order.OrderHead myOrderhead = conn.Table<Order.OrderHead>()
											.Where(x => x.orderId == order.Id).FirstOrDefault();
					if (myOrderhead != null)
					{
						if (!string.IsNullOrEmpty(order.orderHead.kundnamn))
						{
							myOrderhead.kundnamn = order.orderHead.kundnamn;
						}
						if (!string.IsNullOrEmpty(order.orderHead.kundnr))
						{
							myOrderhead.kundnr = order.orderHead.kundnr;
						}
						// From here on, fields are copied unconditionally, so empty values
						// overwrite stored ones; nullable flags read through GetValueOrDefault
						// become false when null.
						myOrderhead.orgNr = order.orderHead.orgNr;
						myOrderhead.varref = order.orderHead.varref;
						myOrderhead.saljare = order.orderHead.saljare;
						myOrderhead.saljare_kod = order.orderHead.saljare_kod;
						myOrderhead.ertordernr = order.orderHead.ertordernr;
						myOrderhead.erelektronisk_referenskod = order.orderHead.erelektronisk_referenskod;
						myOrderhead.erref = order.orderHead.erref;
						myOrderhead.levdatum = order.orderHead.levdatum;
						myOrderhead.levsatt = order.orderHead.levsatt;
						myOrderhead.epost = order.orderHead.epost;
						myOrderhead.telefon1 = order.orderHead.telefon1;
						myOrderhead.telefon2 = order.orderHead.telefon2;
						myOrderhead.mobil = order.orderHead.mobil;
						myOrderhead.fax = order.orderHead.fax;
						myOrderhead.adress = order.orderHead.adress;
						myOrderhead.adress2 = order.orderHead.adress2;
						myOrderhead.postnr = order.orderHead.postnr;
						myOrderhead.ort = order.orderHead.ort;
						myOrderhead.landkod = order.orderHead.landkod;
						myOrderhead.land = order.orderHead.land;
						myOrderhead.levnamn = order.orderHead.levnamn;
						myOrderhead.levadress = order.orderHead.levadress;
						myOrderhead.levadress2 = order.orderHead.levadress2;
						myOrderhead.levpostnr = order.orderHead.levpostnr;
						myOrderhead.levort = order.orderHead.levort;
						myOrderhead.levlandkod = order.orderHead.levlandkod;
						myOrderhead.levland = order.orderHead.levland;
						myOrderhead.projekt = order.orderHead.projekt;
						myOrderhead.resultatenhet = order.orderHead.resultatenhet;
						myOrderhead.ordererkannande = order.orderHead.ordererkannande;
						myOrderhead.foljesedel = order.orderHead.foljesedel;
						myOrderhead.plocklista = order.orderHead.plocklista;
						myOrderhead.extradokument = order.orderHead.extradokument;
						myOrderhead.ordererkannande_skicka_epost = order.orderHead.ordererkannande_skicka_epost.GetValueOrDefault(false);
						myOrderhead.ordererkannande_epost_adress = order.orderHead.ordererkannande_epost_adress;
						myOrderhead.ordererkannande_bcc = order.orderHead.ordererkannande_bcc;
						myOrderhead.ordererkannande_skriv_ut = order.orderHead.ordererkannande_skriv_ut.GetValueOrDefault(false);
						myOrderhead.ordererkannande_skrivare = order.orderHead.ordererkannande_skrivare;
						myOrderhead.foljesedel_skicka_epost = order.orderHead.foljesedel_skicka_epost.GetValueOrDefault(false);
						myOrderhead.foljesedel_epost_adress = order.orderHead.foljesedel_epost_adress;
						myOrderhead.foljesedel_bcc = order.orderHead.foljesedel_bcc;
						myOrderhead.foljesedel_skriv_ut = order.orderHead.foljesedel_skriv_ut;
						myOrderhead.foljesedel_skrivare = order.orderHead.foljesedel_skrivare;
						myOrderhead.plocklista_skicka_epost = order.orderHead.plocklista_skicka_epost.GetValueOrDefault(false);
						myOrderhead.plocklista_epost_adress = order.orderHead.plocklista_epost_adress;
						myOrderhead.plocklista_bcc = order.orderHead.plocklista_bcc;
						myOrderhead.plocklista_skriv_ut = order.orderHead.plocklista_skriv_ut.GetValueOrDefault(false);
						myOrderhead.plocklista_skrivare = order.orderHead.plocklista_skrivare;
						myOrderhead.levererad = order.orderHead.levererad;
						myOrderhead.ej_klar = order.orderHead.ej_klar;
						myOrderhead.fakturerad = order.orderHead.fakturerad;
						myOrderhead.makulerad = order.orderHead.makulerad;
						conn.Update(myOrderhead);
					}
					else
					{
						// With no stored head, order.orderHead is inserted as given; its orderId
						// is not set here.
						conn.Insert(order.orderHead);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("SQLiteController.UpdateOrder", ex.Message);
				throw;
			}

		}

		/// <summary>
		/// Updates only the order row: Removed and GalbemexDocumentNumber when supplied,
		/// ModifiedTimestamp always, and DeliveryDate always, so a null date clears the stored one.
		/// An unknown Id writes nothing and raises nothing.
		/// </summary>
		internal static void UpdateOrder(Order order)
		{
			try
			{
				using (SQLiteConnection conn = GetLogistikDbConn())
				{
					conn.CreateTable<Order>();
					Order myOrder = conn.Table<Order>()
						.Where(x => x.Id == order.Id).FirstOrDefault();
					if (myOrder != null)
					{
						if (order.Removed.HasValue) { myOrder.Removed = order.Removed; }
						if (order.GalbemexDocumentNumber.HasValue) { myOrder.GalbemexDocumentNumber = order.GalbemexDocumentNumber; }
						myOrder.ModifiedTimestamp = DateTime.Now;
						myOrder.DeliveryDate = order.DeliveryDate;
						conn.Update(myOrder);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("SQLiteController.UpdateOrder", ex.Message);
				throw;
			}
		}

		/// <summary>
		/// Returns the order with its non-removed lines but without its head, or null for an
		/// unknown Id. Get_Loaded_Order also loads the head.
		/// </summary>
		internal static Order GetOrder(int orderId)
		{
			try
			{
				using (SQLiteConnection conn = GetLogistikDbConn())
				{
					conn.CreateTable<Order>();
					Order myOrder = conn.Table<Order>()
						.Where(x => x.Id == orderId).FirstOrDefault();
					if (myOrder != null)
					{
						List<Order.OrderLine> myOrderLines = conn.Table<Order.OrderLine>()
							.Where(x => x.OrderId == orderId && x.Removed == false).ToList();
						myOrder.OrderLines = myOrderLines;
					}
					return myOrder;
				}
			}
			catch (Exception ex)
			{
				Log.Error("SQLLiteController.GetOrder", ex.Message);
				throw;
			}
		}

		/// <summary>
		/// Returns the order with its head and non-removed lines. orderHead is null when no head
		/// row exists.
		/// </summary>
		internal static Order Get_Loaded_Order(int orderid)
		{
			try
			{
				using (SQLiteConnection conn = GetLogistikDbConn())
				{
					conn.CreateTable<Order>();
					Order myOrder = conn.Table<Order>()
						.Where(x => x.Id == orderid).FirstOrDefault();
					if (myOrder != null)
					{
						var head = conn.Table<Order.OrderHead>().Where(x => x.orderId == orderid).FirstOrDefault();
						List<Order.OrderLine> myOrderLines = conn.Table<Order.OrderLine>().Where(x => x.OrderId == orderid && x.Removed == false).ToList();
						myOrder.OrderLines = myOrderLines;
						myOrder.orderHead = head;
					}
					return myOrder;
				}
			}
			catch (Exception ex)
			{
				Log.Error("SQLLiteController.GetOrder", ex.Message);
				throw;
			}
		}

		/// <summary>
		/// Deletes every order row that has an order number and returns those whose OrderNr is null
		/// or empty. Only Order rows are removed; their lines and heads stay in their own tables.
		/// After a logged failure the list built so far, usually empty, is returned.
		/// </summary>
		public static List<Models.OrderEntry.Order> Get_All_SavedOrders_OrderEntry()
		{
			List<Models.OrderEntry.Order> orders = new List<Models.OrderEntry.Order>();

			try
			{
				using (SQLiteConnection conn = GetLogistikDbConn())
				{
					conn.CreateTable<Order>();
					conn.Table<Order>();

					//Delete old ones
					List<Order> remList = conn.Table<Order>()
						.Where(x => x.OrderNr != null)
						.Where(x => x.OrderNr != string.Empty).ToList();
					if (remList != null)
					{
						foreach (Order item in remList)
						{
							conn.Delete(item);
						}
					}

					// The remaining rows are read after the deletes, so the result holds only rows
					// with no order number.
					orders = conn.Table<Order>()
							.Where(x => x.OrderNr == null || x.OrderNr == string.Empty)
							.ToList();

				}
			}
			catch (Exception ex)
			{
				Log.Error("SQLLiteController.GetOrder", ex.Message);
			}

			return orders;
		}

		/// <summary>
		/// Returns the last order row the table yields, with head and non-removed lines.
		/// LastOrDefault enumerates the whole table in memory with no ordering clause, so the last
		/// row is whichever one SQLite returns last. Errors are logged and rethrown.
		/// </summary>
		internal static Order Get_Last_Order()
		{

			try
			{
				using (SQLiteConnection conn = GetLogistikDbConn())
				{
					conn.CreateTable<Order>();
					conn.Table<Order>();
					var myOrder = conn.Table<Order>().LastOrDefault();
					if (myOrder != null)
					{
						Order.OrderHead head = conn.Table<Order.OrderHead>()
							.Where(x => x.orderId == myOrder.Id).FirstOrDefault();
						List<Order.OrderLine> myOrderLines = conn.Table<Order.OrderLine>()
							.Where(x => x.OrderId == myOrder.Id && x.Removed == false).ToList();
						myOrder.OrderLines = myOrderLines;
						myOrder.orderHead = head;
					}
					return myOrder;
				}
			}
			catch (Exception ex)
			{
				Log.Error("SQLLiteController.GetOrder", ex.Message);
				throw;
			}
		}

		/// <summary>
		/// Deletes only the Order row by primary key. Its lines and head are removed by
		/// DeleteOrderLinesByOrderId and DeleteOrderHeadByOrderId.
		/// </summary>
		internal static void DeleteOrder_OrderEntrySqlite(int orderId)
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<Order>();
					Order remOrder = conn.Table<Order>()
						.Where(x => x.Id == orderId).FirstOrDefault();
					if (remOrder != null)
					{
						conn.Delete<Order>(orderId);
					}

				}
			}
			catch (Exception ex)
			{
				Log.Error("Error deleting ordernr:" + orderId, ex.Message);
			}
		}

		/// <summary>
		/// Deletes every line of the order, removed lines included.
		/// </summary>
		internal static void DeleteOrderLinesByOrderId(int orderId)
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<Order.OrderLine>();
					List<Order.OrderLine> remList = conn.Table<Order.OrderLine>().Where(x => x.OrderId == orderId).ToList();
					if (remList.Any())
					{
						foreach (Order.OrderLine item in remList)
						{
							conn.Delete<Order.OrderLine>(item.Id);
						}
					}

				}
			}
			catch (Exception ex)
			{
				Log.Error("Error deleting orderlines by orderId:" + orderId, ex.Message);
			}
		}

		/// <summary>
		/// Deletes every head row whose orderId points at the order.
		/// </summary>
		internal static void DeleteOrderHeadByOrderId(int orderId)
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<Order.OrderHead>();
					List<Order.OrderHead> remlist = conn.Table<Order.OrderHead>().Where(x => x.orderId == orderId).ToList();
					if (remlist.Any())
					{
						foreach (Order.OrderHead item in remlist)
						{
							conn.Delete<Order.OrderHead>(item.Id);
						}
					}

				}
			}
			catch (Exception ex)
			{
				Log.Error("Error deleting orderlines by orderId:" + orderId, ex.Message);
			}
		}

		#endregion







		#region Databas OrderLineRows
		/// <summary>
		/// Hard-deletes the line with this Id when exactly one row has it. A missing Id also takes
		/// the else branch and is only logged, not thrown.
		/// </summary>
		internal static void RemoveOrderLine(int orderLineId)
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<Order.OrderLine>();
					Order.OrderLine[] datalistItems = conn.Table<Order.OrderLine>()
					.Where(x => x.Id == orderLineId).ToArray();
					if (datalistItems != null && datalistItems.Count() == 1)
					{
						Order.OrderLine item = datalistItems.First();
						conn.Delete(item);
					}
					else
					{
						Log.Error("SQLLiteController.RemoveOrderLine", "Mutliple rows with same id, should not happen");

					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("SQLLiteController.SoftRemoveOrderLine", ex.Message);
				throw;
			}
		}

		/// <summary>
		/// Returns the line with the given Id; zero matches as well as several are logged and
		/// thrown.
		/// </summary>
		internal static Order.OrderLine GetOrderLine(int orderLineId)
		{
			try
			{
				using (SQLiteConnection conn = GetLogistikDbConn())
				{
					conn.CreateTable<Order.OrderLine>();
					Order.OrderLine[] datalistItems = conn.Table<Order.OrderLine>()
						.Where(x => x.Id == orderLineId).ToArray();
					if (datalistItems != null && datalistItems.Count() == 1)
					{
						return datalistItems.First();
					}
					else
					{
						Log.Error("SQLLiteController.GetOrderLine", "Mutliple rows with same id, should not happen");
						throw new Exception("Mutliple rows with same id, should not happen");
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("SQLLiteController.GetOrderLine", ex.Message);
				throw;
			}
		}

		/// <summary>
		/// Returns the first line with artnr in a local order, or null when none matches. ordernr
		/// is converted to an int and compared with OrderId, the order's database Id. A value that
		/// is not a number throws FormatException, which is logged and rethrown.
		/// </summary>
		internal static Order.OrderLine GetOrderLineByartNr(string artnr, string ordernr)
		{
			try
			{
				using (SQLiteConnection conn = GetLogistikDbConn())
				{
					conn.CreateTable<Order.OrderLine>();

					var test = conn.Table<Order.OrderLine>();
					var orderid = Convert.ToInt32(ordernr);
					Order.OrderLine myOrderLine = test
						.Where(x => x.ArtNr == artnr)
						.Where(x => x.OrderId == orderid)
						.FirstOrDefault();
					if (myOrderLine != null)
					{
						return myOrderLine;
					}

				}
			}
			catch (Exception ex)
			{
				Log.Error("SQLLiteController.GetOrderLine", ex.Message);
				throw;
			}
			return null;
		}

		/// <summary>
		/// Adds a line to an existing order and returns the Id read from it after the insert. An
		/// OrderId of zero or less, or one missing from the Order table, is logged and thrown. A
		/// negative RowNumber asks for automatic numbering from OrderHelper.GetNextRowNumber.
		/// </summary>
		internal static int AddOrderLineToOrder(Order.OrderLine line)
		{
			if (line.OrderId <= 0)
			{
				Log.Error("SQLiteController.AddOrderLineToOrder", "Unable to add order row due to missing order id");
				throw new Exception("Order number not set");
			}
			try
			{
				using (SQLiteConnection conn = GetLogistikDbConn())
				{
					conn.CreateTable<Order>();
					conn.CreateTable<Order.OrderLine>();

					bool found = conn.Table<Order>().Any(x => x.Id == line.OrderId);

					if (!found)
					{
						Log.Error("SQLiteController.AddOrderLineToOrder", "Unable to add order row due to order not found in database");
						throw new Exception("Order does not exist in database");
					}

					var test = conn.Table<Order.OrderLine>();

					if (line.RowNumber < 0)
					{
						var itemsBefore = test.Where(x => x.OrderId == line.OrderId).ToArray();
						int items = itemsBefore.Count() != 0 ? itemsBefore.Max(x => x.RowNumber) : 0;
						int newMax = OrderHelper.GetNextRowNumber(items);
						line.RowNumber = newMax;
					}

					// Both timestamps are set to now, even when the line arrived with earlier
					// ones.
					line.CreatedTimestamp = DateTime.Now;
					line.ModifiedTimestamp = DateTime.Now;
					conn.Insert(line, typeof(Order.OrderLine));

					return line.Id;
				}
			}
			catch (Exception ex)
			{
				Log.Error("SQLLiteController.AddOrderLineToOrder", ex.Message);
				throw;
			}
		}

		/// <summary>
		/// Updates only QuantityOrdered, when it has a value, and ModifiedTimestamp on the line
		/// with uLine.Id. Zero or several matches are logged and nothing is written.
		/// </summary>
		internal static void UpdateQuantityToOrderLine(Order.OrderLine uLine)
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<Order.OrderLine>();
					var tmpr = conn.Table<Order.OrderLine>()
					.Where(x => x.Id == uLine.Id);
					// Count and First each run their own query with the same filter.
					if (tmpr.Count() == 1)
					{
						var item = tmpr.First();
						item.ModifiedTimestamp = DateTime.Now;

						if (uLine.QuantityOrdered.HasValue)
						{
							item.QuantityOrdered = uLine.QuantityOrdered;
						}
						conn.Update(item);
					}
					else
					{
						Log.Error("SQLLiteController.UpdateQtyForOrderLine", "More than one orderline with the same id. Not updated.");
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("SQLLiteController.UpdateQtyForOrderLine", ex.Message);
				throw;
			}
		}

		/// <summary>
		/// Updates one line through UpdateSingleLine on its own connection; errors are logged and
		/// rethrown.
		/// </summary>
		internal static void UpdateOrderLine(Order.OrderLine uLine)
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<Order.OrderLine>();
					UpdateSingleLine(uLine, conn);
				}
			}
			catch (Exception ex)
			{
				Log.Error("SQLLiteController.UpdateQtyForOrderLine", ex.Message);
				throw;
			}
		}

		/// <summary>
		/// Updates many lines over one connection. A failure on any line stops the loop, and lines
		/// already updated stay changed.
		/// </summary>
		internal static void UpdateOrderLine(IEnumerable<Order.OrderLine> uLines)
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<Order.OrderLine>();
					foreach (var line in uLines)
					{
						UpdateSingleLine(line, conn);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("SQLLiteController.UpdateQtyForOrderLine", ex.Message);
				throw ex;
			}
		}

		/// <summary>
		/// Merges uLine into the stored line with the same Id. QuantityOrdered changes only when it
		/// has a value, and ArtNr, Description, Unit and TextRow only when non-empty. Every other
		/// field, prices and discounts included, is copied as is, null too. Zero or several
		/// matching rows throw.
		/// </summary>
		private static void UpdateSingleLine(Order.OrderLine uLine, SQLiteConnection conn)
		{
			try
			{
				TableQuery<Order.OrderLine> tmpr = conn.Table<Order.OrderLine>()
					.Where(x => x.Id == uLine.Id);
				if (tmpr.Count() == 1)
				{
					Order.OrderLine item = tmpr.First();
					item.ModifiedTimestamp = DateTime.Now;
					if (uLine.QuantityOrdered.HasValue) { item.QuantityOrdered = uLine.QuantityOrdered; }
					if (!string.IsNullOrEmpty(uLine.ArtNr)) { item.ArtNr = uLine.ArtNr; }
					if (!string.IsNullOrEmpty(uLine.Description)) { item.Description = uLine.Description; }
					item.LineSaveState = uLine.LineSaveState;
					item.Removed = uLine.Removed;
					item.RowNumber = uLine.RowNumber;
					item.RowType = uLine.RowType;
					if (!string.IsNullOrEmpty(uLine.Unit)) { item.Unit = uLine.Unit; }
					if (!string.IsNullOrEmpty(uLine.TextRow)) { item.TextRow = uLine.TextRow; }
					item.Price = uLine.Price;
					item.GalbemexPrice = uLine.GalbemexPrice;
					item.CalculatedPrice = uLine.CalculatedPrice;
					item.Currency = uLine.Currency;
					item.Discount = uLine.Discount;
					item.DiscountType = uLine.DiscountType;
					item.TotalSumma = uLine.TotalSumma;
					item.GalbemexRowNumber = uLine.GalbemexRowNumber;
					item.GroupNr = uLine.GroupNr;
					item.GroupName = uLine.GroupName;
					item.KolliNr = uLine.KolliNr;
					conn.Update(item);
				}
				else
				{
					throw new Exception("SQLLite Update - More than one orderline with the same id. Not updated.");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		#endregion 

		#region Databas Article

		/// <summary>
		/// Gets article from SQLite based on Artnr
		/// </summary>
		/// <param name="artNr"></param>
		/// <returns></returns>
		internal static Models.OrderEntry.Article Getarticle(string artNr)
		{
			try
			{
				// The article must also belong to Globals.Instance.CurrentOrderTemplate, so the
				// same artNr under another template is not found; errors are logged and rethrown.
				using (SQLiteConnection conn = GetLogistikDbConn())
				{
					conn.CreateTable<Models.OrderEntry.Article>();
					return conn.Table<Models.OrderEntry.Article>()
												  .Where(x => x.artNr == artNr)
												  .Where(x => x.Template == (int)Globals.Instance.CurrentOrderTemplate)
												  .FirstOrDefault();
				}
			}
			catch (Exception ex)
			{
				Log.Error("SQLLiteController.Getarticle", ex.Message);
				throw;
			}
		}

		/// <summary>
		/// Merges item into the stored article with the same Id and returns the number of rows
		/// updated. Text fields, Removed and Template change only when supplied, while Favorite,
		/// Price, SortId and the group fields are always copied. An unknown Id leaves oArticle
		/// null, and the resulting exception is logged and rethrown.
		/// </summary>
		internal static int Updatearticle(Models.OrderEntry.Article item)
		{
			try
			{
				using (SQLiteConnection conn = GetLogistikDbConn())
				{
					conn.CreateTable<Models.OrderEntry.Article>();
					Models.OrderEntry.Article oArticle = conn.Table<Models.OrderEntry.Article>()
													  .Where(x => x.Id == item.Id)
													  .FirstOrDefault();
					if (!string.IsNullOrEmpty(item.artNr)) { oArticle.artNr = item.artNr; }
					if (!string.IsNullOrEmpty(item.Description)) { oArticle.Description = item.Description; }
					if (!string.IsNullOrEmpty(item.Unit)) { oArticle.Unit = item.Unit; }
					if (item.Removed.HasValue) { oArticle.Removed = item.Removed; }
					if (item.Template.HasValue) { oArticle.Template = item.Template; }
					oArticle.Favorite = item.Favorite;
					oArticle.Price = item.Price;
					oArticle.SortId = item.SortId;
					oArticle.GroupName = item.GroupName;
					oArticle.GroupNr = item.GroupNr;
					return conn.Update(oArticle);
				}
			}
			catch (Exception ex)
			{
				Log.Error("SQLiteController.Updatearticle", ex.Message);
				throw;
			}
		}

		/// <summary>
		/// Returns Insert's result, the number of rows added (1 on success), not the article's Id;
		/// 0 after a logged failure.
		/// </summary>
		internal static int Createarticle(Models.OrderEntry.Article item)
		{
			try
			{
				using (SQLiteConnection conn = GetLogistikDbConn())
				{
					conn.CreateTable<Models.OrderEntry.Article>();
					return conn.Insert(item);
				}
			}
			catch (Exception ex)
			{
				Log.Error("SQLiteController.Getarticle", ex.Message);
			}

			return 0;
		}

		/// <summary>
		/// Returns the favourite articles of template p sorted by SortId; null after a logged
		/// failure.
		/// </summary>
		internal static Models.OrderEntry.Article[] GetTemplatearticles(int p)
		{
			try
			{
				using (SQLiteConnection conn = GetLogistikDbConn())
				{
					conn.CreateTable<Models.OrderEntry.Article>();
					return conn.Table<Models.OrderEntry.Article>()
												  .Where(x => x.Template == p)
												  .Where(y => y.Favorite == true)
												   .OrderBy(v => v.SortId).ToArray();
				}
			}
			catch (Exception ex)
			{
				Log.Error("SQLiteController.GetTemplatearticles", ex.Message);
			}

			return null;
		}

		/// <summary>
		/// Returns the favourite article with artnr in template p, or null when it is not a
		/// favourite there or the read fails.
		/// </summary>
		public static Models.OrderEntry.Article SearchIfFavorite(string artnr, int p)
		{
			try
			{
				using (SQLiteConnection conn = GetLogistikDbConn())
				{
					conn.CreateTable<Models.OrderEntry.Article>();
					return conn.Table<Models.OrderEntry.Article>()
										.Where(y => y.Template == p)
										.Where(y => y.Favorite == true)
										.Where(y => y.artNr == artnr).FirstOrDefault();
				}
			}
			catch (Exception ex)
			{
				Log.Error("SQLiteController.SearchIfFavorite", ex.Message);
			}

			return null;
		}

		/// <summary>
		/// Returns the Id of the last article with a non-null artNr in the table's own enumeration
		/// order, with no sorting applied. Returns 0 when none exists or the read fails.
		/// </summary>
		internal static int GetlastId()
		{
			try
			{
				using (SQLiteConnection conn = GetLogistikDbConn())
				{
					conn.CreateTable<Models.OrderEntry.Article>();
					conn.Table<Models.OrderEntry.Article>();
					var myArticle = conn.Table<Models.OrderEntry.Article>().Where(x => x.artNr != null).LastOrDefault();

					if (myArticle != null)
					{
						return myArticle.Id;
					}


				}
			}
			catch (Exception ex)
			{
				Log.Error("GetlastId article sqlite", ex.Message);
			}

			return 0;
		}

		/// <summary>
		/// Deletes rows matching both the article's Id and artNr, so nothing is deleted when the
		/// stored row's artNr differs. There is no try block, so errors reach the caller.
		/// </summary>
		internal static void DeletearticleFavorites(Models.OrderEntry.Article article)
		{


			using (SQLiteConnection conn = GetLogistikDbConn())
			{
				conn.CreateTable<Models.OrderEntry.Article>();
				List<Models.OrderEntry.Article> datalistItems = conn.Table<Models.OrderEntry.Article>().Where(v => v.Id == article.Id).Where(v => v.artNr == article.artNr).ToList();
				if (datalistItems.Any())
				{
					foreach (Models.OrderEntry.Article item in datalistItems)
					{
						conn.Delete<Models.OrderEntry.Article>(item.Id);
					}
				}

			}

		}

		/// <summary>
		/// Deletes every article of template tempnr, favourite or not. There is no try block, so
		/// errors reach the caller.
		/// </summary>
		internal static void DeleteAllFavoritesByTemplateId(int tempnr)
		{
			using (SQLiteConnection conn = GetLogistikDbConn())
			{
				conn.CreateTable<Models.OrderEntry.Article>();
				List<Models.OrderEntry.Article> datalistItems = conn.Table<Models.OrderEntry.Article>().Where(v => v.Template == tempnr).ToList();
				if (datalistItems.Any())
				{
					foreach (Models.OrderEntry.Article item in datalistItems)
					{
						conn.Delete<Models.OrderEntry.Article>(item.Id);
					}
				}

			}

		}
		#endregion
		#region Databas Login
		/// <summary>
		/// Saves the login user.
		/// </summary>
		/// <param name="user">User.</param>
		/// <param name="pass">Pass.</param>
		/// <param name="context">Context.</param>
		internal static void SaveLoginUser(UserData user, string pass, Context context)
		{
			// context must be an Activity, since the failure path casts it to show a toast on the
			// UI thread.
			try
			{
				using (SQLiteConnection conn = GetLogistikDbConn())
				{
					conn.CreateTable<LoginModel>();
					// Clearing the table first leaves exactly one login row after a successful
					// insert, so GetCurrentUser and GetRememberedUser read the most recently saved
					// user.
					conn.DeleteAll<LoginModel>();
					conn.Insert(new LoginModel()
					{
						Username = user.Username,
						Password = pass,
						LoginDate = DateTime.Now,
						SalesMan = user.Salesman_User,
						Email = user.Email,
						OurRef = user.Ourreference_User,
						RememberMe = user.RememberMe,
						UserId = user.UserId,
						PrintServiceStandardTemplate = user.PrintServiceStandardTemplate,
						ShipmentStandardPrinter = user.ShipmentStandardPrinter,
						HandheldId = user.HandheldId,
						IsCurrentUser = user.IsCurrentUser
					});
				}
			}
			catch (Exception ex)
			{
				((Activity)context).RunOnUiThread(() => { Toast.MakeText(context, context.Resources.GetString(Resource.String.saveinsqlite) + ":" + ex.Message, ToastLength.Short).Show(); });
			}
		}

		/// <summary>
		/// Loggs the out user.
		/// </summary>
		/// <param name="context">Context.</param>
		internal static void LoggOutUser(Context context)
		{
			// Deletes every stored login row, so GetCurrentUser and GetRememberedUser return an
			// empty UserData afterwards. A failure shows the same toast and also casts context to
			// Activity.
			try
			{
				using (SQLiteConnection conn = GetLogistikDbConn())
				{
					conn.CreateTable<LoginModel>();
					conn.DeleteAll<LoginModel>();
				}
			}
			catch (Exception ex)
			{
				((Activity)context).RunOnUiThread(() => { Toast.MakeText(context, context.Resources.GetString(Resource.String.saveinsqlite) + ":" + ex.Message, ToastLength.Short).Show(); });
			}
		}

		/// <summary>
		/// Gets the user data from last login.
		/// </summary>
		/// <returns>The user data.</returns>
		internal static UserData GetCurrentUser()
		{
			// Never returns null: with no row flagged IsCurrentUser the caller gets a new UserData
			// with default fields. There is no try block, so SQLite errors propagate.
			UserData user = new UserData();
			using (SQLiteConnection conn = GetLogistikDbConn())
			{
				conn.CreateTable<LoginModel>();


				var datalistItems = conn.Table<LoginModel>()
					.Where(v => v.Username != null || v.Username != string.Empty)
					.Where(x => x.IsCurrentUser == true).ToList();

				// Only the first flagged row is used.
				if (datalistItems.Count > 0)
				{
					var login = datalistItems.First();
					user.Username = login.Username;
					user.Email = login.Email;
					user.Salesman_User = login.SalesMan;
					user.Ourreference_User = login.OurRef;
					user.Password = login.Password;
					user.HandheldId = login.HandheldId;
					user.UserId = login.UserId;
					user.PrintServiceStandardTemplate = login.PrintServiceStandardTemplate;
					user.ShipmentStandardPrinter = login.ShipmentStandardPrinter;
					user.IsCurrentUser = login.IsCurrentUser;
					user.RememberMe = login.RememberMe;
					return user;
				}
			}
			return user;
		}

		/// <summary>
		/// Like GetCurrentUser, but selects the row flagged RememberMe and does not copy
		/// IsCurrentUser into the result.
		/// </summary>
		internal static UserData GetRememberedUser()
		{
			UserData user = new UserData();
			using (SQLiteConnection conn = GetLogistikDbConn())
			{
				conn.CreateTable<LoginModel>();


				var datalistItems = conn.Table<LoginModel>()
					.Where(v => v.Username != null || v.Username != string.Empty)
					.Where(x => x.RememberMe == true).ToList();

				if (datalistItems.Count > 0)
				{
					var login = datalistItems.First();
					user.Username = login.Username;
					user.Email = login.Email;
					user.Salesman_User = login.SalesMan;
					user.Ourreference_User = login.OurRef;
					user.Password = login.Password;
					user.HandheldId = login.HandheldId;
					user.UserId = login.UserId;
					user.PrintServiceStandardTemplate = login.PrintServiceStandardTemplate;
					user.ShipmentStandardPrinter = login.ShipmentStandardPrinter;
					user.RememberMe = login.RememberMe;
					return user;
				}
			}
			return user;
		}

		#endregion
		#region Databas Submodule

		/// <summary>
		/// Returns the submodule rows of one purchase line. RowNr and PurchaseNo are turned into
		/// text with ToString to match the string columns BestLineNr and Bestnr. The article number
		/// is compared case-insensitively. An empty list comes back when nothing matches or the
		/// read fails.
		/// </summary>
		internal static List<PurchaseLineSubModule> GetPurchaseLines_Submodule(PurchaseLineModel purchaseModel)
		{
			List<PurchaseLineSubModule> listitem = new List<PurchaseLineSubModule>();

			try
			{
				string bestlinenr = purchaseModel.RowNr.ToString();
				string bestnr = purchaseModel.PurchaseNo.ToString();
				using (SQLiteConnection conn = GetLogistikDbConn())
				{
					conn.CreateTable<PurchaseLineSubModule>();
					List<PurchaseLineSubModule> datalistItems = conn.Table<PurchaseLineSubModule>()
						.Where(v => v.ArtNr.ToUpper() == purchaseModel.ProductNo.ToUpper())
						.Where(v => v.BestLineNr == bestlinenr)
						.Where(v => v.Bestnr == bestnr)
						.ToList();
					if (datalistItems != null && datalistItems.Count > 0)
					{
						listitem = datalistItems;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("Logistik-GetPurchaseLines_Submodule_Sqlite", ex.Message); ;
			}

			return listitem;
		}

		/// <summary>
		/// sqlite-net's InsertAll runs in one transaction by default, so a failure inserts none of
		/// the rows; the error is only logged.
		/// </summary>
		internal static void SavePurchaseLines_Submodules(List<PurchaseLineSubModule> list)
		{
			try
			{
				using (SQLiteConnection conn = GetLogistikDbConn())
				{
					conn.CreateTable<PurchaseLineSubModule>();
					conn.InsertAll(list);
				}
			}
			catch (Exception ex)
			{
				Log.Error("Logistik-SavePurchaseLines_Submodules_Sqlite", ex.Message);
			}
		}

		/// <summary>
		/// learn more; PurchaseLineSubModule
		/// </summary>
		/// <param name="module"></param>
		public static void UpdateOrAddPurchase_SubModule(PurchaseLineSubModule module)
		{

			// Upsert keyed by purchase number, line number and case-insensitive article number.
			// Every match gets batch, serial, picked quantity, best-before, unit and rest; with no
			// match, module is inserted.
			try
			{
				using (SQLiteConnection conn = GetLogistikDbConn())
				{
					conn.CreateTable<PurchaseLineSubModule>();
					List<PurchaseLineSubModule> list = conn.Table<PurchaseLineSubModule>()
				.Where(v => v.Bestnr == module.Bestnr)
				.Where(v => v.BestLineNr == module.BestLineNr)
				.Where(v => v.ArtNr.ToUpper() == module.ArtNr.ToUpper()).ToList();
					if (list != null && list.Count > 0)
					{
						foreach (var item in list)
						{
							item.BatchNumber = module.BatchNumber;
							item.SerialNumber = module.SerialNumber;
							item.PickedItems = module.PickedItems;
							item.BestBefore = module.BestBefore;
							item.Unit = module.Unit;
							item.Rest = module.Rest;
							conn.Update(item);
						}
					}
					else
					{
						conn.Insert(module);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("GetOrderSubModule", ex.Message);
			}

		}
		/// <summary>
		/// Deletes every submodule row of one purchase line.
		/// </summary>
		public static void DeletePurchaseSubModules(string purchNo, string purchLineNo, string productNo)
		{

			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<PurchaseLineSubModule>();
					List<PurchaseLineSubModule> myOsmLineNo = conn.Table<PurchaseLineSubModule>()
					.Where(v => v.Bestnr == purchNo)
					.Where(v => v.BestLineNr == purchLineNo)
					.Where(v => v.ArtNr.ToUpper() == productNo.ToUpper())
					.ToList();
					if (myOsmLineNo != null)
					{
						foreach (var item in myOsmLineNo)
						{
							conn.Delete(item);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("GetOrderSubModule", ex.Message);
			}

		}

		/// <summary>
		/// Deletes all submodule rows of each listed purchase. Unlike the other overload, it
		/// rethrows after logging, so callers see failures.
		/// </summary>
		public static void DeletePurchaseSubModules(List<string> purchases)
		{

			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<PurchaseLineSubModule>();
					foreach (var purchNo in purchases)
					{
						List<PurchaseLineSubModule> myOsmLineNo = conn.Table<PurchaseLineSubModule>().Where(v => v.Bestnr == purchNo).ToList();
						if (myOsmLineNo != null)
						{
							foreach (var item in myOsmLineNo)
							{
								conn.Delete(item);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("GetOrderSubModule", ex.Message);
				throw ex;
			}
		}
		#endregion

		#region Databasanslutning
		/// <summary>
		/// Opens a new connection for every call, and callers dispose it with using. The second
		/// argument is sqlite-net's storeDateTimeAsTicks, so DateTime columns are written and read
		/// as ticks.
		/// </summary>
		public static SQLiteConnection GetLogistikDbConn()
		{

			return new SQLiteConnection(SqliteConnectionString(), true);
		}

		/// <summary>
		/// Returns the full path of Logistik.db inside the SpecialFolder.ApplicationData folder;
		/// sqlite-net creates the file on first open.
		/// </summary>
		public static string SqliteConnectionString()
		{
			string appFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			string sqliteFilename = "Logistik.db";
			return Path.Combine(appFolder, sqliteFilename);
		}

		#endregion

		#region Databas InventoryLine
		/// <summary>
		/// Marks inventory history rows as reported and not failed. Rows match on product number,
		/// reported quantity and the day text written by SaveReportedProd_InventoryHistory, so
		/// every same-day entry with that quantity for the product is flagged together.
		/// </summary>
		public void ResetFlagHistoryTableInventory(InventoryModel invModel)
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<InventoryModel>();
					List<InventoryModel> inventInList = conn.Table<InventoryModel>()
					.Where(v => v.ProdNo == invModel.ProdNo)
					.Where(v => v.QuantityToReport == invModel.QuantityToReport)
					.Where(v => v.DateInventory == invModel.DateInventory)
					.ToList();
					if (inventInList != null)
					{
						foreach (InventoryModel item in inventInList)
						{
							item.ReportedToGalbemex = true;
							item.FailedToReport = false;
							conn.Update(item);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("DeleteHistoryInventoryEx", ex.Message);
			}
		}
		/// <summary>
		/// This method will delete all the history of reporting products according
		/// to the modes of inventory either Online or Offline mode
		/// </summary>
		/// <param name="invState"></param>
		public static void DeleteHistoryWhenInventoryModesChanged(Defs.InventoryModeStates invState)
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<InventoryModel>();
					// The enum maps to the same mode labels SaveReportedProd_InventoryHistory
					// stores. Any other state keeps the empty string, so only rows with an empty
					// ModeInventory are deleted.
					string states = string.Empty;
					switch (invState)
					{
						case Defs.InventoryModeStates.NormalState:
							states = "Onlineläge";
							break;
						case Defs.InventoryModeStates.OfflineState:
							states = "Offlineläge";
							break;
					}
					List<InventoryModel> inventInList = conn.Table<InventoryModel>().Where(v => v.ModeInventory == states).ToList();
					if (inventInList != null)
					{
						foreach (InventoryModel item in inventInList)
						{
							conn.Delete<InventoryModel>(item.Id);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("Delete_History_Inventory_ByInv_Modes", ex.Message);
			}
		}

		/// <summary>
		/// Opposite of ResetFlagHistoryTableInventory: the same match, but rows are flagged failed
		/// and not reported.
		/// </summary>
		public void ResetFlagHistoryTableFailedToReport(InventoryModel invModel)
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<InventoryModel>();
					List<InventoryModel> inventInList = conn.Table<InventoryModel>()
					.Where(v => v.ProdNo == invModel.ProdNo)
					.Where(v => v.QuantityToReport == invModel.QuantityToReport)
					.Where(v => v.DateInventory == invModel.DateInventory)
					.ToList();
					if (inventInList != null)
					{
						foreach (InventoryModel item in inventInList)
						{
							item.ReportedToGalbemex = false;
							item.FailedToReport = true;
							conn.Update(item);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("Reset_Flag_HistoryTable_FailedToReport", ex.Message);
			}
		}

		/// <summary>
		/// Deletes history rows already reported; unreported rows, failed ones included, stay.
		/// </summary>
		public static void DeleteInventoryHistory()
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<InventoryModel>();
					List<InventoryModel> inventInList = conn.Table<InventoryModel>()
						.Where(v => v.ProdNo != null)
						.Where(v => v.ReportedToGalbemex).ToList();
					if (inventInList != null)
					{
						foreach (InventoryModel item in inventInList)
						{
							conn.Delete<InventoryModel>(item.Id);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("DeleteHistoryInventoryEx", ex.Message);
			}
		}

		/// <summary>
		/// Empties the inventory history table.
		/// </summary>
		public static void DeleteInventoryAll()
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<InventoryModel>();
					conn.DeleteAll<InventoryModel>();
				}
			}
			catch (Exception ex)
			{
				Log.Error("DeleteHistoryInventoryEx", ex.Message);
			}
		}
		/// <summary>
		/// This method will get the history information 
		/// saved in the Sqlite DB
		/// </summary>
		/// <returns></returns>
		public List<InventoryModel> GetInventoryHistory()
		{
			List<InventoryModel> listitem = new List<InventoryModel>();
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<InventoryModel>();
					// DateInventory is "yyyy-MM-dd" text, which sorts like the dates themselves,
					// so descending order puts the newest day first. The order within one day is
					// not specified.
					List<InventoryModel> datalistItems = conn.Table<InventoryModel>()
						.Where(v => v.ProdNo != null)
					.OrderByDescending(v => v.DateInventory).ToList();
					if (datalistItems.Any())
					{
						listitem = datalistItems;
						return listitem;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("InsertInventorySQLiteEx", ex.Message);
			}

			return listitem;
		}

		/// <summary>
		/// This method will be responsible to save information in SQLite DB
		/// </summary>
		/// <param name="model"></param>
		public static void SaveReportedProd_InventoryHistory(InventoryModel model)
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					string inModes = string.Empty;
					bool flagchekInventoryReported = false;

					// Mode and reported flag come from the static
					// InventoryActivity.inventoryModeState: online entries count as already
					// reported and offline ones as not yet reported. Any other state stores an
					// empty mode and false.
					switch (InventoryActivity.inventoryModeState)
					{
						case Defs.InventoryModeStates.NormalState:
							inModes = "Onlineläge";
							flagchekInventoryReported = true;
							break;
						case Defs.InventoryModeStates.OfflineState:
							inModes = "Offlineläge";
							flagchekInventoryReported = false;
							break;
					}
					conn.CreateTable<InventoryModel>();
					// Only the day is stored, not the time; the flag methods later match on this
					// text.
					conn.Insert(new InventoryModel()
					{
						ProdNo = model.ProdNo,
						DateInventory = DateTime.Now.ToString("yyyy-MM-dd"),
						QuantityToReport = model.QuantityToReport,
						ModeInventory = inModes,
						ReportedToGalbemex = flagchekInventoryReported
					});
				}
			}
			catch (Exception ex)
			{
				Log.Error("InsertInventorySQLiteEx", ex.Message);
			}
		}
		#endregion
		#region Databas InventoryOfflineModel
		/// <summary>
		/// Bulk insert into InventoryOfflineModel SQLite
		/// Dat is gone be used In offline inventory
		/// </summary>
		/// <param name="offlineProducts"></param>
		/// <returns></returns>
		public static bool SaveOfflineInventoryProductsSqlite(List<InventoryOfflineModel> offlineProducts)
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<InventoryOfflineModel>();
					// The table is emptied before the insert, and InsertAll runs in one
					// transaction. A false result therefore leaves the table empty rather than
					// partly filled.
					conn.DeleteAll<InventoryOfflineModel>();
					try
					{
						conn.InsertAll(offlineProducts);
						return true;
					}
					catch (Exception ex)
					{
						Log.Error("SQLITE", ex.Message);
						return false;
					}

				}
			}
			catch (Exception ex)
			{
				Log.Error("Save_Offline_Products_Inventory_Offline_Table", ex.Message);
			}
			return false;
		}
		/// <summary>
		/// Searches the offline product table by the chosen field and returns matches as
		/// InventoryModel rows marked as stock goods, each with the quantity already counted
		/// offline. Barcode search is exact and falls back to an exact product number; artnr_fuzzy
		/// and ben match a prefix of number or name. Other field values find nothing and give an
		/// empty list; null comes only after a logged failure.
		/// </summary>
		public List<InventoryModel> GetProductsInventoryOfflineMode(string searchValue, TLogArtikelsokFalt tartikelsokFalt)
		{
			List<InventoryOfflineModel> productList = new List<InventoryOfflineModel>();
			List<InventoryModel> inventoryProductLst = new List<InventoryModel>();
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<InventoryOfflineModel>();

					switch (tartikelsokFalt)
					{
						case TLogArtikelsokFalt.streckkod:
							//exact on barcode. if none found, try with artnr
							productList = conn.Table<InventoryOfflineModel>()
														.Where(v => v.Barcode == searchValue)
														.ToList();
							// The fallback runs only when no barcode matched, so a value that is
							// both a barcode and a product number returns the barcode hits only.
							if (productList.Count == 0)
							{
								productList = conn.Table<InventoryOfflineModel>()
														.Where(v => v.ProdNo == searchValue)
														.ToList();
							}
							break;
						case TLogArtikelsokFalt.artnr_fuzzy:
							//fuzzy on artnr
							productList = conn.Table<InventoryOfflineModel>()
														.Where(v => v.ProdNo.StartsWith(searchValue))
														.ToList();
							break;
						case TLogArtikelsokFalt.ben:
							//fuzzy on name
							productList = conn.Table<InventoryOfflineModel>()
														.Where(v => v.ProdName.StartsWith(searchValue))
														.ToList();
							break;
					}

					if (productList != null && productList.Count > 0)
					{
						try
						{
							foreach (InventoryOfflineModel item in productList)
							{
								// Each call opens a second connection while this one is still
								// open. A failure while mapping is swallowed, and the products
								// mapped so far are returned.
								decimal offlineAlreadyInvdQuant = GetAlreadyOfflineInventoriedQuantityByProd(item.ProdNo);
								inventoryProductLst.Add(new InventoryModel()
								{
									ProdNo = item.ProdNo,
									ProdName = item.ProdName,
									Barcode = item.Barcode,
									OfflineAlreadyInventoried = offlineAlreadyInvdQuant.ToString(),
									IsStockGoods = true
								});
							}
						}
						catch (Exception)
						{ }

					}

					return inventoryProductLst;

				}
			}
			catch (Exception ex)
			{
				Log.Error("Save_Offline_Products_Inventory_Offline_Table", ex.Message);
			}

			return null;
		}
		/// <summary>
		/// Empties the offline product table and returns how many rows were deleted, or 0 after a
		/// failure.
		/// </summary>
		public static int DeleteAllOfflineSyncedarticles()
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<InventoryOfflineModel>();
					int rowCuntDeleted = conn.DeleteAll<InventoryOfflineModel>();

					return rowCuntDeleted;
				}
			}
			catch (Exception ex)
			{
				Log.Error("Delete_All_Offline_Products_Inventory_Offline_Table", ex.Message);
			}
			return 0;
		}

		/// <summary>
		/// Returns true when the offline product table is empty, or when the first product's
		/// SyncDate is at least Defs.offlineInventoryTimeSync in the past. A more recent sync, or a
		/// SyncDate that Convert.ToDateTime cannot read, gives false.
		/// </summary>
		public bool VerifyInventoryLastOfflineSync()
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<InventoryOfflineModel>();
					InventoryOfflineModel offlineProduct = conn.Table<InventoryOfflineModel>()
																				   .Where(v => v.ProdNo != null)
																				   .FirstOrDefault();

					if (offlineProduct != null)
					{
						// Only the first row's SyncDate is read.
						DateTime syncDate = Convert.ToDateTime(offlineProduct.SyncDate);
						TimeSpan timeDiff = (DateTime.Now - syncDate);
						// Example: if the span were one day, a sync 25 hours ago would give true
						// and one 2 hours ago false.
						if (Defs.offlineInventoryTimeSync <= timeDiff)
						{
							return true;
						}
					}

					if (offlineProduct == null)
					{
						return true;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("VerifyInventoryLastOfflineSync", ex.Message);
			}
			return false;
		}
		/// <summary>
		/// Counts the stored offline products; 0 after a failure.
		/// </summary>
		public int GetAllOfflineSavedarticles()
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<InventoryOfflineModel>();
					int offlinesavedproducts = conn.Table<InventoryOfflineModel>()
													  .Where(v => v.ProdNo != null)
													  .Count();
					return offlinesavedproducts;
				}
			}
			catch (Exception ex)
			{
				Log.Error("Save_Offline_Products_Inventory_Offline_Table", ex.Message);
			}

			return 0;
		}
		#endregion
		#region Databas InventoryOfflineToReport
		/// <summary>
		/// Queues a product's counted quantity for later reporting, dated today as "yyyy-MM-dd";
		/// returns true on success and false after a logged failure.
		/// </summary>
		public static bool SaveOfflineInventoriedProduct(InventoryModel product)
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<InventoryOfflineToReport>();
					conn.Insert(new InventoryOfflineToReport()
					{
						ProdNo = product.ProdNo,
						DateInventory = DateTime.Now.ToString("yyyy-MM-dd"),
						QuantityToReport = product.QuantityToReport,

					});

					return true;
				}
			}
			catch (Exception ex)
			{
				Log.Error("SaveOfflineInventoriedProduct", ex.Message);
			}

			return false;
		}
		/// <summary>
		/// Returns all queued offline counts as InventoryModel rows; an empty list after a failure.
		/// </summary>
		public List<InventoryModel> GetAllProductsOfflineInventoryToReport()
		{
			List<InventoryModel> productList = new List<InventoryModel>();

			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<InventoryOfflineToReport>();
					List<InventoryOfflineToReport> offlineProducts = conn.Table<InventoryOfflineToReport>()
																				   .Where(v => v.ProdNo != null)
																				   .ToList();
					if (offlineProducts != null)
					{
						foreach (InventoryOfflineToReport item in offlineProducts)
						{

							productList.Add(new InventoryModel()
							{
								ProdNo = item.ProdNo,
								ProdName = item.ProdName,
								QuantityToReport = item.QuantityToReport,
								DateInventory = item.DateInventory,
							});
						}

						return productList;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("Get_All_Products_Offline_Inventory_ToReport", ex.Message);
			}
			return productList;
		}
		/// <summary>
		/// Empties the queue table and returns DeleteAll's row count, or 0 after a failure.
		/// </summary>
		public static int DeleteAllOfflineInventoriedarticlesToReport()
		{
			try
			{
				int deletedItems = 0;
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{

					conn.CreateTable<InventoryOfflineToReport>();
					List<InventoryOfflineToReport> offlineProducts = conn.Table<InventoryOfflineToReport>()
																				   .Where(v => v.ProdNo != null)
																				   .ToList();
					if (offlineProducts != null)
					{
						deletedItems = conn.DeleteAll<InventoryOfflineToReport>();

					}

					return deletedItems;
				}
			}
			catch (Exception ex)
			{
				Log.Error("Delete_All_Products_Offline_Inventory_ToReport", ex.Message);
			}
			return 0;
		}

		/// <summary>
		/// Deletes every queued row for the product. The return value is the result of the last
		/// single delete, 1 or 0, not the total; e.g. three deleted rows return 1.
		/// </summary>
		public int DeleteReportedOfflineProduct(InventoryModel product)
		{
			int deletedItem = 0;
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<InventoryOfflineToReport>();
					List<InventoryOfflineToReport> offlineProducts = conn.Table<InventoryOfflineToReport>()
																				   .Where(v => v.ProdNo == product.ProdNo)
																				   .ToList();
					if (offlineProducts != null)
					{
						foreach (InventoryOfflineToReport item in offlineProducts)
						{
							deletedItem = conn.Delete<InventoryOfflineToReport>(item.Id);
						}
					}

					return deletedItem;
				}
			}
			catch (Exception ex)
			{
				Log.Error("Delete_Product_Offline_Inventory_ToReport", ex.Message);
			}
			return deletedItem;
		}
		/// <summary>
		/// Sums the queued quantities of one product. Each QuantityToReport is text converted by
		/// SVCultureInvaraint.ConvertToDecimalCultureInfo. No rows give 0, and so does a failure.
		/// </summary>
		public decimal GetAlreadyOfflineInventoriedQuantityByProd(string prodNo)
		{

			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<InventoryOfflineToReport>();
					List<InventoryOfflineToReport> offlineProducts = conn.Table<InventoryOfflineToReport>()
																				   .Where(v => v.ProdNo == prodNo)
																				   .ToList();
					if (offlineProducts != null)
					{
						return offlineProducts.Select(x => Helpers.SVCultureInvaraint.ConvertToDecimalCultureInfo(x.QuantityToReport)).Sum();
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("Get_Already_Inventoried_Quantity_Offline_Inventory", ex.Message);
			}

			return 0;
		}

		/// <summary>
		/// Set flag of Offline Product quantity to report to it's model equavalence
		/// Obs! This is only done if the product is syncing and failed to report to galbemex
		/// </summary>
		/// <param name="invModel"></param>
		internal void ResetFlagInventoryModelToReportToFailed(InventoryModel invModel)
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<InventoryOfflineToReport>();
					// Matches queued rows by product, quantity text and day, the same three values
					// used for the history table, and sets FailedToReport without removing them
					// from the queue.
					List<InventoryOfflineToReport> inventInList = conn.Table<InventoryOfflineToReport>()
					.Where(v => v.ProdNo == invModel.ProdNo)
					.Where(v => v.QuantityToReport == invModel.QuantityToReport)
					.Where(v => v.DateInventory == invModel.DateInventory)
					.ToList();
					if (inventInList != null)
					{
						foreach (InventoryOfflineToReport item in inventInList)
						{
							item.FailedToReport = true;
							conn.Update(item);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("Reset_Flag_Inventory_Model_To_Report_To_Failed", ex.Message);
			}
		}

		/// <summary>
		/// Counts queued rows flagged as failed; -1 means the read itself failed.
		/// </summary>
		public int GetAllFailedToReportOfflineInventory()
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<InventoryOfflineToReport>();
					List<InventoryOfflineToReport> offlineProducts = conn.Table<InventoryOfflineToReport>()
																				   .Where(v => v.ProdNo != null)
																				   .Where(v => v.FailedToReport == true)
																				   .ToList();
					if (offlineProducts != null && offlineProducts.Count >= 0)
					{
						return offlineProducts.Count;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("GetAllFailedToReportOfflineInventory", ex.Message);
			}
			return -1;
		}
		#endregion
		#region Databas Printers
		/// <summary>
		/// This method will add a new printer de la Sqlite.
		/// </summary>
		/// <param name="printer"></param>
		/// <returns></returns>
		public static int SavePrinter(PrintersModel printer)
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<PrintersModel>();
					conn.Insert(printer);
				}

				// printer.Id is read after the insert, so the caller gets the new row's key; -1
				// after a failure.
				return printer.Id;
			}
			catch (Exception ex)
			{
				Log.Error("Saving server addresses", ex.Message);
			}
			return -1;
		}
		/// <summary>
		/// This method will save printer information
		/// </summary>
		/// <param name="myList"></param>
		public static void SaveAllPrinters(List<PrintersModel> myList)
		{

			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					// Replaces the stored printer list: every named printer row is deleted, then
					// the given list is inserted. With no transaction, a failure partway leaves a
					// partial list.
					conn.CreateTable<PrintersModel>();
					//Delete old instances in db
					List<PrintersModel> remlist = conn.Table<PrintersModel>().Where(v => v.PrinterName != null).ToList();
					if (remlist != null)
					{
						foreach (PrintersModel item in remlist)
						{
							conn.Delete<PrintersModel>(item.Id);
						}
					}

					foreach (PrintersModel item in myList)
					{
						conn.Insert(item);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("Saving printers sqlite", ex.Message);
			}
		}
		/// <summary>
		/// Method to get printers saved in the DB.
		/// </summary>
		/// <returns></returns>
		public static List<PrintersModel> GetPrinters()
		{
			// Returns the printers that have a name, or an empty list when there are none or the
			// read fails.
			List<PrintersModel> listitem = new List<PrintersModel>();

			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<PrintersModel>();
					List<PrintersModel> datalistItems = conn.Table<PrintersModel>().Where(v => v.PrinterName != null).ToList();
					if (datalistItems.Any())
					{
						listitem = datalistItems;
						return listitem;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("GetPrinterssSqlite", ex.Message);
			}
			return listitem;
		}
		/// <summary>
		/// This method will get the default printer.
		/// </summary>
		/// <returns></returns>
		public static PrintersModel GetDefaultPrinter()
		{
			// Returns the first printer flagged DefaultPrinter; null when none is flagged or the
			// read fails.
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<PrintersModel>();
					List<PrintersModel> mydefault = conn.Table<PrintersModel>().Where(v => v.DefaultPrinter).ToList();
					if (mydefault.Any())
					{
						return mydefault.FirstOrDefault();
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("GetserversSqlite", ex.Message);
			}
			return null;
		}
		#endregion
		#region Databas Server Address
		/// <summary>
		/// Static constructor that runs once before the class is first used and makes sure the
		/// server settings table exists. IsServerTypeActive, GetCompanyNameFromServerSettings and
		/// GetActiveServerByServerType rely on this, since they query without CreateTable. A
		/// failure here surfaces as a TypeInitializationException on every later use of the class.
		/// </summary>
		static SQLiteController()
		{
			using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
			{
				conn.CreateTable<SettingsServerModel>();
			}
		}

		/// <summary>
		/// Method to save server addresses information
		/// </summary>
		/// <param name="settings"></param>
		/// <returns></returns>
		public static int SaveServerAddress(SettingsServerModel settings)
		{
			// Inserts a server row and returns the Id read from settings afterwards; -1 after a
			// failure.
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<SettingsServerModel>();
					conn.Insert(settings);
				}

				return settings.Id;
			}
			catch (Exception ex)
			{
				Log.Error("Saving server addresses", ex.Message);
			}
			return -1;
		}

		/// <summary>
		/// This method will get all server addresses saved in the Sqlite.
		/// </summary>
		/// <returns></returns>
		public List<SettingsServerModel> GetServers()
		{

			// Returns the servers that have a full address; null after a failure.
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<SettingsServerModel>();
					List<SettingsServerModel> mylist = conn.Table<SettingsServerModel>().Where(v => v.ServersFullAddress != null).ToList();
					return mylist;
				}
			}
			catch (Exception ex)
			{
				Log.Error("GetserversSqlite", ex.Message);
				return null;
			}
		}

		public static SettingsServerModel GetActiveServerByAppName(string servername)
		{
			// Returns the active server registered under servername. When none matches it returns
			// an empty SettingsServerModel; null comes back only after a failure.
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<SettingsServerModel>();					
					return conn.Table<SettingsServerModel>().Where(v => v.OurServer == servername && v.ActiveOne == true).FirstOrDefault() ?? new SettingsServerModel();
				}
			}
			catch (Exception ex)
			{
				Log.Error("GetserversSqlite", ex.Message);
				return null;
			}
		}
		/// <summary>
		/// Delete all server addresses saved in the db
		/// </summary>
		internal static void DeleteAllServerAddresses()
		{
			// Empties the server settings table.
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<SettingsServerModel>();
					if (conn.Table<SettingsServerModel>().Where(v => v.NewAddress == false).ToList() != null)
					{
						conn.DeleteAll<SettingsServerModel>();
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("Deleting all servers addresses", ex.Message);
			}
		}

		/// <summary>
		/// This method will get the server according to the service name( i.e Logistik, OO)
		/// </summary>
		/// <param name="serverName"></param>
		/// <returns></returns>
		public static SettingsServerModel GetActiveServer(ServerStaticPrefix serverName)
		{
			SettingsServerModel server = new SettingsServerModel();

			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<SettingsServerModel>();
					// With several active rows, only the first is used.
					List<SettingsServerModel> mylist = conn.Table<SettingsServerModel>().Where(v => v.ActiveOne == true).ToList();
					if (mylist.Any())
					{
						server = mylist.FirstOrDefault();
						var builder = new StringBuilder();
						builder.Append(server.Suffix);
						if (!server.Suffix.EndsWith("/"))
						{
							builder.Append("/");
						}

						switch (serverName)
						{
							case ServerStaticPrefix.Logistik:
								builder.Append(ServerStaticPrefix.Logistik.ToString());
								break;
							case ServerStaticPrefix.LogistikRO:
								// LogistikRO drops the stored suffix entirely and uses the second
								// port.
								server.Port = server.Port1;
								builder = new StringBuilder();
								builder.Append("json");
								break;
							case ServerStaticPrefix.OO4Svc:
								builder.Append(ServerStaticPrefix.OO4Svc.ToString());
								break;
							case ServerStaticPrefix.AuthService:
								builder.Append(ServerStaticPrefix.AuthService.ToString());
								break;
							case ServerStaticPrefix.PrintService:
								builder.Append(ServerStaticPrefix.PrintService.ToString());
								break;
							case ServerStaticPrefix.FraktExport:
								builder.Append(ServerStaticPrefix.FraktExport.ToString());
								break;
							case ServerStaticPrefix.MainService:
								builder.Append(ServerStaticPrefix.MainService.ToString());
								break;
							default:
								throw new ArgumentOutOfRangeException(nameof(serverName), "Okänd tjänst");
						}
						builder.Append("/");
						server.Suffix = builder.ToString();
						builder = new StringBuilder();
						builder.Append(server.Protocol);
						builder.Append("://");
						builder.Append(server.ServerAddress);
						builder.Append(":");
						builder.Append(server.Port);
						builder.Append("/");
						builder.Append(server.Suffix);
						server.ServersFullAddress = builder.ToString();
						return server;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("GetserversSqlite", ex.Message);
			}
			return null;
		}

		internal static void ReplaceOO4Addresses(ServerStaticPrefix serverName)
		{
			string fulladd = string.Empty;
			SettingsServerModel server = new SettingsServerModel();

			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<SettingsServerModel>();
					List<SettingsServerModel> mylist = conn.Table<SettingsServerModel>().Where(v => v.ActiveOne == true).ToList();
					if (mylist.Any())
					{
						server = mylist.FirstOrDefault();
						// StartsWith decides whether to rewrite, but Replace changes every
						// occurrence, e.g. "OO4/OO4x" becomes "DPServices/DPServicesx".
						if (server.Suffix.StartsWith("OO4"))
						{
							server.Suffix=server.Suffix.Replace("OO4", "DPServices");
						}
						var builder = new StringBuilder();
						builder.Append(server.Suffix);
						if (!server.Suffix.EndsWith("/"))
						{
							builder.Append("/");
						}
						builder.Append(ServerStaticPrefix.OO4Svc.ToString());
						builder.Append("/");
						fulladd = builder.ToString();
						builder = new StringBuilder();
						builder.Append(server.Protocol);
						builder.Append("://");
						builder.Append(server.ServerAddress);
						builder.Append(":");
						builder.Append(server.Port);
						builder.Append("/");
						builder.Append(fulladd);
						server.ServersFullAddress = builder.ToString();
						// Update writes the whole row, so the rewritten Suffix and the new
						// ServersFullAddress are both stored.
						conn.Update(server);
						
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("GetserversSqlite", ex.Message);
			}
		}

		/// <summary>
		/// Returns the first active server row as stored, without building addresses; null when
		/// none is active or the read fails.
		/// </summary>
		public static SettingsServerModel GetActiveServer()
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<SettingsServerModel>();
					List<SettingsServerModel> mydefault = conn.Table<SettingsServerModel>().Where(v => v.ActiveOne == true).ToList();
					if (mydefault.Any())
					{
						return mydefault.FirstOrDefault();
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("GetserversSqlite", ex.Message);
			}
			return null;
		}

		/// <summary>
		/// Methdo to delete the server settings
		/// </summary>
		/// <param name="server"></param>
		public static void DeleteServerFromList(SettingsServerModel server)
		{

			// Deletes the server row with server.Id, if present.
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<SettingsServerModel>();
					List<SettingsServerModel> remlist = conn.Table<SettingsServerModel>().Where(x => x.Id == server.Id).ToList();
					if (remlist != null)
					{
						foreach (SettingsServerModel item in remlist)
						{
							conn.Delete<SettingsServerModel>(item.Id);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("Saving server addresses", ex.Message);
			}
		}

		/// <summary>
		/// Getting the server flaged as active
		/// </summary>
		/// <returns></returns>
		public SettingsServerModel GetActiveServerAddress()
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<SettingsServerModel>();
					// Instance counterpart of the parameterless GetActiveServer: the first active
					// row, or null.
					SettingsServerModel sServers = (conn.Table<SettingsServerModel>().Where(v => v.ActiveOne == true).FirstOrDefault());
					if (sServers != null)
					{
						return sServers;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("Saving server addresses", ex.Message);
			}
			return null;
		}

		/// <summary>
		/// Method to update server information
		/// </summary>
		/// <param name="server"></param>
		/// <returns></returns>
		public static int UpdateServerInfo(SettingsServerModel server)
		{

			// Writes server over the stored row with the same Id and returns the updated row
			// count. The fetched row only confirms that the Id exists, since Update is given
			// server itself. For an unknown Id, server is inserted as a new row, and the method
			// then returns -1, as it does after a failure.
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<SettingsServerModel>();
					var updatedServer = conn.Table<SettingsServerModel>().Where(x => x.Id == server.Id).FirstOrDefault();
					if (updatedServer != null)
					{
						updatedServer = server;

						return conn.Update(updatedServer);
					}
					else
					{
						conn.Insert(server);

					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("Saving server addresses", ex.Message);
			}
			return -1;
		}

		/// <summary>
		/// Method to set the active server
		/// </summary>
		/// <param name="serverActive"></param>
		public static void SetActiveServer(SettingsServerModel serverActive)
		{

			// Clears ActiveOne on all active rows, then flags the row with serverActive.Id as
			// active and as a new address. If that Id is not stored, no server is left active.
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					conn.CreateTable<SettingsServerModel>();
					List<SettingsServerModel> searchEnabled = conn.Table<SettingsServerModel>().Where(v => v.ActiveOne == true).ToList();

					if (searchEnabled != null)
					{
						foreach (SettingsServerModel s in searchEnabled)
						{
							s.ActiveOne = false;
						}

						// UpdateAll writes the cleared rows in one transaction.
						conn.UpdateAll(searchEnabled);
					}

					SettingsServerModel sServer = (conn.Table<SettingsServerModel>().Where(v => v.Id == serverActive.Id).FirstOrDefault());
					if (sServer != null)
					{
						sServer.ActiveOne = true;
						sServer.NewAddress = true;
						conn.Update(sServer);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("Saving server addresses", ex.Message);
			}
		}
		
		/// <summary>
		/// Determines if the server type is active in db (controlled by admin i Settings).
		/// </summary>
		/// <param name="serverType"></param>
		/// <returns></returns>
		public static bool IsServerTypeActive(Common.Enums.ServerType serverType)
		{
			// True when an active server of the given type exists; any failure counts as false.
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					return conn.Table<SettingsServerModel>().Where(x => x.ServerType == serverType && x.ActiveOne).Any();
				}
			}
			catch (Exception ex)
			{
				Log.Error("IsServerTypeActive", ex.ToString());
				return false;
			}
		}

		public static string GetCompanyNameFromServerSettings()
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					// Returns the CompanyId of the active Figurator server. It returns an empty
					// string when no such server exists, when it has no CompanyId, or when the
					// read fails.
					return conn.Table<SettingsServerModel>().Where(x => x.ServerType == Common.Enums.ServerType.Figurator && x.ActiveOne).FirstOrDefault()?.CompanyId ?? string.Empty;
				}
			}
			catch (Exception)
			{
				return string.Empty;
			}
		}

		public static SettingsServerModel GetActiveServerByServerType(Common.Enums.ServerType serverType)
		{
			try
			{
				using (SQLiteConnection conn = SQLiteController.GetLogistikDbConn())
				{
					
					// Returns the active server of the given type, or null both when none matches
					// and after a logged failure.
					return conn.Table<SettingsServerModel>().Where(x => x.ServerType == serverType && x.ActiveOne).FirstOrDefault();
				}
			}
			catch (Exception ex)
			{
				Log.Error("GetActiveServerByServerType", ex.ToString());
				return null;
			}
		}

		#endregion
		
	}
}
