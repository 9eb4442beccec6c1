namespace Logistik;

/// <summary>
/// One article found, with its stock place and inventory state.
/// </summary>
public class TSearchArticleItem
{
	public virtual string ArticleNo { get; set; }
	public virtual string ArticleName { get; set; }
	public virtual string ArticleName2 { get; set; }
	public virtual string Barcode { get; set; }
	public virtual string StockPlace { get; set; }
	public virtual string UnitCode { get; set; }
	public virtual string Remark1 { get; set; }
	public virtual string Remark2 { get; set; }
	public virtual string MainSupplier { get; set; }
	public virtual bool IsStockGoods { get; set; }
	public virtual decimal QuantityInStock { get; set; }
	public virtual decimal QuantityAvailable { get; set; }
	public virtual decimal QuantityInventoried { get; set; }
	/// <summary>
	/// Set when the article is inventoried; InvDat is then the date.
	/// </summary>
	public virtual bool InvFlg { get; set; }
	public virtual DateTime? InvDat { get; set; }
	public virtual DateTime? InvDatOld { get; set; }
	public virtual TSearchArticleStock[] Stocks { get; set; }
}
