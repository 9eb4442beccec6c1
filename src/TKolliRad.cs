namespace Logistik;

/// <summary>
/// One article row packed in a kolli.
/// </summary>
public class TKolliRad
{
	public virtual string Artnr { get; set; }
	public virtual string Batchnr { get; set; }
	public virtual string DueDate { get; set; }
	public virtual int GalbemexRowNumber { get; set; }
	public virtual string Name { get; set; }
	public virtual double Quantity { get; set; }
	public virtual string Serial { get; set; }
}
