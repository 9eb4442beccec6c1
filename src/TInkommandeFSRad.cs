/*
 * Plain record of one row: several strings, two doubles (lev and rest), the textrad flag and the
 * int ursprradnr. Every property is virtual.
 */
namespace Logistik;

public class TInkommandeFSRad
{
	public virtual string artnr { get; set; }
	/// <summary>
	/// Empty for a row without a booking.
	/// </summary>
	public virtual string bestnr { get; set; }
	public virtual double lev { get; set; }
	public virtual string levartnr { get; set; }
	public virtual string projekt { get; set; }
	public virtual string resenh { get; set; }
	public virtual double rest { get; set; }
	public virtual string streckkod { get; set; }
	public virtual string text { get; set; }
	public virtual bool textrad { get; set; }
	public virtual int ursprradnr { get; set; }
}
