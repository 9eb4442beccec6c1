namespace Logistik;

/// <summary>
/// Fields every service response carries: State 0 on success, -1 with ErrorMessage on failure.
/// </summary>
public class TGenericResponse
{
	public virtual int State { get; set; }
	public virtual string ErrorMessage { get; set; }
}
