/*
 * Bundles an application name, an array of TFile entries and a TVersion. The array and the version
 * are held by reference, so every holder of that reference sees any change made through it.
 */
namespace Logistik;

public class TUpdateInformation
{

	private string __application;

	private TFile[] __files;

	private TVersion __version;

	public virtual string application
	{
		get
		{
			return this.__application;
		}
		set
		{
			this.__application = value;
		}
	}

	public virtual TFile[] files
	{
		get
		{
			return this.__files;
		}
		set
		{
			this.__files = value;
		}
	}

	public virtual TVersion version
	{
		get
		{
			return this.__version;
		}
		set
		{
			this.__version = value;
		}
	}

}
