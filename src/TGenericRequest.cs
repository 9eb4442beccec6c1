namespace Logistik;

/// <summary>
/// Fields every Logistik service request carries.
/// </summary>
public class TGenericRequest
{
	public virtual string AccessKey { get; set; }
	public virtual int UserId { get; set; }
}
