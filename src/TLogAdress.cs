namespace Logistik;

/// <summary>
/// Postal address of an order or booking head.
/// </summary>
public class TLogAdress
{
	public virtual string namn { get; set; }
	public virtual string adress { get; set; }
	public virtual string adress2 { get; set; }
	public virtual string postnr { get; set; }
	public virtual string ort { get; set; }
	public virtual string land { get; set; }
	public virtual string landskod { get; set; }
	public virtual string eanlok { get; set; }
}
