/*
 * Declares no members beyond those inherited from TGenericRequest.
 */
namespace Logistik;

public class TGetWaysOfDeliveryRequest : TGenericRequest
{
}
