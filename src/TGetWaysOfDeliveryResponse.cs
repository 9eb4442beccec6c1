/*
 * Extends TGenericResponse with an array of TWayOfDeliveryItem entries, which stays null until
 * assigned.
 */
namespace Logistik;

public class TGetWaysOfDeliveryResponse : TGenericResponse
{

	private TWayOfDeliveryItem[] __Items;

	public virtual TWayOfDeliveryItem[] Items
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
