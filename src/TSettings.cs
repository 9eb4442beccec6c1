namespace Logistik;

/// <summary>
/// The server's general settings for picking, delivery and article info.
/// </summary>
public class TSettings
{
	public virtual TOrderPackagesPickMethod orderpackagespickmode { get; set; }
	public virtual TOrderTextRowsMethod ordertextrowsmode { get; set; }
	public virtual TGenericFeatureMode orderdelivery_requiresignature { get; set; }
	public virtual TDeliverySettings delivery_settings { get; set; }
	public virtual TArtInfoSettings artinfo_settings { get; set; }
}
