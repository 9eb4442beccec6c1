/*
 * Holds one setting, the allowed barcode types, behind a virtual get/set property that adds no
 * logic.
 */
namespace Logistik;

public class TBookingSettings
{

	private TBarcodeTypesAllowed __BarcodeTypesAllowed;

	public virtual TBarcodeTypesAllowed BarcodeTypesAllowed
	{
		get
		{
			return this.__BarcodeTypesAllowed;
		}
		set
		{
			this.__BarcodeTypesAllowed = value;
		}
	}

}
