/*
 * Pairs a Code string with a Name string, each stored and returned exactly as set.
 */
namespace Logistik;

public class TWayOfDeliveryItem
{

	private string __Code;

	private string __Name;

	public virtual string Code
	{
		get
		{
			return this.__Code;
		}
		set
		{
			this.__Code = value;
		}
	}

	public virtual string Name
	{
		get
		{
			return this.__Name;
		}
		set
		{
			this.__Name = value;
		}
	}

}
