/// <summary>
/// Opaque handle to something a manager loaded or registered; only the issuing manager reads it.
/// </summary>
public interface IHandle
{
}
