namespace Logistik;

/// <summary>
/// A booking created on the server: its number and supplier.
/// </summary>
public class TCreatedBest
{
	public virtual string bestnr { get; set; }
	public virtual string lev { get; set; }
}
