/// <summary>
/// Cache whose contents can be brought back to a starting state through Reset.
/// </summary>
public interface IObjectCache
{
	void Reset();
}
