/*
 * Plain record of one package. The counts antal and nr are ints, and the weights, volumes and
 * flakmeter are strings. Height, length and width are doubles, and the package's rows are a
 * TKolliRad array. All properties are virtual.
 */
namespace Logistik;

/// <summary>
/// One package (kolli) reported with a pick list.
/// </summary>
public class TKolli
{
	public virtual int antal { get; set; }
	public virtual string bastfore { get; set; }
	public virtual string batchnr { get; set; }
	public virtual string bruttovikt { get; set; }
	public virtual string bruttovolym { get; set; }
	public virtual string flakmeter { get; set; }
	public virtual string forpfulltext { get; set; }
	public virtual string forpkod { get; set; }
	public virtual double height { get; set; }
	public virtual string kolliidentitet { get; set; }
	public virtual double length { get; set; }
	public virtual string nettovikt { get; set; }
	public virtual string nettovolym { get; set; }
	public virtual int nr { get; set; }
	/// <summary>
	/// Nothing in this class creates the array, so it is null until set.
	/// </summary>
	public virtual TKolliRad[] rader { get; set; }
	public virtual double width { get; set; }
}
