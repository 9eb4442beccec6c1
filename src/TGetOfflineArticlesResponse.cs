/*
 * Wraps an array of TOfflineArticle items and, unlike TGetBookingsResponse, does not derive from
 * TGenericResponse.
 */
namespace Logistik;

public class TGetOfflineArticlesResponse
{

	private TOfflineArticle[] __Items;

	public virtual TOfflineArticle[] Items
	{
		get
		{
			return this.__Items;
		}
		set
		{
			this.__Items = value;
		}
	}

}
