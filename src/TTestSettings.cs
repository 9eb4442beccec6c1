/*
 * Holds only the allowed barcode types, through a virtual property with no extra logic.
 */
namespace Logistik;

public class TTestSettings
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
