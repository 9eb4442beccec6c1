namespace Logistik;

/// <summary>
/// Logistik service SetArticleBarcode: gives the article a new barcode.
/// </summary>
public class TSetArticleBarcodeRequest : TGenericRequest
{
	public virtual string ArticleNo { get; set; }
	public virtual string Barcode { get; set; }
}
