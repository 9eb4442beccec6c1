/*
 * Extends TGenericRequest with a starting Artnr and an int Quantity, both stored unchanged with no
 * range check on either.
 */
namespace Logistik;

public class TGetOffLineArticlesRequest : TGenericRequest
{

	private string __StartFromArtnr;

	private int __Quantity;

	public virtual string StartFromArtnr
	{
		get
		{
			return this.__StartFromArtnr;
		}
		set
		{
			this.__StartFromArtnr = value;
		}
	}

	public virtual int Quantity
	{
		get
		{
			return this.__Quantity;
		}
		set
		{
			this.__Quantity = value;
		}
	}

}
