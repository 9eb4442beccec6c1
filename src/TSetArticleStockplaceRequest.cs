namespace Logistik;

/// <summary>
/// Logistik service SetArticleStockplace: gives the article a new stock place.
/// </summary>
public class TSetArticleStockplaceRequest : TGenericRequest
{
	public virtual string ArticleNo { get; set; }
	public virtual string StockPlace { get; set; }
}
