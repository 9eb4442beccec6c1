/*
 * Describes one file by filename, size and description. The properties store values exactly as
 * given, and size is held as a long with no range check, so negative values are accepted.
 */
namespace Logistik;

public class TFile
{

	private string __filename;

	private long __size;

	private string __description;

	public virtual string filename
	{
		get
		{
			return this.__filename;
		}
		set
		{
			this.__filename = value;
		}
	}

	public virtual long size
	{
		get
		{
			return this.__size;
		}
		set
		{
			this.__size = value;
		}
	}

	public virtual string description
	{
		get
		{
			return this.__description;
		}
		set
		{
			this.__description = value;
		}
	}

}
