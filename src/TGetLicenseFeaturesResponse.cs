/*
 * Holds ten named long values, one per property, each read and written directly with no validation
 * or link between them. Unlike TGetBookingsResponse and TGetWaysOfDeliveryResponse, it does not
 * derive from TGenericResponse, so it carries only these fields.
 */
namespace Logistik;

public class TGetLicenseFeaturesResponse
{

	/// <summary>
	/// Every field is a long that starts at 0 on a new instance, and nothing here limits the range
	/// of the values.
	/// </summary>
	private long __Bestallning;

	private long __Inleverans;

	private long __InleveransMixad;

	private long __Inventering;

	private long __ManuellInleverans;

	private long __ManuellUtleverans;

	private long __OrderLeverans;

	private long __OrderPlock;

	private long __OrderOnline;

	private long __PlaceraArtikel;

	/// <summary>
	/// Each property is virtual, so a subclass may override any accessor; the base versions only
	/// return or assign the backing field.
	/// </summary>
	public virtual long Bestallning
	{
		get
		{
			return this.__Bestallning;
		}
		set
		{
			this.__Bestallning = value;
		}
	}

	public virtual long Inleverans
	{
		get
		{
			return this.__Inleverans;
		}
		set
		{
			this.__Inleverans = value;
		}
	}

	public virtual long InleveransMixad
	{
		get
		{
			return this.__InleveransMixad;
		}
		set
		{
			this.__InleveransMixad = value;
		}
	}

	public virtual long Inventering
	{
		get
		{
			return this.__Inventering;
		}
		set
		{
			this.__Inventering = value;
		}
	}

	public virtual long ManuellInleverans
	{
		get
		{
			return this.__ManuellInleverans;
		}
		set
		{
			this.__ManuellInleverans = value;
		}
	}

	public virtual long ManuellUtleverans
	{
		get
		{
			return this.__ManuellUtleverans;
		}
		set
		{
			this.__ManuellUtleverans = value;
		}
	}

	public virtual long OrderLeverans
	{
		get
		{
			return this.__OrderLeverans;
		}
		set
		{
			this.__OrderLeverans = value;
		}
	}

	public virtual long OrderPlock
	{
		get
		{
			return this.__OrderPlock;
		}
		set
		{
			this.__OrderPlock = value;
		}
	}

	public virtual long OrderOnline
	{
		get
		{
			return this.__OrderOnline;
		}
		set
		{
			this.__OrderOnline = value;
		}
	}

	public virtual long PlaceraArtikel
	{
		get
		{
			return this.__PlaceraArtikel;
		}
		set
		{
			this.__PlaceraArtikel = value;
		}
	}

}
