namespace Logistik;

/// <summary>
/// Article search (Logistik service SearchArticle): one value in the field chosen by SearchField.
/// </summary>
public class TSearchArticleRequest : TGenericRequest
{
	public virtual string SearchValue { get; set; }
	/// <summary>
	/// A TLogArtikelsokFalt value.
	/// </summary>
	public virtual int SearchField { get; set; }
}
