namespace Logistik;

/// <summary>
/// An incoming dispatch note: head and rows.
/// </summary>
public class TInkommandeFS
{
	public virtual TInkommandeFSHuvud huvud { get; set; }
	public virtual TInkommandeFSRad[] rader { get; set; }
}
