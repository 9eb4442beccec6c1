/*
 * Extends TGenericRequest with a search value and the field to match it against. Both are stored
 * as given, with no validation.
 */
namespace Logistik;

public class TGetBookingsRequest : TGenericRequest
{

	private string __SearchValue;

	private TGetBookingsSearchFields __SearchField;

	public virtual string SearchValue
	{
		get
		{
			return this.__SearchValue;
		}
		set
		{
			this.__SearchValue = value;
		}
	}

	public virtual TGetBookingsSearchFields SearchField
	{
		get
		{
			return this.__SearchField;
		}
		set
		{
			this.__SearchField = value;
		}
	}

}
