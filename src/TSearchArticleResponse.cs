/*
 * Adds a virtual array of TSearchArticleItem results to TGenericResponse.
 */
namespace Logistik;

public class TSearchArticleResponse : TGenericResponse
{
	public virtual TSearchArticleItem[] Items { get; set; }
}
