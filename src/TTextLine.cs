/*
 * Wraps a single string, AText, which is stored and returned unchanged.
 */
namespace Logistik;

public class TTextLine
{

	private string __AText;

	public virtual string AText
	{
		get
		{
			return this.__AText;
		}
		set
		{
			this.__AText = value;
		}
	}

}
