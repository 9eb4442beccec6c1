/*
 * Holds package data for an order as sqlite-net rows, together with the article rows packed in it.
 * KolliModel is the package itself and KolliRowModel one article line. The package's KolliRows
 * list is marked Ignore, so the rows are not stored in the package's table. Both constructors give
 * most fields empty strings, zero or -1. Factory methods build packages and rows from an order
 * sub-module and from a server package-row response, converting order numbers from text to int.
 */
namespace Logistik.Models
{
	using SQLite;
	using System;
	using System.Collections.Generic;

	public class KolliModel
	{
		[AutoIncrement]
		[PrimaryKey]
		[NotNullAttribute]
		public int Id { get; set; }

		[MaxLength(30)]
		public string NrOfPackages { get; set; }

		[MaxLength(50)]
		public string PackageType { get; set; }

		[MaxLength(30)]
		public string NettoWeight { get; set; }

		[MaxLength(30)]
		public string NettoVolume { get; set; }

		[MaxLength(30)]
		public string flakmeter { get; set; }

		[MaxLength(30)]
		public string Length { get; set; }

		[MaxLength(30)]
		public string Width { get; set; }

		[MaxLength(30)]
		public string Height { get; set; }

		[MaxLength(30)]
		public string BruttoWeight { get; set; }

		[MaxLength(30)]
		public string BruttoVolume { get; set; }

		[MaxLength(50)]
		public string PackageIdentity { get; set; }

		[MaxLength(30)]
		public string BatchNumber { get; set; }

		[MaxLength(30)]
		public string BestBefore { get; set; }

		[MaxLength(50)]
		[Indexed]
		public string OrderNo { get; set; }

		[NotNullAttribute]
		public DateTime SendingDate { get; set; }

		public int OrderId { get; set; }

		public int KolliNr { get; set; }

		public string SerialNumber { get; set; }

		/// <summary>
		/// Not a column, so a package read back from the table carries the constructor's empty list
		/// here.
		/// </summary>
		[Ignore]
		public List<KolliRowModel> KolliRows { get; set; }


		/// <summary>
		/// OrderId starts at -1 and SendingDate at DateTime.MinValue, which gives the NotNull
		/// column a value; Id and SerialNumber are left at their type defaults.
		/// </summary>
		public KolliModel()
		{
			PackageType = string.Empty;
			BatchNumber = string.Empty;
			BestBefore = string.Empty;
			BruttoVolume = string.Empty;
			BruttoWeight = string.Empty;
			flakmeter = string.Empty;
			Height = string.Empty;
			KolliNr = 0;
			KolliRows = new List<KolliRowModel>();
			Length = string.Empty;
			NettoVolume = string.Empty;
			NettoWeight = string.Empty;
			NrOfPackages = string.Empty;
			OrderNo = string.Empty;
			OrderId = -1;
			PackageIdentity = string.Empty;
			SendingDate = DateTime.MinValue;
			Width = string.Empty;
		}

		/// <summary>
		/// Builds a package holding exactly one row from an order sub-module: SSCC becomes
		/// PackageIdentity, and the order number stays text on the package but is parsed to int on
		/// the row. Fields not named in the initializer, such as SendingDate and OrderId, keep the
		/// constructor's values.
		/// </summary>
		internal static KolliModel CreateKolliFromSubModule(OrderSubModule item)
		{
			var kol = new KolliModel
			{
				PackageIdentity = item.SSCC,
				BatchNumber = item.BatchNumber,
				BestBefore = item.BestBefore,
				OrderNo = item.Ordernr,
				KolliRows = new List<KolliRowModel>()
			};
			// Convert.ToInt32 gives 0 for a null order number and throws FormatException for text
			// such as "A12", so the sub-module's order number must be numeric.
			kol.KolliRows.Add(new KolliRowModel()
			{
				OrderNo = Convert.ToInt32(item.Ordernr),
				GalbemexRowNumber = Convert.ToInt32(item.OrderLineNr),
				Articlenr = item.ArtNr,
				Articlename = item.ArtName,
				Batchnr = item.BatchNumber,
				DueDate = item.BestBefore,
				Quantity = item.PickedItems,
				Serial = item.SerialNumber,
				Unit = item.Unit
			});

			return kol;
		}
	}

	public class KolliRowModel
	{
		/// <summary>
		/// Copies the business fields but not id, isSelected or ArticlesScanned, so the copy is a
		/// new row with those at 0 or false.
		/// </summary>
		public KolliRowModel(KolliRowModel item)
		{
			Articlename = item.Articlename;
			Articlenr = item.Articlenr;
			Batchnr = item.Batchnr;
			KolliNr = item.KolliNr;
			OrderId = item.OrderId;
			Quantity = item.Quantity;
			Serial = item.Serial;
			GalbemexRowNumber = item.GalbemexRowNumber;
			Weight = item.Weight;
			DueDate = item.DueDate;
			OrderNo = item.OrderNo;
			Unit = item.Unit;
		}

		/// <summary>
		/// The three int references start at -1 and quantity and weight at zero, so an unfilled row
		/// has no nulls.
		/// </summary>
		public KolliRowModel()
		{
			Articlename = string.Empty;
			Articlenr = string.Empty;
			Batchnr = string.Empty;
			KolliNr = 0;
			OrderId = -1;
			OrderNo = -1;
			Quantity = decimal.Zero;
			Serial = string.Empty;
			GalbemexRowNumber = -1;
			Weight = decimal.Zero;
			DueDate = string.Empty;
			Unit = string.Empty;
		}

		/// <summary>
		/// This lowercase id is the row's own auto-increment key, so rows form a table separate
		/// from the packages.
		/// </summary>
		[PrimaryKey]
		[AutoIncrement]
		[NotNullAttribute]
		public int id { get; set; }

		public int KolliNr { get; set; }

		public string Articlenr { get; set; }

		public string Articlename { get; set; }

		public decimal Quantity { get; set; }

		public string Serial { get; set; }

		public string Batchnr { get; set; }

		public string DueDate { get; set; }

		public int GalbemexRowNumber { get; set; }

		public decimal Weight { get; set; }

		public bool isSelected { get; set; }

		public int OrderId { get; set; }

		public int OrderNo { get; set; }

		public string Unit { get; set; }

		public int ArticlesScanned { get; set; }

		/// <summary>
		/// Maps each response entry to one row and stamps all of them with the given kollinr; an
		/// empty input gives an empty list. OrderNr goes through Convert.ToInt32, which throws when
		/// the value cannot be converted. Fields not set here keep the default constructor's
		/// values, for example OrderId -1.
		/// </summary>
		public static List<KolliRowModel> CreateKolliRowsFromGalbemexResponse(List<OO4Service.GetPackageRowResponse> packageRows, int kollinr)
		{
			var l = new List<KolliRowModel>();
			foreach (var p in packageRows)
			{
				l.Add(new KolliRowModel
				{
					Articlename = p.ArticleName,
					Articlenr = p.ArticleNr,
					KolliNr = kollinr,
					Quantity = p.Quantity,
					GalbemexRowNumber = p.Order_Row_Nr,
					OrderNo = Convert.ToInt32(p.OrderNr)
				});
			}
			return l;
		}
	}
}
