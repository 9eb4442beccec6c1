/*
 * Plain record holding a Code and a Name, both virtual strings.
 */
namespace Logistik;

public class TProfitCentre
{
	public virtual string Code { get; set; }
	public virtual string Name { get; set; }
}
