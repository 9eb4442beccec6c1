/*
 * Groups three settings: the allowed barcode types, an int scanner mode and a dialog start value,
 * all stored and returned unchanged.
 */
namespace Logistik;

public class TInventorySettings
{

	private TBarcodeTypesAllowed __BarcodeTypesAllowed;

	/// <summary>
	/// Held as a plain int, so any value is accepted, and it defaults to 0.
	/// </summary>
	private int __ScannerMode;

	private string __DialogStartValue;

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

	public virtual int ScannerMode
	{
		get
		{
			return this.__ScannerMode;
		}
		set
		{
			this.__ScannerMode = value;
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

}
