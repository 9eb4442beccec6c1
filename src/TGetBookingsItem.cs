/*
 * Carries one booking row: its number, supplier number and name, date and supplier order number.
 * Each is stored and returned unchanged through a virtual property.
 */
namespace Logistik;

public class TGetBookingsItem
{

	private long __BookingNo;

	private string __SupplierNo;

	private string __SupplierName;

	/// <summary>
	/// DateTime is a value type, so an item never given a date reports DateTime.MinValue rather
	/// than null.
	/// </summary>
	private System.DateTime __BookingDate;

	private string __SupplierOrderNo;

	public virtual long BookingNo
	{
		get
{
			return this.__BookingNo;
		}
		set
{
			this.__BookingNo = value;
		}
	}

	public virtual string SupplierNo
	{
		get
{
			return this.__SupplierNo;
		}
		set
{
			this.__SupplierNo = value;
		}
	}

	public virtual string SupplierName
	{
		get
{
			return this.__SupplierName;
		}
		set
{
			this.__SupplierName = value;
		}
	}

	public virtual System.DateTime BookingDate
	{
		get
{
			return this.__BookingDate;
		}
		set
{
			this.__BookingDate = value;
		}
	}

	public virtual string SupplierOrderNo
	{
		get
{
			return this.__SupplierOrderNo;
		}
		set
{
			this.__SupplierOrderNo = value;
		}
	}

}
