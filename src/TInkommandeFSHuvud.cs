/*
 * Plain record of two DateTime values and seven strings. Every property is virtual, so a subclass
 * can override it.
 */
namespace Logistik;

public class TInkommandeFSHuvud
{
	public virtual DateTime ankomstdatum { get; set; }
	public virtual DateTime foljesedeldatum { get; set; }
	public virtual string levnr { get; set; }
	public virtual string anm1 { get; set; }
	public virtual string anm2 { get; set; }
	public virtual string anm3 { get; set; }
	public virtual string projekt { get; set; }
	public virtual string resenh { get; set; }
	public virtual string foljesedelsnr { get; set; }
}
