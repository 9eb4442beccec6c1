/*
 * Groups order settings: two separate sets of allowed barcode types, five mode values and a dialog
 * start value. Every property is a plain virtual accessor over its own field, so nothing here
 * enforces any combination between the settings.
 */
namespace Logistik;

public class TOrderSettings
{

	/// <summary>
	/// Two TBarcodeTypesAllowed references are kept, one for order rows and one for article info.
	/// Changing one does not affect the other unless both are assigned the same object.
	/// </summary>
	private TBarcodeTypesAllowed __BarcodeTypesAllowed_OrderRows;

	private TBarcodeTypesAllowed __BarcodeTypesAllowed_ArtInfo;

	private TOrderDetailQtyModes __DeliveredQuantityMode;

	private TOrderDisplayKolliDialogModes __DisplayKolliDialogMode;

	private TDisplayOrderedAmountModes __DisplayOrderedAmount;

	/// <summary>
	/// Stored as a string, not a number, so any text is accepted here.
	/// </summary>
	private string __DialogStartValue;

	private TOrderDisplayShipDateModes __DisplayShipDateMode;

	private TPicklistOrderModes __PicklistOrderMode;

	public virtual TBarcodeTypesAllowed BarcodeTypesAllowed_OrderRows
	{
		get
		{
			return this.__BarcodeTypesAllowed_OrderRows;
		}
		set
		{
			this.__BarcodeTypesAllowed_OrderRows = value;
		}
	}

	public virtual TBarcodeTypesAllowed BarcodeTypesAllowed_ArtInfo
	{
		get
		{
			return this.__BarcodeTypesAllowed_ArtInfo;
		}
		set
		{
			this.__BarcodeTypesAllowed_ArtInfo = value;
		}
	}

	public virtual TOrderDetailQtyModes DeliveredQuantityMode
	{
		get
		{
			return this.__DeliveredQuantityMode;
		}
		set
		{
			this.__DeliveredQuantityMode = value;
		}
	}

	public virtual TOrderDisplayKolliDialogModes DisplayKolliDialogMode
	{
		get
		{
			return this.__DisplayKolliDialogMode;
		}
		set
		{
			this.__DisplayKolliDialogMode = value;
		}
	}

	public virtual TDisplayOrderedAmountModes DisplayOrderedAmount
	{
		get
		{
			return this.__DisplayOrderedAmount;
		}
		set
		{
			this.__DisplayOrderedAmount = value;
		}
	}

	public virtual string DialogStartValue
	{
		get
		{
			return this.__DialogStartValue;
		}
		set
		{
			this.__DialogStartValue = value;
		}
	}

	public virtual TOrderDisplayShipDateModes DisplayShipDateMode
	{
		get
		{
			return this.__DisplayShipDateMode;
		}
		set
		{
			this.__DisplayShipDateMode = value;
		}
	}

	public virtual TPicklistOrderModes PicklistOrderMode
	{
		get
		{
			return this.__PicklistOrderMode;
		}
		set
		{
			this.__PicklistOrderMode = value;
		}
	}

}
