/*
 * Holds a four-part version as major, minor, build and revision ints. It defines no comparison or
 * parsing, every part defaults to 0, and negative values are accepted.
 */
namespace Logistik;

public class TVersion
{

	private int __major;

	private int __minor;

	private int __build;

	private int __revision;

	public virtual int major
	{
		get
		{
			return this.__major;
		}
		set
		{
			this.__major = value;
		}
	}

	public virtual int minor
	{
		get
		{
			return this.__minor;
		}
		set
		{
			this.__minor = value;
		}
	}

	public virtual int build
	{
		get
		{
			return this.__build;
		}
		set
		{
			this.__build = value;
		}
	}

	public virtual int revision
	{
		get
		{
			return this.__revision;
		}
		set
		{
			this.__revision = value;
		}
	}
}
