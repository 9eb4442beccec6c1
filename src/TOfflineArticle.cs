/*
 * Holds one article record as five strings (Artnr, Name1, Name2, Barcode and UnitCode), each
 * stored exactly as set, with no trimming or validation.
 */
namespace Logistik;

public class TOfflineArticle
{

	private string __Artnr;

	private string __Name1;

	private string __Name2;

	/// <summary>
	/// Barcode is a single string, so one article record holds at most one barcode value.
	/// </summary>
	private string __Barcode;

	private string __UnitCode;

	public virtual string Artnr
	{
		get
		{
			return this.__Artnr;
		}
		set
		{
			this.__Artnr = value;
		}
	}

	public virtual string Name1
	{
		get
		{
			return this.__Name1;
		}
		set
		{
			this.__Name1 = value;
		}
	}

	public virtual string Name2
	{
		get
		{
			return this.__Name2;
		}
		set
		{
			this.__Name2 = value;
		}
	}

	public virtual string Barcode
	{
		get
		{
			return this.__Barcode;
		}
		set
		{
			this.__Barcode = value;
		}
	}

	public virtual string UnitCode
	{
		get
		{
			return this.__UnitCode;
		}
		set
		{
			this.__UnitCode = value;
		}
	}

}
