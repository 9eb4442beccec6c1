/*
 * Extends TGenericResponse with an array of booking rows, which stays null until set.
 */
namespace Logistik;

public class TGetBookingsResponse : TGenericResponse
{

	private TGetBookingsItem[] __Items;

	public virtual TGetBookingsItem[] Items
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
