/*
 * Plain record of two virtual strings, Code and Name.
 */
namespace Logistik;

public class TProject
{
	public virtual string Code { get; set; }
	public virtual string Name { get; set; }
}
