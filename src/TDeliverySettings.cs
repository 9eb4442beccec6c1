/*
 * Groups two settings, the allowed barcode types and the back-order modes, as plain virtual
 * properties that store and return values unchanged.
 */
namespace Logistik;

public class TDeliverySettings
{

	private TBarcodeTypesAllowed __BarcodeTypesAllowed;

	private TDeliveryBackOrderModes __BackOrderModes;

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

	public virtual TDeliveryBackOrderModes BackOrderModes
	{
		get
		{
			return this.__BackOrderModes;
		}
		set
		{
			this.__BackOrderModes = value;
		}
	}

}
