/*
 * Plain record of three virtual strings: code, descr and text.
 */
namespace Logistik;

public class TPackageType
{
	public virtual string code { get; set; }
	public virtual string descr { get; set; }
	public virtual string text { get; set; }
}
