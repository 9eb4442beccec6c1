/*
 * Holds a single settings value, the allowed barcode types, behind a plain virtual get/set
 * property.
 */
namespace Logistik;

public class TArtInfoSettings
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
