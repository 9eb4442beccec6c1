/*
 * Holds one setting, the allowed barcode types, behind a virtual get/set property with no extra
 * logic.
 */
namespace Logistik;

public class TManualDeliveryOutSettings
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
