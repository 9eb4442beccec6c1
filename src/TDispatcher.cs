/*
 * Plain record of two virtual strings, code and name.
 */
namespace Logistik;

public class TDispatcher
{
	public virtual string code { get; set; }
	public virtual string name { get; set; }
}
