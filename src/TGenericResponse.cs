namespace Logistik;

/// <summary>
/// Base of the service responses.
/// </summary>
public class TGenericResponse
{
}
