/*
 * Holds four independent on/off barcode flags. Each virtual property reads or writes its own bool
 * field with no checks between them, and all four start false on a new instance.
 */
namespace Logistik;

public class TBarcodeTypesAllowed
{

	private bool __AiCodeEnabled;

	private bool __EANEnabled;

	private bool __Code38;

	private bool __Delimited;

	public virtual bool AiCodeEnabled
	{
		get
		{
			return this.__AiCodeEnabled;
		}
		set
		{
			this.__AiCodeEnabled = value;
		}
	}

	public virtual bool EANEnabled
	{
		get
		{
			return this.__EANEnabled;
		}
		set
		{
			this.__EANEnabled = value;
		}
	}

	public virtual bool Code38
	{
		get
		{
			return this.__Code38;
		}
		set
		{
			this.__Code38 = value;
		}
	}

	public virtual bool Delimited
	{
		get
		{
			return this.__Delimited;
		}
		set
		{
			this.__Delimited = value;
		}
	}

}
