namespace Logistik;

/// <summary>
/// The stock of a found article on one stock place.
/// </summary>
public class TSearchArticleStock
{
	public virtual string StockPlace { get; set; }
	public virtual decimal Quantity { get; set; }
}
